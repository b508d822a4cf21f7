/*
 * Names a save and stamps it with the current UTC time in Unix seconds.
 */
using System;

[Serializable]
public struct LevelSave
{
    public string SaveFileName;
    public long UnixTimeSaved;

    public LevelSave(string fileName)
    {
        SaveFileName = fileName;
        UnixTimeSaved = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
