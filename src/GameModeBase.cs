/*
 * Tracks a golf round: the players, the current hole, the ball's start spot and the aim point.
 * Game modes override its virtual hooks to drive the shot flow. Setup finds the course data in the
 * scene, places the ball at the tee, picks an aim point, builds a cup and flagstick on every
 * green, and then copies the start spot to each player. AdvanceHole repeats the per-hole steps for
 * the next hole. A shot cycle goes OnShotStart, which clears readyForShot, then OnSetupNextShot,
 * which sets it again and raises onReadyForShot; every club change ends in ClubChanged, which
 * raises onPlayerChanged. Ground heights come from downward raycasts that skip layer 2.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class GameModeBase
{
    /// <summary>
    /// One-based hole number; CurrentHoleIndex subtracts one to index courseData.holes and each
    /// scorecard, so hole 1 maps to index 0.
    /// </summary>
    public int currentHole = 1;
    public int shotsPerRound = 5;
    public GameModes gameMode;
    [HideInInspector]
    public GameManager gameManager;
    public Vector3 currentBallPosition = Vector3.zero;
    public bool readyForShot;
    public List<Player> playerList = new List<Player>();
    public GameObject cupPrefab;
    public GameObject flagstickPrefab;
    private GameCamera gameCamera;
    public int previousShotScore;
    public ZENTAVEXDisplayUnits displayUnits;
    public bool puttingEnabled;
    public ZENTAVEXCourseData courseData;
    public Vector3 currentHolePosition;
    public Vector3 currentAimPosition;
    public Vector3 currentUserAimPosition;
    /// <summary>
    /// Distance in world units from the aim point inside which FindAimPoint treats the ball as near
    /// and switches the aim to the pin.
    /// </summary>
    private float thresholdFromAimPoint = 200f;
    /// <summary>
    /// Invoked only when non-null: onReadyForShot from OnSetupNextShot and onPlayerChanged from
    /// ClubChanged.
    /// </summary>
    public Action onReadyForShot;
    public Action onRoundFinished;
    public Action onHoleFinished;
    public Action<int> onPlayerHoleFinished; // with player id
    public Action onPlayerChanged;
    /// <summary>
    /// Index into playerList used by GetActivePlayer; AdvanceHole resets it to 0 so the first
    /// player tees off each hole.
    /// </summary>
    public int activePlayerIndex;
    public bool handledShot;


    public GameModeBase(GameModes _gameMode, GameManager _gameManager)
    {
        gameMode = _gameMode;
        gameManager = _gameManager;
        handledShot = false;
        readyForShot = true;
    }

    /// <summary>
    /// Searches only the root objects of the game scene, not their children, and returns the first
    /// one whose name matches, or null.
    /// </summary>
    public GameObject FindObject(string targetGameObjectName)
    {
        GameObject[] rootObjects = gameManager.gameScene.GetRootGameObjects();
        foreach (GameObject g in rootObjects)
        {
            if (g.name == targetGameObjectName)
            {
                return g;
            }
        }

        return null;
    }

    public Player GetActivePlayer()
    {
        // An empty list yields null, and the club methods return early on that null.
        if (playerList.Count == 0)
        {
            return null;
        }
        else
        {
            return playerList[activePlayerIndex];
        }
    }

    public void AddPlayer(string name, string id, Club[] clubs)
    {
        Player newPlayer = new Player();
        newPlayer.currentClub = 0;
        newPlayer.clubs = clubs;
        // The index equals the player's position in playerList, so it matches the values
        // activePlayerIndex takes.
        newPlayer.index = playerList.Count;
        newPlayer.runningScore = 0;
        newPlayer.score = 0;
        // One slot per hole for 18 holes; IsFirstShot treats a zero at the current hole as no
        // strokes taken yet.
        newPlayer.scorecard = new int[18];
        newPlayer.id = id;
        newPlayer.name = name;
        newPlayer.holesFinished = new int[18];
        // Takes whatever currentBallPosition holds, so a player added after Setup starts on the
        // current tee.
        newPlayer.currentPosition = currentBallPosition;
        newPlayer.currentSurface = CourseSurface.Tee;
        newPlayer.lastPosition = new Vector3(0, 0, 0);
        playerList.Add(newPlayer);
    }

    public virtual void OnSetupNextShot()
    {
        Debug.Log("OnSetupNextShot.base");
        // Set before the callback so listeners already see readyForShot as true.
        readyForShot = true;
        if (onReadyForShot != null)
        {
            onReadyForShot();
        }
    }

    public void SetPlayerPositions()
    {
        foreach (Player p in playerList)
        {
            p.currentPosition = currentBallPosition;
            // No stroke has been taken from the new start, so a mulligan there has nothing to undo.
            p.lastPosition = currentBallPosition;
        }
    }

    public virtual void OnShotStart()
    {
        readyForShot = false;
    }

    public virtual bool OnShotComplete()
    {
        Debug.Log("OnShotComplete.base");

        return true;
    }

    public virtual void ClubUp()
    {
        Debug.Log("ClubUp-gamemode");
        Player p = GetActivePlayer();
        if (p == null)
        {
            return;
        }
        // A lower index counts as "up" and index 0 is the floor; at 0 the club stays the same but
        // ClubChanged still fires.
        if (p.currentClub > 0)
        {
            p.currentClub -= 1;
        }
        ClubChanged();
    }

    public virtual void ClubDown()
    {
        Debug.Log("ClubDown-gamemode");
        Player p = GetActivePlayer();
        if (p == null)
        {
            return;
        }
        // Clamped at the last club: with 14 clubs the index stops at 13.
        if (p.currentClub + 1 < p.clubs.Length)
        {
            p.currentClub += 1;
        }
        ClubChanged();
    }

    
    public virtual void SetClubIndex(int clubIndex)
    {
        Player p = GetActivePlayer();
        if (p == null)
        {
            return;
        }
        // An index at or past the array length is ignored, yet ClubChanged is raised anyway.
        if (clubIndex < p.clubs.Length)
        {
            p.currentClub = clubIndex;
        }
        ClubChanged();
    }

    public int CurrentHoleIndex()
    {
        return currentHole - 1;
    }

    public virtual void Setup()
    {
        courseData = UnityEngine.Object.FindFirstObjectByType<ZENTAVEXCourseData>();
        if (courseData == null)
        {
            Debug.LogError("Unable to find object with ZENTAVEXCourseData!");
        }
        // The order matters: FindStartPoint sets currentBallPosition, FindAimPoint measures from
        // it, and SetPlayerPositions copies it to every player last.
        FindStartPoint();
        FindAimPoint();
        PrepareGreens();
        SetPlayerPositions(); // update to starting position
    }

    /// <summary>
    /// Casts from 50 units above the point and returns float.MinValue when nothing is hit.
    /// </summary>
    float GroundByPoint(Vector3 holePosition)
    {
        Vector3 origin = new Vector3(holePosition.x, holePosition.y + 50f, holePosition.z);
        Ray ray = new Ray(origin, Vector3.down);   // directly below origin
        float result = float.MinValue;
        // ~4 clears bit 2, so the rays skip Unity's built-in Ignore Raycast layer (layer 2) and
        // can hit every other layer.
        LayerMask hitLayer = ~4;
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, hitLayer))
        {
            result = hit.point.y;
        }
        return result;
    }
    float[] MinMaxGroundByRadius(Vector3 holePosition, float radius = 0.05f)
    {

        // The rays are spaced 2π/16 apart (22.5°) around the circle; for example i = 4 gives an
        // angle of π/2 and an offset of (0, radius).
        int sampleCount = 16;
        // Slot 0 holds the minimum and slot 1 the maximum; if no ray hits, they keep these
        // starting values.
        float[] result = new float[2] { float.MaxValue, float.MinValue };
        // Raise the ray a bit above the hole position
        Vector3 origin = new Vector3(holePosition.x, holePosition.y + 50f, holePosition.z);
        LayerMask hitLayer = ~4;
        for (int i = 0; i < sampleCount; i++)
        {
            float angle = (2f * Mathf.PI / sampleCount) * i;
            float offsetX = Mathf.Cos(angle) * radius;
            float offsetZ = Mathf.Sin(angle) * radius;

            // The point on the perimeter
            Vector3 samplePoint = origin + new Vector3(offsetX, 0, offsetZ);

            // Let's cast straight down from samplePoint
            RaycastHit hitInfo;
            Ray ray = new Ray(samplePoint, Vector3.down);

            if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, hitLayer))
            {
                float groundY = hitInfo.point.y;
                // Track min, max
                if (groundY < result[0]) result[0] = groundY;
                if (groundY > result[1]) result[1] = groundY;
            }
        }
        return result;


    }

    public virtual void PrepareGreens()
    {
        // Covers every hole in the course, not just the current one, so every green gets its cup
        // and target during Setup.
        for (int i = 0; i < courseData.holes.Count; i++)
        {
            ZENTAVEXCourseDataHole hole = courseData.holes[i];


            float[] minMax = MinMaxGroundByRadius(hole.holeLocalPosition, 0.06f);

            Debug.Log(String.Format("minmax:{0}, {1}", minMax[0], minMax[1]));


            Vector3 origin = new Vector3(hole.holeLocalPosition.x, hole.holeLocalPosition.y + 50, hole.holeLocalPosition.z);
            Ray ray = new Ray(origin, Vector3.down);
            LayerMask hitLayer = ~4;
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, hitLayer))
            {
                // hit
                Vector3 correctedPos = hole.holeLocalPosition;
                correctedPos.y = hit.point.y;
                // Both components go on whichever collider lies under the hole; the ReactiveTarget
                // is centred on the ground height directly below the hole centre.
                ReactiveTarget reactiveTarget = hit.collider.gameObject.AddComponent<ReactiveTarget>();
                reactiveTarget.gameScene = gameManager.gameScene;
                reactiveTarget.golfBall = gameManager.golfBall;
                reactiveTarget.Recenter(correctedPos);

                Vector3 golfHolePos = hole.holeLocalPosition;
                // The cup sits at the highest rim sample, taken at radius 0.06; for example, rim
                // heights from 10.02 to 10.05 place it at 10.05.
                golfHolePos.y = minMax[1];
                GolfHole golfHole = hit.collider.gameObject.AddComponent<GolfHole>();
                golfHole.gameScene = gameManager.gameScene;
                golfHole.Setup(golfHolePos);
            }
        }
    }

    public virtual void FindStartPoint()
    {
        ZENTAVEXCourseDataHole hole = courseData.holes[CurrentHoleIndex()];
        if (hole == null)
        {
            Debug.LogError("Unable to find current hole!");
        }

        Vector3 startLocalPosition = hole.teeLocalPosition;
        // Ground height comes from a ray cast down from a height of 1000; if nothing is hit, the
        // tee's stored y is kept without the 0.06 lift.
        float? groundY = GroundUtils.GetGroundY(startLocalPosition.x, startLocalPosition.z);
        if (groundY.HasValue)
        {
            startLocalPosition.y = groundY.Value + 0.06f;
        }
        currentBallPosition = startLocalPosition;
        currentHolePosition = hole.holeLocalPosition;
    }

    public virtual void FindAimPoint()
    {
        ZENTAVEXCourseDataHole hole = courseData.holes[CurrentHoleIndex()];
        if (hole == null)
        {
            Debug.LogError("Unable to find current hole!");
        }

        // Compute a direction from the tee to the hole
        Vector3 teeToHoleDir = (hole.holeLocalPosition - hole.teeLocalPosition).normalized;
        float currentDistanceFromAimPoint = Vector3.Distance(currentBallPosition, hole.aimLocalPosition);

        // Project the ball's position onto the tee->hole line
        // dot product is the "forward" distance along that direction
        float teeToBall = Vector3.Dot(currentBallPosition - hole.teeLocalPosition, teeToHoleDir);
        float teeToAimPoint = Vector3.Dot(hole.aimLocalPosition - hole.teeLocalPosition, teeToHoleDir);
        float teeToHole = Vector3.Dot(hole.holeLocalPosition - hole.teeLocalPosition, teeToHoleDir);
        // progress and passedAimPoint feed only the log line below; the choice of aim depends on
        // nearAimPoint and hasAimPoint.
        float progress = teeToBall / teeToHole;
        bool passedAimPoint = teeToBall > teeToAimPoint;
        bool nearAimPoint = currentDistanceFromAimPoint <= thresholdFromAimPoint || teeToBall>teeToAimPoint;
        Debug.Log(String.Format("[aim_point] teeToBall:{0}, nearAimPoint:{1}, progress:{2}, passedAimPoint:{3}", teeToBall, nearAimPoint, progress, passedAimPoint));

        if (hole.hasAimPoint && !nearAimPoint)
        {
            Debug.Log("Use aim point!");
            currentAimPosition = hole.aimLocalPosition;
        }
        else
        {
            Debug.Log("Use pin point!");
            currentAimPosition = hole.holeLocalPosition;
        }

        // Moves the aim-stick marker and resets the user's aim to the computed point.
        gameManager.aimStick.transform.position = currentAimPosition;
        currentUserAimPosition = currentAimPosition;

    }

    public virtual bool IsOnGreen()
    {
        // A ball counted as in the hole also counts as on the green.
        return (gameManager.golfBall.currentSurface == CourseSurface.Green || IsInHole());
    }

    public virtual bool IsInHole()
    {
        return (gameManager.golfBall.isInHole || gameManager.golfBall.currentSurface == CourseSurface.Hole || gameManager.golfBall.currentSurface == CourseSurface.FlagStick);
    }

    public virtual void AdvanceHole()
    {
        activePlayerIndex = 0;
        currentHole += 1;
        foreach (Player p in playerList)
        {
            // Surfaces are reset before the start is recomputed; FindStartPoint, FindAimPoint and
            // SetPlayerPositions then run in the same order as in Setup.
            p.currentSurface = CourseSurface.Tee;
        }

        FindStartPoint();
        FindAimPoint();
        SetPlayerPositions();
    }

    private bool IsFirstShot()
    {
        Player currentPlayer = GetActivePlayer();
        if (currentPlayer == null)
        {
            return true;
        }
        // Zero strokes on the current hole counts as a first shot, and so does having no active
        // player.
        return currentPlayer.scorecard[CurrentHoleIndex()] == 0;
    }



    public void SelectClubByDistance()
    {
        Player currentPlayer = GetActivePlayer();
        if ((currentPlayer.currentSurface == CourseSurface.Green) && puttingEnabled)
        {
            // On the green with putting enabled, the last club is always chosen; the distance loop
            // below never considers it.
            currentPlayer.currentClub = currentPlayer.clubs.Length - 1;
            return;
        }
        // select a club based on distance away + lie
        float distance = Vector3.Distance(currentBallPosition, currentAimPosition);
        int bestGuess = -1;
        int bestGuessDistance = 0;
        int maxDistance = 0;
        // The bound of Length - 1 leaves out the last club. Clubs with id "DR" are skipped unless
        // this is the first shot on the hole.
        for (int i = 0, count = currentPlayer.clubs.Length - 1; i < count; ++i)
        {
            if (IsFirstShot() || currentPlayer.clubs[i].id != "DR")
            {
                float d1 = Mathf.Abs(distance - bestGuessDistance);
                float d2 = Mathf.Abs(distance - currentPlayer.clubs[i].distance);
                // A tie keeps the earlier club. For example, at 150 units with distances 200, 160
                // and 140: 200 is taken first, then 160 (10 off versus 50), and 140 is also 10 off
                // but not strictly closer, so the result is 160.
                if (bestGuess < 0 || d2 < d1)
                {
                    bestGuess = i;
                    bestGuessDistance = currentPlayer.clubs[i].distance;
                }
                if (currentPlayer.clubs[i].distance > maxDistance)
                {
                    maxDistance = currentPlayer.clubs[i].distance;
                }
            }
        }
        currentPlayer.currentClub = bestGuess;
    }

    public virtual void ClubChanged()
    {
        if (onPlayerChanged != null)
        {
            onPlayerChanged();
        }
    }

    /// <summary>
    /// Does nothing in the base class, and neither do the other empty hooks below.
    /// </summary>
    public virtual void ManuallyMoveBall(Vector3 newPosition)
    {
    }

    public virtual void UpdateAimPosition(Vector3 newPosition)
    {
    }

    public virtual void AdvanceShot()
    {
    }

    public virtual void TakeMulligan()
    {
    }

    public virtual void TakeReHit()
    {
    }

    public virtual void TakeDrop()
    {
    }

    public virtual string GetMapInfo()
    {
        return "";
    }

    public virtual int[] PointsByDistance()
    {
        // The base returns a two-element array of zeros.
        return new int[2];
    }

}
