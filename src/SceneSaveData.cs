/*
 * Serializable scene snapshot: SceneSaveData holds an array of MachinesSaveData, each carrying its
 * own ItemsSaveData array, plus one PlayerSaveData for the rig and camera.
 */
using UnityEngine;

[System.Serializable]
public struct MachinesSaveData
{
    public Vector3Int gridAddress;
    public Vector3 placementPosition;
    public Vector3 placementOffSet;
    public Quaternion placementRotation;
    public float speed;
    public string MachineName;
    public GameObject ItemPrefab;
    public int UniquePrefabID;
    public ItemsSaveData[] ItemsIn;
}

[System.Serializable]
public struct ItemsSaveData
{
    public GameObject ItemPrefab;
    public string ItemName;
    public float pathPosition;
    /// <summary>
    /// Index of the path the item follows, read together with pathPosition along it.
    /// </summary>
    public int pathToFollowIndex;
    public Vector3 entryPoint;
}

[System.Serializable]
public struct SceneSaveData
{
    public MachinesSaveData[] Machines;
    public PlayerSaveData PlayerSceneData;
}
