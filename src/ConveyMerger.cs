using UnityEngine;

/// <summary>
/// Merge piece: several inputs share one output. The pre-mid, mid and post-mid flags per input act
/// as a lock, so only one item is ever in the shared middle section at a time.
/// </summary>
public class ConveyMerger : MachineBase {
    [SerializeField]
    private int pointsInPath = 4;



    [SerializeField]
    private float preMidPoint;
    [SerializeField]
    private float postMidPoint;

    private bool[] itemInPreMid;
    private bool[] itemInMid;
    private bool[] itemInPostMid;
    /// <summary>
    /// Real-time stamp of the last move on each input. It is used to decide fairly which waiting
    /// input may enter the middle next.
    /// </summary>
    private float[] lastTimeMoved;


    protected override void Awake() {
        isConveyorBelt = true;

        // The arrays are sized from pathsAvailable before base.Awake runs, so that value must
        // already be set by serialization at this point.
        itemInPreMid = new bool[pathsAvailable];
        itemInMid = new bool[pathsAvailable];
        itemInPostMid = new bool[pathsAvailable];
        lastTimeMoved = new float[pathsAvailable];
        for (int i = 0; i < pathsAvailable; i++) {
            itemInPreMid[i] = false;
            itemInMid[i] = false;
            itemInPostMid[i] = false;
            lastTimeMoved[i] = Time.realtimeSinceStartup;
        }

        preMidPoint = Mathf.Clamp(1.25f * itemsSize / worldCellSize, 0f, .45f);
        // Uses 3.125 rather than the 3.75 in the deflector. With itemsSize 1 and worldCellSize 8
        // it gives 0.39, which is clamped up to 0.55.
        postMidPoint = Mathf.Clamp(3.125f * itemsSize / worldCellSize, 0.55f, 1f);

        base.Awake();
    }

    // Update is called once per frame
    protected void FixedUpdate() {

        if (debugMe) { Debug.Log("Debug: " + gameObject.name); }

        if (isEmpty || mode != OperatingMode.moving) { return; }

        //Calculating the amount to move each frame
        float deltaMove = speed * GameManager.Instance.playerGameSpeedMultiplier * Time.deltaTime;




        //Itterating for each item
        for (int i = 0; i < ItemsIn.Count; i++) {

            Item currentItem = ItemsIn[i];
            int currentItemFollowPath = currentItem.pathToFollowIndex;
            float currentItemPos = currentItem.itemPathPosition;


            //Check if item is in the end of the belt
            if (currentItemPos == 1) {
                // Same rule as the deflector: after RemoveAt, stop this tick so the shifted list
                // is not walked with stale indices.
                if (SendItemIndex(i)) { return; }// this is to avoid stuttering if an item reaches the end of the belt, start sending items and an item is moved after that. It falses that the path is "empty" for a few frames.
                continue;
            }



            //conditions for item
            bool preMidTrue = (currentItemPos < preMidPoint);
            // Zones are captured before the move so that crossings can be detected afterwards.
            bool midTrue = (currentItemPos >= preMidPoint && currentItemPos < postMidPoint);



            //CALCULATING THE DISTANCE OF THE ITEM TO THE ONE IN FRONT
            float distAhead = CalcDistAhead(currentItem);


            //MOVING ITEM 
            float deltaMoveUsed = Mathf.Min(deltaMove, distAhead);

            // Moves of 0.01 or less are ignored. This keeps lastTimeMoved from being refreshed by
            // near-zero creeping, which would skew the fairness order.
            if (deltaMoveUsed > 0.01f) {

                // Divides by worldCellSize rather than pathLenght, so the fraction step assumes a
                // path one cell long.
                MoveItem(i, deltaMoveUsed / worldCellSize);
                lastTimeMoved[currentItemFollowPath] = Time.realtimeSinceStartup;


                // An item can jump straight from pre-mid to post-mid in a single large step, so
                // both outcomes are handled.
                if (preMidTrue && currentItem.itemPathPosition >= preMidPoint) {//it was on premid but is no longer

                    itemInPreMid[currentItemFollowPath] = false;

                    if (currentItem.itemPathPosition < postMidPoint) {
                        itemInMid[currentItemFollowPath] = true;
                    } else {
                        itemInPostMid[currentItemFollowPath] = true;
                    }

                } else if (midTrue && currentItem.itemPathPosition >= postMidPoint) {
                    itemInMid[currentItemFollowPath] = false;
                    itemInPostMid[currentItemFollowPath] = true;
                }
            }
        }
    }//end fixedUpdate

    /// <summary>
    /// Rebuilds all zone flags from the actual item positions. This corrects any drift in the
    /// incremental updates made in FixedUpdate. When the belt is empty, the timestamps are reset so
    /// no input keeps a stale priority.
    /// </summary>
    private void ResetPositionalMarkers() {
        for (int i = 0; i < pathsAvailable; i++) {
            itemInPreMid[i] = false;
            itemInMid[i] = false;
            itemInPostMid[i] = false;
            if (ItemsIn.Count == 0) { lastTimeMoved[i] = Time.realtimeSinceStartup; }
        }



        foreach (Item item in ItemsIn) {
            int itemPath = item.pathToFollowIndex;

            if (item.itemPathPosition < preMidPoint) { itemInPreMid[itemPath] = true; } else if (item.itemPathPosition < postMidPoint) { itemInMid[itemPath] = true; } else { itemInPostMid[itemPath] = true; }
        }
    }

