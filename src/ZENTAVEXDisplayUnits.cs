/// <summary>
/// The units the panel shows; the setup sends them as "imperial" or "metric".
/// </summary>
public enum ZENTAVEXDisplayUnits {
    Imperial,
    Metric
}
