/*
 * Runs an extractor, two belts and a destroyer for eight seconds of frames. It checks which item
 * types reach each belt, that the destroyer consumes items, and that the extractor's rate matches
 * its own samples.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FlowTests
{
    [Fact]
    public void TheExtractorFeedsBothBeltsAndTheDestroyerConsumesTheItems()
    {
        Play.Factory();
        Play.ExtractorToDestroyer();
        // This second belt starts at (3,4), beside the first. The asserts expect plates on column
        // 3 and ore on column 2.
        Play.Belt(3, 4, 3, 7);
        Engine.Run("wait 8");

        MachineBase extractor = Play.At(2, 2), destroyer = Play.At(2, 8);
        Assert.Equal(new[] { "Item-Ore" }, Enumerable.Range(4, 4).SelectMany(j => Play.At(2, j).ItemsIn).Select(i => i.itemName).Distinct());
        Assert.Equal(new[] { "Item-Plate" }, Enumerable.Range(4, 4).SelectMany(j => Play.At(3, j).ItemsIn).Select(i => i.itemName).Distinct());
        Assert.True(Play.Get<int>(destroyer, "totalItemsInput") > 10);
        Assert.True(destroyer.itemsInCount <= 2);
        var samples = Play.Get<List<(float milliseconds, int totalItems)>>(extractor, "outputTimes");
        // The rate is the item delta over the elapsed minutes. For example, 10 items over 30000 ms
        // is 10 / 0.5 = 20.
        Assert.Equal((samples[^1].totalItems - samples[0].totalItems) / ((samples[^1].milliseconds - samples[0].milliseconds) / 60000f), Play.Get<float>(extractor, "itemsOutputedPerMinute"));
        Assert.Equal(22, Play.Get<List<Item>>(ItemsBuffer.Instance, "allItems").Count);
        Assert.Empty(Engine.Errors);
    }
}
