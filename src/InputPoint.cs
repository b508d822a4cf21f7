using System;
using UnityEngine;

public class InputPoint : ConnectPointBase
{
    public OutputPoint outputPoint;

    public InputPoint(Transform _pointTransform, MachineBase _parentMachine, int _connectionReferenceIndex = -1)
        : base(ConnectionType.input)
    {
        transform = _pointTransform;
        parentMachine = _parentMachine;
        connectionReferenceIndex = _connectionReferenceIndex;
    }

    public override float CalcSpace(Item item)
    {
        // Space is measured against the flow, back from the entry point.
        return Utils.BoundToPointDistance(item.bounds, position, -flowDirection);
    }

    /// <summary>
    /// Returns the free space back from this input point that can be filled up with items. <br/>
    /// <br/>
    /// If the parentMachine holds no items, the space is the entire cell, from the entry grid address point (worldCellSize). <br/>
    /// 
    /// 2) When a parent machine holds items, the space available is the minumum of (entry grid point (worldCellSize) - item.maxLenght) for each item <br/>
    /// <br/> 
    /// For this same InputPoint, as such, the function for 2 could return PathPosition less than 0, meaning machines could entered by its predessecor at about 
    /// half the machines size, given that items move towards the center of a machine. <br/>
    /// <br/>
    /// This means that,  f the next machine is taller than the previous one, the previous machine must take items in the latter 
    /// stages of its path, while ensuring the next machine can take an item. Bigger machines taking items from smaller ones is allowed, this is,          
    /// circunstances under which it becomes impossible for the exit point of the smaller machine to send an item, and for the the bigger machine when there is consumption at its exit. <br/>
    /// <br/>
    /// PathPosition values smaller than 0 valid if there are no items in the parentMachine. 
    /// </summary>
    public float spaceBack
    {
        get
        {
            // An empty machine offers the whole cell, worldCellSize.
            if (parentMachine.itemsInCount == 0)
                return (worldCellSize);

            return (minSpaceBack());
        }
    }

    /// <summary>
    /// Returns the minimum distance between any item in ItemIn and the position of the InputPoint. 
    /// 
    /// </summary>
    /// <returns></returns>
    private float minSpaceBack()
    {
        // Starts at worldCellSize, so the result is never larger than one cell.
        float minspaceBack = worldCellSize;

        foreach (Item item in parentMachine.ItemsIn)
        {
            minspaceBack = System.Math.Min(minspaceBack, CalcSpace(item));
        }

        return minspaceBack;
    }

    /// <summary>
    /// Restores a saved item with its recorded path position and index; capacity is not checked.
    /// </summary>
    public bool AddItemRaw(Item item, float pathPosition, int pathToFollowIndex)
    {
        // A destroyed transform means the machine is gone; the link is dropped and the call fails.
        if (transform == null)
        {
            Disconnect();
            return false;
        }
        item.machineInCharge = parentMachine;
        item.itemPathPosition = pathPosition;
        item.pathToFollowIndex = pathToFollowIndex;
        item.entryPoint = gridPosition;
        float distPosToBottom = item.position.y - item.bounds.min.y;
        // The item is lifted by twice its pivot-to-bottom height above the point.
        item.position = position + new Vector3(0, 2 * distPosToBottom, 0);
        parentMachine.AddItemRaw(item);
        return true;
    }
    public bool ReceiveItem(Item item)
    {
        if (transform == null)
        {
            Disconnect();
            return false;
        }
        // Capacity is checked before any item field is changed, so a refusal leaves the item
        // untouched.
        if (!parentMachine.CanTakeItem(connectionReferenceIndex)) 
            return false;

        item.machineInCharge = parentMachine;
        item.itemPathPosition = 0;
        // Path 0 is a starting value; splitters reassign it in AddItem.
        item.pathToFollowIndex = 0;
        item.entryPoint = gridPosition;
        SetItemPosition(item);
        item.gameObject.SetActive(true);
        parentMachine.AddItem(item);
        return true;
    }

    /// <summary>
    /// Sets the item position & rotation to this input point,
    /// Used when a machine is going to instantly take an item to process,
    /// this is,  right after sending an item to a falling artifact
    /// </summary>
    /// <param name="item"></param>
    public void SetItemPosition(Item item)
    {
        item.rotation = rotation;
        float distPosToBottom = item.position.y - item.bounds.min.y;
        // Puts the item half its length back against the flow, so it sits just before the point.
        item.position = position + new Vector3(0, 2 * distPosToBottom, 0) - 0.5f * item.maxLenght * flowDirection;
    }

    public override bool CanConnectTo(ConnectPointBase other)
    {
        if (transform == null)
        {
            Disconnect();
            return false;
        }

        if (other is OutputPoint)
            return connectionBounds.Contains(other.position);

        return false;
    }

    public override void Disconnect(bool fromOtherConn = false)
    {
        if (outputPoint != null)
        {
            // The flag stops the two linked points from calling each other's Disconnect endlessly.
            if (!fromOtherConn)
                outputPoint.Disconnect(true);

            outputPoint = null;
        }
        if (staticArrow != null)
        {
            // An unconnected point shows its static arrow again.
            staticArrow.SetActive(true);
        }
    }

    public override bool ConnectTo(ConnectPointBase other, bool fromOtherConn = false)
    {
        // Only the side that starts the link validates it and connects the other side.
        if (!fromOtherConn)
        {
            if (!CanConnectTo(other))
                return false;
            other.ConnectTo(this, true);
        }

        // The cast relies on CanConnectTo accepting only OutputPoint, or on the caller passing the
        // right type.
        outputPoint = (OutputPoint)other;

        if (staticArrow != null)
        {
            staticArrow.SetActive(false);
        }
           
        return true;
    }
}
