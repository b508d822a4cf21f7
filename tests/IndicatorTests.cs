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

        Engine.Run("MouseActionButton 1", "MouseActionButton 0");
        List<OutputPoint> outputs = Play.Get<List<OutputPoint>>(Play.At(2, 2), "outputPoints");
        Assert.All(outputs, o => Assert.True(o.staticArrow.activeSelf));
        Play.Belt(2, 4, 2, 6);
        Assert.False(outputs[0].staticArrow.activeSelf);
        Assert.True(outputs[1].staticArrow.activeSelf);
    }

    [Fact]
    public void ASelectionCellTurnsItsSidesOrShowsArrowsByTheCellsPorts()
    {
        Play.Factory();
        GameObject indicator = Play.Get<GameObject>(Play.Build, "selectionIndicator");
        var ports = new CellInputOutput { top = ConnectionType.output, left = ConnectionType.input };

        SelectionCell before = Object.Instantiate(indicator).GetComponent<SelectionCell>();
        before.SetIndicators(ports);
        before.gameObject.SetActive(true);
        Assert.Equal(270f, before.top.transform.localEulerAngles.y, 2);
        Assert.Equal(0f, before.left.transform.localEulerAngles.y, 2);

        SelectionCell after = Object.Instantiate(indicator).GetComponent<SelectionCell>();
        after.gameObject.SetActive(true);
        after.SetIndicators(ports);
        Assert.NotNull(after.top.GetComponentInChildren<DirectionalArrow>());
        Assert.NotNull(after.left.GetComponentInChildren<DirectionalArrow>());
        Assert.Null(after.right.GetComponentInChildren<DirectionalArrow>());
        Assert.Empty(Engine.Errors);
    }
}
