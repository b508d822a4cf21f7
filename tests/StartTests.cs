/*
 * Starting the game loads the persistent UI scene beside an active main menu scene that shows the
 * main menu, with no engine errors.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartUpLoadsTheUiAndTheMainMenu()
    {
        Play.Start();

        Assert.True(SceneManager.GetSceneByName("1-PersistentUI").isLoaded);
        Assert.Equal("2-MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(UIManager.Instance.isShowingMainMenu);
        Assert.Empty(Engine.Errors);
    }
}
