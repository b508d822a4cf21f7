using UnityEngine;

public class ConveySimple : MachineBase {
    [SerializeField]
    private int pointsInPath = 4;
    private bool frontItemReadyToSend;

    protected override void Awake() {
        isConveyorBelt = true;
        
        base.Awake();
        // These are forced after base.Awake, so anything base.Awake sizes from these fields still
        // sees the serialized values.
        pathsAvailable = 1;
        numbOutputs = 1;
        numbInputs = 1;
    }

    // Update is called once per frame
    protected void FixedUpdate() {

        if (debugMe) { Debug.Log("Debug: " + gameObject.name); }

        if(mode != OperatingMode.moving) { return; }

        //Need toi break out for empty belts to impact anything
        if (ItemsIn.Count == 0) { isEmpty = true; return; }
        else { isEmpty = false; }


        //when send an item, check if front item should be ready to send. just to make empty group spawning more clean.
        if (frontItemReadyToSend) {
            // Sending happens before movement, so the slot the front item frees can be used in
            // this same tick.
            if (SendFrontItem()) { frontItemReadyToSend = false; }
            if (isEmpty) { return; }//to check if item was removed. basic precaution
        }


        //Calculating the amount to move each frame
        float deltaMove = speed * GameManager.Instance.playerGameSpeedMultiplier * Time.deltaTime;


        //Itterating for each item
        for (int i = 0; i < ItemsIn.Count; i++) {

            //CALCULATING THE DISTANCE OF THE ITEM TO THE ONE IN FRONT
            float distAhead = CalcDistAhead(i);



            //MOVING ITEM 
            float deltaMoveUsed = Mathf.Min(deltaMove, distAhead);
            if (deltaMoveUsed > 0) {
                // Moves are skipped when there is no room. A negative gap never pulls an item
                // backward.
                MoveItem(i, deltaMoveUsed / pathLenght);
            }

            

            // Index 0 is treated as the front item. Past 0.95 it is flagged, and it is sent at the
            // start of the next tick.
            if (i == 0 && ItemsIn[i].itemPathPosition > .95f) { frontItemReadyToSend = true; }
        }
    }



    private float CalcDistAhead(int itemIndex) {
        //get necessary variables
        if(itemIndex == 0) {//if itemIndex is 0. it is considering the item at the end of the belt
            // Items are assumed to be ordered front to back, so each item's only obstacle is the
            // one at index-1.
            return outputPoints[0].CalcSpace(ItemsIn[itemIndex]) - minSpaceBetweenItems;
        } else {//checking if item has a valid "one in the back"
            return Item.SimpleDistance(ItemsIn[itemIndex], ItemsIn[itemIndex - 1]) - minSpaceBetweenItems;
        }
    }

    private bool SendFrontItem() {
        //check if can send
        if (outputPoints[0].SendFrontItem()) {
            totalItemsOutput++;

            //update if it is the one beeing sent
            if (ItemsIn.Count == 0) {
                isEmpty = true;
            }
            canTakeItem = true;

            return true;
        }//end code if can send
        return false;
    }



    public override void AddItem(Item itemToAdd) {
        base.AddItem(itemToAdd);
        itemToAdd.pathToFollowIndex = 0;
    }
    public override bool CanTakeItem(int inputRefIndex) {
        if (!canTakeItem) { return false; }

        bool canTake = true;

        //calculate distance TO START of path
        if (inputRefIndex < 0) {//if index is smaller than 0 it means it is an internal call
            canTake = inputPoints[0].spaceBack > .1f;
        } else {
            canTake = inputPoints[inputRefIndex].spaceBack > .1f;
        }

        return canTake;
    }

    public override void DestroySelf() {
        base.DestroySelf();
    }



    protected override void SetPathToFollow() {
        // Built without cell and item sizes, unlike the other pieces.
        pathsToFollowArray[0] = new ItemPathToFollow(inputPoints[0], outputPoints[0], pointsInPath);
        pathLenght = pathsToFollowArray[0].pathLenght;
    }
}//end class
