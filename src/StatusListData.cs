/*
 * Serializable wrapper for a JSON response whose data field is a list of strings.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class StatusListData
{
    public List<string> data;
}
