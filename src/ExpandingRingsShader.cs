/*
 * Colors three concentric target rings according to where a landed ball rests. Start clones one
 * loaded material per ring, sets its radii, line width and center, and appends it to the
 * renderer's material list. Update measures the ball's distance from centerPoint each frame and
 * switches each ring's base color between active and inactive. Recenter moves the logical center,
 * the parent object and every ring's shader center together, so the distance test and the drawn
 * rings stay matched.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Pairs one ring's radius band with the renderer slot and material it occupies.
/// </summary>
public class RingMaterial
{
    public float innerRadius;
    public float outerRadius;
    public int index;
    public Material material;
}

public class ReactiveTarget : MonoBehaviour
{
    public Vector3 centerPoint = new Vector3(0f, 0f, 0f);
    public float lineWidth = 0.03f;

    [HideInInspector] public BallObject golfBall;

    private Material sharedMaterial;
    private MeshRenderer meshRenderer;

    public GameObject parentObject;
    public Scene gameScene;

    // Per-ring material instances created in Start()
    public RingMaterial ring1Mat;
    public RingMaterial ring2Mat;
    public RingMaterial ring3Mat;

    void Start()
    {
        sharedMaterial = Resources.Load<Material>("Materials/ReactiveTarget");
        meshRenderer = GetComponent<MeshRenderer>();

        // The renderer must be found before any ring is created, because each creation appends to
        // its materials; without one, the rings stay null and Update and Recenter skip them.
        if (meshRenderer == null)
        {
            Debug.LogError("No MeshRenderer was found!");
            return;
        }

        // Arguments are (inner, outer). lineWidth and centerPoint are read only here, so later
        // edits to them do not reach these materials, except the center, which Recenter pushes.
        ring1Mat = CreateMaterialTarget(0f, 3f);
        ring2Mat = CreateMaterialTarget(3f, 6f);
        ring3Mat = CreateMaterialTarget(6f, 30f);
    }

    private int AppendNewMaterial(Material newMaterial)
    {
        List<Material> mats = new List<Material>(meshRenderer.materials);
        mats.Add(newMaterial);

        meshRenderer.materials = mats.ToArray();
        // Returns the slot of the material just added; a renderer that starts with one material
        // gives the rings slots 1, 2 and 3.
        return meshRenderer.materials.Length - 1;
    }

    private RingMaterial CreateMaterialTarget(float innerRadius, float outerRadius)
    {
        RingMaterial result = new RingMaterial
        {
            innerRadius = innerRadius,
            outerRadius = outerRadius
        };

        Material m = new Material(sharedMaterial);
        m.SetColor("_BaseColor", ZENTAVEXColors.GreenTargetInactive);
        m.SetColor("_LineColor", ZENTAVEXColors.GreenTargetLine);

        m.SetFloat("_LineWidth", lineWidth);
        m.SetFloat("_InnerRadius", innerRadius);
        m.SetFloat("_OuterRadius", outerRadius);

        m.SetVector("_CenterPosition", centerPoint);

        int index = AppendNewMaterial(m);

        result.index = index;
        // Keeps the reference the renderer returns for that slot rather than m, so Update's color
        // changes go to the material at the slot the renderer draws.
        result.material = meshRenderer.materials[index];

        return result;
    }

    void Update()
    {
        if (golfBall == null) return;

        // Full 3D distance, so a height difference from centerPoint also counts.
        float distance = Vector3.Distance(
            golfBall.gameObject.transform.position,
            centerPoint
        );

        bool landedOnGreen =
            golfBall.isLanded &&
            golfBall.currentSurface == CourseSurface.Green;

        if (ring1Mat != null)
        {
            // Ring 1 has no lower bound, so it covers 0 to 3. A ball at exactly 3 lights ring 1
            // only, at 3.01 ring 2, and beyond 30 no ring lights.
            bool ring1Active = landedOnGreen && distance <= ring1Mat.outerRadius;
            ring1Mat.material.SetColor(
                "_BaseColor",
                ring1Active ? ZENTAVEXColors.GreenTargetActive : ZENTAVEXColors.GreenTargetInactive
            );
        }

        if (ring2Mat != null)
        {
            bool ring2Active =
                landedOnGreen &&
                distance > ring2Mat.innerRadius &&
                distance <= ring2Mat.outerRadius;

            ring2Mat.material.SetColor(
                "_BaseColor",
                ring2Active ? ZENTAVEXColors.GreenTargetActive : ZENTAVEXColors.GreenTargetInactive
            );
        }

        if (ring3Mat != null)
        {
            bool ring3Active =
                landedOnGreen &&
                distance > ring3Mat.innerRadius &&
                distance <= ring3Mat.outerRadius;

            ring3Mat.material.SetColor(
                "_BaseColor",
                ring3Active ? ZENTAVEXColors.GreenTargetActive : ZENTAVEXColors.GreenTargetInactive
            );
        }
    }
    
    public void Recenter(Vector3 newCenterPoint)
    {
        // Update logical center
        centerPoint = newCenterPoint;

        // Move the parent object
        if (parentObject != null)
        {
            parentObject.transform.position = newCenterPoint;
        }

        // Update all shader center positions
        if (ring1Mat != null)
            ring1Mat.material.SetVector("_CenterPosition", centerPoint);

        if (ring2Mat != null)
            ring2Mat.material.SetVector("_CenterPosition", centerPoint);

        if (ring3Mat != null)
            ring3Mat.material.SetVector("_CenterPosition", centerPoint);
    }
    
}
