using UnityEngine;

/// <summary>
/// The golf ball's own physics on top of the engine's: drag, Magnus lift and spin decay in flight,
/// the first landing's response by course surface, and rolling resistance until the ball stops.
/// </summary>
public class BallPhysics : MonoBehaviour
{
    // A ball by the Rules of Golf: 45.93 g, 42.67 mm across.
    private const float BallMass = 0.04593f;
    private const float BallRadius = 0.021335f;
    private const float SeaLevelAirDensity = 1.225f;
    private const float RpmToRadiansPerSecond = 2f * Mathf.PI / 60f;
    // Share of the spin lost per second of flight.
    private const float SpinDecayRate = 0.02f;
    // The part of the rolling slowdown that grows with speed, per second.
    private const float GrassDragPerSecond = 0.2f;

    private float airDensity = SeaLevelAirDensity;
    private BallAerodynamics aerodynamics;
    private bool inFlight;
    private bool isGrounded;

    private Rigidbody rb;
    private BallObject ball;
    private float radius = BallRadius;
    // Direction of the ball's angular velocity in flight: Magnus lift is along Cross(spinDirection, velocity).
    private Vector3 spinDirection;

    /// <summary>
    /// Finds the ball's body and collider and gives the body the ball's mass.
    /// </summary>
    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody>();
        }
        rb.mass = BallMass;
        // The engine caps spin at 7 rad/s unless told otherwise; a wedge spins near 1000 rad/s.
        rb.maxAngularVelocity = 2000f;
        ball = GetComponent<BallObject>();
        SphereCollider sphere = GetComponent<SphereCollider>();
        if (sphere != null)
        {
            Vector3 scale = transform.lossyScale;
            radius = sphere.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
        }
    }

    /// <summary>
    /// Sets the air density for the shots that follow from the elevation above sea level, in metres
    /// (International Standard Atmosphere: 1.225 kg/m³ at sea level, about 1.05 at 1600 m).
    /// </summary>
    /// <param name="elevation">Metres above sea level</param>
    public void UpdatePhysics(float elevation)
    {
        airDensity = SeaLevelAirDensity * Mathf.Pow(Mathf.Max(1f - 2.25577e-5f * elevation, 0f), 4.25588f);
    }

    /// <summary>
    /// Launches the ball along its facing, raised by the vertical angle and turned by the
    /// horizontal one, spinning about an axis tilted by spinAxis, and starts the flight.
    /// </summary>
    /// <param name="ballSpeed">Metres per second</param>
    /// <param name="verticalLaunchAngle">Degrees above the horizon</param>
    /// <param name="horizontalLaunchAngle">Degrees, + right</param>
    /// <param name="spinSpeed">Revolutions per minute</param>
    /// <param name="spinAxis">Degrees, + tilts the axis right so the ball curves right</param>
    public void ApplyInitialShotForce(float ballSpeed, float verticalLaunchAngle, float horizontalLaunchAngle, float spinSpeed, float spinAxis)
    {
        Vector3 facing = transform.forward;
        facing.y = 0f;
        facing = facing.sqrMagnitude > 1e-6f ? facing.normalized : Vector3.forward;
        Vector3 aim = Quaternion.AngleAxis(horizontalLaunchAngle, Vector3.up) * facing;
        Vector3 right = Vector3.Cross(Vector3.up, aim);
        float elevationAngle = verticalLaunchAngle * Mathf.Deg2Rad;
        Vector3 direction = aim * Mathf.Cos(elevationAngle) + Vector3.up * Mathf.Sin(elevationAngle);

        // Pure backspin turns about the left of the aim; tilting that axis up turns the lift to the right.
        float tilt = spinAxis * Mathf.Deg2Rad;
        spinDirection = Vector3.up * Mathf.Sin(tilt) - right * Mathf.Cos(tilt);

        float spinFactor = SpinFactor(ballSpeed, spinSpeed);
        aerodynamics = new BallAerodynamics(ballSpeed, spinSpeed, verticalLaunchAngle, LiftCoefficient(spinFactor), DragCoefficient(spinFactor), SpinDecayRate);

        inFlight = true;
        isGrounded = false;
        rb.mass = BallMass;
        rb.linearVelocity = direction * ballSpeed;
        rb.angularVelocity = spinDirection * (spinSpeed * RpmToRadiansPerSecond);
    }

    /// <summary>
    /// Shapes the first landing by surface, after the engine's own bounce: greens and fringes take
    /// pace and check with backspin, fairways keep more run, rough and sand stop the ball sooner;
    /// concrete and unknown surfaces keep the engine's bounce.
    /// </summary>
    /// <param name="collision">The first contact with the ground</param>
    /// <param name="surface">A CourseSurface value</param>
    public void ApplyBouncePhysics(Collision collision, string surface)
    {
        Land();

        // Kept share of the run along the ground and of the rebound, and the speed (m/s) each
        // 1000 rpm of backspin takes off the run.
        float keepRun, keepRebound, checkPer1000Rpm;
        if (surface == CourseSurface.Green) { keepRun = 0.4f; keepRebound = 0.3f; checkPer1000Rpm = 0.5f; }
        else if (surface == CourseSurface.Fringe) { keepRun = 0.45f; keepRebound = 0.35f; checkPer1000Rpm = 0.4f; }
        else if (surface == CourseSurface.Fairway || surface == CourseSurface.Tee) { keepRun = 0.5f; keepRebound = 0.5f; checkPer1000Rpm = 0.1f; }
        else if (surface == CourseSurface.FirstCut) { keepRun = 0.4f; keepRebound = 0.4f; checkPer1000Rpm = 0.05f; }
        else if (surface == CourseSurface.Rough) { keepRun = 0.25f; keepRebound = 0.25f; checkPer1000Rpm = 0f; }
        else if (surface == CourseSurface.Sand) { keepRun = 0.05f; keepRebound = 0f; checkPer1000Rpm = 0f; }
        else return;

        Vector3 normal = collision.contactCount > 0 ? collision.GetContact(0).normal : Vector3.up;
        Vector3 velocity = rb.linearVelocity;
        Vector3 rebound = normal * Mathf.Max(Vector3.Dot(velocity, normal), 0f);
        Vector3 run = velocity - normal * Vector3.Dot(velocity, normal);

        // Backspin turns about the run's left, Cross(run, normal).
        float backspin = aerodynamics != null ? aerodynamics.spinRate * Vector3.Dot(spinDirection, Vector3.Cross(run, normal).normalized) : 0f;
        float runSpeed = Mathf.Max(run.magnitude * keepRun - Mathf.Max(backspin, 0f) / 1000f * checkPer1000Rpm, 0f);
        run = run.normalized * runSpeed;

        rb.linearVelocity = run + rebound * keepRebound;
        // Leaves the ball rolling at its new speed, so the engine's friction doesn't undo the check.
        rb.angularVelocity = Vector3.Cross(normal, run) / radius;
    }

    /// <summary>
    /// Flight forces while the ball is in the air, rolling resistance once it is on the ground.
    /// </summary>
    private void FixedUpdate()
    {
        if (rb == null || rb.isKinematic || aerodynamics == null) return;
        if (inFlight)
        {
            ApplyAerodynamics();
        }
        else if (isGrounded)
        {
            ApplyRollingResistance();
        }
    }

    /// <summary>
    /// Drag against the velocity and Magnus lift across velocity and spin axis, ½ρAv²·C each,
    /// with the spin decaying as the flight goes on.
    /// </summary>
    private void ApplyAerodynamics()
    {
        float dt = Time.fixedDeltaTime;
        aerodynamics.spinRate *= Mathf.Exp(-aerodynamics.spinDecayRate * dt);
        float spin = aerodynamics.spinRate * RpmToRadiansPerSecond;
        rb.angularVelocity = spinDirection * spin;

        Vector3 velocity = rb.linearVelocity;
        float speed = velocity.magnitude;
        if (speed < 0.1f) return;
        Vector3 heading = velocity / speed;
        float spinFactor = SpinFactor(speed, aerodynamics.spinRate);
        aerodynamics.ballSpeed = speed;
        aerodynamics.dragCoeff = DragCoefficient(spinFactor);
        aerodynamics.magnusCoeff = LiftCoefficient(spinFactor);

        // ½ρAv²: the force scale of both drag and lift.
        float airForce = 0.5f * airDensity * Mathf.PI * BallRadius * BallRadius * speed * speed;
        Vector3 drag = -heading * (airForce * aerodynamics.dragCoeff);
        Vector3 lift = Vector3.Cross(spinDirection, heading) * (airForce * aerodynamics.magnusCoeff);
        rb.AddForce(drag + lift, ForceMode.Force);
    }

    /// <summary>
    /// Slows the ball along the ground by the surface's rolling resistance, spin with it so it keeps
    /// rolling, and stops it once it would come to rest within the step.
    /// </summary>
    private void ApplyRollingResistance()
    {
        string surface = ball.currentSurface;
        Vector3 velocity = rb.linearVelocity;
        Vector3 run = new Vector3(velocity.x, 0f, velocity.z);
        float speed = run.magnitude;
        float slowdown = (RollingResistance(surface) + GrassDragPerSecond * speed) * Time.fixedDeltaTime;
        if (speed <= slowdown)
        {
            rb.linearVelocity = new Vector3(0f, velocity.y, 0f);
            rb.angularVelocity = Vector3.zero;
            return;
        }
        float keep = (speed - slowdown) / speed;
        rb.linearVelocity = new Vector3(velocity.x * keep, velocity.y, velocity.z * keep);
        rb.angularVelocity *= keep;
    }

    /// <summary>
    /// The steady part of the rolling slowdown by surface, in m/s²: with the grass drag a green
    /// rolls a ball from 1.83 m/s about 3 m (stimp 10); longer grass and sand stop it sooner.
    /// </summary>
    /// <param name="surface">A CourseSurface value</param>
    /// <returns>Deceleration in m/s²</returns>
    private static float RollingResistance(string surface)
    {
        if (surface == CourseSurface.Green) return 0.33f;
        if (surface == CourseSurface.Fringe) return 0.7f;
        if (surface == CourseSurface.Fairway || surface == CourseSurface.Tee) return 1f;
        if (surface == CourseSurface.FirstCut) return 1.8f;
        if (surface == CourseSurface.Rough) return 3.5f;
        if (surface == CourseSurface.Sand) return 6f;
        if (surface == CourseSurface.Concrete) return 0.6f;
        return 1f;
    }

    /// <summary>
    /// The spin factor S = ωr / v, the ball's surface speed from spin over its speed.
    /// </summary>
    /// <param name="speed">Metres per second</param>
    /// <param name="spinRpm">Revolutions per minute</param>
    /// <returns>The spin factor</returns>
    private static float SpinFactor(float speed, float spinRpm)
    {
        return speed > 0.1f ? Mathf.Abs(spinRpm) * RpmToRadiansPerSecond * BallRadius / speed : 0f;
    }

    /// <summary>
    /// Lift coefficient from the spin factor: Cl = S / (0.4 + 1.75S), about 0.17 at S = 0.1 and 0.3
    /// at S = 0.3 as in wind tunnel data (Bearman and Harvey 1976), levelling off beyond; with the
    /// drag below it gives about the tour launch monitor averages' carries and apexes.
    /// </summary>
    /// <param name="spinFactor">S = ωr / v</param>
    /// <returns>Cl</returns>
    private static float LiftCoefficient(float spinFactor)
    {
        return spinFactor / (0.4f + 1.75f * spinFactor);
    }

    /// <summary>
    /// Drag coefficient of the dimpled ball past its drag crisis, rising with the spin factor:
    /// Cd = 0.24 + 0.2 S.
    /// </summary>
    /// <param name="spinFactor">S = ωr / v</param>
    /// <returns>Cd</returns>
    private static float DragCoefficient(float spinFactor)
    {
        return 0.24f + 0.2f * spinFactor;
    }

    /// <summary>
    /// Ends the flight at the first contact with the ground.
    /// </summary>
    private void Land()
    {
        inFlight = false;
        isGrounded = true;
    }

    /// <summary>
    /// Unity OnCollisionEnter event: the flight ends at the first contact.
    /// </summary>
    /// <param name="collision"></param>
    private void OnCollisionEnter(Collision collision)
    {
        if (aerodynamics != null)
        {
            Land();
        }
    }

    /// <summary>
    /// Unity OnCollisionStay event
    /// </summary>
    /// <param name="collision"></param>
    private void OnCollisionStay(Collision collision)
    {
        isGrounded = true;
    }

    /// <summary>
    /// Unity OnCollisionExit event
    /// </summary>
    /// <param name="collision"></param>
    private void OnCollisionExit(Collision collision)
    {
        isGrounded = false;
    }
}
