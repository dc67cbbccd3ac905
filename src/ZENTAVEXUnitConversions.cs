/// <summary>
/// Useful unit conversions
/// </summary>
public static class ZENTAVEXUnitConversions {
    /// <summary>
    /// Multiplying a length in meters by these gives yards or feet respectively.
    /// </summary>
    public static readonly float YardsInMeter = 1.09361f;
    public static readonly float FeetInMeter = 3.28084f;
    public static readonly float milesPerHourToMeters = 0.44704f;
}
