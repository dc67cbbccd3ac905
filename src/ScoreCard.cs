using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Score card overlay: a row per player with each hole's value, the total and, in Course mode,
/// the score to par. Range mode never sets it up, so ShowDialog does nothing there.
/// </summary>
public class ScoreCard : MonoBehaviour
{
    GameModeBase activeGameMode;

    VisualElement scoreCard;
    VisualElement scoreRows;

    public void Setup(PanelSettings panelSettings, GameModeBase gameMode)
    {
        activeGameMode = gameMode;

        // Every game setup calls this again, but the view is built only once.
        if (scoreCard == null)
        {
            UIDocument document = gameObject.AddComponent<UIDocument>();
            document.panelSettings = panelSettings;
            document.visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/ScoreCard");

            VisualElement root = document.rootVisualElement;
            scoreCard = root.Q<VisualElement>("scoreCard");
            scoreRows = root.Q<VisualElement>("scoreRows");
            root.Q<Button>("closeButton").clicked += HideDialog;
        }

        HideDialog();
    }

    public void ShowDialog()
    {
        if (activeGameMode == null)
        {
            return;
        }

        bool course = activeGameMode.gameMode == GameModes.Course;
        int holes = activeGameMode.courseData != null ? activeGameMode.courseData.holes.Count : 0;

        scoreRows.Clear();

        VisualElement header = AddRow("scoreHeader", "");
        for (int i = 0; i < holes; i++)
        {
            AddCell(header, (i + 1).ToString(), "scoreHole");
        }
        AddCell(header, "Total", "scoreTotal");
        if (course)
        {
            AddCell(header, "Par", "scoreToPar");
        }

        foreach (Player player in activeGameMode.playerList)
        {
            VisualElement row = AddRow("scoreRow", player.name);
            for (int i = 0; i < holes; i++)
            {
                AddCell(row, player.scorecard[i].ToString(), "scoreHole");
            }
            AddCell(row, player.score.ToString(), "scoreTotal");
            if (course)
            {
                // Same form as the panel's score: E, +n or -n.
                int toPar = player.runningScore;
                AddCell(row, toPar == 0 ? "E" : toPar > 0 ? $"+{toPar}" : toPar.ToString(), "scoreToPar");
            }
        }

        scoreCard.style.display = DisplayStyle.Flex;
    }

    void HideDialog()
    {
        scoreCard.style.display = DisplayStyle.None;
    }

    VisualElement AddRow(string className, string firstCell)
    {
        VisualElement row = new VisualElement();
        row.AddToClassList(className);
        scoreRows.Add(row);
        AddCell(row, firstCell, "scoreName");
        return row;
    }

    void AddCell(VisualElement row, string text, string className)
    {
        Label cell = new Label(text);
        cell.AddToClassList(className);
        row.Add(cell);
    }
}
