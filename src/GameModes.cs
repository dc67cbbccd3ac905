/// <summary>
/// The setup's gameMode number: Range 0, RangeGame 1, Course 2.
/// </summary>
public enum GameModes {
    Range,
    RangeGame,
    Course
}
