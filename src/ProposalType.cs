/*
 * A serializable pair of strings holding a key and its value.
 */
using System;
using UnityEngine;

[Serializable]
public class ProposalType
{
    public string key;
    public string value;
}
