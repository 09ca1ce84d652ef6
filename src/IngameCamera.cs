/*
 * Positions a camera from hand-placed default cameras and sizes its vertical field of view so the
 * whole play area box fits in view. Start captures each default camera's rotation, ground focal
 * point and distance into _cameraParameters, requests the deployment mode, subscribes to camera
 * move and mode events, finds the object named PlayArea and fits the field of view. UpdateFov
 * measures the eight corners of the play area box in camera space and keeps the widest horizontal
 * and vertical angle needed; in the editor this refit runs every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Events;

// Camera that switches between camera modes and fits its fov to the play area
public class IngameCamera : MonoBehaviour 
{
    public static string CameraModeString = "mode";

    // Camera modes
    public enum CameraMode
    {
        Deployment,
        Battle
    }

    // Struct containing all camera parameters for a specific mode
    private struct CameraParameters
    {
        /// <summary>
        /// False when the matching DefaultCameras slot is null; the other fields are then left at
        /// their defaults.
        /// </summary>
        public bool valid;             
        public Vector3 rotation;
        public Vector3 focalPoint;
        public float distance;
        public bool useFocalXZ;
        public bool snap;
    };

    // Camera states
    protected enum State
    {
        Moving,
        Idle,
        Count,
    }

    public Camera[] DefaultCameras;
    /// <summary>
    /// One entry per DefaultCameras element, in the same order; stays null when no default cameras
    /// are assigned.
    /// </summary>
    private CameraParameters[] _cameraParameters;

    public bool Interpolate = true;
    public float PositionSnappiness = 0.5f;
    public float RotationSnappiness = 0.01f;
    public Vector2 FocalPointLimitsX = new Vector2(4, 6);
    public Vector2 FocalPointLimitsZ = new Vector2(1.5f, 2.8f);

    private GameObject _playArea;

	// Use this for initialization
	void Start () 
    {
        InitializeCameraParameters();
        ApplyCameraParameters(CameraMode.Deployment);

        // The begin, move and end events all share one handler.
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.MoveCameraBegin, new ImmediateEventManager.OnEvent(OnMoveCamera));
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.MoveCamera, new ImmediateEventManager.OnEvent(OnMoveCamera));
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.MoveCameraEnd, new ImmediateEventManager.OnEvent(OnMoveCamera));

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SetCameraMode, new QueuedEventManager.OnEvent(OnSetCameraMode));

        // Looked up by name; if no object called PlayArea exists, UpdateFov does nothing and the
        // field of view keeps its inspector value.
        _playArea = GameObject.Find("PlayArea");

        UpdateFov();
	}

    public void OnDestroy()
    {
        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.MoveCameraBegin, new ImmediateEventManager.OnEvent(OnMoveCamera));
        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.MoveCamera, new ImmediateEventManager.OnEvent(OnMoveCamera));
        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.MoveCameraEnd, new ImmediateEventManager.OnEvent(OnMoveCamera));

        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SetCameraMode, new QueuedEventManager.OnEvent(OnSetCameraMode));
    }

    // Initialize camera parameters from the manually mounted cameras
    private void InitializeCameraParameters()
    {
        // Initialize camera settings with default cameras
        if ( DefaultCameras != null && DefaultCameras.Length > 0 )
        {
            _cameraParameters = new CameraParameters[DefaultCameras.Length];

            for ( int i = 0; i < DefaultCameras.Length; i++ )
            {
                TransferCameraParameters( DefaultCameras[i], ref _cameraParameters[i] );
            }
        }
    }

    // Take camera parameters from the manual setting and store in the _cameraParameters struct
    private void TransferCameraParameters( Camera camera, ref CameraParameters param )
    {
        if ( camera != null )
        {
            // Get rotation
            Vector3 rotation = camera.gameObject.transform.rotation.eulerAngles;

            // Calculate focal point based on camera position, forward and rotation
            Vector3 lookat = camera.gameObject.transform.forward;
            Vector3 point = camera.gameObject.transform.position;
            // Intersects the view ray with the ground plane y = 0: for a camera at y = 10 with
            // forward.y = -0.5 the ratio is -20, so the point lies 20 units along forward, where y
            // reaches 0.
            Vector3 focalPoint = point - lookat * ( point.y / lookat.y );

            // Calculate distance at focal point
            float distance = ( focalPoint - point ).magnitude;

            param.valid = true;
            param.rotation = rotation;
            param.focalPoint = focalPoint;
            param.distance = distance;
            param.snap = false;
            param.useFocalXZ = true;
        }
        else
        {
            param.valid = false;
        }
    }

    void Update()
    {
        // Outside the editor the fit is computed only once in Start, so later aspect or play area
        // changes are not picked up.
        if ( Application.isEditor)
        {
            UpdateFov();
        }
    }

    private void UpdateFov()
    {
        if ( _playArea != null )
        {
            // Construct a bounding box that bounds the whole play area
            Vector3[] corners = new Vector3[8];
            // localScale is taken as the full size of a box centred on the play area's position,
            // so the object's mesh size and any parent scale are not considered.
            Vector3 playAreaSize = _playArea.transform.localScale;

            // Get all corners of the bounding box
            corners[0] = new Vector3(-playAreaSize.x * 0.5f, -playAreaSize.y * 0.5f, -playAreaSize.z * 0.5f);
            corners[1] = new Vector3(-playAreaSize.x * 0.5f, -playAreaSize.y * 0.5f, playAreaSize.z * 0.5f);
            corners[2] = new Vector3(-playAreaSize.x * 0.5f, playAreaSize.y * 0.5f, -playAreaSize.z * 0.5f);
            corners[3] = new Vector3(-playAreaSize.x * 0.5f, playAreaSize.y * 0.5f, playAreaSize.z * 0.5f);
            corners[4] = new Vector3(playAreaSize.x * 0.5f, -playAreaSize.y * 0.5f, -playAreaSize.z * 0.5f);
            corners[5] = new Vector3(playAreaSize.x * 0.5f, -playAreaSize.y * 0.5f, playAreaSize.z * 0.5f);
            corners[6] = new Vector3(playAreaSize.x * 0.5f, playAreaSize.y * 0.5f, -playAreaSize.z * 0.5f);
            corners[7] = new Vector3(playAreaSize.x * 0.5f, playAreaSize.y * 0.5f, playAreaSize.z * 0.5f);

            // Transform all corners
            for ( int i = 0; i < 8; ++i )
            {
                // Rotate, then translate each corner into world space; scale was already applied
                // when the corners were built.
                corners[i] = ( _playArea.transform.rotation * corners[i] );
                corners[i] = corners[i] + _playArea.transform.position;
            }

            float fov = 0.0f;
            float fovy = 0.0f;
            float minFovAtPointy = 0.0f;
            float minFovAtPointx = 0.0f;

            for ( int i = 0; i < 8; ++i )
            {
                // The first out argument receives the vertical angle, so minFovAtPointx and fov
                // carry the vertical requirement while minFovAtPointy and fovy carry the
                // horizontal one.
                GetMinimumFovToFitPoint(corners[i], out minFovAtPointx, out minFovAtPointy);

                if ( minFovAtPointx > fov ) 
                {
                    fov = minFovAtPointx;
                }

                if ( minFovAtPointy > fovy )
                {
                    fovy = minFovAtPointy;
                }
            }

            Camera camera = GetComponent<Camera>();

            if ( camera != null )
            {
                // Converts the horizontal requirement to a vertical angle, since
                // Camera.fieldOfView is vertical: 90 degrees horizontal at aspect 16:9 gives tan
                // 45 = 1, divided by 1.78 is 0.5625, atan is about 29.4, doubled to about 58.7.
                float v = Mathf.Atan( 
                            Mathf.Tan( Mathf.Deg2Rad * fovy * 0.5f ) / camera.aspect ) * 2f * Mathf.Rad2Deg;

                // Takes the larger of the two requirements so both axes fit.
                camera.fieldOfView = Mathf.Max( v, fov );
            }
        }
    }

    // Calculates the minimum horizontal and vertical fov at a point
    private void GetMinimumFovToFitPoint(Vector3 point, out float fovy, out float fovx)
    {
        // Works in camera space, where forward is +z, so the angles are measured from the view
        // axis.
        Vector3 ptLocal = transform.InverseTransformPoint(point);

        Vector3 ptLocalXZ = new Vector3(ptLocal.x, 0.0f, ptLocal.z);
        Vector3 xzDir = ptLocalXZ.normalized;

        Vector3 ptLocalYZ = new Vector3(0.0f, ptLocal.y, ptLocal.z);
        Vector3 yzDir = ptLocalYZ.normalized;

        Vector3 zDir = Vector3.forward;

        float xAngle = Vector3.Angle(zDir, xzDir);
        float yAngle = Vector3.Angle(zDir, yzDir);

        // Doubling turns the off-axis angle into a full field of view that puts the point exactly
        // on the edge: a point at local (5, 0, 5) is 45 degrees off-axis horizontally and needs
        // 90.
        fovx = xAngle * 2;
        fovy = yAngle * 2;
    }

    // Handle camera move events
    private void OnMoveCamera(ImmediateEventManager.ImmediateEventType type, Dictionary<string, object> args)
    {
    }

    // Apply camera parameters
    private void ApplyCameraParameters(CameraMode mode)
    {
    }

    // Set the camera mode
    private void OnSetCameraMode( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        // Expects args to hold a CameraMode under the key mode; the dictionary indexer throws if
        // the key is missing.
        ApplyCameraParameters( (CameraMode)args[CameraModeString] );
    }   
}
