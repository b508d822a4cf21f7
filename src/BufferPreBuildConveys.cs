using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene pool of the belt previews shown while a path is dragged. Each preview prefab is named like
/// its belt piece in ConveyPathing, ending in the types of its sides (+z, +x, -z, -x): O output,
/// I input, N none.
/// </summary>
public class BufferPreBuildConveys : MonoBehaviour
{
    [SerializeField]
    private GameObject[] preBuildPrefabs;

    public static BufferPreBuildConveys Instance { get; private set; }

    private List<GameObject> previewsInUse = new List<GameObject>();
    private Dictionary<GameObject, GameObject> prefabOfPreview = new Dictionary<GameObject, GameObject>();
    private Dictionary<GameObject, List<GameObject>> freePreviews = new Dictionary<GameObject, List<GameObject>>();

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
    /// A preview whose piece, turned direction quarter turns, has the given side types; null when no
    /// piece has them. The caller places, turns and shows it.
    /// </summary>
    public GameObject GetPreBuildConvey((ConnectionType, ConnectionType, ConnectionType, ConnectionType) cTypes, out int direction)
    {
        ConnectionType[] wanted = { cTypes.Item1, cTypes.Item2, cTypes.Item3, cTypes.Item4 };
        foreach (GameObject prefab in preBuildPrefabs)
        {
            string sides = prefab.name.Substring(prefab.name.Length - 4);
            for (direction = 0; direction < 4; direction++)
            {
                // A quarter turn moves each side to the next index, as Convey.Right does.
                bool matches = true;
                for (int i = 0; i < 4; i++)
                {
                    matches &= SideType(sides[(i - direction + 4) % 4]) == wanted[i];
                }
                if (matches)
                {
                    return TakePreview(prefab);
                }
            }
        }
        direction = 0;
        return null;
    }

    /// <summary>
    /// Hides every preview handed out and takes it back.
    /// </summary>
    public void RecallAllPreBuildConvey()
    {
        foreach (GameObject preview in previewsInUse)
        {
            preview.SetActive(false);
            freePreviews[prefabOfPreview[preview]].Add(preview);
        }
        previewsInUse.Clear();
    }

    private GameObject TakePreview(GameObject prefab)
    {
        if (!freePreviews.TryGetValue(prefab, out List<GameObject> free))
        {
            freePreviews[prefab] = free = new List<GameObject>();
        }

        GameObject preview;
        if (free.Count > 0)
        {
            preview = free[0];
            free.RemoveAt(0);
        }
        else
        {
            preview = Instantiate(prefab, transform);
            prefabOfPreview[preview] = prefab;
        }
        previewsInUse.Add(preview);
        return preview;
    }

    private static ConnectionType SideType(char side)
    {
        return side == 'O' ? ConnectionType.output : side == 'I' ? ConnectionType.input : ConnectionType.none;
    }
}
