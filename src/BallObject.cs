using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Handles the state, physics simulation, and trail visualization of a golf ball during a shot.
/// </summary>
public class BallObject : MonoBehaviour
{
    [Header("Game State")]
    public bool isGrounded;
    public bool isLanded;
    public bool isInHole;
    public bool isInWaterHazard;
    public bool bounceApplied;
    public bool shotLaunched;
    public bool shotEnded;
    public float shotTimer;
    public float timeLanded;
    public float shotEndTime;
    public float verticalDirection;
    public float descentAngle;
    public float distanceToGround;
    public float timeAfterShot;
    public Collider activeCollider;
    public ShotData lastShotData;
    public LineRenderer trail;

    private float endShotThreshold = 6f;
    public string currentSurface = CourseSurface.Fairway;
    public BallData ballData = new BallData();
    public Rigidbody rb;
    private float lastYValue;
    public BallPhysics ballPhysics;
    public List<Vector3> trailPositions = new List<Vector3>();
    public List<float> heightSamples = new List<float>();
    public List<float> lateralSamples = new List<float>();
    public List<float> distanceSamples = new List<float>();
    private float sampleInterval = 0.25f;
    private float timeSinceLastSample;
    private float mapPixelWidth = 3.0f;
    private float mainWorldWidth = 0.05f;
    [field: SerializeField]
    public Vector3 positionStarted { get; private set; }
    [field: SerializeField]
    public Vector3 positionAimed { get; private set; }
    [field: SerializeField]
    public Vector3 positionLanded { get; private set; }
    [field: SerializeField]
    public Vector3 positionEnded { get; private set; }
    public event Action<ShotData, BallData> onShotEnded;

    /// <summary>
    /// Initialization method
    /// </summary>
    private void Awake()
    {
        rb = gameObject.GetComponent<Rigidbody>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody>();
        }

        // Friction is zero so rolling slowdown comes from elsewhere than the material; both
        // combine modes average with the surface's values.
        var physicsMaterial = new PhysicsMaterial
        {
            name = "GolfBall",
            dynamicFriction = 0f,
            staticFriction = 0f,
            bounciness = 0.5f,
            frictionCombine = PhysicsMaterialCombine.Average,
            bounceCombine = PhysicsMaterialCombine.Average,
        };
        Collider collider = GetComponent<Collider>();
        if (collider != null)
        {
            collider.material = physicsMaterial;
        }
        // This changes the contact offset for every collider created afterwards in the scene, not
        // only this ball.
        Physics.defaultContactOffset = 0.001f;

        ballPhysics = gameObject.GetComponent<BallPhysics>();
        if (ballPhysics == null)
        {
            ballPhysics = gameObject.AddComponent<BallPhysics>();
        }

