/*
 * Fills one student row with its 1-based row number and the employee, start time and completion
 * time strings from the enrollment JSON object, shown exactly as sent.
 */
using SimpleJSON;
using TMPro;
using UnityEngine;

namespace Sysalin.LMS
{
    public class StudentEnrollmentUnit : MonoBehaviour
    {
        [SerializeField] private TMP_Text indexText;
        [SerializeField] private TMP_Text usernameText;
        [SerializeField] private TMP_Text creationDate;
        [SerializeField] private TMP_Text completionDate;
        
        public void SetData(int index, JSONNode node)
        {
            var json = node.AsObject;
            indexText.text = index.ToString();
            usernameText.text = json["employee"].Value.ToString();
            creationDate.text = json["start_time"].Value.ToString();
            completionDate.text = json["complete_time"].Value.ToString();
        }
    }
}
