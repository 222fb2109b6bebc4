/*
 * Switches between three mutually exclusive panels (goals, achievements and badges), keeping
 * exactly one active. A dropdown's index or the three public shortcut methods all route into
 * SwitchGoalsUIState, which records the previous state before applying the new one. A static
 * Instance is assigned in Awake so other scripts can reach the manager, and Start then forces the
 * goals panel on.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class GoalsUIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several managers exist, the last one to wake replaces the others.
    /// </summary>
    public static GoalsUIManager Instance;

    public enum GoalsUIStates
    {
        GOALS,
        ACHIEVEMENTS,
        BADGES
    }

    public GoalsUIStates previousGoalsUIState;
    public GoalsUIStates currentGoalsUIState;

    [Header("Public UI Panels References")]
    public TMP_Dropdown uiStatesDropdown;

    [Header("Public UI Panels References")]
    public GameObject goalsPanel;
    public GameObject achievementsPanel;
    public GameObject badgesPanel;

    private void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        SwitchGoalsUIState(GoalsUIStates.GOALS);
    }

    public void SwitchUIPanels()
    {
        // Indices 0, 1 and 2 map to goals, achievements and badges; any other value falls through
        // with no panel change.
        switch (uiStatesDropdown.value)
        {
            case 0:

                SwitchToGoalsPanel();

                break;
            case 1:

                SwitchToAchievementPanel();

                break;
            case 2:

                SwitchToBadgesPanel();

                break;
        }
    }

    public void SwitchToGoalsPanel()
    {
        SwitchGoalsUIState(GoalsUIStates.GOALS);
    }

    public void SwitchToAchievementPanel()
    {
        SwitchGoalsUIState(GoalsUIStates.ACHIEVEMENTS);
    }

    public void SwitchToBadgesPanel()
    {
        SwitchGoalsUIState(GoalsUIStates.BADGES);
    }

    public void SwitchGoalsUIState(GoalsUIStates newGoalsUIState)
    {
        // Captured before the overwrite, so it holds the state in effect before this call, even
        // when the same state is chosen again.
        previousGoalsUIState = currentGoalsUIState;
        currentGoalsUIState = newGoalsUIState;

        switch (currentGoalsUIState)
        {
            case GoalsUIStates.GOALS:

                goalsPanel.SetActive(true);
                achievementsPanel.SetActive(false);
                badgesPanel.SetActive(false);

                break;
            case GoalsUIStates.ACHIEVEMENTS:

                goalsPanel.SetActive(false);
                achievementsPanel.SetActive(true);
                badgesPanel.SetActive(false);

                break;
            case GoalsUIStates.BADGES:

                goalsPanel.SetActive(false);
                achievementsPanel.SetActive(false);
                badgesPanel.SetActive(true);

                break;
        }
    }
}
