/*
 * Drives a Unity camera that frames a golf ball in two phases. Before the shot, RotateCamera
 * places the camera behind the ball, facing along the flat line from the ball toward the aim
 * stick. After launch it pitches the camera upward so a point above the ball stays in view.
 * ResetTracking must run first to set the ball, its Rigidbody and the starting pose. StartTracking
 * then fixes a travel heading and switches Update into a smoothed trailing mode. Update rebuilds
 * the projection matrix from the copy taken in Start on every frame.
 */
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.Rendering;
using Object = System.Object;

public class GameCamera : MonoBehaviour
{
    private GameObject target; // Object to track

    [SerializeField] public bool isTracking;
    private Camera camera;

    private Rigidbody targetRb;
    public float aimScale = 2f;
    public float horizontalOffset;

    private Matrix4x4 originalProj;

    private BallObject golfBall;

    [HideInInspector] public GameObject aimStick;
    private float positionLerpSpeed = 4.0f;

    private float positionSlerpSpeed = 4.0f;
    /// <summary>
    /// Heading for the trailing camera, fixed once per shot by StartTracking and only read by
    /// Update afterwards.
    /// </summary>
    private Quaternion targetRotation;
    private Quaternion travelRotation;

    /// <summary>
    /// A ball height from 0 to this value maps the look-at lift from groundLevelRotationYOffset (2)
    /// down to airLevelRotationYOffset (0.5).
    /// </summary>
    private float groundLevelThreshold = 3f;
    private float groundLevelRotationYOffset = 2f;
    private float airLevelRotationYOffset = 0.5f;

    private Vector3 offsetPreShot = new Vector3(0.0f, 2.5f, -6.5f);
    private Vector3 offsetTracking = new Vector3(0.0f, 1.5f, -12f);
    public float desiredAimHeight = 10f;
    private Vector3 positionPreShot = new Vector3(0, 0, 0);
    private Quaternion rotationPreShot = Quaternion.identity;

    /// <summary>
    /// Last pre-shot facing; StartTracking falls back to it as the travel heading.
    /// </summary>
    private Quaternion lookRot;

    private float trackingAngle = 12;
    public float tiltSpeed = 1.0f;
    public float maxTiltAngle = 180f;

    /// <summary>
    /// Only grows during a flight; ResetTracking and every pre-shot RotateCamera call set it back
    /// to zero.
    /// </summary>
    private float maxTiltApplied = 0f;
    private float initialYAngle;
    private Vector3 initialForward;

    private float smoothedLookAtY;
    private bool smoothedYInitialized;

    void Start()
    {
        camera = gameObject.GetComponent<Camera>();
        // Kept so the horizontal shift in Update starts from the untouched matrix each frame
        // instead of adding up.
        originalProj = camera.projectionMatrix;
    }


    void Update()
    {
        Matrix4x4 updatedProj = originalProj;
        if (isTracking && target != null)
        {
            if (targetRb == null)
            {
                Debug.LogError("Rigidbody was not found on tracking object!");
                // Leaving early skips the projection assignment, so the matrix from the previous
                // frame stays in place.
                return;
            }

            // --- Position: move toward trailing position ---

            // Pitch the travel rotation to the tracking angle
            Quaternion uprightTrackRot = travelRotation;
            Vector3 euler = uprightTrackRot.eulerAngles;
            // Replacing only the pitch keeps the travel yaw, so the offset of 1.5 up and 12 back
            // is tipped 12 degrees and lands higher behind the ball.
            euler.x = trackingAngle;
            uprightTrackRot.eulerAngles = euler;

            // Calculate the desired position behind the target
            Vector3 desiredPosition = target.transform.position + (uprightTrackRot * offsetTracking);

            // Smoothly interpolate the camera's position toward the desired position
            transform.position = Vector3.Lerp(transform.position, desiredPosition, positionLerpSpeed * Time.deltaTime);

            // --- Rotation: smoothly rotate to look at target ---

            // Determine look-at offset based on whether the ball is near the ground
            float distanceRatio = Mathf.Clamp(golfBall.distanceToGround, 0f, groundLevelThreshold) / groundLevelThreshold;
            // Example: distanceToGround 1.5 gives a ratio of 0.5 and a lift of 1.25 above the
            // ball; 3 or more gives 0.5.
            float rotationYOffset = Mathf.Lerp(groundLevelRotationYOffset, airLevelRotationYOffset, distanceRatio);

            // Smooth the look-at Y to eliminate restitution jitter at apex
            Vector3 rawLookAtPoint = target.transform.position + (Vector3.up * rotationYOffset);
            // Seeds from the first tracked frame so the blend does not start from a value left
            // over from the previous shot.
            if (!smoothedYInitialized)
            {
                smoothedLookAtY = rawLookAtPoint.y;
                smoothedYInitialized = true;
            }
            // A fixed factor of 0.3 per frame, not scaled by deltaTime, so this smoothing depends
            // on frame rate.
            smoothedLookAtY = Mathf.Lerp(smoothedLookAtY, rawLookAtPoint.y, 0.3f);

            Vector3 smoothedLookAtPoint = new Vector3(rawLookAtPoint.x, smoothedLookAtY, rawLookAtPoint.z);

            // Calculate the target rotation
            Quaternion cameraLookAtRotation = Quaternion.LookRotation(smoothedLookAtPoint - desiredPosition, Vector3.up);

            // Slerp once, smoothly
            transform.rotation = Quaternion.Slerp(transform.rotation, cameraLookAtRotation,
                positionSlerpSpeed * Time.deltaTime);
        }
        else
        {
            RotateCamera();
            // Shifting m02 moves the image sideways without turning the camera; this only happens
            // outside tracking.
            updatedProj.m02 -= horizontalOffset;
        }

        if (aimStick != null)
        {
            float distance = Vector3.Distance(aimStick.transform.position, transform.position);
            Vector3 normalScale = Vector3.one * aimScale;
            float halfFov = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
            float visibleHeightAtDistance = 2.0f * distance * Mathf.Tan(halfFov);
            float pixelSize = visibleHeightAtDistance / Screen.height;
            float scaleFactor = desiredAimHeight / Screen.height;
        }

        camera.projectionMatrix = updatedProj;
    }


