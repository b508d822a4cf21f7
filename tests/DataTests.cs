/*
 * Checks three helpers: the machine and item data comparisons, and the pick from the recent-saves
 * list. Each comparison returns an empty string for equal inputs. Otherwise it returns both names,
 * then one semicolon-ended segment per difference.
 */
using UnityEngine;
using Xunit;

public class DataTests
{
    [Fact]
    public void MachineAndItemDataReportEachDifference()
    {
        var a = new ConstructableMachineData { MachineName = "Belt", hotKey = 1, Size = Vector3Int.one, UniqueID = 5, PrefabName = "p" };
        var b = new ConstructableMachineData { MachineName = "Belt", hotKey = 2, Size = new Vector3Int(2, 1, 2), UniqueID = 5, PrefabName = "p" };
        Assert.Equal("", ConstructableMachineData.CompareMachinesData(a, a));
        // hotKey is reported as "ID changed" and Size as "Size changed". UniqueID and PrefabName
        // are equal, so they add no segment.
        Assert.Equal("Belt vs Belt ===> ID changed: 1 vs 2;Size changed: (1, 1, 1) vs (2, 1, 2);", ConstructableMachineData.CompareMachinesData(a, b));

        ConnectionType[] one = { ConnectionType.input }, two = { ConnectionType.input, ConnectionType.output };
        var c = new ItemData { ItemName = "Ore", top = one, right = one, bottom = one, left = one };
        var d = new ItemData { ItemName = "Ore", top = two, right = one, bottom = new[] { ConnectionType.output }, left = one };
        Assert.Equal("", ItemData.ComparaItemsData(c, c));
        // top differs in length (one side against two) and bottom differs in content, so two
        // segments follow. The equal right and left sides add nothing.
        Assert.Equal("Ore vs Ore ===> different sizes: input vs input, output;differnt inside: input vs output;", ItemData.ComparaItemsData(c, d));
    }

    [Fact]
    public void TheMostRecentSaveWrapsAround()
    {
        LastSavesSO saves = ScriptableObject.CreateInstance<LastSavesSO>();
        // An empty list yields null rather than throwing.
        Assert.Null(saves.getMostRecent());
        saves.add("new");
        saves.savesData.Add(new LevelSave { SaveFileName = "old", UnixTimeSaved = 100 });
        saves.savesData.Add(new LevelSave { SaveFileName = "middle", UnixTimeSaved = 200 });
        Assert.Equal("new", saves.getMostRecent());
        // Of the three entries, offset 1 is expected to give "middle". Offset 3 wraps back to
        // "new", and the negative offset also gives "new".
        Assert.Equal("middle", saves.getMostRecent(1));
        Assert.Equal("new", saves.getMostRecent(3));
        Assert.Equal("new", saves.getMostRecent(-2));
    }
}
