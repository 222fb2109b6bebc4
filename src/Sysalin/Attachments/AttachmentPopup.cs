/*
 * Drives a modal popup for adding or editing attachments. Open resets the state, then prepares
 * either a blank AttachmentData for adding or a clone of a list row's data for editing. Content
 * comes from the gallery, the camera or the file manager. Each source fills two index-aligned
 * lists, currentAttachmentData for metadata and currentData for file bytes, and sets
 * userSelectedFileType to "image" or "file". Label typing and tag changes are copied onto every
 * pending item, and UploadButtonClicked finishes the metadata, queues each item with its bytes
 * through APIFileUploader and raises OnAttacmentAdded. Gallery and camera subscribe to
 * NativeAccess events for each action and remove them when a result, a cancel or an error arrives.
 */
using AdvancedInputFieldPlugin;
using Leaderboard;
using API;
using Sysalin.UI.Animations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using Utils;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;
using System.Linq;
using UnityEngine.Events;

namespace Sysalin.Attachments
{
    public class AttachmentPopup : MonoBehaviour
    {

        /// <summary>
        /// Raised by UploadButtonClicked with the whole pending list, after every item has been
        /// handed to APIFileUploader.
        /// </summary>
        public Action<List<AttachmentData>> OnAttacmentAdded;

        /// <summary>
        /// Raised by DeleteInternal with the uuid of each pending item. Nothing is deleted by this
        /// class itself.
        /// </summary>
        public Action<List<string>> OnAttacmentRemoved;

        /// <summary>
        /// Holds "image" or "file". It is set when content is chosen or an existing item is opened,
        /// and OpenPreview and UploadButtonClicked read it for every item alike.
        /// </summary>
        private string userSelectedFileType;

        private string selectedFileAddress;

        [SerializeField]
        private UIModalTweenerController _uiModalTweenerController;

        [SerializeField]
        private GameObject _loadingObject;

        [Space (10f)]
        [SerializeField]
        private TMP_Text title;

        [SerializeField]
        private Button uploadButton;

        /// <summary>
        /// Found once in Initialize among the upload button's children, inactive ones included, so
        /// it is null until the first Open.
        /// </summary>
        private TMP_Text uploadButtonText;


        [Header ("Default Thumbnails")]
        [SerializeField]
        private Sprite defaultPreviewIcon;


        [Header ("Edit View")]
        [SerializeField]
        private GameObject pictureContainer;

        [SerializeField]
        private GameObject updateButtons;

        [SerializeField]
        private ImageLoader pictureView;

        [SerializeField]
        private GameObject pictureViewLoading;

        [SerializeField]
        private ImageLoader pictureViewPrefab;

        [SerializeField]
        private Transform pictureParent;

        [SerializeField]
        private TMP_Text pictureTag;

        [SerializeField]
        private AdvancedInputField lableInputField;

        [SerializeField]
        private GameObject labelInputFieldGameObject;
        
        [SerializeField]
        private GameObject titleAreaContainer;

        [SerializeField]
        private TMP_Dropdown tagsDropdown;

        [SerializeField]
        private GameObject chooseTagsBlock;

        [SerializeField]
        private GameObject multiSelect;

        [SerializeField]
        private GameObject downloadButton;

        [SerializeField]
        private GameObject deleteButton;

        [SerializeField]
        private GameObject error;


        [Header ("Other")]
        [SerializeField]
        private global::UI.AttachmentPreviewPopup attachmentPreviewPopup;

        [SerializeField]
        private GameObject resize;

        /// <summary>
        /// The item the popup shows. Open always sets it, and gallery, camera and file loads
        /// replace it with their first new item. New items are cloned from it, so its form flag,
        /// update flag and tag seed them.
        /// </summary>
        private AttachmentData selectedAttachmentData;

        /// <summary>
        /// Metadata for each item the next upload will queue. Index i pairs with currentData[i].
        /// </summary>
        private List<AttachmentData> currentAttachmentData = new List<AttachmentData>();

        /// <summary>
        /// File bytes parallel to currentAttachmentData. An edit without new content adds no entry,
        /// so this list can be shorter, and UploadButtonClicked reads missing entries as null.
        /// </summary>
        private List<byte[]> currentData = new List<byte[]>();

        private bool _isInitialized = false;

