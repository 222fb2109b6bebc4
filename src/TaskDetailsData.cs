/*
 * Holds one task item read from a SimpleJSON node and turns it back into the JSON object that the
 * update call posts. The constructor copies each key that is present. TaskListUuid and
 * isStartedLocal are never read from the node; TasksDetailVC fills them in before posting.
 * CovertPostJson writes only a subset of the fields, partly under different key names.
 */
using System;
using SimpleJSON;

[Serializable]
public class TaskDetailsData
{
    public string itemDateDue;
    public string itemStartDate;
    public string assignedUserUuid4;
    public int slaAging;
    public int sla;
    public int pts;
    public string assignedUserNam4;
    public string assignedUserNam3;
    public string assignedUserNam2;
    public string assignedUserUuid;
    public string itemCompDate;
    public string assignedUserUuid2;
    public string listCompleteDate;
    public string assignedUserUuid3;
    public string assignedUserName;
    public string taskName;
    public string itemUuid;
    public string completedBy;
    public bool listCompleteFlag;
    public string status;
    public string listCustomerUuid;
    public bool isStarted;
    /// <summary>
    /// Local started flag edited by the row's toggle. CovertPostJson posts this value as isStarted.
    /// </summary>
    public bool isStartedLocal;
    /// <summary>
    /// Defaults to empty rather than null when the node lacks the key.
    /// </summary>
    public string response = "";
    public string TaskListUuid;

    public TaskDetailsData(JSONNode node){
        if (node.HasKey("itemDateDue")){ itemDateDue = node["itemDateDue"].Value;}
        if (node.HasKey("itemStartDate")){ itemStartDate = node["itemStartDate"].Value;}
        if (node.HasKey("assignedUserUuid4")){ assignedUserUuid4 = node["assignedUserUuid4"].Value;}
        if (node.HasKey("slaAging")){ slaAging = node["slaAging"].AsInt;}
        if (node.HasKey("sla")){ sla = node["sla"].AsInt;}
        if (node.HasKey("pts")){ pts = node["pts"].AsInt;}
        if (node.HasKey("assignedUserNam4")){ assignedUserNam4 = node["assignedUserNam4"].Value;}
        if (node.HasKey("assignedUserNam3")){ assignedUserNam3 = node["assignedUserNam3"].Value;}
        if (node.HasKey("assignedUserNam2")){ assignedUserNam2 = node["assignedUserNam2"].Value;}
        if (node.HasKey("assignedUserUuid")){ assignedUserUuid = node["assignedUserUuid"].Value;}
        // Unlike the other strings, a missing itemCompDate becomes "" rather than null, and
        // TaskItemTVC reads an empty value as not complete.
        itemCompDate = node.HasKey("itemCompDate") ? node["itemCompDate"].Value : "";
        if (node.HasKey("assignedUserUuid2")){ assignedUserUuid2 = node["assignedUserUuid2"].Value;}
        if (node.HasKey("listCompleteDate")){ listCompleteDate = node["listCompleteDate"].Value;}
        if (node.HasKey("assignedUserUuid3")){ assignedUserUuid3 = node["assignedUserUuid3"].Value;}
        if (node.HasKey("assignedUserName")){ assignedUserName = node["assignedUserName"].Value;}
        if (node.HasKey("taskName")){ taskName = node["taskName"].Value;}
        if (node.HasKey("itemUuid")){ itemUuid = node["itemUuid"].Value;}
        if (node.HasKey("completedBy")){ completedBy = node["completedBy"].Value;}
        if (node.HasKey("listCompleteFlag")){ listCompleteFlag = node["listCompleteFlag"].AsBool;}
        if (node.HasKey("status")){ status = node["status"].Value;}
        if (node.HasKey("isStarted")){ isStarted = node["isStarted"].AsBool;}
        if (node.HasKey("response")){ response = node["response"].Value;}
        if (node.HasKey("listCustomerUuid")){ listCustomerUuid = node["listCustomerUuid"].Value;}
    }

    /// <summary>
    /// Builds seven keys. itemDateDue goes out as dueDate, itemCompDate as compDate, and isStarted
    /// takes isStartedLocal rather than isStarted. Fields such as sla, pts, taskName and the extra
    /// assignee slots are not sent.
    /// </summary>
    public JSONObject CovertPostJson()
    {
        JSONObject JSod = new JSONObject();

        JSod.Add("itemUuid", itemUuid);
        JSod.Add("dueDate", itemDateDue);
        JSod.Add("compDate", itemCompDate);
        JSod.Add("assignedUserUuid", assignedUserUuid);
        JSod.Add("taskListUuid", TaskListUuid);
        JSod.Add("isStarted", isStartedLocal);
        JSod.Add("status", status);

        return JSod;
    }
}
