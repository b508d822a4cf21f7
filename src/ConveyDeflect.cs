using System;
using UnityEngine;

/// <summary>
/// Belt piece with two independent paths, each running from inputPoints[i] to outputPoints[i]. An
/// item keeps the path picked from its entry point until it leaves.
/// </summary>
public class ConveyDeflect : MachineBase {
    [SerializeField]
    private int pointsInPath = 4;

    private float preMidPoint;
    private float postMidPoint;

    protected override void Awake() {
        isConveyorBelt = true;

        // Fractions of the path, clamped so the pre-mid mark stays at or below 0.45 and the
        // post-mid mark at or above 0.55. With itemsSize 1 and worldCellSize 8: pre = 0.15625,
        // post = 0.46875, which is then clamped up to 0.55.
        preMidPoint = Mathf.Clamp(1.25f * itemsSize / worldCellSize, 0f, .45f);
        postMidPoint = Mathf.Clamp(3.75f * itemsSize / worldCellSize, 0.55f, 1f);

        base.Awake();
    }
    // Update is called once per frame
    protected void FixedUpdate() {

        if (debugMe) { Debug.Log("Debug: " + gameObject.name); }

        // Empty or stopped belts skip all work. isEmpty has to be kept in step by every add and
        // send path for this early exit to be correct.
        if (isEmpty || mode != OperatingMode.moving) { return; }

        //Calculating the amount to move each frame
        float deltaMove = speed * GameManager.Instance.playerGameSpeedMultiplier * Time.deltaTime;


        //Itterating for each item
        for (int i = 0; i < ItemsIn.Count; i++) {

            Item currentItem = ItemsIn[i];
            float currentItemPos = currentItem.itemPathPosition;

            //Check if item is in the end of the belt
            if (currentItemPos == 1) {
                // Returning after a send matters because RemoveAt shifts the list, so continuing
                // would skip or misindex the next item. The item that was not sent stays at
                // position 1 and is retried on the next tick.
                if (SendItemIndex(i)) { return; }// this is to avoid stuttering if an item reaches the end of the belt, start sending items and an item is moved after that. It falses that the path is "empty" for a few frames.
                continue;
            }


            //CALCULATING THE DISTANCE OF THE ITEM TO THE ONE IN FRONT
            float distAhead = CalcDistAhead(currentItem);

            // The move is capped so an item never closes the gap below minSpaceBetweenItems. If
            // the gap is already short, distAhead can be negative, and the item does not move.
            float deltaMoveUsed = Mathf.Min(deltaMove, distAhead);

            // The distance moved in world units is turned into a path fraction using the shorter
            // of the two path lengths, so both paths advance at the same fractional rate.
            if (deltaMoveUsed > 0) { MoveItem(i, deltaMoveUsed / pathLenght); }
        }
    }
                    


    protected override void SetPathToFollow() {
        pathsToFollowArray[0] = new ItemPathToFollow(inputPoints[0], outputPoints[0], pointsInPath,worldCellSize, itemsSize);
        pathsToFollowArray[1] = new ItemPathToFollow(inputPoints[1], outputPoints[1], pointsInPath,worldCellSize, itemsSize);
        // The shorter path sets the fraction step. Items on the longer path therefore cover a
        // little more world distance per tick.
        pathLenght = Mathf.Min(pathsToFollowArray[0].pathLenght, pathsToFollowArray[1].pathLenght);
    }


    public override void AddItem(Item itemToAdd) {
        base.AddItem(itemToAdd);
        DeterminePathToFollow(itemToAdd);
    }
    public override void AddItemRaw(Item itemToAdd) {
        base.AddItemRaw(itemToAdd);

        // A raw add keeps the item's current itemPathPosition, unlike AddItem, which resets it to
        // 0. The entry point must match one of the two inputs or the add throws.
        if (itemToAdd.entryPoint == inputPoints[0].gridPosition) { itemToAdd.pathToFollowIndex = 0; }
        else if (itemToAdd.entryPoint == inputPoints[1].gridPosition) { itemToAdd.pathToFollowIndex = 1; }
        else { throw new InvalidOperationException($"Conveyor Cross {gameObject.name} item received {itemToAdd.gameObject.name} has no valid entryPoint"); }

        isEmpty = false;
    }


