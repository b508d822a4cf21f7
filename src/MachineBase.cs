using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// this class is inherited by most machines in the game
// inherits basic behaviours
// this was here since the beginning and it was improved as experience was gained
// it can be improved way further

[SelectionBase]
public abstract class MachineBase : MonoBehaviour
{
    // automatically set with @GridCellSizeOnStart
    [SerializeField]
    public float worldCellSize = 8;

    /// <summary>
    /// Used by subclasses; nothing in this base class reads it.
    /// </summary>
    [SerializeField]
    public float itemsSize = 2;

    [SerializeField]
    protected int numbInputs;

    [SerializeField]
    protected int numbOutputs;

    // maximum items nr to hold in buffer
    [SerializeField] 
    protected float maxItems = 5;

    // movement speed in units per second
    [SerializeField]
    public float speed = 8;


    // this is the minimum dist between one input and the next one
    // so we increase the input bar height to fit items closely
    private float sideBarsRaisedY = 0;

    /// <summary>
    /// Default multiplier for side-bar height, replaced by SetBeltAndBarsHeight.
    /// </summary>
    private float sideBarsScaleY = 2.5f;

    [SerializeField]
    protected int totalItemsOutput = 1;

    // nr of items that passed through this in 60" (average)
    [SerializeField] 
    protected float itemsOutputedPerMinute = 1;

    [SerializeField]
    protected int totalItemsInput = 1;

    [SerializeField] 
    protected float itemsInputedPerMinute = 1;


    // size of this machine in grid cells
    // top view: z - up == y, x - right == x, 
    // and facing towards it
    // left outputs zProj == 0
    // right outputs zProj == (data.totalGridSize.z - 1)
    // bottom  outputs xProj == (data.totalGridSize.x - 1)
    // or inputs (all of them but at least one input)
    // top output xProj == 0

    // conveyor belts are special cases
    [SerializeField] public bool isConveyorBelt = false;

    // for helping debugging
    [SerializeField] public bool debugMe = false;

    // animation to be performed when it is built
    private ConstructEffect constructEffect;

    // each machine has an unique name, used to save position in grid uniquely
    public string uniqueName;

    // how many items I have in buffer
    public List<Item> ItemsIn;
    
    
    // time for calculating speed
    protected float timeoperating = 0;
    /// <summary>
    /// Not read in this class.
    /// </summary>
    protected int lastOutputVol = 0;
    protected int lastInputVol = 0;

    // array of paths where items can travel, not all machines need all paths
    protected ItemPathToFollow[] pathsToFollowArray;
    

    // basically the number of paths this maching has
    [SerializeField] 
    protected int pathsAvailable;

    // true if we can transfer objects to the next machine
    protected bool canTakeItem = false;

    // if it is in moving mode, then it will process items
    protected OperatingMode mode = OperatingMode.stopped;

    /// <summary>
    /// Cell counts along x and z; y is always 0 because occupancy is planar.
    /// </summary>
    public Vector3Int myTotalGridSize;
    protected Vector3 myTotalWorldSize;
    protected Vector3Int myGridPosition;
    protected Vector3Int myMinGridPosition;
    

    // conveyor belt pathing lenght, not always used
    protected float pathLenght;

    // conveyor belt y pos, all connection points have the same y position
    protected float beltYPos;

    /// <summary>
    /// Keyed by each point's gridPosition, which is the position the neighbouring machines look up
    /// when connecting or passing items.
    /// </summary>
    protected Dictionary<Vector3, ConnectPointBase> allConnectPoints;

    // directional arrows are for when the user is building and they show directions to output/input.
    protected List<DirectionalArrow> allDirectionalArrows;

    // one arrow next to each input/output, so they can see the direction of things
    // no grids, just next to the correct input/output
    protected List<InputPoint> inputPoints;
    protected List<OutputPoint> outputPoints;

    // buffer for items, to increase performance
    protected ItemsBuffer itemBuffer;

