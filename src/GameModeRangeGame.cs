/*
 * Runs a target game over the course holes. Each shot scores points by how close it lands to the
 * hole on the green. Every player takes shotsPerRound shots per hole, and the same player shoots
 * until their quota is done before SelectNextPlayer moves on, the next hole begins or
 * onRoundFinished fires.
 */
using UnityEngine;

public class GameModeRangeGame : GameModeBase
{
    public GameModeRangeGame(GameModes _gameMode, GameManager _gameManager) : base(_gameMode, _gameManager)
    {
    }

    override public bool OnShotComplete()
    {
        base.OnShotComplete();

        Debug.Log("OnShotComplete");

        Player player = GetActivePlayer();
        // Only result[0], the points, is added to the totals; the multiplier in result[1] is not
        // used here.
        int[] result = PointsByDistance();
        player.runningScore += result[0];
        player.score += result[0];
        player.scorecard[CurrentHoleIndex()] += result[0];
        return true;
    }

    override public void OnSetupNextShot()
    {
        gameManager.golfBall.HideTrail();

        Player activePlayer = GetActivePlayer();

        // Shots are counted at setup time. Reaching shotsPerRound resets the per-round count and
        // marks this player finished for the hole, which is what lets SelectNextPlayer move on.
        activePlayer.shotCountTotal++;
        activePlayer.shotCountRound++;
        if(activePlayer.shotCountRound >= shotsPerRound)
        {
            activePlayer.shotCountRound = 0;
            activePlayer.holesFinished[CurrentHoleIndex()] = 1;
            Debug.Log("Player round is over");
        }

        Debug.Log("OnSetupNextShot.course");

        int nextPlayerIndex = SelectNextPlayer();
        if (nextPlayerIndex == -1)
        {
            Debug.Log($"All players have finished the hole ({currentHole})");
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

        SelectClubByDistance();

        base.OnSetupNextShot();
    }
    int SelectNextPlayer()
    {
        // Starts from the current player, so they keep shooting until marked finished.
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


    /// <summary>
    /// Sets the same finished flag that OnSetupNextShot sets when the shot quota is reached.
    /// </summary>
    void FinishHole(Player player)
    {
        player.holesFinished[CurrentHoleIndex()] = 1;
    }

    override public string GetMapInfo()
    {
        ZENTAVEXCourseDataHole hole = courseData.holes[CurrentHoleIndex()];
        if (hole == null) { Debug.LogError("Unable to find current hole!"); }
        float dist = Vector3.Distance(hole.teeLocalPosition, hole.holeLocalPosition);
        // Always shown in yards, regardless of display units.
        return $"{Mathf.Round(dist*ZENTAVEXUnitConversions.YardsInMeter)} yd";
    }

    /// <summary>
    /// Returns {points, multiplier}; both stay 0 unless the ball has landed on the green.
    /// </summary>
    override public int[] PointsByDistance()
    {
        int[] result = new int[2];
        if (gameManager.golfBall.isLanded)
        {
            const int MaxPoints = 50;

            if(IsOnGreen())
            {
                // is on green
                float dist = Vector3.Distance(gameManager.golfBall.gameObject.transform.position, currentHolePosition);
                // The band is the number of whole 3 m steps from the hole, capped at 2, so the
                // multiplier is 3, 2 or 1.
                int distanceBand = Mathf.Min((int)Mathf.Floor(dist / 3), 2);
                int parMultiplier = 3 - distanceBand;
                // The distance is rounded before multiplying. Example: at 2 m the band is 0,
                // giving 48 × 3 = 144; at 4 m it is 46 × 2 = 92; at 10 m it is 40 × 1 = 40.
                result[0] = (int)Mathf.Round(MaxPoints - dist) * parMultiplier;
                result[1] = parMultiplier; // par multiplier
            }
        }
        return result;
    }
}
