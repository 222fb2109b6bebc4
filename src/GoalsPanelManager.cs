/*
 * Initializes the goal tiles placed as direct children of goalsTileParentTransform. Only the
 * compensation tile is given data, with progress 0. The class also holds a parser that turns
 * hours-and-minutes strings into fractional hours.
 */
using System;
using TMPro;
using UnityEngine;

public class GoalsPanelManager : MonoBehaviour
{
    public static GoalsPanelManager Instance;

    public bool isTestingData;
    public TextMeshProUGUI rankText;
    public GameObject goalsTileParentTransform;

    private void Awake()
    {
        Instance = this;
    }

    public void InitializeGoalsPanel()
    {
        InitializeGoalTilesData();
    }

    public void InitializeGoalTilesData()
    {
        // Every direct child must carry a GoalTileManager. Otherwise GetComponent returns null and
        // reading its goal type throws.
        foreach(Transform component in goalsTileParentTransform.transform)
        {
            GoalTileManager goalTileManager = component.GetComponent<GoalTileManager>();

            switch (goalTileManager.goalTileType)
            {
                case GoalTileManager.GoalType.COMPENSATION:
                    // Other goal types get no call, so their tiles keep whatever SetDetails last
                    // gave them.
                    goalTileManager.SetDetails(0);
                    break;
                case GoalTileManager.GoalType.TIME_IN_FIELD:
                    break;
                case GoalTileManager.GoalType.DOORS_KNOCKED:
                    break;
                case GoalTileManager.GoalType.DECISION_MAKERS:
                    break;
                case GoalTileManager.GoalType.APPOINTMENTS:
                    break;
                case GoalTileManager.GoalType.SITS:
                    break;
                case GoalTileManager.GoalType.SALES:
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Example: "1:45" gives 1.75 hours. A string without exactly one colon, or with parts that are
    /// not integers, logs an error and returns 0.
    /// </summary>
    private float ConvertTimeStringToHours(string timeString)
    {
        // Split the time string into hours and minutes
        string[] parts = timeString.Split(':');
        if (parts.Length != 2)
        {
            Debug.LogError("Invalid time format. Expected format: HH:MM");
            return 0f;
        }

        // Parse hours and minutes
        if (int.TryParse(parts[0], out int hours) && int.TryParse(parts[1], out int minutes))
        {
            // Convert hours and minutes to total hours
            float totalHours = hours + (minutes / 60.0f);
            return totalHours;
        }
        else
        {
            Debug.LogError("Invalid time values. Ensure hours and minutes are integers.");
            return 0f;
        }
    }
}
