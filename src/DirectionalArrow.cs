/*
 * Animates a connection arrow whose side piece travels along the rod while the rod grows behind
 * it, looping once per unit of progress. Refresh measures the rod, sets the start and end points
 * for the In or Out direction and colours both parts; Update then plays the loop each frame.
 */
using UnityEngine;

public class DirectionalArrow : MonoBehaviour
{
    public enum ArrowMovingDirection
    {
        In,
        Out
    }

    [SerializeField] private ArrowMovingDirection arrowMovingDirection = ArrowMovingDirection.Out;
    [SerializeField] private GameObject rod;
    [SerializeField] private GameObject sides;
    [SerializeField] private float speed = 1.1f;
    [SerializeField] private Color colorIn = Color.blue;
    [SerializeField] private Color colorOut = Color.red;

    private Vector3 startMovement;
    private Vector3 endMovement;
    private float rodLenght;
    private Vector3 rodOriginalScale;
    private float SidesPosition;
    private Vector3 sidesLinesOffset = Vector3.zero;

    public void Awake()
    {
        // When the child objects are not assigned, they are looked up by the names Rod and Sides.
        // Awake records the rod's scale so that it can be restored later.
        if (rod == null)
        {
            // rod object
            rod = this.gameObject.transform.Find("Rod").gameObject;
        }
        if (sides == null)
        {
            // sides object
            sides = this.gameObject.transform.Find("Sides").gameObject;
        }
        rodOriginalScale = rod.transform.localScale;
    }

    public void Start()
    {
        Refresh();
    }

    /// <summary>
    /// Activates the arrow and rebuilds its points and colours for the given direction.
    /// </summary>
    public void GetStarted(ArrowMovingDirection direction)
    {
        this.gameObject.SetActive(true);
        arrowMovingDirection = direction;
        Refresh();
    }

    public void Update()
    {
        // Progress runs from 0 to 1 and then wraps to 0. At speed 1.1 one loop takes about 0.91
        // seconds.
        SidesPosition += speed * Time.deltaTime;
        if (SidesPosition > 1) SidesPosition = 0;
        // sides movement
        if (arrowMovingDirection == ArrowMovingDirection.Out)
        {
            // Out: the sides move from the origin to the rod's length along z. The rod's y scale
            // grows with progress, and the rod sits halfway between the origin and the sides.
            sides.transform.localPosition = Vector3.Lerp(startMovement, endMovement, SidesPosition);
            Vector3 currentScale = rodOriginalScale;
            currentScale.y *= SidesPosition;
            rod.transform.localScale = currentScale;
            rod.transform.localPosition = startMovement + sides.transform.localPosition/2;
        }
        else
        {
            // In: the sides move from minus the rod length to the origin, shifted by -0.5 on z,
            // and the rod is placed midway between the start and the sides.
            sides.transform.localPosition = Vector3.Lerp(startMovement, endMovement, SidesPosition) + sidesLinesOffset;
            Vector3 currentScale = rodOriginalScale;
            currentScale.y *= SidesPosition;
            rod.transform.localScale = currentScale;
            rod.transform.localPosition = startMovement/2 + sides.transform.localPosition / 2;
        }
    }

    private void Refresh()
    {
        rod.transform.localScale = rodOriginalScale;
        // Bounds are read after the scale is reset, so a rod shrunk by Update is measured whole.
        Bounds rodBounds = rod.GetComponent<Renderer>().bounds;
        // The longer of the z and x extents is taken as the rod's length.
        rodLenght = Mathf.Max(rodBounds.size.z, rodBounds.size.x);
        if(arrowMovingDirection == ArrowMovingDirection.In)
        {
            endMovement = Vector3.zero;
            startMovement = endMovement + new Vector3(0, 0, -rodLenght);
            sidesLinesOffset.z = -0.5f;
            SetColor(rod,colorIn);
            SetColor(sides, colorIn);
        }
        else
        {
            startMovement = Vector3.zero;
            endMovement = new Vector3(0, 0, rodLenght);
            sidesLinesOffset.z = 0f;
            SetColor(rod, colorOut);
            SetColor(sides, colorOut);
        }
    }

    private void SetColor(GameObject gameobj, Color color)
    {
        Renderer[] renderers = gameobj.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            // Each renderer gets a new material copied from its own, so recolouring one arrow
            // leaves other objects unchanged.
            Material material = new Material(renderers[i].material);
            material.color = color;
            renderers[i].material = material;
        }
    }
}
