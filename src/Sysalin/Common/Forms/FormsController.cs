/*
 * Builds and pages the field views for one parent and form uuid. LoadForms runs a coroutine that
 * destroys old views and awaits SysalinFormsAPI.GetForms. It then instantiates a prefab for each
 * field on every page, skipping submit and signature, gives file fields their attachments, applies
 * default values and shows the first page. Paging activates each view whose id is on the current
 * page, then replays the conditional fields so their targets are shown or hidden. SaveForms
 * collects non-blank values by id, posts them and closes the window.
 */
using System.Collections;
using AdvancedInputFieldPlugin;
using API;
using Sysalin.Attachments;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UI;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.Common.Forms
{
    public class FormsController : MonoBehaviour
    {
        [SerializeField] private TMP_Text label;
        [SerializeField] private GameObject nextBtn;
        [SerializeField] private GameObject prevBtn;
        [SerializeField] private GameObject saveBtn;
        [SerializeField] private SyncContentTransform syncContentTransform;
        [SerializeField] private ScrollToTop _scrollToTop;
        [SerializeField] private UiShowUpEffectBase formsWindow;
        [SerializeField] private UiShowUpEffectBase loading;
        [SerializeField] private GameObject _empty;
        [SerializeField] private List<FormPrefabs> formPrefabs;
        [SerializeField] private Transform formsHolder;
        [SerializeField] private ScrollRect formsScrollRect;
        private List<FormBase> forms;
        private string currentFormType = "formType";
        private string _formUuid;
        private string _parentUuid;

        /// <summary>
        /// NextPage and PrevPage do not clamp this; next shows only before the last page and prev
        /// only after the first.
        /// </summary>
        private int _pageIndex;

        public void LoadForms(string parentUuid, string formUuid)
        {
            StartCoroutine(LoadFormsInternal(parentUuid, formUuid));
        }

        /// <summary>
        /// The form uuid doubles as the key into SysalinFormsAPI.formsPages, so currentFormType
        /// must match what GetForms stores under.
        /// </summary>
        private IEnumerator LoadFormsInternal(string parentUuid, string formUuid)
        {
            currentFormType = formUuid;
            _parentUuid = parentUuid;
            _formUuid = formUuid;
            forms ??= new List<FormBase>();

            foreach (Transform child in formsHolder)
            {
                Destroy(child.gameObject);
            }
            
            forms.Clear();
            formsWindow.Show();
            loading.Show();
            _empty.SetActive(false);
            yield return SysalinFormsAPI.GetForms(parentUuid, formUuid, currentFormType);
            yield return null;
            loading.Hide();
            // Tests the whole page store, not this key; when the store is empty the key check
            // below also fails and the window is hidden.
            if (SysalinFormsAPI.formsPages.Count == 0)
            {
                _empty.SetActive(true);
            }

            if (SysalinFormsAPI.formsPages.ContainsKey(currentFormType))
            {
                // Views for all pages are created now and kept; LoadPage only switches which are
                // active.
                for (var i = 0; i < SysalinFormsAPI.formsPages[currentFormType].Count; i++)
                {
                    foreach (var formData in SysalinFormsAPI.formsPages[currentFormType][i].forms)
                    {
                        if (formData.type is FormType.submit or FormType.signature)
                        {
                            continue;
                        }

                        var f = formPrefabs.FirstOrDefault(f => f.type == formData.type);

                        if (f != null)
                        {
                            var formView = Instantiate(f.prefab, formsHolder);
                            // Parent and form uuids are written into the field data before SetData
                            // so the view stores them.
                            formData.parentId = _parentUuid;
                            formData.formUuid = _formUuid;
                            formView.SetData(formData);
                            forms.Add(formView);

                            if (formView is ConditionalFormBase conditionalFormBase)
                            {
                                conditionalFormBase.onValueChange += SwitchElements;
                            }

                            if (formView is FileForm fileForm)
                            {
                                // The non-short-circuit | runs both lookups, fetching attachments
                                // keyed by field id and by field value; either out variable is
                                // null when its lookup fails.
                                if (SysalinFormsAPI.attachments.TryGetValue(formData.id, out var attachmentDatas) |
                                    SysalinFormsAPI.attachments.TryGetValue(formData.value, out var attachmentDatas2))
                                {
                                    attachmentDatas ??= new List<AttachmentData>();
                                    
                                    if(attachmentDatas2 is {Count: > 0})
                                        attachmentDatas.AddRange(attachmentDatas2);

                                    // Only attachments under the current parent remain; e.g. three
                                    // found with one matching passes a one-item array, while none
                                    // matching clears the field.
                                    attachmentDatas = attachmentDatas.Where(a => a.parentUuid == _parentUuid).ToList
                                        ();
                                    
                                    if (attachmentDatas.Count > 0)
                                    {
                                        fileForm.SetData(attachmentDatas.ToArray());
                                    }
                                    else
                                    {
                                        fileForm.Clear();
                                    }
                                }

                                fileForm.dragEventForward.parentScrollRect = formsScrollRect;
                                fileForm.dragEventForward.SetParentVarticalStatus(true);
                            }
                        }
                    }
                }

                // Runs after creation and overwrites the value applied in SetData: the stored
                // default for the id when present, otherwise an empty string.
                foreach (var form in forms)
                {
                    if (!SysalinFormsAPI.defaultValues.ContainsKey(form.Id))
                    {
                        form.SetValue(string.Empty);
                    }
                    else
                    {
                        form.SetValue(SysalinFormsAPI.defaultValues[form.Id]);
                    }
                }

                _pageIndex = 0;
                LoadPage();
            }
            else
            {
                loading.Hide();
                formsWindow.Hide();
            }

            yield return null;
            syncContentTransform.UpdateContentSize();
            yield return null;
            _scrollToTop.ScrollTop();
            formsHolder.gameObject.SetActive(false);
            // Deactivating then reactivating the holder runs OnDisable and OnEnable on it and its
            // active children.
            formsHolder.gameObject.SetActive(true);
        }

        private void LoadPage()
        {
            foreach (var form in forms)
            {
                // The page filter runs first; the conditional replay below then sets its targets'
                // active state by id.
                form.gameObject.SetActive(SysalinFormsAPI.formsPages[currentFormType][_pageIndex].forms.Any(p => p.id == form.Id));
            }

            foreach (var form in forms)
            {
                if (form is ConditionalFormBase conditionalFormBase)
                {
                    conditionalFormBase.OnValueChange();
                }
            }

            label.text = "Forms: " + SysalinFormsAPI.formsPages[currentFormType][_pageIndex].name;
            // With two pages, index 0 shows only next, and index 1 shows prev and save.
            nextBtn.SetActive(_pageIndex < SysalinFormsAPI.formsPages[currentFormType].Count - 1);
            prevBtn.SetActive(_pageIndex > 0);
            saveBtn.SetActive(_pageIndex == SysalinFormsAPI.formsPages[currentFormType].Count - 1);
        }

        public void NextPage()
        {
            _pageIndex++;
            LoadPage();
        }

        public void PrevPage()
        {
            _pageIndex--;
            LoadPage();
        }

        private void SwitchElements(Dictionary<string, bool> elements)
        {
            foreach (var element in elements)
            {
                var f = forms.FirstOrDefault(e => e.Id == element.Key);
                if (f != null)
                {
                    // Ids with no matching view are ignored; the flag sets the view's active state
                    // directly.
                    f.gameObject.SetActive(element.Value);
                }
            }
        }
        
        public void SaveForms()
        {
            StartCoroutine(SaveFormsInternal());
        }

        private IEnumerator SaveFormsInternal()
        {
            var dictionary = new Dictionary<string, string>();

            foreach (var form in forms)
            {
                var data = form.GetValue();
                // Blank values are left out; two views with the same id would make Add throw.
                if (!string.IsNullOrWhiteSpace(data))
                    dictionary.Add(form.Id, data);
            }

            yield return SysalinFormsAPI.SaveForms(_parentUuid, _formUuid, dictionary);
            Close();
        }

        public void Close()
        {
            formsWindow.Hide();
        }
    }
}
