/*
 * Serializable request model for assigning a single task; the public string fields carry the
 * command and task values, and all of them except the command and parent type start empty.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class AddNewtaskObjectModel
{
    public string baseUrl = "https://qa.api.example/modules/unityapis/task.jsp";

    public string cmd            = "assign_single_task";
    public string parent_uuid    = "";
    public string assigned_user  = "";
    public string completedBy    = "";
    public string due_by         = "";
    public string cmp_dt         = "";
    public string title          = "";
    public string parentType     = "C";
}
