/*
 * Turns a list of world cells into a chain of conveyor belts, either as placeholder pre-builds
 * taken from BufferPreBuildConveys or as real machines placed through FactoryManager. Each belt
 * variant is described by four side types ordered +z, +x, -z, -x. LoadAllBelts stores every prefab
 * in its four quarter-turn rotations, so FindBelt can map any side pattern to a prefab and a
 * facing. CreatePath picks which end of the list is the input and walks the cells, setting each
 * cell's input and output sides and passing each output side on as the next cell's input. When
 * building, belts just beyond the two ends are re-chosen so their touching sides complement the
 * new path; SetUp must run before any path call, since every path queries the factory manager.
 */
using System;
using UnityEngine;

public class ConveyPathing : MonoBehaviour {
    [SerializeField]
    private BufferPreBuildConveys bufferPreBuildConveys;

    /// <summary>
    /// Used both to step to neighbouring cells and to scale rotation offsets, and passed to
    /// Utils.WorldToGridCell for neighbour grid keys.
    /// </summary>
    [HeaderAttribute("World Info")]
    [SerializeField]
    private float worldCellSize=8;


    [HeaderAttribute("Base Belts Prefabs")]
    [SerializeField]
    private MachineBase SimpleNONI;
    [SerializeField]
    private MachineBase CrossOOII;
    [SerializeField]
    private MachineBase DeflectOIOI;

    [SerializeField]
    private MachineBase Turn1aNNOI;
    [SerializeField]
    private MachineBase Turn1bONNI;

    [SerializeField]
    private MachineBase Merge3aOIII;

    [SerializeField]
    private MachineBase Merge2aIINO;
    [SerializeField]
    private MachineBase Merge2bIONI;
    [SerializeField]
    private MachineBase Merge2cOINI;
    
    [SerializeField]
    private MachineBase Splitter3aOOOI;

    [SerializeField]
    private MachineBase Splitter2aOONI;
    [SerializeField]
    private MachineBase Splitter2bOINO;
    [SerializeField]
    private MachineBase Splitter2cIONO;


    /// <summary>
    /// One prefab paired with one rotation of its side pattern; facingDirection counts quarter
    /// turns about the up axis.
    /// </summary>
    private struct Convey {
        public ConnectionType[] cType;
        public MachineBase baseMachine;
        public int facingDirection;
        public int UniqueID;

        /// <summary>
        /// Only the first four characters are read, so the string must have at least four; any
        /// character other than O or I, in either case, becomes none.
        /// </summary>
        public Convey(MachineBase _baseMachine, string _cType, int _facingDirection = 0) {
            baseMachine = _baseMachine;
            cType = new ConnectionType[4];
            for (int i = 0; i < 4; ++i) {
                if (_cType[i] == 'O' || _cType[i] == 'o') {
                    cType[i] = ConnectionType.output;
                } else if (_cType[i] == 'I' || _cType[i] == 'i') {
                    cType[i] = ConnectionType.input;
                } else {
                    cType[i] = ConnectionType.none;
                }
            }
            facingDirection = _facingDirection;
            // Taken from the prefab's GameObject, so all four rotations of the same prefab share
            // this id.
            UniqueID = _baseMachine.gameObject.GetHashCode();
        }

        /// <summary>
        /// Returns the next quarter turn: each side takes the type of the side before it (new 0
        /// from old 3, new 1 from old 0, and so on). Example: "NNOI" (output -z, input -x) becomes
        /// "INNO" with facing 1, i.e. input +z and output -x, matching a 90 degree turn that
        /// carries -z to -x.
        /// </summary>
        public Convey Right() {
            string newCType = (cType[3] == ConnectionType.output ? "O" : cType[3] == ConnectionType.input ? "I" : "N") +
                (cType[0] == ConnectionType.output ? "O" : cType[0] == ConnectionType.input ? "I" : "N") +
                (cType[1] == ConnectionType.output ? "O" : cType[1] == ConnectionType.input ? "I" : "N") +
                (cType[2] == ConnectionType.output ? "O" : cType[2] == ConnectionType.input ? "I" : "N");
            return new Convey(baseMachine, newCType, (facingDirection + 1) % 4);
        }

