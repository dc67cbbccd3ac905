/*
 * Runs a driving-range mode. Start and aim points come from a ZENTAVEXRangeData object in the
 * scene, or, if none exists, from objects named StartPoint and AimPoint. Shots are only counted,
 * and changing club moves the aim stick to that club's distance.
 */
using System;
using UnityEngine;

public class GameModeRange : GameModeBase
{
    public int shotCount = 0;
    public ZENTAVEXRangeData rangeData;

    public GameModeRange(GameModes _gameMode, GameManager _gameManager) : base(_gameMode, _gameManager)
    {
    }

    override public string GetMapInfo()
    {
        return "";
    }

    public override void Setup()
    {

        // rangeData has to be looked up before FindStartPoint and FindAimPoint, because both
        // prefer it over the named objects.
        rangeData = UnityEngine.Object.FindFirstObjectByType<ZENTAVEXRangeData>();
        if (rangeData == null)
        {
            Debug.LogError("Unable to find object with ZENTAVEXRangeData!");
        }

        FindStartPoint();
        FindAimPoint();
        gameManager.golfBall.HideTrail();
    }

    void CreateTarget()
    {
    }

    public override void FindStartPoint()
    {
        if (rangeData != null)
        {
            // With range data present, the StartPoint object is never searched for.
            currentBallPosition = rangeData.startPosition;
            return;
        }

        GameObject startObject = FindObject("StartPoint");
        if (startObject == null)
        {
            Debug.LogError("Unable to find start point of level!");
            return;
        }

        currentBallPosition = startObject.transform.position;
    }

    public override void FindAimPoint()
    {
        if (rangeData != null)
        {
            currentAimPosition = rangeData.aimPosition;
            
            // update holeposition so camera looks in proper direction
            currentHolePosition = rangeData.aimPosition;
            gameManager.aimStick.transform.position = currentAimPosition;
            return;
        }

        GameObject aimPointObject = FindObject("AimPoint");
        if (aimPointObject == null)
        {
            Debug.LogError("Unable to find initial aim point of level!");
            return;
        }

        currentAimPosition = aimPointObject.transform.position;
        gameManager.aimStick.transform.position = currentAimPosition;
    }

    override public bool OnShotComplete()
    {
        base.OnShotComplete();

        Debug.Log("Shot completed on range!");

        shotCount++;

        return true;
    }

    override public void ClubChanged()
    {
        Player activePlayer = GetActivePlayer();

        // update to recommended distance with club
        Vector3 userAimPosition = currentBallPosition;
        // The aim is placed straight along world +z from the ball, whatever currentAimPosition
        // holds. Example: a ball at z 0 with a club distance of 150 aims at z 150.
        userAimPosition.z += activePlayer.clubs[activePlayer.currentClub].distance;
        Debug.Log("Club changed, update position");

        currentUserAimPosition = userAimPosition;
        gameManager.aimStick.transform.position = currentUserAimPosition;

        base.ClubChanged();
    }

    public override void ClubUp()
    {
        base.ClubUp();
        Debug.Log("ClubUp-range");
    }
    public override void ClubDown()
    {
        base.ClubDown();
        Debug.Log("ClubDown-range");
    }

    public override void UpdateAimPosition(Vector3 newPosition)
    {
        // Only the stored aim changes; the aim stick is not moved here.
        currentAimPosition = newPosition;
    }
}