    protected ArrowsBuffer arrowsBuffer;

    // get bounds of this, it's their transform tho, to know size
    protected Bounds bounds => Utils.getBounds(gameObject);

    // number of items inside
    public int itemsInCount => ItemsIn.Count;

    // setup basics on wake
    protected virtual void Awake()
    {
        ItemsIn = new List<Item>();

        inputPoints = new List<InputPoint>();
        outputPoints = new List<OutputPoint>();

        allDirectionalArrows = new List<DirectionalArrow>();

        allConnectPoints = new Dictionary<Vector3, ConnectPointBase>();

        arrowsBuffer = ArrowsBuffer.Instance;

        // pathsAvailable must be set before Awake runs, because the array size is fixed here.
        pathsToFollowArray = new ItemPathToFollow[pathsAvailable];

        // Conveyor belts read their height from the "belt" child; for other machines
        // SetConnectionsArray below overwrites beltYPos from the first input or output.
        GetBeltHeight();

        SetConnectionsArray();

        // The generated name depends on the input and output counts, so SetConnectionsArray must
        // run first. Example: "Splitter (1)" becomes "<TypeFullName>-Splitter -Inp1-Out2".
        if (uniqueName == null ||uniqueName.Length < 2)
        {
            int index = gameObject.name.IndexOf("(");
            int lastIndex = index < 0 ? gameObject.name.Length : index;
            string parsedName = gameObject.name.Substring(0, lastIndex);

            uniqueName = GetType().FullName + $"-{parsedName}-Inp{inputPoints.Count}-Out{outputPoints.Count}";
        }

        // Throws if the prefab has no child named "ConstructEffect"; the null check in
        // StartOperating does not cover a missing child.
        constructEffect = transform.Find("ConstructEffect").GetComponent<ConstructEffect>();

        SetBuffer();

    }
    
    // calculate speed
    private IEnumerator CalculateSpeedTimed()
    {
        while (true)
        {
            // Milliseconds since startup, floored, stored as float.
            int timeNow = Mathf.FloorToInt(Time.realtimeSinceStartup * 1000);

            outputTimes.Add((timeNow, totalItemsOutput));
            inputTimes.Add((timeNow, totalItemsInput));

            if (inputTimes.Count > 1)
            {
                // Rate over the window from the oldest sample: 30 items over 10 000 ms gives 30 /
                // (10000/60000) = 180 per minute.
                itemsInputedPerMinute =
                    (totalItemsInput - inputTimes[0].totalItems) / ((timeNow - inputTimes[0].milliseconds) / (1000 * 60f));
            }

            if (outputTimes.Count > 1)
            {
                itemsOutputedPerMinute =
                    (totalItemsOutput - outputTimes[0].totalItems) / ((timeNow - outputTimes[0].milliseconds) / (1000 * 60f));
            }


            // Keeps at most 10 samples, so the rate is averaged over roughly the last 10 seconds.
            if (outputTimes.Count > 10)
            {
                outputTimes.RemoveAt(0);
            }

            if (inputTimes.Count > 10)
            {
                inputTimes.RemoveAt(0);
            }


            // Runs forever; StartOperating starts it only once.
            yield return new WaitForSeconds(1);
        }
    }

    // conveyor belt positions are different from other machine types
    public virtual float GetBeltHeight()
    {
        if (isConveyorBelt)
        {
            GameObject[] visual = Utils.GetGameObjectChildren(gameObject, "visual");
            
            //might be a machine under construction
            if (visual.Length == 0) return beltYPos;
            
            GameObject[] belt = Utils.GetGameObjectChildren(visual[0], "belt");
            if (belt.Length != 0)
            {
                beltYPos = belt[0].transform.position.y;
            }
        }

        return beltYPos;
    }

