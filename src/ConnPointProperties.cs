using UnityEngine;

/// <summary>
/// Grid and world data for one connection point, with its input and output side.
/// </summary>
public struct ConnPointProperties
{
    public Vector3 gridAddress;
    public Vector3 worldPosition;

    public InputPoint inputPoint;
    public OutputPoint outputPoint;

    public Vector3 inputFlowDirection => inputPoint != null ? inputPoint.flowDirection : Vector3.zero;
    public Vector3 outputFlowDirection => outputPoint != null ? outputPoint.flowDirection : Vector3.zero;


    /// <summary>
    /// Input point address in grids, returns the cell from where the item comes, instead of the one the machine might occupy, in addition to 
    /// te connection point reference. 
    /// 
    /// Will return a default vector 3 if the input point does not exist
    /// </summary>
    public Vector3Int inputFromCellGrid
    {
        get
        {
            // int.MaxValue in every component is the marker for "no input point".
            if (inputPoint == null) { return (new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue)); }

            // Floor rather than a cast, so negative fractional addresses round down.
            Vector3Int finalAdd = new Vector3Int((int)Mathf.Floor(gridAddress.x), (int)Mathf.Floor(gridAddress.y), (int)Mathf.Floor(gridAddress.z));

            // One through z axis
            if (inputFlowDirection.z > 0.2f) finalAdd.z -= 1;
            // Ex one  x axis
            else if (inputFlowDirection.x > 0.2f) finalAdd.x -= 1;

            return (finalAdd);
        }
    }

    /// <summary>
    /// Output point address in grids, returns the cell from where the item comes, instead of the one the machine might occupy, in addition to 
    /// te connection point reference. 
    /// 
    /// Will return a default vector 3 if the output point does not exist
    /// </summary>
    public Vector3Int outputToCellGrid
    {
        get
        {
            if (outputPoint == null) { return (new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue)); }

            Vector3Int finalAdd = new Vector3Int((int)Mathf.Floor(gridAddress.x), (int)Mathf.Floor(gridAddress.y), (int)Mathf.Floor(gridAddress.z));

            // One through z axis
            if (outputFlowDirection.z < -0.2f) finalAdd.z -= 1;
            // Ex one  x axis
            else if (outputFlowDirection.x < -0.2f) finalAdd.x -= 1;

            return (finalAdd);
        }
    }
}
