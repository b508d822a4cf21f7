using UnityEngine;

/// <summary>
/// Produces items into a buffer at itemsExtractedPerMinute and sends them to the outputs in
/// round-robin order. A negative itemsToOutput means there is no output cap.
/// </summary>
public class MachineResourceExtractor : MachineBase
{
    [SerializeField]
    int prefabOfChoice = -1;
    [SerializeField]
    int itemsToOutput = -1;

    [SerializeField]
    int MaxBuffer = 60;
    [SerializeField]
    int maxItemsPerOutputPerMinute = 120;
    [SerializeField]
    int itemsExtractedPerMinute = 240;

    Item spawnedItem;
    int CurrentBuffer;
    float[] timeUntilNextOutput;
    float timeSinceLastExtract;
    int lastOutputToSend;

    int slot0Item;

    protected override void Awake()
    {
        isConveyorBelt = false;
        base.Awake();

        timeUntilNextOutput = new float[numbOutputs];
        for (int i = 0; i < numbOutputs; i++)
        {
            timeUntilNextOutput[i] = 0f;
        }

        // Picks a random item type offset for output 0, and each output adds its index to it.
        // Random.Range with int arguments excludes the upper bound, so the last output index is
        // never chosen.
        slot0Item = Random.Range(0, numbOutputs - 1);
    }

    public void FixedUpdate()
    {
        if (mode != OperatingMode.moving) { return; }

        if(itemsToOutput >= 0 && totalItemsOutput >= itemsToOutput) 
        {
            return; 
        }

        float timeModifier = Time.deltaTime * GameManager.Instance.playerGameSpeedMultiplier;

        //Extract new material when ready and extraction buffer is not filled
        timeSinceLastExtract += timeModifier;
        // The buffer is capped at MaxBuffer. At the default of 240 per minute, one unit is added
        // every 0.25 s.
        if (CurrentBuffer < MaxBuffer && timeSinceLastExtract >= 60f / itemsExtractedPerMinute)
        {
            CurrentBuffer += 1;
            timeSinceLastExtract = 0;
        }

        if(outputPoints != null)
        {
            //start round robin at the index after last sent item
            int iterStart = lastOutputToSend + 1;

            for (int i = 0; i < outputPoints.Count; i++)
            {
                int outputIndex = (i + iterStart) % outputPoints.Count;
                timeUntilNextOutput[outputIndex] -= timeModifier;

                //Send next item only when a equal or more than 1/outputs per min have passed
                if (timeUntilNextOutput[outputIndex] < 0)
                {
                    //if it was sent, then raise lastOutputSent
                    if (SendToConv(outputIndex)) 
                    {
                        lastOutputToSend = outputIndex;
                    }
                    // The cooldown is reset even when the send fails, so a blocked output is only
                    // retried after another 60/maxItemsPerOutputPerMinute seconds.
                    timeUntilNextOutput[outputIndex] = 60f / maxItemsPerOutputPerMinute;
                }
            }
        }
    }
    public override void StartOperating()
    {
        // An out-of-range or default (-1) choice is replaced by the next type the item buffer
        // provides.
        if (prefabOfChoice < 0 || prefabOfChoice >= itemBuffer.typesAvailable)
        {
            prefabOfChoice = itemBuffer.nextType();
        }

        base.StartOperating();
    }
    /// <summary>
    /// Run the passed convBelt to get an item if the extractor has ones available
    /// </summary>
    /// <param name="convBeltIndex"></param>
    /// <returns> Bool representing if the item was accepted </returns>
    bool SendToConv(int convBeltIndex)
    {
        if (CurrentBuffer <= 0) { return false; }
        return _send(convBeltIndex);
    }
    //Send an item of the type assigned to this output to the belt at outputIndex
    bool _send(int outputIndex)
    {
        // Each output always emits a fixed type, determined by (slot0Item + index) mod
        // typesAvailable.
        prefabOfChoice = (slot0Item + outputIndex) % itemBuffer.typesAvailable;
        spawnedItem = itemBuffer.getItemIndex(prefabOfChoice);
            spawnedItem.gameObject.SetActive(false);

            bool isSent = outputPoints[outputIndex].SendItem(spawnedItem);

        if(isSent) { totalItemsOutput++; CurrentBuffer--; }
        else { itemBuffer.retItem(spawnedItem); }

        spawnedItem = null;
        return isSent;
    }

    /// <summary>
    /// Overrides to return item to buffer
    /// </summary>
    public override void DestroySelf()
    {
        // Returns any item that is still held so it does not leak from the pool.
        if (spawnedItem != null) { itemBuffer.retItem(spawnedItem); spawnedItem = null; }
        RemoveDirectionalArrows();
        ClearAllPorts();
        Destroy(gameObject);
    }

    protected override void SetPathToFollow()
    {
        return;
    }
}
