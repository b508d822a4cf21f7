/*
 * Destroys the items that arrive at this machine's inputs, and animates a piston stroke for each
 * one. FixedUpdate runs only while the machine is moving. Each input has its own countdown, and
 * CanTakeItem reads it to refuse new items until it expires. A shared timer also limits how often
 * any item is destroyed. A destruction starts a new stroke, and the stroke's progress drives the
 * piston height through MovePiston.
 */
using UnityEngine;

public class MachineResourceDestroyer : MachineBase
{
    [SerializeField]
    GameObject movingPiston;
    [SerializeField]
    int maxItemsPerInputPerMinute = 120;
    [SerializeField]
    float itemsDestroyedPerMinute = 240f;
    [SerializeField]
    float pistonSpeed = 3;
    [SerializeField]
    float pistonMinY = 5f;
    [SerializeField]
    float pistonMaxY = 15f;

    /// <summary>
    /// Stroke progress from 0 to 1. Starting at 1 leaves the piston at rest at pistonMinY, because
    /// sin(PI) is 0.
    /// </summary>
    float pistonPosition = 1f;
    bool pistonIsMoving = false;

    protected float[] timeUntilNextIntake;
    protected float timeSinceLastDestruction = 0;

    protected override void Awake()
    {
        // Set before base.Awake runs.
        isConveyorBelt = false;
        base.Awake();

        timeUntilNextIntake = new float[numbInputs];
        for(int i = 0; i<numbInputs; i++)
        {
            // A zero countdown lets every input accept an item at once.
            timeUntilNextIntake[i] = 0f;
        }
    }

    protected void FixedUpdate()
    {
        if (mode != OperatingMode.moving) { return; }
        float timeModifier = Time.deltaTime * GameManager.Instance.playerGameSpeedMultiplier;

        //Set current position of piston animation
        if (pistonPosition >= 1f) 
        {
            if (pistonIsMoving)
            {
                // Subtracting 1 carries the overshoot into the next stroke, so 1.02 plus a 0.05
                // step restarts at 0.07.
                pistonPosition += pistonSpeed * timeModifier * itemsInputedPerMinute / itemsDestroyedPerMinute - 1;
                MovePiston();
            }

            pistonIsMoving = false;
        }
        else
        {
            // With speed 3, 120 inputs per minute and 240 destroyed per minute, the step is 1.5
            // per scaled second, so a stroke takes about 0.67 s.
            pistonPosition += pistonSpeed * timeModifier * itemsInputedPerMinute / itemsDestroyedPerMinute;
            MovePiston();
        }

        //Adjust time until next intake per slot
        for (int i = 0; i < numbInputs; i++)
        {
            timeUntilNextIntake[i] -= timeModifier;
        }
        //increment as well timeSinceLastDestruction to calc if ready to destroy an item
        timeSinceLastDestruction += timeModifier;

        //Destroy next item when time is reached or piston is down if that takes longer
        if (isEmpty || timeSinceLastDestruction < 60f / itemsDestroyedPerMinute) { return; }

        // At most one item is destroyed per step: the first in ItemsIn whose entry input has an
        // expired countdown.
        foreach (Item item in ItemsIn)
        {
            for (int i = 0; i < numbInputs; i++)
            {
                if (timeUntilNextIntake[i] <= 0 && item.entryPoint == inputPoints[i].gridPosition)
                {
                    DestroyItem(item);
                    pistonIsMoving = true;
                    timeUntilNextIntake[i] = 60f / maxItemsPerInputPerMinute;

                    timeSinceLastDestruction = 0f;
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Position piston according to its min and max y and 180 angle
    /// </summary>
    void MovePiston()
    {
        float angle = Mathf.Lerp(0, Mathf.PI, pistonPosition);
        // The height follows a sine over the stroke: 0 and 1 give pistonMinY, and 0.5 gives
        // pistonMaxY.
        float y = pistonMinY + (pistonMaxY - pistonMinY) * Mathf.Sin(angle);
        movingPiston.transform.position = new Vector3(movingPiston.transform.position.x, y , movingPiston.transform.position.z);
    }

    public override bool CanTakeItem(int connectReference)
    {
        // connectReference is the input index that SetConnectionsArray assigns.
        return timeUntilNextIntake[connectReference] <= 0;
    }

    protected override void SetConnectionsArray()
    {
        base.SetConnectionsArray();
        for(int i =0; i < inputPoints.Count; i++)
        {
            // Each index matches a slot in timeUntilNextIntake.
            inputPoints[i].connectionReferenceIndex = i;
        }
    }

    protected override void SetPathToFollow() { return; }
}
