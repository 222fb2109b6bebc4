/*
 * Writes a time into a text field, in the current culture's short form when seconds are hidden and
 * the long form otherwise.
 */
using System;
using TMPro;
using UnityEngine;

namespace UI
{
	public class TimeLabel : MonoBehaviour 
	{
	    [SerializeField]
	    private TextMeshProUGUI timeValue;
        
	    [SerializeField] 
	    private bool hideSeconds;

	    public void SetTime(DateTime time)
	    {
	        timeValue.text = hideSeconds ? time.ToShortTimeString() : time.ToLongTimeString();
	    }    
	}
}
