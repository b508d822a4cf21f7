using System.Collections.Generic;
using System;
using UnityEngine;


public abstract class ConnectPointBase
{
    public ConnectionType myType; //Connection Point Type if is Input, Output or Bidirectional
    public Transform transform; //Game Connecting Point Transform [position component is halg grid block - i.e (1.5, 0, 3.5)
    public MachineBase parentMachine; // Machine that holds this connection points => this
    public List<Item> conveyorItemsIn; // All items in the conveyor belt directed to this connection point
    public int connectionReferenceIndex; //indoex at the machine's connectionArray
    public GameObject staticArrow; // this is an arrow game obj that never "moves" - indicates direction of flow
    public int myCode; // Unique HashCode

    protected ConnectPointBase(ConnectionType _myType)
    {
        myType = _myType;
        // myCode comes from the default reference hash, so it differs per instance but is not a
        // stable identifier across sessions.
        myCode = this.GetHashCode();
    }

    public Vector3 position
    {
        get => transform.position;
        set => transform.position = value;
    }
    public int SetConnIndex(int ind)
    {
        connectionReferenceIndex = ind;
        return myCode;
    }
    //Always half block size, needed for unique key
    public Vector3 gridPosition
    {
        get
        {
            // Both coordinates snap to the nearest half cell, in world cells. For example, with a
            // cell size of 1, x = 1.52 becomes round(3.04) / 2 = 1.5. The y value is dropped so
            // that points at different heights share a key.
            return new Vector3
            {
                x = Mathf.RoundToInt(position.x * 2 / worldCellSize) / 2f,
                y = 0,  //connectionPoints.y has half block size on it => overrite to keep clean
                z = Mathf.RoundToInt(position.z * 2 / worldCellSize) / 2f
            };
        }
    }
    public Quaternion rotation
    {
        get => transform.rotation;
        set => transform.rotation = value;
    }
    public Vector3 flowDirection => transform.forward;
    /// <summary>
    /// The bounds are a cube half a cell wide, centred on the point.
    /// </summary>
    public Bounds connectionBounds => new(position, Vector3.one * (worldCellSize * 0.5f));
    public float worldCellSize { get => parentMachine.worldCellSize; }

    public virtual void SetStaticArrow(GameObject gameObject)
    {
        staticArrow = gameObject;
        staticArrow.transform.position = position;
        staticArrow.transform.rotation = rotation;
        // The arrow is placed first, then reparented with its world pose kept, so it follows the
        // machine afterwards.
        staticArrow.transform.SetParent(parentMachine.transform, true);
    }
    public virtual void ClearStaticArrow()
    {
        if (staticArrow != null)
        {
            staticArrow.SetActive(false);
            GameObject.Destroy(staticArrow);
        }
    }

    public abstract float CalcSpace(Item item); //gives free distance from itemPathPosition to the next obstacle
    public abstract bool CanConnectTo(ConnectPointBase other);
    public abstract bool ConnectTo(ConnectPointBase other, bool fromOtherConn = false);
    public abstract void Disconnect(bool fromOtherConn = false);
}
