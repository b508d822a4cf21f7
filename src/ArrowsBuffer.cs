using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Connection kind of one cell side; any, output, input or none.
/// </summary>
public enum ConnectionType
{
    any, output, input, none
}

public struct CellInputOutput
{
    public ConnectionType top, right, bottom, left;
}