    /// <summary>
    /// Resets the item to the start of its path. It throws if the entry cell is neither input, so
    /// callers must set entryPoint first.
    /// </summary>
    public void DeterminePathToFollow(Item itemReceived) {
        itemReceived.itemPathPosition = 0;
        if (itemReceived.entryPoint == inputPoints[0].gridPosition) { itemReceived.pathToFollowIndex = 0; }
        else if (itemReceived.entryPoint == inputPoints[1].gridPosition) { itemReceived.pathToFollowIndex = 1; }
        else { throw new InvalidOperationException($"Conveyor Cross {gameObject.name} item received {itemReceived.gameObject.name} has no valid entryPoint"); }

        isEmpty = false;
    }


    public override bool CanTakeItem(int inputRefIndex) {
        if(canTakeItem == false) { return false; }

        // Takes an item only when the space behind that input is more than 0.1. Each input is
        // checked on its own, so the two paths never block each other here.
        return inputPoints[inputRefIndex].spaceBack > .1f;
    }




    /// <summary>
    /// Returns the free distance ahead on the item's own path: the output point's space when nothing
    /// is ahead, else the gap to the next item less the minimum spacing. Items on the other path are
    /// ignored because the two paths do not collide.
    /// </summary>
    private float CalcDistAhead(Item itemToCheck) {
        //get necessary variables
        int pathOfMyItem = itemToCheck.pathToFollowIndex;

        //var to store nearest item in front
        bool itemIsEmpty = true;
        Item nearestItemInFront = null;



        //check each item to get nearest item in front
        for (int i = 0; i < ItemsIn.Count; i++) {
            // Only items strictly ahead on the same path count. An item at the same position is
            // not treated as blocking.
            if (ItemsIn[i].pathToFollowIndex != pathOfMyItem || ItemsIn[i].itemPathPosition <= itemToCheck.itemPathPosition) { continue; }//item that does not follow same path
            if (itemIsEmpty == false) {
                if (ItemsIn[i].itemPathPosition < nearestItemInFront.itemPathPosition) { nearestItemInFront = ItemsIn[i]; }
            } else {
                itemIsEmpty = false;
                nearestItemInFront = ItemsIn[i];
            }//end if/else for itemCounter <= 1
        }//end for loop checking next item

        if (itemIsEmpty) {
            // If nothing is ahead, the free space comes from the output point, which can reflect
            // the next machine's load.
            return outputPoints[pathOfMyItem].CalcSpace(itemToCheck);
        } else {
            return Item.SimpleDistance(itemToCheck, nearestItemInFront) - minSpaceBetweenItems;
        }
    }



    /// <summary>
    /// Removes the item only when the output accepted it. The caller must stop iterating after a
    /// true result because the list indices shift.
    /// </summary>
    private bool SendItemIndex(int index) {
        //check if can send
        int itemPath = ItemsIn[index].pathToFollowIndex;
        bool itemSend = outputPoints[itemPath].SendItem(ItemsIn[index]);



        if (itemSend) {
            ++totalItemsOutput;
            ItemsIn.RemoveAt(index);
            isEmpty = ItemsIn.Count == 0;
        }
        return itemSend;
    }

    protected override void SetConnectionsArray() {
        base.SetConnectionsArray();
        // Input i gets reference index i, and this is what CanTakeItem(inputRefIndex) relies on.
        // Both inputs and outputs are registered by grid position.
        for (int i = 0; i < 2; i++) {
            inputPoints[i].connectionReferenceIndex = i;
            allConnectPoints[inputPoints[i].gridPosition] = inputPoints[i];
            allConnectPoints[outputPoints[i].gridPosition] = outputPoints[i];
        }
    }
}
