/*
 * Wrapper types whose nesting matches a JSON response with a data object that holds a
 * taskListUuid.
 */
using System;

[Serializable]
public class AddTaskListModelData
{
    public string taskListUuid;
}
[Serializable]

public class AddTaskListModel
{
    public AddTaskListModelData data;
}
