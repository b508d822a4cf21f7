using System.Linq;
using System;
using UnityEngine;

/// <summary>
/// Two crossing paths share a middle section. Path positions run from 0 to 1: below preMidPoint is
/// the entry, between preMidPoint and postMidPoint is the shared middle, and from postMidPoint up
/// is the exit.
/// </summary>
public class ConveyCross : MachineBase
{
    [SerializeField] private float preMidPoint;
    [SerializeField] private float postMidPoint;
    [SerializeField] private int pointsInPath = 4; //needed for small cross with worldcellsize = 1, if > 1, better cross desing
    [SerializeField] private float minBoost = 2f;
    [SerializeField] private float maxBoost = 6f;

    private bool[] itemInPreMid;
    private bool[] itemInMid;
    private bool[] itemInPostMid;
    private float[] lastTimeMoved; //to determine the factory tick, when an item has moved
    private float[] lastWaitingToSend;
    private float[] lastTimeInMid; //dependence timing based
    private float[] lastTimeSent; //dependence timing based
    private int[] countInMid;
    private float boost;

    protected override void Awake()
    {
        isConveyorBelt = true;
        itemInPreMid = new bool[pathsAvailable];
        itemInMid = new bool[pathsAvailable];
        itemInPostMid = new bool[pathsAvailable];
        lastTimeMoved = new float[pathsAvailable];
        lastWaitingToSend = new float[pathsAvailable];
        lastTimeSent = new float[pathsAvailable];
        lastTimeInMid = new float[pathsAvailable];
        countInMid = new int[pathsAvailable];

        for (int i = 0; i < pathsAvailable; i++)
        {
            itemInPreMid[i] = false;
            itemInMid[i] = false;
            itemInPostMid[i] = false;
            lastTimeMoved[i] = Time.realtimeSinceStartup;
            lastWaitingToSend[i] = 0;
            lastTimeSent[i] = 0;
            lastTimeInMid[i] = 0;
            countInMid[i] = 0;
        }
        boost = minBoost;

        // With items of size 0.2 in a cell of size 1, preMidPoint is 0.25 and postMidPoint is
        // 0.75. Large items are capped so the entry ends by 0.45 and the exit starts no earlier
        // than 0.55.
        preMidPoint = Mathf.Clamp(1.25f * itemsSize / worldCellSize, 0, 0.45f);
        postMidPoint = Mathf.Clamp(3.75f * itemsSize / worldCellSize, 0.55f, 1);

        base.Awake();
    }

    protected void FixedUpdate()
    {
        //only for Debug in Inspector
        if (debugMe)
            Debug.Log("Debug: " + gameObject.name);

        if (isEmpty || mode != OperatingMode.moving)
            return;

        // ItemsIn.Count / maxItems is computed before Lerp receives it, so the boost rises from
        // minBoost to maxBoost as the cross fills.
        boost = Mathf.Lerp(minBoost, maxBoost, ItemsIn.Count / maxItems);
        
        // The occupancy flags must be rebuilt before any move decision in this tick.
        UpdatePositions();

        for (int i = 0; i < ItemsIn.Count; i++) //initial state: itemsIn[i].pathToFollowIndex==0
        {
            Item itemToMove = ItemsIn[i];
            int index = itemToMove.pathToFollowIndex;
            bool afterMid, beforePostMid, beforeMid, afterPostMid;

            if (itemToMove.itemPathPosition == 1) //time to send
            {
                // After one item is sent, the rest of this tick is skipped, because RemoveAt has
                // shifted the indices of the items behind it.
                if (SendItemIndex(i)) //when item has been sent, clear reservation afterpostmid
                {
                    itemInPostMid[index] = false;
                    return;
                }
                continue; //it's already at the end of path, there is nothing more to do
            }

            beforeMid = itemToMove.itemPathPosition < preMidPoint;
            afterMid = itemToMove.itemPathPosition >= preMidPoint;
            beforePostMid = itemToMove.itemPathPosition < postMidPoint;
            afterPostMid = itemToMove.itemPathPosition >= postMidPoint;

            float spaceIwant = Mathf.Min(
                boost * speed * GameManager.Instance.playerGameSpeedMultiplier * Time.deltaTime, //no hole: a lot of waiting for pathLenght/4 distance
                CalcDistAhead(itemToMove)); //how far do i first reserve

            //if no distance -> put item back; no sending here, because of fixedframerate quick resent
            if (spaceIwant > .01f)
            {
                MoveItem(i, spaceIwant / pathLenght); //updates itemPathPosition and moves gonmeupdaterate
                lastTimeMoved[index] = Time.realtimeSinceStartup;
            }
        }
    }

