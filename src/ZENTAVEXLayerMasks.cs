/// <summary>
/// Masks that define which objects all other objects should interact with
/// </summary>
public static class ZENTAVEXLayerMasks {
    /// <summary>
    /// Bit masks, not layer indices: 1 &lt;&lt; 8 is 256, which selects layer 8 only.
    /// </summary>
    public static readonly uint DecalLayer = 1 << 8;
    public static readonly uint GameOnlyLayer = 1 << 9;
}
