/*
 * Puts the shared UI manager into its main state when the scene starts.
 */
using UnityEngine;

public class MainMenuSceneController : MonoBehaviour
{
    public void Start()
    {
        UIManager.Instance.SetUIState(UIManager.UIState.main);
    }
}
