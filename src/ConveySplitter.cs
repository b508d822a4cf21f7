/*
 * A conveyor splitter that takes items from its single input and spreads them in turn over its
 * outputs, one path per output. Each path is split into pre-mid, mid and post-mid sections, and
 * one flag per section and path records whether an item is there. FixedUpdate moves items along
 * their paths and hands finished ones to their output. CanTakeItem uses the flags to refuse items,
 * DeterminePathToFollow uses them to pick a path, and ResetPositionalMarkers rebuilds them after
 * any change to ItemsIn.
 */
using UnityEngine;

public class ConveySplitter : MachineBase
{
    [SerializeField] private float preMidPoint;
    [SerializeField] private float postMidPoint;
    [SerializeField] private int pointsInPath = 4;

    /// <summary>
    /// Indexed by path; each entry is true while an item of that path sits in the section.
    /// </summary>
    private bool[] itemInPreMid;
    private bool[] itemInMid;
    private bool[] itemInPostMid;
    private float[] lastTimeMoved;
    private int lastPathFollowed;

    protected override void Awake()
    {
        isConveyorBelt = true;

        // These arrays are sized by pathsAvailable and filled before base.Awake runs.
        itemInPreMid = new bool[pathsAvailable];
        itemInMid = new bool[pathsAvailable];
        itemInPostMid = new bool[pathsAvailable];
        lastTimeMoved = new float[pathsAvailable];

        for (int i = 0; i < pathsAvailable; i++)
        {
            itemInPreMid[i] = false;
            itemInMid[i] = false;
            itemInPostMid[i] = false;
            lastTimeMoved[i] = Time.realtimeSinceStartup;
        }

        // Section limits are fractions of the path. With itemsSize 2 and worldCellSize 8, pre-mid
        // gives 0.75, which is clamped to 0.45, and post-mid gives 0.9375, which lies inside 0.55
        // to 1.
        preMidPoint = Mathf.Clamp(3f * itemsSize / worldCellSize, 0f, 0.45f);
        postMidPoint = Mathf.Clamp(3.75f * itemsSize / worldCellSize, 0.55f, 1f);

        base.Awake();
    }

