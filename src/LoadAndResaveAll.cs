using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadAndResaveAll : MonoBehaviour
{
    // used to load and resave all save files present in the computer
    // used to add newly created scriptable objects to the current save files
    
    [SerializeField] private bool runOnStart = false;
    /// <summary>
    /// Seconds between loading a file and resaving it, giving the loaded level time to build before
    /// saving.
    /// </summary>
    [SerializeField] private float waitTimeBetweenSave = 10;
    
    
    private List<SaveSystem.SaveFile> filesList;
    private int counter = 0;
    
    void Start()
    {    
        // run once and then disable/delete component, after changes have been made
        if (runOnStart)
        {
            // The file list is captured once; files created during the run are not included.
            filesList = SaveSystem.Instance.ReturnFileList();
            StartCoroutine(LoadAndSave());
        }
    }

    private IEnumerator LoadAndSave()
    {
        // The two-second head start lets the scene finish starting before the first load.
        if (counter == 0)
        {
            yield return new WaitForSeconds(2);
        }

        while (counter < filesList.Count)
        {
        
            // Each file is loaded, left for waitTimeBetweenSave, then saved under the same name,
            // one at a time in list order.
            SaveSystem.Instance.LoadGameSession(filesList[counter].fileName);
            Debug.Log($"Loaded: {filesList[counter].fileName} {counter} / {filesList.Count}");

            yield return new WaitForSeconds(waitTimeBetweenSave);
            SaveSystem.Instance.SaveGameSession(filesList[counter].fileName, true);
            Debug.Log($"Saved: {filesList[counter].fileName}");
        
            counter++;
        }

    }
}
