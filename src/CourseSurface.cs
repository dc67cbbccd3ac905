/*
 * Holds the fixed string keys that name each kind of course surface, such as fairway, sand, water
 * and out of bounds, so other code can compare surface names against one shared set of values.
 */
using UnityEngine;
using UnityEngine.Events;

public static class CourseSurface {
    public static readonly string Fairway = "fairway";
    public static readonly string FirstCut = "first_cut";
    public static readonly string Rough = "rough";
    public static readonly string Water = "water";
    public static readonly string River = "river";
    public static readonly string Fringe = "fringe";
    public static readonly string Green = "green";
    public static readonly string Tee = "tee";
    public static readonly string Sand = "sand";
    public static readonly string Concrete = "concrete";
    /// <summary>
    /// The out-of-bounds key is the short form "ob", not the spelled-out name.
    /// </summary>
    public static readonly string OutOfBounds = "ob";
    public static readonly string Hole = "hole";
    public static readonly string FlagStick = "flagstick";
    public static readonly string Unknown = "unknown";
    public static readonly string Lake = "lake";
}
