/*
 * Checks camera controls, the grid number overlay with the debug flag, and the construction effect
 * on a newly built machine. Inputs are typed engine commands, and results are read from
 * transforms, materials and private fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ViewTests
{
    [Fact]
    public void TheCameraRigMovesTurnsTiltsZoomsIsDraggedAndReturns()
    {
        Play.Factory();
        Transform rig = CameraManager.Instance.transform, camera = Camera.main.transform;
        Vector3 start = rig.position, lens = camera.localPosition;

        // Pressing and releasing within one run must move the rig toward +x.
        Engine.Run("MoveKeyboard 1 0", "MoveKeyboard 0 0");
        Assert.True(rig.position.x > start.x);
        Engine.Run("RotateHorizontalKeyboard 1", "RotateHorizontalKeyboard 0");
        Assert.NotEqual(0f, rig.eulerAngles.y);
        Engine.Run("RotateVerticalKeyboard 1", "RotateVerticalKeyboard 0", "wait 0.1");
        // The vertical rotation must tilt the camera below 89.5 degrees.
        Assert.True(camera.localEulerAngles.x < 89.5f);
        Engine.Run("Zoom 1", "Zoom 0", "wait 0.1");
        Assert.True(camera.localPosition.magnitude > lens.magnitude);
        // ResetPlayerPosition must restore both the rig position and the camera's local offset.
        Engine.Run("ResetPlayerPosition", "wait 0.1");
        Assert.Equal(start, rig.position);
        Assert.Equal(lens, camera.localPosition);

        // Dragging 200 pixels left with the move button is expected to pan the rig 40 units in +x.
        Engine.Run("MouseMoveButton 1", "mouse 960 540", "mouse 760 540", "MouseMoveButton 0", "wait 0.1");
        Assert.Equal(start.x + 40, rig.position.x, 1);
        // A 100-pixel look drag held for one second is expected to leave the yaw at 5 degrees.
        Engine.Run("MouseLookButton 1", "mouse 960 540", "mouse 1060 540", "wait 1", "MouseLookButton 0");
        Assert.Equal(5f, rig.eulerAngles.y, 1);
        Engine.Run("MoveKeyboard 1 0", "wait 1", "MoveKeyboard 0 0");
        // One second of keyboard movement is expected to end at x 480.
        Assert.Equal(480f, rig.position.x);
        Engine.Run("ModifierOverlap 1", "ModifierVerticalRotate 1");
        Assert.True(CameraManager.Instance.isHoldingModifierShift && CameraManager.Instance.isHoldingModifierControl);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ShowGridTogglesTheCellNumbersAndActivateDebugFlipsTheFlag()
    {
        Play.Factory();
        Engine.Run("ShowGrid");
        GameObject numbers = Play.Get<GameObject>(GameManager.Instance.PlayerMovement, "numbersGrid");
        // 400 labels are expected. The one named "3, 7" shows that text and sits at (28, 3, 60).
        Assert.Equal(400, numbers.transform.childCount);
        Transform label = numbers.transform.Find("3, 7");
        Assert.Equal("3, 7", label.GetComponent<TextMesh>().text);
        Assert.Equal(new Vector3(28, 3, 60), label.position);
        Assert.True(numbers.activeSelf);
        Engine.Run("ShowGrid");
        Assert.False(numbers.activeSelf);

        Engine.Run("ActivateDebug");
        Assert.True(Play.Build.debugActive);
        // Each ActivateDebug press flips the flag, and "ActivateDebug 0" is a release. The second
        // press therefore turns it off.
        Engine.Run("ActivateDebug 0", "ActivateDebug");
        Assert.False(Play.Build.debugActive);
    }

    [Fact]
    public void ABuiltMachineWearsTheEffectMaterialUntilProgressEnds()
    {
        Play.Factory();
        Play.Place(0, 4, 4);
        Renderer belt = Play.At(4, 4).transform.Find("Visual").Find("belt").GetComponent<Renderer>();
        ConstructEffect effect = Play.At(4, 4).GetComponentInChildren<ConstructEffect>();
        // Right after placement, the effect is running and the belt's material has _OriginalColor.
        Assert.True(effect.isConstructing);
        Assert.True(belt.material.HasColor("_OriginalColor"));

        // After 1.1 seconds, progress is 1 and the material no longer has _OriginalColor.
        Engine.Run("wait 1.1");
        Assert.True(effect.isFinished);
        Assert.Equal(1f, effect.progress);
        Assert.False(belt.material.HasColor("_OriginalColor"));
    }
}
