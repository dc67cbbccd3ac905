using UnityEngine;

/// <summary>
/// The range's start and aim points, found in the loaded range scene.
/// </summary>
public class ZENTAVEXRangeData : MonoBehaviour
{
    public Vector3 startPosition;
    public Vector3 aimPosition;
}
