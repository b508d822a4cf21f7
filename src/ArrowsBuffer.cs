using System.Collections.Generic;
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

/// <summary>
/// Scene pool of the DirectionalArrows shown on build previews and selection cells. It wakes before the
/// other scripts, which read Instance in their Awake.
/// </summary>
[DefaultExecutionOrder(-50)]
public class ArrowsBuffer : MonoBehaviour
{
    [SerializeField]
    private DirectionalArrow arrowPrefab;

    public static ArrowsBuffer Instance { get; private set; }

    private List<DirectionalArrow> freeArrows = new List<DirectionalArrow>();

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// A pooled arrow, or a new one when none is free. The caller parents and starts it.
    /// </summary>
    public DirectionalArrow getArrow()
    {
        if (freeArrows.Count == 0)
        {
            return Instantiate(arrowPrefab);
        }
        DirectionalArrow arrow = freeArrows[0];
        freeArrows.RemoveAt(0);
        return arrow;
    }

    /// <summary>
    /// Hides the arrow and keeps it under the buffer, so it outlives the machine that showed it.
    /// </summary>
    public void retArrow(DirectionalArrow arrow)
    {
        arrow.gameObject.SetActive(false);
        arrow.transform.parent = transform;
        freeArrows.Add(arrow);
    }
}
