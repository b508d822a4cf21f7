using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as host/ does and drives it by typed lines, stepping frames without waiting.
/// </summary>
public static class Play
{
    public static StringWriter Output { get; private set; }
    public static string DataFolder { get; private set; }

    // Starts from scene 0 with a fresh save folder (or the last one) and waits for the main menu.
    public static void Start(bool keepSaves = false)
    {
        if (!keepSaves || DataFolder == null)
        {
            string previous = System.Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            if (DataFolder != null && Directory.Exists(previous)) Directory.Delete(previous, true);
            string config = Path.Combine(Path.GetTempPath(), "factory-tests-" + Path.GetRandomFileName());
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            DataFolder = Path.Combine(config, "unity3d", "Factory");
        }
        Engine.Reset();
        Engine.Output = Output = new StringWriter();
        Game.Register();
        Engine.Start();
        Engine.Run("wait 1.5");
    }

    public static void Factory(bool keepSaves = false)
    {
        Start(keepSaves);
        Engine.Run("click MainMenu OnPlayBtnClick", "wait 0.1");
    }

    // Moves the pointer over the middle of grid cell (i, j).
    public static string Cell(int i, int j) => $"mouse {580 + 40 * i} {160 + 40 * j}";

    public static void Place(int slot, int i, int j) =>
        Engine.Run($"SelectSlot{slot}", Cell(i, j), "MouseActionButton 1", "MouseActionButton 0");

    public static void Belt(int fromI, int fromJ, int toI, int toJ) =>
        Engine.Run("SelectSlot0", Cell(fromI, fromJ), "MouseActionButton 1", Cell(toI, toJ), "MouseActionButton 0");

    // An extractor on cells (2..3, 2..3) whose first output feeds a belt up to a destroyer on (2..3, 8..9).
    public static void ExtractorToDestroyer()
    {
        Place(1, 2, 2);
        Belt(2, 4, 2, 7);
        Place(2, 2, 8);
    }

    public static BuildSystemBase Build => GameManager.Instance.BuildSystemBase;

    public static MachineBase At(int i, int j) =>
        Build.factoryManager.GetMachineGridPos(new Vector3Int(i, 0, j), out MachineBase machine) ? machine : null;

    public static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);

    public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);

    static FieldInfo Field(object target, string field)
    {
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new System.MissingFieldException(field);
    }
}
