/*
 * Serializable description of a placeable item: names, hotkey, prefab, its ID, ghost object,
 * footprint size and the connection types along each side. ComparaItemsData reports, as text,
 * which of these differ between two instances.
 */
using System;
using UnityEngine;

/// <summary>
/// Serializable data that holds the essential information to create a cell,
/// this is, connections point references, name, etc.
/// </summary>
[Serializable]
public class ItemData
{
    [field: SerializeField] public string ItemName { get; set; }
    [field: SerializeField] public int hotKey { get; set; }

    [field: SerializeField] public GameObject ItemPrefab { get; set; }
    [field: SerializeField] public int UniquePrefabID { get; set; }

    [field: SerializeField] public GameObject OverGhost { get; set; }

    [field: SerializeField] public string PrefabName { get; set; }

    [field: SerializeField] public Vector2Int Size { get; set; } = Vector2Int.one;

    [SerializeField] public ConnectionType[] top;

    [SerializeField] public ConnectionType[] right;

    [SerializeField] public ConnectionType[] bottom;

    [SerializeField] public ConnectionType[] left;


    public static string ComparaItemsData(ItemData a, ItemData b)
    {
        // Each differing field adds one "…;" entry. Identical inputs give an empty string;
        // otherwise both names are put in front.
        string returnString = "";

        if (a.ItemName != b.ItemName)
            returnString += "ItemNames changed: " + a.ItemName + " vs " + b.ItemName + ";";

        if (a.hotKey != b.hotKey)
            returnString += string.Format("ID changed: {0} vs {1};", a.hotKey, b.hotKey);

        if (a.Size != b.Size)
            returnString += string.Format("Size changed: {0} vs {1};", a.Size, b.Size);

        // The four sides are compared in the order top, right, bottom, left.
        returnString += CompareConnectionTypes(a.top, b.top);
        returnString += CompareConnectionTypes(a.right, b.right);
        returnString += CompareConnectionTypes(a.bottom, b.bottom);
        returnString += CompareConnectionTypes(a.left, b.left);

        if (a.UniquePrefabID != b.UniquePrefabID)
            returnString += string.Format("UniquePrefabID changed: {0} vs {1};", a.UniquePrefabID, b.UniquePrefabID);

        if (a.PrefabName != b.PrefabName)
            returnString += "PrefabName changed: " + a.PrefabName + " vs " + b.PrefabName + ";";

        if (returnString != "") returnString = a.ItemName + " vs " + b.ItemName + " ===> " + returnString;

        return returnString;
    }

    private static string Expand<T>(T[] arraytoexpand)
    {
        // Joins the elements with ", " so that arrays can appear in messages.
        return (string.Join(", ", arraytoexpand));
    }

    private static string CompareConnectionTypes(ConnectionType[] a, ConnectionType[] b)
    {
        // A difference in length is reported first. Otherwise only the first unequal element
        // triggers a message, which lists both whole arrays.
        if (a.Length != b.Length)
            return ("different sizes: " + Expand(a) + " vs " + Expand(b) + ";");

        for (int i = 0; i < a.Length; i++)
        {
            if (a[i] != b[i])
                return ("differnt inside: " + Expand(a) + " vs " + Expand(b) + ";");
        }

        return "";
    }
}