        private UniWebView _webView;

        void Start()
        {
            _webView = gameObject.AddComponent<UniWebView>();

            _webView.OnFileDownloadStarted += (view, task, fileName) =>
            {
                Debug.Log($"Download started: {task} file:{fileName}");
            };

            _webView.OnFileDownloadFinished += (view, task, url, path) =>
            {
                Debug.Log($"Download finished: {url}");
                Debug.Log($"Saved to: {path}");

                FileInfo fi = new FileInfo(path);
                // Renames the downloaded file to the attachment's name plus extension in the same
                // folder. Path.GetFileName keeps only the last path part, and an empty, "." or
                // ".." result leaves the file where it was.
                string fileName = Path.GetFileName(selectedAttachmentData.name + selectedAttachmentData.extension);
                if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                {
                    return;
                }
                string newPath = Path.Combine(fi.Directory.FullName, fileName);
                fi.MoveTo(newPath);
                path = newPath;

            };
        }

        /// <summary>
        /// Guarded so listeners are added once for the component's lifetime, even though Open calls
        /// this on every opening.
        /// </summary>
        private void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;

            uploadButtonText = uploadButton.GetComponentInChildren<TMP_Text>(true);
            UpdateTagDropdownOptions();

            lableInputField.OnValueChanged.AddListener((string typed) =>
            {
                WhileLabelTyping(typed);
            });

            // Listeners added from code are cleared first, so only this upload handler is added
            // here.
            uploadButton.onClick.RemoveAllListeners();
            uploadButton.onClick.AddListener(() =>
            {
                UploadButtonClicked();
            });
        }

        /// <summary>
        /// Fills the dropdown in the order of AttachmentTypesData.Types, so a dropdown index is
        /// also an index into Types. OnTagValueChange and UploadButtonClicked rely on that match.
        /// </summary>
        void UpdateTagDropdownOptions()
        {

            tagsDropdown.options.Clear();

            foreach (var item in SysalinAttachmentAPI.AttachmentTypesData.Types)
            {
                tagsDropdown.options.Add( new TMP_Dropdown.OptionData(item.Label) );
            }
        }

        /// <summary>
        /// Shows the loading overlay and clears the selection, the pending metadata and the label.
        /// currentData is cleared by Close instead, and Open hides the overlay again at its end.
        /// </summary>
        void ResetUI()
        {
            _loadingObject.SetActive(true);
            pictureView.SetDefaultImage(defaultPreviewIcon);
            selectedAttachmentData = null;
            currentAttachmentData.Clear();
            lableInputField.Text = "";
            chooseTagsBlock.SetActive(false);
            downloadButton.SetActive(false);
            deleteButton.SetActive(false);
        }

