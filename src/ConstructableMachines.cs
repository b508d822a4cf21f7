/*
 * Packs where and how a machine is placed on the grid (cell address, world position, offset,
 * rotation) with the prefab, names, hotkey and ID read from a ConstructableMachineData, into one
 * serializable value.
 */
using System;
using UnityEngine;

[Serializable]
public struct ConstructableMachines
{
    public Vector3Int gridAddress;
    public Vector3 placementPosition;
    public Vector3 placementOffSet;
    public Quaternion placementRotation;

    public GameObject MachinePrefab;
    public int UniquePrefabID;
    public string prefabName;

    public string machineName;
    public int hotKey;

    public ConstructableMachines(Vector3Int _gridAddr, Vector3 _placementPosition, Vector3 _placementOffset, Quaternion _placementRot, ConstructableMachineData _constructableData)
    {
        gridAddress = _gridAddr;
        placementPosition = _placementPosition;
        placementOffSet = _placementOffset;
        placementRotation = _placementRot;

        // The prefab reference and identifying fields are read from the data object once, here, so
        // assigning new values to that object later does not change this struct.
        MachinePrefab = _constructableData.ItemPrefab;

        machineName = _constructableData.MachineName;
        hotKey = _constructableData.hotKey;
        UniquePrefabID = _constructableData.UniqueID;
        prefabName = _constructableData.PrefabName;
        placementRotation = _placementRot;
    }
}
