/*
 * Checks the rules the jobs rest on, calling GameModeBase directly and also using set-up Host
 * games: club choice and stepping, putts added when a shot ends on the green, turn and hole order,
 * the single mulligan, range-game points, pointer swipes and the ball's flight. EndShot and Fly
 * set ball state by hand, so each rule can be reached without playing a full shot.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// The rules the jobs rest on: club choice, course scoring and turns, mulligans, range-game points,
// swipes and the ball's flight.
public class RuleTests
{
    /// <summary>
    /// Four clubs, longest first, with the putter's distance at 0.
    /// </summary>
    static Club[] Clubs() => new[] { ("DR", 210), ("7I", 140), ("PW", 60), ("PT", 0) }
        .Select(c => new Club { id = c.Item1, name = c.Item1, distance = c.Item2 }).ToArray();

    [Fact]
    public void ClubIsPickedByDistanceWithTheDriverOnlyOffTheTeeAndThePutterOnTheGreen()
    {
        var mode = new GameModeBase(GameModes.Course, null) { currentAimPosition = new Vector3(0, 0, 200) };
        mode.AddPlayer("Ann", "a", Clubs());
        var player = mode.GetActivePlayer();
        // With no stroke yet on hole 1 the driver may be picked for a 200 m aim.
        mode.SelectClubByDistance();
        Assert.Equal("DR", player.clubs[player.currentClub].id);
        // After one stroke the driver is excluded, so 200 m picks the longest other club, the 7I
        // at 140.
        player.scorecard[0] = 1;
        mode.SelectClubByDistance();
        Assert.Equal("7I", player.clubs[player.currentClub].id);
        // A 1 m aim picks the shortest club that is not a putter.
        mode.currentAimPosition = new Vector3(0, 0, 1);
        mode.SelectClubByDistance();
        Assert.Equal("PW", player.clubs[player.currentClub].id);
        player.currentSurface = CourseSurface.Green;
        mode.SelectClubByDistance();
        // On the green the putter is picked only when putting is enabled.
        Assert.Equal("PW", player.clubs[player.currentClub].id);
        mode.puttingEnabled = true;
        mode.SelectClubByDistance();
        Assert.Equal("PT", player.clubs[player.currentClub].id);
    }

    [Fact]
    public void ClubUpAndDownStayWithinTheClubs()
    {
        var mode = new GameModeBase(GameModes.Course, null);
        mode.AddPlayer("Ann", "a", Clubs());
        int changes = 0;
        mode.onPlayerChanged += () => changes++;
        // ClubUp at index 0 stays at 0 and five ClubDowns stop at 3, yet each call fires
        // onPlayerChanged: 1 + 5 = 6.
        mode.ClubUp();
        Assert.Equal(0, mode.GetActivePlayer().currentClub);
        for (int i = 0; i < 5; i++) mode.ClubDown();
        Assert.Equal((3, 6), (mode.GetActivePlayer().currentClub, changes));
    }

    static Host CourseGame(int players = 1)
    {
        var host = new Host();
        host.Setup(GameModes.Course, "course.bundle", players: players);
        return host;
    }

    /// <summary>Ends a shot with the ball at rest there, as the ball reports it.</summary>
    static bool EndShot(Host host, Vector3 position, string surface, bool holed = false)
    {
        var ball = host.game.golfBall;
        ball.UpdatePosition(position);
        (ball.currentSurface, ball.isLanded, ball.isInHole) = (surface, true, holed);
        // OnShotComplete is called directly, and the tests expect true when the shot ends on the
        // green, which finishes the hole.
        return host.game.activeGameMode.OnShotComplete();
    }

    [Theory]
    [InlineData(1f, false, 1)]
    [InlineData(4.5f, false, 2)]
    [InlineData(7f, false, 3)]
    [InlineData(0f, true, 0)]
    public void GreenShotsFinishTheHoleWithPuttsByDistance(float distance, bool holed, int putts)
    {
        using var host = CourseGame();
        var player = host.game.activeGameMode.GetActivePlayer();
        Assert.True(EndShot(host, new Vector3(0, 0, 380 - distance), CourseSurface.Green, holed));
        // The pin is at (0, 0, 380). For example, 4.5 m away adds 2 putts: hole score 1 + 2 = 3,
        // total 3, hole 1 finished, running 3 - 4 = -1.
        Assert.Equal((1 + putts, 1 + putts, 1, 1 + putts - 4), (player.scorecard[0], player.score, player.holesFinished[0], player.runningScore));
        StandIn.Frame();
        Assert.Equal(Host.ToPar(player.runningScore), host.Text("activePlayerScore"));
    }

    [Fact]
    public void PlayersTakeTurnsByHoleAndTheRoundEndsAfterTheLastHole()
    {
        using var host = CourseGame(2);
        var mode = host.game.activeGameMode;
        int rounds = 0;
        mode.onRoundFinished += () => rounds++;
        void Next() => mode.OnSetupNextShot();
        EndShot(host, new Vector3(0, 0, 200), CourseSurface.Fairway);
        // The hole is not finished, so Player 1 keeps the turn from where the ball lies.
        Next();
        Assert.Equal((0, new Vector3(0, 0, 200)), (mode.activePlayerIndex, mode.currentBallPosition));
        EndShot(host, new Vector3(0, 0, 379), CourseSurface.Green);
        Next();
        // One metre from the pin finishes hole 1 for Player 1, and Player 2 starts on the tee;
        // turns pass by hole, not by stroke.
        Assert.Equal((1, 1, new Vector3(0, 0.06f, 0)), (mode.activePlayerIndex, mode.currentHole, mode.currentBallPosition));
        EndShot(host, new Vector3(0, 0, 379), CourseSurface.Green);
        Next();
        // Once both players finish, hole 2 starts with Player 1 on its tee at (100, 0.06, 0).
        Assert.Equal((0, 2, new Vector3(100, 0.06f, 0)), (mode.activePlayerIndex, mode.currentHole, mode.currentBallPosition));
        // The hole 2 pin is at (100, 0, 140), so 139 is 1 m away.
        EndShot(host, new Vector3(100, 0, 139), CourseSurface.Green);
        Next();
        EndShot(host, new Vector3(100, 0, 139), CourseSurface.Green);
        Assert.Equal(0, rounds);
        Next();
        // The round ends only on the OnSetupNextShot after the last player finishes the last hole,
        // and the hole stays at 2.
        Assert.Equal((1, 2), (rounds, mode.currentHole));
        Assert.True(Host.Shown(host.game.uiScoreCard.GetComponent<UIDocument>().rootVisualElement.Q("scoreCard")));
    }

    [Fact]
    public void MulliganUndoesTheLastStrokeOnlyOnce()
    {
        using var host = CourseGame();
        var mode = host.game.activeGameMode;
        var player = mode.GetActivePlayer();
        var tee = player.currentPosition;
        // With no stroke taken, a mulligan changes nothing.
        mode.TakeMulligan();
        Assert.Equal((0, tee), (player.score, player.currentPosition));
        EndShot(host, new Vector3(0, 0, 200), CourseSurface.Fairway);
        mode.TakeMulligan();
        Assert.Equal((0, tee), (player.score, player.currentPosition));
        // A second mulligan in a row leaves the undone state as it is.
        mode.TakeMulligan();
        Assert.Equal((0, tee), (player.score, player.currentPosition));
    }

    [Theory]
    [InlineData(2f, "green", 144, 3)]
    [InlineData(4.5f, "green", 92, 2)]
    [InlineData(7.4f, "green", 43, 1)]
    [InlineData(2f, "fairway", 0, 0)]
    public void RangeGamePointsGrowNearerThePin(float distance, string surface, int points, int multiplier)
    {
        using var host = new Host();
        host.Setup(GameModes.RangeGame, "range.bundle");
        var ball = host.game.golfBall;
        // The pin is at z = 52. Points with their multiplier: 2 m gives 144 × 3, 4.5 m gives 92 ×
        // 2, 7.4 m gives 43 × 1, and off the green gives nothing.
        ball.UpdatePosition(new Vector3(0, 0, 52 + distance));
        (ball.currentSurface, ball.isLanded) = (surface, true);
        Assert.Equal(new[] { points, multiplier }, host.game.activeGameMode.PointsByDistance());
    }

    [Fact]
    public void SwipesCountOnlyWithinTwoSecondsAndTakeTheWiderDeflection()
    {
        using var host = new Host();
        // Mouse mode is enabled so that pointer swipes on the panel can launch shots.
        host.Setup(GameModes.Range, "range.bundle", extra: ",\"mouseMode\":true");
        void Swipe(float seconds, params float[] xs)
        {
            StandIn.SendEvent<PointerDownEvent>(host.Panel, new Vector2(xs[0], 100));
            StandIn.SendEvent<PointerMoveEvent>(host.Panel, new Vector2(xs[1], 1100));
            StandIn.SendEvent<PointerMoveEvent>(host.Panel, new Vector2(xs[2], 1000));
            StandIn.Run(seconds);
            StandIn.SendEvent<PointerUpEvent>(host.Panel, new Vector2(xs[2], 200));
        }
        // Held for 2.5 s, longer than two seconds, so no shot is launched.
        Swipe(2.5f, 500, 500, 500);
        StandIn.Frame();
        Assert.False(host.game.golfBall.shotLaunched);
        // Deflections of -10 and +50 px from the start x; the expected horizontal launch of 0.1
        // comes from the wider one.
        Swipe(0.25f, 500, 490, 550);
        var shot = JsonUtility.FromJson<ShotResultData>(host.Next("result")).shot;
        Assert.Equal((200f, 0.1f, 10f, 2000f), (shot.ballSpeed, shot.horizontalLaunchAngle, shot.verticalLaunchAngle, shot.spinSpeed));
    }

    /// <summary>Launches a shot on flat ground of that surface as GameManager does, and runs it to its end.</summary>
    static BallObject Fly(float axis, string surface = "fairway", float elevation = 0)
    {
        // Starting from a reset scene keeps balls and ground from earlier flights out of this one.
        StandIn.Reset();
        // The ground is named after the surface, because the surface is read from collider names.
        var ground = new GameObject(surface);
        ground.transform.position = new Vector3(0, -0.5f, 250);
        // A 200 × 1 × 600 box centred at (0, -0.5, 250) has its top at y = 0 and spans z from -50
        // to 550.
        ground.AddComponent<BoxCollider>().size = new Vector3(200, 1, 600);
        var ball = Object.Instantiate(Resources.Load<GameObject>("Prefabs/GolfBall")).AddComponent<BallObject>();
        ball.Reset();
        ball.UpdatePositionAndRotation(new Vector3(0, 0.06f, 0), Quaternion.identity);
        // The elevation is applied to the physics before launch, so thinner air changes this
        // flight.
        ball.ballPhysics.UpdatePhysics(elevation);
        ball.LaunchShot(new ShotData { ballSpeed = 150, verticalLaunchAngle = 11, spinSpeed = 2500, spinAxis = axis });
        // At most 1800 frames, or 30 s at 60 frames per second, before the shot must have ended.
        for (int frame = 0; frame < 60 * 30 && !ball.shotEnded; frame++) StandIn.Frame();
        Assert.True(ball.shotEnded);
        return ball;
    }

    [Fact]
    public void SpinAxisCurvesTheBallToItsSide()
    {
        // Opposite axes curve the ball to opposite sides by more than 3 m.
        Assert.True(Fly(5.2f).ballData.lateral > 3);
        Assert.True(Fly(-5.2f).ballData.lateral < -3);
    }

    [Fact]
    public void ThinAirCarriesFartherAndRoughStopsSooner()
    {
        var fairway = Fly(1.2f);
        // At an elevation of 1600 the same shot carries more than 3 m farther than at 0.
        Assert.True(Fly(1.2f, elevation: 1600).ballData.carry > fairway.ballData.carry + 3);
        // Rough must cut the roll to less than half of the fairway's.
        Assert.True(Fly(1.2f, "rough").ballData.roll < fairway.ballData.roll / 2);
    }
}