    public virtual void SetBeltAndBarsHeight(float _sideBarsRaisedY, float _barsScaleY)
    {
        sideBarsRaisedY = _sideBarsRaisedY;
        sideBarsScaleY = _barsScaleY;
        
        GameObject[] visual = Utils.GetGameObjectChildren(gameObject, "visual");
        
        //might be a machine under construction
        if (visual.Length == 0) return;
        
        GameObject body = visual[0];
        GameObject[] belt = Utils.GetGameObjectChildren(body, "belt");
        if (belt.Length != 0)
        {
            GameObject realBelt = belt[0];
            Vector3 newBeltPos = realBelt.transform.position;
            // Raising is relative to the current position, so calling this twice raises the belt
            // twice.
            newBeltPos.y += _sideBarsRaisedY;
            
            beltYPos = newBeltPos.y;

            realBelt.transform.position = newBeltPos;

        }

        List<GameObject> sides = new List<GameObject>(Utils.GetGameObjectChildren(body, "side"));
        foreach (GameObject side in sides)
        {
            // middle of side is gotten from the transform
            Vector3 newSidePos = side.transform.position;
            Vector3 initialSideScale = side.transform.localScale;

            float initialScaleY = initialSideScale.y;
            float newScaleY = initialScaleY * _barsScaleY;
            // Scaling grows a side equally up and down, so it is shifted up by half the added
            // height to keep its bottom on the raised base. Example: scale 1 to 2.5 with raise 0.5
            // adds 0.5 + 0.75.
            float newTranslation = newSidePos.y + _sideBarsRaisedY + (newScaleY - initialScaleY) / 2f;

            newSidePos.y = newTranslation;
            initialSideScale.y = newScaleY;
            
            side.transform.position = newSidePos;
            side.transform.localScale = initialSideScale;
        }

    }

    public virtual void AddItem(Item itemToAdd)
    {
        // Items are accepted only while moving; in stopped or visual mode they are dropped and not
        // counted.
        if (mode != OperatingMode.moving) return;

        isEmpty = false;

        totalItemsInput++;

        ItemsIn.Add(itemToAdd);
    }

    public virtual void AddItemRaw(Item itemToAdd)
    {

        // Unlike AddItem, this ignores mode; it is used to restore or hand over items, and it
        // places and activates them.
        isEmpty = false;

        totalItemsInput++;

        ItemsIn.Add(itemToAdd);

        // if items are added, object disabled -> set to active

        SetItemInPath(itemToAdd);

        itemToAdd.gameObject.SetActive(true);
    }

    // get all items in this machine to save and reconstruct it later
    // most machines have simple buffers only, so OK
    public virtual ItemsSaveData[] GetItemsIn()
    {
        ItemsSaveData[] itemsSaveData = new ItemsSaveData[ItemsIn.Count];
        
        for(int i = 0; i < ItemsIn.Count; i++)
        {
            ItemsSaveData createdItem = new ItemsSaveData()
                {
                    ItemPrefab = ItemsIn[i].preFab.gameObject,  
                    ItemName = ItemsIn[i].itemName,
                    pathPosition = ItemsIn[i].itemPathPosition,
                    pathToFollowIndex = ItemsIn[i].pathToFollowIndex,
                    entryPoint = ItemsIn[i].entryPoint,
                };
            
            // it contains the info we need to replace it
            itemsSaveData[i] = createdItem;
        }

        return itemsSaveData;
    }

  

    public virtual void RemoveItem(Item item)
    {
        ItemsIn.Remove(item);
        
        isEmpty = itemsInCount == 0;
    }
    public virtual void DestroyItem(Item item)
    {
        // The item goes back to the pool before it is removed from ItemsIn.
        itemBuffer.retItem(item);
        ItemsIn.Remove(item);
        
        isEmpty = itemsInCount == 0;
    }

    // useful for machines
    public virtual void DestroySelf()
    {
        canTakeItem = false;
        DestroyItemsIn();
        
        isEmpty = true;
        
        RemoveDirectionalArrows();
        ClearAllPorts();
        Destroy(gameObject);
    }