        public void Open(AttachmentListRecord attachmentView = null, bool isForm = false)
        {
            Initialize();
            ResetUI();
            _uiModalTweenerController.Open();

            // An empty dropdown is filled again here, which covers types that became available
            // after Initialize ran.
            if( false == isForm && tagsDropdown.options.Count == 0)
            {
                UpdateTagDropdownOptions();
            }

            if (attachmentView == null)
            {
                title.text = "Add Attachment";
                // Add mode starts with one blank item and no bytes. The upload button stays hidden
                // until a gallery, camera or file pick supplies content.
                selectedAttachmentData = new AttachmentData();
                currentAttachmentData.Add(selectedAttachmentData);
                selectedAttachmentData.isForm = isForm;
                pictureContainer.SetActive(false);
                titleAreaContainer.SetActive(false);
                labelInputFieldGameObject.SetActive( false );
                tagsDropdown.value = 0;
                pictureTag.text = "";
                uploadButtonText.text = "Upload";
                uploadButton.gameObject.SetActive(false);
                downloadButton.SetActive(false);
                deleteButton.SetActive(false);
                updateButtons.SetActive(true);
            }
            else
            {
                title.text = "Edit Attachment";
                selectedAttachmentData = attachmentView.GetAttachmentData().Clone();
                currentAttachmentData.Add(selectedAttachmentData);
                userSelectedFileType = selectedAttachmentData.IsImageType() ? "image" : "file";

                // isUpdate lets UploadButtonClicked queue this item without bytes, and it makes
                // OpenGallery pick a single image.
                selectedAttachmentData.isUpdate = true;
                // A thumbnail already cached by the list row is shown at once. Otherwise the
                // preview is loaded by URL with the spinner shown.
                if (selectedAttachmentData.DownloadedThumbnail != null)
                {
                    pictureView.SetDefaultImage(selectedAttachmentData.DownloadedThumbnail);
                }
                else
                {
                    pictureViewLoading.SetActive(true);
                    pictureView.SetImageURL(selectedAttachmentData.preview);
                }
                lableInputField.Text = selectedAttachmentData.label;
                titleAreaContainer.SetActive( true );

                if (false == selectedAttachmentData.isForm && SysalinAttachmentAPI.IsThereAttachmentTypes())
                {
                    // An empty filecode is looked up as "None". A code not found among the types
                    // puts the dropdown on index 0.
                    string fileTag = string.IsNullOrWhiteSpace(selectedAttachmentData.filecode) ? "None" : selectedAttachmentData.filecode;
                    int tagIndex = SysalinAttachmentAPI.AttachmentTypesData.GetIndexOfAttachmentTypeByCode(fileTag);
                    if (tagIndex == -1)
                    {
                        tagsDropdown.value = 0;
                    }
                    else
                    {
                        tagsDropdown.value = tagIndex;
                    }

                }
               
                
                ActiveThumbnailAndTagsOptions();
                uploadButtonText.text = "Save";
                uploadButton.gameObject.SetActive(true);
                updateButtons.SetActive(false);
                if (!selectedAttachmentData.IsImageType())
                {
                    downloadButton.SetActive(true);
                }
                deleteButton.SetActive(true);
            }

            // The tag dropdown's parent is hidden for forms in both modes.
            tagsDropdown.transform.parent.gameObject.SetActive(selectedAttachmentData.isForm == false);
            // fromStart set to true keeps the picture container as it was set above instead of
            // forcing it on.
            UpdateMultiselect(true);
            _loadingObject.SetActive(false);
        }

