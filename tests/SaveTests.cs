/*
 * Saves a running factory through the save/load panel and loads it back. Each machine, its speed,
 * its items' path positions and the camera rig must match the file. ResaveTests checks that
 * LoadAndResaveAll loads and rewrites each save, newest first, and leaves the preferences file
 * unchanged.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class SaveTests
{
    /// <summary>
    /// Opens the save panel, types the name and clicks save.
    /// </summary>
    static void Save(string name) => Engine.Run("SaveLoadUI", "type FileNameInput " + name, "click UIManager OnSaveBtnClicked");

    [Fact]
    public void ASavedFactoryLoadsBackWithItsItemsAndCamera()
    {
        Play.Factory();
        // With the multiplier at 2, every saved machine is expected at speed 8.
        Engine.Run("click GameManager SetGlobalSpeedMultiplier 2");
        Play.ExtractorToDestroyer();
        // Three seconds put items on the belts. The keyboard move shifts the rig, so the load
        // below must restore it.
        Engine.Run("wait 3", "MoveKeyboard 0 1", "MoveKeyboard 0 0", "wait 0.1");
        Vector3 rig = CameraManager.Instance.transform.position;
        Save("first");
        string first = File.ReadAllText(Path.Combine(Play.DataFolder, "first.fact"));
        // Saving "first" again and saving an empty name must leave first.fact's text unchanged.
        Save("second");
        Save("first");
        Save("");
        Assert.Equal(first, File.ReadAllText(Path.Combine(Play.DataFolder, "first.fact")));

        Play.Factory(keepSaves: true);
        Engine.Run("SaveLoadUI", "click FileRow OnClick");
        // The clicked row is expected to fill the name field with "second".
        Assert.Equal("second", Play.Get<TMPro.TMP_InputField>(UIManager.Instance, "fileNameOutput").text);
        Engine.Run("type FileNameInput first.fact");
        Engine.Type("click UIManager OnLoadBtnClicked");

        // The raw JSON is read to compare each saved machine with the one now on its grid cell.
        JsonElement[] machines = JsonDocument.Parse(first).RootElement.GetProperty("SceneSaveData").GetProperty("Machines").EnumerateArray().ToArray();
        // Six machines: the extractor, the four belt cells from (2,4) to (2,7), and the destroyer.
        Assert.Equal(6, machines.Length);
        foreach (JsonElement saved in machines)
        {
            JsonElement cell = saved.GetProperty("gridAddress");
            MachineBase machine = Play.At(cell.GetProperty("x").GetInt32(), cell.GetProperty("z").GetInt32());
            Assert.Equal(saved.GetProperty("MachineName").GetString(), machine.uniqueName);
            Assert.Equal(8f, saved.GetProperty("speed").GetSingle());
            Assert.Equal(8f, machine.speed);
            Assert.Equal(saved.GetProperty("ItemsIn").EnumerateArray().Select(i => i.GetProperty("pathPosition").GetSingle()), machine.ItemsIn.Select(i => i.itemPathPosition));
        }
        // More than four items in all must have been saved.
        Assert.True(machines.Sum(m => m.GetProperty("ItemsIn").GetArrayLength()) > 4);
        // After loading, the belt visual at (2,4) is expected at height 1.25.
        Assert.Equal(1.25f, Play.At(2, 4).transform.Find("Visual").Find("belt").position.y);
        Engine.Run("wait 0.1");
        // One frame later the rig is where it was at save time.
        Assert.Equal(rig, CameraManager.Instance.transform.position);
        Assert.Empty(Engine.Errors);
    }
}

public class ResaveTests
{
    [Fact]
    public void LoadAndResaveAllLoadsEachSaveAndSavesItAgain()
    {
        Play.Factory();
        Play.Place(1, 2, 2);
        Engine.Run("SaveLoadUI", "type FileNameInput alpha", "click UIManager OnSaveBtnClicked");
        // beta also holds a destroyer at (6,6), which tells the two loads apart.
        Play.Place(2, 6, 6);
        Engine.Run("SaveLoadUI", "type FileNameInput beta", "click UIManager OnSaveBtnClicked");
        // Applying options writes PlayerPrefs.fact, whose text is kept for the final comparison.
        Engine.Run("click UIManager OnOpenOptionsMenu", "click UIManager OnOptionsApplyChanges");
        string a = Path.Combine(Play.DataFolder, "alpha.fact"), b = Path.Combine(Play.DataFolder, "beta.fact"), prefs = File.ReadAllText(Path.Combine(Play.DataFolder, "PlayerPrefs.fact"));
        // beta's write time is set later than alpha's.
        File.SetLastWriteTime(a, System.DateTime.Now.AddMinutes(-5));
        File.SetLastWriteTime(b, System.DateTime.Now.AddMinutes(-4));

        Play.Start(keepSaves: true);
        Engine.Run("click MainMenu OnPlayBtnClick");
        // runOnStart is switched on by reflection once the factory scene is open.
        Play.Set(Object.FindAnyObjectByType<LoadAndResaveAll>(), "runOnStart", true);
        Engine.Run("wait 3");
        // Three seconds in, beta is loaded, since the destroyer is at (6,6).
        Assert.Equal("Destroyer", Play.At(6, 6).uniqueName);
        Engine.Run("wait 10");
        Assert.Contains("Saved: beta", Play.Output.ToString());
        Assert.True(File.GetLastWriteTime(b) > System.DateTime.Now.AddMinutes(-1));

        Engine.Run("wait 10");
        // Later alpha is rewritten and loaded, so the destroyer is gone and only the extractor
        // remains.
        Assert.True(File.GetLastWriteTime(a) > System.DateTime.Now.AddMinutes(-1));
        Assert.Null(Play.At(6, 6));
        Assert.Equal("Extractor", Play.At(2, 2).uniqueName);
        Assert.Equal(prefs, File.ReadAllText(Path.Combine(Play.DataFolder, "PlayerPrefs.fact")));
        Assert.Empty(Engine.Errors);
    }
}
