/*
 * Serializable record of one built item: its world, grid and offset placement, prefab, name,
 * hotkey and integer rotation.
 */
using UnityEngine;

[System.Serializable]
public struct ConstructedItems
{
    public Vector3 placementPos;
    public Vector3Int gridAddr;
    public Vector3 placementOffset;
    public int UniquePrefabID;
    public string prefabName;
    public string itemName;
    public int hotKey;
    public int placementRotation;
}