        /// <summary>
        /// The picture area shows only for image items, and the tags block only for non-form items
        /// when attachment types exist. This method never hides the tags block; ResetUI does.
        /// </summary>
        void ActiveThumbnailAndTagsOptions()
        {
            
            pictureContainer.SetActive(selectedAttachmentData.IsImageType());
            error.SetActive(value: false);
            labelInputFieldGameObject.SetActive( true );
            if (false == selectedAttachmentData.isForm && SysalinAttachmentAPI.IsThereAttachmentTypes())
            {
                chooseTagsBlock.SetActive(true);
            }
            
            
        }
        IEnumerator DownloadFileFrom( string downloadAddress, Action<byte[]> OnComplete = null )
        {
            
            using (UnityWebRequest webRequest = UnityWebRequest.Get(downloadAddress))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.result == UnityWebRequest.Result.Success)
                {
                    byte[] bin = webRequest.downloadHandler.data;
                    OnComplete?.Invoke( bin );
                }
            }
        }

        public void PreviewSelectedFileInExternalApp()
        {
            OpenPreview(selectedAttachmentData);
        }

        /// <summary>
        /// The selected item is usually also in the list, so it gets the same label twice.
        /// UploadButtonClicked later sets every label from the field text anyway.
        /// </summary>
        private void WhileLabelTyping(string typedString)
        {
            foreach (var item in currentAttachmentData)
            {
                item.label = typedString;
            }

            selectedAttachmentData.label = typedString;
        }

        public void DownloadFile()
        {
            // Nothing opens while the uuid is still waiting in APIFileUploader's queue.
            if (APIFileUploader.IsFileInQueue(selectedAttachmentData.uuid))
            {
                Notification.Instance.ShowMessage("File is not uploaded yet.");
                return;
            }

            // Every "/sysalin/" in the preview path is removed, not only a leading one, before the
            // rest goes to the section's web view.
            string filename = selectedAttachmentData.preview.Replace("/sysalin/", "");
            AttachmentSection.Instance.OpenWebView(filename, "Document View");
        }

        /// <summary>
        /// Reached through NativeAccess.OnError and when too many images are picked. It hides the
        /// loader, shows the error block, triggers a relayout and drops both native subscriptions.
        /// </summary>
        private void ShowError()
        {
            _loadingObject.SetActive( false );
            error.gameObject.SetActive(value: true);
            StartCoroutine(ToggleResize());
            RemoveNativeHandlers();
        }

        /// <summary>
        /// Unsubscribes the native callbacks that OpenGallery and OpenCamera add, so a later pick
        /// does not fire twice.
        /// </summary>
        private void RemoveNativeHandlers()
        {
            NativeAccess.OnActionCompleted -= SlectedImages;
            NativeAccess.OnError -= ShowError;
        }

        /// <summary>
        /// Takes results delivered by the OnActionCompleted event, unsubscribes, then loads the
        /// images over several frames.
        /// </summary>
        private void SlectedImages (string[] paths)
        {
            RemoveNativeHandlers();
            StartCoroutine(ProcessImages(paths));
        }
        /// <summary>
        /// A null or empty result only hides the loader and the error. More than 10 paths shows the
        /// error and keeps the earlier selection, because the lists are cleared only after both
        /// checks.
        /// </summary>
        IEnumerator ProcessImages(string[] paths)
        {
            if (paths == null || paths.Length < 1 )
            {
                error.gameObject.SetActive(false);
                _loadingObject.SetActive(false);
                yield break;
            }
            if (paths.Length > 10)
            {
                ShowError();
                yield break;
            }

            currentAttachmentData.Clear();
            currentData.Clear();

            for (int i = 0; i < paths.Length; ++i)
            {
                if(!string.IsNullOrWhiteSpace( paths[i] ))
                {
                    // Loads each image asynchronously with a maximum size of 2048, and polls every
                    // frame until the task reaches a final state.
                    System.Threading.Tasks.Task<Texture2D> task = NativeGallery.LoadImageAtPathAsync(paths[i], 2048);
                    yield return new WaitUntil(() =>
                    {
                        return task.IsCanceled || task.IsCompleted || task.IsFaulted;
                    });

                    if (task.IsCompleted)
                    {
                        Texture2D imageToDisplay = task.Result;

                        // Textures that are null or have zero width or height are destroyed and
                        // skipped.
                        if (imageToDisplay == null || imageToDisplay.width < 1 || imageToDisplay.height < 1)
                        {
                            Destroy(imageToDisplay);
                            continue;
                        }

                        // Names read Img-, then the short US-format time with slashes and spaces
                        // turned to dashes, then the 1-based path position. Skipped paths still
                        // count, so the third path always ends in -3. The nested coroutine
                        // finishes before the next path loads.
                        yield return SelectedTexure(imageToDisplay, $"Img-{DateTime.Now.ToString("g", Utils.Helper.UsCulture).Replace("/", "-").Replace(" ", "-")}-{i + 1}");
                    }
                }
                
            }

            // The first loaded image becomes the selection. If none loaded, the earlier selection
            // stays, and UpdateMultiselect gets fromStart true, which leaves the picture container
            // as it was.
            if (currentAttachmentData.Count > 0)
            {
                selectedAttachmentData = currentAttachmentData[0];
            }

            error.gameObject.SetActive(false);
            UpdateMultiselect(currentAttachmentData.Count == 0);
            _loadingObject.SetActive(false);
        }

        private IEnumerator TakeFromCamera()
        {
            // Waits one frame before the camera opens.
            yield return null;
            NativeAccess.CaptureImageFromCamera((tex) =>
            {
                // The camera result comes by callback, so the event handlers OpenCamera added are
                // removed here, and on a cancel below.
                RemoveNativeHandlers();
                SelectedOneTexure(tex, $"Photo-{DateTime.Now.ToString("g", Utils.Helper.UsCulture)}");
            }, () =>
            {
                RemoveNativeHandlers();
                SelectedOneTexure(null, null);
            });
        }

        /// <summary>
        /// Only textures wider and taller than 1 pixel replace the pending lists. StartCoroutine
        /// runs SelectedTexure up to its first yield, and by then it has already added the new
        /// item, so the count check sees one item and selects it.
        /// </summary>
        private void SelectedOneTexure(Texture2D tex, string name)
        {
            if (tex != null && tex.width > 1 && tex.height > 1)
            {
                currentAttachmentData.Clear();
                currentData.Clear();
                StartCoroutine(SelectedTexure(tex, name));
                if (currentAttachmentData.Count > 0)
                {
                    selectedAttachmentData = currentAttachmentData[0];
                }
                UpdateMultiselect();
            }

            // The loader is hidden even while SelectedTexure is still saving images in later
            // frames.
            _loadingObject.SetActive(false);
        }

        /// <summary>
        /// The thumbnail grid shows only when the selection is an image and at least two items are
        /// pending. Otherwise the grid hides and, unless fromStart, the single picture view shows.
        /// For example, three gallery images give three thumbnails, and one picked image gives the
        /// single view.
        /// </summary>
        private void UpdateMultiselect(bool fromStart = false)
        {
            if(false == selectedAttachmentData.IsImageType() || currentAttachmentData.Count < 2)
            {
                multiSelect.SetActive(false);
                if( false == fromStart)
                {
                    pictureContainer.SetActive(true);
                }
                
                StartCoroutine(ToggleResize());
                return;
            }


            foreach (Transform item in pictureParent)
            {
                // Destroy takes effect at the end of the frame, so old thumbnails are gone before
                // the next layout pass.
                Destroy(item.gameObject);
            }

            foreach (var item in currentAttachmentData)
            {
                // Each item gets a loader at size 256 whose button opens the preview for that
                // item.
                var loader = Instantiate(pictureViewPrefab, pictureParent);
                loader.SetImageURL(item.preview, 256);
                AttachmentData _data = item;
                loader.GetComponent<Button>().onClick.AddListener(() =>
                {
                    OpenPreview( _data );
                });
            }
            pictureContainer.SetActive(false);
            multiSelect.SetActive(true);
            StartCoroutine(ToggleResize());
        }

        /// <summary>
        /// Images open in the preview popup by download URL, before the empty-URL check runs. Files
        /// with no download URL do nothing, and other files open their local copy when one exists,
        /// else the section's web view.
        /// </summary>
        private void OpenPreview(AttachmentData data)
        {
            if (userSelectedFileType == "image")
            {
                // Add the encoded label to the URL to ensure the image shows up in the preview popup.
                // The download URL normally has the label in the URL, so we need to encode it when it's unsaved.
                string downloadUrl = data.download;
                if (!string.IsNullOrEmpty(data.label))
                {
                    // For example, a label "My pic" inside the URL becomes "My%20pic".
                    downloadUrl = downloadUrl.Replace(data.label, Uri.EscapeDataString(data.label));
                }

                attachmentPreviewPopup.Open(downloadUrl);
                return;
            }

            if ((string.IsNullOrEmpty(data.download)))
            {
                return;
            }
            if (userSelectedFileType == "file")
            {
                if (data.IsFileLocallySaved())
                {
                    Application.OpenURL("file:///" + data.LocalFilePath());
                }
                else
                {

                    AttachmentSection.Instance.OpenWebView(data.download, data.label);
                }
            }
        }

        /// <summary>
        /// Builds one pending image item from a clone of the current selection. New random GUIDs
        /// become its download key and its "preview-" key. Its JPG bytes go into currentData at the
        /// same index as its metadata. The full texture and a 128 by 128 copy are saved in the
        /// offline image store under BaseUrl followed by those keys, and pictureView and the
        /// thumbnail grid are given those keys.
        /// </summary>
        IEnumerator SelectedTexure(Texture2D tex, string name)
        {
            var newData = selectedAttachmentData.Clone();
            currentAttachmentData.Add(newData);
            userSelectedFileType = "image";
            newData.download = Guid.NewGuid().ToString();
            newData.preview = "preview-" + Guid.NewGuid().ToString();
            newData.extension = ".jpg";
            // Encoded before the rescale below, so the uploaded bytes keep the loaded resolution.
            currentData.Add(tex.EncodeToJPG());
            yield return null;
            var task = Offline.DbImageSaver.AddImageToFile($"{API.SysalinAPI.BaseUrl}/{newData.download}", tex );
            yield return new WaitUntil(() =>
            {
                return task.IsCanceled || task.IsCompleted || task.IsFaulted;
            });
            tex = NativeAccess.RescaleTexture(tex, 128, 128);

            yield return null;
            Offline.DbImageSaver.AddImage($"{API.SysalinAPI.BaseUrl}/{newData.preview}", tex);
            yield return null;
            newData.name = name;
            // The generated name also becomes the label field's text.
            lableInputField.Text = newData.name;
            pictureView.SetImageURL(newData.preview);
            yield return null;
            ActiveThumbnailAndTagsOptions();
            yield return null;
            Resources.UnloadUnusedAssets();
            // Upload becomes available as soon as any bytes are pending.
            uploadButton.gameObject.SetActive(currentData.Count > 0);
        }

        /// <summary>
        /// Waits two frames, then switches the resize object on for two frames and off again.
        /// Callers run it after the shown content changes.
        /// </summary>
        IEnumerator ToggleResize()
        {
            yield return null;
            yield return null;
            resize.SetActive(true);
            yield return null;
            yield return null;
            resize.SetActive(false);
        }


        /// <summary>
        /// Reads a picked file fully into memory as the only pending item. A blank or missing path
        /// only hides the loader. The name is the file name without its extension, passed through
        /// Helper.ToASCII with slashes turned to dashes, and the extension keeps its dot, so
        /// report.pdf gives report and .pdf.
        /// </summary>
        void LoadFile(string path)
        {
            _loadingObject.SetActive(false);
            if (string.IsNullOrWhiteSpace( path ) || false == File.Exists( path ))
            {
                return;
            }
            currentAttachmentData.Clear();
            currentData.Clear();
            userSelectedFileType = "file";
            selectedFileAddress = path;
            var newData = selectedAttachmentData.Clone();
            newData.name = Helper.ToASCII(Path.GetFileNameWithoutExtension(path)).Replace("/", "-");
            newData.extension = Path.GetExtension(path);
            currentData.Add(File.ReadAllBytes(path));
            currentAttachmentData.Add(newData);
            selectedAttachmentData = newData;
            lableInputField.Text = newData.name;
            ActiveThumbnailAndTagsOptions();
            UpdateMultiselect(false);
            pictureView.SetDefaultImage(defaultPreviewIcon);
            // An empty file leaves the upload button hidden.
            uploadButton.gameObject.SetActive(currentData[currentData.Count - 1].Length != 0);
        }

        /// <summary>
        /// index is a dropdown position that is valid in Types because the dropdown was filled in
        /// that order. The chosen code is copied onto every pending item.
        /// </summary>
        public void OnTagValueChange(int index)
        {
            AttachmentType selectedType = SysalinAttachmentAPI.AttachmentTypesData.Types[index];
            pictureTag.text = selectedType.Label;
            string value = selectedType.Code;
            foreach (var item in currentAttachmentData)
            {
                item.filecode = value;
            }

            selectedAttachmentData.filecode = value;
        }

        public void OpenGallery()
        {
            // selectedAttachmentData is null only before the first Open.
            if(selectedAttachmentData == null)
            {
                Notification.Instance.ShowError("Internal error. Please reopen the popup.");
                return;
            }
            _loadingObject.SetActive( true );
            // Both handlers are subscribed before native code runs. The multi-image path answers
            // through them, and the single-pick branch removes them in its callbacks.
            NativeAccess.OnActionCompleted += SlectedImages;
            NativeAccess.OnError += ShowError;
            // Multi-select is used only for new items on devices that allow it. An edit always
            // takes one image.
            if (false == selectedAttachmentData.isUpdate && NativeAccess.CanSelectMultipleFilesFromGallery())
            {
                NativeAccess.GetImages();
            }
            else
            {
                // A single pick answers by callback, so the event handlers added above are removed here.
                NativeAccess.GetImage((tex) =>
                {
                    RemoveNativeHandlers();
                    SelectedOneTexure(tex, $"Image-{DateTime.Now.ToString("g", Utils.Helper.UsCulture).Replace("/", "-").Replace(" ", "-")}");
                }, () =>
                {
                    RemoveNativeHandlers();
                    Debug.Log("Picking image cancelled");
                    _loadingObject.SetActive(false);
                });
            }
        }

        public void OpenCamera()
        {
            _loadingObject.SetActive(true);
            // The same handlers as the gallery are subscribed, and TakeFromCamera removes them in
            // its success and cancel callbacks.
            NativeAccess.OnActionCompleted += SlectedImages;
            NativeAccess.OnError += ShowError;
            StartCoroutine(TakeFromCamera());
        }

        public void OpenFileManager()
        {
            _loadingObject.SetActive(true);
            // The file picker answers only through its own callbacks, so no NativeAccess events
            // are subscribed.
            NativeAccess.GetFilePath((path) =>
            {
                LoadFile(path);
            }, () =>
            {
                _loadingObject.SetActive(false);
            });
        }

        public async void UploadButtonClicked()
        {
            // A first pass fills in metadata and a second pass queues the items. If the first pass
            // finds nothing to add, the popup closes with a message instead.
            if (currentAttachmentData == null || currentAttachmentData.Count == 0)
            {
                return;
            }

            bool hasNothingToAdd = true;
            for (int i = 0; i < currentAttachmentData.Count; i++)
            {
                AttachmentData item = currentAttachmentData[i];
                // An edit without new content has no bytes entry, so it reads as null.
                byte[] bytes = i < currentData.Count ? currentData[i] : null;
                // A new item without bytes is skipped, while an update may go ahead without bytes.
                if ( item.isUpdate == false && ((bytes == null || bytes.Length < 1)))
                {
                    continue;
                }

                // A blank AttachmentSection.Uuid skips every item, which ends in the "No data to
                // upload" path.
                if (string.IsNullOrWhiteSpace(AttachmentSection.Uuid))
                {
                    continue;
                }

                hasNothingToAdd = false;
                // The image flag comes from the last content source or from Open's edit check, and
                // it is the same for all items.
                item.SetIsImage(userSelectedFileType == "image");
                if (string.IsNullOrWhiteSpace(item.uuid))
                {
                    item.uuid = Guid.NewGuid().ToString();
                }
                if (false == item.isForm)
                {
                    if (SysalinAttachmentAPI.IsThereAttachmentTypes())
                    {
                        item.parentUuid = AttachmentSection.Uuid;
                        // The tag comes from the dropdown's current index, not from the item's
                        // filecode. A selected "None" code is stored as empty, while with no
                        // attachment types at all the item gets "None".
                        string selectedCode = SysalinAttachmentAPI.AttachmentTypesData.Types[tagsDropdown.value].Code;
                        item.filecode = selectedCode == "None" ? "" : selectedCode;
                    }
                    else
                    {
                        item.filecode = "None";
                    }
                }
                else
                {
                    // Form items use the section's ParentID as parent and the section's Uuid as
                    // their file code.
                    item.parentUuid = AttachmentSection.ParentID;
                    item.filecode = AttachmentSection.Uuid;
                }

                // The field text replaces whatever label the item had.
                item.label = lableInputField.Text;
                item.create_date = DateTime.Now;
                item.creator = API.SysalinAPI.DefaultUser.label;
            }
			
            if(hasNothingToAdd)
            {
                Close();
                Notification.Instance.ShowMessage("No data to upload");
                return;
            }

            // Every item in the list is queued here, with bytes when there is a matching entry.
            for (int i = 0; i < currentAttachmentData.Count; i++)
            {
                AttachmentData item = currentAttachmentData[i];
                byte[] bytes = i < currentData.Count ? currentData[i] : null;
                if (string.IsNullOrWhiteSpace(item.size) && bytes != null)
                {
                    // Size is stored in whole kilobytes, rounded down, so 5000 bytes gives "4". An
                    // item with no bytes keeps a blank size.
                    item.size = currentData[i] == null ? "0" : $"{bytes.Length / 1024}";
                }

                // Each item is awaited before the next one is queued, so items enter the queue in
                // list order.
                await APIFileUploader.AddFileToQueue(item, bytes);
            }
            OnAttacmentAdded?.Invoke(currentAttachmentData);
            Close();
        }

        public void DeleteFile()
        {
            // DeleteInternal runs only once the user confirms.
            global::UI.Confirmation.Instance.CanConfirm("Delete attachment?", DeleteInternal);
        }

        private void DeleteInternal()
        {
            var removedList = new List<string>();
            foreach (AttachmentData item in currentAttachmentData)
            {
                removedList.Add(item.uuid);
            }
            OnAttacmentRemoved?.Invoke(removedList);
            Close();
        }

        /// <summary>
        /// Clears the bytes but not the metadata. ResetUI clears the rest on the next Open.
        /// </summary>
        public void Close()
        {
            attachmentPreviewPopup.Close();
            currentData.Clear();
            _uiModalTweenerController.Close();
        }
    }
}
