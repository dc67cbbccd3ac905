/*
 * Plays whole shots and rounds over the IPC path. Each test builds a Host, sets up a mode from a
 * bundle and sends shots as JSON, then checks the result message, the ball, the mode's state and
 * the labels shown. The four fixed shots differ in speed, vertical launch angle, spin and spin
 * axis; Drive and Slice differ only in axis, and that alone puts Slice into the water on
 * course.bundle.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;

// Jobs 5-9: shots and the three game modes, played over IPC.
public class PlayJobTests
{
    static readonly string Drive = Host.ShotJson(150, 11, spin: 2500, axis: 1.2f);
    static readonly string Slice = Host.ShotJson(150, 11, spin: 2500, axis: 5.2f);
    static readonly string Wedge = Host.ShotJson(55, 23, spin: 8000);
    static readonly string Approach = Host.ShotJson(100, 18, spin: 5000);

    /// <summary>
    /// Turns each score-card row into its labels' texts joined by single spaces, in row order, so a
    /// whole row is compared as one string.
    /// </summary>
    static string[] ScoreRows(Host host) =>
        host.game.uiScoreCard.GetComponent<UIDocument>().rootVisualElement.Query<VisualElement>(className: "scoreRow").ToList()
            .Select(row => string.Join(" ", row.Query<Label>().ToList().Select(l => l.text))).ToArray();

    [Fact]
    public void AShotFliesLandsRollsAndIsReported()
    {
        using var host = new Host();
        // A shot sent before any setup is ignored, and the ball stays unlaunched.
        host.Send("shot", "shot", Drive);
        StandIn.Run(1);
        Assert.False(host.game.golfBall.shotLaunched);
        host.Setup(GameModes.Range, "range.bundle", "metric");
        var result = host.Shoot(Drive);
        var data = result.data;
        // Carry is in metres; times yards per metre it must fall between 200 and 270 yards.
        Assert.InRange(data.carry * ZENTAVEXUnitConversions.YardsInMeter, 200, 270);
        Assert.True(data.roll > 1 && data.height > 10 && data.lateral > 1);
        // Total and carry must equal the straight-line distances from start to rest and from start
        // to landing, to two decimal places.
        Assert.Equal(data.total, Vector3.Distance(result.startPosition, result.endPosition), 2);
        Assert.Equal(data.carry, Vector3.Distance(result.startPosition, result.landPosition), 2);
        Assert.True(result.heightSamples.Length > 20 && result.distanceSamples.Last() > 200);
        Assert.Equal((150f, 1.2f, "p1", "DR"), (result.shot.ballSpeed, result.shot.spinAxis, result.playerId, result.club.id));
        var shown = new[] { "ballSpeedValue", "spinValue", "axisValue", "vlaValue", "hlaValue", "carryValue", "ballSpeedUnit" }.Select(host.Text);
        // The speed goes in as 150 and shows as 67 in m/s: 150 × 0.44704 = 67.06, shown as a whole
        // number.
        Assert.Equal(new[] { "67", "2500", "1.2", "11.0", "0.0", data.carry.ToString("F1"), "m/s" }, shown);
    }

    [Fact]
    public void RangePracticeCountsShotsAndMovesTheAimWithTheClub()
    {
        using var host = new Host();
        host.Setup(GameModes.Range, "range.bundle");
        host.Shoot(Wedge);
        Assert.Equal("1", host.Text("activePlayerScore"));
        // After the shot the ball is back at the tee for the next one.
        Assert.Equal(new Vector3(0, 0.03f, 0), host.game.golfBall.transform.position);
        // Command 5 with state 2 moves to the 7I, and the aim stick follows to z = 140.
        host.Send("control", "control", "{\"command\":5,\"state\":2}");
        Assert.Contains("\"id\":\"7I\"", host.Next("player"));
        Assert.Equal(new Vector3(0, 0.03f, 140), host.game.aimStick.transform.position);
    }

    [Fact]
    public void RangeGameScoresGreensTakesTurnsAndEndsWithTheScoreCard()
    {
        using var host = new Host();
        host.Setup(GameModes.RangeGame, "range.bundle", players: 2, extra: ",\"shotsPerRound\":1");
        var mode = host.game.activeGameMode;
        Assert.Equal("SHOT 1 / 1", host.Text("shotCounter"));
        host.Send("shot", "shot", Wedge);
        host.Next("result");
        // One frame after the result lets the points label update.
        StandIn.Frame();
        int points = int.Parse(host.Text("pointsText"));
        Assert.InRange(points, 1, 150);
        host.Next("player");
        // The turn passes to Player 2 while the hole stays at 1.
        Assert.Equal(("Player 2", 1), (host.Text("activePlayerName"), mode.currentHole));
        // A slow, steep shot with no spin scores nothing; once both players have shot, the hole
        // becomes 2 and the target moves to (0, 0, 80).
        host.Shoot(Host.ShotJson(40, 60));
        Assert.Equal((2, new Vector3(0, 0, 80)), (mode.currentHole, mode.currentHolePosition));
        // Six shots in all, one per player on each of three holes, end the round; each row is the
        // name, three hole scores and the total.
        for (int shot = 0; shot < 4; shot++) host.Shoot(Host.ShotJson(40, 60));
        Assert.True(Host.Shown(host.game.uiScoreCard.GetComponent<UIDocument>().rootVisualElement.Q("scoreCard")));
        Assert.Equal(new[] { $"Player 1 {points} 0 0 {points}", "Player 2 0 0 0 0" }, ScoreRows(host));
    }

    [Fact]
    public void CourseRoundCountsStrokesAndPuttsAndPlaysBothHoles()
    {
        using var host = new Host();
        host.Setup(GameModes.Course, "course.bundle", players: 2);
        var mode = host.game.activeGameMode;
        // On the tee the aim stick points at z = 230.
        Assert.Equal(new Vector3(0, 0, 230), host.game.aimStick.transform.position);
        host.Shoot(Drive);
        Assert.Equal(("Player 1", "7I"), (host.Text("activePlayerName"), host.Text("activePlayerClubLabel")));
        // After the drive Player 1 keeps the turn with the 7I, aiming at the pin at z = 380.
        Assert.Equal(new Vector3(0, 0, 380), host.game.aimStick.transform.position);
        host.Shoot(Approach);
        var p1 = mode.playerList[0];
        Assert.Equal("green", p1.currentSurface);
        // The approach reaches the green and the putts are added at once, so hole one ends in 3 to
        // 5 strokes and the turn passes to Player 2.
        Assert.InRange(p1.scorecard[0], 3, 5);
        Assert.Equal(("Player 2", "DR"), (host.Text("activePlayerName"), host.Text("activePlayerClubLabel")));
        host.Shoot(Drive);
        host.Shoot(Approach);
        // After Player 2 finishes, hole 2 starts with the ball on its tee at (100, 0.06, 0).
        Assert.Equal((2, new Vector3(100, 0.06f, 0)), (mode.currentHole, host.game.golfBall.transform.position));
        host.Shoot(Approach);
        var p2 = mode.GetActivePlayer();
        Assert.Equal(Host.ToPar(p2.runningScore), host.Text("activePlayerScore"));
        host.Shoot(Approach);
        Assert.True(Host.Shown(host.game.uiScoreCard.GetComponent<UIDocument>().rootVisualElement.Q("scoreCard")));
        Assert.Equal($"Player 1 {p1.scorecard[0]} {p1.scorecard[1]} {p1.score} {Host.ToPar(p1.runningScore)}", ScoreRows(host)[0]);
        // The running score is strokes minus par, summed over holes with par 4 and then 3; for
        // example 5 and 3 strokes give +1.
        Assert.Equal(p1.scorecard[0] - 4 + p1.scorecard[1] - 3, p1.runningScore);
    }

    [Fact]
    public void WaterHazardOffersMulliganReHitAndDrop()
    {
        using var host = new Host();
        host.Setup(GameModes.Course, "course.bundle");
        var player = host.game.activeGameMode.playerList[0];
        var dialog = host.game.uiHazardDialog.GetComponent<UIDocument>().rootVisualElement.Q("hazardDialog");
        void IntoWater()
        {
            host.Send("shot", "shot", Slice);
            host.Next("result");
            StandIn.Frame();
            Assert.True(host.game.golfBall.isInWaterHazard && Host.Shown(dialog));
            // In the water the ball is hidden and the hazard dialog is shown.
            Assert.False(host.game.golfBall.GetComponent<MeshRenderer>().enabled);
        }
        IntoWater();
        // The M key takes a mulligan: the stroke is undone, so the score is 0 and the ball is back
        // on the tee.
        StandIn.PressKey(Key.M);
        host.Next("player");
        Assert.Equal((0, new Vector3(0, 0.06f, 0)), (player.score, player.currentPosition));
        Assert.False(Host.Shown(dialog));
        IntoWater();
        // Command 7 with state 0 re-hits from the tee but keeps the stroke, so the score becomes
        // 1.
        host.Send("control", "control", "{\"command\":7,\"state\":0}");
        host.Next("player");
        Assert.Equal((1, new Vector3(0, 0.06f, 0)), (player.score, player.currentPosition));
        IntoWater();
        var entry = host.game.golfBall.positionLanded;
        // A drop counts the third water shot's stroke, so the score becomes 2.
        StandIn.Click(host.game.uiHazardDialog.dropButton);
        Assert.False(Host.Shown(dialog));
        Assert.Equal(2, player.score);
        Vector2 Flat(Vector3 v) => new Vector2(v.x, v.z);
        var pin = new Vector2(0, 380);
        // The drop point must be no nearer the pin than where the ball entered the water, and 3 to
        // 12 m from that point.
        Assert.True(Vector2.Distance(Flat(player.currentPosition), pin) >= Vector2.Distance(Flat(entry), pin));
        Assert.InRange(Vector2.Distance(Flat(player.currentPosition), Flat(entry)), 3, 12);
        Physics.Raycast(player.currentPosition + new Vector3(0.1f, 1, 0), Vector3.down, out var hit, 5);
        // The surface under the drop is read from the hit collider's name and must start with
        // fairway or rough.
        Assert.Matches("^(fairway|rough)", hit.collider.name);
    }
}
