using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Water hazard dialog. GameManager binds the buttons to the game mode's drop, re-hit and
/// mulligan; any of them also closes the dialog.
/// </summary>
public class HazardDialog : MonoBehaviour
{
    public Button dropButton;
    public Button rehitButton;
    public Button mulliganButton;

    VisualElement hazardDialog;

    public void Setup(PanelSettings panelSettings)
    {
        UIDocument document = gameObject.AddComponent<UIDocument>();
        document.panelSettings = panelSettings;
        document.visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/HazardDialog");

        VisualElement root = document.rootVisualElement;
        hazardDialog = root.Q<VisualElement>("hazardDialog");
        dropButton = root.Q<Button>("dropButton");
        rehitButton = root.Q<Button>("rehitButton");
        mulliganButton = root.Q<Button>("mulliganButton");

        dropButton.clicked += HideDialog;
        rehitButton.clicked += HideDialog;
        mulliganButton.clicked += HideDialog;

        HideDialog();
    }

    public void ShowDialog()
    {
        hazardDialog.style.display = DisplayStyle.Flex;
    }

    public void HideDialog()
    {
        hazardDialog.style.display = DisplayStyle.None;
    }
}
