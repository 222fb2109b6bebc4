/*
 * Wraps the server's task endpoints as Unity coroutines, so callers must run them as coroutines,
 * for example through StartCoroutine. Each method builds a URL from SysalinAPI.BaseUrl, a relative
 * path and query values, sends a UnityWebRequest, yields until it finishes, then reports through a
 * callback. GetTaskList and GetTaskDetails return no data; they refill the shared static lists,
 * which callers read once the callback fires. The status list is kept as raw JSON for the life of
 * the static class. On failure CheckInCheckOut, UpdateAllTaskLlist, AddNewTask, Updatetasks and
 * DeleteTaskDetails pass false, while the other methods only log and never call back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using System;

namespace API
{
    public static class SysalinTasksAPI
    {
        #region Urls

        /// <summary>
        /// Paths are joined to BaseUrl with "/". Most already carry "?cmd=...", so the methods
        /// append further parameters with "&amp;". The punch-clock path has no query, so
        /// CheckInCheckOut adds its own "?cmd=".
        /// </summary>
        static string s_GetStatusListAPI = "modules/unityapis/task.jsp?cmd=statusList";
        static string s_GetUsersListAPI = "modules/unityapis/task.jsp?cmd=assignedUserList";
        static string s_GetAllTasksListAPI = "modules/unityapis/task.jsp?cmd=taskListNames";
        static string s_CheckInCheckOutUrl = "modules/plugins/timemanagement/punchclock_cmd.jsp";
        static string s_AddTasksListAPI = "modules/unityapis/task.jsp?cmd=addTaskList";
        static string s_GetTaskListAPI = "modules/unityapis/task.jsp?cmd=get_task_list";
        static string s_UpdateTaskListAPI = "modules/unityapis/task.jsp?cmd=updateTaskList";
        static string s_Add_New_Task = "modules/unityapis/task.jsp?cmd=assign_single_task";
        static string s_GetTasksDetailsAPI = "modules/unityapis/task.jsp?cmd=get_task_items";
        
        static string s_UpdateTasksDetailsAPI = "modules/unityapis/task.jsp?cmd=updateTaskItem";
        static string s_DeleteTasksDetailsAPI = "modules/unityapis/task.jsp?cmd=deleteTask";

        #endregion

        /// <summary>
        /// Holds the last status list parsed by GetStatusList, whether it came from the cache or
        /// the network.
        /// </summary>
        public static StatusListData StatusListData;
        /// <summary>
        /// The same list object is cleared and refilled by GetTaskList, so a held reference stays
        /// valid but its contents change with every call.
        /// </summary>
        public static List<TaskData> ListOfTaskData = new List<TaskData>();
        /// <summary>
        /// Cleared and refilled by GetTaskDetails in the same way, holding only the items of the
        /// last task list requested.
        /// </summary>
        public static List<TaskDetailsData> ListOfTaskDetailData = new List<TaskDetailsData>();

        /// <summary>
        /// Empty means nothing is cached yet; any non-blank text makes GetStatusList skip the
        /// network.
        /// </summary>
        static string CachedStatusListData = "";
        
        /// <summary>
        /// On a cache hit the coroutine reaches its end without yielding, so the callback runs
        /// during the first step rather than on a later frame.
        /// </summary>
        public static IEnumerator GetStatusList(Action<StatusListData> callback)
        {
            if (!String.IsNullOrWhiteSpace(CachedStatusListData))
            {
                // The cached text is parsed again on each call, so each cache hit assigns a new
                // StatusListData object.
                StatusListData = JsonUtility.FromJson<StatusListData>(CachedStatusListData);
                
                if (StatusListData != null && StatusListData.data != null)
                {
                    callback?.Invoke(StatusListData);
                }
            }
            else
            {
                string url = SysalinAPI.BaseUrl + "/" + s_GetStatusListAPI;
                using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
                {
                    yield return webRequest.SendWebRequest();

                    // On either error the callback is skipped and nothing is cached, so the next
                    // call tries the network again.
                    if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
                    {
                        Debug.LogError("Error: " + webRequest.error);
                    }
                    else
                    {
                        // The text is stored only when it holds the data, so a response without
                        // it is fetched again by the next call.
                        StatusListData = JsonUtility.FromJson<StatusListData>(webRequest.downloadHandler.text);
                        if (StatusListData != null && StatusListData.data != null)
                        {
                            CachedStatusListData = webRequest.downloadHandler.text;
                            callback?.Invoke(StatusListData);
                        }
                        else
                        {
                            Debug.LogError("Failed to parse response");
                        }
                    }
                }
            }
        }

        // Method to get all current tasks list
        public static IEnumerator GetAllTaskList(Action<UserModel> callback)
        {
            string url = SysalinAPI.BaseUrl + "/" + s_GetAllTasksListAPI;
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                yield return webRequest.SendWebRequest();
                // Any result other than Success, data-processing errors included, is only logged,
                // and the callback is not invoked.
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(webRequest.error);
                }
                else
                {
                    if (webRequest.downloadHandler != null)
                    {
                        // JsonUtility fills UserModel fields by matching names, and fields absent
                        // from the response keep their default values.
                        var JsonParsedData = JsonUtility.FromJson<UserModel>(webRequest.downloadHandler.text);
                        callback?.Invoke(JsonParsedData);
                    }
                }
            }
        }

        // Method to action on checkIn and checkout
        public static IEnumerator CheckInCheckOut(string lat, string longi, string cmd, Action<bool> callback)
        {
            // Values are joined as given without escaping, so callers pass URL-safe text; for
            // example cmd "in", lat "1.5", lon "2.5" gives
            // ".../punchclock_cmd.jsp?cmd=in&lat=1.5&lon=2.5".
            string url = SysalinAPI.BaseUrl + "/" + s_CheckInCheckOutUrl + "?cmd=" + cmd + "&lat=" + lat + "&lon=" + longi;
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(webRequest.error);
                    callback?.Invoke(false);
                }
                else
                {
                    if (webRequest.downloadHandler != null)
                    {
                        // True reflects only a successful HTTP exchange, because the response body
                        // is never read.
                        callback?.Invoke(true);

                    }
                }
            }
        }

        public static IEnumerator AddTaskList(string parent_uuid, string todo_uuid, string parentType, Action<AddTaskListModel> callback)
        {
            string url = SysalinAPI.BaseUrl + "/" + s_AddTasksListAPI + "&todo_uuid=" + todo_uuid + "&parentUuid=" + parent_uuid + "&parentType=" + parentType;

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                yield return webRequest.SendWebRequest();

                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(webRequest.error);
                }
                else
                {
                    if (webRequest.downloadHandler != null)
                    {
                        AddTaskListModel addTaskListModel = JsonUtility.FromJson<AddTaskListModel>(webRequest.downloadHandler.text);
                        callback?.Invoke(addTaskListModel);
                    }
                }
            }
        }

        public static IEnumerator GetTaskList(string uuid, Action callback)
        {
            // Results are written to ListOfTaskData instead of being passed to the callback, so
            // the callback only signals that the list is ready.
            string url = SysalinAPI.BaseUrl + "/" + s_GetTaskListAPI + "&parent_uuid=" + uuid + "&isMobile=1";

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                yield return webRequest.SendWebRequest();

                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(webRequest.error);
                }

                else if (webRequest.downloadHandler != null)
                {
                    Debug.Log(webRequest.downloadHandler.text);

                        // Expects a body with a "data" array. The list is cleared before the loop,
                        // so it reflects only this response instead of accumulating earlier ones.
                        var task = JSON.Parse(webRequest.downloadHandler.text);
                        ListOfTaskData.Clear();
                        // Enumerating a SimpleJSON array yields key/value pairs; only the value,
                        // one task object, is used.
                        foreach (KeyValuePair<string, JSONNode> td in task["data"].AsArray)
                        {
                            ListOfTaskData.Add(new TaskData(td.Value));
                        }
                        
                    callback?.Invoke();
                }
            }
        }

        public static IEnumerator UpdateAllTaskLlist(string compDate, string taskListUuid, string dueDate, Action<bool> callback)
        {
            // The isCompleted slot always receives the bool true, which string.Format writes as
            // "True". The callback is invoked without a null check, so it must be non-null.
            string url = string.Format("{0}/{1}&taskListUuid={2}&isCompleted={3}&compDate={4}&dueDate={5}", SysalinAPI.BaseUrl, s_UpdateTaskListAPI, taskListUuid, true, compDate, dueDate);
            // All values travel in the query string; the form body is empty.
            UnityWebRequest request = UnityWebRequest.PostWwwForm(url, "");
            request.method = "POST";
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                callback.Invoke(false);
                Debug.LogError("Error uplaoding task: " + request.error);
            }
            else
            {
                callback.Invoke(true);
                Debug.Log("Task created successfully!");
            }
        }

        public static IEnumerator AddNewTask(AddNewtaskObjectModel addNewtaskObjectModel, Action<bool> callback)
        {
            // The title is typed by the user, so it is escaped; the other fields are uuids and
            // dates. The callback must be non-null.
            string url = SysalinAPI.BaseUrl + "/" + s_Add_New_Task + "&parent_uuid=" + addNewtaskObjectModel.parent_uuid + "&assigned_user=" + addNewtaskObjectModel.assigned_user + "&due_by=" + addNewtaskObjectModel.due_by + "&cmp_dt=" + addNewtaskObjectModel.cmp_dt + "&title=" + Uri.EscapeDataString(addNewtaskObjectModel.title);
            
            // Logs the complete URL, escaped title included.
            Debug.Log(url);
            
            UnityWebRequest request = UnityWebRequest.PostWwwForm(url, "");
            request.method = "POST";
            yield return request.SendWebRequest();
            
            // On success the callback fires only when a download handler exists.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error uplaoding task: " + request.error);
                callback.Invoke(false);
            }
            else if (request.downloadHandler != null)
            {
                Debug.Log("Task created successfully!");
                callback.Invoke(true);
            }
        }

        /// <summary>
        /// Builds {"data":[...]} from each item's CovertPostJson output and posts it as a JSON
        /// body; an empty list still sends {"data":[]}.
        /// </summary>
        public static IEnumerator Updatetasks(List<TaskDetailsData> postTaskData, Action<bool> callback)
        {
            JSONObject tasks = new JSONObject();

            JSONArray taskDataArray = new JSONArray();

            foreach (var item in postTaskData)
            {
                taskDataArray.Add(item.CovertPostJson());
            }

            tasks.Add("data", taskDataArray);


            byte[] bodyRaw = Encoding.UTF8.GetBytes(tasks);

            string url = SysalinAPI.BaseUrl + "/" + s_UpdateTasksDetailsAPI;

            // This Post overload sends the string as the raw request body with the given content
            // type; the header is also set explicitly.
            using (UnityWebRequest request = UnityWebRequest.Post(url, tasks.ToString(), "application/json"))
            {
                request.SetRequestHeader("Content-Type", "application/json");

                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError(request.error);
                    callback?.Invoke(false);
                }
                else
                {
                    Debug.Log("Task uplaoding successfully!");
                    callback?.Invoke(true);
                }
                request.Dispose();
            }
        }

        /// <summary>
        /// Follows the same pattern as GetTaskList, but fills ListOfTaskDetailData with the items
        /// of one task list.
        /// </summary>
        public static IEnumerator GetTaskDetails(string taskUUi, Action callback)
        {

            // The task list's uuid is sent as taskListUuid, e.g. "&taskListUuid=abc" after the
            // get_task_items command.
            string url = SysalinAPI.BaseUrl + "/" + s_GetTasksDetailsAPI + "&taskListUuid=" + taskUUi;

            Debug.Log(url);

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                yield return webRequest.SendWebRequest();
                Debug.Log(url);

                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(webRequest.error);
                }

                else if (webRequest.downloadHandler != null)
                {
                    var task = JSON.Parse(webRequest.downloadHandler.text);
                    ListOfTaskDetailData.Clear();
                    foreach (KeyValuePair<string, JSONNode> td in task["data"].AsArray)
                    {
                        ListOfTaskDetailData.Add(new TaskDetailsData(td.Value));
                    }
                    callback?.Invoke();
                }
            }
        }

        public static IEnumerator DeleteTaskDetails(string taskUUi, Action<bool> callback)
        {
            // The uuid identifies a single task item and is sent as itemUuid.
            string url = SysalinAPI.BaseUrl + "/" + s_DeleteTasksDetailsAPI + "&itemUuid=" + taskUUi;

            Debug.Log("Task delete api --- > " + url);
            
            // PostWwwForm already issues a POST, with the item id carried only in the query
            // string.
            UnityWebRequest request = UnityWebRequest.PostWwwForm(url, "");

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                callback?.Invoke(false);
                Debug.LogError("Error deleting task: " + request.error);
            }
            else
            {
                callback?.Invoke(true);
                Debug.Log("Task deleted successfully!");
            }
        }
    }
}
