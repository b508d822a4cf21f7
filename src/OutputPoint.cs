using UnityEngine;

public class OutputPoint : ConnectPointBase
{
    public InputPoint inputPoint;

    public OutputPoint(Transform _pointTransform, MachineBase _parentMachine)
        : base(ConnectionType.output)
    {
        transform = _pointTransform;
        parentMachine = _parentMachine;
        // Keeps the parent's ItemsIn list, so the parent must create it before its output points.
        conveyorItemsIn = parentMachine.ItemsIn;
    }

    /// <summary>
    /// Used to determine how much space is avaiable to send an item from this output point
    /// to the target input point. 
    /// </summary>
    /// <returns></returns>
    public override float CalcSpace(Item item)
    {
        float spaceBack = Utils.BoundToPointDistance(item.bounds, position, flowDirection);

        if (inputPoint == null) return (spaceBack);

        // A negative spaceBack downstream reduces the sending room; positive room downstream is
        // never added.
        return (spaceBack + Mathf.Min(0, inputPoint.spaceBack));
    }

    /// <summary>
    /// sends the front item that is in the ItemsIn of this output point,
    /// this is,  the item that can receive.
    /// In conveyor belts it will just remove the first item
    /// </summary>
    public bool SendFrontItem()
    {
        if (inputPoint == null || parentMachine.ItemsIn.Count == 0) 
            return false;

        int itemIndex = 0;

        // Picks the first item whose exitPoint is this point; if none matches, the item at index 0
        // is sent.
        for (int i = 0; i < parentMachine.ItemsIn.Count; i++)
        {
            if (parentMachine.ItemsIn[i].exitPoint == position)
            {   itemIndex = i; break; }
        }
        
        bool itemSent = inputPoint.ReceiveItem(parentMachine.ItemsIn[itemIndex]);

        // The item is removed from this machine only after the next machine accepted it.
        if (itemSent) { parentMachine.RemoveItem(parentMachine.ItemsIn[itemIndex]); }

        return itemSent;
    }

    /// <summary>
    /// Sends item to connected machine
    /// </summary>
    /// <param name="itemtoSend"></param>
    /// <returns></returns>
    public bool SendItem(Item itemtoSend)
    {
        if (inputPoint == null ) return false;

        return inputPoint.ReceiveItem(itemtoSend);
    }

    public override bool CanConnectTo(ConnectPointBase other)
    {
        if (transform == null) { Disconnect(); return false; }

        if (other is InputPoint)
            return connectionBounds.Contains(other.position);

        return false;
    }

    public override void Disconnect(bool fromOtherConn = false)
    {
        if (inputPoint != null)
        {
            if (!fromOtherConn)
                inputPoint.Disconnect(true);

            inputPoint = null;
        }

        if (staticArrow != null)
            staticArrow.SetActive(true);
    }

    public override bool ConnectTo(ConnectPointBase other, bool fromOtherConn = false)
    {
        if (!fromOtherConn)
        {
            if (!CanConnectTo(other))
                return false;
            // The reverse call passes true, so the other side neither re-checks nor calls back.
            other.ConnectTo(this, true);
        }
        inputPoint = (InputPoint)other;
        if (staticArrow != null)
            staticArrow.SetActive(false);

        return true;
    }
}
