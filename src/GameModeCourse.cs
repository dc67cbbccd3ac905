/*
 * Runs stroke-play golf on a course. Each completed shot adds a stroke to the active player's
 * total and to the current hole's scorecard entry. A ball that comes to rest on the green finishes
 * the hole, adding up to three putts. OnSetupNextShot then picks who plays next. It advances the
 * hole, or raises onRoundFinished after the last hole, once every player has finished. Re-hit,
 * mulligan, drop and manual-move actions change the stroke count or position and then set up the
 * next shot again.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Linq;


public class GameModeCourse : GameModeBase
{
    public GameModeCourse(GameModes _gameMode, GameManager _gameManager) : base(_gameMode, _gameManager)
    {
    }

    /// <summary>
    /// Adds addToScore (the auto-putt strokes) to both the running total and the hole's scorecard
    /// entry. It marks the hole finished so SelectNextPlayer skips this player, and adds the hole
    /// result relative to par to runningScore. Example: a scorecard of 3 plus 2 putts gives 5, so
    /// on a par 4 runningScore rises by 1.
    /// </summary>
    private void FinishHole(Player player, int addToScore = 0)
    {
        previousShotScore = addToScore;
        player.score += addToScore;
        player.scorecard[CurrentHoleIndex()] += addToScore;
        int scoreForHole = player.scorecard[CurrentHoleIndex()];
        player.holesFinished[CurrentHoleIndex()] = 1;

        ZENTAVEXCourseDataHole hole = courseData.holes[CurrentHoleIndex()];
        player.runningScore += (scoreForHole - hole.par);
    }

    override public bool OnShotComplete()
    {
        // hit into water? show error modal
        if (gameManager.golfBall.isInWaterHazard)
        {
            // Returns before base.OnShotComplete and before any stroke or position update, so the
            // score and positions still describe the ball before this shot; TakeDrop and TakeReHit
            // add the stroke themselves.
            Debug.Log("[gameManager] SHOW WATER Dialog");
            gameManager.gameCamera.isTracking = false;
            gameManager.uiHazardDialog.ShowDialog();
            return false;
        }

        base.OnShotComplete();

        Player activePlayer = GetActivePlayer();
        activePlayer.score++;
        activePlayer.scorecard[CurrentHoleIndex()]++;
        // The pre-shot position is kept so TakeMulligan can put the ball back there.
        activePlayer.lastPosition = activePlayer.currentPosition;
        activePlayer.currentPosition = gameManager.golfBall.gameObject.transform.position;
        activePlayer.currentSurface = gameManager.golfBall.currentSurface;

        // Check flags for possible hole finish
        if (IsOnGreen())
        {
            float dist = Vector3.Distance(gameManager.golfBall.gameObject.transform.position, currentHolePosition);
            // One putt per started 3 m of distance to the hole, capped at three. Example: 2 m
            // gives floor(0.67)+1 = 1, 4.5 m gives 2, and 7 m or more gives 3.
            int autoPutts = Mathf.Min((int)Mathf.Floor(dist / 3) + 1, 3);
           
            Debug.Log($"Auto-putting for +{autoPutts} ({dist}m)");
            // A holed ball adds no putts, but the hole is still finished through FinishHole.
            int addToScore = IsInHole() ? 0 : autoPutts;
            FinishHole(activePlayer, addToScore);
        }

        return true;
    }

    override public void OnSetupNextShot()
    {
        gameManager.golfBall.HideTrail();

        // A result of -1 means every player has finished the current hole.
        int nextPlayerIndex = SelectNextPlayer();
        if (nextPlayerIndex == -1)
        {
            Debug.Log($"All players have finished the hole ({currentHole})");
            // The round ends only when currentHole equals the number of holes; any other value
            // moves on with AdvanceHole.
            if (currentHole == courseData.holes.Count)
            {
                Debug.Log("Round finished!");
                if(onRoundFinished != null)
                {
                    onRoundFinished.Invoke();
                }
            }
            else
            {
                AdvanceHole();
            }
        }
        else
        {
            activePlayerIndex = nextPlayerIndex;
        }

        Player activePlayer = GetActivePlayer();
        // Reads the stored position, so moves made by TakeMulligan, TakeDrop or ManuallyMoveBall
        // take effect here.
        currentBallPosition = activePlayer.currentPosition;
    
        FindAimPoint();
        SelectClubByDistance();
        gameManager.aimStick.SetActive(true);

        base.OnSetupNextShot();
    }

    /// <summary>
    /// Scans from activePlayerIndex itself, wrapping with the modulo, so the current player keeps
    /// playing until they finish the hole. Example: with three players, active index 1 and player 1
    /// finished, the indices are checked in the order 1, 2, 0.
    /// </summary>
    int SelectNextPlayer()
    {
        for (int i = activePlayerIndex; i < activePlayerIndex+playerList.Count; i++)
        {
            int nextPlayerIndex = i % playerList.Count;
            Debug.Log($"Checking for next player.. index: {nextPlayerIndex}, name: {playerList[nextPlayerIndex].name}, finished: {playerList[nextPlayerIndex].holesFinished[CurrentHoleIndex()]}");

            if (playerList[nextPlayerIndex].holesFinished[CurrentHoleIndex()] == 0)
            {
                return nextPlayerIndex;
            }
        }

        return -1;
    }

    override public string GetMapInfo()
    {
        ZENTAVEXCourseDataHole hole = courseData.holes[CurrentHoleIndex()];
        if (hole == null) { Debug.LogError("Unable to find current hole!"); }
        // The length shown is the straight tee-to-hole distance, converted to yards only for
        // imperial display.
        float dist = Vector3.Distance(hole.teeLocalPosition, hole.holeLocalPosition);

        if (displayUnits == ZENTAVEXDisplayUnits.Imperial)
        {
            return $"{Mathf.Round(dist * ZENTAVEXUnitConversions.YardsInMeter)} yd";
        }
        else
        {
            return $"{Mathf.Round(dist)} m";
        }
    }

    /// <summary>
    /// Adds a penalty stroke but leaves currentPosition unchanged, so the next shot starts from the
    /// stored position; after a water shot that is still the pre-shot spot.
    /// </summary>
    public override void TakeReHit()
    {
        Player activePlayer = GetActivePlayer();
        activePlayer.score = activePlayer.score + 1;
        activePlayer.scorecard[CurrentHoleIndex()]++;
        OnSetupNextShot();
    }

    /// <summary>
    /// In water, OnShotComplete counted no stroke, so only a new setup is needed. Otherwise the
    /// shot is undone once: position and stroke revert, and because lastPosition stays the same, a
    /// second mulligan finds the two positions equal and does nothing.
    /// </summary>
    public override void TakeMulligan()
    {
        Player activePlayer = GetActivePlayer();

        if(gameManager.golfBall.isInWaterHazard)
        {
            OnSetupNextShot();
            return;
        }

        if (activePlayer.currentPosition != activePlayer.lastPosition)
        {
            activePlayer.currentPosition = activePlayer.lastPosition;
            activePlayer.score--;
            activePlayer.scorecard[CurrentHoleIndex()]--;
            OnSetupNextShot();
        }
    }

    public override void TakeDrop()
    {
        Player activePlayer = GetActivePlayer();
        // The penalty stroke is added first; if no drop point is found, the stored position is
        // kept and play continues from there.
        activePlayer.score++;
        activePlayer.scorecard[CurrentHoleIndex()]++;

        if (gameManager.golfBall.activeCollider == null)
        {
            Debug.LogError("No active collider!");
            return;
        }

        // The ball's landing point serves as the hazard entry for the search.
        Vector3? dropPosition = FindDropPosition(gameManager.golfBall.activeCollider, gameManager.golfBall.positionLanded, currentHolePosition);

        if (dropPosition.HasValue)
        {
            activePlayer.currentPosition = dropPosition.Value;
            currentBallPosition = activePlayer.currentPosition;
        } else
        {
            Debug.LogError("Could not find nearby drop point! Fallback to previous location");
        }

        OnSetupNextShot();
    }

    public override void OnShotStart()
    {
        gameManager.aimStick.SetActive(false);
    }

    public override void ManuallyMoveBall(Vector3 newPosition)
    {
        gameManager.golfBall.Reset();
        // When a ground height is found, the ball is set 0.06 above it; otherwise the given y is
        // kept.
        float? groundY = GroundUtils.GetGroundY(newPosition.x, newPosition.z, 1000f);
        if (groundY != null)
        {
            newPosition.y = (float)groundY + 0.06f;
        }

        Player activePlayer = GetActivePlayer();
        // A manual move is no stroke, so it leaves TakeMulligan nothing to undo.
        activePlayer.lastPosition = newPosition;
        activePlayer.currentPosition = newPosition;
        OnSetupNextShot();
    }

    // Used for Hazards and OB
    Vector3? FindDropPosition(Collider hazard, Vector3 entryPos, Vector3 holePos)
    {
        // Surfaces are matched by a lowercased object name that starts with one of these prefixes.
        string[] validPrefixes = { "rough", "fairway", "first_cut", "base" };
        float entryDistToHole = Vector2.Distance(new Vector2(entryPos.x, entryPos.z), new Vector2(holePos.x, holePos.z));

        // The search covers 24 directions 15° apart, with radii from 3 to 79 in 1 m steps, which
        // is 1848 downward rays.
        int angleSteps = 24;
        float minRadius = 3f;
        float maxRadius = 80f;
        float radiusStep = 1f;
        float dropOffset = 2.5f;

        Vector3? bestDropPoint = null;
        float bestDistToEntry = float.MaxValue;
        Vector3 bestDirection = Vector3.zero;

        for (int i = 0; i < angleSteps; i++)
        {
            float angle = 2 * Mathf.PI * i / angleSteps;
            Vector3 dir = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle));

            for (float radius = minRadius; radius < maxRadius; radius += radiusStep)
            {
                Vector3 checkPos = entryPos + dir * radius;
                // Each ray starts 20 above the entry height and reaches 50, so only surfaces
                // between 20 above and 30 below the entry are found.
                Vector3 rayOrigin = new Vector3(checkPos.x, entryPos.y + 20f, checkPos.z);

                if (Physics.Raycast(rayOrigin, Vector3.down, out RaycastHit hit, 50f))
                {
                    Collider hitCollider = hit.collider;
                    string hitName = hitCollider.gameObject.name.ToLower();

                    if (hitCollider != hazard &&
                        validPrefixes.Any(prefix => hitName.StartsWith(prefix)))
                    {
                        Vector2 checkXZ = new Vector2(checkPos.x, checkPos.z);
                        Vector2 holeXZ = new Vector2(holePos.x, holePos.z);
                        float checkDistToHole = Vector2.Distance(checkXZ, holeXZ);

                        // Keeps the drop no nearer the hole than the entry, measured on the XZ
                        // plane.
                        if (checkDistToHole >= entryDistToHole)
                        {
                            // Squared XZ distance is enough for ranking; the strict comparison
                            // keeps the earliest direction on ties.
                            float distToEntry = (new Vector2(hit.point.x, hit.point.z) - new Vector2(entryPos.x, entryPos.z)).sqrMagnitude;

                            if (distToEntry < bestDistToEntry)
                            {
                                bestDropPoint = hit.point;
                                bestDistToEntry = distToEntry;
                                bestDirection = dir;
                            }
                        }
                    }
                }
            }
        }

        if (bestDropPoint.HasValue)
        {
            // Pushes the chosen point a further 2.5 along its search direction, away from the
            // hazard edge.
            Vector3 safeOutwardPoint = bestDropPoint.Value + bestDirection.normalized * dropOffset;

            if (Physics.Raycast(safeOutwardPoint + Vector3.up * 20f, Vector3.down, out RaycastHit offsetHit, 50f))
            {
                string hitName = offsetHit.collider.gameObject.name.ToLower();
                if (validPrefixes.Any(prefix => hitName.StartsWith(prefix)))
                {
                    return offsetHit.point;
                }
            }

            // When the pushed-out point isn't on a valid surface, the verified best point is used.
            return bestDropPoint;
        }

        return null;
    }


}
