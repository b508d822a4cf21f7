/*
 * Serializable rig and camera pose; the rig rotation is a Quaternion, the camera rotation a
 * Vector3.
 */
using UnityEngine;

[System.Serializable]
public struct PlayerSaveData
{
    public Vector3 RigPosition;
    public Quaternion RigRotation;
    public Vector3 CamPosition;
    public Vector3 CamRotation;
}
