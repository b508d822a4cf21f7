/*
 * Builds a path through a machine as a list of points, each holding position, rotation and a
 * fraction from 0 to 1. It bends into an arc when the end faces roughly perpendicular to the start
 * and stays a straight segment otherwise. Result then maps an item's path fraction to an
 * interpolated position and rotation.
 */
using System.Collections.Generic;
using UnityEngine;

public struct PathPoint
{
    public Vector3 position;
    public Quaternion rotation;
    public float pathPos;

    /// <summary>
    /// With no transform, the point sits at the origin with identity rotation.
    /// </summary>
    public PathPoint(Transform _transform = null, float _pathPos = 0f)
    {
        if (_transform == null)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
        }
        else
        {
            position = _transform.position;
            rotation = _transform.rotation;
        }
        pathPos = _pathPos;
    }
    public PathPoint(Vector3 _position, Quaternion _rotation, float _pathPos)
    {
        position = _position;
        rotation = _rotation;
        pathPos = _pathPos;
    }
}


public struct ItemPathToFollow
{
    public Transform pathStart;
    public Transform pathEnd;
    public int steps;

    public List<PathPoint> pathPoints;
    public float pathLenght;

    public ItemPathToFollow(Transform _pathStart, Transform _pathEnd, int _steps = 10, float _worldSize = 8f, float _itemSize = 2f)
    {
        pathStart = _pathStart;
        pathEnd = _pathEnd;
        steps = _steps;
        pathPoints = new List<PathPoint>();
        pathLenght = 0;

        SetMeUp();
    }
    public ItemPathToFollow(ConnectPointBase _pathStart, ConnectPointBase _pathEnd, int _steps = 10, float _worldSize = 8f, float _itemSize = 2f)
    {
        pathStart = _pathStart.transform;
        pathEnd = _pathEnd.transform;
        steps = _steps;
        pathPoints = new List<PathPoint>();
        pathLenght = 0;

        SetMeUp();
    }

    private void SetMeUp()
    {
        // The arc is used when the two forward vectors are within 10 degrees of perpendicular.
        if (Mathf.Abs(Vector3.Angle(pathStart.forward, pathEnd.forward) - 90) < 10)
        {
            // For a quarter circle the chord is radius times √2, so dividing the distance between
            // the ends by √2 gives the radius. The centre lies that far from the start along the
            // end's forward.
            float dist = Vector3.Distance(pathStart.position, pathEnd.position) / Mathf.Sqrt(2);

            Vector3 middleOfCircle = pathStart.position + pathEnd.forward * dist;

            Vector3 initialVector = pathStart.position - middleOfCircle;
            Vector3 endVector = pathEnd.position - middleOfCircle;

            Vector3 lastPoint = pathStart.position;

            pathPoints.Add(new PathPoint(pathStart, 0));
            // Adds steps minus 2 inner points at fraction i/(steps-1). With steps 4, the fractions
            // are 0, 1/3, 2/3 and 1. The length is the sum of the chords between the points.
            for (int i = 1; i < steps - 1; i++)
            {
                float per = (float)i / (steps - 1);
                Vector3 nextPos = middleOfCircle + Vector3.Slerp(initialVector, endVector, per);
                Quaternion rot = Quaternion.Slerp(pathStart.rotation, pathEnd.rotation, per);

                pathPoints.Add(new PathPoint(nextPos, rot, per));

                pathLenght += Vector3.Distance(lastPoint, nextPos);
                lastPoint = nextPos;
            }

            pathPoints.Add(new PathPoint(pathEnd, 1));
            pathLenght += Vector3.Distance(lastPoint, pathEnd.position);

        }
        else
        {
            // A straight path keeps only its two ends and records steps as 2.
            steps = 2;
            pathPoints.Add(new PathPoint(pathStart, 0));
            pathPoints.Add(new PathPoint(pathEnd, 1));
            pathLenght += Vector3.Distance(pathStart.transform.position, pathEnd.transform.position);
        }

    }

    /// <summary>
    /// Giving an itemPathPosition, this method returns the position and the rotation
    /// </summary>
    /// <param name="itemPathPosition"></param>
    /// <param name="position"></param>
    /// <param name="rotation"></param>
    public void Result(float itemPathPosition, out Vector3 position, out Quaternion rotation)
    {
        float percentBetweenPoints;

        // I cannot have the first point
        int indexPoint = pathPoints.FindIndex(p => p.pathPos >= itemPathPosition);
        // The first point whose fraction is at least the item's is the upper bound. The index is
        // raised to at least 1: at fraction 0, index 0 becomes 1, and when nothing is found (-1)
        // it also becomes 1. Example: points 0, 1/3, 2/3 and 1 with fraction 0.5 pick index 2,
        // giving 0.5 between 1/3 and 2/3.
        indexPoint = indexPoint < 1 ? 1 : indexPoint;

        PathPoint initialPoint = pathPoints[indexPoint - 1];
        PathPoint finalPoint = pathPoints[indexPoint];

        // as long as the points are not the same, we can interpolate
        if (finalPoint.pathPos - initialPoint.pathPos != 0) percentBetweenPoints = (itemPathPosition - initialPoint.pathPos) / (finalPoint.pathPos - initialPoint.pathPos);
        else percentBetweenPoints = 1;

        // All vector3's to perform operations in
        Quaternion rot1 = initialPoint.rotation;
        Vector3 pos1 = initialPoint.position;
        Quaternion rot2 = finalPoint.rotation;
        Vector3 pos2 = finalPoint.position;

        // Unity's Lerp clamps t to the range 0 to 1, so a result outside the segment is held at
        // its ends.
        rotation = Quaternion.Lerp(rot1, rot2, percentBetweenPoints);
        position = Vector3.Lerp(pos1, pos2, percentBetweenPoints);
    }

}
