/*
 * Serializable containers for a list of users, each with name, uuid and category.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UserModelDataList
{
    public string name;
    public string uuid;
    public string category;

    public UserModelDataList()
    {
    }
}


[Serializable]
public class UserModel
{
    public List<UserModelDataList> data;

    public UserModel()
    {
    }
}