    private void UpdatePositions()
    {
        // These counters only ever grow and are compared against each other. When their sum passes
        // 2000, both reset together so the comparison stays balanced.
        if (countInMid[0]+ countInMid[1] > 2000)
        {
            countInMid[0] = countInMid[1] = 0;
        }
        //reset dictionary
        for (int index = 0; index < pathsAvailable; index++)
        {
            itemInPreMid[index] = false;
            itemInMid[index] = false;
            itemInPostMid[index] = false;
        }
        int i;
        for (i = 0; i < ItemsIn.Count; i++)
        {
            Item itemToCheck = ItemsIn[i];
            int index = itemToCheck.pathToFollowIndex;

            //state-update
            itemInPreMid[index] = itemToCheck.itemPathPosition < preMidPoint || itemInPreMid[index];
            itemInMid[index] = (itemToCheck.itemPathPosition >= preMidPoint && itemToCheck.itemPathPosition < postMidPoint)||itemInMid[index];
            itemInPostMid[index] = itemToCheck.itemPathPosition >= postMidPoint || itemInPostMid[index];
            // Every item in the middle section adds one per call, and calls come from both
            // FixedUpdate and CanTakeItem. The count works as a running weight of recent
            // middle-section use per path.
            if(itemInMid[index])
                countInMid[index]++;
        }
    }

    protected override void SetPathToFollow()
    {
        //2nd argument: StartPoint, 3rd argument: Endpoint
        pathsToFollowArray[0] = new ItemPathToFollow(inputPoints[0], outputPoints[0], pointsInPath, worldCellSize, itemsSize);
        pathsToFollowArray[1] = new ItemPathToFollow(inputPoints[1], outputPoints[1], pointsInPath, worldCellSize, itemsSize);
        // Both paths advance by the shorter path length, so the same step moves them the same
        // fraction.
        pathLenght = Mathf.Min(pathsToFollowArray[0].pathLenght, pathsToFollowArray[1].pathLenght);
    }
    public override void AddItem(Item itemToAdd)
    {
        base.AddItem(itemToAdd); //only add, no path calc for case if this conveyor is connected to multiple possible inputs (e.g. CombineMachine)
        DeterminePathToFollow(itemToAdd);
    }
    //pathing is calcualted in function callinh itemConveyAllowed, there has to be a distinction
    public override void AddItemRaw(Item itemToAdd)
    {
        base.AddItemRaw(itemToAdd); 
        isEmpty = false;
    }
    public override void DestroyItem(Item item)
    {
        base.DestroyItem(item);
    }

    public void DeterminePathToFollow(Item itemReceived) //do not remove item "i" => single itemplacer is done here itemReceived
    {
        itemReceived.itemPathPosition = 0f; //we don't have to find the closest point
        // An item is routed by whichever input it entered through. An entry point that matches
        // neither input is a setup error and throws.
        if (itemReceived.entryPoint == inputPoints[0].gridPosition)
        {
            itemReceived.pathToFollowIndex = 0;
        }
        else if (itemReceived.entryPoint == inputPoints[1].gridPosition)
        {
            itemReceived.pathToFollowIndex = 1;
        }
        else
        {
            throw new InvalidOperationException("Conveyor Cross " + gameObject.name +" item received " + itemReceived.gameObject.name +" has no valid entryPoint");
        }
        isEmpty = false;
    }
    public override bool CanTakeItem(int inputRefIndex)
    {
        // Here the input index is used to look up an output point: input i feeds output i.
        if (!canTakeItem||outputPoints[inputRefIndex].inputPoint==null)
        {
            return false;
        }

        //updating neccessary due lower fixedFrameRate, i.e. positions are not up to date, check for intersection itemInPreMid[0]==itemInPreMid[1]==true
        UpdatePositions();

        //not taking item if no free space at converyor entry - conveyor is still reducing itemPathPosition
        if (itemInPreMid[inputRefIndex]) //first case: item hasn't been sent but taken (by advanced conveyor)
            return false;

        return true;
    }

