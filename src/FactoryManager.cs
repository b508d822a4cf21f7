/*
 * Keeps the factory floor as two maps: grid cells keyed by integer cell position, each holding the
 * machine in it, and connection points keyed by cell-edge midpoints with half-cell coordinates,
 * each holding up to one input and one output point. GetGridCellsToOccupy builds a candidate cell
 * list, checking bounds, occupancy and the connections of occupied neighbouring cells.
 * PlaceItemInGrid then claims those cells, links the machine's points through PlaceConnection and
 * records the machine in constructedMachines. DestroyMachine reverses this: it unlinks the
 * machine's points, destroys it and drops its cells and records. The records feed
 * GetMachinesDataToSave, and the input/output queries read edge data from connsOccupancy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FactoryManager {

    /// <summary>
    /// World length of one cell's side; every conversion between world and grid positions here
    /// passes it to Utils.
    /// </summary>
    private float worldCellSize;

    // In World Space
    public Vector3 minWorldBound { get; private set; }
    public Vector3 maxWorldBound { get; private set; }

    /// <summary>
    /// Both grid bounds are inclusive: GetGridCellsToOccupy rejects a cell only when it lies below
    /// the min or above the max.
    /// </summary>
    public Vector3Int minGridBound { get; private set; }
    public Vector3Int maxGridBound { get; private set; }

    /// <summary>
    /// Cells are added on placement and also by the input/output queries below, so an entry can
    /// exist with no machine; occupancy tests must check machineInCell, not just the key.
    /// </summary>
    public Dictionary<Vector3Int, CellProperties> gridOccupancy = new Dictionary<Vector3Int, CellProperties>();
    /// <summary>
    /// Keyed by the midpoint of a cell edge, such as (x+0.5, y, z) for the lower z edge of cell (x,
    /// y, z), so two cells sharing an edge share one entry and a machine's output can meet its
    /// neighbour's input there.
    /// </summary>
    public Dictionary<Vector3, ConnPointProperties> connsOccupancy = new Dictionary<Vector3, ConnPointProperties>();
    /// <summary>
    /// One record per placed machine, addressed by the base cell computed in PlaceItemInGrid;
    /// DestroyMachine removes records by that cell and GetMachinesDataToSave reads them.
    /// </summary>
    public List<ConstructableMachines> constructedMachines = new List<ConstructableMachines>();

    private Vector3Int gridSize = Vector3Int.one;

    public FactoryManager(Bounds _gridBounds, float _worldCellSize) {

        worldCellSize    = _worldCellSize;

        minWorldBound    = _gridBounds.min;
        // One cell is taken off x and z: with a max x of 10 and cell size 1 the stored x is 9,
        // which the inclusive bound checks treat as the last usable cell.
        maxWorldBound    = _gridBounds.max - new Vector3(worldCellSize, 0, worldCellSize);

        minGridBound     = Utils.WorldToGridCell(minWorldBound, worldCellSize);
        maxGridBound     = Utils.WorldToGridCell(maxWorldBound, worldCellSize);
        
        gridSize.x       = maxGridBound.x - minGridBound.x;
        gridSize.y       = 1;
        gridSize.z       = maxGridBound.z - minGridBound.z;
    }

    /// <summary>
    /// Returns false both for a cell absent from the map and for a stored cell with no machine, so
    /// cached empty cells read as empty.
    /// </summary>
    public bool GetMachineGridPos(Vector3Int gridPos, out MachineBase machine) {
        if (gridOccupancy.TryGetValue(gridPos, out CellProperties cell)) {
            if (cell.machineInCell != null) {
                machine = cell.machineInCell;
                return true;
            }
        }
        machine = null;
        return false;
    }

    /// <summary>
    /// A cell missing from the map counts as free; a stored cell is free by its isFree flag, or,
    /// with _ignoreBelt, when it holds a belt that placement may replace.
    /// </summary>
    public bool IsGridPosFree(Vector3Int _gridPos, bool _ignoreBelt = false) {
        return (
            !gridOccupancy.TryGetValue(_gridPos, out CellProperties cell) || cell.isFree || (_ignoreBelt && cell.isBelt) 
        );
    }

    /// <summary>
    /// Recomputes the four side types from connsOccupancy and stores them, creating the cell if
    /// needed; GetInputOutputAtGridPosition returns the stored value instead, so call this after
    /// connections at the cell change.
    /// </summary>
    public CellProperties RefreshInputOutputAtGridPosition(Vector3Int _gridPos) {

        if (gridOccupancy.TryGetValue(_gridPos, out CellProperties cell)) {
            cell.cellInputOutput = SetInputOutputAtGridPosition(_gridPos);
            gridOccupancy[_gridPos] = cell;
        } else {
            cell = new CellProperties(_gridPos, Utils.GridCellToWorld(_gridPos, worldCellSize));
            cell.cellInputOutput = SetInputOutputAtGridPosition(_gridPos);
            gridOccupancy.Add(_gridPos, cell);
        }
        return cell;
    }

    public void CleanFactory() {

        // The keys are copied first because DestroyMachine removes map entries during the loop;
        // the TryGetValue then skips cells already removed along with an earlier multi-cell
        // machine.
        foreach (Vector3Int cellPos in gridOccupancy.Keys.ToArray()) {
            if (gridOccupancy.TryGetValue(cellPos, out CellProperties cell)) {
                if (cell.machineInCell != null) {
                    DestroyMachine(cell.machineInCell);
                }
            }
        }
    }

    /// <summary>
    /// Looks up the four edge midpoints in the order lower z, upper z, lower x, upper x; for cell
    /// (2,0,3) these are (2.5,0,3), (2.5,0,4), (2,0,3.5) and (3,0,3.5). Only edges with an entry
    /// are returned, so the result holds zero to four items.
    /// </summary>
    public Dictionary<Vector3, ConnPointProperties> ConnectionsAtGridPosition(Vector3Int _gridPos) {

        Dictionary<Vector3, ConnPointProperties> conns = new Dictionary<Vector3, ConnPointProperties>();

        ConnPointProperties newConn = new ConnPointProperties();

        Vector3 newGridPos = new Vector3(_gridPos.x + 0.5f, _gridPos.y, _gridPos.z);

        if (connsOccupancy.TryGetValue(newGridPos, out newConn)) {
            conns.Add(newGridPos, newConn);
        }

        newGridPos.z += 1f;

        if (connsOccupancy.TryGetValue(newGridPos, out newConn)) {
            conns.Add(newGridPos, newConn);
        }

        newGridPos.x = _gridPos.x;
        newGridPos.z = _gridPos.z + 0.5f;

        if (connsOccupancy.TryGetValue(newGridPos, out newConn)) {
            conns.Add(newGridPos, newConn);
        }

        newGridPos.x += 1f;

        if (connsOccupancy.TryGetValue(newGridPos, out newConn)) {
            conns.Add(newGridPos, newConn);
        }

        return conns;  
    }

    /// <summary>
    /// Returns the stored sides without recomputing them; a cell not yet in the map is created,
    /// computed and cached, so even this read adds an entry.
    /// </summary>
    public CellInputOutput GetInputOutputAtGridPosition(Vector3Int _gridPos) {

        if (gridOccupancy.TryGetValue(_gridPos, out CellProperties cell)) {
            return cell.cellInputOutput;
        } else {
            cell = new CellProperties(_gridPos, Utils.GridCellToWorld(_gridPos, worldCellSize));
            cell.cellInputOutput = SetInputOutputAtGridPosition(_gridPos);
            gridOccupancy.Add(_gridPos, cell);

            return cell.cellInputOutput;
        }
    }

    /// <summary>
    /// Each side comes from the flow direction at its edge: flow toward +z enters through the lower
    /// z edge and leaves through the upper one, and flow toward +x enters on the left and leaves on
    /// the right. A component must exceed 0.1 in size to count, and either the input or the output
    /// flow may decide; a side with no entry or no clear flow keeps the default of a new
    /// CellInputOutput. Nothing is written to the map here.
    /// </summary>
    public CellInputOutput SetInputOutputAtGridPosition(Vector3Int _gridPos) {

        CellInputOutput cellIO = new CellInputOutput();

        ConnPointProperties newConnection = new ConnPointProperties();

        Vector3 newGridPos = new Vector3(_gridPos.x + 0.5f, _gridPos.y, _gridPos.z);

        if (connsOccupancy.TryGetValue(newGridPos, out newConnection)) {

            // Example: input flow (0,0,1) at edge (2.5,0,3) makes the bottom of cell (2,0,3) an
            // input, while the same flow at its top edge (2.5,0,4) makes the top an output.
            if (newConnection.inputFlowDirection.z > 0.1f || newConnection.outputFlowDirection.z > 0.1f) {
                cellIO.bottom = ConnectionType.input;
            } else if (newConnection.inputFlowDirection.z < -0.1f || newConnection.outputFlowDirection.z < -0.1f) {
                cellIO.bottom = ConnectionType.output;
            }
        }

        newGridPos.z += 1f;

        if (connsOccupancy.TryGetValue(newGridPos, out newConnection)) {

            if (newConnection.inputFlowDirection.z > 0.1f || newConnection.outputFlowDirection.z > 0.1f) {
                cellIO.top = ConnectionType.output;
            } else if (newConnection.inputFlowDirection.z < -0.1f || newConnection.outputFlowDirection.z < -0.1f) {
                cellIO.top = ConnectionType.input;
            }
        }

        newGridPos.x = _gridPos.x;
        newGridPos.z = _gridPos.z + 0.5f;

        if (connsOccupancy.TryGetValue(newGridPos, out newConnection)) {

            if (newConnection.inputFlowDirection.x > 0.1f || newConnection.outputFlowDirection.x > 0.1f) {
                cellIO.left = ConnectionType.input;
            } else if (newConnection.inputFlowDirection.x < -0.1f || newConnection.outputFlowDirection.x < -0.1f) {
                cellIO.left = ConnectionType.output;
            }
        }

        newGridPos.x += 1f;

        if (connsOccupancy.TryGetValue(newGridPos, out newConnection)) {

            if (newConnection.inputFlowDirection.x > 0.1f || newConnection.outputFlowDirection.x > 0.1f) {
                cellIO.right = ConnectionType.output;
            } else if (newConnection.inputFlowDirection.x < -0.1f || newConnection.outputFlowDirection.x < -0.1f) {
                cellIO.right = ConnectionType.input;
            }
        }
      
        return cellIO;  
    }

    /// <summary>
    /// Scans every cell for this machine, so a multi-cell machine is removed whole whichever cell
    /// led here. For each of its points, the matching slot on the shared edge is disconnected and
    /// cleared.
    /// </summary>
    public void DestroyMachine(MachineBase _item) {

        if (_item != null) {
            HashSet<Vector3Int> allGridPositions = new HashSet<Vector3Int>();

            foreach (KeyValuePair<Vector3Int, CellProperties> entry in gridOccupancy.ToList()) {
                if (entry.Value.machineInCell == _item) {

                    allGridPositions.Add(entry.Key);

                    foreach (KeyValuePair<Vector3, ConnectPointBase> item in entry.Value.machineInCell.ConnectionsAtGridPosition(entry.Key)) {

                        if (item.Value != null) {

                            if (connsOccupancy.TryGetValue(item.Value.gridPosition, out ConnPointProperties occConnProperty)) {

                                // Only the slot matching this point's own type is cleared, so the
                                // edge entry and the neighbour's opposite point stay in
                                // connsOccupancy for a later machine to link to.
                                if (item.Value.myType == ConnectionType.input) {

                                    if (occConnProperty.inputPoint != null) {

                                        occConnProperty.inputPoint.Disconnect(false);
                                        occConnProperty.inputPoint = null;
                                    }
                                } else if (item.Value.myType == ConnectionType.output) {

                                    if (occConnProperty.outputPoint != null) {

                                        occConnProperty.outputPoint.Disconnect(false);
                                        occConnProperty.outputPoint = null;
                                    }
                                }
                                // Update the struct in dictionary
                                connsOccupancy[item.Value.gridPosition] = occConnProperty;
                            }
                        }
                    }
                }
            }

            // DestroySelf runs only after the scan, which still asks the machine for its points at
            // each cell.
            _item.DestroySelf();
            // Records are matched by grid address, so a record goes only when its stored base cell
            // is one of the cells just collected.
            constructedMachines.RemoveAll(ci => allGridPositions.Contains(ci.gridAddress));
            foreach (Vector3Int gridPos in allGridPositions) {
                gridOccupancy.Remove(gridPos);
            }
        }
    }

    /// <summary>
    /// Destroys the machine in the cell under this world position; the cell entry is removed even
    /// when it holds no machine, dropping any cached input/output data.
    /// </summary>
    public void DestroyMachine(Vector3 _placementPosition) {

        Vector3Int newGridPos = Utils.WorldToGridCell(_placementPosition, worldCellSize);

        if (gridOccupancy.TryGetValue(newGridPos, out CellProperties cell)) {

            if (cell.machineInCell != null) {
                DestroyMachine(cell.machineInCell);
            }
            gridOccupancy.Remove(newGridPos);
        }
    }

    /// <summary>
    /// Claims only cells with both isFree and toOccupy set, so neighbour cells added with toOccupy
    /// false by GetGridCellsToOccupy are skipped. A claimed cell holding a belt has the belt
    /// destroyed when _ignoreBelts is true; any other machine there throws. The machine is recorded
    /// in constructedMachines even if no cell was claimed.
    /// </summary>
    public void PlaceItemInGrid(List<CellProperties> cellsTaken, MachineBase _newMachine, bool _ignoreBelts = true) {

        foreach (CellProperties cell in cellsTaken) {
            if (cell.isFree && cell.toOccupy) {

                Vector3Int cellPosition = cell.gridAddress;

                // A cell not yet in the map is used as given in the list.
                if (!gridOccupancy.TryGetValue(cellPosition, out CellProperties originalCell)) {
                    // Error Capture
                    originalCell = cell;
                } else {
                    
                    if (originalCell.machineInCell != null) {
                        if (_ignoreBelts &&  originalCell.isBelt) {
                            // DestroyMachine removes this cell's map entry, but the local
                            // originalCell is still written back below with the new machine.
                            DestroyMachine(originalCell.machineInCell);
                        } else {
                            throw new System.Exception("cell already occupied");
                        }
                    }
                }

                originalCell.isFree = false;
                originalCell.machineInCell = _newMachine;
                originalCell.isBelt = _newMachine.isConveyorBelt;

                // The machine supplies its points for this cell, and each one is registered at its
                // edge, linking to any opposite point already there.
                originalCell.connections = _newMachine.ConnectionsAtGridPosition(cellPosition);

                gridOccupancy[cellPosition] = originalCell;

                foreach (KeyValuePair<Vector3, ConnectPointBase> entry in originalCell.connections) {
                    PlaceConnection(entry.Key, entry.Value);
                }
            }
        }

        // Register newly built item
        Vector3 cellSizeCorner    = Vector3.zero;
        // The yaw picks the offset subtracted to reach the base position: above 45 and below 135
        // gives (0,0,1), 135 up to 225 gives (1,0,1), 225 up to 315 gives (1,0,0), anything else,
        // including exactly 45, gives zero. With yaw 90 and cell size 2 the base is the machine
        // position minus (0,0,2).
        float machineRotationOnY  = (_newMachine.transform.rotation.eulerAngles.y);

        if (machineRotationOnY > 45f && machineRotationOnY < 135f) {
            cellSizeCorner.z = 1;
        } else if (machineRotationOnY >= 135f && machineRotationOnY < 225f) {
            cellSizeCorner.z = 1;
            cellSizeCorner.x = 1;
        } else if (machineRotationOnY >= 225f && machineRotationOnY < 315f) {
            cellSizeCorner.x = 1;
        }

        cellSizeCorner *= worldCellSize;

        Vector3 materialBasePosition = _newMachine.transform.position - cellSizeCorner;
        // This cell becomes the record's grid address, which DestroyMachine and
        // GetMachinesDataToSave later look up.
        Vector3Int materialGridPos = Utils.WorldToGridCell(materialBasePosition, worldCellSize);

        ConstructableMachineData newGridAssetData = new ConstructableMachineData();

        newGridAssetData.MachineName = _newMachine.uniqueName;
        newGridAssetData.Size = _newMachine.myTotalGridSize;
        newGridAssetData.ItemPrefab = _newMachine.gameObject;
        newGridAssetData.UniqueID = _newMachine.gameObject.GetHashCode();

        ConstructableMachines buildableItem = new ConstructableMachines(materialGridPos, materialBasePosition, cellSizeCorner, _newMachine.transform.rotation, newGridAssetData);

        constructedMachines.Add(buildableItem);

        // Appends the base cell, so a GameObject named Machine with base cell (4,0,7) becomes
        // Machine(4,7).
        _newMachine.gameObject.name = _newMachine.gameObject.name + string.Format("({0},{1})", materialGridPos.x, materialGridPos.z);
    }

    /// <summary>
    /// With _forcePlacement the result is reported as placeable and placement runs anyway; cells
    /// the check marked toOccupy false keep their current machine, while cells outside the grid are
    /// claimed.
    /// </summary>
    public void PlaceItemInGrid(MachineBase _newMachine, out PlacementResult plResult, bool _ignoreBelts = true, bool _forcePlacement = false) {

        List<CellProperties> allCellsToOccupy = GetGridCellsToOccupy(_newMachine, out plResult, _ignoreBelts);

        if (plResult.canBePlaced || _forcePlacement) {
            plResult.canBePlaced = true;
            PlaceItemInGrid(allCellsToOccupy, _newMachine, _ignoreBelts);
        }
    }

    /// <summary>
    /// Skips all checks; any occupied cell is left to PlaceItemInGrid's rule of replacing a belt or
    /// throwing, since _ignoreBelts defaults to true there.
    /// </summary>
    public void PlaceItemInGrid(MachineBase _newMachine) {

        List<CellProperties> allCellsToOccupy = GetGridCellsToOccupy(_newMachine);

        PlaceItemInGrid(allCellsToOccupy, _newMachine);
    }

    /// <summary>
    /// A stored cell counts only when it holds a machine and is flagged as a belt.
    /// </summary>
    public bool CheckIfBelt (Vector3Int _gridPos) {

        return gridOccupancy.TryGetValue(_gridPos, out CellProperties occCell) && (occCell.machineInCell != null && occCell.isBelt);
    }

    /// <summary>
    /// For an existing edge entry, the point fills the slot for its type and is linked to the
    /// opposite point if one is there, while a null point changes nothing. A new edge gets a fresh
    /// entry that is stored even for a null point, then holding only its grid address. The casts
    /// throw InvalidCastException if myType does not match the point's class.
    /// </summary>
    public void PlaceConnection(Vector3 connectionPos, ConnectPointBase connectorToPlace) {

        if (connsOccupancy.TryGetValue(connectionPos, out ConnPointProperties occConnProperty)) {

            if (connectorToPlace != null) {

                if (connectorToPlace.myType == ConnectionType.input) {

                    occConnProperty.inputPoint = (InputPoint)connectorToPlace;

                    if (occConnProperty.outputPoint != null) {
                        occConnProperty.outputPoint.ConnectTo(connectorToPlace, false);
                    }
                } else if (connectorToPlace.myType == ConnectionType.output) {

                    occConnProperty.outputPoint = (OutputPoint)connectorToPlace;

                    if (occConnProperty.inputPoint != null) {
                        occConnProperty.inputPoint.ConnectTo(connectorToPlace, false);
                    }
                }
                connsOccupancy[connectionPos] = occConnProperty;
            }
        } else {

            occConnProperty = new ConnPointProperties();

            occConnProperty.gridAddress = connectionPos;

            if (connectorToPlace != null) {
                occConnProperty.worldPosition = connectorToPlace.position;

                if (connectorToPlace.myType == ConnectionType.input) {

                    occConnProperty.inputPoint = (InputPoint)connectorToPlace;
                } else if (connectorToPlace.myType == ConnectionType.output) {

                    occConnProperty.outputPoint = (OutputPoint)connectorToPlace;
                }
            }
            connsOccupancy[connectionPos] = occConnProperty;
        }
    }

    /// <summary>
    /// Returns every footprint cell as a fresh entry with toOccupy set, with no bounds, occupancy
    /// or connection checks; an empty footprint gives an empty list.
    /// </summary>
    public List<CellProperties> GetGridCellsToOccupy(MachineBase objectToPlace) {

        objectToPlace.RefreshAll();

        List<CellProperties> allCellsToOccupy = new List<CellProperties>();
        List<Vector3Int> machineGridCellSpaces = objectToPlace.GetOccupiedGridCells();

        foreach (Vector3Int gridPos in machineGridCellSpaces) {

            CellProperties cell = new CellProperties(gridPos, Utils.GridCellToWorld(gridPos, worldCellSize));
            cell.toOccupy = true;
            allCellsToOccupy.Add(cell);
        }
        return allCellsToOccupy;
    }

    /// <summary>
    /// Every problem found is counted in placementResult, so the caller can report how many cells
    /// fell outside the grid, were occupied, or had clashing connections. With _ignoreBelts a belt
    /// cell counts as free, and PlaceItemInGrid destroys the belt.
    /// </summary>
    public List<CellProperties> GetGridCellsToOccupy(MachineBase objectToPlace, out PlacementResult placementResult, bool _ignoreBelts = false) {

        placementResult = new PlacementResult();
        placementResult.canBePlaced = true;

        objectToPlace.RefreshAll();

        List<CellProperties> allCellsToOccupy = new List<CellProperties>();
        List<Vector3Int> machineGridCellSpaces = objectToPlace.GetOccupiedGridCells();

        // These start inverted so the first cell sets them; with an empty footprint they stay
        // inverted, both ring loops run zero times, and an empty list comes back marked placeable.
        int minX = int.MaxValue;
        int maxX = int.MinValue;

        int minZ = int.MaxValue;
        int maxZ = int.MinValue;

        // What cells will be occupied by the machine
        foreach (Vector3Int gridPos in machineGridCellSpaces) {

            minX = Mathf.Min(minX, gridPos.x); maxX = Mathf.Max(maxX, gridPos.x);

            minZ = Mathf.Min(minZ, gridPos.z); maxZ = Mathf.Max(maxZ, gridPos.z);

            // A cell outside the bounds is still added to the list, and each such cell adds one to
            // outOfGrid.
            if (gridPos.x < minGridBound.x || gridPos.x > maxGridBound.x || gridPos.z < minGridBound.z || gridPos.z > maxGridBound.z) {
                placementResult.canBePlaced = false;
                placementResult.outOfGrid++;
            }

            CellProperties cell;

            if (gridOccupancy.TryGetValue(gridPos, out CellProperties originalCell)) {
                cell = originalCell;

                // Any machine blocks the cell except a belt when _ignoreBelts is set; such a belt
                // cell is marked free so PlaceItemInGrid accepts it and destroys the belt.
                if (cell.machineInCell != null && !(_ignoreBelts && cell.isBelt)) {
                    cell.toOccupy = false;

                    placementResult.canBePlaced = false;
                    placementResult.positionsAlreadyOccupied++;

                } else {
                    cell.isFree = true;
                    cell.toOccupy = true;
                }
            } else {
                cell = new CellProperties(gridPos, Utils.GridCellToWorld(gridPos, worldCellSize));
                cell.toOccupy = true;
            }
            allCellsToOccupy.Add(cell); 
        }

        // Collects occupied cells just outside the footprint's bounding box on each side, without
        // the diagonal corners, with toOccupy false so placement skips them but the connection
        // check sees them. For cells x 2..3, z 5 it looks at (1,0,5), (4,0,5), (2,0,4), (3,0,4),
        // (2,0,6) and (3,0,6); y is always 0 here.
        for (int z = minZ; z <= maxZ; z++) {

            Vector3Int newGridPos = new Vector3Int(minX - 1, 0, z);
            if (gridOccupancy.TryGetValue(newGridPos, out CellProperties ocCell)) {

                if (ocCell.machineInCell != null) {

                    ocCell.toOccupy = false;

                    allCellsToOccupy.Add(ocCell);
                }        
            }

            newGridPos.x = maxX + 1;

            if (gridOccupancy.TryGetValue(newGridPos, out ocCell)) {

                if (ocCell.machineInCell != null) {

                    ocCell.toOccupy = false;

                    allCellsToOccupy.Add(ocCell);
                }
            }
        }

        for (int x = minX; x <= maxX; x++) {

            Vector3Int newGridPos = new Vector3Int(x, 0, minZ-1);
            if (gridOccupancy.TryGetValue(newGridPos, out CellProperties ocCell)) {

                if (ocCell.machineInCell != null) {

                    ocCell.toOccupy = false;

                    allCellsToOccupy.Add(ocCell);
                }
            }

            newGridPos.z = maxZ + 1;

            if (gridOccupancy.TryGetValue(newGridPos, out ocCell)) {

                if (ocCell.machineInCell != null) {

                    ocCell.toOccupy = false;

                    allCellsToOccupy.Add(ocCell);
                }
            }
        }

        // For grid positions with connections try to get the data
        foreach (CellProperties item in allCellsToOccupy) {

            // Only entries with isFree false are checked, so footprint cells marked free above are
            // skipped. Each edge such a cell holds must have the type the new machine expects
            // there, where an empty edge counts as none and an expected any accepts everything.
            if (!item.isFree) {
                foreach (KeyValuePair<Vector3, ConnectPointBase> conn in item.connections) {

                    ConnectionType expectedConnectionType = objectToPlace.ExpectedConnectionType(conn.Key);
                    ConnectionType currentConType = conn.Value == null ? ConnectionType.none : conn.Value.myType;

                    if (expectedConnectionType != ConnectionType.any && expectedConnectionType != currentConType) {
                        placementResult.canBePlaced = false;
                        placementResult.incompatibleConnections++;
                    }
                }
            }
        }

        return allCellsToOccupy;
    }

    /// <summary>
    /// A machine found at a listed position is destroyed whole and the cell entry removed, so a
    /// later position inside the same machine finds its cell already gone.
    /// </summary>
    public void ClearWorldCellsSelection(Vector3[] cells) {

        foreach (Vector3 item in cells) {
            Vector3Int gridPos = Utils.WorldToGridCell(item, worldCellSize);

            if (gridOccupancy.TryGetValue(gridPos, out CellProperties gridItem)) {

                if (gridItem.machineInCell != null) {
                    DestroyMachine(gridItem.machineInCell);
                }
                gridOccupancy.Remove(gridPos);
            }
        }
    }

    public ConnectionType[] GetConnsAtWorldCell(Vector3 worldCellPosition) {

        return GetConnsAtGridCell(Utils.WorldToGridCell(worldCellPosition, worldCellSize));
    }

    /// <summary>
    /// Reads the cells recorded on each edge rather than flow directions: an edge whose
    /// inputFromCellGrid is this cell is an output of it, one whose outputToCellGrid is this cell
    /// is an input, and the first test wins when both match. Edges are checked top, bottom, left,
    /// right but stored by the index order below.
    /// </summary>
    public ConnectionType[] GetConnsAtGridCell(Vector3Int cellGridPosition) {

        // There are Four sides that can have up to four existing connections
        // 0 - Top, 1 - right, 2 - bottom, 3 - left
        ConnectionType[] conns = new ConnectionType[] { ConnectionType.none, ConnectionType.none, ConnectionType.none, ConnectionType.none };

        // Making a conn vector at the top edge of the cell
        Vector3 connPoint = new Vector3(cellGridPosition.x + 0.5f, cellGridPosition.y, cellGridPosition.z + 1f);

        if (connsOccupancy.TryGetValue(connPoint, out ConnPointProperties connProperties)) {
            if (connProperties.inputFromCellGrid == cellGridPosition) {
                conns[0] = ConnectionType.output;
            } else if (connProperties.outputToCellGrid == cellGridPosition) {
                conns[0] = ConnectionType.input;
            }
        }

        // From the top edge (x+0.5, z+1) one step down in z reaches the bottom edge (x+0.5, z).
        connPoint.z -= 1f;

        if (connsOccupancy.TryGetValue(connPoint, out connProperties)) {
            if (connProperties.inputFromCellGrid == cellGridPosition) {
                conns[2] = ConnectionType.output;
            } else if (connProperties.outputToCellGrid == cellGridPosition) {
                conns[2] = ConnectionType.input;
            }
        }

        connPoint = new Vector3(cellGridPosition.x, cellGridPosition.y, cellGridPosition.z + 0.5f);

        if (connsOccupancy.TryGetValue(connPoint, out connProperties)) {
            if (connProperties.inputFromCellGrid == cellGridPosition) {
                conns[3] = ConnectionType.output;
            } else if (connProperties.outputToCellGrid == cellGridPosition) {
                conns[3] = ConnectionType.input;
            }
        }

        // From the left edge (x, z+0.5) one step in x reaches the right edge (x+1, z+0.5).
        connPoint.x += 1f;

        if (connsOccupancy.TryGetValue(connPoint, out connProperties)) {
            if (connProperties.inputFromCellGrid == cellGridPosition) {
                conns[1] = ConnectionType.output;
            } else if (connProperties.outputToCellGrid == cellGridPosition) {
                conns[1] = ConnectionType.input;
            }
        }
        return conns;
    }

    /// <summary>
    /// A record is saved only when a machine sits at its grid address; placement data comes from
    /// the record, speed and held items from that machine.
    /// </summary>
    public MachinesSaveData[] GetMachinesDataToSave() {

        List<MachinesSaveData> machinesData = new List<MachinesSaveData>();

        for (int i = 0; i < constructedMachines.Count; i++) {
            ConstructableMachines item = constructedMachines[i];

            if (GetMachineGridPos(item.gridAddress, out MachineBase machine)) {

                MachinesSaveData data = new MachinesSaveData() {
                    gridAddress         = item.gridAddress,
                    placementPosition   = item.placementPosition,
                    placementOffSet     = item.placementOffSet,
                    placementRotation   = item.placementRotation,
                    speed               = machine.speed,
                    MachineName         = item.machineName,
                    ItemPrefab          = item.MachinePrefab,
                    UniquePrefabID      = item.UniquePrefabID,
                    ItemsIn             = machine.GetItemsIn()
                };
                machinesData.Add(data);
            }
        }
        return machinesData.ToArray();
    }
}
