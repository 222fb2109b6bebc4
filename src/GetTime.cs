/*
 * Rewrites a Text every frame with the current local date and time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GetTime : MonoBehaviour
{
    public Text text;
    void Start()
    {
    }
    void Update()
    {
        text.text = DateTime.Now.ToString();
    }
}
