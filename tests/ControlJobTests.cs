using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;

// Jobs 10-16: the controls, the panel, swipes, the map, the cameras and the greens.
public class ControlJobTests
{
    /// <summary>
    /// World position of the aim stick; the tests compare it before and after input instead of
    /// reading any aim state.
    /// </summary>
    static Vector3 Aim(Host host) => host.game.aimStick.transform.position;

    /// <summary>
    /// IPC controls act on state changes: a held direction keeps moving the aim until its release,
    /// and a club command takes effect once its release arrives.
    /// </summary>
    [Fact]
    public void IpcControlsMoveTheAimWhileHeldAndActOnRelease()
    {
        using var host = new Host();
        host.Setup(GameModes.Range, "range.bundle");
        host.Send("control", "control", "{\"command\":5,\"state\":1}");
        host.Send("control", "control", "{\"command\":5,\"state\":0}");
        // The club switches to 7I once the press and the release have both been sent.
        Assert.Contains("\"id\":\"7I\"", host.Next("player"));
        Assert.Equal("7I", host.Text("activePlayerClubLabel"));
        var start = Aim(host);
        host.Send("control", "control", "{\"command\":0,\"state\":1}");
        host.Send("control", "control", "{\"command\":2,\"state\":1}");
        // Waits in real time, because the moves arrive through the IPC socket. Both axes must pass
        // 1 unit, so the two held commands steer together, one lowering x and the other raising z.
        Host.RealTimeUntil(() => Aim(host).x < start.x - 1 && Aim(host).z > start.z + 1);
        host.Send("control", "control", "{\"command\":0,\"state\":0}");
        host.Send("control", "control", "{\"command\":2,\"state\":0}");
        // Moving stops within a few frames of the release. The wait ends on the first frame that
        // leaves the aim where it was, and the 0.5 s run after it proves nothing drifts.
        Host.RealTimeUntil(() => { var before = Aim(host); StandIn.Frame(); return Aim(host) == before; });
        var released = Aim(host);
        StandIn.Run(0.5f);
        Assert.Equal(released, Aim(host));
        Assert.True(released.x < start.x - 1 && released.z > start.z + 1);
    }

    /// <summary>
    /// Keyboard path. Digit1 fires the same 150 / 11 / 1.2 shot that PlayJobTests calls Drive.
    /// </summary>
    [Fact]
    public void KeysAimShootChangeClubsAndToggleStats()
    {
        using var host = new Host();
        host.Setup(GameModes.Range, "range.bundle");
        var start = Aim(host);
        StandIn.PressKey(Key.RightArrow);
        StandIn.Run(1);
        StandIn.ReleaseKey(Key.RightArrow);
        // Settle after the key release, then check that a further 0.5 s leaves the aim still.
        StandIn.Run(0.5f);
        var moved = Aim(host);
        StandIn.Run(0.5f);
        Assert.True(moved.x > start.x + 1 && moved == Aim(host));
        StandIn.PressKey(Key.Q);
        StandIn.Run(0.1f);
        Assert.Equal("7I", host.Text("activePlayerClubLabel"));
        StandIn.PressKey(Key.W);
        StandIn.Run(0.1f);
        // W steps back from 7I to the starting DR, so Q and W move the club in opposite
        // directions.
        Assert.Equal("DR", host.Text("activePlayerClubLabel"));
        StandIn.PressKey(Key.V);
        StandIn.Run(0.1f);
        Assert.False(Host.Shown(host.Panel.Q("frameRate")));
        StandIn.PressKey(Key.Digit1);
        var shot = JsonUtility.FromJson<ShotResultData>(host.Next("result")).shot;
        Assert.Equal((150f, 11f, 1.2f), (shot.ballSpeed, shot.verticalLaunchAngle, shot.spinAxis));
    }