        /// <summary>
        /// Compares only as many sides as compareType holds; FindBelt always passes four.
        /// </summary>
        public bool isEqual(ConnectionType[] compareType) {
            bool allEqual = true;
            for (int i = 0; i < compareType.Length; ++i) {
                if (compareType[i] != cType[i]) { return false;}
            }
            return allEqual;
        }
    }
    /// <summary>
    /// LoadAllBelts writes every one of the 50 slots; FindBelt returns the first matching slot, so
    /// the lower index wins when patterns repeat.
    /// </summary>
    private Convey[] AllBelts = new Convey[50];

    private FactoryManager factoryManager;

    /// <summary>
    /// Replaces any serialized buffer reference with the singleton before the belt table is filled.
    /// </summary>
    public void Start() {
        bufferPreBuildConveys = BufferPreBuildConveys.Instance;

        LoadAllBelts();
    }
    /// <summary>
    /// Must be called before PreBuildPath or BuildPath, as CreatePath reads connections through
    /// this manager.
    /// </summary>
    public void SetUp(FactoryManager _factoryManager) {
        factoryManager = _factoryManager;
    }

    private Vector3[] ReverseArray(Vector3[] original) {
        Vector3[] reversed = new Vector3[original.Length];
        for (int i = 0; i < reversed.Length; ++i) {
            reversed[i] = original[reversed.Length - 1 - i];
        }
        return reversed;
    }

    /// <summary>
    /// Destroy all Conveyor Pre-builds
    /// </summary>
    public void ClearPath() {
        bufferPreBuildConveys.RecallAllPreBuildConvey();
    }

    /// <summary>
    /// Creates Empty Conveyor Prebuilds
    /// Prebuilds connect to eachother by default
    /// </summary>
    public void PreBuildPath(Vector3[] _cells, bool _clearFirst = true, bool _connectToOthers = true) {
        // An empty cell list does nothing; by default all pre-builds already shown are recalled
        // first so only this path is visible.
        if (_cells.Length == 0) { return; }
        if (_clearFirst) { bufferPreBuildConveys.RecallAllPreBuildConvey(); }
        CreatePath(_cells, _connectToOthers, false);
    }

    /// <summary>
    /// Creates Machine Conveyors
    /// </summary>
    public void BuildPath(Vector3[] _cells, bool _clearFirst=true, bool _connectToOthers = true,  float _speed = -1f, float _speedMultiplier = -1f, float _beltsPosY = -1f, float _sideBarsHeight = -1f) {
        // Arguments left at -1 keep prefab values, since ConstructItem only applies speed and
        // multiplier above zero and clamps heights.
        if (_cells.Length == 0) { return; }

        if (_clearFirst) {
            // Here clearing first means clearing the world-cell selection, not recalling
            // pre-builds.
            factoryManager.ClearWorldCellsSelection(_cells);
        }

        CreatePath(_cells, _connectToOthers, true, _speed, _speedMultiplier, _beltsPosY, _sideBarsHeight);
    }