    // clear items and mode
    public virtual void ResetAll()
    {
        mode = OperatingMode.stopped;
        DestroyItemsIn();
        ClearAllPorts();
        RemoveDirectionalArrows();
    }

    // set machine as buffer, so new items are recorded
    protected virtual void SetBuffer()
    {
        itemBuffer = ItemsBuffer.Instance;
    }


    protected virtual void SetItemInPath(Item item)
    {
       // from 0 - 1 how far the item is
        if (pathsToFollowArray.Length <= item.pathToFollowIndex)
        {
            return;
        }
        if (item.itemPathPosition >= 0.98f)
        {
            item.itemPathPosition = 1;
        }
        pathsToFollowArray[item.pathToFollowIndex].Result(item.itemPathPosition, out Vector3 newPos, out Quaternion newRot);

        // line the belt
        newPos.y = item.position.y;

        // first -> face to the movement direction
        item.rotation = newRot;
        
        // align it with the conveyor belt, 
        item.position = newPos - 0.5f * item.maxLenght * (item.transform.forward);

    }

    // items move using belts as aspect
    protected virtual void MoveItem(int itemIndex, float distToMove)
    {
        Item itemToMove = ItemsIn[itemIndex];

        // item given to a non-conveyor return here
        if (pathsToFollowArray.Length <= itemToMove.pathToFollowIndex)
        {
            return;
        }

        // increase movement
        itemToMove.itemPathPosition += distToMove;
        
        if (itemToMove.itemPathPosition >= 0.98f)
        {
            itemToMove.itemPathPosition = 1;
        }

        // fix the items to conveyor belt
        pathsToFollowArray[itemToMove.pathToFollowIndex].Result(itemToMove.itemPathPosition, out Vector3 newPos, out Quaternion newRot);

        // follow conveyor belt height
        newPos.y = itemToMove.position.y;

        // first -> face to the movement direction
        itemToMove.rotation = newRot;
        
        
        // align it with the conveyor belt, 
        itemToMove.position = newPos - 0.5f * itemToMove.maxLenght * (itemToMove.transform.forward);
    }

    // destroy all items in this machine and return them to buffer
    protected virtual void DestroyItemsIn()
    {
        while (ItemsIn.Count > 0)
        {
            // Each DestroyItem call removes index 0, so the loop ends; this requires DestroyItem
            // to actually remove the item, which an override must keep doing.
            DestroyItem(ItemsIn[0]);
        }
        ItemsIn.Clear();
    }

    protected virtual void ClearAllPorts()
    {
        foreach(InputPoint input in inputPoints)
        {
            if (input is null) continue;
            allConnectPoints.Remove(input.gridPosition);
            input.Disconnect(false);
            input.ClearStaticArrow();

        }
        inputPoints.Clear();

        foreach (OutputPoint output in outputPoints)
        {
            if (output is null) continue;
            allConnectPoints.Remove(output.gridPosition);

            output.Disconnect(false);
            output.ClearStaticArrow();
        }
        outputPoints.Clear();

        // Clears every connect point, including any not tracked in the input or output lists.
        allConnectPoints.Clear();
    }

    // start the machine only in this mode
    public virtual void StartOperating()
    {
        // if changing modes
        if (mode == OperatingMode.stopped)
        {
            // Directional arrows are only for build preview; they are cleared when operation
            // starts.
            RemoveDirectionalArrows();
        }

        mode = OperatingMode.moving;

        // check inputs
        if (numbInputs > 0)
            canTakeItem = true;

        RefreshAll();

        // Paths are set after RefreshAll so subclasses see updated geometry and ports.
        SetPathToFollow();
        if (constructEffect != null)
        {
            constructEffect.StartConstructEffect();
        }

        if (speedTimer == null) { speedTimer = StartCoroutine(CalculateSpeedTimed()); }
    }

    // stop
    public virtual void StopOperating()
    {
        mode = OperatingMode.stopped;
        canTakeItem = false;
    }

