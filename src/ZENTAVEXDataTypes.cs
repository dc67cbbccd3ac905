/// <summary>
/// Declares the serializable message and state classes that carry shot results, ball flight
/// figures, player and club setup, launch monitor status and control input. ReceivedJsonData is the
/// incoming envelope: its type string names the message kind, alongside optional shot, control and
/// setup payloads. Player is the one class without the Serializable attribute, and it holds each
/// player's running state, including counts, scores, positions, the current surface and club list.
/// </summary>
[System.Serializable]
public class BallData {
    public float carry;
    public float height;
    public float roll;
    public float total;
    public float lateral;
}
[System.Serializable]
public class SystemStatusEvent {
    public string type;
    public string status;
}

[System.Serializable]
public class PlayerUpdateEvent {
    public string type;
    public string playerId;
    public UnityEngine.Vector3 currentPosition;
    public Club club;
}

[System.Serializable]
public class ShotResultData {
    public string type;
    public BallData data;
    public ShotData shot;
    public Club club;
    public UnityEngine.Vector3 startPosition;
    public UnityEngine.Vector3 landPosition;
    public UnityEngine.Vector3 endPosition;
    /// <summary>
    /// ballTrail is a list of 3D points, and heightSamples, distanceSamples and lateralSamples are
    /// separate float series; nothing in this class keeps their lengths in step with each other or
    /// with the trail.
    /// </summary>
    public UnityEngine.Vector3[] ballTrail;
    public float[] heightSamples;
    public float[] distanceSamples;
    public float[] lateralSamples;
    public string playerId;
    public string sessionId;
}

[System.Serializable]
public class SettingsMessage {
    public string type;
}

[System.Serializable]
public class ShotData {
    public float ballSpeed;
    public float verticalLaunchAngle;
    public float horizontalLaunchAngle;
    public float spinAxis;
    public float spinSpeed;
}

[System.Serializable]
public class LogMessage {
    public string type;
    public string message;
    public string stack;
}

[System.Serializable]
public class MenuActionMessage {
    public string type;
    public string action;
}

[System.Serializable]
public class LaunchMonitorData {
    public bool connected;
    public bool ready;
    public float batteryLevel;
    public string firmware;
    public string statusText;
}

/// <summary>
/// Each command pairs with a ControlDataState in ControlData to say whether the input went down,
/// came up or was pressed.
/// </summary>
public enum ControlCommand {
    AimLeft,
    AimRight,
    DistanceIncrease,
    DistanceDecrease,
    ClubUp,
    ClubDown,
    Drop,
    ReHit,
    Mulligan
}

public enum ControlDataState {
    Up,
    Down,
    Pressed
}

[System.Serializable]
public class ControlData {
    public ControlCommand command;
    public ControlDataState state;
}

[System.Serializable]
public class VideoData {
    public string path;
    public float playbackSpeed;
}

/// <summary>
/// Extract these from PlayerData when you setup Player
/// </summary>
[System.Serializable]
public class Club {
    public string name;
    public string id;
    public int distance;
}

/// <summary>
/// Data from the Setup Control that defines players and clubs
/// </summary>
[System.Serializable]
public class PlayerData {
    public string name;
    public string id;
    public Club[] clubs;
}

[System.Serializable]
public class ReceivedJsonData {
    /// <summary>
    /// control and setupData sit beside shot so one class can decode any of the incoming message
    /// kinds named by type.
    /// </summary>
    public string type;
    public ShotData shot;
    public ControlData control; 
    public SetupData setupData; 
}

[System.Serializable]
public class SetupData {
    public string bundlePath;
    public bool isRemoteBundle; 
    public PlayerData[] players;
    public int shotsPerRound;
    public int roundsPerGame;
    public int gameMode;
    public bool mouseMode;
    public float cameraOffset; 
    public string parentWindowTitle;
    public int parentWindowHwnd;
    public string units;
    public bool puttingEnabled;
    public float elevation;
}

public class Player {
    public int index;
    public int shotCountTotal;
    public int shotCountRound;
    public string name;
    public string id;
    public int score;
    public int runningScore;
    /// <summary>
    /// holesFinished and scorecard have no initializer, so they stay null until some code assigns
    /// arrays to them.
    /// </summary>
    public int[] holesFinished;
    public int[] scorecard;
    public UnityEngine.Vector3 currentPosition;
    public UnityEngine.Vector3 lastPosition;
    /// <summary>
    /// currentClub is used as an index into clubs, since IsPutting compares it with the last index.
    /// </summary>
    public int currentClub;
    public string currentSurface;
    public Club[] clubs;
    /// <summary>
    /// Treats the last club in the array as the putter: with five clubs, currentClub 4 returns true
    /// and 0 to 3 return false. clubs must be set before calling, since its Length is read.
    /// </summary>
    public bool IsPutting() {
        return currentClub == clubs.Length - 1;
    }
}
