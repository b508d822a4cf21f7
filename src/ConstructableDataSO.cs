using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ConstructableDataSO", menuName = "Factory/Constructable Data")]
[System.Serializable]
public class ConstructableDataSO : ScriptableObject
{

    [SerializeField]
    public List<ConstructableMachineData> constructableData;

}
[System.Serializable]
public class ConstructableMachineData
{
    public Vector3Int Size = Vector3Int.zero;
    public string MachineName;
    public int hotKey;
    public GameObject ItemPrefab;
    public int UniqueID;
    public string PrefabName;

    /// <summary>
    /// Returns an empty string when all compared fields match. Otherwise it returns "nameA vs nameB
    /// ===&gt; " followed by each changed field ending in ';'. ItemPrefab is not compared, and the
    /// hotKey difference is labelled "ID".
    /// </summary>
    public static string CompareMachinesData(ConstructableMachineData a, ConstructableMachineData b)
    {
        string n = "";

        if (a.MachineName != b.MachineName)
            n += "MachineNames changed: " + a.MachineName + " vs " + b.MachineName + ";";
        if (a.hotKey != b.hotKey)
            n += $"ID changed: {a.hotKey} vs {b.hotKey};";
        if (a.Size != b.Size)
            n += $"Size changed: {a.Size} vs {b.Size};";
        if (a.UniqueID != b.UniqueID)
            n += $"UniquePrefabID changed: {a.UniqueID} vs {b.UniqueID};";
        if (a.PrefabName != b.PrefabName)
            n += "PrefabName changed: " + a.PrefabName + " vs " + b.PrefabName + ";";

        if (n != "")
            n = a.MachineName + " vs " + b.MachineName + " ===> " + n;

        return n;
    }

    private static string Expand<T>(T[] arraytoexpand)
    {
        return string.Join<T>(", ", arraytoexpand);
    }
}