    public void ResetTracking(BallObject golfBallObj)
    {
        ResetTracking(golfBallObj, golfBallObj.gameObject.transform.position);
    }

    public void ResetTracking(BallObject golfBallObj, Vector3 resetPosition)
    {
        Debug.Log("ResetTracking");
        golfBall = golfBallObj;
        isTracking = false;
        positionPreShot = resetPosition;
        // The pose is reset before RotateCamera runs, so the captured pitch reads 0 until the
        // first pre-shot frame overwrites it.
        transform.rotation = Quaternion.identity;
        transform.position = resetPosition + offsetPreShot;
        target = golfBall.gameObject;
        targetRb = golfBall.rb;
        if (targetRb == null)
        {
            Debug.LogError("Target GameObject does not have a Rigidbody!");
        }

        initialForward = transform.forward;
        initialYAngle = transform.eulerAngles.x;
        maxTiltApplied = 0f;
    }


    public void RotateCamera()
    {
        if (aimStick == null)
        {
            return;
        }

        if (golfBall == null)
        {
            return;
        }

        if (golfBall.shotLaunched)
        {
            Vector3 worldPoint = golfBall.gameObject.transform.position;
            worldPoint.y = worldPoint.y + 3.0f;
            Vector3 vp = camera.WorldToViewportPoint(worldPoint);

            // A viewport y above 1 means the point 3 units over the ball has left the top of the
            // view. Example: vp.y 1.2 gives t 0.2 and a tilt of 36 degrees with maxTiltAngle 180;
            // t is capped at 1.
            if (vp.y > 1.0f)
            {
                float t = Mathf.Min(vp.y - 1, 1.0f);
                float tilt = t * maxTiltAngle;
                if (tilt > maxTiltApplied)
                {
                    maxTiltApplied = tilt;
                }
            }
            // Turns toward the greatest tilt every frame, also once it stops growing.
            Quaternion tiltRot = Quaternion.Euler(initialYAngle - maxTiltApplied, transform.eulerAngles.y,
                transform.eulerAngles.z);
            transform.rotation = Quaternion.Slerp(transform.rotation, tiltRot, Time.deltaTime * tiltSpeed);
        }
        else
        {
            // The flattened ball-to-aim direction sets the yaw, and offsetPreShot rotated by it
            // puts the camera 6.5 behind and 2.5 above the ball.
            Vector3 aimDirection = aimStick.transform.position - golfBall.gameObject.transform.position;
            aimDirection.y = 0.0f; // flatten to horizontal

            // Guard: if aim & ball are at the same XZ position, avoid zero vector
            if (aimDirection.sqrMagnitude < 0.0001f)
                aimDirection = Vector3.forward;

            Quaternion newRot = Quaternion.LookRotation(aimDirection, Vector3.up);
            Vector3 trackingPosition = golfBall.gameObject.transform.position + (newRot * offsetPreShot);
            transform.position = trackingPosition;

            // A positive angle about X pitches the view 5 degrees down toward the ball.
            Quaternion tilt = Quaternion.AngleAxis(5f, Vector3.right); // X tilt

            // --- Calculate look direction that faces both aimstick and ball ---
            Vector3 lookDir = aimStick.transform.position - transform.position;
            lookDir.y = 0.0f;

            // Guard: if camera is exactly on aim stick, fall back to forward
            if (lookDir.sqrMagnitude < 0.0001f)
                lookDir = Vector3.forward;

            lookRot = Quaternion.LookRotation(lookDir, Vector3.up);

            // Multiplying on the right applies the pitch in the camera's own frame after the yaw.
            transform.rotation = lookRot * tilt;
            // This pose becomes the baseline that the flight tilt subtracts from once the shot
            // launches.
            initialForward = transform.forward;
            initialYAngle = transform.eulerAngles.x;
            maxTiltApplied = 0f;
        }
    }

    public void StartTracking(bool isPutting = false)
    {

        if (targetRb == null)
        {
            Debug.LogError("Target GameObject does not have a Rigidbody!");
        }

        // Forces Update to seed the smoothed look height again on the first tracked frame of this
        // shot.
        smoothedYInitialized = false;
        isTracking = true;
        Vector3 velocity = targetRb.linearVelocity;
        Vector3 flatVelocity = new Vector3(velocity.x, 0, velocity.z);
        if (!isPutting)
        {
            // Below a total speed of 0.5, the heading comes from the pre-shot aim instead of the
            // ball's flat velocity.
            if (targetRb.linearVelocity.magnitude > 0.5f)
            {
                travelRotation = Quaternion.LookRotation(flatVelocity, Vector3.up);
            }
            else
            {
                travelRotation = lookRot;
            }
        }
        else
        {
            // Putts always follow the aimed heading, whatever the ball's speed.
            travelRotation = lookRot;
        }
    }
}
