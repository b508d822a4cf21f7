/*
 * Drives the game through Engine.Run command strings and the Play helpers, then checks the factory
 * grid: placing a rotated machine, overlap rules, a belt path routed around a machine, and
 * demolition that returns belt items to the item pool. Each test starts from Play.Factory and ends
 * by asserting that Engine.Errors is empty.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BuildTests
{
    [Fact]
    public void PlacingAMachineTakesTheCellsUnderThePointerAsPreviewed()
    {
        Play.Factory();
        // Slot 2 is the destroyer, which is placed at cell (5,5) after one rotation, so it should
        // face 90 degrees and also cover (6,4).
        Engine.Run("SelectSlot2", Play.Cell(5, 5), "RotateObj");
        Engine.Run("MouseActionButton 1", "MouseActionButton 0");

        MachineBase destroyer = Play.At(5, 5);
        Assert.Equal("Destroyer", destroyer.uniqueName);
        Assert.Same(destroyer, Play.At(6, 4));
        Assert.Null(Play.At(5, 6));
        Assert.Equal(90f, destroyer.transform.eulerAngles.y, 2);

        Play.Place(1, 6, 5);
        Play.Place(1, 19, 19);
        // Both placements should fail and leave these cells empty.
        Assert.Null(Play.At(7, 6));
        Assert.Null(Play.At(19, 19));

        Play.Belt(10, 2, 10, 6);
        // While ModifierOverlap is on, the destroyer replaces the belt piece at (10,3), and the
        // belt piece at (10,4) stays.
        Engine.Run("ModifierOverlap 1");
        Play.Place(2, 10, 3);
        Engine.Run("ModifierOverlap 0");
        Assert.Equal("Destroyer", Play.At(10, 3).uniqueName);
        Assert.Equal("SimpleNONI", Play.At(10, 4).uniqueName);
        Engine.Run("Exit");
        // After Exit, no MachineResourceExtractor should be left anywhere.
        Assert.Null(Object.FindAnyObjectByType<MachineResourceExtractor>());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ABeltPathGoesAroundAMachineWithTheRightPieces()
    {
        Play.Factory();
        Play.Place(1, 4, 4);
        Engine.Run("SelectSlot0", Play.Cell(2, 5), "MouseActionButton 1", Play.Cell(8, 5));
        Transform previews = BufferPreBuildConveys.Instance.transform;
        // Nine belt previews are shown for the path from (2,5) to (8,5), which bends around the
        // extractor at (4,4).
        Assert.Equal(9, Enumerable.Range(0, previews.childCount).Count(i => previews.GetChild(i).gameObject.activeSelf));

        Engine.Run("MouseActionButton 0");

        Assert.Equal("SimpleNONI", Play.At(2, 5).uniqueName);
        Assert.Equal("Turn1bONNI", Play.At(3, 5).uniqueName);
        Assert.Equal("Merge2aIINO", Play.At(4, 6).uniqueName);
        Assert.Equal("Turn1aNNOI", Play.At(8, 6).uniqueName);
        Assert.Equal(1.25f, Play.At(2, 5).transform.Find("Visual").Find("belt").position.y);
        // Ten machines: the extractor plus the nine belt pieces.
        Assert.Equal(10, Play.Build.factoryManager.constructedMachines.Count);
        MachineBase extractor = Play.At(4, 4);
        Assert.All(Play.Get<System.Collections.Generic.List<OutputPoint>>(extractor, "outputPoints"), o => Assert.NotNull(o.inputPoint));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void DemolishingRemovesTheMachinesAndPoolsTheirItems()
    {
        Play.Factory();
        Play.Place(1, 2, 2);
        Play.Belt(2, 4, 2, 9);
        Engine.Run("wait 2");
        // Counts every item in the lists of the pool's private buffer dictionary.
        int Pooled() => Play.Get<System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Item>>>(ItemsBuffer.Instance, "buffer").Values.Sum(l => l.Count);
        int pooled = Pooled();
        // Counts the items on the belt cells (2,4) through (2,9), which is six cells.
        int onBelts = Enumerable.Range(4, 6).Sum(j => Play.At(2, j).itemsInCount);
        Assert.True(onBelts > 0);

        Engine.Run("DestructionModeToggle", Play.Cell(2, 9), "MouseActionButton 1", Play.Cell(3, 4), "MouseActionButton 0", "Exit");

        Assert.All(Enumerable.Range(4, 6), j => Assert.Null(Play.At(2, j)));
        Assert.NotNull(Play.At(2, 2));
        Assert.False(Play.Build.active);
        // Demolishing the belts adds exactly the items they carried to the pool.
        Assert.Equal(pooled + onBelts, Pooled());
        Assert.Empty(Engine.Errors);
    }
}