    /// <summary>
    /// Metric course setup. The hole length shows as "380 m" and the first aim distance as 230,
    /// both in metres.
    /// </summary>
    [Fact]
    public void PanelShowsTheGameAndItsMenusWork()
    {
        using var host = new Host();
        host.Setup(GameModes.Course, "course.bundle", "metric");
        var shown = new[] { "activePlayerName", "activePlayerClubLabel", "activePlayerScore", "mapHole", "mapPar", "mapYardage", "distanceText", "distanceUnit", "mainMenuLabel" }.Select(host.Text);
        Assert.Equal(new[] { "Player 1", "DR", "E", "Hole 1", "Par 4", "380 m", "230", "m", "GarleTra v1.0.0" }, shown);
        Assert.All(host.Panel.Query<Label>(className: "unitYards").ToList(), label => Assert.Equal("m", label.text));
        host.game.ExternalLaunchStatus("{\"connected\":true}");
        // A status with connected but no ready flag reads "Detecting". The mobile test adds ready
        // and gets "Ready".
        Assert.Equal("Detecting", host.Text("launchStatus"));

        var mainMenu = host.Panel.Q("mainMenu");
        StandIn.Click(host.Panel.Q<Button>("zentavexButton"));
        Assert.True(Host.Shown(mainMenu) && mainMenu.style.opacity == 1);
        StandIn.Click(host.Panel.Q<Button>("scorecardButton"));
        Assert.True(Host.Shown(host.game.uiScoreCard.GetComponent<UIDocument>().rootVisualElement.Q("scoreCard")));
        // The menu fades out after the scorecard click: it is still shown at 0.1 s and gone by 0.3
        // s.
        StandIn.Run(0.1f);
        Assert.True(Host.Shown(mainMenu));
        StandIn.Run(0.2f);
        Assert.False(Host.Shown(mainMenu));
        // Once faded out, the menu's exit button must not take a click, or the game would exit
        // here.
        Assert.False(StandIn.Click(host.Panel.Q<Button>("exitButton")));
        StandIn.Click(host.Panel.Q<Button>("zentavexButton"));
        Assert.True(Host.Shown(mainMenu));

        StandIn.Click(host.Panel.Q<Button>("activePlayerClubLabel"));
        var items = host.Panel.Q("clubSelectMenuItems").Query<Button>("menuTemplateButton").ToList();
        Assert.Equal(new[] { "DR", "7I", "PW", "Putter" }, items.Select(b => b.text));
        // Index 2 is PW in the order shown above.
        StandIn.Click(items[2]);
        StandIn.Run(0.3f);
        Assert.Equal("PW", host.Text("activePlayerClubLabel"));
        Assert.False(Host.Shown(host.Panel.Q("clubSelectMenu")));

        // A portrait screen hides the map; this takes effect on the next frame.
        Screen.width = 1080;
        Screen.height = 1920;
        StandIn.Frame();
        Assert.False(Host.Shown(host.Panel.Q("mapRender")));
    }

    /// <summary>
    /// With mouseMode on, a mostly sideways drag (100 px right, 5 px down) only moves the aim,
    /// while a long vertical drag shoots.
    /// </summary>
    [Fact]
    public void SwipeShootsAndASidewaysDragAims()
    {
        using var host = new Host();
        host.Setup(GameModes.Range, "range.bundle", extra: ",\"mouseMode\":true");
        var start = Aim(host);
        StandIn.SendEvent<PointerDownEvent>(host.Panel, new Vector2(900, 500));
        StandIn.SendEvent<PointerMoveEvent>(host.Panel, new Vector2(1000, 505));
        StandIn.Run(0.5f);
        StandIn.SendEvent<PointerUpEvent>(host.Panel, new Vector2(1000, 505));
        Assert.True(Aim(host).x > start.x + 1);
        StandIn.SendEvent<PointerDownEvent>(host.Panel, new Vector2(900, 500));
        StandIn.SendEvent<PointerMoveEvent>(host.Panel, new Vector2(880, 800));
        StandIn.Run(0.5f);
        StandIn.SendEvent<PointerUpEvent>(host.Panel, new Vector2(880, 550));
        var shot = JsonUtility.FromJson<ShotResultData>(host.Next("result")).shot;
        // 20 + (200 − 20) × 400/1200 = 80.
        Assert.Equal(Mathf.Lerp(20, 200, 400f / 1200), shot.ballSpeed, 1);
        // The shot starts 20 px left of where it was pressed (900 → 880), giving −20/500 = −0.04.
        // The spin axis stays 0.
        Assert.Equal((-20f / 500, 0f), (shot.horizontalLaunchAngle, shot.spinAxis));
    }

