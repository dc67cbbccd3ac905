using UnityEngine;
using UnityEngine.SceneManagement;

public class GolfHole : MonoBehaviour
{
    public UnityEngine.SceneManagement.Scene gameScene;
    Vector3 holePosition;
    private GameObject parentObject;
    private GameObject golfCup;
    private GameObject flagStick;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Create the cup and flagstick at the given position
    public void Setup(Vector3 centerPosition)
    {
        holePosition = centerPosition;
        parentObject = new GameObject("GolfHole_" + gameObject.name);
        // Load the prefab from Resources folder

        GameObject flagStickPrefab = Resources.Load<GameObject>("Prefabs/FlagStick");
        if (flagStickPrefab != null)
        {
            // Both children are placed at the local origin with worldPositionStays false, so
            // moving the parent afterwards puts them at centerPosition.
            flagStick = Instantiate(flagStickPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
        }
        flagStick.transform.SetParent(parentObject.transform, false);

        GameObject golfCupPrefab = Resources.Load<GameObject>("Prefabs/GolfCup");
        if (golfCupPrefab != null)
        {
            golfCup = Instantiate(golfCupPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
        }
        golfCup.transform.SetParent(parentObject.transform, false);
        parentObject.transform.position = centerPosition;
        // The parent is moved into the game scene so it lives alongside the rest of the course.
        SceneManager.MoveGameObjectToScene(parentObject, gameScene);
    }

    // Move the cup and flagstick to the given position
    public void Recenter(Vector3 centerPosition)
    {
        holePosition = centerPosition;
        golfCup.transform.position = centerPosition;
        flagStick.transform.position = centerPosition;
    }
}
