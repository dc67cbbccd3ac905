using UnityEngine;

public class MapCamera : MonoBehaviour
{
    public Vector3 holePos;
    public Vector3 startPos;

    public RenderTexture renderTexture;
    public Camera cam;

    public float bottomMargin = 0.12f;
    public float topMargin = 0.12f;
    public float extraPadding = 2f;

    void Awake()
    {
        cam = GetComponent<Camera>();
        if (cam == null) cam = gameObject.AddComponent<Camera>();

        cam.orthographic = true;

        // Ensures diagonal ordering follows camera axis
        cam.transparencySortMode = TransparencySortMode.CustomAxis;
        cam.transparencySortAxis = new Vector3(0, 1, 0); // top-down → sort by Y

        renderTexture = new RenderTexture(173, 300, 24);
        renderTexture.Create();

        cam.targetTexture = renderTexture;
    }

    void LateUpdate()
    {
        Vector3 dir = holePos - startPos;
        // Flattened so a height gap between tee and pin doesn't skew the yaw or the framed
        // distance.
        dir.y = 0f;

        Vector3 midPoint = (startPos + holePos) * 0.5f;

        // Required to look straight-down the hole line
        float angle = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(90f, angle, 0f);

        // High camera height
        float height = midPoint.y + 120f;
        transform.position = new Vector3(midPoint.x, height, midPoint.z);

        // Compute orthographicSize so endpoints sit correctly with margins
        float distance = dir.magnitude;
        // Margins are fractions of view height. With 0.12 each, a distance of 380 gives v = 500
        // and a size of 252. Margins that sum to 1 or more divide by zero or flip the sign.
        float v = distance / (1f - topMargin - bottomMargin);
        cam.orthographicSize = v * 0.5f + extraPadding;
    }
}
