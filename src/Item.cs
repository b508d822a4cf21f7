/*
 * Represents an item moved by machines: on waking it measures its first child's renderer,
 * deactivates itself and names itself, and it offers clamped path progress plus two gap estimates
 * for spacing.
 */
using UnityEngine;



[SelectionBase]
public class Item : MonoBehaviour {

    [SerializeField] public string itemName;
    public Item preFab;
    public Vector3 entryPoint;
    public Vector3 exitPoint;
    public int pathToFollowIndex = 0;

    public float maxLenght { get; private set; }
    public float minLenght { get; private set; }
    public float height { get; private set; }
    private float _itemPathPosition = 0;

    public Bounds bounds { get { return myRenderer.bounds; } }
    public Quaternion rotation { get { return this.transform.rotation; } set { this.transform.rotation = value; } }
    public Vector3 position { get { return this.transform.position; } set { this.transform.position = value; } }
    public Vector3 size { get { return myRenderer.bounds.size; } }

    public float itemPathPosition {
        get { return _itemPathPosition; }
        // Stored clamped, so setting 1.3 gives 1 and -0.2 gives 0.
        set { _itemPathPosition = Mathf.Clamp(value, 0f, 1f); }
    }

    public MachineBase machineInCharge;
    private Renderer myRenderer;

    private void Awake() {

        // The first child must exist and carry the Renderer; the bounds are its world-space box at
        // Awake, so the lengths depend on the rotation then.
        Transform child = this.gameObject.transform.GetChild(0);
        myRenderer = child.GetComponent<Renderer>();

        Vector3 objectSize = bounds.size;

        maxLenght = Mathf.Max(objectSize.x, objectSize.z);
        minLenght = Mathf.Min(objectSize.x, objectSize.z);
        height = objectSize.y;

        this.gameObject.SetActive(false);

        // get name w/o (Clone)
        if (itemName == null || itemName.Length < 2) {
            // A name shorter than two characters is rebuilt from the type name and the object name
            // up to its first parenthesis, so an Item named Box(Clone) becomes Item-Box.
            int ind = this.gameObject.name.IndexOf("(");
            int len = (ind < 0) ? this.gameObject.name.Length : ind;
            string name = this.gameObject.name.Substring(0, len);
            itemName = this.GetType().FullName + "-" + name;
        }

    }

    public bool CheckMachineAttached() {

        if (machineInCharge == null)
            return false;

        return machineInCharge.ItemsIn.Contains(this);
    }

    public static float SimpleDistance(Item a, Item b) {

        // Centres 3 apart with longer sides 1 and 2 give 3 - 1.5 = 1.5; the result goes negative
        // when the items are closer than that.
        return Vector3.Distance(a.bounds.center, b.bounds.center) - (a.maxLenght + b.maxLenght) * 0.5f;
    }

    public static float DistanceForward(Item a, float maxDistance = 8f) {

        // With no hit within maxDistance the full maxDistance comes back; otherwise the hit
        // distance less half the item's longer side.
        float distance = maxDistance;

        if (Physics.Raycast(a.position, a.transform.forward, out RaycastHit raycastHit, distance)) {
            distance = raycastHit.distance - (a.maxLenght * 0.5f);
        }
        return distance;
    }
}