    private void CreatePath(Vector3[] _cells, bool _connectToOthers, bool _buildConveyors, float _speed = -1f, float _speedMultiplier = -1f, float _beltsPosY = -1f, float _sideBarsHeight = -1f) {

        //Identifying which direction is the "input" of the pre built Conveyor Path

        Vector3[] reversedCells = ReverseArray(_cells);

        // The loop walks reversedCells, so by default the belt flows from the last given cell to
        // the first.
        ConnectionType[] firstCell_cType = factoryManager.GetConnsAtWorldCell(reversedCells[0]);
        ConnectionType[] lastCell_cType = factoryManager.GetConnsAtWorldCell(reversedCells[reversedCells.Length - 1]);

        bool firstCell_hasInput = firstCell_cType[0] == ConnectionType.input
            || firstCell_cType[1] == ConnectionType.input
            || firstCell_cType[2] == ConnectionType.input
            || firstCell_cType[3] == ConnectionType.input;

        bool firstCell_hasOutput = firstCell_cType[0] == ConnectionType.output
            || firstCell_cType[1] == ConnectionType.output
            || firstCell_cType[2] == ConnectionType.output
            || firstCell_cType[3] == ConnectionType.output;

        bool lastCell_hasInput = lastCell_cType[0] == ConnectionType.input
            || lastCell_cType[1] == ConnectionType.input
            || lastCell_cType[2] == ConnectionType.input
            || lastCell_cType[3] == ConnectionType.input;

        // Switches back to the given order when the reversed start has no input side but either
        // has an output or the reversed end already has an input. Example: cells A,B,C give
        // reversed C,B,A; if C has no input and A has one, the path becomes A to B to C.
        if (firstCell_hasInput == false && (firstCell_hasOutput || lastCell_hasInput)) {
            //reverse original conveys because make both the option of having the input in the first cell valid and checking that input is not already set by another existing convey
            reversedCells = ReverseArray(reversedCells);
            firstCell_cType = factoryManager.GetConnsAtWorldCell(reversedCells[0]);
            lastCell_cType = factoryManager.GetConnsAtWorldCell(reversedCells[reversedCells.Length - 1]);
        }



        // Fallback of 2 (input on the -z side) applies only to a single cell with no existing
        // input.
        int firstCellInputIndex = 2;//input index on the _cellLocation towards start
        int firstCellFacing = 0;//facing for the first cell of the array

        //set first 
        if (firstCell_cType[0] == ConnectionType.input) {
            firstCellInputIndex = 0;
        } else if (firstCell_cType[1] == ConnectionType.input) {
            firstCellInputIndex = 1;
        } else if (firstCell_cType[2] == ConnectionType.input) {
            firstCellInputIndex = 2;
        } else if (firstCell_cType[3] == ConnectionType.input) {
            firstCellInputIndex = 3;
        } else if (reversedCells.Length > 1) {//in case there is no "input" get output based on the next cell in the path
            if (reversedCells[0].z < reversedCells[1].z) {
                firstCellInputIndex = 2;
            } else if (reversedCells[0].x < reversedCells[1].x) {
                firstCellInputIndex = 3;
            } else if (reversedCells[0].z > reversedCells[1].z) {
                firstCellInputIndex = 0;
            } else if (reversedCells[0].x > reversedCells[1].x) {
                firstCellInputIndex = 1;
            }
        }


        if (reversedCells.Length > 1) {
            if (reversedCells[0].z < reversedCells[1].z) {
                firstCellFacing = 0;
            } else if (reversedCells[0].x < reversedCells[1].x) {
                firstCellFacing = 1;
            } else if (reversedCells[0].z > reversedCells[1].z) {
                firstCellFacing = 2;
            } else if (reversedCells[0].x > reversedCells[1].x) {
                firstCellFacing = 3;
            }
        }

        Vector3 nextCell;
        int outputIndex = firstCellFacing;
        for (int i = 0; i < reversedCells.Length; ++i) {
            Vector3 currentCell = reversedCells[i];


            // The last cell runs straight through, output opposite its input; input 3 gives output
            // 1.
            if (i >= reversedCells.Length - 1) {
                outputIndex = (firstCellInputIndex + 2) % 4;
            } else {
                nextCell = reversedCells[i + 1];
                //set second and on
                if (currentCell.z < nextCell.z) {//z increases - input index 2 - output 0
                    outputIndex = 0;
                } else if (currentCell.x < nextCell.x) {//x increases - input index 3 - output 1
                    outputIndex = 1;
                } else if (currentCell.z > nextCell.z) {//z decreases - input index 0 - output 2
                    outputIndex = 2;
                } else if (currentCell.x > nextCell.x) {//x decreases - input index 1 - output 3
                    outputIndex = 3;
                }
            }


            //get all_cTypes on currentCell
            ConnectionType[] myConnType = { ConnectionType.none, ConnectionType.none, ConnectionType.none, ConnectionType.none };
            // The cell's existing sides are kept and extended; the end cell gets its
            // straight-through output only if it has no output yet, so joining an existing belt
            // keeps that belt's exit.
            if (_connectToOthers) {
                myConnType = factoryManager.GetConnsAtWorldCell(currentCell);
                myConnType[firstCellInputIndex] = ConnectionType.input;
                if (i >= reversedCells.Length - 1) {//its the end of the path
                    if (myConnType[0] != ConnectionType.output &&
                        myConnType[1] != ConnectionType.output &&
                        myConnType[2] != ConnectionType.output &&
                        myConnType[3] != ConnectionType.output) {
                        myConnType[outputIndex] = ConnectionType.output;
                    }
                } else {
                    //set outputIndex cType to output
                    myConnType[outputIndex] = ConnectionType.output;
                }
            } else {
                // Without connecting, the pattern holds only the path's own input and output
                // sides.
                myConnType[firstCellInputIndex] = ConnectionType.input;
                myConnType[outputIndex] = ConnectionType.output;
            }



            if (_buildConveyors) {


                // FindBelt throws when no stored rotation matches the combined pattern, which ends
                // the loop for the remaining cells.
                Convey conveyToBuild = FindBelt(myConnType);


                //Generating the new machine
                ConstructableMachineData newConveyData = new ConstructableMachineData();
                newConveyData.MachineName = conveyToBuild.baseMachine.uniqueName;
                newConveyData.Size = conveyToBuild.baseMachine.myTotalGridSize;
                newConveyData.ItemPrefab = conveyToBuild.baseMachine.gameObject;
                newConveyData.UniqueID = conveyToBuild.UniqueID;//HACK: this is not unique. it creates a pointToStartFrom per type of belt. it wont work if i have the same belt twice

                Quaternion facingDirection = Quaternion.AngleAxis(conveyToBuild.facingDirection * 90, Vector3.up);
                ConstructItem(currentCell, facingDirection, newConveyData, _speed, _speedMultiplier, _beltsPosY, _sideBarsHeight);//construct conveyor belt then edit connectionTypes




                //Check if entry/exit points in "adjacent cells/gridPositions" must be updated
                if (i == 0 || i == reversedCells.Length - 1) {
                    // At the ends, the neighbour across the connecting side (the input side on the
                    // first cell, the output side on the last) is checked; a one-cell path uses
                    // the input side.
                    int connectionIndex = i == 0 ? firstCellInputIndex : outputIndex;
                    Vector3 checkCell = currentCell;
                    if (connectionIndex == 0) {
                        checkCell.z += worldCellSize;
                    } else if (connectionIndex == 1) {
                        checkCell.x += worldCellSize;
                    } else if (connectionIndex == 2) {
                        checkCell.z -= worldCellSize;
                    } else if (connectionIndex == 3) {
                        checkCell.x -= worldCellSize;
                    }
                    Vector3Int checkCell_Key = Utils.WorldToGridCell(checkCell, worldCellSize);



                    // Only belts are re-chosen; any other machine next to the path keeps its
                    // sides.
                    if (factoryManager.CheckIfBelt(checkCell_Key)) {
                        //Getting ConnTypes
                        ConnectionType[] itemAtCheckCell_cType = factoryManager.GetConnsAtWorldCell(checkCell);
                        bool needUpdate = false;
                        //Setting ConnTypes
                        if(connectionIndex == 0) {
                            if(myConnType[0] == ConnectionType.input || myConnType[0] == ConnectionType.output){ 
                                // The neighbour's facing side gets the opposite type: if this
                                // cell's side 0 is input, the neighbour above it in z gets side 2
                                // as output.
                                itemAtCheckCell_cType[2] = myConnType[0] == ConnectionType.input ? ConnectionType.output : ConnectionType.input;
                                needUpdate = true;
                            }
                        } else if (connectionIndex == 1) {
                            if (myConnType[1] == ConnectionType.input || myConnType[1] == ConnectionType.output) {
                                itemAtCheckCell_cType[3] = myConnType[1] == ConnectionType.input ? ConnectionType.output : ConnectionType.input;
                                needUpdate = true;
                            }
                        } else if (connectionIndex == 2) {
                            if (myConnType[2] == ConnectionType.input || myConnType[2] == ConnectionType.output) {
                                itemAtCheckCell_cType[0] = myConnType[2] == ConnectionType.input ? ConnectionType.output : ConnectionType.input;
                                needUpdate = true;
                            }
                        } else if (connectionIndex == 3) {
                            if (myConnType[3] == ConnectionType.input || myConnType[3] == ConnectionType.output) {
                                itemAtCheckCell_cType[1] = myConnType[3] == ConnectionType.input ? ConnectionType.output : ConnectionType.input;
                                needUpdate = true;
                            }
                        }

                        // The neighbour is constructed again at its own cell with the prefab
                        // matching its new pattern, using the same speed and height arguments as
                        // the path.
                        if (needUpdate) {
                            Convey conveyToUpdatecType = FindBelt(itemAtCheckCell_cType);


                            //Generating the new machine
                            ConstructableMachineData updatecTypeData = new ConstructableMachineData();
                            updatecTypeData.MachineName = conveyToUpdatecType.baseMachine.uniqueName;
                            updatecTypeData.Size = conveyToUpdatecType.baseMachine.myTotalGridSize;
                            updatecTypeData.ItemPrefab = conveyToUpdatecType.baseMachine.gameObject;
                            updatecTypeData.UniqueID = conveyToUpdatecType.UniqueID;//HACK: this is not unique. it creates a pointToStartFrom per type of belt. it wont work if i have the same belt twice

                            Quaternion newFacingDirection = Quaternion.AngleAxis(conveyToUpdatecType.facingDirection * 90, Vector3.up);
                            ConstructItem(checkCell, newFacingDirection, updatecTypeData, _speed, _speedMultiplier, _beltsPosY, _sideBarsHeight);//construct conveyor belt then edit connectionTypes
                        } 
                    }
                }



            } else {
                Vector3 offset;
                // Pre-builds are looked up by the four-side tuple and return their quarter-turn
                // count; when none comes back the cell gets no placeholder.
                GameObject grabbedConvey = bufferPreBuildConveys.GetPreBuildConvey((myConnType[0], myConnType[1], myConnType[2], myConnType[3]), out int direction);
                if (grabbedConvey != null) {
                    offset = Vector3.zero;
                    // Same offset table as ConstructItem, so pre-builds and built belts land in
                    // the same spot for the same turn.
                    if (direction == 1) {
                        offset.z = 1;
                    } else if (direction == 2) {
                        offset.z = 1;
                        offset.x = 1;
                    } else if (direction == 3) {
                        offset.x = 1;
                    }//offset to match facing direction. advancing towards the direction I am facing

                    offset *= worldCellSize;//multiply by worldCellSizeToo

                    grabbedConvey.transform.rotation = Quaternion.AngleAxis(direction * 90, Vector3.up);
                    grabbedConvey.transform.position = currentCell + offset;
                    grabbedConvey.SetActive(true);
                }//end if grabbed convey is not null
            }//end else for build types





            // The next cell's input faces back toward this cell: output 1 (+x) makes the next
            // input 3 (-x).
            firstCellInputIndex = (outputIndex + 2) % 4; //get next input from the output
        }
    }


