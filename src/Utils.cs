using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grid, bounds and hierarchy helpers shared by the build system, the factory manager, the connection
/// points and the machines.
/// </summary>
public static class Utils
{
    /// <summary>
    /// The cell that holds a world position. The grid is planar, so cells have y = 0, as
    /// MachineBase.GetOccupiedGridCells gives them.
    /// </summary>
    public static Vector3Int WorldToGridCell(Vector3 worldPosition, float worldCellSize)
    {
        return new Vector3Int(Mathf.FloorToInt(worldPosition.x / worldCellSize), 0, Mathf.FloorToInt(worldPosition.z / worldCellSize));
    }

    /// <summary>
    /// World position of a cell's min corner; the inverse of WorldToGridCell.
    /// </summary>
    public static Vector3 GridCellToWorld(Vector3Int gridCell, float worldCellSize)
    {
        return new Vector3(gridCell.x * worldCellSize, 0, gridCell.z * worldCellSize);
    }

    /// <summary>
    /// World union of the renderers under the object, its own included.
    /// </summary>
    public static Bounds getBounds(GameObject gameObject)
    {
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
        {
            return new Bounds(gameObject.transform.position, Vector3.zero);
        }

        Bounds bounds = renderers[0].bounds;
        foreach (Renderer renderer in renderers)
        {
            bounds.Encapsulate(renderer.bounds);
        }
        return bounds;
    }

    /// <summary>
    /// Direct children whose name starts with name, ignoring case: "visual" finds "Visual", and "Input"
    /// finds neither "arrowInput" nor "MiniArrowIn(Clone)".
    /// </summary>
    public static GameObject[] GetGameObjectChildren(GameObject parent, string name)
    {
        List<GameObject> children = new List<GameObject>();
        foreach (Transform child in parent.transform)
        {
            if (child.name.StartsWith(name, System.StringComparison.OrdinalIgnoreCase))
            {
                children.Add(child.gameObject);
            }
        }
        return children.ToArray();
    }

    /// <summary>
    /// How far the point lies beyond the bounds along the direction, measured from the face the
    /// direction leaves through. Negative means the point is inside the bounds.
    /// </summary>
    public static float BoundToPointDistance(Bounds bounds, Vector3 point, Vector3 direction)
    {
        Vector3 halfSize = bounds.size / 2f;
        float reach = Mathf.Abs(direction.x) * halfSize.x + Mathf.Abs(direction.y) * halfSize.y + Mathf.Abs(direction.z) * halfSize.z;
        return Vector3.Dot(point - bounds.center, direction) - reach;
    }

    /// <summary>
    /// Builds one root object holding a label per cell, named and showing the cell's numbers, raised
    /// labelHeight over the cell's middle. The caller keeps the root and only shows or hides it.
    /// </summary>
    public static GameObject DrawGridNumbers(int minX, int maxX, int minZ, int maxZ, float worldCellSize, int labelHeight)
    {
        GameObject root = new GameObject("GridNumbers");
        for (int x = minX; x <= maxX; x++)
        {
            for (int z = minZ; z <= maxZ; z++)
            {
                GameObject label = new GameObject(string.Format("{0}, {1}", x, z));
                label.transform.parent = root.transform;
                label.transform.position = new Vector3((x + 0.5f) * worldCellSize, labelHeight, (z + 0.5f) * worldCellSize);
                label.AddComponent<TextMesh>().text = label.name;
            }
        }
        return root;
    }
}