    // visual only
    public virtual void VisualOnly()
    {
        ResetAll();

        mode = OperatingMode.visual;
        canTakeItem = false;

        RefreshGeometryData();
        SetVisualDirectionalArrows();

    }

    // used when rebuilt
    public virtual void RefreshAll()
    {
        RefreshGeometryData();

        SetConnectionsArray();
    }

    public virtual void RefreshGeometryData()
    {
        // set my grid update positions
        Vector3 posPivot = transform.position / worldCellSize;
        // World bounds are divided by the cell size and rounded, so a machine must sit on cell
        // boundaries for these integers to be exact.
        Vector3 minPos = bounds.min / worldCellSize;

        myMinGridPosition = new Vector3Int(Mathf.RoundToInt(minPos.x), Mathf.RoundToInt(minPos.y), Mathf.RoundToInt(minPos.z));
        myGridPosition = new Vector3Int(Mathf.RoundToInt(posPivot.x), Mathf.RoundToInt(posPivot.y), Mathf.RoundToInt(posPivot.z));
        myTotalWorldSize = bounds.size;
        // Example: bounds 16 x 8 with worldCellSize 8 gives a size of (2, 0, 1) cells.
        myTotalGridSize = new Vector3Int(Mathf.RoundToInt(myTotalWorldSize.x / worldCellSize), 0, Mathf.RoundToInt(myTotalWorldSize.z / worldCellSize));
        
    }

    // get connections from machine
    protected virtual void SetConnectionsArray()
    {
        List<GameObject> all_inputs = new List<GameObject>(Utils.GetGameObjectChildren(gameObject, "Input"));

        List<GameObject> all_outputs = new List<GameObject>(Utils.GetGameObjectChildren(gameObject, "Output"));


        // this has not been defined in the inspector
        if ((numbInputs <= 0 && numbOutputs <= 0))
        {
            // set number to sizes
            numbInputs = all_inputs.Count;
            numbOutputs = all_outputs.Count;
        }
        
        if (all_inputs.Count != numbInputs || all_outputs.Count != numbOutputs)
        {
            throw new Exception(
                $"Needs exactly {numbInputs} inputs and {numbOutputs} outputs");
        }

        // all connPoints should have the same y coord
        if (!isConveyorBelt)
        {
            if (numbInputs > 0)
            {
                // Non-belt machines take the belt height from their first connection point, and
                // every point is then moved to that height so neighbouring machines line up.
                beltYPos = all_inputs[0].transform.position.y;
            } else if (numbOutputs > 0)
            {
                beltYPos = all_outputs[0].transform.position.y;
            }
        }

        // Ports are rebuilt from scratch each call, so repeated calls do not duplicate entries.
        ClearAllPorts();

        for (int i = 0; i < numbInputs; i++)
        {
            Vector3 fix = all_inputs[i].transform.position;
            fix.y = beltYPos;
            all_inputs[i].transform.position = fix;

            // Dictionary keys are grid positions; two points that share a position overwrite each
            // other.
            InputPoint input = new InputPoint(all_inputs[i].transform, this, -1);

            allConnectPoints[input.gridPosition] = input;

            input.connectionReferenceIndex = i;
            inputPoints.Add(input);

            // A new arrow is instantiated on every rebuild; the previous ones are only released
            // through ClearStaticArrow.
            GameObject createdArrow =
                Instantiate(Resources.Load("Prefabs/" + "MiniArrowIn") as GameObject);
            if (mode == OperatingMode.stopped)
            {
                createdArrow.SetActive(false);
            }

            input.SetStaticArrow(createdArrow);
        }

        for (int i = 0; i < numbOutputs; i++)
        {
            Vector3 fix = all_outputs[i].transform.position;
            fix.y = beltYPos;
            all_outputs[i].transform.position = fix;

            OutputPoint output = new OutputPoint(all_outputs[i].transform, this);
            allConnectPoints[output.gridPosition] = output;

            output.connectionReferenceIndex = i;
            outputPoints.Add(output);
            
                GameObject createdArrow =
                    Instantiate(Resources.Load("Prefabs/" + "MiniArrowOut") as GameObject);
            if (mode == OperatingMode.stopped)
            {
                createdArrow.SetActive(false);
            }

            output.SetStaticArrow(createdArrow);
        }
    }

