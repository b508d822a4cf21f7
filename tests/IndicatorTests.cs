/*
 * Checks the arrow indicators. A placement preview shows moving output arrows. A placed machine
 * shows a static arrow on each output until a belt joins it. A selection cell turns its sides and
 * adds arrows from a port description, whether it is activated before or after SetIndicators.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class IndicatorTests
{
    [Fact]
    public void APreviewShowsFlowArrowsAndFreePortsShowStaticArrowsUntilJoined()
    {
        Play.Factory();
        Engine.Run("SelectSlot1", Play.Cell(2, 2));
        MachineBase preview = Play.Get<MachineBase>(Play.Build, "machineVisual");
        Assert.Equal(new[] { "arrowOutput", "arrowOutput" }, preview.gameObject.GetComponentsInChildren<DirectionalArrow>().Select(a => a.name));
        DirectionalArrow arrow = preview.gameObject.GetComponentInChildren<DirectionalArrow>();
        Engine.Run("wait 0.5");
        // After half a second of animation, GetStarted with Out is expected to leave rodLenght at
        // 3.
        arrow.GetStarted(DirectionalArrow.ArrowMovingDirection.Out);
        Assert.Equal(3f, Play.Get<float>(arrow, "rodLenght"), 3);

        // Press then release places the previewed extractor at (2,2).
        Engine.Run("MouseActionButton 1", "MouseActionButton 0");
        List<OutputPoint> outputs = Play.Get<List<OutputPoint>>(Play.At(2, 2), "outputPoints");
        Assert.All(outputs, o => Assert.True(o.staticArrow.activeSelf));
        // The belt starts at (2,4), where the first output feeds, so only outputs[0] hides its
        // static arrow.
        Play.Belt(2, 4, 2, 6);
        Assert.False(outputs[0].staticArrow.activeSelf);
        Assert.True(outputs[1].staticArrow.activeSelf);
    }

    [Fact]
    public void ASelectionCellTurnsItsSidesAndShowsArrowsByTheCellsPortsInEitherOrder()
    {
        Play.Factory();
        GameObject indicator = Play.Get<GameObject>(Play.Build, "selectionIndicator");
        var ports = new CellInputOutput { top = ConnectionType.output, left = ConnectionType.input };

        // One copy gets its ports while inactive and the other after activation. The shared
        // assertions below require both orders to end the same.
        SelectionCell before = Object.Instantiate(indicator).GetComponent<SelectionCell>();
        before.SetIndicators(ports);
        before.gameObject.SetActive(true);
        SelectionCell after = Object.Instantiate(indicator).GetComponent<SelectionCell>();
        after.gameObject.SetActive(true);
        after.SetIndicators(ports);

        Assert.All(new[] { before, after }, cell =>
        {
            // The output on top is expected at 270 degrees and the input on the left at 0. The
            // portless right side gets no arrow.
            Assert.Equal(270f, cell.top.transform.localEulerAngles.y, 2);
            Assert.Equal(0f, cell.left.transform.localEulerAngles.y, 2);
            Assert.NotNull(cell.top.GetComponentInChildren<DirectionalArrow>());
            Assert.NotNull(cell.left.GetComponentInChildren<DirectionalArrow>());
            Assert.Null(cell.right.GetComponentInChildren<DirectionalArrow>());
        });
        Assert.Empty(Engine.Errors);
    }
}
