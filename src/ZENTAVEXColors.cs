/// <summary>
/// Used for different colors in the UI, and other places in OpenGolfSim
/// </summary>
public static class ZENTAVEXColors {
    /// <summary>
    /// Alpha below 1 here and in LineColor leaves the background and lines partly see-through.
    /// </summary>
    public static readonly UnityEngine.Color BackgroundColor = new UnityEngine.Color(0.121f, 0.148f, 0.137f, 0.8f);
    public static readonly UnityEngine.Color ActiveColor = new UnityEngine.Color(0.075f,0.949f,0.573f,1f);
    public static readonly UnityEngine.Color LineColor = new UnityEngine.Color(0.267f, 0.325f, 0.306f, 0.8f);
    public static readonly UnityEngine.Color ButtonBackgroundColor = new UnityEngine.Color(0.243f, 0.278f, 0.271f, 1f);
    /// <summary>
    /// Darker than ButtonBackgroundColor in every channel; ButtonSelectedColor below is darker
    /// still, with slight transparency.
    /// </summary>
    public static readonly UnityEngine.Color ButtonHighlightColor = new UnityEngine.Color(0.121f, 0.16f, 0.15f, 1f);
    public static readonly UnityEngine.Color ButtonSelectedColor = new UnityEngine.Color(0.05f, 0.05f, 0.05f, 0.9f);
    /// <summary>
    /// Same RGB as BackgroundColor at a lower alpha (0.5 against 0.8).
    /// </summary>
    public static readonly UnityEngine.Color ButtonDisabledColor = new UnityEngine.Color(0.121f, 0.148f, 0.137f, 0.5f);
    /// <summary>
    /// Value text is pure opaque white, while labels use a lighter grey at 0.8.
    /// </summary>
    public static readonly UnityEngine.Color TextValueColor = new UnityEngine.Color(1f, 1f, 1f, 1f);
    public static readonly UnityEngine.Color TextLabelColor = new UnityEngine.Color(0.8f, 0.8f, 0.8f, 1f);
    public static readonly UnityEngine.Color TrailStart = new UnityEngine.Color(0.988f, 0.875f, 0.039f, 1f);
    public static readonly UnityEngine.Color TrailEnd = new UnityEngine.Color(1f, 0.34f, 0f, 1f);
    /// <summary>
    /// Alpha 0 makes the inactive target fully transparent whatever its RGB; the active yellow and
    /// the line reach an alpha of only 0.1.
    /// </summary>
    public static readonly UnityEngine.Color GreenTargetInactive = new UnityEngine.Color(1f, 1f, 1f, 0f);
    public static readonly UnityEngine.Color GreenTargetActive = new UnityEngine.Color(1f, 1f, 0f, 0.1f);
    public static readonly UnityEngine.Color GreenTargetLine = new UnityEngine.Color(1f, 1f, 1f, 0.1f);
}