    public virtual bool CanTakeItem(int pathNumber = -1)
    {
        // Full at maxItems: with maxItems 5, four items still accept and the fifth does not. A
        // machine with no inputs never accepts.
        if (numbInputs > 0 && itemsInCount < maxItems)
        {
            canTakeItem = true;
        }
        else
        {
            canTakeItem = false;
        }

        return canTakeItem;
    }


    // so the user knows where things flow
    public virtual void SetVisualDirectionalArrows()
    {
        List<GameObject> all_inputs = new List<GameObject>(Utils.GetGameObjectChildren(gameObject, "Input"));

        List<GameObject> all_outputs = new List<GameObject>(Utils.GetGameObjectChildren(gameObject, "Output"));


        foreach (GameObject input in all_inputs)
        {
            DirectionalArrow arrow = arrowsBuffer.getArrow();
            
            arrow.transform.parent = input.transform;
            arrow.gameObject.transform.position = input.transform.position;
            arrow.gameObject.transform.rotation = input.transform.rotation;
            arrow.GetStarted(DirectionalArrow.ArrowMovingDirection.In);

            arrow.gameObject.name = "arrowInput";
            allDirectionalArrows.Add(arrow);

        }

        foreach (GameObject output in all_outputs)
        {
            DirectionalArrow arrow = arrowsBuffer.getArrow();
            
            arrow.gameObject.transform.parent = output.transform;
            arrow.gameObject.transform.position = output.transform.position;
            arrow.gameObject.transform.rotation = output.transform.rotation;
            arrow.GetStarted(DirectionalArrow.ArrowMovingDirection.Out);

            arrow.gameObject.name = "arrowOutput";
            allDirectionalArrows.Add(arrow);

        }
    }

    protected virtual void RemoveDirectionalArrows()
    {
        foreach (DirectionalArrow dirArrow in allDirectionalArrows)
        {
            arrowsBuffer.retArrow(dirArrow);
        }
        allDirectionalArrows.Clear();
    }

    // try to connect all points of this transform with the other transform
    public virtual bool CanConnect(ConnectPointBase other, bool tryAll = false)
    {
        bool wereConnected = false;

        // tryAll checks every point of this machine against other; otherwise only the point at
        // other.gridPosition is checked, and it must have the opposite type.
        if (tryAll)
        {
            foreach (KeyValuePair<Vector3, ConnectPointBase> connPoint in allConnectPoints)
            {
                if (connPoint.Value is null) continue;

                if (connPoint.Value.CanConnectTo(other))
                {
                    return true;
                }
            }
        } else
        {
            if (allConnectPoints.TryGetValue(other.gridPosition, out ConnectPointBase connPoint))
            {
                if (connPoint is null)
                {
                    return false;
                }
                
                return (other.myType == ConnectionType.input && connPoint.myType == ConnectionType.output) ||
                    (other.myType == ConnectionType.output && connPoint.myType == ConnectionType.input);
            }
        }
        

        return wereConnected;
    }
    
    public virtual bool Connect(ConnectPointBase other, bool tryAll = false)
    {
        bool wereConnected = false;

        if (tryAll)
        {
            foreach (KeyValuePair<Vector3, ConnectPointBase> connPoint in allConnectPoints)
            {
                if (connPoint.Value is null) continue;

                // Stops at the first point that connects, so at most one link is made per call.
                if (connPoint.Value.ConnectTo(other, false))
                {
                    return true;
                }
            }
        } else
        {
            if (allConnectPoints.TryGetValue(other.gridPosition, out ConnectPointBase connPoint))
            {
                if (connPoint is null)
                {
                    return false;
                }
                
                return connPoint.ConnectTo(other, false);
            }
        }
        

        return wereConnected;
    }

