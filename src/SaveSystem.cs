/*
 * Writes and reads JSON files with a .fact extension under Application.persistentDataPath, one per
 * game session plus one for player settings. Saving has GameManager objects fill a static data
 * struct by ref and then serializes it. Loading parses a file into that struct and passes it to
 * the same objects' Load methods. The static currentGameSessionSaveFile remembers the last session
 * saved or loaded, so a later save with no name goes back to that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SaveSystem : MonoBehaviour
{
    /// <summary>
    /// Row for the save/load list: fileName is the name without .fact, and lastSave is the file's
    /// write time as short date and time text.
    /// </summary>
    public class SaveFile
    {
        public string fileName { get; }
        public string lastSave { get; }
        public SaveFile(string _fileName, string _lastSave)
        {
            fileName = _fileName;
            lastSave = _lastSave;
        }
    }

    public static string playerPrefsSaveFile = "PlayerPrefs.fact";

    [Serializable]
    public struct GameSessionSaveData
    {
        public SceneSaveData SceneSaveData;
    }

    static GameSessionSaveData _saveGameSessionData;
    static PlayerPrefsSaveData _playerSettingsSaveData;
    static string currentGameSessionSaveFile;

    /// <summary>
    /// Unity calls this at startup, so the static save data and the remembered session name start
    /// fresh before any save or load.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    public static void Init()
    {
        _saveGameSessionData = new GameSessionSaveData();
        _playerSettingsSaveData = new PlayerPrefsSaveData();
        currentGameSessionSaveFile = null;
    }

    public static SaveSystem Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        else
        {
            Instance = this;
        }
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Adds .fact only when it is missing, so "Base1" and "Base1.fact" both map to
    /// persistentDataPath + "/Base1.fact".
    /// </summary>
    public string SaveFileName(string _fileName)
    {
        if (!_fileName.EndsWith(".fact"))
        {
            _fileName += ".fact";
        }

        return Application.persistentDataPath + "/" + _fileName;
    }

    public bool SaveGameSession(string _fileName = null, bool _force = false)
    {
        // Null, empty or one-character names count as no name: the current session file is reused,
        // or a new one is named from the current date and time.
        if (_fileName == null || _fileName.Length < 2)
        {
            if (currentGameSessionSaveFile == null)
            {
                // Slashes and colons in the date and time text become dashes, because a slash is a
                // path separator and a colon is not allowed in Windows file names.
                currentGameSessionSaveFile = (DateTime.Now.ToShortDateString() + "-" + DateTime.Now.ToShortTimeString()).Replace('/', '-').Replace(':', '-');
            }
            _fileName = currentGameSessionSaveFile;
        } else
        {
            if (_fileName.EndsWith(".fact"))
            {
                // Strips the 5-character extension so the name can be compared with
                // currentGameSessionSaveFile, which is kept without it.
                _fileName = _fileName.Substring(0, _fileName.Length - 5);
            }

            // Saving again under the current session's own name skips the existence check, so that
            // file is overwritten.
            if (_fileName != currentGameSessionSaveFile)
            {
                if (File.Exists(SaveFileName(_fileName)) && !_force){
                    return false;
                }
                currentGameSessionSaveFile = _fileName;
            }
        }

        HandleSessionSaveData();

        string json = JsonUtility.ToJson(_saveGameSessionData, true);

        File.WriteAllText(SaveFileName(currentGameSessionSaveFile), json);

        return true;
    }

    public bool SavePlayerPrefs()
    {
        HandlePlayerPrefsSave();

        string json = JsonUtility.ToJson(_playerSettingsSaveData, true);

        File.WriteAllText(SaveFileName(playerPrefsSaveFile), json);

        return true;
    }

    /// <summary>
    /// ref lets each callee write straight into the field stored in the static struct rather than
    /// into a copy.
    /// </summary>
    void HandleSessionSaveData()
    {
        // Player Save Data
        GameManager.Instance.PlayerMovement.Save(ref _saveGameSessionData.SceneSaveData.PlayerSceneData);

        // Save related classes
        GameManager.Instance.BuildSystemBase.Save(ref _saveGameSessionData.SceneSaveData);
    }

    void HandlePlayerPrefsSave()
    {
        GameManager.Instance.SaveUserPrefs(ref _playerSettingsSaveData);
    }

    public bool LoadGameSession(string _fileName)
    {


        if (_fileName.EndsWith(".fact"))
        {
            _fileName = _fileName.Substring(0, _fileName.Length - 5);
        }
        string saveFile = SaveFileName(_fileName);

        if (!File.Exists(saveFile))
        {
            return false;
        }

        // Set before the file is parsed, so a later SaveGameSession with no name writes back to
        // this loaded file.
        currentGameSessionSaveFile = _fileName;

        string content = File.ReadAllText(saveFile);

        _saveGameSessionData = JsonUtility.FromJson<GameSessionSaveData>(content);

        HandleSessionLoadData();

        return true;
    }

    public bool LoadPlayerPrefs()
    {
        if (!File.Exists(SaveFileName(playerPrefsSaveFile)))
        {
            return false;
        }

        string content = File.ReadAllText(SaveFileName(playerPrefsSaveFile));

        _playerSettingsSaveData = JsonUtility.FromJson<PlayerPrefsSaveData>(content);

        HandlePlayerPrefsLoadData();

        return true;
    }

    void HandleSessionLoadData()
    {
        GameManager.Instance.PlayerMovement.Load(_saveGameSessionData.SceneSaveData.PlayerSceneData);
        GameManager.Instance.BuildSystemBase.Load(_saveGameSessionData.SceneSaveData);
    }

    void HandlePlayerPrefsLoadData()
    {
        GameManager.Instance.LoadUserPrefs(_playerSettingsSaveData);
    }

    public List<SaveFile> ReturnFileList()
    {
        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] info = dir.GetFiles("*.fact");

        // Newest first: b is compared with a to reverse the usual order.
        Array.Sort(info, (a, b) => b.LastWriteTime.CompareTo(a.LastWriteTime));

        List<SaveFile> saveFiles = new List<SaveFile>();

        foreach (FileInfo file in info)
        {
            // Drops the 5-character ".fact". The settings file also matches "*.fact", so it is
            // left out.
            if (file.Name == playerPrefsSaveFile) { continue; }
            string fileName = file.Name.Substring(0, file.Name.Length - 5);
            saveFiles.Add(new SaveFile(fileName, file.LastWriteTime.ToShortDateString() + " " + file.LastWriteTime.ToShortTimeString()));
        }

        return saveFiles;
    }
}