    [Fact]
    public void MapFramesTheHoleAndItsClicksAimAndMoveTheBall()
    {
        using var host = new Host();
        host.Setup(GameModes.Course, "course.bundle");
        var map = host.game.mapCamera;
        // The camera sits over the middle of the 380 m hole, at z 190.
        Assert.Equal(new Vector3(0, 120.03f, 190), map.transform.position);
        // 380 / 0.76 / 2 + 2 = 252, so the 300 px map spans 504 m.
        Assert.Equal(380 / 0.76f / 2 + 2, map.cam.orthographicSize, 2);
        // 190 / 504 ≈ 0.377 of the map height lies between the centre and each end of the hole.
        float half = 190 / (2 * map.cam.orthographicSize);
        var startDot = host.Panel.Q("mapStartDot").style;
        var holeDot = host.Panel.Q("mapHoleDot");
        Assert.Equal(81.5f, startDot.left.value.value, 1);
        // 300 × (0.5 + 0.377) − 5 ≈ 258.1 for the tee dot. The hole dot gets 300 × (0.5 − 0.377) −
        // 5 ≈ 31.9.
        Assert.Equal(300 * (0.5f + half) - 5, startDot.top.value.value, 1);
        Assert.Equal(300 * (0.5f - half) - 5, holeDot.style.top.value.value, 1);
        // The hole dot shows the 380 m hole in yards: 380 × 1.0936 ≈ 415.6, shown as "416".
        Assert.Equal("416", holeDot.Q<Label>(className: "dotLabel").text);

        // Panel positions: the map card sits 40 px from the top.
        StandIn.Click(host.Panel.Q("mapRender"), new Vector2(86.5f + 20, 190));
        // 20 px × 504 m / 300 px ≈ 33.6 m right of the tee. Panel y 190 is 150 px into the 300 px
        // map, which is its centre, so z = 190.
        Assert.Equal(20 * 2 * map.cam.orthographicSize / 300, Aim(host).x, 1);
        Assert.Equal(190, Aim(host).z, 1);
        // With Shift held, a map click moves the ball instead of aiming, and a player message
        // follows.
        StandIn.PressKey(Key.LeftShift);
        StandIn.Frame();
        StandIn.Click(host.Panel.Q("mapRender"), new Vector2(86.5f, 190));
        Assert.Contains("\"playerId\":\"p1\"", host.Next("player"));
        Assert.InRange(Vector3.Distance(new Vector3(0, 0.06f, 190), host.game.golfBall.transform.position), 0, 0.01f);
        StandIn.PressKey(Key.M);
        StandIn.Frame();
        Assert.Equal(0, host.game.activeGameMode.GetActivePlayer().score);
    }

    [Fact]
    public void CameraWaitsBehindTheBallThenFollowsIt()
    {
        using var host = new Host();
        // cameraOffset 0.3 shows up as an off-centre projection, m02 = −0.3, rather than as a
        // moved camera.
        host.Setup(GameModes.Range, "range.bundle", extra: ",\"cameraOffset\":0.3");
        StandIn.Frame();
        var camera = host.game.gameCamera;
        // 2.5 above and 6.5 behind the ball, which rests at y 0.03.
        Assert.Equal(new Vector3(0, 0.03f + 2.5f, -6.5f), camera.transform.position);
        Assert.True(camera.transform.forward.z > 0.99f);
        Assert.Equal(-0.3f, camera.GetComponent<Camera>().projectionMatrix.m02, 3);
        host.Send("shot", "shot", Host.ShotJson(150, 11, spin: 2500, axis: 1.2f));
        StandIn.Run(0.5f);
        // Tracking starts somewhere between 0.5 s and 4.5 s after the shot.
        Assert.False(camera.isTracking);
        StandIn.Run(4);
        Assert.True(camera.isTracking);
        StandIn.Run(2);
        Assert.InRange(Vector3.Distance(camera.transform.position, host.game.golfBall.transform.position), 5, 40);
    }

    [Fact]
    public void GreensGetACupAndFlagAndLightTheRingTheBallLiesIn()
    {
        using var host = new Host();
        host.Setup(GameModes.RangeGame, "range.bundle");
        foreach (var (green, z) in new[] { ("green_1", 52), ("green_2", 80), ("green_3", 110) })
        {
            var hole = GameObject.Find("GolfHole_" + green);
            // Each green gets a hole object with two children.
            Assert.Equal((new Vector3(0, 0, z), 2), (hole.transform.position, hole.transform.childCount));
        }
        host.Send("shot", "shot", Host.ShotJson(55, 23, spin: 8000));
        // In frame time, not at the result line's arrival: the ball goes back to the tee 3 s after the shot ends.
        Host.RunUntil(() => host.game.golfBall.shotEnded, "shot end");
        StandIn.Frame();
        var target = GameObject.Find("green_1").GetComponent<ReactiveTarget>();
        float distance = Vector3.Distance(host.game.golfBall.transform.position, target.centerPoint);
        var lit = new[] { target.ring1Mat, target.ring2Mat, target.ring3Mat }.Select(r => r.material.GetColor("_BaseColor").Equals(ZENTAVEXColors.GreenTargetActive));
        // The rings are exclusive bands: ring 1 up to 3 m, ring 2 from 3 to 6 m, ring 3 beyond 6
        // m. The lit pattern must match the ball's distance.
        Assert.Equal(new[] { distance <= 3, distance > 3 && distance <= 6, distance > 6 }, lit);
        Assert.Contains(true, lit);
    }
}
