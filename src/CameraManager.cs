/*
 * Runs a top-down rig camera that persists across scenes. The input handlers (OnMove, OnRotate,
 * OnZoom, the mouse-button handlers, OnTiltCamera, OnMouseMove) only store direction values and
 * flags. Each frame, Update turns those into target fields: rig position and rotation, and the
 * child camera's local offset and angles. It then lerps the real transforms toward those targets.
 * Start snapshots the first pose for OnResetOriginalPosition. The setters also recompute
 * cameraDistance, cameraTiltAngle and zoomAmount, so that zoom and tilt continue from the new
 * pose.
 */
using TMPro;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    
    [SerializeField] private float movementSmoothingFactor = 1750f;
    [SerializeField] private float mouseHorizRotationSpeed = 50f;
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private int cameraTiltStep = 1;
    [SerializeField] private Vector3 minBounds = new Vector3(-480f, 0f, -480f);
    [SerializeField] private Vector3 maxBounds = new Vector3(480f, 1000f, 480f);
    [SerializeField] private float maxCameraDistance = 900f;
    [SerializeField] private float minCameraDistance;
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject.
    /// </summary>
    public static CameraManager Instance;

    public Camera uiCamera;
    private Vector3 OriginalRigPosition;
    private Quaternion OriginalRigRotation;
    private Vector3 OriginalCamPosition;
    private Vector3 OriginalCamRotation;

    /// <summary>
    /// Unit vector along the camera's viewing axis in rig space: y = sin(tilt), z = -cos(tilt). At
    /// 30° it is (0, 0.5, -0.866), so a distance of 100 puts the camera at local (0, 50, -86.6).
    /// </summary>
    private Vector3 zoomAmount;
    private float cameraTiltAngle;

    /// <summary>
    /// Targets that Update lerps the rig and camera toward; changing them moves the camera.
    /// </summary>
    private Vector3 newPosition;
    private Quaternion newRotation;
    private Vector3 newCameraRotation;
    private Vector3 newPositionZoom;

    private Vector3 movingDirection;
    /// <summary>
    /// Kept until the next OnMove, so held input moves the rig every frame.
    /// </summary>
    private Vector2 movingLastInput;
    private Quaternion rotatingDirection;
    private float zoomingDirection;

    private Vector3 dragStartPosition;
    private Vector3 dragCurrentPosition;
    private Vector3 rotateStartPosition;
    private Vector3 rotateCurrentPosition;
    private bool isMoveDragging;
    private bool isHoldingMouseMove;
    private bool isLookDragging;
    private bool isHoldingMouseLook;

    private float cameraDistance;
    private float cameraTiltDirection;
    public bool isHoldingModifierShift = false;
    public bool isHoldingModifierControl = false;


    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            InitializeCamera();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    private void InitializeCamera()
    {
        uiCamera = GetComponentInChildren<Camera>();
        uiCamera.depth = 10;
    }

    private void Start()
    {
        // Needs uiCamera from Awake; this overwrites any cameraTransform set in the inspector.
        cameraTransform = uiCamera.transform;
        OriginalRigPosition = newPosition = transform.position;
        OriginalRigRotation = newRotation = transform.rotation;
        OriginalCamRotation = newCameraRotation = cameraTransform.localEulerAngles;
        OriginalCamPosition = newPositionZoom = cameraTransform.localPosition;
        cameraDistance = newPositionZoom.magnitude;
        cameraTiltAngle = cameraTransform.localEulerAngles.x;
        zoomAmount = new Vector3(0f, Mathf.Sin(cameraTiltAngle * Mathf.Deg2Rad), -Mathf.Cos(cameraTiltAngle * Mathf.Deg2Rad));

        movingDirection = Vector3.zero;
        rotatingDirection = Quaternion.identity;
    }

    private void Update()
    {
        if (cameraTiltDirection != 0)
        {
            // Steps from the camera's current angle, snaps to a multiple of cameraTiltStep and
            // clamps to 10–90. With step 1 and direction 1, an angle of 37.4 becomes round(38.4) =
            // 38.
            newCameraRotation.x = Mathf.Clamp((Mathf.RoundToInt((cameraTransform.localEulerAngles.x + cameraTiltStep * cameraTiltDirection) / cameraTiltStep) * cameraTiltStep), 10f, 90f);
            // Shifts the offset by the change in projection so the camera rotates around the same
            // distance. At distance 100, going from 30° to 40° adds 10 to z and 14.3 to y.
            newPositionZoom.z += cameraDistance * (Mathf.Cos(cameraTiltAngle * Mathf.Deg2Rad) - Mathf.Cos(newCameraRotation.x * Mathf.Deg2Rad));
            newPositionZoom.y -= cameraDistance * (Mathf.Sin(cameraTiltAngle * Mathf.Deg2Rad) - Mathf.Sin(newCameraRotation.x * Mathf.Deg2Rad));
            cameraDistance = newPositionZoom.magnitude;
            cameraTiltAngle = newCameraRotation.x;
            zoomAmount = new Vector3(0f, Mathf.Sin(cameraTiltAngle * Mathf.Deg2Rad), -Mathf.Cos(cameraTiltAngle * Mathf.Deg2Rad));
            // A magnitude below 1 tilts once; 1 or more keeps tilting every frame until the
            // direction changes.
            if (Mathf.Abs(cameraTiltDirection) < 1)
            {
                cameraTiltDirection = 0;
            }
        }
        if (zoomingDirection != 0)
        {
            // zoomingDirection already includes playerZoomSpeed from OnZoom, so scroll input is
            // scaled by the speed squared.
            cameraDistance = Mathf.Clamp(cameraDistance + zoomingDirection * GameManager.Instance.playerZoomSpeed, minCameraDistance, maxCameraDistance);
            Vector3 tempVector = zoomAmount * cameraDistance;
            // The zoom is refused if the camera's local height leaves the open y range of the
            // bounds; the distance then resyncs to the current offset.
            if (tempVector.y > minBounds.y && tempVector.y < maxBounds.y)
            {
                newPositionZoom = tempVector;
            }
            else
            {
                cameraDistance = newPositionZoom.magnitude;
            }
            cameraDistance = Mathf.Clamp(cameraDistance, minCameraDistance, maxCameraDistance);
        }
        if (rotatingDirection != Quaternion.identity || isHoldingMouseLook)
        {
            newRotation *= rotatingDirection;
        }

        // Panning uses the rig's current axes and scales with distance (at least 2). Input (0,1),
        // speed 0.01 and distance 100 give 1 unit per frame.
        movingDirection = (movingLastInput.y * transform.forward + movingLastInput.x * transform.right)
           * GameManager.Instance.playerMoveSpeed * Mathf.Max(2, cameraDistance);
        newPosition = ClampVec(movingDirection + newPosition, minBounds, maxBounds);

        // At 60 fps this is about 29; Lerp clamps t to 1, so the rig reaches its target within the
        // frame.
        float smoothingFactor = Time.deltaTime * movementSmoothingFactor;
        transform.position = Vector3.Lerp(transform.position, newPosition, smoothingFactor);
        transform.rotation = Quaternion.Lerp(transform.rotation, newRotation, smoothingFactor);
        // Dividing by playerZoomSpeed squared makes the zoom move slower than the rig.
        cameraTransform.localPosition = Vector3.Lerp(cameraTransform.localPosition, newPositionZoom, smoothingFactor / (GameManager.Instance.playerZoomSpeed* GameManager.Instance.playerZoomSpeed));
        cameraTransform.localEulerAngles = Vector3.Lerp(cameraTransform.localEulerAngles, newCameraRotation, smoothingFactor * GameManager.Instance.playerVerticalRotationSpeed);
    }

    private Vector3 ClampVec(Vector3 value, Vector3 min, Vector3 max)
    {
        return new Vector3(
            Mathf.Clamp(value.x, min.x, max.x),
            Mathf.Clamp(value.y, min.y, max.y),
            Mathf.Clamp(value.z, min.z, max.z)
        );
    }

    public void OnResetOriginalPosition()
    {
        newPosition = OriginalRigPosition;
        newRotation = OriginalRigRotation;
        newPositionZoom = OriginalCamPosition;
        newCameraRotation = OriginalCamRotation;
        cameraDistance = newPositionZoom.magnitude;
        cameraTiltAngle = newCameraRotation.x;
        zoomAmount = new Vector3(0f, Mathf.Sin(cameraTiltAngle * Mathf.Deg2Rad), -Mathf.Cos(cameraTiltAngle * Mathf.Deg2Rad));
    }
    public void SetPositionRotation(Vector3 rigPos, Quaternion rigRot, Vector3 camPos, Vector3 camRot)
    {
        newPosition = rigPos;
        newRotation = rigRot;
        newPositionZoom = camPos;
        newCameraRotation = camRot;
        cameraDistance = newPositionZoom.magnitude;
        cameraTiltAngle = newCameraRotation.x;
        zoomAmount = new Vector3(0f, Mathf.Sin(cameraTiltAngle * Mathf.Deg2Rad), -Mathf.Cos(cameraTiltAngle * Mathf.Deg2Rad));
    }
    /// <summary>
    /// Returns the targets, which can differ from the transforms while smoothing is under way.
    /// </summary>
    public void GetPositionRotation(out Vector3 rigPos, out Quaternion rigRot, out Vector3 camPos, out Vector3 camRot)
    {
        rigPos = newPosition;
        rigRot = newRotation;
        camPos = newPositionZoom;
        camRot = newCameraRotation;
    }

    public void OnMove(Vector2 moveDirection)
    {
        movingLastInput = moveDirection;
    }
    public void OnRotate(float rotateDirection)
    {
        rotatingDirection = Quaternion.Euler(Vector3.up * rotateDirection * GameManager.Instance.playerKeyboardHorizontalRotationSpeed);
    }
    public void OnZoom(float zoomValue)
    {
        if (isHoldingMouseLook)
            return;
        // The sign makes positive scroll shrink the distance. The value persists until the next
        // OnZoom.
        zoomingDirection = -zoomValue * GameManager.Instance.playerZoomSpeed;
    }
    public void OnMoveMouseButton(bool isPressed)
    {
        // Clears drag state so the next OnMouseMove records a new start point.
        isMoveDragging = false;
        isLookDragging = false;
        isHoldingMouseMove = isPressed;
        Cursor.visible = true;
    }
    public void OnLookMouseButton(bool isPressed)
    {
        // Stops tilt and rotation so they don't carry over between presses.
        cameraTiltDirection = 0;
        isMoveDragging = false;
        isLookDragging = false;
        isHoldingMouseLook = isPressed;
        rotatingDirection = Quaternion.identity;
        if (isPressed)
            Cursor.visible = false;
        else
            Cursor.visible = true;
    }
    public void OnTiltCamera(float direction)
    {
        cameraTiltDirection = -direction;
    }
    public void OnModifierShift(bool isPressed)
    {
        isHoldingModifierShift = isPressed;

    }
    public void OnModifierControl(bool isPressed)
    {
        isHoldingModifierControl = isPressed;
        rotatingDirection = Quaternion.identity;
    }
    public void OnMouseMove(Vector2 deltaMove) {
        if(isHoldingMouseMove) {
            // Drag hits are taken on the ground plane y = 0, through Camera.main rather than
            // uiCamera.
            Plane plane = new Plane(Vector3.up, Vector3.zero);
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (!isMoveDragging)
            {
                isMoveDragging = true;
                if (plane.Raycast(ray, out float entry))
                {
                    dragStartPosition = ray.GetPoint(entry);
                }
            }
            else
            {
                if (plane.Raycast(ray, out float entry))
                {
                    dragCurrentPosition = ray.GetPoint(entry);
                }
                // Keeps the start point under the cursor: a start hit at x = 10 and a current hit
                // at x = 12 move a rig at x = 0 to -2.
                newPosition = transform.position + dragStartPosition - dragCurrentPosition;
            }
            return;

        }
        if (isHoldingMouseLook)
        {
            
            // The first move after the press only arms the drag.
            if (!isLookDragging)
            {
                isLookDragging = true;
                return;
            }
            else
            {
                // Yaw from horizontal motion, divided by 1000; Update applies it every frame until
                // the look button changes.
                rotatingDirection = Quaternion.Euler(Vector2.up * GameManager.Instance.playerMouseHorizRotationSpeed * deltaMove.x / 1000f);
                cameraTiltDirection = -deltaMove.y*GameManager.Instance.playerVerticalRotationSpeed;
            }
        }
    }


}