        SetupTrail();
    }

    /// <summary>
    /// Unity OnEnable event
    /// </summary>
    private void OnEnable()
    {
        RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
    }

    /// <summary>
    /// Unity OnDisable event
    /// </summary>
    private void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
    }

    private void OnBeginCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        // Widths are set per camera before it renders, so the map camera draws the trail a fixed
        // number of pixels wide while other cameras use a fixed world width.
        if (camera.name == "MapCamera")
        {
            // For an orthographic camera this converts screen pixels to world units; with size 50
            // and 1000 pixels high, each pixel is 0.1 units, giving a trail 0.3 units wide.
            float worldUnitsPerScreenPixel = camera.orthographicSize * 2f / camera.pixelHeight;

            trail.startWidth = worldUnitsPerScreenPixel * mapPixelWidth;
            trail.endWidth = worldUnitsPerScreenPixel * mapPixelWidth;
        }
        else
        {
            trail.startWidth = mainWorldWidth;
            trail.endWidth = mainWorldWidth;
        }
    }

    /// <summary>
    /// Hides ball trail
    /// </summary>
    public void HideTrail()
    {
        trail.enabled = false;
    }

    /// <summary>
    /// Shows ball trail
    /// </summary>
    public void ShowTrail()
    {
        trail.enabled = true;
    }

    /// <summary>
    /// Create ball trail game object
    /// </summary>
    private void SetupTrail()
    {
        // Initialize LineRenderer
        trail = gameObject.GetComponent<LineRenderer>();
        if (trail == null)
        {
            trail = gameObject.AddComponent<LineRenderer>();
        }

        // Set LineRenderer properties 
        trail.startWidth = mainWorldWidth;
        trail.endWidth = mainWorldWidth;

        trail.shadowCastingMode = ShadowCastingMode.Off;
        trail.sortingLayerName = "BallTrail";

        gameObject.layer = LayerMask.NameToLayer("BallTrail");

        // Load the material for the LineRenderer
        Material lineMaterial = Resources.Load<Material>("Materials/BallTrail");
        if (lineMaterial == null)
        {
            Debug.LogError("Unable to load material!");
        }
        trail.material = lineMaterial;

        // Configure LineRenderer color gradient
        Gradient lineGradient = new Gradient();
        lineGradient.SetKeys(
            new[] {
                        new GradientColorKey(ZENTAVEXColors.TrailStart, 0.0f),
                        new GradientColorKey(ZENTAVEXColors.TrailEnd, 0.1f),
                        new GradientColorKey(ZENTAVEXColors.TrailEnd, 1.0f)
                    },
            new[] {
                        new GradientAlphaKey(0.2f, 0.0f),
                        new GradientAlphaKey(0.9f, 0.07f),
                        new GradientAlphaKey(0.9f, 0.95f),
                        new GradientAlphaKey(0.2f, 1.0f)
                    }
        );
        trail.colorGradient = lineGradient;
        trail.enabled = true;
    }

    /// <summary>
    /// Reset the ball for the next shot
    /// </summary>
    public void Reset()
    {
        // Unfreezing first lets the velocity resets apply to a non-kinematic body before it is
        // frozen again for the next shot.
        ToggleBallFrozen(false);
        isLanded = false;
        isGrounded = false;
        isInWaterHazard = false;
        shotEnded = false;
        shotLaunched = false;
        bounceApplied = false;
        activeCollider = null;
        shotTimer = 0f;
        timeLanded = 0f;
        shotEndTime = 0f;
        timeAfterShot = 0f;
        lastYValue = 0f;
        verticalDirection = 0f;
        descentAngle = 0f;
        distanceToGround = 0f;
        // Reset sets the surface to Unknown although the field starts as Fairway.
        currentSurface = CourseSurface.Unknown;
        ballData = new BallData();
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        // New lists are created rather than cleared, so lists handed out earlier keep the previous
        // shot's samples.
        trailPositions = new List<Vector3>();
        heightSamples = new List<float>();
        lateralSamples = new List<float>();
        distanceSamples = new List<float>();
        timeSinceLastSample = 0f;
        ToggleBallFrozen(true);
        ShowBall();
    }

    /// <summary>
    /// Toggle whether the ball's physics is currently being simulated.
    /// </summary>
    /// <param name="isFrozen"></param>
    private void ToggleBallFrozen(bool isFrozen)
    {
        rb.isKinematic = isFrozen;
        rb.useGravity = !isFrozen;
    }

    /// <summary>
    /// Updates the ball's transform in the world using a global position and rotation
    /// </summary>
    /// <param name="targetPosition"></param>
    /// <param name="targetRotation"></param>
    public void UpdatePositionAndRotation(Vector3 targetPosition, Quaternion targetRotation)
    {
        transform.position = targetPosition;
        transform.rotation = targetRotation;
    }

    /// <summary>
    /// Updates the ball's transform in the world using a global position
    /// </summary>
    /// <param name="targetPosition"></param>
    public void UpdatePosition(Vector3 targetPosition)
    {
        transform.position = targetPosition;
    }


    /// <summary>
    /// Launches the ball using the given shot data.
    /// </summary>
    /// <param name="shot"></param>
    public void LaunchShot(ShotData shot)
    {
        // A shot can only be launched once per Reset; further calls are ignored until Reset clears
        // shotLaunched.
        if (shotLaunched) return;

        shotTimer = 0;

        // Reset
        descentAngle = 0f;
        lastShotData = shot;

        positionStarted = transform.position;
        // The aimed line runs along the ball's facing, which GameManager turns toward the aim.
        positionAimed = transform.position + transform.forward;

        ToggleBallFrozen(true);

        Vector3 position = transform.position;
        // Lifts the ball 5 cm so it does not start in contact with the ground, which would
        // otherwise mark it as grounded and landed right after launch.
        position.y += 0.05f;
        transform.position = position;

        isLanded = false;
        isGrounded = false;
        shotLaunched = true;

        StartCoroutine(LaunchAfterFrame());
    }

    private IEnumerator LaunchAfterFrame()
    {
        // Waits one frame so the raised kinematic position from LaunchShot takes effect before the
        // body is released and forces are applied.
        yield return null;

        ToggleBallFrozen(false);

        float ballSpeed = lastShotData.ballSpeed * ZENTAVEXUnitConversions.milesPerHourToMeters;
        // Clamps the launch angle to between 1 and 45 degrees, so a reading of 60 launches at 45
        // and a negative reading at 1.
        float verticalLaunchAngle = Mathf.Min(Mathf.Max(lastShotData.verticalLaunchAngle, 1f), 45f);
        float horizontalLaunchAngle = lastShotData.horizontalLaunchAngle;
        float spinSpeed = lastShotData.spinSpeed;
        float spinAxis = lastShotData.spinAxis;

        ballPhysics.ApplyInitialShotForce(ballSpeed, verticalLaunchAngle, horizontalLaunchAngle, spinSpeed, spinAxis);
    }

    private void HandleWater(Collider collider)
    {
        // Only ends the shot once; a second trigger or collision on water while shotEnded is set
        // does nothing.
        if (!shotEnded && (currentSurface == CourseSurface.Lake || currentSurface == CourseSurface.Water || currentSurface == CourseSurface.River))
        {
            // end the run here and hide the ball
            isLanded = true;
            positionLanded = transform.position;
            timeLanded = shotTimer;
            isInWaterHazard = true;
            shotEnded = true;
            activeCollider = collider;
            ToggleBallFrozen(true);
            // ShotEnd records positionEnded and raises onShotEnded before the ball is hidden, so
            // listeners still see the water entry point.
            ShotEnd();
            HideBall();
        }
    }

    /// <summary>
    /// Trigger event when entering a course surface
    /// </summary>
    /// <param name="collider"></param>
    private void OnTriggerEnter(Collider collider)
    {
        currentSurface = MatchCourseSurface(collider.gameObject);
        HandleWater(collider);
    }

    /// <summary>
    /// Handles collision into surfaces
    /// </summary>
    /// <param name="collision"></param>
    private void OnCollisionEnter(Collision collision)
    {
        currentSurface = MatchCourseSurface(collision.gameObject);
        HandleWater(collision.collider);

        // Apply restitution (bounce) the ball one time when it first hits the ground.
        if (!bounceApplied && currentSurface != CourseSurface.Unknown)
        {
            bounceApplied = true;
            ballPhysics.ApplyBouncePhysics(collision, currentSurface);
        }
    }

    /// <summary>
    /// Handles collision exit events for the ball.
    /// </summary>
    /// <param name="collision"></param>
    private void OnCollisionExit(Collision collision)
    {
        isGrounded = false;
    }

    /// <summary>
    /// Handles continuous collision contact events (e.g., resting on a surface).
    /// </summary>
    /// <param name="collision"></param>
    private void OnCollisionStay(Collision collision)
    {
        currentSurface = MatchCourseSurface(collision.gameObject);
        // Contacts before launch, such as resting on the tee, neither set isGrounded nor record a
        // landing.
        if (shotLaunched)
        {
            isGrounded = true;

            // The first contact after launch fixes positionLanded and timeLanded, which carry and
            // roll are measured from for the rest of the shot.
            if (!isLanded)
            {
                isLanded = true;
                positionLanded = transform.position;
                timeLanded = shotTimer;
                Debug.Log($"[BALL] Ball landed at {positionLanded} at {timeLanded} delta");
            }
        }
    }

    /// <summary>
    /// Calls functions to update ball state
    /// </summary>
    private void Update()
    {
        if (!shotLaunched) return;

        if (shotLaunched && !shotEnded)
        {
            trailPositions.Add(transform.position);
            DrawTrail();
        }

        if (shotEnded)
        {
            // Measured before shotTimer advances, so it lags the current frame's time by one
            // frame.
            timeAfterShot = shotTimer - shotEndTime;
        }

        shotTimer += Time.deltaTime;

        // Before landing, carry follows the ball's current position; once landed it is fixed at
        // the landing point.
        ballData.carry = Vector3.Distance(positionStarted, isLanded ? positionLanded : transform.position);
        ballData.total = Vector3.Distance(positionStarted, shotEnded ? positionEnded : transform.position);
        if (isLanded)
        {
            // Roll is only updated after landing and otherwise keeps its previous value, zero
            // after Reset.
            ballData.roll = Vector3.Distance(positionLanded, shotEnded ? positionEnded : transform.position);
        }
        ballData.lateral = CalculateLateralDistance(positionStarted, positionAimed, transform.position);

        float y = transform.position.y - positionStarted.y;
        if (y > ballData.height)
            ballData.height = y;

        float currentYValue = transform.position.y;
        // An unchanged height counts as descending, so a ball level at its apex is treated as
        // falling.
        verticalDirection = currentYValue > lastYValue ? 1 : -1f;
        lastYValue = currentYValue;


        Vector3 velocity = rb.linearVelocity;
        Vector3 flatVelocity = new Vector3(velocity.x, 0, velocity.z);

        // Keeps the steepest angle between velocity and the ground plane seen while falling before
        // the first contact; a velocity of 45 degrees below horizontal gives 45.
        if (verticalDirection < 0 && !isLanded)
        {
            float angle = Vector3.Angle(velocity, flatVelocity);
            descentAngle = Math.Max(angle, descentAngle);

        }
        timeSinceLastSample += Time.deltaTime;
        // Samples roughly every 0.25 s; the leftover time past the interval is dropped, so samples
        // drift slightly later than exact quarter seconds.
        if (timeSinceLastSample >= sampleInterval)
        {
            heightSamples.Add(y);
            lateralSamples.Add(ballData.lateral);
            distanceSamples.Add(ballData.total);
            timeSinceLastSample = 0f;
        }

        if (isLanded)
        {
            // endShotThreshold compares against spin magnitude in radians per second, not linear
            // speed.
            bool isSlow = rb.angularVelocity.magnitude < endShotThreshold;
            var timeAfterLanded = shotTimer - timeLanded;

            // The shot ends only after the ball has been in contact and spinning slowly, at least
            // two seconds after the first landing.
            if (isGrounded && !shotEnded && isSlow && timeAfterLanded > 2)
            {
                shotEnded = true;
                ToggleBallFrozen(true);

                ShotEnd();
            }
        }

        // Look up the ground height below the object position
        float? groundY = GroundUtils.GetGroundY(transform.position.x, transform.position.z, 1000);

        if (groundY.HasValue)
        {
            // Stores the ground height returned for this x and z, not a distance from the ball;
            // zero when no ground is found.
            distanceToGround = groundY.Value;
        }
        else
        {
            distanceToGround = 0f; // fallback, no ground
        }
    }

    /// <summary>
    /// Invokes ShotEnd event with shot data
    /// </summary>
    private void ShotEnd()
    {
        shotEndTime = shotTimer;
        positionEnded = transform.position;

        // Distance is straight-line in 3D, so any height difference between start and landing adds
        // to carry.
        float carry = Vector3.Distance(positionStarted, positionLanded);
        // The logged yard value converts metres using YardsInMeter.
        float carryYards = carry * ZENTAVEXUnitConversions.YardsInMeter;

        Debug.Log($"[BALL] carry: {carry} m, {carryYards} yd");

        onShotEnded?.Invoke(lastShotData, ballData);
    }

    /// <summary>
    /// Update ball trail
    /// </summary>
    private void DrawTrail()
    {
        trail.positionCount = trailPositions.Count;
        trail.SetPositions(trailPositions.ToArray());
    }

    /// <summary>
    /// Calculates lateral distance between points
    /// </summary>
    /// <param name="pointA"></param>
    /// <param name="pointB"></param>
    /// <param name="objectPosition"></param>
    /// <returns></returns>
    public static float CalculateLateralDistance(Vector3 pointA, Vector3 pointB, Vector3 objectPosition)
    {
        // Only the direction from pointA to pointB matters; if the two points coincide the
        // direction is zero and the result is always zero.
        Vector3 segmentDirection = (pointB - pointA).normalized;

        // Vector from A to the object
        Vector3 vectorToObject = objectPosition - pointA;
        // Calculate a perpendicular vector pointing "left" of the direction (right+)
        Vector3 leftVector = Vector3.Cross(segmentDirection, Vector3.up).normalized;

        // Signed distance: positive if to the right of the target line, negative if left
        float signedLateralDistance = -Vector3.Dot(vectorToObject, leftVector);

        return signedLateralDistance;
    }

    /// <summary>
    /// Hides the ball -- used when it enters a water hazard
    /// </summary>
    private void HideBall()
    {
        gameObject.GetComponent<MeshRenderer>().enabled = false;
    }

    /// <summary>
    /// shows the ball -- used to show a ball for the next shot
    /// </summary>
    private void ShowBall()
    {
        gameObject.GetComponent<MeshRenderer>().enabled = true;
    }

    /// <summary>
    /// Unity OnDrawGizmos helper, used to help visualize the ball's forward direction
    /// </summary>
    void OnDrawGizmos()
    {
        float depth = 1.5f;
        Gizmos.color = Color.yellow;

        // Origin of the line
        Vector3 start = transform.position;

        // End of the main forward vector
        Vector3 end = start + transform.forward * depth;

        // Draw the main vector
        Gizmos.DrawLine(start, end);

        // Create reversed directions for the V lines
        Quaternion forwardRotation = Quaternion.LookRotation(transform.forward);

        // Rotating forward by 150 degrees either way points back toward the origin, drawing the
        // two arrowhead strokes.
        Vector3 rightDir = forwardRotation * Quaternion.Euler(0, 150f, 0) * Vector3.forward;
        Vector3 leftDir = forwardRotation * Quaternion.Euler(0, -150f, 0) * Vector3.forward;

        Gizmos.DrawLine(end, end + rightDir * depth * 0.2f);
        Gizmos.DrawLine(end, end + leftDir * depth * 0.2f);
    }

    /// <summary>
    /// Match a course collision object's name to a course surface
    /// </summary>
    /// <param name="collisionGameObject"></param>
    /// <returns></returns>
    private string MatchCourseSurface(GameObject collisionGameObject)
    {
        // Walks the public fields of CourseSurface in declaration order and returns the first
        // whose value is a prefix of the lower-cased object name or its parent's name, so a
        // shorter value declared before a longer one that starts with it will always win.
        foreach (var field in typeof(CourseSurface).GetFields())
        {
            // The argument is ignored for static fields, so this only works while every
            // CourseSurface field is a static string; a non-string field would throw on the cast.
            string value = (string)field.GetValue("");

            // An empty value would prefix-match every name, so reaching one stops the scan and
            // reports Unknown; any field declared after it can never match.
            if (value == "")
            {
                return CourseSurface.Unknown;
            }

            // Values are compared against a lower-cased name, so a value holding upper-case
            // letters can never match.
            if (collisionGameObject.name.ToLower().StartsWith(value) || (collisionGameObject.transform.parent != null && collisionGameObject.transform.parent.gameObject.name.ToLower().StartsWith(value)))
            {
                return value;
            }
        }

        Debug.Log("Unable to match surface: " + collisionGameObject.name);

        return CourseSurface.Unknown;
    }
}


