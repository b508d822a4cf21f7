/*
 * Plays a build-up effect on the sibling "Visual" hierarchy. Each renderer's material is replaced
 * by a new material built from constructEffectMaterial, with the mesh's own color passed in. A
 * coroutine then drives "_Progreess" from 0 to 1 over duration. When it finishes, it sets
 * isFinished and puts back the saved materials. Start runs this when autoStart is set; otherwise
 * StartConstructEffect is called directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConstructEffect : MonoBehaviour
{
    [SerializeField] private float duration = 1f;
    [SerializeField] private bool autoStart = true;
    [SerializeField] private Vector3 startingDistance = Vector3.one;
    [SerializeField] private Color ConstructionColor = Color.gray;
    [SerializeField] private Color HeadColor = Color.blue;
    [SerializeField] private float HeadTickness = .05f;
    [SerializeField] private Material constructEffectMaterial;
    public bool isConstructing;
    public bool isFinished;

    /// <summary>
    /// Keyed by object, so meshes already saved are skipped on a repeat call and their originals
    /// are kept.
    /// </summary>
    private Dictionary<GameObject, Material> originalMaterials = new Dictionary<GameObject, Material>();
    private List<Material> newMaterials = new List<Material>();
    public float progress;
    private Material copyMaterial;

    private void Start()
    {
        if (autoStart)
        {
            StartConstructEffect();
        }
    }

    public void StartConstructEffect()
    {
        if (constructEffectMaterial == null)
        {
            // With no material nothing is swapped and the coroutine never starts, so isFinished
            // stays false.
            return;
        }

        //Changing the buildingMaterial
        copyMaterial = constructEffectMaterial;
        // These values are written on the assigned material itself, before each per-mesh material
        // is built from it.
        copyMaterial.SetFloat("_Progreess", 0f);
        copyMaterial.SetVector("_Distance", startingDistance);
        copyMaterial.SetColor("_ConstructionColor", ConstructionColor);
        copyMaterial.SetColor("_HeadColor", HeadColor);
        copyMaterial.SetFloat("_HeadTickness", HeadTickness);

        //Changing the color of Visual elements
        GameObject visual = transform.parent.Find("Visual").gameObject;
        // Needs a sibling child named "Visual"; without one, Find returns null and reading
        // .gameObject throws.
        List<GameObject> meshesToConstruct = GetChildren(visual);

        foreach (GameObject meshObj in meshesToConstruct)
        {
            if (originalMaterials.ContainsKey(meshObj))
            {
                continue;
            }
            if (!meshObj.TryGetComponent<Renderer>(out var renderer))
            {
                continue;
            }

            Material ogMaterial = new Material(renderer.material);
            originalMaterials.Add(meshObj, ogMaterial);
            Material newMaterial = new Material(copyMaterial);

            Color originalColor;
            if (ogMaterial.HasColor("_Color"))
            {
                originalColor = ogMaterial.color;
            }
            else
            {
                // Shaders without "_Color" get ConstructionColor as their original color.
                originalColor = ConstructionColor;
            }

            newMaterial.SetColor("_OriginalColor", originalColor);
            renderer.material = newMaterial;
            newMaterials.Add(newMaterial);
        }

        isConstructing = true;
        StartCoroutine(ProgressEffect());
    }

    private IEnumerator ProgressEffect()
    {
        // progress is never reset. Once it reaches 1, a later run restores the materials at once;
        // with duration 1 at 60 fps a run lasts about 60 frames.
        while (progress < 1f)//While progress is not 100%
        {
            //Increase Progress overtime based in the duration
            progress = Mathf.Min(1f, progress + (Time.deltaTime / duration));
            //Apply progress to all materials
            newMaterials.ForEach(mat => mat.SetFloat("_Progreess", progress));
            yield return null; // wait until next frame
        }

        isConstructing = false;
        isFinished = true;
        SetOriginalMaterials();
    }

    private void SetOriginalMaterials()
    {
        foreach (var pair in originalMaterials)
        {
            pair.Key.GetComponent<Renderer>().material = pair.Value;
        }
        originalMaterials.Clear();
    }

    /// <summary>
    /// Returns all descendants depth-first, each parent before its children, but not the parent
    /// itself.
    /// </summary>
    private List<GameObject> GetChildren(GameObject parent)
    {
        List<GameObject> returnMeshes = new List<GameObject>();
        
        foreach(Transform child in parent.transform)
        {

            returnMeshes.Add(child.gameObject);
            returnMeshes.AddRange(GetChildren(child.gameObject));
        }


        return returnMeshes;
    }
}
