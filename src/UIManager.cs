/*
 * Switches the menu panels through a single UIState, so at most one of the main, in-game, options,
 * save/load and key-mappings panels is active. The game-info panel is toggled on its own.
 * SetUIState updates the flags, raises OnChangeUIState and then activates the panels; opening
 * save/load also fills its scroll list from SaveSystem.ReturnFileList. Save and load buttons call
 * SaveSystem, and the options panel turns slider values into GameManager speeds and saves them as
 * player prefs.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIManager : MonoBehaviour
{
    public static UIManager Instance { get; private set; }

    [Header("UI Components")]
    [SerializeField] private GameObject mainMenuUI;
    [SerializeField] private GameObject inGameMenuUI;
    [SerializeField] private GameObject optionsMenuUI;
    [SerializeField] private GameObject gameInfoUI;
    [SerializeField] private GameObject saveLoadUI;
    [SerializeField] private GameObject keyMappingsUI;

    [Header("Options Sliders")]
    [SerializeField] private Slider optionsMoveSpeedSlider;
    [SerializeField] private Slider optionsRotationSpeedSlider;
    [SerializeField] private Slider optionsZoomSpeedSlider;
    [SerializeField] private Slider optionsGameSpeedSlider;

    [Header("Options Multipliers")]
    [SerializeField] private float optionsMoveSpeedMult = 1.5f;
    [SerializeField] private float optionsKeyBoardHorRotSpeedMult = 3.5f;
    [SerializeField] private float optionsMouseHorRotSpeedMult = 250f;
    [SerializeField] private float optionsVerRotSpeedMult = 0.5f;
    [SerializeField] private float optionsZoomSpeedMult = 25f;
    [SerializeField] private float optionsGameSpeedMult = 5f;

    [Header("Save Load Elements")]
    [SerializeField] private TextMeshProUGUI infoPositionText;
    [SerializeField] private GameObject scrollViewContentObject;
    [SerializeField] private ItemFileName scrollViewItem;
    [SerializeField] private TMP_InputField fileNameOutput;

    /// <summary>
    /// Starts as none, which matches the default flags, so an early SetUIState(none) returns at
    /// once.
    /// </summary>
    private UIState currentUIState = UIState.none;

    public bool isShowingMainMenu = false;
    public bool isShowingInGameMenu = false;
    public bool isShowingGameInfo = true;
    public bool isShowingOptionsMenu = false;
    public bool isShowingLoadSave = false;
    public bool isShowingKeyMappings = false;

    public System.Action<bool> OnToggleShowHideLoadSave;
    public System.Action<UIState> OnChangeUIState;

    public enum UIState
    {
        none,
        main,
        inGame,
        options,
        saveLoad,
        keyMappings
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        else
        {
            Instance = this;
        }
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Applies the flag values set in the inspector, game info included, before any state change.
    /// </summary>
    public void Start()
    {
        // Initial UI synchronization
        mainMenuUI.SetActive(isShowingMainMenu);
        inGameMenuUI.SetActive(isShowingInGameMenu);
        optionsMenuUI.SetActive(isShowingOptionsMenu);
        gameInfoUI.SetActive(isShowingGameInfo);
        saveLoadUI.SetActive(isShowingLoadSave);
        keyMappingsUI.SetActive(isShowingKeyMappings);
    }

    public void SetUIState(UIState state)
    {
        // This guard also ends the nested call: SyncUIState calls OnShowLoadSave, which calls
        // SetUIState(saveLoad) again and returns here.
        if (state == currentUIState) return;

        currentUIState = state;
        isShowingMainMenu = state == UIState.main;
        isShowingInGameMenu = state == UIState.inGame;
        isShowingOptionsMenu = state == UIState.options;
        isShowingLoadSave = state == UIState.saveLoad;
        isShowingKeyMappings = state == UIState.keyMappings;

        // Listeners run before the panels change, so they see the new flags but the old panel
        // activity.
        OnChangeUIState?.Invoke(state);
        SyncUIState();
    }

    private void SyncUIState()
    {
        mainMenuUI.SetActive(isShowingMainMenu);
        inGameMenuUI.SetActive(isShowingInGameMenu);
        optionsMenuUI.SetActive(isShowingOptionsMenu);
        saveLoadUI.SetActive(isShowingLoadSave);
        keyMappingsUI.SetActive(isShowingKeyMappings);
        
        if (isShowingLoadSave)
        { OnShowLoadSave(); }
    }

    public void ShowMainMenu()
    {
        SetUIState(UIState.main);
    }

    public void OnShowHideGameInfo()
    {
        isShowingGameInfo = !isShowingGameInfo;
        gameInfoUI.SetActive(isShowingGameInfo);
    }

    /// <summary>
    /// Reuses existing list rows, creates new ones only when there are more files than rows, and
    /// hides rows beyond the file count. Example: 5 rows and 3 files hide rows 3 and 4 and refill
    /// rows 0 to 2.
    /// </summary>
    public void OnShowLoadSave()
    {
        SetUIState(UIState.saveLoad);

        List<SaveSystem.SaveFile> files = SaveSystem.Instance.ReturnFileList();

        int scrollViewContentCount = scrollViewContentObject.transform.childCount;
        int filesInFolderCount = files.Count;

        // The template is activated before cloning, because an instantiated copy starts with the
        // template's active state.
        scrollViewItem.gameObject.SetActive(true);
        for (int i = filesInFolderCount; i < scrollViewContentCount; i++)
        {
            scrollViewContentObject.transform.GetChild(i).gameObject.SetActive(false);
        }

        for (int i = 0; i < filesInFolderCount; i++)
        {
            ItemFileName fileItem;
            if (scrollViewContentCount > i)
            {
                fileItem = scrollViewContentObject.transform.GetChild(i).GetComponent<ItemFileName>();
            }
            else
            {
                fileItem = Instantiate(scrollViewItem, scrollViewContentObject.transform);
            }
            fileItem.SetValues(files[i].fileName, files[i].lastSave);
            fileItem.gameObject.SetActive(true);
        }
    }

    public void OnReturnFromUI()
    {
        SetUIState(UIState.none);
    }

    public void OnHideLoadSave()
    {
        SetUIState(UIState.none);
    }

    public void OnLoadBtnClicked()
    {
        // An empty field does nothing, and the menu is closed before the session is loaded.
        if (fileNameOutput.text != "")
        {
            string file = fileNameOutput.text;

            OnHideLoadSave();

            SaveSystem.Instance.LoadGameSession(file);
        }
    }

    public void OnSaveBtnClicked()
    {
        string file = fileNameOutput.text;

        OnHideLoadSave();

        // An empty or one-character name saves to the current session file or to a new timestamped
        // one. A different name whose file already exists makes SaveGameSession return false
        // without writing.
        SaveSystem.Instance.SaveGameSession(file);
    }

    public void OnUpdateInfoPosition(string text)
    {
        infoPositionText.text = text;
    }

    public void OnShowKeyMappings()
    {
        SetUIState(UIState.keyMappings);
    }

    public void OnHideKeyMappings()
    {
        SetUIState(UIState.none);
    }

    public void OnToggleKeyMappings()
    {
        if (isShowingKeyMappings)
        {
            SetUIState(UIState.none);
        }
        else
        {
            SetUIState(UIState.keyMappings);
        }
    }

    public void OnOptionsApplyChanges()
    {
        OptionsRefreshValues();

        SetUIState(UIState.none);

        // SavePlayerPrefs gathers the settings through GameManager, so the new speeds are written
        // there first.
        _ = SaveSystem.Instance.SavePlayerPrefs();
    }

    /// <summary>
    /// Each speed is the slider value times its multiplier: a move slider at 2 gives 2 × 1.5 = 3.
    /// One rotation slider drives keyboard, mouse and vertical rotation together.
    /// </summary>
    void OptionsRefreshValues()
    {
        // Returns without changes when the game-speed slider is not assigned.
        if (optionsGameSpeedSlider == null)
        {
            return;
        }

        GameManager.Instance.playerMoveSpeed = optionsMoveSpeedSlider.value * optionsMoveSpeedMult;
        GameManager.Instance.playerKeyboardHorizontalRotationSpeed = optionsKeyBoardHorRotSpeedMult * optionsRotationSpeedSlider.value;
        GameManager.Instance.playerMouseHorizRotationSpeed = optionsMouseHorRotSpeedMult * optionsRotationSpeedSlider.value;
        GameManager.Instance.playerVerticalRotationSpeed = optionsVerRotSpeedMult * optionsRotationSpeedSlider.value;
        GameManager.Instance.playerZoomSpeed = optionsZoomSpeedMult * optionsZoomSpeedSlider.value;
        GameManager.Instance.playerGameSpeedMultiplier = optionsGameSpeedMult * optionsGameSpeedSlider.value;
    }

    public void OnOpenOptionsMenu()
    {
        if (optionsGameSpeedSlider == null)
        {
            return;
        }
        SetUIState(UIState.options);
        // Sliders get each speed divided by its multiplier, the inverse of OptionsRefreshValues.
        // The rotation slider comes from the keyboard speed only: keyboard 7 gives slider 2, and
        // the refresh then sets mouse to 500 and vertical to 1.
        optionsMoveSpeedSlider.value = GameManager.Instance.playerMoveSpeed / optionsMoveSpeedMult;
        optionsRotationSpeedSlider.value = GameManager.Instance.playerKeyboardHorizontalRotationSpeed / optionsKeyBoardHorRotSpeedMult ;
        optionsZoomSpeedSlider.value = GameManager.Instance.playerZoomSpeed / optionsZoomSpeedMult ;
        optionsGameSpeedSlider.value = GameManager.Instance.playerGameSpeedMultiplier / optionsGameSpeedMult;
        // Writing back through the sliders makes GameManager match them, including any value the
        // slider clamped to its range.
        OptionsRefreshValues();
    }
}
