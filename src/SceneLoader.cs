/*
 * Keeps one scene loader alive across scenes. At start it opens the persistent UI scene
 * additively, then the first menu scene if nothing else is open. LoadScene unloads every scene
 * except the UI and "0-Managers" scenes, then loads the requested scene additively. It holds
 * activation until loading is ready and minimumLoadTime has passed, then makes the new scene the
 * active one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

[DefaultExecutionOrder(-100)]
public class SceneLoader : MonoBehaviour
{
    public static SceneLoader Instance { get; private set; }

    [Header("Scene Names")]
    [SerializeField] private string persistentUIScene = "1-PersistentUI";
    [SerializeField] private string firstScene = "2-MainMenu";

    [Header("Settings")]
    [SerializeField] private float minimumLoadTime = 1f;

    private static bool managersLoaded = false;
    private bool persistentUILoaded = false;
    private bool firstSceneLoaded = false;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            managersLoaded = true;

            DontDestroyOnLoad(gameObject);

            StartCoroutine(InitializeScenes());
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private IEnumerator InitializeScenes()
    {
        // Verificar si la UI persistente ya está cargada
        if (!SceneManager.GetSceneByName(persistentUIScene).isLoaded)
        {
            AsyncOperation uiLoad = SceneManager.LoadSceneAsync(persistentUIScene, LoadSceneMode.Additive);
            yield return uiLoad;
        }

        // Solo cargar la primera escena si no hay otras cargadas
        bool hasOtherScenes = false;
        // Any scene other than the managers and UI scenes counts, so a scene already open at start
        // stays open and the first scene is not loaded.
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            string sceneName = SceneManager.GetSceneAt(i).name;
            if (sceneName != "0-Managers" && sceneName != persistentUIScene)
            {
                hasOtherScenes = true;
                break;
            }
        }

        if (!hasOtherScenes)
        {
            yield return StartCoroutine(LoadSceneAsync(firstScene));
        }
    }

    public void LoadScene(string sceneName)
    {
        StartCoroutine(LoadSceneAsync(sceneName));
    }

    private IEnumerator LoadSceneAsync(string sceneName)
    {
        float startTime = Time.time;

        // Descargar escenas existentes (excepto UI y Managers)
        for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
        {
            // Walking from the highest index down keeps the lower indices valid while each unload
            // shrinks the scene list.
            Scene scene = SceneManager.GetSceneAt(i);
            if (scene.name != persistentUIScene && scene.name != "0-Managers")
            {
                yield return SceneManager.UnloadSceneAsync(scene);
            }
        }

        // Cargar nueva escena
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        // With activation off, progress stops at 0.9 until activation is turned back on, which is
        // the value the wait loop checks for.
        asyncLoad.allowSceneActivation = false;

        // The minimum time counts from the start of the method, unloads included: if loading is
        // ready after 0.3 s and minimumLoadTime is 1, it waits 0.7 s more.
        while (asyncLoad.progress < 0.9f || (Time.time - startTime < minimumLoadTime))
        {
            yield return null;
        }

        asyncLoad.allowSceneActivation = true;
        yield return asyncLoad;

        // Establecer escena activa
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
    }
}
