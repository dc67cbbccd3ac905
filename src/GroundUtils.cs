using UnityEngine;

public static class GroundUtils
{
    /// <summary>
    /// Returns the 'y' coordinate of the first ground hit at (x, z).
    /// If nothing is hit, returns null.
    /// </summary>
    public static float? GetGroundY(float x, float z, float rayHeight = 1000f)
    {
        // ~4 skips layer 2 (Ignore Raycast) and accepts every other layer.
        LayerMask hitLayer = ~4; // change layers to ignore     

        // Start the ray high above at rayHeight, 
        // and cast straight down. Adjust as needed.
        Vector3 origin = new Vector3(x, rayHeight, z);
        Ray ray = new Ray(origin, Vector3.down);

        RaycastHit hit;
        // Shoot the ray from y=rayHeight down to -infinity (effectively).
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, hitLayer))
        {
            // We found ground, return its point's Y
            return hit.point.y;
        }

        // No ground found
        return null;
    }
}
