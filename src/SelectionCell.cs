/*
 * Shows which sides of a cell are inputs or outputs. Each side object is turned to face in or out,
 * shown, and given a DirectionalArrow from the shared ArrowsBuffer. Awake finds the side objects,
 * and SetIndicators receives the CellInputOutput. Either may run first: two flags make whichever
 * runs second apply the directions and arrows.
 */
using UnityEngine;

public class SelectionCell : MonoBehaviour
{
    public GameObject top;

    public GameObject bottom;

    public GameObject left;

    public GameObject right;

    private bool isStarted = false;

    private bool isSetIndicators = false;

    private CellInputOutput cellInputOutput;

    private ArrowsBuffer arrowsBuffer;

    public void Awake()
    {
        // Side objects are the children of the first child, matched by lowercase name prefix, so
        // "TopSide" and "bottom" both match. If several children match one prefix, the last one
        // wins.
        GameObject child = gameObject.transform.GetChild(0).gameObject;
        int count = child.transform.childCount;

        for (int i = 0; i < count; i++)
        {
            string name = child.transform.GetChild(i).name.ToLower();

            if (name.StartsWith("top"))
            {
                top = child.transform.GetChild(i).gameObject;
            }
            else if (name.StartsWith("bot"))
            {
                bottom = child.transform.GetChild(i).gameObject;
            }
            else if (name.StartsWith("left"))
            {
                left = child.transform.GetChild(i).gameObject;
            }
            else if (name.StartsWith("right"))
            {
                right = child.transform.GetChild(i).gameObject;
            }
        }

        arrowsBuffer = ArrowsBuffer.Instance;
        isStarted = true;

        // SetIndicators already ran before Awake, so its data is applied now.
        if (isSetIndicators)
        {
            SetDirections();
            SetArrows();
        }
    }

    public void SetIndicators(CellInputOutput _cellInputOutput)
    {
        cellInputOutput = _cellInputOutput;
        isSetIndicators = true;

        // Before Awake the side objects and the buffer are not set yet, so applying waits for
        // Awake.
        if (isStarted)
        {
            SetDirections();
            SetArrows();
        }
    }

    /// <summary>
    /// Takes an arrow from the buffer, parents it to the side object and copies that object's
    /// position and rotation, so it follows the indicator. It therefore runs after SetDirections
    /// has rotated the side.
    /// </summary>
    private void SetArrow(GameObject _parent, DirectionalArrow.ArrowMovingDirection _dir)
    {
        DirectionalArrow arrow = arrowsBuffer.getArrow();
        arrow.transform.parent = _parent.transform;
        arrow.transform.position = _parent.transform.position;
        arrow.transform.rotation = _parent.transform.rotation;
        arrow.GetStarted(_dir);
    }

    /// <summary>
    /// An output side gets an In arrow and an input side gets an Out arrow. A side that is neither
    /// gets no arrow.
    /// </summary>
    private void SetArrows()
    {
        if (cellInputOutput.top == ConnectionType.output)
        {
            SetArrow(top, DirectionalArrow.ArrowMovingDirection.In);
        }
        else if (cellInputOutput.top == ConnectionType.input)
        {
            SetArrow(top, DirectionalArrow.ArrowMovingDirection.Out);
        }

        if (cellInputOutput.right == ConnectionType.output)
        {
            SetArrow(right, DirectionalArrow.ArrowMovingDirection.In);
        }
        else if (cellInputOutput.right == ConnectionType.input)
        {
            SetArrow(right, DirectionalArrow.ArrowMovingDirection.Out);
        }

        if (cellInputOutput.bottom == ConnectionType.output)
        {
            SetArrow(bottom, DirectionalArrow.ArrowMovingDirection.In);
        }
        else if (cellInputOutput.bottom == ConnectionType.input)
        {
            SetArrow(bottom, DirectionalArrow.ArrowMovingDirection.Out);
        }

        if (cellInputOutput.left == ConnectionType.output)
        {
            SetArrow(left, DirectionalArrow.ArrowMovingDirection.In);
        }
        else if (cellInputOutput.left == ConnectionType.input)
        {
            SetArrow(left, DirectionalArrow.ArrowMovingDirection.Out);
        }
    }

    /// <summary>
    /// Output rotations step by 90 degrees around y: right 0, bottom 90, left 180, top 270. Each
    /// input side is its output rotation turned 180. Sides that are neither are left untouched and
    /// keep their current rotation and active state.
    /// </summary>
    private void SetDirections()
    {
        if (cellInputOutput.top == ConnectionType.output)
        {
            top.transform.localRotation = Quaternion.Euler(0, 270, 0);
            top.SetActive(true);
        }
        else if (cellInputOutput.top == ConnectionType.input)
        {
            top.transform.localRotation = Quaternion.Euler(0, 90, 0);
            top.SetActive(true);
        }

        if (cellInputOutput.right == ConnectionType.output)
        {
            right.transform.localRotation = Quaternion.Euler(0, 0, 0);
            right.SetActive(true);
        }
        else if (cellInputOutput.right == ConnectionType.input)
        {
            right.transform.localRotation = Quaternion.Euler(0, 180, 0);
            right.SetActive(true);
        }

        if (cellInputOutput.bottom == ConnectionType.output)
        {
            bottom.transform.localRotation = Quaternion.Euler(0, 90, 0);
            bottom.SetActive(true);
        }
        else if (cellInputOutput.bottom == ConnectionType.input)
        {
            bottom.transform.localRotation = Quaternion.Euler(0, 270, 0);
            bottom.SetActive(true);
        }

        if (cellInputOutput.left == ConnectionType.output)
        {
            left.transform.localRotation = Quaternion.Euler(0, 180, 0);
            left.SetActive(true);
        }
        else if (cellInputOutput.left == ConnectionType.input)
        {
            left.transform.localRotation = Quaternion.Euler(0, 0, 0);
            left.SetActive(true);
        }
    }

}
