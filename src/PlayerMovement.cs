/*
 * Turns PlayerInput action messages into calls on the camera rig, the build system and the UI
 * manager, and tracks the grid cell under the mouse. Start caches the singletons and subscribes to
 * UI state changes. UIStateChanged then keeps isShowingUI current, and most handlers return early
 * while it is true, so panels block gameplay input. Mouse moves raycast against the floor layer
 * and snap the hit to a grid cell. The build system and the position readout hear about it only
 * when the cell changes. Save and Load move the camera rig's pose in and out of PlayerSaveData.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// The On... handlers take InputValue, which is how PlayerInput passes values when it sends
/// messages.
/// </summary>
[RequireComponent(typeof(PlayerInput))]
public class PlayerMovement : MonoBehaviour
{
    [Header("Input Controls")]
    [SerializeField]
    Camera playerCamera;
    [SerializeField]
    CameraManager cameraRig;

    [Header("Movement")]
    [SerializeField]
    float sprintMultiplier = 3f;

    [Header("Other Components")]
    [SerializeField]
    BuildSystemBase buildSystem;
    [SerializeField]
    UIManager uiManager;

    [Header("Monitoring/Debugging")]
    [SerializeField]
    bool isSprinting = false;
    [SerializeField]
    bool isMoveLookingFrozen = false;

    Grid grid;
    /// <summary>
    /// Copied from the build system's floor layer in Start; the mouse raycast hits only these
    /// layers.
    /// </summary>
    public LayerMask buildingGridLayerMask;

    Rigidbody rb;

    bool mouseOnGridLayer = false;
    public Vector3 mouseWorldGridPosition;
    /// <summary>
    /// The last cell reported. SetMouseGridPosition compares new cells against it and sets it to an
    /// int.MinValue sentinel when the mouse is off the grid.
    /// </summary>
    Vector3Int mouseGridPosition;
    public bool isHoldingMouseMoveBtn = false;
    public bool isHoldingMouseLookBtn = false;
    public bool isHoldingMouseActionBtn = false;

    bool isShowingUI = false;
    bool isShowingKeyMappings = false;
    bool isShowindNumbersGrid = false;
    /// <summary>
    /// Created on first show, then only activated or deactivated.
    /// </summary>
    GameObject numbersGrid;

    //Setup reference variables
    public void Start()
    {
        // The singletons replace any references assigned in the inspector.
        cameraRig = CameraManager.Instance;
        uiManager = UIManager.Instance;

        if (playerCamera == null)
        {
            playerCamera = Camera.main;
        }

        if (buildSystem == null)
        {
            buildSystem = FindFirstObjectByType<BuildSystemBase>();
        }

        // If no BuildSystemBase was assigned or found, this line throws.
        grid = buildSystem.grid;

        uiManager.OnChangeUIState += UIStateChanged;

        buildingGridLayerMask = buildSystem.floorLayerMask;

        //Confines the mouse to the game window
        Cursor.lockState = CursorLockMode.Confined;

        //Assign rigidbody component too
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true; //set it to true while not in use but have it tagalong with the child rig (but locked cam)
    }

    public void FixedUpdate()
    {
        // Each physics step puts this object at the camera's position.
        transform.position = playerCamera.transform.position;
    }

    public void UIStateChanged(UIManager.UIState state)
    {
        if (state == UIManager.UIState.none)
        {
            isShowingUI = false;
            isShowingKeyMappings = false;
        }
        else
        {
            isShowingUI = true;
            // Any open panel blocks input, and key mappings is flagged separately.
            isShowingKeyMappings = state == UIManager.UIState.keyMappings;
        }
    }

    /// <summary>
    /// Sets the mouse grid position in the grid world, called every time the mouse is moved (not the grid tho)
    /// </summary>
    public void SetMouseGridPosition()
    {
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.z = playerCamera.nearClipPlane;

        Ray ray = playerCamera.ScreenPointToRay(mousePosition);

        // Casts up to 1000 units, hitting only the floor layers.
        if (Physics.Raycast(ray, out RaycastHit hit, 1000, buildingGridLayerMask))
        {
            // This runs on every hit, not only on crossing the grid edge, so the build system
            // hears OnMouseEnteredGrid on each mouse move over the grid.
            SetMouseOnGridLayer(true);

            Vector3Int cell = grid.WorldToCell(hit.point);

            // Converting the cell back to world space snaps the hit point to that cell's world
            // position.
            mouseWorldGridPosition = grid.CellToWorld(cell);
            if (cell != mouseGridPosition)
            {
                buildSystem.OnChangeMouseGridPosition(mouseWorldGridPosition);

                mouseGridPosition = cell;
                // Shows the cell as world position divided by cell size and rounded, so x 12 with
                // cell size 2 reads 6.
                uiManager.OnUpdateInfoPosition(string.Format("{0}, {1}", Mathf.RoundToInt(mouseWorldGridPosition.x / grid.cellSize.x), Mathf.RoundToInt(mouseWorldGridPosition.z / grid.cellSize.z)));
            }
        }
        else
        {
            SetMouseOnGridLayer(false);
            // Forgets the cell, so coming back onto the same cell is reported again.
            mouseGridPosition = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);
            uiManager.OnUpdateInfoPosition("-");
        }
    }
    /// <summary>
    /// To be ran every time the mouse crosses to the outside/inside of the grid
    /// </summary>
    /// <param name="value"></param>
    public void SetMouseOnGridLayer(bool value)
    {
        mouseOnGridLayer = value;
        if (value)
        {
            buildSystem.OnMouseEnteredGrid();
        }
        else
        {
            buildSystem.OnMouseLeaveGrid();
        }
    }
    #region Controls
    //ENTER - Activate Debug mode for the devs
    public void OnActivateDebug(InputValue value)
    {
        // Only the press toggles debug; the release does nothing.
        if (value.isPressed)
        {
            buildSystem.ToggleDebug();
        }
    }

    //W - A - S - D - Move grid relative to screen space
    public void OnMoveKeyboard(InputValue value)
    {
        if (isShowingUI) { return; };
        // A sprint multiplier of 3 turns a full key press into a vector of length 3.
        Vector2 moveVec = value.Get<Vector2>() * (isSprinting ? sprintMultiplier : 1);
        cameraRig.OnMove(moveVec);
    }   
    
    //Left / Right - W / S -  Rotates around the y axis
    public void OnRotateHorizontalKeyboard(InputValue value)
    {
        if (isShowingUI) { return; };
        cameraRig.OnRotate(value.Get<float>());
    }
    
    //Down / Up - W / S -  Rotates around the x axis
    public void OnRotateVerticalKeyboard(InputValue value)
    {
        if (isShowingUI) { return; };
        cameraRig.OnTiltCamera(value.Get<float>());
    }

    public void OnShowGameInfo(InputValue value)
    {
        // Not blocked by open panels, so the game info can be toggled while a panel is shown.
        uiManager.OnShowHideGameInfo();
    }

    public void OnZoom(InputValue value)
    {
        if (isShowingUI) { return; };
        // The zoom value is negated before it is passed to the rig.
        cameraRig.OnZoom(- value.Get<float>());
    }

    public void OnSprint(InputValue value)
    {
    }

    public void OnShowGrid(InputValue value)
    {
        if (isShowingUI) { return; };
        //Show/Hide gridnumbers stuff...
        if (isShowindNumbersGrid) //easy mode
        {
            numbersGrid.SetActive(false);
            isShowindNumbersGrid = false;
            return;
        }

        if (numbersGrid == null)
        {
            // The labels span the build system's grid bounds, in its world cell size.
            numbersGrid = Utils.DrawGridNumbers(buildSystem.minGridBound.x, buildSystem.maxGridBound.x, buildSystem.minGridBound.z, buildSystem.maxGridBound.z, buildSystem.worldCellSize, 3);
        }
        numbersGrid.SetActive(true);
        isShowindNumbersGrid = true;
        return;
    }
        public void OnHoldLooking(InputValue value)
    {
        if (isShowingUI) { return; };
        // Each press flips the frozen flag.
        if (isMoveLookingFrozen)
        {
            isMoveLookingFrozen = false;
            return;
        }
        isMoveLookingFrozen = true;
    }

    public void OnResetPlayerPosition(InputValue value)
    {
        if (isShowingUI) { return; };
        cameraRig.OnResetOriginalPosition();
    }

    //Q - Buildsystem - Construction
    public void OnConstructModeToggle()
    {
        if (isShowingUI) { return; };
        buildSystem.OnConstructModeToggle();
    }

    //ESC - Main behaviour
    public void OnExit()
    {
        // ESC closes any open panel, else leaves building or demolishing, else opens the in-game menu.
        if (isShowingUI)
        {
            // Any open panel is closed first.
            uiManager.SetUIState(UIManager.UIState.none);
        }
        else if (buildSystem.active)
        {
            // In build or demolish mode, ESC leaves that mode.
            buildSystem.OnExit();
        }
        else
        {
            uiManager.SetUIState(UIManager.UIState.inGame);
        }
    }

    public void OnMouseMoveButton(InputValue value)
    {
        if (isShowingUI) { return; };
        // Read by OnMouseMove to decide whether mouse motion moves the camera.
        isHoldingMouseMoveBtn = value.isPressed;
        cameraRig.OnMoveMouseButton(value.isPressed);
    }

    public void OnMouseActionButton(InputValue value)
    {
        if (isShowingUI) { return; };
        isHoldingMouseActionBtn = value.isPressed;

        // Outside build mode, only the held flag changes.
        if (buildSystem.active)
        {
            if (isHoldingMouseActionBtn)
            {
                // The selection starts at the last snapped cell position, which mouse moves keep
                // current.
                buildSystem.OnStartHoldingSelection(mouseWorldGridPosition);
            }
            else
            {
                buildSystem.OnStopHoldingSelection();
            }

            return;
        }
    }

    //LMC - Holds camera in place to not lose selection direction 
    public void OnMouseLookButton(InputValue value)
    {
        if (isShowingUI) { return; };
        cameraRig.OnLookMouseButton(value.isPressed);
        isHoldingMouseLookBtn = value.isPressed;
    }

    public void OnMouseMove(InputValue value)
    {
        if (isShowingUI) { return; };
        //Set position around grid
        SetMouseGridPosition();

        // The camera gets the mouse delta only while the look, move or action button is held.
        if (isHoldingMouseLookBtn || isHoldingMouseMoveBtn || isHoldingMouseActionBtn) 
        {
            cameraRig.OnMouseMove(value.Get<Vector2>());
        }
    }
    public void OnRotateObj()
    {
        if (isShowingUI) { return; };
        if (buildSystem.active)
        {
            // Holding left Shift, read through the legacy Input API, rotates the placement the
            // other way.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                buildSystem.OnRotatePlacement(-1);
            }
            else
            {
                buildSystem.OnRotatePlacement(1);
            }
        }
    }

    //R - Buildsystem - Destruction
    public void OnDestructionModeToggle()
    {
        if (isShowingUI) { return; };
        buildSystem.OnDestructionModeToggle();
    }

    //Shift - Buildmode - Allow overlapping of conveyors
    //Shift - Cameramode - Allow vertical rotation with 
    public void OnModifierOverlap(InputValue value)
    {
        if (isShowingUI) { return; };

        //BuildMode: overlap conveyors
        buildSystem.OnOverlapConveyors(value.isPressed);

        //CameraMode: allow vertical rotation
        cameraRig.OnModifierShift(value.isPressed);
    }

    //Ctrl - Cameramode - Allow horizontal rotation
    public void OnModifierVerticalRotate(InputValue value)
    {
        if (isShowingUI) { return; };
        cameraRig.OnModifierControl(value.isPressed);
    }

    public void OnSaveLoadUI()
    {
        // Not blocked by open panels, so it switches straight to the save/load panel.
        uiManager.SetUIState(UIManager.UIState.saveLoad);
    }

    public void OnHelp()
    {
        if (isShowingUI) { return; };
        uiManager.SetUIState(UIManager.UIState.keyMappings);
    }

    public void OnQuitGame()
    {
        // Reactivates the main menu before loading the main menu scene.
        MainMenu.Instance.gameObject.SetActive(true);
        // The scene is loaded by name through the SceneLoader singleton.
        SceneLoader.Instance.LoadScene("2-MainMenu");
    }

    public void OnSelectSlot0()
    {
        // Each slot handler passes its own index, from 0 to 9.
        buildSystem.OnSelectItem(0);
    }
    public void OnSelectSlot1()
    {
        buildSystem.OnSelectItem(1);
    }
    public void OnSelectSlot2()
    {
        buildSystem.OnSelectItem(2);
    }
    public void OnSelectSlot3()
    {
        buildSystem.OnSelectItem(3);
    }
    public void OnSelectSlot4()
    {
        buildSystem.OnSelectItem(4);
    }
    public void OnSelectSlot5()
    {
        buildSystem.OnSelectItem(5);
    }
    public void OnSelectSlot6()
    {
        buildSystem.OnSelectItem(6);
    }
    public void OnSelectSlot7()
    {
        buildSystem.OnSelectItem(7);
    }
    public void OnSelectSlot8()
    {
        buildSystem.OnSelectItem(8);
    }
    public void OnSelectSlot9()
    {
        buildSystem.OnSelectItem(9);
    }

    #endregion

    #region SaveLoad
    public void Save(ref PlayerSaveData data)
    {
        // Replaces the caller's whole struct with fresh data.
        data = GetPlayerSceneData();
    }

    public PlayerSaveData GetPlayerSceneData()
    {
        PlayerSaveData ret = new();

        // The rig gives a position and a quaternion rotation, and the camera gives a position and
        // a Vector3 rotation.
        cameraRig.GetPositionRotation(out Vector3 rigPosition, out Quaternion rigRotation,
            out Vector3 camPosition, out Vector3 camRotation);

        ret.RigPosition = rigPosition;
        ret.RigRotation = rigRotation;

        ret.CamPosition = camPosition;
        ret.CamRotation = camRotation;

        return ret;
    }

    public void Load(PlayerSaveData data)
    {
        // Restores the four values in the order GetPlayerSceneData captures them.
        cameraRig.SetPositionRotation(data.RigPosition, data.RigRotation, data.CamPosition, data.CamRotation);
    }
    #endregion
}