    //returns dist where speed needs to be beahaved accordingly
    private float CalcDistAhead(Item itemToCheck)
    {
        var index = itemToCheck.pathToFollowIndex;
        var position = itemToCheck.itemPathPosition;

        //item has to account for 
        if (position < preMidPoint)
        {
            //~close channel when item is in another or outputpoint has reserved space
            if (itemInMid[0] || itemInMid[1] || itemInPostMid[index])
                return Mathf.Max(0, preMidPoint - position - 0.0000001f) * worldCellSize;
            //~close channel back as long item in the opposite input of channel hasn't requested space for outputpoint/or receive processing points yet
            //e.g. startup: both conveyors had time to spill items on crossElement: then both channel are also free to re-extend torwards
            if (itemInPreMid[1 - index] && countInMid[index]>countInMid[1-index])
                return Mathf.Max(0, preMidPoint - position - 0.0000001f) * worldCellSize;
        }
        else if (position < postMidPoint)
        {
            // Inside the middle section, an item may advance only to position 0.5 while its own
            // exit is still occupied.
            if (itemInPostMid[index])
                return Mathf.Max(0, 0.5f - position) * worldCellSize;
        }

        return outputPoints[index].CalcSpace(itemToCheck);
    }

    private bool SendItemIndex(int index)
    {
        int targetIndex = ItemsIn[index].pathToFollowIndex;
        bool itemSent = outputPoints[targetIndex].SendItem(ItemsIn[index]);

        if (itemSent)
        {
            lastWaitingToSend[targetIndex] = Time.realtimeSinceStartup - lastTimeInMid[targetIndex];
            lastTimeSent[targetIndex] = Time.realtimeSinceStartup;
            totalItemsOutput++;
            // ItemsIn shrinks here, so the caller must not keep iterating by index.
            ItemsIn.RemoveAt(index);
            isEmpty = ItemsIn.Count == 0;
        }
        return itemSent;
    }
                                                                    //ConveyCross Only!
    protected override void SetConnectionsArray() //why do iteams get stucked when placed next to CrossConveyor? free the connectionpoint for other conveyors!
    {
        base.SetConnectionsArray();

        InputPoint tempToInX = null;
        InputPoint tempToInY = null;
        OutputPoint tempToOutX = null;
        OutputPoint tempToOutY = null;

        // Points facing between 45 and 135 degrees, or between 225 and 315 degrees, run east-west
        // and take slot 0. All others run north-south and take slot 1. Each slot must be filled
        // exactly once, or the constructor throws.
        for (int index = 0; index < 2; index++)
        {
            float _yAngle = inputPoints[index].transform.localEulerAngles.y;
            float _yAngleOut = outputPoints[index].transform.localEulerAngles.y;

            // Check if the angles are within the diagonal area
            if ((_yAngle > 45 && _yAngle < 135) || (_yAngle > 225 && _yAngle < 315))
            {
                tempToInX = inputPoints[index]; //east or west
            }
            // Check if the angles are within the other diagonal area
            else
            {
                tempToInY = inputPoints[index]; //north or south
            }

            if ((_yAngleOut > 45 && _yAngleOut < 135) || (_yAngleOut > 225 && _yAngleOut < 315))
            {
                tempToOutX = outputPoints[index]; //east or west
            }
            else
            {
                tempToOutY = outputPoints[index]; //north or south
            }
        }

        //if some points in array are null => setup cross incorrect => exit
        if (tempToInX!=null && tempToInY != null && tempToOutX != null && tempToOutY != null)
        {
            // Assign correct index to the predefined points.
            tempToInX.connectionReferenceIndex = 0; //so far connectionReferenceIndex has been equal to i
            allConnectPoints[tempToInX.gridPosition] = tempToInX;
            inputPoints[0] = tempToInX;
            tempToInY.connectionReferenceIndex = 1;
            allConnectPoints[tempToInY.gridPosition] = tempToInY;
            inputPoints[1] = tempToInY;

            allConnectPoints[tempToOutX.gridPosition] = tempToOutX;
            outputPoints[0] = tempToOutX;
            allConnectPoints[tempToOutY.gridPosition] = tempToOutY;
            outputPoints[1] = tempToOutY;
        }
        else
        {
            throw new Exception("ConveyorCross has incorrect inputs and outputs");
        }
    }
}
