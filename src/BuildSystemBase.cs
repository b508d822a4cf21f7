/*
 * Lets the player place machines on a grid, draw conveyor paths, remove machines, and rebuild a
 * saved factory. Input handlers (item selection, mouse cell changes, clicks, press and release)
 * drive a few shared flags: `active` placement, destruction mode, the selected catalog index and
 * an in-progress drag. A click builds one machine through ConstructItem into FactoryManager. A
 * drag with catalog index 0 asks PathFinder for a route and has ConveyPathing preview and build
 * it. A drag in destruction mode selects a clamped rectangle of cells and destroys each. Awake
 * fixes catalog hot keys first, and Start must run before any handler because it creates
 * FactoryManager, PathFinder and the grid bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BuildSystemBase : MonoBehaviour
{
    [SerializeField] private GameObject cellIndicator;//->Service inyection
    [SerializeField] private GameObject selectionIndicator;//->Service inyection
    [SerializeField] private GameObject selectionIndicatorDestruction;//->Service inyection
    [SerializeField] private ConveyPathing conveyPathing;//->Service inyection
    [SerializeField] public Grid grid;
    [SerializeField] private GameObject gridVisual;//->Service inyection
    [SerializeField] public LayerMask floorLayerMask;
    [SerializeField] private ConstructableDataSO constructableData;//->Service inyection
    public FactoryManager factoryManager;
    /// <summary>
    /// Prefab that HighLightAllCells instantiates for each selected cell; the destruction-mode
    /// toggles swap it between the normal and destruction indicators.
    /// </summary>
    private GameObject selectionIndicatorSet;
    [SerializeField] private float beltsPosY = 1f;
    [SerializeField] private float sideBarsHeight = 1f;
    [SerializeField] private Color cellIndicatorNormalColor = Color.white;
    [SerializeField] private Color cellIndicatorDestructionColor = Color.red;
    /// <summary>
    /// Set by OnOverlapConveyors while its input is held; passed both to the path search and to
    /// PlaceItemInGrid.
    /// </summary>
    bool overlapConveyorsOnConstruction = false;
    /// <summary>
    /// World position of the cell under the mouse; the indicator is positioned at this plus
    /// placementOffset.
    /// </summary>
    Vector3 placementPosition;
    [SerializeField] private float preBuildVisualHeight = 1f;

    //Variables to evaluate mouse position
    public bool active;
    /// <summary>
    /// Tracked even when placement is inactive, so that entering placement mode can decide whether
    /// the indicator should appear right away.
    /// </summary>
    private bool mouseInPlacementLayer = false;
    //Variables to prepare construction
    private Quaternion placementRotation = Quaternion.identity;
    /// <summary>
    /// Derived in RotatePlacement from the yaw quadrant, shifting the spawn point by one cell on x
    /// and/or z; at 180° it is (worldCellSize, 0, worldCellSize).
    /// </summary>
    private Vector3 placementOffset = Vector3.zero;
    private Vector3 cellIndicatorOriginalScale;
    [SerializeField] public float worldCellSize = 8f;
    /// <summary>
    /// Preview machine that follows the indicator; it exists only for catalog indices above 0
    /// outside destruction mode and is destroyed by ClearVisual.
    /// </summary>
    private MachineBase machineVisual;
    private GameObject gameObjVisual;
    [SerializeField] private float smoothRotationSpeed = 6;
    public bool debugActive = false;
    private Vector3 preBuiltVisualOffSet;
    //Last item we have built, reselected when we enter placementMode
    private int lastConstructedItemId;
    /// <summary>
    /// Catalog index of the chosen item; -1 means nothing is selected, and 0 switches drag and
    /// release over to ConveyPathing path building.
    /// </summary>
    private int selectedItemIndex = -1;

    //Variables to calculate map
    public Vector3 minWorldBound, maxWorldBound;
    public Vector3Int minGridBound, maxGridBound;

    //Variables for building from path
    public Vector3Int gridSize = Vector3Int.one;
    /// <summary>
    /// Keys are world positions of selected cells. Values are highlight objects in destruction
    /// mode, or null when ConveyPathing draws the preview instead.
    /// </summary>
    private Dictionary<Vector3, GameObject> selectedGrid = new Dictionary<Vector3, GameObject>();
    Vector3 selectionStartPos = Vector3.zero;
    Vector3 selectionEndPos = Vector3.zero;
    bool isDestructionMode = false;
    /// <summary>
    /// Highest hot key assigned by HandleConstructableData.
    /// </summary>
    int maxHotKey = 0;
    /// <summary>
    /// Hot keys are valid from 0 to hotKeysCount - 1.
    /// </summary>
    int hotKeysCount = 20;
    /// <summary>
    /// True only during a drag started with catalog index 0 or in destruction mode; while it is
    /// set, mouse moves update the selection instead of the indicator.
    /// </summary>
    bool isSelecting;

    //Variables to select Cell
    private Vector3 mouseWorldGridPosition;


    private PathFinder pathFinder;
    private ItemsBuffer itemsBuffer;
    /// <summary>
    /// Hot keys must be normalized before anything calls StartItemPlacement, because that method
    /// looks items up by hotKey.
    /// </summary>
    public void Awake()
    {
        HandleConstructableData();
    }

    public void Start()
    {

        preBuiltVisualOffSet = new Vector3(0, preBuildVisualHeight, 0);
        // Must be captured before ExitPlacement, which resets the indicator scale to this value.
        cellIndicatorOriginalScale = cellIndicator.transform.localScale;
        ExitPlacement();


        // The grid visual's renderer bounds define the area the FactoryManager covers.
        Bounds b = gridVisual.GetComponent<Renderer>().bounds;
        factoryManager = new FactoryManager(b, this.worldCellSize);

        minWorldBound = b.min;
        // Shrinks the far corner by one cell on x and z, so the max bound is the start of the last
        // cell rather than the outer edge: bounds ending at 80 with cell size 8 give 72.
        maxWorldBound = b.max - new Vector3(worldCellSize, 0, worldCellSize);
        minGridBound = Utils.WorldToGridCell(minWorldBound, worldCellSize);
        maxGridBound = Utils.WorldToGridCell(maxWorldBound, worldCellSize);
        // The difference of the two grid indices, not an inclusive count of cells.
        gridSize.x = maxGridBound.x - minGridBound.x;
        gridSize.y = 1;
        gridSize.z = maxGridBound.z - minGridBound.z;
        selectionIndicator.gameObject.SetActive(false);
        selectionIndicatorDestruction.SetActive(false);
        selectionIndicatorSet = selectionIndicator;
        this.pathFinder = new PathFinder(this.factoryManager, 9, 4);
        // ConveyPathing and PathFinder share this FactoryManager, so paths and placements see the
        // same occupancy.
        this.conveyPathing.SetUp(this.factoryManager);
        this.itemsBuffer = ItemsBuffer.Instance;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        {
            // Moves a fixed fraction toward the target each frame (speed 6 at 60 fps gives about
            // 0.1). Because OnChangeMouseGridPosition snaps the position directly, this easing
            // shows mainly on rotation and on changes to placementOffset.
            cellIndicator.transform.rotation = Quaternion.Lerp(cellIndicator.transform.rotation, placementRotation, smoothRotationSpeed * Time.deltaTime);
            cellIndicator.transform.position = Vector3.Slerp(cellIndicator.transform.position, this.placementPosition + placementOffset, smoothRotationSpeed * Time.deltaTime);
        }
        if (machineVisual != null)
        {
            // The preview copies the indicator's eased pose every frame, raised by
            // preBuiltVisualOffSet, so both move together.
            machineVisual.transform.rotation = cellIndicator.transform.rotation;
            machineVisual.transform.position = cellIndicator.transform.position + preBuiltVisualOffSet;
        }
        
    }

    /// <summary>
    /// Called before every recomputation of the selection, so stale highlights and the
    /// ConveyPathing preview never pile up.
    /// </summary>
    private void ClearSelection()
    {
        foreach (var node in selectedGrid)
        {
            if (node.Value != null)
            {
                // Destroy is deferred until the end of the frame, so the object is also hidden at
                // once.
                node.Value.SetActive(false);
                Destroy(node.Value);
            }
        }
        this.selectedGrid.Clear();
        this.conveyPathing.ClearPath();
    }
    public void ToggleDebug()
    {
        this.debugActive = !this.debugActive;
    }
    /// <summary>
    /// Rebuilds the whole selection from the fixed start to the new end instead of extending it.
    /// Nothing happens while the mouse is off the grid.
    /// </summary>
    private void ChangeSelectionEndPoint(Vector3 newWorldPosition)
    {
        if (!mouseInPlacementLayer) { return; }
        ClearSelection();
        this.selectionEndPos = newWorldPosition;
        List<Vector3> positions;
        if (this.isDestructionMode)
        {
            positions = SelectRect(this.selectionStartPos, this.selectionEndPos);//set up the rights functions per mode
        }
        else
        {
            positions = FindPath(this.selectionStartPos, this.selectionEndPos);
        }
        HighlightSelection(positions);
    }
    /// <summary>
    /// Returns every cell position in the box between the two corners, clamped to the grid bounds
    /// and stepped by worldCellSize. For example, (0,0,0) to (16,0,8) with cell size 8 gives x 0,
    /// 8, 16 by z 0, 8, which is 6 positions.
    /// </summary>
    private List<Vector3> SelectRect(Vector3 start, Vector3 end)
    {
        List<Vector3> positions = new List<Vector3>();
        // A single-cell selection is returned without clamping.
        if (start == end)
        {
            positions.Add(start);
            return positions;
        }
        Vector3 startPosition = new Vector3(Mathf.Max(this.minWorldBound.x, Mathf.Min(start.x, end.x)),
                                             Mathf.Max(this.minWorldBound.y, Mathf.Min(start.y, end.y)),
                                             Mathf.Max(this.minWorldBound.z, Mathf.Min(start.z, end.z)));
        Vector3 endPosition = new Vector3(Mathf.Min(this.maxWorldBound.x, Mathf.Max(start.x, end.x)),
                                          Mathf.Min(this.maxWorldBound.y, Mathf.Max(start.y, end.y)),
                                          Mathf.Min(this.maxWorldBound.z, Mathf.Max(start.z, end.z)));
        // Uses <= so the end cell is included; the steps land on cells only if the corners are
        // already grid-aligned.
        for (float x = startPosition.x; x <= endPosition.x; x += this.worldCellSize)
        {
            for (float y = startPosition.y; y <= endPosition.y; y += this.worldCellSize)
            {
                for (float z = startPosition.z; z <= endPosition.z; z += this.worldCellSize)
                {
                    Vector3 pos = new Vector3(x, y, z);

                    positions.Add(pos);
                }
            }
        }
        return positions;
    }

    private List<Vector3> FindPath(Vector3 start, Vector3 end)
    {
        List<Vector3> positions = new List<Vector3>();
        if (start == end)
        {
            positions.Add(start);
            return positions;
        }

        Vector3Int startGridCell = Utils.WorldToGridCell(start, this.worldCellSize);
        Vector3Int endGridCell = Utils.WorldToGridCell(end, this.worldCellSize);
        // Picks a direction hint of 1 or -1 for the search from the connections at the start cell.
        // Inputs on indices 0 or 2 are checked first, then inputs on 1 or 3, then outputs in the
        // same order. The hint stays 0 when no connection matches.
        ConnectionType[] t = this.factoryManager.GetConnsAtGridCell(startGridCell);
        int direction = 0;
        if (t[0] == ConnectionType.input || t[2] == ConnectionType.input)
        {
            direction = 1;

        }
        else if (t[1] == ConnectionType.input || t[3] == ConnectionType.input)
        {
            direction = -1;

        }
        else if (t[0] == ConnectionType.output || t[2] == ConnectionType.output)
        {
            direction = 1;

        }
        else if (t[1] == ConnectionType.output || t[3] == ConnectionType.output)
        {
            direction = -1;
        }

        // Both ends must be free; otherwise an empty list is returned and HighlightSelection does
        // nothing.
        if (!this.factoryManager.IsGridPosFree(startGridCell, true) || !this.factoryManager.IsGridPosFree(endGridCell, true))
        {
            return positions;
        }

        // The search writes its result into pathFinder.finalPath, which is read right after.
        this.pathFinder.findPathQuickSearch(startGridCell, endGridCell, 1, 4, overlapConveyorsOnConstruction, direction, 1000);

        foreach (Vector3Int pos in this.pathFinder.finalPath)
        {
            positions.Add(Utils.GridCellToWorld(pos, this.worldCellSize));
        }

        return positions;
    }
    private void ClearVisual()
    {
        if (machineVisual != null)
        {
            machineVisual.DestroySelf();
            machineVisual = null;
        }

        this.gameObjVisual = null;
     
    }
    /// <summary>
    /// Runs on release. It destroys every selected cell in destruction mode, builds the path for
    /// index 0, and otherwise places one machine at the current cell through OnAction.
    /// </summary>
    private void BuildFromSelection()
    {
        ClearVisual();
        // The keys are copied first because ClearSelection empties the dictionary after this
        // method returns.
        Vector3[] positions = selectedGrid.Keys.ToArray();
        if (isDestructionMode)
        {
            foreach (Vector3 pos in positions)
            {
                this.factoryManager.DestroyMachine(pos);
            }
        }
        else if (this.selectedItemIndex == 0)
        {
            this.conveyPathing.BuildPath(positions, true, true, -1, -1, this.beltsPosY, this.sideBarsHeight);
        }
        else
        {
            OnAction();
        }
        // Re-enters placement with the same hot key, which recreates the preview that ClearVisual
        // removed above.
        StartItemPlacement(lastConstructedItemId);
    }

    private void HighlightSelection(List<Vector3> positions)
    {
        if (positions.Count == 0) { return; }
        foreach (Vector3 worldPos in positions)
        {
            // TryAdd skips duplicate positions; each starts with a null value, which
            // HighLightAllCells then fills.
            this.selectedGrid.TryAdd(worldPos, null);
        }
        if (this.isDestructionMode)
        {
            HighLightAllCells(positions.ToArray());//draw all cells
        }
        else
        {
            this.conveyPathing.PreBuildPath(positions.ToArray(), true, true);
        }
    }
    private void HighLightAllCells(Vector3[] worldPos)
    {
        foreach (Vector3 pos in worldPos)
        {
            GameObject g;
            // Instantiates only where no object exists yet. Since every new key starts as null,
            // each cell gets exactly one indicator.
            if (!this.selectedGrid.TryGetValue(pos, out g) || g == null)
            {
                g = Instantiate(selectionIndicatorSet, pos, Quaternion.identity);
                g.SetActive(true);
                this.selectedGrid[pos] = g;
            }
        }
    }
    private void RotatePlacement(float angle)
    {
        // Rotation is cumulative and survives between placements; StartItemPlacement calls this
        // with 0 only to refresh the offset.
        placementRotation = Quaternion.Euler(0, angle, 0) * this.placementRotation;

        Vector3 direction = Vector3.zero;

        // eulerAngles.y lies in [0, 360). Turning 90° from identity gives 90, which is the first
        // range and yields offset (0, 0, worldCellSize). Angles from 315 to 45 give no offset.
        float ry = this.placementRotation.eulerAngles.y;
        if (ry > 45 && ry < 135)
        {
            direction.z = 1;

        }
        else if (ry >= 135 && ry < 225)
        {
            direction.z = 1;
            direction.x = 1;
        }
        else if (ry >= 225 && ry < 315)
        {
            direction.x = 1;
        }

        this.placementOffset = direction * this.worldCellSize;
    }
    private void ActivateDestructionMode()
    {
        this.isDestructionMode = true;
        ExitPlacement();
        cellIndicator.transform.localScale = cellIndicatorOriginalScale;
        Renderer renderer = cellIndicator.GetComponentInChildren<Renderer>();
        // The indicator is tinted through a new material copy assigned to its renderer.
        Material mat = new Material(renderer.material);
        mat.color = cellIndicatorDestructionColor;
        renderer.material = mat;
        selectionIndicatorSet = selectionIndicatorDestruction;
        // The indicator is shown even though ExitPlacement just cleared `active`; the callers then
        // run StartItemPlacement.
        cellIndicator.SetActive(true);
        if (gameObjVisual != null)
        {
            gameObjVisual.SetActive(false);
        }
    }
    private void DeactivateDestructionMode()
    {
        this.isDestructionMode = false;
        Renderer renderer = cellIndicator.GetComponentInChildren<Renderer>();
        Material mat = new Material(renderer.material);
        mat.color = cellIndicatorNormalColor;
        renderer.material = mat;
        selectionIndicatorSet = selectionIndicator;
        if (gameObjVisual != null)
        {
            gameObjVisual.SetActive(false);
        }
        ExitPlacement();
    }
    private void StartItemPlacement(int _id)
    {
        this.lastConstructedItemId = _id;
        // Clears the previous preview and resets the index to -1 before the new lookup.
        ExitPlacement();
        RotatePlacement(0);
        Vector3 pos = this.mouseWorldGridPosition;
        if (!isDestructionMode)
        {
            selectedItemIndex = this.constructableData.constructableData.FindIndex(item => item.hotKey == _id);
            // An unknown hot key returns before `active` is set, so placement mode stays off.
            if (selectedItemIndex < 0) { return; }


            // Index 0 gets no preview machine, only the scaled cell indicator.
            if (selectedItemIndex > 0)
            {

                machineVisual = this.CreateMachine(selectedItemIndex, pos + placementOffset + preBuiltVisualOffSet, this.placementRotation);
                // CreateMachine returns null when the prefab lacks a MachineBase, which is treated
                // as fatal here.
                if (machineVisual == null) { throw new Exception("no machine"); }
                machineVisual.gameObject.name = "machineVisual";
                machineVisual.VisualOnly();
                gameObjVisual = machineVisual.gameObject;
            }
            ConstructableMachineData dataToScale = constructableData.constructableData[selectedItemIndex];
            // The indicator's x and z scale match the item footprint given by Size.
            this.cellIndicator.transform.localScale = new Vector3(dataToScale.Size.x, 1, dataToScale.Size.z);
        }
        // Destruction mode also sets `active`, with selectedItemIndex left at -1.
        this.active = true;

        // Snaps the indicator to the target so LateUpdate does not ease it in from its old spot.
        this.cellIndicator.transform.rotation = this.placementRotation;
        this.cellIndicator.transform.position = pos + this.placementOffset;
        this.placementPosition = pos;
        this.gridVisual.SetActive(true);
        // Off the grid, the visuals stay hidden until OnMouseEnteredGrid shows them.
        if (mouseInPlacementLayer)
        {
            this.cellIndicator.SetActive(true);
            if (gameObjVisual != null)
            {
                if (!isDestructionMode)
                {
                    gameObjVisual.SetActive(true);
                }
                else
                {
                    gameObjVisual.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Runs in two passes. The first fills in missing UniqueID and PrefabName values and keeps each
    /// in-range hot key for the first entry that claims it, setting the rest to -1. The second
    /// gives the entries left at -1 the lowest free keys in list order. For example, keys 2, 2, -1,
    /// 25 become 2, 0, 1, 3.
    /// </summary>
    private void HandleConstructableData()
    {
        //Selection code is O(n^2) right now
        Dictionary<int, bool> usedKeys = new();
        // Seeds every slot so the usedKeys lookups below cannot miss a key.
        for (int i = 0; i < hotKeysCount; i++)
        {
            usedKeys.Add(i, false);
        }
        for (int i = 0; i < constructableData.constructableData.Count; i++)
        {
            ConstructableMachineData machine = constructableData.constructableData[i];
            if (machine.UniqueID == 0)
            {
                int hashCode = machine.ItemPrefab.GetHashCode();
                Debug.Log(string.Format("{0} missing a UniquePrefabId - creating one: {1}", machine.MachineName, hashCode));
                machine.UniqueID = hashCode;
            }
            // A PrefabName shorter than 3 characters is replaced by the prefab's name.
            if (machine.PrefabName == null || machine.PrefabName.Length < 3)
            {
                machine.PrefabName = machine.ItemPrefab.name;
            }
            if (machine.hotKey >= 0 && machine.hotKey < hotKeysCount && !usedKeys[machine.hotKey])
            {
                usedKeys[machine.hotKey] = true;

                this.maxHotKey = Mathf.Max(this.maxHotKey, machine.hotKey);
            }
            else
            {
                machine.hotKey = -1;
            }

        }
        int nextHotKeyIndex = 0;
        for (int i = 0; i < constructableData.constructableData.Count; i++)
        {
            ConstructableMachineData machine = constructableData.constructableData[i];
            if (machine.hotKey < 0)
            {
                // nextHotKeyIndex only moves forward, so free slots are scanned once overall. Once
                // the slots run out, the remaining entries keep -1.
                while (nextHotKeyIndex < hotKeysCount && usedKeys[nextHotKeyIndex])
                {//Find first free hotKey value
                    nextHotKeyIndex++;
                }
                if (nextHotKeyIndex < hotKeysCount)
                {
                    machine.hotKey = nextHotKeyIndex;
                    this.maxHotKey = Mathf.Max(this.maxHotKey, nextHotKeyIndex);
                    usedKeys[nextHotKeyIndex] = true;
                    nextHotKeyIndex++;
                }
            }
        }
    }


    /// <summary>
    /// Does not change destruction mode or isSelecting; callers reset those themselves.
    /// </summary>
    private void ExitPlacement()
    {
        this.selectedItemIndex = -1;
        active = false;
        gridVisual.SetActive(false);
        cellIndicator.SetActive(false);
        cellIndicator.transform.localScale = cellIndicatorOriginalScale;
        ClearVisual();
    }

    /// <summary>
    /// Returns null and destroys the instance when the prefab has no MachineBase, so no orphan
    /// object is left behind.
    /// </summary>
    private MachineBase CreateMachine(int _selectedItemIndex, Vector3 pos, Quaternion rot)
    {
        GameObject tmp = Instantiate(constructableData.constructableData[_selectedItemIndex].ItemPrefab, pos, rot);
        MachineBase machine = null;
        if (tmp.GetComponent<MachineBase>() != null)
        {
            machine = tmp.GetComponent<MachineBase>();
        }
        else
        {
            Destroy(tmp);
        }

        return machine;
    }

    /// <summary>
    /// Spawns at position plus offset, starts the machine, then asks FactoryManager to register it.
    /// A rejected placement destroys the new machine, and the result is still returned through
    /// plResult.
    /// </summary>
    private void ConstructItem(Vector3 _placementPosition, Vector3 _placementOffset, Quaternion _placementRotation, int _selectedItemIndex, out PlacementResult plResult, bool forcePlacement = false)
    {
        Vector3 pos = _placementPosition + _placementOffset;
        MachineBase machine = this.CreateMachine(_selectedItemIndex, pos, _placementRotation);

        if (machine == null) { throw new Exception("No machine and no item to create"); }
        machine.StartOperating();
        this.factoryManager.PlaceItemInGrid(machine, out plResult, overlapConveyorsOnConstruction, forcePlacement);
        if (!plResult.canBePlaced) { machine.DestroySelf(); }
    }


    #region Events

    public void OnOverlapConveyors(bool isHolding)
    {
        this.overlapConveyorsOnConstruction = isHolding;
        // Replays the last mouse cell so a drag in progress recomputes its path with the new
        // overlap flag.
        this.OnChangeMouseGridPosition(this.mouseWorldGridPosition);
    }

    public void OnChangeMouseGridPosition(Vector3 newWorldPosition)
    {
        // Stored even while inactive, so a later StartItemPlacement begins at the latest mouse
        // cell.
        this.mouseWorldGridPosition = newWorldPosition;
        if (!active) { return; }
        if (this.isSelecting)
        {
            this.ChangeSelectionEndPoint(newWorldPosition);
            return;
        }
        this.placementPosition = newWorldPosition;
        cellIndicator.transform.position = this.placementPosition + placementOffset;
        if (!this.isDestructionMode && this.gameObjVisual != null)
        {
            // LateUpdate overwrites this from the indicator pose, but setting it here avoids a
            // frame at the old spot.
            this.gameObjVisual.transform.position = this.placementPosition + placementOffset + this.preBuiltVisualOffSet;
        }
    }

    public void OnMouseEnteredGrid()
    {
        // Acts only on the transition into the grid; the flag is recorded even when placement is
        // inactive.
        if (!mouseInPlacementLayer)
        {
            mouseInPlacementLayer = true;
            if (!active) { return; }
            cellIndicator.SetActive(true);
            if (gameObjVisual != null)
            {
                gameObjVisual.SetActive(true);
            }
        }
    }

    public void OnMouseLeaveGrid()
    {
        this.mouseInPlacementLayer = false;
        if (!active) { return; }
        cellIndicator.SetActive(false);
        if (gameObjVisual != null)
        {
            gameObjVisual.SetActive(false);
        }
        // isSelecting is left set, so ChangeSelectionEndPoint ignores moves until the mouse
        // re-enters the grid.
        ClearSelection();
    }

    public void OnStartHoldingSelection(Vector3 worldGridPosition)
    {
        if (!this.active) { return; }
        ClearSelection();
        this.selectionStartPos = worldGridPosition;
        // Shows the single start cell at once. For items other than index 0 outside destruction
        // mode, isSelecting stays false and the release places a single machine.
        ChangeSelectionEndPoint(worldGridPosition);
        if (this.selectedItemIndex == 0 || this.isDestructionMode)
        {
            isSelecting = true;
        }
    }

    public void OnStopHoldingSelection()
    {
        if (!active) { return; }
        this.isSelecting = false;
        // Builds before clearing, because BuildFromSelection reads the selected positions.
        BuildFromSelection();
        ClearSelection();
    }

    public void OnConstructModeToggle()
    {
        if (active)
        {
            ExitPlacement();
        }
        else
        {
            StartItemPlacement(this.lastConstructedItemId);
        }
    }


    public void OnExit()//Exit selection or selecteditem, it doesnt exit destruction mode
    {
        if (!active) { return; }
        // The first exit only cancels a drag in progress; a second exit clears destruction mode
        // and leaves placement.
        if (isSelecting)
        {
            ClearSelection();
            isSelecting = false;
            return;
        }
        this.DeactivateDestructionMode();
        ExitPlacement();


    }

    public void OnAction()
    {
        if (!active) { return; }
        if (mouseInPlacementLayer)
        {
            if (this.isDestructionMode)
            {
                // Destruction acts on the current cell and does not recreate any preview.
                this.factoryManager.DestroyMachine(this.placementPosition);
                return;
            }
         ClearVisual();
            // The preview is removed first, then the real machine is built, and StartItemPlacement
            // spawns a fresh preview.
            this.ConstructItem(placementPosition, placementOffset, placementRotation, selectedItemIndex, out PlacementResult plResult, false);
            StartItemPlacement(this.lastConstructedItemId);
        }
    }

    public void OnRotatePlacement(int direction)
    {
        if (!this.active) { return; }
        // Rotation needs a preview machine, so index 0 and destruction mode cannot rotate.
        if (this.machineVisual == null) { return; }
        if (direction == 0) { return; }
        if (direction > 0)
        {
            this.RotatePlacement(90);
        }
        else
        {
            this.RotatePlacement(-90);
        }
    }
    public void OnDestructionModeToggle()
    {
        if (isDestructionMode)
        {
            this.DeactivateDestructionMode();
            // Both branches re-enter placement with the last hot key; in destruction mode this
            // shows only the tinted indicator.
            StartItemPlacement(lastConstructedItemId);
        }
        else
        {
            this.ActivateDestructionMode();
            StartItemPlacement(lastConstructedItemId);
        }
    }
    public void OnSelectItem(int itemNumber)
    {
        
        {
            if (this.isDestructionMode)
            {
                // Choosing an item always leaves destruction mode first.
                this.DeactivateDestructionMode();
            }
            StartItemPlacement(itemNumber);
        }
    }
    #endregion//Events

    //Loading methods
    private MachineBase ConstructItem(Vector3 _pos,Quaternion _rotation,ConstructableMachineData _itemData, float _speed = -1)
    {

        // Recomputes the same yaw-based offset that RotatePlacement applies during manual
        // placement.
        Vector3 offset = Vector3.zero;

        float ry = _rotation.eulerAngles.y;
        if (ry > 45 && ry < 135)
        {
            offset.z = 1;

        }
        else if (ry >= 135 && ry < 225)
        {
            offset.z = 1;
            offset.x = 1;
        }
        else if (ry >= 225 && ry < 315)
        {
            offset.x = 1;
        }

        offset *= this.worldCellSize;
        Vector3 pos = _pos + offset;

        // Resolves the saved item against the catalog by prefab reference, then by MachineName,
        // replacing _itemData with the catalog entry. If neither matches, it throws with the saved
        // identifiers.
        if(!constructableData.constructableData.Exists(mach=> mach.ItemPrefab == _itemData.ItemPrefab))
        {
            if (constructableData.constructableData.Exists(mach => mach.MachineName == _itemData.MachineName))
            {
                _itemData = constructableData.constructableData.Find(mach => mach.MachineName == _itemData.MachineName);
            }
            else
            {
                throw new Exception(string.Format("Saved Machine doesn't exist: {0}, {1}, {2}, {3}", _itemData.MachineName, _itemData.PrefabName, _itemData.UniqueID, _itemData.ItemPrefab));
            }
        }
        MachineBase machine = Instantiate(_itemData.ItemPrefab, pos, _rotation).GetComponent<MachineBase>();
        // Speeds of zero or less mean no saved speed, so the prefab default is kept; the player
        // speed multiplier is applied by the machines each tick.
        if (_speed > 0)
        {
            machine.speed = _speed;
        }
        // Conveyor belts get the configured belt and side-bar heights, as they do when built
        // through ConveyPathing.
        if (machine.isConveyorBelt) { machine.SetBeltAndBarsHeight(this.beltsPosY, this.sideBarsHeight); }
        machine.StartOperating();
        this.factoryManager.PlaceItemInGrid(machine);
        return machine;
    }
    private void BuildFromLoadedData(MachinesSaveData machine)
    {
        // A temporary entry used only to resolve the prefab in ConstructItem; its Size is not read
        // there.
        ConstructableMachineData itemData = new ConstructableMachineData();
        itemData.MachineName = machine.MachineName;
        itemData.Size = new Vector3Int(1, 1, 1);
        itemData.ItemPrefab = machine.ItemPrefab;
        itemData.UniqueID = machine.UniquePrefabID;

        float speed = machine.speed > 0? machine.speed : -1;
        MachineBase newMachine = ConstructItem(machine.placementPosition, machine.placementRotation, itemData, speed);

        //recreating items in machines
        ItemsSaveData[] itemsToGenerate = machine.ItemsIn;
        for (int i = 0; i < itemsToGenerate.Length; i++)
        {
            // Items come from the shared ItemsBuffer and get back their saved path progress before
            // being handed to the machine at their saved entry point.
            Item item = itemsBuffer.getItem(itemsToGenerate[i]);
            item.itemPathPosition = itemsToGenerate[i].pathPosition;
            item.pathToFollowIndex = itemsToGenerate[i].pathToFollowIndex;
            item.gameObject.SetActive(true);
            //entryPointType
            newMachine.ReceiveItemRawInputPosition(item, itemsToGenerate[i].entryPoint);
        }
    }
    public void Save(ref SceneSaveData data)
    {
        data.Machines = this.factoryManager.GetMachinesDataToSave();
    }
    public void Load(SceneSaveData data)
    {
        // Empties the factory and any placement state before rebuilding, so loading does not merge
        // with existing machines; placement mode is left off afterwards.
        this.factoryManager.CleanFactory();
        ExitPlacement();
        for (int i = 0; i < data.Machines.Length; i++)
        {
            this.BuildFromLoadedData(data.Machines[i]);
        }
        ClearVisual();
    }
}