    /// <summary>
    /// Finds the coresponding convey based on types
    /// </summary>
    private Convey FindBelt(ConnectionType[] _cType) {
        // Copied into a fixed four-slot array, so a shorter input is padded with none.
        ConnectionType[] enumeratedcType = { ConnectionType.none, ConnectionType.none, ConnectionType.none, ConnectionType.none };
        for (int i = 0; i < _cType.Length; ++i) {
            enumeratedcType[i] = _cType[i];
            
        }

        // Linear search in table order; the first rotation whose four sides all match is returned.
        foreach (Convey item in AllBelts) {
            if (item.isEqual(enumeratedcType)) {
                return item;
            }
        }
        throw new System.Exception($"Belt not found: {_cType}");  
    }




    private void ConstructItem(Vector3 _pos, Quaternion _rotation, ConstructableMachineData _itemData, float _speed = -1f, float _speedMultiplier = -1f, float _beltsPosY=-1f, float _sideBarsHeight=-1f) {

        Vector3 offset = Vector3.zero;
        float angle = _rotation.eulerAngles.y;

        // eulerAngles.y lies in 0 to 360, so 90 shifts one cell in z, 180 in both z and x, 270 in
        // x, and 0 not at all; facing 2 (180 degrees) therefore moves the object by worldCellSize
        // on both axes.
        if (angle > 45f && angle < 135f) {
            offset.z = 1;
        } else if (angle >= 135f && angle < 225f) {
            offset.z = 1;
            offset.x = 1;
        } else if (angle >= 225f && angle < 315f) {
            offset.x = 1;
        }//offset to match facing direction. advancing towards the direction I am facing
        offset *= worldCellSize;//multiply by worldCellSizeToo
        Vector3 itemPos = _pos + offset;




        //Generate the item and attatch it to the moving items piece
        GameObject newItem = Instantiate(_itemData.ItemPrefab, itemPos, _rotation);
        MachineBase machine = newItem.GetComponent<MachineBase>();
        // The multiplier scales whichever speed is set: prefab speed 2, _speed -1 and multiplier
        // 1.5 give 3.
        if (_speed > 0) { machine.speed = _speed; }
        if (_speedMultiplier > 0) { machine.speed *= _speedMultiplier; }
        // Heights go on before the ports are set, so they sit on the raised belt; 0 or less keeps the prefab's.
        machine.SetBeltAndBarsHeight(Mathf.Max(_beltsPosY, 0f), _sideBarsHeight > 0 ? _sideBarsHeight : 1f);
        // The machine is started before it is placed in the grid.
        machine.StartOperating();

        factoryManager.PlaceItemInGrid(machine);
    }


