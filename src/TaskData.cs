/*
 * Builds a task-list summary from a SimpleJSON node, copying each key that is present. Absent keys
 * leave the field at null, zero or false.
 */
using System;
using SimpleJSON;

[Serializable]
public class TaskData
{
    /// <summary>
    /// Being readonly, it can only be set here in the constructor.
    /// </summary>
    public readonly string TaskListUuid;
    public string TaskName;
    public string Date;
    public int TotalTask;
    public int CompletedTask;
    public bool NeedAttention;

    public TaskData(JSONNode node)
    {
        if (node.HasKey("taskListUuid")) TaskListUuid = node["taskListUuid"].Value;
        if (node.HasKey("taskName")) TaskName = node["taskName"].Value;
        if (node.HasKey("Date")) Date = node["Date"].Value;
        if (node.HasKey("totalTask")) TotalTask = node["totalTask"].AsInt;
        if (node.HasKey("completedTask")) CompletedTask = node["completedTask"].AsInt;
        if (node.HasKey("needAttention")) NeedAttention = node["needAttention"].AsBool;

    }
}
