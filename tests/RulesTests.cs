/*
 * Checks the factory rules one at a time. These are placement clashes, path finding and its size
 * cap, belt piece choice by sides, merger, splitter, cross and deflect flows, save file naming,
 * hot key assignment, item buffer fallbacks and connection point cells. Most tests open a factory
 * through Play, build with placed machines and belts, then read private state by reflection. Two
 * helpers step frames themselves. Moving asserts that items only advance along a machine's path.
 * Seen collects the item names that pass given cells.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RulesTests
{
    /// <summary>
    /// This only instantiates a prefab, so placement checks run on a machine that was never built.
    /// A yaw of 180 adds one CellSize on x and z, and any other yaw adds nothing. For example, (3,
    /// 5, 180) lands at (4, 0, 6) times CellSize.
    /// </summary>
    static MachineBase Probe(int prefab, int i, int j, float yaw)
    {
        ConstructableDataSO data = Play.Get<ConstructableDataSO>(Play.Build, "constructableData");
        float offset = yaw == 180 ? Game.CellSize : 0;
        return Object.Instantiate(data.constructableData[prefab].ItemPrefab, new Vector3(i * Game.CellSize + offset, 0, j * Game.CellSize + offset), Quaternion.Euler(0, yaw, 0)).GetComponent<MachineBase>();
    }

    [Fact]
    public void PlacementCountsPortsThatClashWithANeighbour()
    {
        Play.Factory();
        Play.Place(1, 2, 2);
        FactoryManager factory = Play.Build.factoryManager;

        // Neither probe overlaps a machine or leaves the grid. The rotated one beside the
        // extractor is expected to clash on two ports and be refused, while the unrotated one at
        // (2,4) fits.
        factory.GetGridCellsToOccupy(Probe(1, 3, 5, 180), out PlacementResult facing);
        factory.GetGridCellsToOccupy(Probe(2, 2, 4, 0), out PlacementResult fitting);

        Assert.Equal((false, 0, 0, 2), (facing.canBePlaced, facing.outOfGrid, facing.positionsAlreadyOccupied, facing.incompatibleConnections));
        Assert.True(fitting.canBePlaced);
    }

    [Fact]
    public void ThePathFinderDetoursAroundMachinesAndRefusesAnOversizedSearch()
    {
        Play.Factory();
        Play.Place(1, 2, 2);
        var finder = new PathFinder(Play.Build.factoryManager);

        // The last argument caps the search. 1000 leaves room, while 5 below makes the search
        // throw.
        finder.findPathQuickSearch(new Vector3Int(0, 0, 3), new Vector3Int(6, 0, 3), 1, 4, false, -1, 1000);
        List<Vector3Int> path = finder.finalPath;
        // finalPath is stored target first.
        Assert.Equal(new Vector3Int(6, 0, 3), path.First());
        Assert.Equal(new Vector3Int(0, 0, 3), path.Last());
        // Each step must move exactly one cell on x or z, and every cell must be free.
        Assert.All(path.Zip(path.Skip(1)), step => Assert.Equal(1, Mathf.Abs(step.First.x - step.Second.x) + Mathf.Abs(step.First.z - step.Second.z)));
        Assert.DoesNotContain(path, cell => !Play.Build.factoryManager.IsGridPosFree(cell));

        // Boxed in on both z sides, or on the target's x side and +z, the first step takes a free side.
        Play.Place(2, 2, 5);
        Play.Place(2, 6, 4);
        Play.Place(2, 4, 6);
        finder.findPathQuickSearch(new Vector3Int(2, 0, 4), new Vector3Int(2, 0, 9), 1, 4, false, 0, 1000);
        // finalPath[^2] is the first cell after the start, because the list runs target to start.
        Assert.Equal(new Vector3Int(1, 0, 4), finder.finalPath[^2]);
        finder.findPathQuickSearch(new Vector3Int(5, 0, 5), new Vector3Int(10, 0, 5), 1, 4, false, 0, 1000);
        Assert.Equal(new Vector3Int(5, 0, 4), finder.finalPath[^2]);

        // Of two routes of 12 cells, the one with fewer turns.
        finder.findPathQuickSearch(new Vector3Int(0, 0, 2), new Vector3Int(8, 0, 3), 1, 4, false, 0, 1000);
        path = finder.finalPath;
        // Turns are counted over consecutive cells a, b, c: a straight step has a + c equal to 2b.
        // Skip(2) with index i lines up path[i], path[i+1] and path[i+2] as such a triple. Here,
        // 12 cells with 3 turns.
        Assert.Equal((12, 3), (path.Count, path.Skip(2).Where((cell, i) => cell + path[i] != path[i + 1] + path[i + 1]).Count()));

        // With the cap at 5, the search from (0,0) to (15,15) is expected to throw an exception
        // that names the cap.
        var error = Assert.Throws<System.Exception>(() => finder.findPathQuickSearch(new Vector3Int(0, 0, 0), new Vector3Int(15, 0, 15), 1, 4, false, 0, 5));
        Assert.StartsWith("List too big. Max size: 5", error.Message);
    }

    [Fact]
    public void FindBeltPicksThePieceAndTurnForASetOfSidesOrThrows()
    {
        Play.Factory();
        ConveyPathing pathing = Object.FindAnyObjectByType<ConveyPathing>();
        // FindBelt is private, so it is called by reflection. Exceptions it throws arrive wrapped
        // in TargetInvocationException.
        MethodInfo findBelt = typeof(ConveyPathing).GetMethod("FindBelt", BindingFlags.Instance | BindingFlags.NonPublic);
        ConnectionType O = ConnectionType.output, I = ConnectionType.input, N = ConnectionType.none;
        // The result is the piece's uniqueName followed by its facingDirection. For example,
        // SimpleNONI facing 3 gives "SimpleNONI3".
        string Find(params ConnectionType[] sides)
        {
            object convey = findBelt.Invoke(pathing, new object[] { sides });
            return Play.Get<MachineBase>(convey, "baseMachine").uniqueName + Play.Get<int>(convey, "facingDirection");
        }

        Assert.Equal("SimpleNONI3", Find(O, N, I, N));
        Assert.Equal("Turn1bONNI1", Find(I, O, N, N));
        Assert.Equal("CrossOOII2", Find(I, I, O, O));
        Assert.Equal("DeflectOIOI1", Find(I, O, I, O));
        Assert.Equal("Merge3aOIII0", Find(O, I, I, I));
        // Three sides give the same result as the four-side call that ends in none.
        Assert.Equal("SimpleNONI3", Find(O, N, I));
        // Four inputs match no piece.
        var error = Assert.Throws<TargetInvocationException>(() => Find(I, I, I, I));
        Assert.StartsWith("Belt not found", error.InnerException.Message);
    }

    // Steps the factory and checks each frame that no item on the machine went back on its path
    // and, when entryEnd is given, that no two items are before it.
    static void Moving(MachineBase machine, int seconds, float entryEnd = 0)
    {
        var last = new Dictionary<Item, float>();
        // The frame count is seconds / FrameTime.
        for (int frame = 0; frame < seconds / Engine.FrameTime; frame++)
        {
            Engine.Step();
            // An item that just entered has no earlier position, so it passes. An item that was
            // seen before must not have gone back.
            Assert.All(machine.ItemsIn, item => Assert.True(!last.TryGetValue(item, out float before) || item.itemPathPosition >= before));
            // With the default entryEnd of 0, only items at negative positions count.
            Assert.True(machine.ItemsIn.Count(item => item.itemPathPosition < entryEnd) < 2);
            // The map is replaced each frame, so items that left are forgotten.
            last = machine.ItemsIn.ToDictionary(item => item, item => item.itemPathPosition);
        }
    }

    // The item names seen on the given cells while the factory runs.
    static HashSet<string> Seen(int seconds, params (int i, int j)[] cells)
    {
        var seen = new HashSet<string>();
        for (int frame = 0; frame < seconds / Engine.FrameTime; frame++)
        {
            Engine.Step();
            // Entries are keyed by cell and name, as in "2,7:Item-Ore", so one item type on two
            // cells gives two entries.
            foreach ((int i, int j) in cells) seen.UnionWith(Play.At(i, j).ItemsIn.Select(item => $"{i},{j}:{item.itemName}"));
        }
        return seen;
    }

    [Fact]
    public void AMergerTakesItemsFromBothInputsAndASplitterSharesThemOut()
    {
        Play.Factory();
        Play.ExtractorToDestroyer();
        // Holding ModifierOverlap lets the belt from (3,4) end on the belt at (2,6), which becomes
        // a merger.
        Engine.Run("ModifierOverlap 1");
        Play.Belt(3, 4, 2, 6);
        Engine.Run("ModifierOverlap 0");
        Assert.Equal("Merge2aIINO", Play.At(2, 6).uniqueName);
        // Cell (2,7) lies after the merger, so ore and plate must both pass there.
        Assert.Equal(new[] { "2,7:Item-Ore", "2,7:Item-Plate" }, Seen(6, (2, 7)).OrderBy(n => n));

        Play.Factory();
        Play.Place(1, 2, 2);
        Play.Belt(2, 4, 2, 8);
        // The belt started at (3,6) beside the first belt makes (2,6) a splitter, without the
        // overlap modifier.
        Play.Belt(3, 6, 6, 6);
        Assert.Equal("Splitter2bOINO", Play.At(2, 6).uniqueName);
        Assert.Equal(new[] { "2,7:Item-Ore", "3,6:Item-Ore" }, Seen(6, (2, 7), (3, 6)).OrderBy(n => n));
        // Items on the splitter must never move back, and fewer than two may be before its
        // preMidPoint at once.
        Moving(Play.At(2, 6), 20, Play.Get<float>(Play.At(2, 6), "preMidPoint"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ACrossAndADeflectKeepTwoFlowsApart()
    {
        Play.Factory();
        Play.Place(1, 2, 2);
        Play.Belt(2, 4, 2, 11);
        // A second extractor goes to (6,8), rotated once. Shift is released before the click.
        Engine.Run("key LeftShift 1", "SelectSlot1", Play.Cell(6, 8), "RotateObj", "key LeftShift 0", "MouseActionButton 1", "MouseActionButton 0");
        Engine.Run("ModifierOverlap 1");
        // The overlapping belt crosses column 2 at (2,9), which becomes a cross. Plates then reach
        // (1,9) and ore continues to (2,10).
        Play.Belt(4, 9, 0, 9);
        Assert.Equal("CrossOOII", Play.At(2, 9).uniqueName);
        Assert.Equal(new[] { "1,9:Item-Plate", "2,10:Item-Ore" }, Seen(8, (2, 10), (1, 9)).OrderBy(n => n));

        Play.Factory();
        Play.Place(1, 4, 2);
        Play.Belt(5, 4, 7, 6);
        // The second extractor is rotated twice and placed at (5,9), then overlap is held for the
        // next belt.
        Engine.Run("SelectSlot1", "RotateObj", "RotateObj", Play.Cell(5, 9), "MouseActionButton 1", "MouseActionButton 0", "ModifierOverlap 1");
        Play.Belt(5, 7, 3, 6);
        // The new belt passes (5,6) on the first belt, making a deflect. Ore must leave toward
        // (3,6) and plate toward (7,6).
        Assert.Equal("DeflectOIOI", Play.At(5, 6).uniqueName);
        Assert.Equal(new[] { "3,6:Item-Ore", "7,6:Item-Plate" }, Seen(8, (3, 6), (7, 6)).OrderBy(n => n));
        Moving(Play.At(5, 6), 20);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SaveNamesGiveADatedFileFirstAndForceOverwritesAnother()
    {
        Play.Factory();
        SaveSystem save = SaveSystem.Instance;
        // Names resolve inside DataFolder, with .fact appended only when missing.
        Assert.Equal(Path.Combine(Play.DataFolder, "plant.fact"), save.SaveFileName("plant"));
        Assert.Equal(save.SaveFileName("plant"), save.SaveFileName("plant.fact"));

        Assert.True(save.SaveGameSession("x"));
        Assert.Single(Directory.GetFiles(Play.DataFolder));
        // After these saves only three files are expected to remain, and x.fact is gone. Going by
        // the test name, the repeated "plant" goes to a dated file and the forced one overwrites.
        Assert.True(save.SaveGameSession("plant.fact"));
        Assert.True(save.SaveGameSession("plant"));
        Assert.True(save.SaveGameSession("other"));
        Assert.True(save.SaveGameSession("plant", true));
        Assert.False(File.Exists(save.SaveFileName("x")));
        Assert.Equal(3, Directory.GetFiles(Play.DataFolder).Length);
        // Loading a name with no file returns false.
        Assert.False(save.LoadGameSession("missing"));
    }

    [Fact]
    public void HotKeysKeepTheFirstClaimAndGiveTheLowestFreeKeyToTheRest()
    {
        Play.Factory();
        // The shipped data holds hot keys 0 to 14, in order.
        Assert.Equal(Enumerable.Range(0, 15), Play.Get<ConstructableDataSO>(Play.Build, "constructableData").constructableData.Select(m => m.hotKey));

        ConstructableDataSO data = ScriptableObject.CreateInstance<ConstructableDataSO>();
        // Only keys 0 to 19 are handed out. The first 5 and the first 0 keep their claims. The
        // second 5, the 25 and the later zeros get the lowest free keys 1, 2, 3, 4, 6 and so on up
        // to 19, and the last three entries get -1.
        foreach (int key in new[] { 5, 5, 25 }.Concat(Enumerable.Repeat(0, 20)))
        {
            data.constructableData.Add(new ConstructableMachineData { hotKey = key, UniqueID = 1, PrefabName = "Probe" });
        }
        var holder = new GameObject("Probe");
        // The holder is inactive while constructableData is set, so the component's activation
        // sees the test data.
        holder.SetActive(false);
        Play.Set(holder.AddComponent<BuildSystemBase>(), "constructableData", data);
        holder.SetActive(true);
        List<int> keys = data.constructableData.Select(m => m.hotKey).ToList();
        Assert.Equal(new[] { 5, 1, 2, 0, 3, 4, 6 }, keys.Take(7));
        Assert.Equal(new[] { 19, -1, -1, -1 }, keys.Skip(19));
    }

    [Fact]
    public void TheItemBufferFallsBackToTheNameThenToTheFirstType()
    {
        Play.Factory();
        ItemsBuffer buffer = ItemsBuffer.Instance;
        Item plate = Play.Get<Item[]>(buffer, "itemPrefabs")[1];

        // The lookup uses the prefab when given, then the name.
        Assert.Equal("Item-Plate", buffer.getItem(new ItemsSaveData { ItemPrefab = plate.gameObject }).itemName);
        Assert.Equal("Item-Plate", buffer.getItem(new ItemsSaveData { ItemName = "Item-Plate" }).itemName);
        // An unknown name or an index of -1 falls back to the first prefab, Ore.
        Assert.Equal("Item-Ore", buffer.getItem(new ItemsSaveData { ItemName = "Item-Gold" }).itemName);
        Assert.Equal("Item-Ore", buffer.getItem(-1).itemName);
        // After twelve calls, getItemIndex(1) must still give a plate.
        Assert.Equal("Item-Plate", Enumerable.Range(0, 12).Select(_ => buffer.getItemIndex(1)).Last().itemName);
    }

    [Fact]
    public void AConnectionPointNamesTheCellItsItemComesFrom()
    {
        // A bare transform is enough here, so no factory is started.
        Transform point = new GameObject("Input").transform;
        point.rotation = Quaternion.Euler(0, 90, 0);
        var east = new ConnPointProperties { gridAddress = new Vector3(3, 0, 2.5f), inputPoint = new InputPoint(point, null) };
        // At yaw 90 the input's source is one cell lower on x: gridAddress (3, 2.5) gives (2, 2).
        // An input point has no output cell, which is reported as int.MaxValue on every axis.
        Assert.Equal(new Vector3Int(2, 0, 2), east.inputFromCellGrid);
        Assert.Equal(new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue), east.outputToCellGrid);

        point.rotation = Quaternion.Euler(0, 0, 0);
        var north = new ConnPointProperties { gridAddress = new Vector3(-0.5f, 0, 3), inputPoint = new InputPoint(point, null) };
        // At yaw 0 the source is one cell lower on z, and x is floored: (-0.5, 3) gives (-1, 2).
        Assert.Equal(new Vector3Int(-1, 0, 2), north.inputFromCellGrid);
    }
}
