/*
 * Holds the list of constructable machines: size, name, hotkey, prefab, id and prefab name. It is
 * a ScriptableObject asset created from Unity's asset menu. CompareMachinesData describes, as
 * text, which fields differ between two entries.
 */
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
    /// Returns "" when all five compared fields match. Otherwise it gives "nameA vs nameB ===&gt; "
    /// followed by one ";"-ended note per difference. ItemPrefab isn't compared, and a hotKey
    /// change is reported as "ID changed".
    /// </summary>
    public static string CompareMachinesData(ConstructableMachineData a, ConstructableMachineData b)
    {
        string returnString = "";

        if (a.MachineName != b.MachineName)
            returnString += "MachineNames changed: " + a.MachineName + " vs " + b.MachineName + ";";
        if (a.hotKey != b.hotKey)
            returnString += $"ID changed: {a.hotKey} vs {b.hotKey};";
        if (a.Size != b.Size)
            returnString += $"Size changed: {a.Size} vs {b.Size};";
        if (a.UniqueID != b.UniqueID)
            returnString += $"UniquePrefabID changed: {a.UniqueID} vs {b.UniqueID};";
        if (a.PrefabName != b.PrefabName)
            returnString += "PrefabName changed: " + a.PrefabName + " vs " + b.PrefabName + ";";

        if (returnString != "")
            returnString = a.MachineName + " vs " + b.MachineName + " ===> " + returnString;

        return returnString;
    }

    private static string Expand<T>(T[] arraytoexpand)
    {
        return string.Join<T>(", ", arraytoexpand);
    }
}