    // another machine wants to pass its item to this machine
    // it does get a specific positon to get items in, only that connector can act
    public virtual void ReceiveItemRawInputPosition(Item item, Vector3 inputPos)
    {
        
        // The item is handed to the input at exactly that grid position; any other point type or a
        // missing key drops it silently.
        if (allConnectPoints.TryGetValue(inputPos, out ConnectPointBase point))
        {
            // should not be used when building !!!!!
            if (point.myType == ConnectionType.input)
            {
                (point as InputPoint).AddItemRaw(item, item.itemPathPosition, item.pathToFollowIndex);
            }
        }
    }

    // positions in the dictionary that are connection points on the gridCellPosition
    public virtual Dictionary<Vector3, ConnectPointBase> ConnectionsAtGridPosition(Vector3Int gridCellPosition)
    {
        Dictionary<Vector3, ConnectPointBase> result = new Dictionary<Vector3, ConnectPointBase>();

        ConnectPointBase connPoint = null;
        // A cell's four edges sit at half-cell offsets, and connection points are keyed at those
        // edge midpoints.
        Vector3 posToCheck = new Vector3(gridCellPosition.x, gridCellPosition.y, gridCellPosition.z + 0.5f);

        if (allConnectPoints.TryGetValue(posToCheck, out connPoint))
        {
            result.Add(posToCheck, connPoint);
        }

        posToCheck = new Vector3(gridCellPosition.x + 0.5f, gridCellPosition.y, gridCellPosition.z);
        if (allConnectPoints.TryGetValue(posToCheck, out connPoint))
        {
            result.Add(posToCheck, connPoint);
        }

        posToCheck = new Vector3(gridCellPosition.x + 0.5f, gridCellPosition.y, gridCellPosition.z + 1);
        if (allConnectPoints.TryGetValue(posToCheck, out connPoint))
        {
            result.Add(posToCheck, connPoint);
        }

        posToCheck = new Vector3(gridCellPosition.x + 1, gridCellPosition.y, gridCellPosition.z + 0.5f);
        if (allConnectPoints.TryGetValue(posToCheck, out connPoint))
        {
            result.Add(posToCheck, connPoint);
        }

        return result;

    }


    // get all the grid positions this machine is occupying in the construction plane
    public virtual List<Vector3Int> GetOccupiedGridCells()
    {
        List<Vector3Int> allGridCells = new List<Vector3Int>();

        for(int i = 0; i < myTotalGridSize.x; i++)
        {
            for(int j = 0; j < myTotalGridSize.z; j++)
            {
                // Covers myTotalGridSize.x × z cells starting at the min corner; a zero size gives
                // an empty list.
                Vector3Int newGridPos = myMinGridPosition + new Vector3Int(i, 0, j);
                allGridCells.Add(newGridPos);
            }
        }

        return allGridCells;
    }

    public virtual ConnectionType ExpectedConnectionType(Vector3 connGridAddress)
    {
        if (allConnectPoints.TryGetValue(connGridAddress, out ConnectPointBase connPoint))
        {
            

            if (connPoint is null)
                return ConnectionType.none;

            // Returns the type a neighbour must have to mate here; any means no point is at that
            // address.
            if (connPoint.myType == ConnectionType.output)
                return ConnectionType.input;

            if (connPoint.myType == ConnectionType.input)
                return ConnectionType.output;

        }

        return ConnectionType.any;
    }

    protected float minSpaceBetweenItems = 0.15f;

    protected bool isEmpty = true;

    protected List<(float milliseconds, int totalItems)> outputTimes = new List<(float milliseconds, int totalItems)>();
    protected List<(float milliseconds, int totalItems)> inputTimes = new List<(float milliseconds, int totalItems)>();
    private Coroutine speedTimer;

    // specific stuff for a single type of machine
    protected abstract void SetPathToFollow();
}
