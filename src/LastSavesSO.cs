using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = nameof(LastSavesSO), menuName = "Factory/LastSavesData")]
[Serializable]
public class LastSavesSO : ScriptableObject
{
    // hold file names and timestamps

    [SerializeField] public List<LevelSave> savesData;
    
    public void add(string filename)
    {
        savesData.Add(new LevelSave(filename));
    }

    // won't fix past saves here
    public string getMostRecent(int past = 0)
    {
        // Sorts oldest first. The timestamp difference is cast to int for the comparer, so gaps
        // beyond the int range flip sign.
        savesData.Sort((a, b) => (int)(a.UnixTimeSaved - b.UnixTimeSaved));
        int count = savesData.Count;
        
        if (past < 0) past = 0;
        // past wraps around: with 3 saves, past = 3 gives the newest again. With no save recorded
        // there is none to give.
        if (count == 0) return null;
        past %= count;
        
        return savesData[count - past - 1].SaveFileName;
    }
}
