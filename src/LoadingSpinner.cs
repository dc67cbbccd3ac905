using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Full-screen overlay with a message, shown while a course loads or the game exits.
/// </summary>
public class LoadingSpinner : MonoBehaviour
{
    VisualElement loadingScreen;
    Label loadingText;

    /// <summary>
    /// Must run before ShowScreen or HideScreen, which both use the elements found here.
    /// </summary>
    public void Setup(PanelSettings panelSettings)
    {
        UIDocument document = gameObject.AddComponent<UIDocument>();
        document.panelSettings = panelSettings;
        document.visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/LoadingSpinner");

        // Both names must exist in the UXML: Q gives null for a missing one, and ShowScreen and
        // HideScreen then throw.
        loadingScreen = document.rootVisualElement.Q<VisualElement>("loadingScreen");
        loadingText = document.rootVisualElement.Q<Label>("loadingText");
    }

    public void ShowScreen(string text)
    {
        loadingText.text = text;
        loadingScreen.style.display = DisplayStyle.Flex;
    }

    public void HideScreen(string text)
    {
        loadingText.text = text;
        loadingScreen.style.display = DisplayStyle.None;
    }
}
