/*
 * Shows the list of forms under a parent uuid and lets the user add new forms of a chosen type.
 * ShowAllForms stores the uuid and starts LoadForms. LoadForms clears the old rows, waits for the
 * list and type requests, then builds one row per form and fills the type dropdown from the static
 * lists on SysalinFormsAPI. AddForm uses that dropdown's order to pick a type, adds a row at once
 * with a uuid made locally, and then sends the insert request in the background. Clicking any row
 * passes the parent uuid and the form uuid to FormsController.LoadForms.
 */
using API;
using Sysalin.UI.Animations;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UI.Effects;
using UnityEngine;

namespace Sysalin.Common.Forms
{
    public class FormListController : MonoBehaviour
    {
        [SerializeField]
        private TMP_Dropdown addOptions;
        [SerializeField]
        private GameObject addBtn;
        [SerializeField]
        private UiShowUpEffectBase formsWindow;
        [SerializeField]
        private UiShowUpEffectBase loading;
        [SerializeField]
        private GameObject _empty;
        [SerializeField]
        private UIModalTweenerController _addForm;
        [SerializeField]
        private FormListItem formListPrefab;
        [SerializeField]
        private Transform formListParent;
        [SerializeField]
        private FormsController formsController;

        /// <summary>
        /// Parent uuid from the last ShowAllForms call; AddForm and its click handler read it, so
        /// ShowAllForms has to run first.
        /// </summary>
        private string _uuid;

        public void ShowAllForms(string uuid)
        {
            _uuid = uuid;
            StartCoroutine(LoadForms(_uuid));
        }

        private IEnumerator LoadForms(string uuid)
        {
            formsWindow.Show();
            _empty.SetActive(false);
            loading.Show();

            // Old rows are destroyed before the requests so a reload doesn't duplicate entries;
            // Destroy takes effect at the end of the frame.
            foreach (Transform item in formListParent)
            {
                Destroy(item.gameObject);
            }

            yield return SysalinFormsAPI.ListForms(uuid);
            yield return SysalinFormsAPI.FormTypes(uuid);

            loading.Hide();

            foreach (var form in SysalinFormsAPI.listOfForms)
            {
                var formComp = Instantiate(formListPrefab, formListParent);
                formComp.SetData(form);

                // Copied into a local so each click handler keeps its own form's uuid.
                var formId = form.uuid;
                formComp.button.onClick.AddListener(() =>
                {
                    formsController.LoadForms(uuid, formId);
                });
            }

            yield return null;

            addOptions.ClearOptions();

            var addOptionsList = new List<string>();
            foreach (var type in SysalinFormsAPI.listOfFormsTypes)
            {
                addOptionsList.Add(type.name);
            }
            addOptions.AddOptions(addOptionsList);

            // The add button is offered only when at least one form type came back.
            addBtn.SetActive(SysalinFormsAPI.listOfFormsTypes.Count > 0);

            // With no forms, the empty state is shown and the add-form modal opens at once.
            if (SysalinFormsAPI.listOfForms.Count == 0)
            {
                _empty.SetActive(true);
                _addForm.Open();
            }
        }

        public void Close()
        {
            formsWindow.Hide();
        }

        /// <summary>
        /// Builds the new list item from the chosen type: the type's name becomes the title and its
        /// type string the subtitle.
        /// </summary>
        public void AddForm()
        {
            // addOptions.value indexes listOfFormsTypes directly, which works because LoadForms
            // added the option names in that list's order.
            var type = SysalinFormsAPI.listOfFormsTypes[addOptions.value];

            var newForm = new SysalinSimpleFormListItem
            {
                uuid = System.Guid.NewGuid().ToString(),
                title = type.name,
                subtitle = type.type,
            };

            var formComp = Instantiate(formListPrefab, formListParent);
            formComp.SetData(newForm);

            formComp.button.onClick.AddListener(() =>
            {
                formsController.LoadForms(_uuid, newForm.uuid);
            });

            _empty.SetActive(false);

            // The row is already visible and clickable before the insert request finishes.
            StartCoroutine(InsertForm(type, newForm));
        }

        private IEnumerator InsertForm(SysalinFormType type, SysalinSimpleFormListItem item)
        {
            yield return SysalinFormsAPI.InsertForm(new SysalinFormInsert()
            {
                parentUuid = _uuid,
                formType = type.type,
                formTypeUuid = type.formUuid,
                formUuid = item.uuid,
                title = item.title,
            });
        }
    }
}
