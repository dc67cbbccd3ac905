/*
 * Drives a golf simulator scene. It waits for game setup data, which comes as JSON from a host
 * app, through the IPC server's callbacks, or is built locally in the editor, then loads a course
 * scene from an asset bundle and creates the game mode that runs the round. Shots come from the
 * host, from swipe gestures or from test keys, and pass through a locked queue that Update drains
 * on the main thread into the ball. When a shot ends, its result is posted back to the host and
 * the game mode decides whether the next shot is set up after a pause. Start creates the ball, aim
 * stick, UI and IPC server that every later step uses.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using GarleTra;
using UnityEngine.UIElements;

public class GameManager : MonoBehaviour
{
  public GameObject ballPrefab;
  public GameObject aimStickPrefab;
  [HideInInspector] public GameObject decalProjectorPrefab;
  public GameCamera gameCamera;
  public MapCamera mapCamera;
  public GameModeBase activeGameMode;

  public PanelSettings uiPanelSettings;
  public GameInformation uiGameInformation;
  /// <summary>
  /// Created in Start when the inspector leaves it empty; it stays up from Start until
  /// OnSceneLoaded hides it once a course scene has loaded.
  /// </summary>
  [HideInInspector] public LoadingSpinner uiLoadingScreen;
  [HideInInspector] public ScoreCard uiScoreCard;
  [HideInInspector] public HazardDialog uiHazardDialog;
  private VisualElement root;
  private IpcServer ipc;
  private string sessionId;
  /// <summary>
  /// Aim movement axes, each -1, 0 or 1, written by the arrow-key Move action and by IPC aim
  /// commands. BindKeys reads it every frame: x moves the aim stick sideways and y moves it forward
  /// or back relative to the camera.
  /// </summary>
  private Vector2 moveInput;

  [HideInInspector] public BallObject golfBall;
  [HideInInspector] public GameObject aimStick;
  /// <summary>
  /// File path or URL of the course asset bundle. In the editor its inspector value is used as is;
  /// otherwise SetupGame overwrites it from the setup data.
  /// </summary>
  public string bundlePath;
  public float elevation;

  public GameModes gameMode;
  /// <summary>
  /// Kept so WaitAfterExit can unload it, together with every asset loaded from it.
  /// </summary>
  private AssetBundle bundle;

  private PlayerInput playerInput;
  private InputActionAsset inputActions;

  /// <summary>
  /// Shots waiting to be launched. EnqueueShot writes to it and Update drains it, and both hold a
  /// lock on the queue itself, so an enqueue from another thread cannot interleave with the drain.
  /// </summary>
  private Queue<ShotData> shotQueue = new Queue<ShotData>();
  /// <summary>
  /// Seconds of flight after which ShouldStartTracking lets the camera follow the ball, even if it
  /// has neither landed nor touched ground.
  /// </summary>
  private float waitAfterShotLaunch = 4.0f;
  /// <summary>
  /// Pause in seconds between a completed shot and the game mode's OnSetupNextShot.
  /// </summary>
  private float waitAfterShotComplete = 3.0f;
  [HideInInspector] public Scene gameScene;
  [HideInInspector] public int activePlayerIndex = 0;

  /// <summary>
  /// Last setup received, or the editor's test setup. SetupActiveGame reads players, units and
  /// round settings from it after the course scene loads.
  /// </summary>
  private SetupData setupData;

  void Start()
  {
    Debug.Log("Start...");
    // The input map and the ball come first, because the camera reset, the map camera and the UI
    // hooks below all refer to the ball and the aim stick.
    SetupInputSystem();
    SetupBall();

    // Setup IPC interface
    ipc = gameObject.AddComponent<IpcServer>();
    // Setup, shot and control messages from the IPC server feed the same methods as the host calls
    // and the test keys.
    ipc.setupCallback += IpcSetup;
    ipc.enqueueShotCallback += EnqueueShot;
    ipc.enqueueControlCallback += EnqueueControl;

    // Setup UI
    if (uiLoadingScreen == null)
    {
      var go = new GameObject("UILoadingScreen");
      uiLoadingScreen = go.AddComponent<LoadingSpinner>();
      uiLoadingScreen.Setup(uiPanelSettings);
    }

    // Setup UI
    uiLoadingScreen.ShowScreen("LOADING COURSE");

    // The score card is only created here. It gets its panel settings in SetupActiveGame, which
    // also needs the game mode, and Range games never set it up.
    if (uiScoreCard == null)
    {
      var go = new GameObject("UIScoreCard");
      uiScoreCard = go.AddComponent<ScoreCard>();
    }

    if (uiHazardDialog == null)
    {
      var go = new GameObject("UIHazardDialog");
      uiHazardDialog = go.AddComponent<HazardDialog>();
      uiHazardDialog.Setup(uiPanelSettings);
    }

    // A map camera is created, and linked to the game information UI, only when none was assigned.
    SetupMapCamera();
    gameCamera.ResetTracking(golfBall);

    // If running in the editor, start test game. Normally will wait for external setup message with game details.
    if (Application.isEditor)
    {
      SetupEditorGame();
    }

    // The game information UI forwards exit, score card, swipe and map clicks to this manager.
    uiGameInformation.onGameExit += OnGameExit;
    uiGameInformation.onScoreCardOpen += OnScoreCardOpen;
    uiGameInformation.onSwipedShot += OnSwipedShot;
    uiGameInformation.onMapClick += OnMapClick;
    uiGameInformation.onMapShiftClick += OnMapShiftClick;
    // In the editor this post reaches the default branch of PostMessage, where it is only logged
    // as an error, since no host is attached.
    HandleAction("game-started");
  }


  void OnScoreCardOpen()
  {
    uiScoreCard.ShowDialog();
  }

  void Awake()
  {
    Debug.Log("Awake...");
  }

  void SetupMapCamera()
  {
    if (mapCamera == null)
    {
      var cameraObj = new GameObject("MapCamera");
      mapCamera = cameraObj.AddComponent<MapCamera>();
      uiGameInformation.ConnectMapCamera(mapCamera);
    }
  }

  /// <summary>
  /// Routes a JSON string to the host by runtime platform. Android calls a static Java method,
  /// macOS and Windows players reply through the IPC server, iOS and WebGL drop the message, and
  /// any other platform, the editor included, only logs an error.
  /// </summary>
  public void PostMessage(string message)
  {
    switch (UnityEngine.Application.platform)
    {
      case UnityEngine.RuntimePlatform.Android:
        using (AndroidJavaClass jc = new AndroidJavaClass("com.azesmwayreactnativeunity.ReactNativeUnityViewManager"))
        {
          jc.CallStatic("sendMessageToMobileApp", message);
        }
        break;
      case RuntimePlatform.IPhonePlayer:
      case RuntimePlatform.WebGLPlayer:
        break;
      case RuntimePlatform.OSXPlayer:
      case RuntimePlatform.WindowsPlayer:
        ipc.SendResponse(message);
        break;
      default:
        UnityEngine.Debug.LogError(string.Format("Unhandled platform! ({0})", UnityEngine.Application.platform));
        break;
    }
  }

  /// <summary>
  /// Wraps each Unity log line with its stack trace as a log message. OnEnable hooks it only on
  /// Android and iOS, and on iOS PostMessage then drops it.
  /// </summary>
  void HandleLog(string logString, string stackTrace, LogType type)
  {
    var log = new LogMessage
    {
      type = "log",
      message = logString,
      stack = stackTrace
    };

    PostMessage(JsonUtility.ToJson(log));
  }

  /// <summary>
  /// Sends a status message. The shown code sends only "ready", from OnSceneLoaded.
  /// </summary>
  void HandleStatus(string status)
  {
    var e = new SystemStatusEvent
    {
      type = "status",
      status = status,
    };

    PostMessage(JsonUtility.ToJson(e));
  }

  /// <summary>
  /// Sends a menu action. The shown code sends "game-started" from Start and "exit" from
  /// OnGameExit.
  /// </summary>
  void HandleAction(string action)
  {
    var e = new MenuActionMessage
    {
      type = "action",
      action = action,
    };

    PostMessage(JsonUtility.ToJson(e));
  }

  /// <summary>
  /// Reports the active player's position, selected club and id. It runs on every ready-for-shot
  /// and whenever the game mode raises onPlayerChanged.
  /// </summary>
  void HandlePlayerUpdate()
  {
    var player = activeGameMode.GetActivePlayer();
    var e = new PlayerUpdateEvent
    {
      type = "player",
      currentPosition = player.currentPosition,
      club = player.clubs[player.currentClub],
      playerId = player.id,
    };
    UnityEngine.Debug.Log("Send player update");
    PostMessage(JsonUtility.ToJson(e));
  }


  /// <summary>
  /// Builds the result of the shot that just ended from the ball's recorded state: the launch data,
  /// the start, landing and end positions, and the lateral, height and distance samples turned into
  /// arrays for JSON. The session id ties the result to the session opened in SetupActiveGame.
  /// </summary>
  void SendShotResult()
  {
    var player = activeGameMode.GetActivePlayer();
    var data = new ShotResultData
    {
      type = "result",
      data = golfBall.ballData,
      shot = golfBall.lastShotData,
      sessionId = sessionId,
      playerId = player.id,
      club = player.clubs[player.currentClub],
      startPosition = golfBall.positionStarted,
      landPosition = golfBall.positionLanded,
      endPosition = golfBall.positionEnded,
      lateralSamples = golfBall.lateralSamples.ToArray(),
      heightSamples = golfBall.heightSamples.ToArray(),
      distanceSamples = golfBall.distanceSamples.ToArray()
    };
    PostMessage(JsonUtility.ToJson(data));
  }


  // via Unity.sendMessage("GameManager", "ExternalSetup", ...), for react native.
  public void ExternalSetup(string message)
  {
    Debug.Log("Received external message " + message);
    // Both setup entry points only store the data and leave all the work to SetupGame.
    setupData = JsonUtility.FromJson<SetupData>(message);
    Debug.Log(string.Format("Parsed setup data (gameMode: {0}, players: {1}, mouseMode: {2})", (GameModes)setupData.gameMode, setupData.players.Length, setupData.mouseMode));
    SetupGame();
  }

  /// <summary>
  /// Same as ExternalSetup, but the IPC server has already parsed the data.
  /// </summary>
  private void IpcSetup(SetupData parsedSetupData)
  {
    setupData = parsedSetupData;
    SetupGame();
  }

  /// <summary>
  /// Applies the setup data and starts loading the course. The game itself is created later, in
  /// OnSceneLoaded, once the scene has loaded.
  /// </summary>
  private void SetupGame()
  {
    gameMode = (GameModes)setupData.gameMode;
    Debug.Log(string.Format("Set gameMode to {0}", gameMode));
    // Without a bundle path, this call neither subscribes OnSceneLoaded nor loads a bundle, so no
    // game starts from it.
    if (setupData.bundlePath == null)
    {
      UnityEngine.Debug.LogError("Error: Missing 'bundlePath' in setupData");
      return;
    }
    bundlePath = setupData.bundlePath;
    Debug.Log("Set bundle path to " + bundlePath);

    // Subscribed before loading starts so the load event of the course scene is not missed.
    SceneManager.sceneLoaded += OnSceneLoaded;
    if (setupData.isRemoteBundle)
    {
      Debug.Log("Loading remote bundle");
      // Start the scene async load once bundle is setup
      StartCoroutine(LoadBundleFromRemote());
    }
    else
    {
      Debug.Log("Loading local bundle");
      // Start the scene async load once bundle is setup
      StartCoroutine(LoadBundleFromLocal());
    }

    // mouseMode chooses whether the game information UI takes swipe shots.
    if (setupData.mouseMode)
    {
      uiGameInformation.EnableSwipeMode();
    }
    else
    {
      uiGameInformation.DisableSwipeMode();
    }

    if (setupData.cameraOffset != null)
    {
      Debug.Log(string.Format("Using cameraOffset {0}", setupData.cameraOffset));
      // cameraOffset is a plain float, so this always applies: without it the offset is 0.
      gameCamera.horizontalOffset = setupData.cameraOffset;
    }
  }

  /// <summary>
  /// Creates the game mode for the chosen mode, then wires the hazard buttons and sets players,
  /// units and round settings before Setup. Event handlers are subscribed only after Setup, and the
  /// first shot is primed at the end. Each call opens a new session id.
  /// </summary>
  private void SetupActiveGame()
  {
    sessionId = System.Guid.NewGuid().ToString();
    Debug.Log("Starting new session (" + sessionId + ")");

    if (gameMode == GameModes.Range)
    {
      activeGameMode = new GameModeRange(gameMode, this);
    }
    else if (gameMode == GameModes.RangeGame)
    {
      activeGameMode = new GameModeRangeGame(gameMode, this);
    }
    else if (gameMode == GameModes.Course)
    {
      activeGameMode = new GameModeCourse(gameMode, this);
    }
    else
    {
      // An unknown mode returns before any wiring. On a first game activeGameMode then stays null,
      // and EnqueueShot ignores every shot.
      UnityEngine.Debug.LogError("Unknown game mode!");
      return;
    }

    uiGameInformation.activeGameMode = activeGameMode;
    // The hazard dialog buttons call the game mode directly; the IPC and key paths also hide the
    // dialog themselves.
    uiHazardDialog.dropButton.clicked += activeGameMode.TakeDrop;
    uiHazardDialog.rehitButton.clicked += activeGameMode.TakeReHit;
    uiHazardDialog.mulliganButton.clicked += activeGameMode.TakeMulligan;

    if (setupData != null)
    {
      if (setupData.players.Length > 0)
      {
        // Each player's clubs are placed into a new array of the same length before the player is
        // added.
        for (int idx = 0; idx < setupData.players.Length; idx++)
        {
          var n = setupData.players[idx].clubs.Length;
          var clubs = new Club[n];
          for (int cidx = 0; cidx < n; cidx++)
          {
            clubs[cidx] = setupData.players[idx].clubs[cidx];
          }
          activeGameMode.AddPlayer(setupData.players[idx].name, setupData.players[idx].id, clubs);
        }
      }
      else
      {
        UnityEngine.Debug.LogError("Missing players in setupData!");
      }

      // A units string other than imperial or metric leaves the game mode's default units. The UI
      // is then synced to whatever the game mode holds.
      if (setupData.units == null) UnityEngine.Debug.LogError("Missing units in setupData!");
      else if (setupData.units == "imperial")
      {
        activeGameMode.displayUnits = ZENTAVEXDisplayUnits.Imperial;
      }
      else if (setupData.units == "metric")
      {
        activeGameMode.displayUnits = ZENTAVEXDisplayUnits.Metric;
      }
      uiGameInformation.displayUnits = activeGameMode.displayUnits;
      activeGameMode.puttingEnabled = setupData.puttingEnabled;
      if (setupData.shotsPerRound != null)
      {
        activeGameMode.shotsPerRound = setupData.shotsPerRound;
      }
      if (setupData.elevation != null)
      {
        this.elevation = setupData.elevation;
        // elevation is a plain float too, so ball physics are always recomputed, at sea level when
        // none is given.
        golfBall.ballPhysics.UpdatePhysics(this.elevation);
        Debug.Log(string.Format("Using custom elevation {0}", this.elevation));
      }

    }

    // Setup runs after players and settings are set, and before the handlers below are subscribed.
    activeGameMode.Setup();
    // Setup event handling
    activeGameMode.onReadyForShot += OnReadyForShot;
    activeGameMode.onRoundFinished += OnRoundFinished;
    activeGameMode.onPlayerChanged += HandlePlayerUpdate;

    // Seeds the game mode with the aim stick's position: the one SetupBall set, or wherever aim
    // moves made during loading left it.
    activeGameMode.currentUserAimPosition = aimStick.transform.position;

    // Prime 
    OnReadyForShot();

    // Only non-Range modes set up the score card with panel settings and the game mode.
    if (gameMode != GameModes.Range)
    {
      uiScoreCard.Setup(uiPanelSettings, activeGameMode);
    }

  }

  /// <summary>
  /// Host entry point for a launch-monitor shot as JSON. The shot passes the same readiness check
  /// and queue as every other shot.
  /// </summary>
  public void ExternalShot(string message)
  {
    Debug.Log("Received external shot " + message);
    var shotData = JsonUtility.FromJson<ShotData>(message);
    Debug.Log("Parsed shot data!");
    Debug.Log(string.Format("             ballSpeed: {0}", shotData.ballSpeed));
    Debug.Log(string.Format("   verticalLaunchAngle: {0}", shotData.verticalLaunchAngle));
    Debug.Log(string.Format(" horizontalLaunchAngle: {0}", shotData.horizontalLaunchAngle));
    Debug.Log(string.Format("              spinAxis: {0}", shotData.spinAxis));
    Debug.Log(string.Format("             spinSpeed: {0}", shotData.spinSpeed));
    EnqueueShot(shotData);
  }

  /// <summary>
  /// Only shows the launch monitor's state in the UI; it has no effect on whether shots are
  /// accepted.
  /// </summary>
  public void ExternalLaunchStatus(string message)
  {
    Debug.Log("Received external LM status message " + message);
    var launchMonitorData = JsonUtility.FromJson<LaunchMonitorData>(message);
    Debug.Log(string.Format("   connected: {0}", launchMonitorData.connected));
    Debug.Log(string.Format("       ready: {0}", launchMonitorData.ready));
    Debug.Log(string.Format("     battery: {0}", launchMonitorData.batteryLevel));
    Debug.Log(string.Format("    firmware: {0}", launchMonitorData.firmware));
    Debug.Log(string.Format("  statusText: {0}", launchMonitorData.statusText));

    uiGameInformation.UpdateLaunchStatus(launchMonitorData);
  }

  /// <summary>
  /// Loads the bundle from disk without blocking frames. A null bundle ends the coroutine with a
  /// log, and the loading screen stays up.
  /// </summary>
  IEnumerator LoadBundleFromLocal()
  {
    Debug.Log("Loading course from: " + bundlePath);

    var bundleRequest = AssetBundle.LoadFromFileAsync(bundlePath);
    yield return bundleRequest;

    bundle = bundleRequest.assetBundle;
    if (bundle == null)
    {
      UnityEngine.Debug.LogError("Failed to load AssetBundle from: " + bundlePath);
      yield break;
    }

    SetupScene();
  }

  /// <summary>
  /// Downloads the bundle. Connection, protocol and data processing errors end the coroutine with
  /// only a log, and the using declaration disposes the request when the coroutine finishes.
  /// </summary>
  IEnumerator LoadBundleFromRemote()
  {
    Debug.Log("Loading remote course from: " + bundlePath);

    using UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(bundlePath);
    yield return request.SendWebRequest();
    if (request.result == UnityWebRequest.Result.ConnectionError ||
        request.result == UnityWebRequest.Result.ProtocolError ||
        request.result == UnityWebRequest.Result.DataProcessingError)
    {
      Debug.LogError(request.error);
      yield break;
    }

    bundle = DownloadHandlerAssetBundle.GetContent(request);

    if (bundle == null)
    {
      UnityEngine.Debug.LogError("Failed to load AssetBundle from: " + bundlePath);
      yield break;
    }

    SetupScene();
  }

  /// <summary>
  /// Loads only the first scene in the bundle, by file name without extension; for example
  /// Assets/Courses/Hill.unity loads as Hill. Additive mode keeps this manager's scene and its
  /// objects alive.
  /// </summary>
  void SetupScene()
  {
    var scenePaths = bundle.GetAllScenePaths();

    if (scenePaths.Length > 0)
    {
      SceneManager.LoadSceneAsync(Path.GetFileNameWithoutExtension(scenePaths[0]), LoadSceneMode.Additive);
    }
    else
    {
      UnityEngine.Debug.LogError("No scenes in AssetBundle!");
    }
  }

  void OnSceneLoaded(Scene scene, LoadSceneMode mode)
  {
    // Loads of the scene named GameLoader are ignored. Every other loaded scene is taken as the
    // course and starts a game.
    if (scene.name == "GameLoader")
    {
      return;
    }
    Debug.Log("Course was loaded: " + scene.name + " in mode: " + mode.ToString());
    gameScene = scene;
    SetupActiveGame();
    // The loading screen is hidden and the host told "ready" only after the game mode exists, so
    // shots can be accepted from then on.
    uiLoadingScreen.HideScreen("");
    HandleStatus("ready");
  }

  /// <summary>
  /// Maps a swipe to a straight shot. Velocity minus 100 is clamped to 10..1200 and scaled to a
  /// ball speed of 20..200, and the same 0..1 factor lowers the launch angle from 25 to 10 degrees
  /// and the spin from 5000 to 2000. For velocity 700: clamped 600, ball speed 110, factor 0.5,
  /// angle 17.5, spin 3500. Any velocity up to 110 gives the minimum speed of 21.5.
  /// </summary>
  void OnSwipedShot(float velocity, float horizontalDelta)
  {
    float minBallSpeed = 20;
    float maxBallSpeed = 200;
    float clampedVelocity = Mathf.Clamp(velocity - 100, 10, 1200);
    var ballSpeed = Mathf.Lerp(minBallSpeed, maxBallSpeed, clampedVelocity / 1200);
    float t = (ballSpeed - minBallSpeed) / (maxBallSpeed - minBallSpeed);
    var verticalAngle = Mathf.Lerp(25f, 10f, t);
    var spinSpeed = Mathf.Lerp(5000f, 2000f, t);
    // The horizontal angle is the sideways delta over 500, capped at ±30; a delta of 5000 gives 10
    // degrees, and the cap is reached at ±15000.
    var horizontalAngle = Mathf.Clamp(horizontalDelta / 500, -30, 30);

    Debug.Log(string.Format("                 velocity: {0}", velocity));
    Debug.Log(string.Format("                 clampedVelocity: {0}", clampedVelocity));
    Debug.Log(string.Format("          horizontalDelta: {0}", horizontalDelta));
    Debug.Log("  ----- ");
    Debug.Log(string.Format("                ballSpeed: {0}", ballSpeed));
    Debug.Log(string.Format("      verticalLaunchAngle: {0}", verticalAngle));
    Debug.Log(string.Format("      horizontalLaunchAngle: {0}", horizontalAngle));
    Debug.Log(string.Format("      spinSpeed: {0}", spinSpeed));


    ShotData shotData = new ShotData();
    shotData.ballSpeed = ballSpeed;
    shotData.verticalLaunchAngle = verticalAngle;
    shotData.horizontalLaunchAngle = horizontalAngle;
    shotData.spinAxis = 0;
    shotData.spinSpeed = spinSpeed;
    EnqueueShot(shotData);
  }

  /// <summary>
  /// Moves the aim stick to the clicked point but keeps its height. While the ball is still at
  /// rest, the ball is also turned toward the stick.
  /// </summary>
  void OnMapClick(Vector3 worldPosition)
  {
    var pos = worldPosition;
    pos.y = aimStick.transform.position.y;
    aimStick.transform.position = pos;
    activeGameMode.currentUserAimPosition = pos;
    if (!golfBall.shotLaunched)
    {
      golfBall.gameObject.transform.rotation = GetBallStartRotation();
    }
  }

  /// <summary>
  /// On a shift-click the game mode repositions the ball.
  /// </summary>
  void OnMapShiftClick(Vector3 worldPosition)
  {
    activeGameMode.ManuallyMoveBall(worldPosition);
  }

  /// <summary>
  /// In the editor exit is ignored. Elsewhere the loading screen shows, the host is told, and the
  /// cleanup runs a frame later.
  /// </summary>
  void OnGameExit()
  {
    if (Application.isEditor)
    {
      return;
    }
    uiLoadingScreen.ShowScreen("EXITING");
    HandleAction("exit");
    StartCoroutine(WaitAfterExit());
  }

  // Wait a frame after exit to give event logging time.
  IEnumerator WaitAfterExit()
  {
    yield return null;
    // Unload(true) also unloads every asset loaded from the bundle. Only Windows and macOS players
    // then quit; other platforms keep running under the host.
    bundle.Unload(true);
    switch (UnityEngine.Application.platform)
    {
      case UnityEngine.RuntimePlatform.WindowsPlayer:
      case UnityEngine.RuntimePlatform.OSXPlayer:
        Application.Quit();
        break;
      default:
        break;
    }
  }

  /// <summary>
  /// Log forwarding to the host is hooked only on Android and iOS, and OnDisable removes it under
  /// the same test.
  /// </summary>
  void OnEnable()
  {
    if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android ||
      UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
    {
      UnityEngine.Application.logMessageReceived += HandleLog;
    }
  }


  void OnDisable()
  {
    if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android ||
      UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
    {
      UnityEngine.Application.logMessageReceived -= HandleLog;
    }
    // Removing OnSceneLoaded keeps a disabled manager from starting a game when a scene loads.
    SceneManager.sceneLoaded -= OnSceneLoaded;
  }

  /// <summary>
  /// Builds a Gameplay action map in code, with one Move action bound to the arrow keys, and hands
  /// it to the PlayerInput component, which is added when the object has none.
  /// </summary>
  void SetupInputSystem()
  {
    var playerInput = this.gameObject.GetComponent<PlayerInput>();
    if (playerInput == null)
    {
      playerInput = this.gameObject.AddComponent<PlayerInput>();
    }

    inputActions = ScriptableObject.CreateInstance<InputActionAsset>();

    var actionMap = new InputActionMap("Gameplay");
    var moveAction = actionMap.AddAction("Move", type: InputActionType.Value);

    // Combine arrow keys into one binding

    moveAction.AddCompositeBinding("2DVector")
        .With("Up", "<Keyboard>/upArrow")
        .With("Down", "<Keyboard>/downArrow")
        .With("Left", "<Keyboard>/leftArrow")
        .With("Right", "<Keyboard>/rightArrow");



    inputActions.AddActionMap(actionMap);

    playerInput.actions = inputActions;
    playerInput.defaultActionMap = "Gameplay";

    // performed stores the arrow vector and canceled zeroes it, so moveInput acts as a held value
    // that BindKeys reads each frame.
    moveAction.performed += ctx => moveInput = ctx.ReadValue<Vector2>();
    moveAction.canceled += ctx => moveInput = Vector2.zero;

    actionMap.Enable();
  }

  /// <summary>
  /// The ball starts at the origin. The aim stick starts 10 units ahead on z and 1 unit up, scaled
  /// thin and tall.
  /// </summary>
  private void SetupBall()
  {
    var ball = Object.Instantiate(ballPrefab);
    ball.transform.position = new Vector3(0, 0f, 0);
    golfBall = ball.AddComponent<BallObject>();
    golfBall.Reset();
    // onShotEnded drives result reporting and the move to the next shot.
    golfBall.onShotEnded += OnShotEnded;
    uiGameInformation.golfBall = golfBall;

    aimStick = Instantiate(aimStickPrefab);
    aimStick.transform.position = new Vector3(0, 1, 10);
    aimStick.transform.localScale = new Vector3(0.1f, 3, 0.1f);
    gameCamera.aimStick = aimStick;
  }


  void OnRoundFinished()
  {
    uiScoreCard.ShowDialog();
  }


  /// <summary>
  /// Puts the camera, the map camera and the ball back at the game mode's current ball position,
  /// with the ball facing the aim stick, then reports the player. The game mode raises it between
  /// shots, and SetupActiveGame calls it once to prime the first shot.
  /// </summary>
  void OnReadyForShot()
  {
    Debug.Log("[gameManager] OnReadyForShot!");
    // Reset camera to overhead position
    gameCamera.ResetTracking(golfBall, activeGameMode.currentBallPosition);
    mapCamera.startPos = activeGameMode.currentBallPosition;
    mapCamera.holePos = activeGameMode.currentHolePosition;

    golfBall.Reset();
    golfBall.UpdatePositionAndRotation(activeGameMode.currentBallPosition, GetBallStartRotation());
    HandlePlayerUpdate();
  }

  /// <summary>
  /// The result goes to the host before the game mode sees the shot. If OnShotComplete returns
  /// false nothing more happens here; otherwise the next shot is set up after
  /// waitAfterShotComplete.
  /// </summary>
  private void OnShotEnded(ShotData shotData, BallData ballData)
  {
    Debug.Log("[gameManager] OnShotEnded");

    SendShotResult();
    Debug.Log("[gameManager] On Shot Complete");

    if (!activeGameMode.OnShotComplete())
    {
      return;
    }
    StartCoroutine(WaitAfterShot());
  }

  /// <summary>
  /// After the pause the game mode sets up the next shot, and the map camera takes the new ball and
  /// hole positions.
  /// </summary>
  IEnumerator WaitAfterShot()
  {
    Debug.Log("[gameManager]Waiting...");
    yield return new WaitForSeconds(waitAfterShotComplete);
    Debug.Log("[gameManager]OnSetupNextShot...");
    activeGameMode.OnSetupNextShot();
    mapCamera.startPos = activeGameMode.currentBallPosition;
    mapCamera.holePos = activeGameMode.currentHolePosition;
  }

  /// <summary>
  /// Turns the ball toward the aim stick about the vertical axis only. The direction's height is
  /// dropped and the quaternion's x and z parts are zeroed; for example, a stick due +x of the ball
  /// gives a 90 degree turn.
  /// </summary>
  Quaternion GetBallStartRotation()
  {
    var direction = (aimStick.transform.position - activeGameMode.currentBallPosition).normalized;
    direction.y = 0;
    var lookRotation = Quaternion.LookRotation(direction);
    lookRotation.x = 0;
    lookRotation.z = 0;
    return lookRotation;
  }

  // Update is called once per frame
  void Update()
  {
    // Aim moves and test keys run before the queue is drained, so a test shot queued this frame
    // launches in the same frame.
    BindKeys();

    // Check for new shots to take
    lock (shotQueue)
    {
      // The whole queue is drained in one frame, and each shot goes to SendShot in arrival order.
      while (shotQueue.Count > 0)
      {
        var shot = shotQueue.Dequeue();
        Debug.Log(string.Format("Main thread: Received shot ballSpeed={0}", shot.ballSpeed));
        SendShot(shot);
      }
    }

    if (golfBall.shotLaunched)
    {
      bool shouldStartTracking = ShouldStartTracking();
      // isTracking keeps StartTracking from being called again while the camera already follows
      // the ball.
      if (!gameCamera.isTracking && shouldStartTracking)
      {
        gameCamera.StartTracking();
      }
    }
  }


  // Has the shot arc reached the terrain?
  bool ShouldStartTracking()
  {
    // Ground height is the terrain below the ball plus 1, or 0 where no ground is found. The ball
    // counts as touching when it has flown over a second, is falling and is at or below that
    // height; with terrain at 12, a falling ball at 12.8 after 1.5 s counts.
    float? groundY = GroundUtils.GetGroundY(golfBall.gameObject.transform.position.x, golfBall.gameObject.transform.position.z);
    var groundHeight = groundY.HasValue ? groundY.Value + 1.0f : 0.0f;
    bool isFalling = golfBall.rb.linearVelocity.y < 0f;
    float ballHeight = golfBall.gameObject.transform.position.y;
    bool touchingGround = golfBall.shotTimer > 1.0f && isFalling && ballHeight <= groundHeight;
    // Tracking starts after 4 s of flight, on landing, or on touching ground, whichever comes
    // first, and never once the shot has ended.
    if (!golfBall.shotEnded)
    {
      return ((golfBall.shotTimer > waitAfterShotLaunch) || golfBall.isLanded || touchingGround);
    }
    else
    {
      return false;
    }
  }

  /// <summary>
  /// The game mode is notified first, then the trail is shown, then the ball is launched with the
  /// shot data.
  /// </summary>
  private void SendShot(ShotData shot)
  {
    activeGameMode.OnShotStart();
    golfBall.ShowTrail();
    golfBall.LaunchShot(shot);
  }

  /// <summary>
  /// Shots that arrive before a game exists, or while the game mode is not ready, are dropped
  /// rather than kept for later.
  /// </summary>
  public void EnqueueShot(ShotData shot)
  {
    if (activeGameMode == null || !activeGameMode.readyForShot)
    {
      Debug.Log("Ignoring shot sent during unready state");
      return;
    }
    Debug.Log(string.Format("Received shot: {0}", shot));
    lock (shotQueue) // thread-safe enqueue
    {
      shotQueue.Enqueue(shot);
    }
  }

  /// <summary>
  /// Aim and distance commands work like held keys: Down sets the axis to -1 or 1, any other state
  /// sets it to 0, and BindKeys moves the stick every frame in between. Club changes and hazard
  /// choices act on Up or Pressed, so a Down followed by an Up fires them once. Unlisted commands
  /// are ignored.
  /// </summary>
  public void EnqueueControl(ControlData control)
  {
    bool pressed = (control.state == ControlDataState.Up || control.state == ControlDataState.Pressed);
    switch (control.command)
    {
      case ControlCommand.AimLeft:
        if (control.state == ControlDataState.Down)
        {
          moveInput.x = -1;
        }
        else
        {
          moveInput.x = 0;
        }
        break;
      case ControlCommand.AimRight:
        if (control.state == ControlDataState.Down)
        {
          moveInput.x = 1;
        }
        else
        {
          moveInput.x = 0;
        }
        break;
      case ControlCommand.DistanceIncrease:
        if (control.state == ControlDataState.Down)
        {
          moveInput.y = 1;
        }
        else
        {
          moveInput.y = 0;
        }
        break;
      case ControlCommand.DistanceDecrease:
        if (control.state == ControlDataState.Down)
        {
          moveInput.y = -1;
        }
        else
        {
          moveInput.y = 0;
        }
        break;
      case ControlCommand.ClubUp:
        if (pressed)
        {
          activeGameMode.ClubUp();
        }
        break;
      case ControlCommand.ClubDown:
        if (pressed)
        {
          activeGameMode.ClubDown();
        }
        break;
      case ControlCommand.Drop:
        if (pressed)
        {
          activeGameMode.TakeDrop();
          uiHazardDialog.HideDialog();
        }
        break;
      case ControlCommand.ReHit:
        if (pressed)
        {
          activeGameMode.TakeReHit();
          uiHazardDialog.HideDialog();
        }
        break;
      case ControlCommand.Mulligan:
        if (pressed)
        {
          activeGameMode.TakeMulligan();
          uiHazardDialog.HideDialog();
        }
        break;

    }
  }

  void BindKeys()
  {
    if (moveInput.x != 0 || moveInput.y != 0 || uiGameInformation.moveInput.x != 0)
    {
      Camera mainCamera = gameCamera.GetComponent<Camera>();
      var aimDistance = Vector3.Distance(aimStick.transform.position, mainCamera.transform.position);
      // Stick speed grows with its distance from the camera, with a floor of 1 unit per second. At
      // 100 units away it moves 5 sideways and 7.5 forward per second, because forward input is
      // scaled by 1.5.
      float moveStickDistance = Mathf.Max(1.0f, aimDistance / 20.0f);
      var moveDistanceMultiplier = 1.5f;

      // forward/backwards relative to mainCamera
      Vector3 up = mainCamera.transform.forward;
      // The camera's forward and right axes are flattened onto the ground plane, so the stick
      // never moves up or down.
      up.y = 0.0f;
      up.Normalize();

      // left/right relative to mainCamera
      Vector3 right = mainCamera.transform.right;
      right.y = 0.0f;
      right.Normalize();

      // A non-zero touch x overrides the keyboard or IPC x; the touch UI supplies only sideways
      // input.
      var touchInput = uiGameInformation.moveInput.x != 0 ? uiGameInformation.moveInput.x : moveInput.x;
      var combined = right * touchInput + up * (moveInput.y * moveDistanceMultiplier);

      aimStick.transform.Translate(combined * moveStickDistance * Time.deltaTime, Space.World);
      var pos = aimStick.transform.position;
      activeGameMode.currentUserAimPosition = pos;
      if (!golfBall.shotLaunched)
      {
        golfBall.gameObject.transform.rotation = GetBallStartRotation();
      }
    }


    // A device with no keyboard attached, such as a phone, has no test keys to read.
    if (Keyboard.current == null)
    {
      return;
    }

    // Only the first matching key is handled each frame, in the order below.
    if (Keyboard.current.spaceKey.wasPressedThisFrame)
    {
      Debug.Log("Test random shot");
      ShotData shotData = new ShotData();
      // Random test shot. The integer overloads of Random.Range give whole-number launch angle and
      // spin and exclude the upper bound, so the angle falls in 18..29.
      shotData.ballSpeed = Random.Range(100f, 120f);
      shotData.verticalLaunchAngle = Random.Range(18, 30);
      shotData.horizontalLaunchAngle = Random.Range(-10f, 10f);
      shotData.spinAxis = Random.Range(-10, 10f);
      shotData.spinSpeed = Random.Range(2000, 10000);
      EnqueueShot(shotData);
    }
    else if (Keyboard.current.digit1Key.wasPressedThisFrame)
    {
      Debug.Log("Test Drive");
      ShotData shotData = new ShotData();
      // The drive and the slice below differ only in spin axis, 1.2 versus 5.2.
      shotData.verticalLaunchAngle = 11;
      shotData.ballSpeed = 150;
      shotData.horizontalLaunchAngle = 0;
      shotData.spinSpeed = 2500;
      shotData.spinAxis = 1.2f;
      EnqueueShot(shotData);
    }
    else if (Keyboard.current.digit2Key.wasPressedThisFrame)
    {
      Debug.Log("Test slice");
      ShotData shotData = new ShotData();
      shotData.verticalLaunchAngle = 11;
      shotData.ballSpeed = 150;
      shotData.horizontalLaunchAngle = 0;
      shotData.spinSpeed = 2500;
      shotData.spinAxis = 5.2f;
      EnqueueShot(shotData);
    }
    else if (Keyboard.current.numpad1Key.wasPressedThisFrame)
    {
      Debug.Log("Test range game 1");
      ShotData shotData = new ShotData();
      // The numpad keys send slower, high-spin shots with no side spin or only a slight one.
      shotData.ballSpeed = 55f;
      shotData.verticalLaunchAngle = 23f;
      shotData.horizontalLaunchAngle = 0;
      shotData.spinSpeed = 8000f;
      shotData.spinAxis = 0f;
      EnqueueShot(shotData);
    }
    else if (Keyboard.current.numpad2Key.wasPressedThisFrame)
    {
      Debug.Log("Test range game 1");
      ShotData shotData = new ShotData();
      shotData.ballSpeed = 70f;
      shotData.verticalLaunchAngle = 21f;
      shotData.horizontalLaunchAngle = 0;
      shotData.spinSpeed = 8000f;
      shotData.spinAxis = 0f;
      EnqueueShot(shotData);
    }
    else if (Keyboard.current.numpad3Key.wasPressedThisFrame)
    {
      Debug.Log("Test range game 1");
      ShotData shotData = new ShotData();
      shotData.ballSpeed = 90f;
      shotData.verticalLaunchAngle = 30f;
      shotData.horizontalLaunchAngle = 0;
      shotData.spinSpeed = 8000f;
      shotData.spinAxis = .1f;
      EnqueueShot(shotData);
    }
    else if (Keyboard.current.qKey.wasPressedThisFrame)
    {
      // Q and W step clubs down and up, the same as the IPC club commands.
      Debug.Log("Club down");
      activeGameMode.ClubDown();
    }
    else if (Keyboard.current.wKey.wasPressedThisFrame)
    {
      Debug.Log("Club up");
      activeGameMode.ClubUp();
    }
    else if (Keyboard.current.mKey.wasPressedThisFrame)
    {
      Debug.Log("Test mulligan");
      activeGameMode.TakeMulligan();
      uiHazardDialog.HideDialog();
    }
    else if (Keyboard.current.rKey.wasPressedThisFrame)
    {
      Debug.Log("Test rehit");
      activeGameMode.TakeReHit();
      uiHazardDialog.HideDialog();
    }
    else if (Keyboard.current.vKey.wasPressedThisFrame)
    {
      uiGameInformation.ToggleStats();
    }
  }

  /// <summary>
  /// Just for testing in Unity editor (since it won't receive JSON messages from ReactNative)
  /// </summary>
  void SetupEditorGame()
  {
    // The test clubs take distances given in yards, divided by the yards-per-meter constant and
    // rounded to whole numbers; the putter's distance is 0.
    var clubDriver = new Club();
    clubDriver.name = "DR";
    clubDriver.id = "DR";
    clubDriver.distance = (int)Mathf.Round(250.0f / ZENTAVEXUnitConversions.YardsInMeter);

    var clubThree = new Club();
    clubThree.name = "3W";
    clubThree.id = "3W";
    clubThree.distance = (int)Mathf.Round(220.0f / ZENTAVEXUnitConversions.YardsInMeter);

    var clubFive = new Club();
    clubFive.name = "5i";
    clubFive.id = "5I";
    clubFive.distance = (int)Mathf.Round(200.0f / ZENTAVEXUnitConversions.YardsInMeter);

    var clubSix = new Club();
    clubSix.name = "6I";
    clubSix.id = "6I";
    clubSix.distance = (int)Mathf.Round(180.0f / ZENTAVEXUnitConversions.YardsInMeter);

    var clubW = new Club();
    clubW.name = "PW";
    clubW.id = "PW";
    clubW.distance = (int)Mathf.Round(120.0f / ZENTAVEXUnitConversions.YardsInMeter);

    var clubLW = new Club();
    clubLW.name = "LW";
    clubLW.id = "LW";
    clubLW.distance = (int)Mathf.Round(100.0f / ZENTAVEXUnitConversions.YardsInMeter);

    var clubP = new Club();
    clubP.name = "Putter";
    clubP.id = "PT";
    clubP.distance = 0;

    // Built in place of a host message from the inspector's bundle path and game mode, with three
    // shots per round and imperial units.
    setupData = new SetupData();
    setupData.bundlePath = this.bundlePath;
    setupData.gameMode = (int)gameMode;
    setupData.shotsPerRound = 3;
    setupData.units = "imperial";

    var playerOne = new PlayerData();
    playerOne.name = "Grizzly Adams";
    playerOne.id = "player-1";
    playerOne.clubs = new[] { clubDriver, clubThree, clubFive, clubSix, clubW, clubLW, clubP };
    setupData.players = new[] { playerOne };

    // Modes other than Range get a second player with the same clubs.
    if (gameMode != GameModes.Range)
    {
      var playerTwo = new PlayerData();
      playerTwo.name = "Player 2";
      playerTwo.id = "player-2";
      playerTwo.clubs = new[] { clubDriver, clubThree, clubFive, clubSix, clubW, clubLW, clubP };
      setupData.players = new[] { playerOne, playerTwo };
    }

    // A fixed launch monitor status so the UI shows a connected device.
    var status = new LaunchMonitorData();
    status.connected = true;
    status.ready = false;
    status.batteryLevel = 12;
    status.firmware = "{}";
    status.statusText = "";
    uiGameInformation.UpdateLaunchStatus(status);
    uiGameInformation.EnableSwipeMode();

    // This path skips SetupGame, so no camera offset is applied and the bundle always loads from
    // local disk.
    SceneManager.sceneLoaded += OnSceneLoaded;
    // Start the scene async load once bundle is setup
    StartCoroutine(LoadBundleFromLocal());
  }
}
