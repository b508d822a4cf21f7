/*
 * Serializable set of the player's name plus movement, rotation, zoom and game-speed values.
 */
using UnityEngine;

[System.Serializable]
public struct PlayerPrefsSaveData
{
    public string playerName;
    public float playerMoveSpeed;
    public float playerKeyboardHorizontalRotationSpeed;
    /// <summary>
    /// Mouse turning has its own speed, kept apart from the keyboard one.
    /// </summary>
    public float playerMouseHorizRotationSpeed;
    public float playerVerticalRotationSpeed;
    public float playerZoomSpeed;
    public float playerGameSpeedMultiplier;
}