    protected override void SetPathToFollow() {
        // Starts at infinity so the first path always sets the minimum. If pathsAvailable is 0,
        // the value stays infinite.
        pathLenght = Mathf.Infinity;
        for (int i = 0; i < pathsAvailable; i++) {
            pathsToFollowArray[i] = new ItemPathToFollow(inputPoints[i], outputPoints[0], pointsInPath,worldCellSize, itemsSize);
            pathLenght = Mathf.Min(pathLenght, pathsToFollowArray[i].pathLenght);
        }
    }

    public override void AddItem(Item itemToAdd) {//used when a new item is created within this instance
        base.AddItem(itemToAdd);
        DeterminePathToFollow(itemToAdd);
        ResetPositionalMarkers();
    }
    public override void AddItemRaw(Item itemToAdd) {
        base.AddItemRaw(itemToAdd);

        // If no input matches the entry point, pathToFollowIndex is left as it was.
        for (int i = 0; i < inputPoints.Count; ++i) {
            if (itemToAdd.entryPoint == inputPoints[i].gridPosition) { 
                itemToAdd.pathToFollowIndex = i;
                itemInPreMid[i] = true;
                break;
            }
        }

        isEmpty = false;
        ResetPositionalMarkers();
    }
    public override void DestroyItem(Item item) {
        int itemPath = item.pathToFollowIndex;
        // Clears the flag for the destroyed item's zone. The full reset afterwards restores the
        // flag if another item on that path is still in the same zone.
        if(item.itemPathPosition < preMidPoint) { itemInPreMid[itemPath] = false; }
        else if(item.itemPathPosition < postMidPoint) { itemInMid[itemPath] = false; }
        else { itemInPostMid[itemPath] = false;  }

        base.DestroyItem(item);

        ResetPositionalMarkers();
    }

    public override bool CanTakeItem(int inputRefIndex) {
        if (!canTakeItem) { return false; }
        // Blocks a new item while this input already has one in pre-mid, and blocks every input
        // while any item is in the mid section.
        if (itemInPreMid[inputRefIndex]) { return false; }//there is an item same path in premid, belt cannot get more items
        for (int i = 0; i < pathsAvailable; i++) { if (itemInMid[i]) { return false; } }//there is an item in the crossing point, dont allow new ones!
        return true;
    }

    private float CalcDistAhead(Item itemToCheck) {
        //get necessary variables
        int pathOfMyItem = itemToCheck.pathToFollowIndex;
        float posOfMyItem = itemToCheck.itemPathPosition;


        //Avoid sending items to the middle of the belt
        if (posOfMyItem < preMidPoint) { //In case item is NOT in the crossing point
            float lowestLastMovedTime = Mathf.Infinity;

            for (int i = 0; i < pathsAvailable; ++i) {
                // While any item is in the mid section, this item may only advance to just short
                // of preMidPoint, so it never enters the crossing. The 1e-7 margin keeps it below
                // the boundary. The fraction gap is converted to world units.
                if (itemInMid[i]) { return Mathf.Max(0f, (preMidPoint - posOfMyItem) - 0.0000001f) * worldCellSize; }//itemIsInMid dont allow any speed

                if (itemInPreMid[i]) { lowestLastMovedTime = Mathf.Min(lowestLastMovedTime, lastTimeMoved[i]); }
            }
            // Only the waiting input with the oldest lastTimeMoved may enter the mid section. If
            // two inputs share the same stamp, both pass this check.
            if (lowestLastMovedTime != lastTimeMoved[pathOfMyItem]) { return Mathf.Max(0f, (preMidPoint - posOfMyItem) - 0.0000001f) * worldCellSize; }//allow item to enter mid only if it is the last one of the inputs to send it
        } else if (posOfMyItem < postMidPoint) { //In case item is on the crossing point

            // While an item sits in post-mid on any path, a mid item is held before 0.5 instead of
            // postMidPoint. If it is already past 0.5, it gets 0.
            for (int i = 0; i < pathsAvailable; ++i) { if (itemInPostMid[i]) { return Mathf.Max(0f, (0.5f - posOfMyItem) - 0.0000001f) * worldCellSize; } }//itemIsInPostMid dont allow any speed
        }

        //no return means its in preMid or postMid. allow speed 
        return outputPoints[0].CalcSpace(itemToCheck);
    }


    /// <summary>
    /// The single output is shared by every path. The zone flags are rebuilt after each removal.
    /// </summary>
    private bool SendItemIndex(int index) {
        bool itemSend = outputPoints[0].SendItem(ItemsIn[index]);

        if (itemSend) {
            ++totalItemsOutput;
            ItemsIn.RemoveAt(index);
            isEmpty = ItemsIn.Count == 0;
            ResetPositionalMarkers();
        }
        return itemSend;
    }

    public void DeterminePathToFollow(Item itemReceived) {
        itemReceived.itemPathPosition = 0;

        for (int i = 0; i < inputPoints.Count; ++i) {
            if (itemReceived.entryPoint == inputPoints[i].gridPosition) {
                itemReceived.pathToFollowIndex = i;
                itemInPreMid[i] = true;
                break;
            }
        }

        isEmpty = false;
    }
}//end class
