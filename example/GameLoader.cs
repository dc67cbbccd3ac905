// The start: builds what Unity's GameLoader scene holds, with the game's own classes wired as in its inspector.
using UnityEngine;
using UnityEngine.UIElements;

public static class GameLoader
{
    /// <summary>
    /// Makes the main camera, the heads-up panel and the GameManager; GameManager.Start runs on the
    /// first frame and makes the rest (ball, aim stick, IPC, dialogs, map camera).
    /// </summary>
    public static GameManager Build(string bundlePath = null, GameModes gameMode = GameModes.Range)
    {
        var cameraObject = new GameObject("Main Camera");
        cameraObject.AddComponent<Camera>();
        var gameCamera = cameraObject.AddComponent<GameCamera>();

        var panelSettings = ScriptableObject.CreateInstance<PanelSettings>();
        var panelObject = new GameObject("UIGameInformation");
        var document = panelObject.AddComponent<UIDocument>();
        document.panelSettings = panelSettings;
        document.visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/GameInformation");
        var gameInformation = panelObject.AddComponent<GameInformation>();

        var gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        gameManager.ballPrefab = Resources.Load<GameObject>("Prefabs/GolfBall");
        gameManager.aimStickPrefab = Resources.Load<GameObject>("Prefabs/AimStick");
        gameManager.gameCamera = gameCamera;
        gameManager.uiGameInformation = gameInformation;
        gameManager.uiPanelSettings = panelSettings;
        gameManager.bundlePath = bundlePath;
        gameManager.gameMode = gameMode;
        return gameManager;
    }
}