    protected void FixedUpdate()
    {
        if (debugMe)
            Debug.Log("Debug: " + gameObject.name);

        // Nothing moves unless the splitter holds items and is in the moving mode.
        if (isEmpty || mode != OperatingMode.moving)
            return;

        float maxMovement = speed * GameManager.Instance.playerGameSpeedMultiplier * Time.deltaTime;

        for (int i = 0; i < ItemsIn.Count; i++)
        {
            Item item = ItemsIn[i];
            int pathIndex = item.pathToFollowIndex;

            // An item at the end of its path only tries to leave. On success ItemsIn has shrunk,
            // so the loop stops rather than run on with shifted indices.
            if (item.itemPathPosition == 1f)
            {
                if (SendItemIndex(i))
                    return;
            }
            else
            {
                bool wasInPreMid = item.itemPathPosition < preMidPoint;
                bool wasInMid = item.itemPathPosition >= preMidPoint && item.itemPathPosition < postMidPoint;

                // The step is limited by both the speed budget for this frame and the free
                // distance ahead. Moves of 0.01 or less are skipped.
                float movement = Mathf.Min(maxMovement, CalcDistAhead(item));

                if (movement > 0.01f)
                {
                    // The world distance is divided by worldCellSize before it is passed on.
                    MoveItem(i, movement / worldCellSize);
                    lastTimeMoved[pathIndex] = Time.realtimeSinceStartup;

                    // When an item crosses a section limit, the flags move with it. A single large
                    // step can jump straight from pre-mid to post-mid.
                    if (wasInPreMid && item.itemPathPosition >= preMidPoint)
                    {
                        itemInPreMid[pathIndex] = false;
                        if (item.itemPathPosition < postMidPoint)
                            itemInMid[pathIndex] = true;
                        else
                            itemInPostMid[pathIndex] = true;
                    }
                    else if (wasInMid && item.itemPathPosition >= postMidPoint)
                    {
                        itemInMid[pathIndex] = false;
                        itemInPostMid[pathIndex] = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recalculates which section (pre-mid, mid, post-mid) of each path holds an item
    /// </summary>
    private void ResetPositionalMarkers()
    {
        for (int i = 0; i < pathsAvailable; i++)
        {
            itemInPreMid[i] = false;
            itemInMid[i] = false;
            itemInPostMid[i] = false;
            // While the splitter is empty, each path's last-moved time is set to now.
            if (ItemsIn.Count == 0)
                lastTimeMoved[i] = Time.realtimeSinceStartup;
        }

        // Flags are rebuilt from the items that remain, so they cannot drift away from ItemsIn.
        foreach (Item item in ItemsIn)
        {
            int pathIndex = item.pathToFollowIndex;
            if (item.itemPathPosition < preMidPoint)
                itemInPreMid[pathIndex] = true;
            else if (item.itemPathPosition < postMidPoint)
                itemInMid[pathIndex] = true;
            else
                itemInPostMid[pathIndex] = true;
        }
    }

    protected override void SetPathToFollow()
    {
        // Starts at infinity so that the first Min keeps the first path's length. The result is
        // the shortest path.
        pathLenght = float.PositiveInfinity;
        for (int i = 0; i < pathsAvailable; i++)
        {
            // Every path starts at input 0 and ends at output i.
            pathsToFollowArray[i] = new ItemPathToFollow(inputPoints[0], outputPoints[i], pointsInPath, worldCellSize, itemsSize);
            pathLenght = Mathf.Min(pathLenght, pathsToFollowArray[i].pathLenght);
        }
    }

    public override void AddItem(Item itemToAdd)
    {
        base.AddItem(itemToAdd);
        // Runs after base.AddItem and resets the item's path position to 0 before it is placed on
        // a path.
        DeterminePathToFollow(itemToAdd);
        ResetPositionalMarkers();
    }

    public override void AddItemRaw(Item itemToAdd)
    {
        base.AddItemRaw(itemToAdd);
        // Keeps the path index the caller set, as InputPoint.AddItemRaw does, rather than choosing
        // one.
        itemInPreMid[itemToAdd.pathToFollowIndex] = true;
        isEmpty = false;
        ResetPositionalMarkers();
    }

    public override void DestroyItem(Item item)
    {
        int pathIndex = item.pathToFollowIndex;
        // The flag for the section the item is in is cleared first. The rebuild below then
        // recomputes every flag from the items left.
        if (item.itemPathPosition < preMidPoint)
            itemInPreMid[pathIndex] = false;
        else if (item.itemPathPosition < postMidPoint)
            itemInMid[pathIndex] = false;
        else
            itemInPostMid[pathIndex] = false;

        base.DestroyItem(item);
        ResetPositionalMarkers();
    }

    /// <summary>
    /// Refuses while any path's pre-mid (the shared entry) is taken, while any path has an item in mid, or while
    /// every post-mid is taken, so that an incoming item always has a path to advance into.
    /// </summary>
    public override bool CanTakeItem(int inputRefIndex)
    {
        // The base flag can turn off input regardless of how the paths are filled.
        if (!canTakeItem)
            return false;

        // Every path starts at the one input, so a pre-mid item on any path holds the entry.
        if (System.Array.IndexOf(itemInPreMid, true) >= 0)
            return false;

        bool allPostMidOccupied = true;
        for (int i = 0; i < pathsAvailable; i++)
        {
            if (itemInMid[i])
                return false;
            allPostMidOccupied = allPostMidOccupied && itemInPostMid[i];
        }

        if (allPostMidOccupied)
            return false;

        return true;
    }

    /// <summary>
    /// Returns the world distance the item can move ahead on its path
    /// </summary>
    private float CalcDistAhead(Item itemToCheck)
    {
        int pathIndex = itemToCheck.pathToFollowIndex;
        float pathPosition = itemToCheck.itemPathPosition;

        if (pathPosition < preMidPoint)
        {
            // A pre-mid item may only go up to just short of preMidPoint while its path's mid is
            // taken. The 1e-07 margin keeps it in pre-mid. Example: preMid 0.45, position 0.3 and
            // cell 8 give about 1.2.
            if (itemInMid[pathIndex])
                return Mathf.Max(0f, preMidPoint - pathPosition - 1e-07f) * worldCellSize;
        }
        else if (pathPosition < postMidPoint && itemInPostMid[pathIndex])
        {
            // A mid item stops just short of half the path while its post-mid is taken.
            return Mathf.Max(0f, 0.5f - pathPosition - 1e-07f) * worldCellSize;
        }

        // Otherwise the output point measures the space, which also counts the next machine's free
        // space.
        return outputPoints[pathIndex].CalcSpace(itemToCheck);
    }

    private bool SendItemIndex(int index)
    {
        int pathIndex = ItemsIn[index].pathToFollowIndex;
        // The item leaves through the output of its own path.
        bool itemSent = outputPoints[pathIndex].SendItem(ItemsIn[index]);

        if (itemSent)
        {
            totalItemsOutput++;
            ItemsIn.RemoveAt(index);
            isEmpty = ItemsIn.Count == 0;
            ResetPositionalMarkers();
        }

        return itemSent;
    }

    /// <summary>
    /// Chooses the next connected output in turn, preferring paths with a free middle section,
    /// then paths with a free post-middle section, then any connected path
    /// </summary>
    public void DeterminePathToFollow(Item itemReceived)
    {
        // Three round-robin passes, each starting after the last path chosen. The first wants a
        // connected output with a free mid, the second a connected output with a free post-mid,
        // the third any connected output. A pass that finds nothing ends with attempts at 0, which
        // starts the next pass. Example: with 3 paths and last 2, a pass checks 0, 1, 2. If no
        // output is connected, after three full rounds the index is back where it began and is
        // used anyway.
        itemReceived.itemPathPosition = 0f;

        int attempts = pathsAvailable;
        for (; attempts > 0; attempts--)
        {
            lastPathFollowed = (lastPathFollowed + 1) % pathsAvailable;
            if (outputPoints[lastPathFollowed].inputPoint != null && !itemInMid[lastPathFollowed])
                break;
        }

        if (attempts <= 0)
        {
            attempts = pathsAvailable;
            for (; attempts > 0; attempts--)
            {
                lastPathFollowed = (lastPathFollowed + 1) % pathsAvailable;
                if (outputPoints[lastPathFollowed].inputPoint != null && !itemInPostMid[lastPathFollowed])
                    break;
            }
        }

        if (attempts <= 0)
        {
            attempts = pathsAvailable;
            for (; attempts > 0; attempts--)
            {
                lastPathFollowed = (lastPathFollowed + 1) % pathsAvailable;
                if (outputPoints[lastPathFollowed].inputPoint != null)
                    break;
            }
        }

        itemReceived.pathToFollowIndex = lastPathFollowed;
        itemInPreMid[lastPathFollowed] = true;
        isEmpty = false;
    }
}
