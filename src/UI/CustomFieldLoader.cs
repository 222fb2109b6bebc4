/*
 * Waits until the API reports it is initialized, plus one more frame, then builds the custom
 * fields. For every field definition it instantiates two prefab copies configured by SetType, one
 * given to wizardParent and one to editParent, so each definition appears in both.
 */
using System.Collections;
using Markers;
using UnityEngine;

namespace UI
{
    public class CustomFieldLoader : MonoBehaviour
    {
        [SerializeField] PinWizard wizardParent;
        [SerializeField] MarkerData editParent;
        [SerializeField] CustomField customFieldPrefab;

        private IEnumerator Start()
        {
            yield return new WaitUntil(() => { return API.SysalinAPI.IsInitialized; });
            yield return null;
            foreach (var customField in API.SysalinAPI.customFields)
            {
                CustomField field = Instantiate(customFieldPrefab);
                field.SetType(customField);
                wizardParent.AddCustomField(field);

                CustomField editField = Instantiate(customFieldPrefab);
                editField.SetType(customField);
                editParent.AddCustomField(editField);
            }
        }
    }
}
