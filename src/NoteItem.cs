/*
 * Shows a note's date text and body text in two TextMeshPro labels.
 */
using TMPro;
using UnityEngine;

public class NoteItem : MonoBehaviour
{
    public TextMeshProUGUI dateTime;
    public TextMeshProUGUI noteString;

    public void SetData(string date, string data)
    {
        dateTime.text = date;
        noteString.text = data;
    }
}