    /// <summary>
    /// Each call fills four consecutive slots starting at the given index with one prefab's
    /// rotations.
    /// </summary>
    private void LoadAllBelts() {
        FillAllFaces(0, SimpleNONI, "NONI");
        FillAllFaces(4, CrossOOII, "OOII");//might break if change on belt is needed
        FillAllFaces(8, DeflectOIOI, "OIOI");
        FillAllFaces(10, Turn1aNNOI, "NNOI");
        FillAllFaces(14, Turn1bONNI, "ONNI");
        FillAllFaces(18, Merge3aOIII, "OIII");
        FillAllFaces(22, Merge2aIINO, "IINO");
        FillAllFaces(26, Merge2bIONI, "IONI");
        FillAllFaces(30, Merge2cOINI, "OINI");
        FillAllFaces(34, Splitter3aOOOI, "OOOI");
        FillAllFaces(38, Splitter2aOONI, "OONI");
        FillAllFaces(42, Splitter2bOINO, "OINO");
        FillAllFaces(46, Splitter2cIONO, "IONO");
    }
    /// <summary>
    /// Slot index holds the pattern as given with facing 0; each following slot is one more quarter
    /// turn, via Right.
    /// </summary>
    private void FillAllFaces(int index, MachineBase _machine, string _cType) {
        AllBelts[index] = new Convey(_machine, _cType, 0);
        AllBelts[index + 1] = AllBelts[index].Right();
        AllBelts[index + 2] = AllBelts[index + 1].Right();
        AllBelts[index + 3] = AllBelts[index + 2].Right();
    }
}
