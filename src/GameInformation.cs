/*
 * Drives a UI Toolkit heads-up display for a golf game. OnEnable looks up named elements in the
 * UIDocument and wires buttons, menus and pointer handlers. LateUpdate then pulls state each frame
 * from activeGameMode and golfBall to fill the player, map, points, shot-result and distance
 * panels, and does nothing until activeGameMode is set. Host code supplies activeGameMode,
 * golfBall, displayUnits and, through ConnectMapCamera, a MapCamera whose render texture backs the
 * map area and whose camera converts between world points and map pixels. Input flows the other
 * way: map clicks become world positions for onMapClick or onMapShiftClick, horizontal drags write
 * moveInput.x, and in swipe mode a pull-then-push gesture becomes a speed and a sideways
 * deflection for onSwipedShot.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using System.Linq;


public class GameInformation : MonoBehaviour
{
	VisualElement root;

	VisualElement mapRenderArea;
	RenderTexture mapRenderTexture;

	/// <summary>
	/// UpdateFPS accumulates frames and unscaled seconds here, and publishes an average once
	/// updateDelay seconds have built up.
	/// </summary>
	private float timeElapsed;
	private int frameCount;
	private float updateDelay = 0.25f;

	private Label frameRate;

	VisualElement distanceCard;

	VisualElement pointsCard;
	VisualElement pointsDisplay;

	VisualElement mapRenderButton;

	VisualElement playerList;

	VisualElement mainMenu;
	VisualElement mainMenuItems;
	VisualTreeAsset mainMenuTemplate;

	Label mainMenuLabel;

	VisualElement clubSelectMenu;
	VisualElement clubSelectMenuItems;
	VisualTreeAsset clubSelectTemplate;

	Button exitButton;
	Button scorecardButton;

	VisualElement launchCard;
	VisualElement launchStatusIndicator;
	Label launchStatusText;

	Label activePlayerName;
	Button activePlayerClub;
	Button activePlayerScore;

	[HideInInspector]
	public BallObject golfBall;

	[HideInInspector]
	public GameModeBase activeGameMode;

	[HideInInspector]
	public ZENTAVEXDisplayUnits displayUnits;

	/// <summary>
	/// Only x is written in this class, from horizontal drags in OnPointerMove, and OnPointerUp
	/// resets the whole vector to zero.
	/// </summary>
	[HideInInspector] 
	public Vector2 moveInput = Vector2.zero;

	public System.Action onGameExit;
	public System.Action onScoreCardOpen;
	public System.Action<Vector3> onMapClick;
	public System.Action<Vector3> onMapShiftClick;

	Label carryValue;
	Label totalValue;
	Label rollValue;
	Label heightValue;
	Label lateralValue;

	Label distanceText;
	Label distanceUnit;
	Label elevationText;
	Label elevationUnit;

	Label pointsText;
	Label pointsMultiplier;

	Label shotCounter;

	Label ballSpeedValue;
	Label ballSpeedUnit;

	Label spinSpeedValue;
	Label spinAxisValue;

	Label hlaValue;

	Label vlaValue;

	Label mapHole;
	Label mapPar;
	Label mapYardage;

	VisualElement mapStartDot;
	VisualElement mapAimDot;
	VisualElement mapHoleDot;

	/// <summary>
	/// Null until ConnectMapCamera runs; DrawMapDot skips drawing while it is null, but OnMapClick
	/// uses it without a check.
	/// </summary>
	private MapCamera mapCamera;

	public event System.Action<float, float> onSwipedShot;
	/// <summary>
	/// While true, pointer moves are recorded into swipePath and pointer-up may fire onSwipedShot;
	/// EnableSwipeMode also hides the launch card.
	/// </summary>
	bool swipeMode = false;

	float lastPointerX;
	float lastPointerY;
	bool pointerActive = false;

	/// <summary>
	/// Swipe bookkeeping in panel coordinates, where y grows downward: swipeMaxY is the largest y
	/// reached since pointer-down, so a valid swipe goes down to it and then back up.
	/// </summary>
	float swipeMaxY;
	float swipeStartY;
	float swipeMinY;
	float swipeEndY;
	float swipeStartTime;
	float swipeEndTime;
	List<Vector2> swipePath = new List<Vector2>();

	/// <summary>
	/// Aim-to-ball and hole-to-ball distances in world units, treated as meters, computed in
	/// LateUpdate only while no shot is in flight, so they keep their pre-shot values during a
	/// shot.
	/// </summary>
	float distanceMeters;
	float distanceTotalMeters;

	void OnEnable()
	{
		// Every name queried below must exist in the UXML; a missing element leaves its field
		// null, and the first use throws.
		root = GetComponent<UIDocument>().rootVisualElement;

		mapRenderArea = root.Q<VisualElement>("mapRender");

		frameRate = root.Q<Label>("frameRate");

		distanceCard = root.Q<VisualElement>("distanceCard");
		distanceText = root.Q<Label>("distanceText");
		distanceUnit = root.Q<Label>("distanceUnit");
		elevationText = root.Q<Label>("elevationText");
		elevationUnit = root.Q<Label>("elevationUnit");

		// Both cards start hidden; Responsive at the end of OnEnable and each LateUpdate decide
		// later whether they show.
		distanceCard.style.display = DisplayStyle.None;

		pointsCard = root.Q<VisualElement>("pointsCard");
		pointsDisplay = root.Q<VisualElement>("pointsDisplay");

		pointsCard.style.display = DisplayStyle.None;

		pointsText = root.Q<Label>("pointsText");
		pointsMultiplier = root.Q<Label>("pointsMultiplier");

		shotCounter = root.Q<Label>("shotCounter");

		activePlayerName = root.Q<Label>("activePlayerName");
		activePlayerClub = root.Q<Button>("activePlayerClubLabel");

		activePlayerScore = root.Q<Button>("activePlayerScore");

		carryValue = root.Q<Label>("carryValue");
		totalValue = root.Q<Label>("totalValue");
		rollValue = root.Q<Label>("rollValue");
		heightValue = root.Q<Label>("heightValue");
		lateralValue = root.Q<Label>("lateralValue");

		ballSpeedValue = root.Q<Label>("ballSpeedValue");
		ballSpeedUnit = root.Q<Label>("ballSpeedUnit");

		spinSpeedValue = root.Q<Label>("spinValue");
		spinAxisValue = root.Q<Label>("axisValue");

		hlaValue = root.Q<Label>("hlaValue");

		vlaValue = root.Q<Label>("vlaValue");

		launchCard = root.Q<VisualElement>("launchCard");
		launchStatusText = root.Q<Label>("launchStatus");
		launchStatusIndicator = root.Q<VisualElement>("launchIndicator");

		mapHole = root.Q<Label>("mapHole");
		mapPar = root.Q<Label>("mapPar");

		mapYardage = root.Q<Label>("mapYardage");

		mapStartDot = root.Q<VisualElement>("mapStartDot");
		mapAimDot = root.Q<VisualElement>("mapAimDot");
		mapHoleDot = root.Q<VisualElement>("mapHoleDot");

		// Shot-result labels show zeros until the first shot data arrives in LateUpdate.
		carryValue.text = "0";
		totalValue.text = "0";
		rollValue.text = "0";
		heightValue.text = "0";
		lateralValue.text = "0";

		ballSpeedValue.text = "0";
		spinSpeedValue.text = "0";
		spinAxisValue.text = "0";
		hlaValue.text = "0";
		vlaValue.text = "0";

		launchStatusText.text = "Disconnected";
		// The club list in AddClubsToMenu also instantiates this template, one copy per club.
		mainMenuTemplate = Resources.Load<VisualTreeAsset>("UI/MenuItem");

		Button button = root.Q<Button>("zentavexButton");

		button.clicked += HandleMenuClick;
		mainMenuItems = root.Q<VisualElement>("mainMenuItems");

		mainMenuLabel = root.Q<Label>("mainMenuLabel");
		mainMenuLabel.text = "GarleTra v" + Application.version;

		mainMenu = root.Q<VisualElement>("mainMenu");
		// Both menus share OnAnimationEnded, which drops a menu from layout only after its
		// fade-out transition has finished.
		mainMenu.RegisterCallback<TransitionEndEvent>(OnAnimationEnded);
		mainMenu.style.display = DisplayStyle.None;

		clubSelectMenuItems = root.Q<VisualElement>("clubSelectMenuItems");
		clubSelectMenu = root.Q<VisualElement>("clubSelectMenu");
		clubSelectMenu.RegisterCallback<TransitionEndEvent>(OnAnimationEnded);
		clubSelectMenu.style.display = DisplayStyle.None;

		activePlayerScore.RegisterCallback<ClickEvent>(OnScoreCardOpen);

		activePlayerClub.clicked += HandleClubSelectClick;

		exitButton = root.Q<Button>("exitButton");
		exitButton.RegisterCallback<ClickEvent>(OnExitClick);

		scorecardButton = root.Q<Button>("scorecardButton");
		scorecardButton.RegisterCallback<ClickEvent>(OnScoreCardOpen);

		// HideMenu only zeroes opacity; display was already set to None above, so the menu starts
		// fully hidden.
		HideMenu();
		Responsive();

		mapRenderArea.RegisterCallback<ClickEvent>(OnMapClick);

		// Pointer handlers sit on the root, so every press anywhere on the HUD starts drag and
		// swipe tracking and closes both menus.
		root.RegisterCallback<PointerDownEvent>(OnPointerDown);
		root.RegisterCallback<PointerMoveEvent>(OnPointerMove);
		root.RegisterCallback<PointerUpEvent>(OnPointerUp);
	}

	public void EnableSwipeMode()
	{
		swipeMode = true;
		launchCard.style.display = DisplayStyle.None;
	}

	public void DisableSwipeMode()
	{
		swipeMode = false;
		launchCard.style.display = DisplayStyle.Flex;
	}

	public void ConnectMapCamera(MapCamera mapCameraComponent)
	{
		mapCamera = mapCameraComponent;

		// The map area's background shows the camera's render texture directly, so map clicks and
		// dots can be mapped to texture pixels.
		mapRenderArea.style.backgroundImage = new StyleBackground(Background.FromRenderTexture(mapCamera.renderTexture));
	}

	void OnClubSelected(ClickEvent evt, int clubIndex)
	{
		Debug.Log($"Club index {clubIndex}");
		// clubIndex is the loop index bound in AddClubsToMenu, which is the position in
		// activePlayer.clubs.
		activeGameMode.SetClubIndex(clubIndex);
		HideClubSelectMenu();
	}

	void OnScoreCardOpen(ClickEvent evt)
	{
		Debug.Log("OnScoreCardOpen");
		if (onScoreCardOpen != null)
		{
			onScoreCardOpen();
		}
		HideMenu();
	}

	void OnExitClick(ClickEvent evt)
	{
		Debug.Log("ExitClick");

		if (onGameExit != null)
		{
			onGameExit();
		}
	}

	void OnMapClick(ClickEvent evt)
	{
		Debug.Log($"MapClick {evt.position}");
		Vector2 localPoint = evt.localPosition;

		// Get RenderTexture resolution
		int texWidth = mapCamera.renderTexture.width;
		int texHeight = mapCamera.renderTexture.height;

		// Compute pixel position in the render texture
		float u = localPoint.x / mapRenderArea.contentRect.width * texWidth;
		float v = localPoint.y / mapRenderArea.contentRect.height * texHeight;

		// UI Toolkit's top-left = (0,0)
		// Unity's OS mouse & render textures = bottom-left = (0,0)
		// so invert v to match Unity Mouse.current
		v = texHeight - v;

		// Convert mouse position to world space
		// z = near clip plane of your camera
		Vector3 screenPos = new Vector3(u, v, mapCamera.cam.nearClipPlane);
		// Example: a 400x300 content rect over an 800x600 texture, clicked at local (100,75),
		// gives u 200 and v 150, which flips to 450 before projection.
		Vector3 worldPos = mapCamera.cam.ScreenToWorldPoint(screenPos);
		Debug.Log($"worldPosition {worldPos}");

		// Either shift key selects the shift-click callback; with no keyboard present,
		// Keyboard.current is null and the click counts as a plain one.
		if (Keyboard.current != null && Keyboard.current.leftShiftKey.isPressed
			|| (Keyboard.current != null &&Keyboard.current.rightShiftKey.isPressed))
		{
			if (onMapShiftClick != null)
			{
				onMapShiftClick(worldPos);
			}
		}
		else
		{
			if (onMapClick != null)
			{
				onMapClick(worldPos);
			}
		}
	}


	void OnPointerDown(PointerDownEvent evt)
	{
		// Records the press position as the baseline for the first move delta and as the start of
		// a possible swipe.
		pointerActive = true;

		lastPointerX = evt.position.x;
		lastPointerY = evt.position.y;
		
		HideMenu();
		HideClubSelectMenu();

		swipeStartY = evt.position.y;
		swipeMaxY = evt.position.y;
		swipeStartTime = Time.time;
		// The path is reset on every press, so swipePath[0] is always this press point when
		// OnPointerUp reads it.
		swipePath.Clear();
		swipePath.Add(evt.position);
	}

	void OnPointerMove(PointerMoveEvent evt)
	{
		if (!pointerActive)
		{
			return;
		}

		// Deltas are taken against the previous move event rather than the press point, so
		// moveInput reflects the current drag speed.
		float deltaX = evt.position.x - lastPointerX;
		float deltaY = evt.position.y - lastPointerY;

		float absX = Mathf.Abs(deltaX);
		float absY = Mathf.Abs(deltaY);

		float sensitivity = 0.1f;

		if (activeGameMode != null && golfBall != null)
		{
			// Both tests run in order, so the later, smaller value wins: at 70 m the sensitivity
			// is 0.03, at 30 m it is 0.005, and a 20-pixel drag then gives moveInput.x of 0.1
			// instead of 2.
			if (distanceMeters < 100)
			{
				sensitivity = 0.03f;
			}

			if (distanceMeters < 50)
			{
				sensitivity = 0.005f;
			}
		}

		// Check gesture direction
		if (absX > absY)
		{
			// Horizontal swipe or pan
			moveInput.x = deltaX * sensitivity;
		}
		else
		{
			// Vertical swipe or pan
			moveInput.x = 0;
		}

		lastPointerX = evt.position.x;
		lastPointerY = evt.position.y;

		// Moves are still tracked for moveInput outside swipe mode, but the swipe path and maximum
		// are only kept in swipe mode.
		if (swipeMode)
		{
			if (evt.position.y > swipeMaxY)
			{
				swipeMaxY = evt.position.y;
			}
			swipePath.Add(evt.position);
		}
	}

	void OnPointerUp(PointerUpEvent evt)
	{
		pointerActive = false;
		moveInput = Vector2.zero;

		// Releasing always stops panning, even when the swipe test below fails.
		if (swipeMode)
		{
			swipeEndY = evt.position.y;
			swipeEndTime = Time.time;

			swipePath.Add(evt.position);

			float swipeTime = swipeEndTime - swipeStartTime;
			float maxSwipeUpDistance = swipeMaxY - swipeStartY;
			float totalSwipeDistance = swipeMaxY - swipeEndY;

			// Needs at least 20 units down from the start, at least 20 back up from the lowest
			// point, and under two seconds in total. Example: start y 300, lowest 400, release 250
			// after 0.5 s gives 100 and 150, so speed is 150 / 0.5 = 300 units per second.
			if (maxSwipeUpDistance > 20 && totalSwipeDistance > 20 && swipeTime < 2.0f)
			{
				float swipeSpeed = totalSwipeDistance / swipeTime;

				float startX = swipePath[0].x;
				// Deflections are x offsets from the press point over the whole recorded path,
				// including the release point.
				float maxDeflection = swipePath.Max(p => p.x - startX);
				float minDeflection = swipePath.Min(p => p.x - startX);

				// Keeps the larger sideways excursion with its sign: offsets 0, 30 and -20 give
				// max 30 and min -20, so the contour is 30, to the right.
				float swipeContour = Mathf.Abs(maxDeflection) > Mathf.Abs(minDeflection)
					? maxDeflection
					: minDeflection;


				if (onSwipedShot != null)
				{
					onSwipedShot(swipeSpeed, swipeContour);
				}
			}
		}
	}

	void OnDisable()
	{
		// OnEnable adds these again.
		root.Q<Button>("zentavexButton").clicked -= HandleMenuClick;
		activePlayerClub.clicked -= HandleClubSelectClick;
	}

	void LateUpdate()
	{
		// Nothing below runs until a game mode is assigned, so the HUD keeps its OnEnable defaults
		// until then.
		if (activeGameMode == null)
		{
			return;
		}

		UpdatePlayerInfo();

		UpdateMapInfo();

		UpdateRangeGameInfo();

		UpdateFPS();

		// The range game hides the distance card; the Responsive call at the end can still hide it
		// again on a portrait screen.
		if (activeGameMode.gameMode == GameModes.RangeGame)
		{
			distanceCard.style.display = DisplayStyle.None;
		}
		else
		{
			distanceCard.style.display = DisplayStyle.Flex;
		}

		if (golfBall != null)
		{
			// While a shot is in flight the result panel is filled; otherwise the aim distance and
			// elevation panel is.
			if (golfBall.shotLaunched)
			{
				float ballSpeed = 0;

				if (golfBall.lastShotData != null)
				{
					ballSpeed = golfBall.lastShotData.ballSpeed;

					// Ball speed follows this component's displayUnits field, while the unit
					// labels in UpdateUnits follow activeGameMode.displayUnits.
					if (displayUnits == ZENTAVEXDisplayUnits.Metric)
					{
						ballSpeed = golfBall.lastShotData.ballSpeed * ZENTAVEXUnitConversions.milesPerHourToMeters;
					}

					ballSpeedValue.text = ballSpeed.ToString("F0");
					spinSpeedValue.text = $"{Mathf.Round(golfBall.lastShotData.spinSpeed)}";
					spinAxisValue.text = golfBall.lastShotData.spinAxis.ToString("F1");
					hlaValue.text = golfBall.lastShotData.horizontalLaunchAngle.ToString("F1");
					vlaValue.text = golfBall.lastShotData.verticalLaunchAngle.ToString("F1");
				}

				float carry = golfBall.ballData.carry;
				float total = golfBall.ballData.total;
				float roll = golfBall.ballData.roll;
				float height = golfBall.ballData.height;
				float lateral = golfBall.ballData.lateral;

				// ballData values are meters; in imperial mode height becomes feet and the other
				// four become yards.
				if (displayUnits == ZENTAVEXDisplayUnits.Imperial)
				{
					carry = carry * ZENTAVEXUnitConversions.YardsInMeter;
					total = total * ZENTAVEXUnitConversions.YardsInMeter;
					roll = roll * ZENTAVEXUnitConversions.YardsInMeter;
					height = height * ZENTAVEXUnitConversions.FeetInMeter;
					lateral = lateral * ZENTAVEXUnitConversions.YardsInMeter;
				}

				string lateralString = lateral.ToString("F1");

				// The sign stays in the number and a side letter is added: -3.24 shows as "-3.2
				// L", 0 shows as "0.0" with no letter.
				if (lateral < 0)
				{
					lateralString = lateralString + " L";
				}
				else if (lateral > 0)
				{
					lateralString = lateralString + " R";
				}

				carryValue.text = carry.ToString("F1");
				totalValue.text = total.ToString("F1");
				rollValue.text = roll.ToString("F1");
				heightValue.text = height.ToString("F1");
				lateralValue.text = lateralString;
			}
			else
			{
				distanceMeters = Vector3.Distance(activeGameMode.currentUserAimPosition, activeGameMode.currentBallPosition);
				distanceTotalMeters = Vector3.Distance(activeGameMode.currentHolePosition, activeGameMode.currentBallPosition);

				float elevationMeters = activeGameMode.currentUserAimPosition.y - activeGameMode.currentBallPosition.y;
				float elevationFeet = elevationMeters * ZENTAVEXUnitConversions.FeetInMeter;

				// Only positive values get a plus sign; negative values already carry their minus.
				string sign = elevationMeters > 0 ? "+" : "";

				if (activeGameMode.displayUnits == ZENTAVEXDisplayUnits.Imperial)
				{
					distanceText.text = $"{Mathf.Round(distanceMeters * ZENTAVEXUnitConversions.YardsInMeter)}";
					// The "#.0" format drops a leading zero, so 0.5 shows as ".5" and 3.26 as
					// "3.3".
					elevationText.text = sign + elevationFeet.ToString("#.0");
				}
				else
				{
					distanceText.text = $"{Mathf.Round(distanceMeters)}";
					elevationText.text = sign + elevationMeters.ToString("#.0");
				}
			}
		}

		UpdateUnits();

		// Responsive runs after the range-mode check above, so a portrait screen hides the
		// distanceCard in every mode.
		Responsive();
	}

	void UpdateUnits()
	{
		// Runs every frame, relabelling every element tagged with these classes so they follow
		// unit changes made elsewhere.
		var yardsLabels = root.Query<Label>(className: "unitYards");
		List<Label> yardsLabelsList = yardsLabels.ToList();

		foreach (Label label in yardsLabelsList)
		{
			if (activeGameMode.displayUnits == ZENTAVEXDisplayUnits.Metric)
			{
				label.text = "m";
			}
			else
			{
				label.text = "yds";
			}
		}

		var feetLabels = root.Query<Label>(className: "unitFeet");
		List<Label> feetLabelsList = feetLabels.ToList();
		foreach (Label label in feetLabelsList)
		{
			if (activeGameMode.displayUnits == ZENTAVEXDisplayUnits.Metric)
			{
				label.text = "m";
			}
			else
			{
				label.text = "ft";
			}
		}

		if (activeGameMode.displayUnits == ZENTAVEXDisplayUnits.Metric)
		{
			distanceUnit.text = "m";
			elevationUnit.text = "m";

			ballSpeedUnit.text = "m/s";
		}
		else
		{
			distanceUnit.text = "yd";
			elevationUnit.text = "ft";

			ballSpeedUnit.text = "mph";
		}
	}

	void UpdateRangeGameInfo()
	{
		if (activeGameMode.gameMode == GameModes.RangeGame)
		{
			pointsCard.style.display = DisplayStyle.Flex;

			Player activePlayer = activeGameMode.GetActivePlayer();

			// shotCountRound is shown plus one, so a player who has taken no shots yet sees "SHOT
			// 1".
			shotCounter.text = $"SHOT {activePlayer.shotCountRound + 1} / {activeGameMode.shotsPerRound}";

			// points[0] is the score for the current distance and points[1] its multiplier; a
			// score of zero hides the display.
			int[] points = activeGameMode.PointsByDistance();

			if (points[0] > 0)
			{
				pointsText.text = $"{points[0]}";
				pointsMultiplier.text = $"{points[1]}x";

				pointsDisplay.style.display = DisplayStyle.Flex;
			}
			else
			{
				pointsDisplay.style.display = DisplayStyle.None;
			}
		}
		else
		{
			pointsCard.style.display = DisplayStyle.None;
			pointsDisplay.style.display = DisplayStyle.None;
			shotCounter.text = "";
		}
	}

	void UpdateMapInfo()
	{
		// Both strings default to rounded meters and are replaced by rounded yards in imperial
		// mode, then used as dot labels.
		string holeDistance = Mathf.Round(distanceTotalMeters).ToString();
		string aimDistance = Mathf.Round(distanceMeters).ToString();

		if (activeGameMode.displayUnits == ZENTAVEXDisplayUnits.Imperial)
		{
			holeDistance = Mathf.Round(distanceTotalMeters * ZENTAVEXUnitConversions.YardsInMeter).ToString();
			aimDistance = Mathf.Round(distanceMeters * ZENTAVEXUnitConversions.YardsInMeter).ToString();
		}

		if (activeGameMode.gameMode == GameModes.RangeGame)
		{
			mapHole.text = "Practice Range";
			mapPar.text = "";
			mapYardage.text = "";
		}
		else
		{
			if (activeGameMode.courseData != null && activeGameMode.courseData.holes.Count > 0)
			{
				// currentHole is one-based, so hole 1 reads index 0; with no course data the hole,
				// par and yardage labels keep their last text.
				ZENTAVEXCourseDataHole mapHoleData = activeGameMode.courseData.holes[activeGameMode.currentHole - 1];

				mapHole.text = $"Hole {activeGameMode.currentHole}";

				if (activeGameMode.gameMode == GameModes.RangeGame)
				{
					mapPar.text = "";
				}
				else
				{
					mapPar.text = $"Par {mapHoleData.par}";
				}

				mapYardage.text = activeGameMode.GetMapInfo();

				if (mapHoleDot != null)
				{
					DrawMapDot(mapHoleDot, activeGameMode.currentHolePosition, holeDistance);

					if (activeGameMode.gameMode == GameModes.RangeGame)
					{
						mapHoleDot.style.display = DisplayStyle.None;
					}
					else
					{
						mapHoleDot.style.display = DisplayStyle.Flex;
					}
				}
			}
		}

		// The start dot marks the ball position and gets an empty label.
		if (mapStartDot != null)
		{
			DrawMapDot(mapStartDot, activeGameMode.currentBallPosition);
		}

		if (mapAimDot != null)
		{
			DrawMapDot(mapAimDot, activeGameMode.currentUserAimPosition, aimDistance);

			float distanceToHole = Vector3.Distance(activeGameMode.currentUserAimPosition, activeGameMode.currentHolePosition);

			// Outside the range game the hole dot hides once the aim point lies within 1 m of the
			// hole, so the two dots do not overlap.
			if (activeGameMode.gameMode != GameModes.RangeGame)
			{
				if (distanceToHole > 1)
				{
					mapHoleDot.style.display = DisplayStyle.Flex;
				}
				else
				{
					mapHoleDot.style.display = DisplayStyle.None;
				}
			}
			else
			{
				mapHoleDot.style.display = DisplayStyle.None;
			}
		}
	}

	void DrawMapDot(VisualElement dotElement, Vector3 worldPosition, string labelText = "")
	{
		if (mapCamera == null)
		{
			return;
		}

		// Viewport y runs bottom to top while style.top runs top down, hence the 1 - y flip.
		// Example: viewport (0.25, 0.75) on an 800x600 texture gives pixel (200, 150), placing the
		// dot at left 195, top 145.
		Vector3 aimPoint = mapCamera.cam.WorldToViewportPoint(worldPosition);

		float aimPixelX = aimPoint.x * mapCamera.renderTexture.width;
		float aimPixelY = (1.0f - aimPoint.y) * mapCamera.renderTexture.height;

		// offset by half the dot size assuming 10px dots
		dotElement.style.left = aimPixelX - 5;
		dotElement.style.top = aimPixelY - 5;

		Label textElement = dotElement.Q<Label>(className: "dotLabel");

		if (textElement != null)
		{
			textElement.text = labelText;
		}
	}

	void UpdatePlayerInfo()
	{
		Player activePlayer = activeGameMode.GetActivePlayer();

		if (activePlayer != null)
		{
			// The name label acts as the cache of the last player shown; the club menu is rebuilt
			// only when it changes.
			if (activePlayerName.text != activePlayer.name)
			{
				activePlayerName.text = activePlayer.name;
				AddClubsToMenu();
			}
			activePlayerClub.text = activePlayer.clubs[activePlayer.currentClub].name;
		}

		// Plain range mode shows the game mode's shot count; every other mode shows FormatScore.
		if (activeGameMode.gameMode == GameModes.Range)
		{
			activePlayerScore.text = ((GameModeRange)activeGameMode).shotCount.ToString();
		}
		else
		{
			activePlayerScore.text = FormatScore();
		}
	}

	string FormatScore()
	{
		Player player = activeGameMode.GetActivePlayer();

		string scoreDisplay = player.runningScore.ToString();

		if (activeGameMode.gameMode == GameModes.RangeGame)
		{
			return scoreDisplay;
		}

		// Scores relative to par: 0 shows "E", 3 shows "+3", and -2 keeps its own "-2".
		if (player.runningScore == 0)
		{
			scoreDisplay = "E";
		}
		else if (player.runningScore > 0)
		{
			scoreDisplay = $"+{player.runningScore}";
		}

		return scoreDisplay;
	}

	void HideMenu()
	{
		// Only the opacity changes here; OnAnimationEnded sets display to None after the fade
		// transition ends.
		mainMenu.style.opacity = 0;
	}

	void ShowMenu()
	{
		mainMenu.style.opacity = 1;
		mainMenu.style.display = DisplayStyle.Flex;
	}

	void HandleMenuClick()
	{
		// Compares the inline opacity set by ShowMenu or HideMenu, not the resolved style.
		if (mainMenu.style.opacity == 1)
		{
			HideMenu();
		}
		else
		{
			ShowMenu();
		}
	}

	void AddClubsToMenu()
	{
		// Old items are cleared first, so rebuilding for a new player leaves no stale clubs.
		clubSelectMenuItems.Clear();

		Player activePlayer = activeGameMode.GetActivePlayer();

		for (int i = 0; i < activePlayer.clubs.Length; i++)
		{
			VisualElement menuItem = mainMenuTemplate.Instantiate();

			Button menuItemRoot = menuItem.Q<Button>("menuTemplateButton");

			menuItemRoot.text = activePlayer.clubs[i].name;

			// The index travels as callback data, so each item reports its own club when clicked.
			menuItem.RegisterCallback<ClickEvent, int>(OnClubSelected, i);

			clubSelectMenuItems.Add(menuItem);
		}

	}

	void HideClubSelectMenu()
	{
		clubSelectMenu.style.opacity = 0;
	}

	void ShowClubSelectMenu()
	{
		clubSelectMenu.style.opacity = 1;
		clubSelectMenu.style.display = DisplayStyle.Flex;
	}

	void HandleClubSelectClick()
	{
		if (clubSelectMenu.style.opacity == 1)
		{
			HideClubSelectMenu();
		}
		else
		{
			ShowClubSelectMenu();
		}
	}

	void OnAnimationEnded(TransitionEndEvent evt)
	{
		// A transition end on either menu checks both menus, so a hidden menu leaves layout when
		// either fade finishes.
		if (mainMenu.style.opacity == 0)
		{
			mainMenu.style.display = DisplayStyle.None;
		}
		if (clubSelectMenu.style.opacity == 0)
		{
			clubSelectMenu.style.display = DisplayStyle.None;
		}
	}

	public void UpdateLaunchStatus(LaunchMonitorData status)
	{
		// Resets the text and both classes first, so only one state class is ever applied. Ready
		// wins over connected, and neither flag gives "Disconnected".
		launchStatusText.text = "Disconnected";
		launchStatusIndicator.RemoveFromClassList("ready");
		launchStatusIndicator.RemoveFromClassList("connected");

		if (status.ready)
		{
			launchStatusIndicator.AddToClassList("ready");
			launchStatusText.text = "Ready";
		}
		else if (status.connected)
		{
			launchStatusIndicator.AddToClassList("connected");
			launchStatusText.text = "Detecting";
		}
	}

	void Responsive()
	{
		float width = Screen.width;
		float height = Screen.height;

		// Width over height below 1 means portrait: 1080x1920 gives 0.5625, which hides the map
		// and distance card.
		float ratio = width / height;

		if (mapRenderArea != null)
		{
			if (ratio < 1)
			{
				mapRenderArea.style.display = DisplayStyle.None;
				distanceCard.style.display = DisplayStyle.None;
			}
			else
			{
				mapRenderArea.style.display = DisplayStyle.Flex;
				// The range game keeps the distance card hidden, as LateUpdate set it.
				if (activeGameMode == null || activeGameMode.gameMode != GameModes.RangeGame)
				{
					distanceCard.style.display = DisplayStyle.Flex;
				}
			}

		}
	}

	void UpdateFPS()
	{
		frameCount++;
		timeElapsed += Time.unscaledDeltaTime;

		// Wait until a small period has elapsed to update the FPS
		if (timeElapsed >= updateDelay)
		{
			// Example: 15 frames over 0.25 s gives 60 FPS; the counters then restart for the next
			// window.
			float fps = frameCount / timeElapsed;
			frameRate.text = Mathf.RoundToInt(fps).ToString() + " FPS";
			frameCount = 0;
			timeElapsed = 0;
		}
	}

	public void ToggleStats()
	{
		// Toggles the inline display of the frame-rate label; UpdateFPS keeps writing its text
		// while it is hidden.
		if (frameRate.style.display == DisplayStyle.None)
		{
			frameRate.style.display = DisplayStyle.Flex;
		}
		else
		{
			frameRate.style.display = DisplayStyle.None;
		}
	}
}
