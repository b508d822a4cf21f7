/*
 * Drives the menus by typed engine commands. Starting play opens the factory scene with its
 * managers, and quitting returns to the main menu. Applied options are written to PlayerPrefs.fact
 * and read at the next start. Only one UI panel shows at a time while game actions wait. The scene
 * loader swaps scenes only after a minimum time.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// The slider is read from a private field named options, then the given name, then Slider.
    /// </summary>
    static float Slider(string name) => Play.Get<Slider>(UIManager.Instance, $"options{name}Slider").value;

    [Fact]
    public void PlayOpensTheFactoryAndQuitEndsTheGame()
    {
        Play.Factory();

        Assert.Equal("3-Factory", SceneManager.GetActiveScene().name);
        Assert.Equal(UIManager.UIState.none, Play.Get<UIManager.UIState>(UIManager.Instance, "currentUIState"));
        Assert.NotNull(GameManager.Instance.BuildSystemBase);
        Assert.NotNull(GameManager.Instance.ItemBuffer);
        Assert.NotNull(GameManager.Instance.PlayerMovement);
        Engine.Run("click MainMenu OnQuitBtnClick");
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void OptionsShowTheSpeedsAndAppliedOnesAreReadAtTheNextStart()
    {
        Play.Start();
        Engine.Run("click UIManager OnOpenOptionsMenu");
        // With no saved preferences, both sliders are expected at 0.2.
        Assert.Equal(0.2f, Slider("MoveSpeed"), 4);
        Assert.Equal(0.2f, Slider("GameSpeed"), 4);

        Engine.Run("slide GameSpeedSlider 0.4", "slide ZoomSpeedSlider 0.4", "click UIManager OnOptionsApplyChanges");
        // A GameSpeed slider value of 0.4 is expected to apply as a multiplier of 2.
        Assert.Equal(2f, GameManager.Instance.playerGameSpeedMultiplier, 4);
        Assert.True(File.Exists(Path.Combine(Play.DataFolder, "PlayerPrefs.fact")));
        // The direct call changes only the live value. After the restart, the applied 2 is read
        // back and zoom speed reads 10.
        Engine.Run("click GameManager SetGlobalSpeedMultiplier 3");
        Assert.Equal(3f, GameManager.Instance.playerGameSpeedMultiplier);

        Play.Start(keepSaves: true);
        Assert.Equal(2f, GameManager.Instance.playerGameSpeedMultiplier, 4);
        Assert.Equal(10f, GameManager.Instance.playerZoomSpeed, 4);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void OneMenuStateShowsAtATimeAndGameActionsWaitForIt()
    {
        Play.Factory();
        UIManager ui = UIManager.Instance;
        Engine.Run("Exit");
        Assert.True(ui.isShowingInGameMenu);
        // With the in-game menu open, the destruction toggle and Help are expected to do nothing.
        // Build mode stays inactive and key mappings stay hidden.
        Engine.Run("DestructionModeToggle", "Help");
        Assert.False(Play.Build.active);
        Assert.False(ui.isShowingKeyMappings);

        // Exit closes the in-game menu, so Help now opens the key mappings.
        Engine.Run("Exit", "Help");
        Assert.True(ui.isShowingKeyMappings);
        // Opening save/load replaces the key mappings panel.
        Engine.Run("click UIManager OnToggleKeyMappings", "SaveLoadUI");
        Assert.True(ui.isShowingLoadSave);
        Assert.False(ui.isShowingKeyMappings);
        Engine.Run("click UIManager ShowMainMenu");
        Assert.True(ui.isShowingMainMenu);
        Assert.False(ui.isShowingLoadSave);
        // OnReturnFromUI hides the main menu. ShowGameInfo is expected not to show game info here.
        Engine.Run("click UIManager OnReturnFromUI", "ShowGameInfo");
        Assert.False(ui.isShowingMainMenu);
        Assert.False(ui.isShowingGameInfo);

        // Cell(7,3) moves the pointer to (860, 280), as 580 + 40·7 and 160 + 40·3. The last output
        // line must report 7, 3.
        Engine.Run(Play.Cell(7, 3));
        Assert.EndsWith("PositionText: 7, 3", Play.Output.ToString().Trim());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void QuitGameBringsTheMainMenuBackAndPlayOpensTheFactoryAgain()
    {
        Play.Factory();
        // The 1.5 seconds of frames let the return to the main menu finish.
        Engine.Run("QuitGame", "wait 1.5");

        Assert.Equal("2-MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(UIManager.Instance.isShowingMainMenu);
        Assert.True(MainMenu.Instance.gameObject.activeInHierarchy);
        Assert.Null(Object.FindAnyObjectByType<BuildSystemBase>());

        // Placing slot 1 after playing again must give an Extractor, so the rebuilt factory takes
        // input.
        Engine.Run("click MainMenu OnPlayBtnClick", "wait 0.1");
        Play.Place(1, 2, 2);
        Assert.Equal("Extractor", Play.At(2, 2).uniqueName);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheSceneLoaderSwapsTheSceneAfterTheMinimumLoadTime()
    {
        Play.Start();
        // Half a second after the request, the factory scene is not loaded yet. One more second
        // later, it is active, the main menu scene is unloaded and the persistent UI scene
        // remains.
        Engine.Run("click SceneLoader LoadScene 3-Factory", "wait 0.5");
        Assert.False(SceneManager.GetSceneByName("3-Factory").isLoaded);

        Engine.Run("wait 1");
        Assert.Equal("3-Factory", SceneManager.GetActiveScene().name);
        Assert.False(SceneManager.GetSceneByName("2-MainMenu").isLoaded);
        Assert.True(SceneManager.GetSceneByName("1-PersistentUI").isLoaded);
        Assert.NotNull(GameManager.Instance.BuildSystemBase);
        Assert.Empty(Engine.Errors);
    }
}
