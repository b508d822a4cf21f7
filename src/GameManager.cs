/*
 * Keeps one persistent manager across scenes that holds the player's control preferences and
 * references to the build system, item buffer and player movement. Awake makes it the single
 * instance and subscribes to scene loads; Start loads saved preferences and fills missing
 * references, and each later scene load fills them again. SaveUserPrefs and LoadUserPrefs copy the
 * preference fields to and from the save data.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour {

    #region Variables

    #region Local Class Variables
    public BuildSystemBase BuildSystemBase;
    public ItemsBuffer ItemBuffer;
    public PlayerMovement PlayerMovement;
    #endregion

    #region Game Preferences
    [Header("Player Preferences")]
    [SerializeField] private string playerName = "Player";

    // Player Controls ( WASD/ Joystick values )
    [SerializeField] public float playerMoveSpeed = 0.3f;
    [SerializeField] public float playerKeyboardHorizontalRotationSpeed = 0.75f;

    // Player Controls ( Mouse values )
    [SerializeField] public float playerMouseHorizRotationSpeed = 50f;
    [SerializeField] public float playerVerticalRotationSpeed = 0.1f;
    [SerializeField] public float playerZoomSpeed = 5f;

    // Player Controls Global Speed
    [SerializeField] public float playerGameSpeedMultiplier = 1f;

    #endregion

    public static GameManager Instance { get; private set; }

    #endregion

    #region Methods
    private void Awake() {

        // A second manager removes only this component, not its GameObject, and returns before
        // subscribing to scene loads.
        if (Instance != null && Instance != this) {
            Destroy(this);
            return;
        }

        Instance = this;

        SceneManager.sceneLoaded += LevelLoaded;

        // Keeps this GameObject, with its preferences, through scene loads.
        DontDestroyOnLoad(this.gameObject);
    }

    private void OnDestroy() {

        // Also runs on a duplicate removed in Awake; removing a handler that was never added does
        // nothing.
        SceneManager.sceneLoaded -= LevelLoaded;
    }

    private void Start() {

        // Preferences load before the guard below, so a loaded multiplier of zero or less becomes
        // 1.
        SaveSystem.Instance.LoadPlayerPrefs();

        if (playerGameSpeedMultiplier <= 0) {
            playerGameSpeedMultiplier = 1;
        }

        // References set in the Inspector are kept; only missing ones are searched for in the
        // scene.
        if (BuildSystemBase == null) {
            BuildSystemBase = FindAnyObjectByType<BuildSystemBase>();
        }

        if (ItemBuffer == null) {
            ItemBuffer = FindAnyObjectByType<ItemsBuffer>();
        }

        if (PlayerMovement == null) {
            PlayerMovement = FindAnyObjectByType<PlayerMovement>();
        }
    }

    /// <summary>
    /// References to objects destroyed with the old scene compare equal to null under Unity's
    /// equality, so they are found again in the new scene.
    /// </summary>
    public void LevelLoaded(Scene scene, LoadSceneMode mode) {

        Debug.Log(gameObject.name + ": OnLevelWasLoaded");

        if (BuildSystemBase == null) {
            BuildSystemBase = FindAnyObjectByType<BuildSystemBase>();
        }

        if (ItemBuffer == null) {
            ItemBuffer = FindAnyObjectByType<ItemsBuffer>();
        }

        if (PlayerMovement == null) {
            PlayerMovement = FindAnyObjectByType<PlayerMovement>();
        }
    }


    //~ GAME PREFERENCE METHODS
    public void SetGlobalSpeedMultiplier(float _speedMultiplier) {
        // Takes the value as given, without the positive check that Start applies.
        playerGameSpeedMultiplier = _speedMultiplier;
    }

    //~ SAVE & LOAD USER PREFERENCES
    public void SaveUserPrefs(ref PlayerPrefsSaveData data) {

        data.playerName = playerName;
        data.playerMoveSpeed = playerMoveSpeed;
        data.playerKeyboardHorizontalRotationSpeed = playerKeyboardHorizontalRotationSpeed;
        data.playerMouseHorizRotationSpeed = playerMouseHorizRotationSpeed;
        data.playerVerticalRotationSpeed = playerVerticalRotationSpeed;
        data.playerZoomSpeed = playerZoomSpeed;
        data.playerGameSpeedMultiplier = playerGameSpeedMultiplier;
    }

    public void LoadUserPrefs(PlayerPrefsSaveData data) {

        playerName = data.playerName;
        playerMoveSpeed = data.playerMoveSpeed;
        playerKeyboardHorizontalRotationSpeed = data.playerKeyboardHorizontalRotationSpeed;
        playerMouseHorizRotationSpeed = data.playerMouseHorizRotationSpeed;
        playerVerticalRotationSpeed = data.playerVerticalRotationSpeed;
        playerZoomSpeed = data.playerZoomSpeed;
        playerGameSpeedMultiplier = data.playerGameSpeedMultiplier;
    }

    #endregion
}
