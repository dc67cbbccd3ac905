using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A course's holes, found in the loaded course scene.
/// </summary>
public class ZENTAVEXCourseData : MonoBehaviour
{
    public List<ZENTAVEXCourseDataHole> holes = new List<ZENTAVEXCourseDataHole>();
}

[System.Serializable]
public class ZENTAVEXCourseDataHole
{
    public Vector3 teeLocalPosition;
    public Vector3 holeLocalPosition;
    public Vector3 aimLocalPosition;
    public bool hasAimPoint;
    public int par;
}