/// <summary>
/// Represents the aerodynamic properties of a golf ball.
/// Used to calculate drag and lift forces during simulated flight.
/// </summary>
[System.Serializable]
public class BallAerodynamics
{
    /// <summary>
    /// The speed and spin rate of the ball.
    /// </summary>
    public float ballSpeed;
    public float spinRate;

    /// <summary>
    /// The vertical angle at which the ball is launched, in degrees.
    /// </summary>
    public float launchAngle;

    /// <summary>
    /// Coefficient of lift (Cl), used to calculate the Magnus effect.
    /// </summary>
    public float magnusCoeff;

    /// <summary>
    /// Coefficient of drag (Cd), determines how much the ball resists motion through air.
    /// </summary>
    public float dragCoeff;

    public float spinDecayRate;

    /// <summary>
    /// Creates a new aerodynamic profile for a golf ball.
    /// </summary>
    /// <param name="speed">Ball speed</param>
    /// <param name="spin">Spin rate</param>
    /// <param name="angle">Launch angle in degrees</param>
    /// <param name="cl">Magnus coefficient (lift)</param>
    /// <param name="cd">Drag coefficient</param>
    /// <param name="sd">Spin decay rate</param>
    public BallAerodynamics(float speed, float spin, float angle, float cl, float cd, float sd)
    {
        ballSpeed = speed;
        spinRate = spin;
        launchAngle = angle;
        magnusCoeff = cl;
        dragCoeff = cd;
        spinDecayRate = sd;
    }
}
