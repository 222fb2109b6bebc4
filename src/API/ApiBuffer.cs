/*
 * Holds changes made offline until they can be sent. It keeps markers to create, update and
 * delete, form inserts and their field values, notes, and areas. Each add or remove method
 * enforces one rule: a uuid appears at most once per list. Deleting a marker that was only pending
 * creation drops it, along with its notes, form inserts, form values and attachments, instead of
 * queueing a delete. Save writes markers, forms and notes to data/ApiBuffer.json. LoadData, which
 * runs without being awaited, merges that file back and sets IsInitialized when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SimpleJSON;
using UI;
using UnityEngine;
using Utils;

namespace API
{
    public static class ApiBuffer
    {
        /// <summary>
        /// Marker uuids to delete. Only this set of deletions is written to the buffer file.
        /// </summary>
        static List<string>   _markerToDelete   = new();
        static List<string>   _areasToDelete    = new();
        /// <summary>
        /// Every uuid deleted in this session, including markers that were only pending creation
        /// and so never went on the delete list. On load it is rebuilt from _markerToDelete alone.
        /// </summary>
        static HashSet<string> _markerToDeleteOld = new();

        static List<SysalinMarker> _markersToCreate = new();
        static List<SysalinMarker> _markersToUpdate = new();

        static List<SysalinFormInsert> _formsToCreate = new();
        /// <summary>
        /// Form field values, nested as parent uuid, then form uuid, then field name, then value.
        /// </summary>
        static Dictionary<string, Dictionary<string, Dictionary<string, string>>> forms = new();

        static List<NoteData>             _notesToCreate = new();
        /// <summary>
        /// Pending areas keyed by uuid. AddArea overwrites an existing entry with the same uuid.
        /// </summary>
        static Dictionary<string, SysalinArea> _areasToCreate = new();
        
        private static string dataPath => Path.Combine(directoryPath, "ApiBuffer.json");
        private static string directoryPath => Path.Combine(Application.persistentDataPath, "data");
        
        public static IReadOnlyList<string>       MarkersToDelete   => _markerToDelete;
        public static IReadOnlyList<SysalinMarker> MarkersToCreate   => _markersToCreate;
        public static IReadOnlyList<SysalinMarker> MarkersToUpdate   => _markersToUpdate;
        public static IReadOnlyList<SysalinFormInsert> FormsToCreate => _formsToCreate;
        public static IReadOnlyList<NoteData>          NotesToCreate => _notesToCreate;
        /// <summary>
        /// False while LoadData is running and true once it ends, even after a failed parse.
        /// Because LoadData cannot be awaited, callers can check this flag instead.
        /// </summary>
        public static bool IsInitialized {get; private set;}

        #region Forms

        /// <summary>
        /// Merges the given fields into the form's values and creates the parent and form
        /// dictionaries when missing. A field already present takes the new value, and the method
        /// always returns true.
        /// </summary>
        public static bool AddForms(string parentUuid, string formUuid, Dictionary<string, string> formsResult)
        {
            if (!HasParentFormsKey(parentUuid))
            {
                forms[parentUuid] = new Dictionary<string, Dictionary<string, string>>();
            }

            if (!HasFormKey(parentUuid, formUuid))
            {
                forms[parentUuid][formUuid] = new Dictionary<string, string>();
            }

            foreach (var (field, value) in formsResult)
            {
                forms[parentUuid][formUuid][field] = value;
                Debug.Log(value);
            }
            
            return true;
        }

        /// <summary>
        /// Clears the form's values but keeps its key. HasFormKey stays true, while
        /// HasAnyFormsToUpload and GetLastFormToUpload treat the empty dictionary as nothing left
        /// to send. It returns true in every case.
        /// </summary>
        public static bool RemoveForms(string parentUuid, string formUuid)
        {
            if (!HasParentFormsKey(parentUuid))
            {
                return true;
            }

            if (!HasFormKey(parentUuid, formUuid))
            {
                return true;
            }

            forms[parentUuid][formUuid].Clear();
            return true;
        }

        public static bool HasAnyFormsToUpload()
        {
            foreach (var (_, value) in forms)
            {
                foreach (var (_, formInput) in value)
                {
                    if (formInput.Count > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first form with at least one value, using a copy of its values so the
        /// caller's edits do not change the buffer. When none has values, it returns two empty
        /// strings and null.
        /// </summary>
        public static (string parrentUuid, string formUuid, Dictionary<string, string> formValues) GetLastFormToUpload()
        {
            foreach (var (parrentUuid, value) in forms)
            {
                foreach (var (formUuid, formInput) in value)
                {
                    if (formInput.Count > 0)
                    {
                        return (parrentUuid, formUuid, new Dictionary<string, string>(formInput));
                    }
                }
            }

            return (string.Empty, string.Empty, null);
        }

        #endregion
        
        #region Markers To Delete
        
        /// <summary>
        /// A marker that exists only as a pending create is never sent to the server, so it is
        /// dropped from every queue and the local store instead of being queued for deletion.
        /// Returns false only when the uuid is already waiting for deletion.
        /// </summary>
        public static bool AddMarkerToDelete(string uuid)
        {
            if (HasCreateKey(uuid))
            {
                RemoveMarkerToUpdate(uuid);
                RemoveMarkerToCreate(uuid);
                Offline.DbMarkerSaver.RemoveMarker(uuid);
                // Recorded in the history set even though no delete request is queued, so
                // HasDeleteOldKey still reports this marker as deleted.
                _markerToDeleteOld.Add(uuid);
                return true;
            }

            if (HasDeleteKey(uuid))
            {
                return false;
            }

            // Must come before the RemoveMarkerToUpdate call below, because the string overload
            // only removes an update when the uuid is already in _markerToDelete.
            _markerToDelete.Add(uuid);
            _markerToDeleteOld.Add(uuid);
            
            RemoveMarkerToUpdate(uuid);
            RemoveMarkerToCreate(uuid);
            Offline.DbMarkerSaver.RemoveMarker(uuid);
            return true;
        }

        /// <summary>
        /// Removes the marker from the local store before the check, so that happens even when
        /// false is returned because no delete was pending.
        /// </summary>
        public static bool RemoveMarkerToDelete(string uuid)
        {
            Offline.DbMarkerSaver.RemoveMarker(uuid);
            
            if (!HasDeleteKey(uuid))
            {
                return false;
            }
            
            _markerToDelete.Remove(uuid);
            RemoveMarkerToCreate(uuid);
            RemoveMarkerToUpdate(uuid);
            return true;
        }

        #endregion
        
        #region Markers To Create
        
        /// <summary>
        /// Rejects a blank uuid or one already pending creation. Nothing else checks the marker's
        /// data.
        /// </summary>
        public static bool AddMarkerToCreate(SysalinMarker markerData)
        {
            if (string.IsNullOrWhiteSpace(markerData.uuid) || HasCreateKey(markerData.uuid))
            {
                return false;
            }
            _markersToCreate.Add(markerData);
            return true;
        }

        /// <summary>
        /// Unlike the public overload, this also removes everything queued with the marker as its
        /// parent: notes, form inserts with their values, and uploader attachments.
        /// </summary>
        private static void RemoveMarkerToCreate(string uuid)
        {
            if (!HasCreateKey(uuid))
            {
                return;
            }

            SysalinMarker data =
                _markersToCreate.FirstOrDefault(m => m.uuid == uuid);
            
            _markersToCreate.Remove(data);
            RemoveNotesWithPernt(uuid);
            RemoveFormsWithPernt(uuid);
            APIFileUploader.RemoveAttachmentsWithParent(uuid);
        }

        /// <summary>
        /// The matches are copied with ToList because RemoveFormInsert changes _formsToCreate, and
        /// a list cannot change while it is being enumerated.
        /// </summary>
        private static void RemoveFormsWithPernt(string uuid)
        {
            foreach (var formCreateData in _formsToCreate.Where(f => f.parentUuid == uuid).ToList())
            {
                RemoveFormInsert(formCreateData);
                // Only clears the values for the form, so the form key stays in the forms map.
                RemoveForms(uuid, formCreateData.formUuid);
            }
        }
        
        #endregion
        

        #region Markers To Update
        
        /// <summary>
        /// Acts only when the uuid is in _markerToDelete, and then removes the first update entry
        /// with that uuid.
        /// </summary>
        private static void RemoveMarkerToUpdate(string uuid)
        {
            if (!HasDeleteKey(uuid))
            {
                return;
            }
            
            SysalinMarker data =
                _markersToUpdate.FirstOrDefault(m => m.uuid == uuid);
            
            _markersToUpdate.Remove(data);
        }

        /// <summary>
        /// Copied with ToList for the same reason as the form removal: RemoveNote changes
        /// _notesToCreate.
        /// </summary>
        private static void RemoveNotesWithPernt(string uuid)
        {
            foreach (var noteData in _notesToCreate.Where(n => n.parentUuid == uuid).ToList())
            {
                RemoveNote(noteData.uuid);
            }
        }

        /// <summary>
        /// Removes this object from the list without removing its notes, forms or attachments. It
        /// returns true once the uuid is pending, whether or not this exact object was found.
        /// </summary>
        public static bool RemoveMarkerToCreate(SysalinMarker markerData)
        {
            if (!HasCreateKey(markerData.uuid))
            {
                return false;
            }

            _markersToCreate.Remove(markerData);
            return true;
        }
        
        #endregion

        #region Update
        
        /// <summary>
        /// A marker still pending creation has its create entry replaced in place, so the later
        /// create sends the newest data and no separate update is queued.
        /// </summary>
        public static bool AddMarkerToUpdate(SysalinMarker markerData)
        {
            if (HasCreateKey(markerData.uuid))
            {
                _markersToCreate[_markersToCreate.FindIndex(m => m.uuid == markerData.uuid)] = markerData;
                return true;
            }
            
            // A second update for a queued uuid is refused and the older queued data stays.
            // Callers must remove the old update first if they want it replaced.
            if (HasUpdateKey(markerData.uuid))
            {
                return false;
            }
            
            _markersToUpdate.Add(markerData);
            return true;
        }

        /// <summary>
        /// Removes by reference, like RemoveMarkerToCreate(SysalinMarker).
        /// </summary>
        public static bool RemoveMarkerToUpdate(SysalinMarker markerData)
        {
            if (!HasUpdateKey(markerData.uuid))
            {
                return false;
            }
            
            _markersToUpdate.Remove(markerData);
            return true;
        }
        
        #endregion

        #region Save/Load
        /// <summary>
        /// Overwrites the buffer file with all marker queues, form inserts, notes and form values.
        /// Areas are not part of what is written.
        /// </summary>
        public static async Task Save()
        {
            var json = new JSONObject();

            var markerToDelete = new JSONArray();
            foreach (var pinDataToDelete in _markerToDelete)
            {
                markerToDelete.Add(pinDataToDelete);
            }
            
            json.Add("markersToDelete", markerToDelete);

            // DbMarkerSaver.FillJson is given each marker's uuid, which LoadData does not use as a
            // key. Markers are read back from the values alone.
            var markersToCreate = new JSONObject();
            foreach (var pinDataToCreate in _markersToCreate)
            {
                Offline.DbMarkerSaver.FillJson(markersToCreate, pinDataToCreate.uuid, pinDataToCreate);
            }
            
            json.Add("markersToCreate", markersToCreate);
            
            var markersToUpdate = new JSONObject();
            foreach (var pinDataToUpdate in _markersToUpdate)
            {
                Offline.DbMarkerSaver.FillJson(markersToUpdate, pinDataToUpdate.uuid, pinDataToUpdate);
            }
            
            json.Add("markersToUpdate", markersToUpdate);

            // Forms and notes are written as one array under one key each.
            var formsToCreate = new JSONArray();
            foreach (var form in _formsToCreate)
            {
                // The insert is serialized with Unity's JsonUtility, then parsed into a SimpleJSON
                // node so it can sit inside the array. LoadData reverses this with
                // JsonUtility.FromJson.
                formsToCreate.Add(JSON.Parse(JsonUtility.ToJson(form)));
            }
            json.Add("formsToCreate", formsToCreate);
            
            var notesToCreate = new JSONArray();
            foreach (var noteData in _notesToCreate)
            {
                notesToCreate.Add(noteData.GetJson());
            }
            json.Add("notesToCreate", notesToCreate);

            // Only fields that hold a value are written, so forms cleared by RemoveForms leave no
            // entry behind and do not come back after a reload.
            foreach (var parentForms in forms)
            {
                foreach (var formKey in parentForms.Value)
                {
                    foreach (var formValueKey in formKey.Value)
                    {
                        json["forms"][parentForms.Key][formKey.Key][formValueKey.Key] = formValueKey.Value;
                    }
                }
            }
            
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // Creating the StreamWriter replaces the old file, so anything removed from memory is
            // gone from disk after this save.
            using var writer = new StreamWriter(dataPath);
            await writer.WriteAsync(json.ToString());
        }
        
        /// <summary>
        /// This is async void, so a caller cannot await it or see its exceptions. Parse errors are
        /// logged in the catch, and completion is signalled through IsInitialized.
        /// </summary>
        public static async void LoadData()
        {
            Debug.Log(dataPath);
            IsInitialized = false;
            if (File.Exists(dataPath))
            {
                try
                {
                    using var reader = new StreamReader(dataPath);
                    var jsonFileText = await reader.ReadToEndAsync();
                    JSONNode json = JSON.Parse(jsonFileText);
                    
                    // Each list below skips uuids already in memory, so entries added before
                    // loading keep their in-memory data.
                    foreach (var elements in json["markersToDelete"].AsArray)
                    {
                        if (!_markerToDelete.Contains(elements.Value))
                        {
                            _markerToDelete.Add(elements.Value.Value);
                            Debug.Log(elements.Value.ToString());
                        }
                    }

                    foreach (var pinDataToCreate in json["markersToCreate"])
                    {
                        JSONNode jsonMarker = pinDataToCreate.Value;
                        SysalinMarker pin = SysalinMarker.ParsePinData(jsonMarker);

                        if (pin == null)
                        {
                            continue;
                        }
                        
                        // Markers that fail to parse or have a blank uuid are skipped. This keeps
                        // the one-entry-per-uuid rule that AddMarkerToCreate enforces.
                        if (string.IsNullOrWhiteSpace(pin.uuid))
                        {
                            continue;
                        }

                        if (_markersToCreate.Any(m => m.uuid == pin.uuid))
                        {
                            continue;
                        }

                        _markersToCreate.Add(pin);
                    }
                    
                    foreach (var pinDataToUpdate in json["markersToUpdate"])
                    {
                        JSONNode jsonMarker = pinDataToUpdate.Value;
                        SysalinMarker pin = SysalinMarker.ParsePinData(jsonMarker);

                        if (_markersToUpdate.Any(m => m.uuid == pin.uuid))
                        {
                            continue;
                        }

                        _markersToUpdate.Add(pin);
                    }

                    foreach (var formToCreate in json["formsToCreate"])
                    {
                        JSONNode jsonForm = formToCreate.Value;
                        SysalinFormInsert form = JsonUtility.FromJson<SysalinFormInsert>(jsonForm.ToString());
                        
                        // Inserts are deduplicated by formUuid, the same key HasFormInsertKey
                        // uses.
                        if (_formsToCreate.Any(f => f.formUuid == form.formUuid))
                        {
                            continue;
                        }

                        _formsToCreate.Add(form);
                    }

                    foreach (var noteToCreate in json["notesToCreate"])
                    {
                        JSONNode noteJson = noteToCreate.Value;
                        // When a child's key is "parentUuid", the whole notesToCreate node is
                        // parsed as a single note, and the loop stops after that note.
                        if (noteToCreate.Key == "parentUuid")
                        {
                            noteJson = json["notesToCreate"];
                        }
                        
                        NoteData note = JsonUtility.FromJson<NoteData>(noteJson.ToString());
                        var users = new List<string>();
                        // The date and users are read from the SimpleJSON node and set after
                        // JsonUtility builds the note. A date that fails to parse becomes
                        // DateTime.MinValue.
                        DateTime.TryParse(noteJson["date"], Helper.UsCulture, DateTimeStyles.None, out note.date);

                        foreach (var user in noteJson["users"].AsArray)
                        {
                            users.Add(user.Value.Value);
                        }
                        note.users = users;
                        
                        if (_notesToCreate.Any(n => n.uuid == note.uuid))
                        {
                            if (noteToCreate.Key == "parentUuid")
                            {
                                break;
                            }
                            
                            continue;
                        }
                        
                        _notesToCreate.Add(note);
                        
                        if (noteToCreate.Key == "parentUuid")
                        {
                            break;
                        }
                    }

                    foreach (var formValuesByParent in json["forms"])
                    {
                        // Unlike the other sections, loaded form values replace any in-memory
                        // values for the same parent, because a new dictionary is assigned.
                        forms[formValuesByParent.Key] = new Dictionary<string, Dictionary<string, string>>();
                        foreach (var formValues in formValuesByParent.Value)
                        {
                            forms[formValuesByParent.Key][formValues.Key] = new Dictionary<string, string>();
                            foreach (var valueWithKey in formValues.Value)
                            {
                                forms[formValuesByParent.Key][formValues.Key][valueWithKey.Key] = valueWithKey.Value;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }

            // The history set is filled only from the delete list, since that set itself is never
            // saved.
            foreach (var uuid in _markerToDelete)
            {
                _markerToDeleteOld.Add(uuid);
            }

            IsInitialized = true;
        }

        #endregion
        
        /// <summary>
        /// The update queue is checked before the create queue, so a uuid in both returns its
        /// update entry. First cannot throw because the Has check comes before it.
        /// </summary>
        public static bool TryGetMarker(string markerUuid, out SysalinMarker marker)
        {
            if (HasUpdateKey(markerUuid))
            {
                marker = _markersToUpdate.First(m => markerUuid == m.uuid);
                return true;
            }

            if (HasCreateKey(markerUuid))
            {
                marker = _markersToCreate.First(m => markerUuid == m.uuid);
                return true;
            }

            marker = null;
            return false;
        }

        public static bool HasDeleteKey(string pinDataUuid) =>
            _markerToDelete.Contains(pinDataUuid);
        
        public static bool HasParentFormsKey(string parentUuid) =>
            forms.ContainsKey(parentUuid);
        
        public static bool HasFormKey(string parentUuid, string formKey) =>
            HasParentFormsKey(parentUuid) && forms[parentUuid].ContainsKey(formKey);
        
        public static bool HasDeleteOldKey(string pinDataUuid) =>
            _markerToDeleteOld.Contains(pinDataUuid);

        /// <summary>
        /// Each Has check is a linear scan, so its cost grows with the length of its list.
        /// </summary>
        public static bool HasCreateKey(string markerUuid) =>
            _markersToCreate.Any(m => markerUuid == m.uuid);
        
        public static bool HasUpdateKey(string markerUuid) =>
            _markersToUpdate.Any(m => markerUuid == m.uuid);
        
        public static bool HasNoteKey(string noteUuid) =>
            _notesToCreate.Any(n => noteUuid == n.uuid);
        
        /// <summary>
        /// Returns false when an insert with the same formUuid is queued. The existing insert is
        /// kept.
        /// </summary>
        public static bool AddFormInsert(SysalinFormInsert insertData)
        {
            if (HasFormInsertKey(insertData.formUuid))
            {
                return false;
            }
            
            _formsToCreate.Add(insertData);
            return true;
        }

        public static bool HasFormInsertKey(string formUuid) =>
            _formsToCreate.Any(f => formUuid == f.formUuid);
        
        public static bool RemoveFormInsert(SysalinFormInsert insertData)
        {
            if (!HasFormInsertKey(insertData.formUuid))
            {
                return false;
            }

            SysalinFormInsert data =
                _formsToCreate.FirstOrDefault(f => insertData.formUuid == f.formUuid);
            
            _formsToCreate.Remove(data);
            return true;
        }

        /// <summary>
        /// On success, returns the buffer's own dictionary rather than a copy, so the caller's
        /// edits change the stored values. On a miss, it gives a new empty dictionary.
        /// </summary>
        public static bool TryGetFormData(string parentUuid, string formUuid, out Dictionary<string, string> defaultValues)
        {
            if (!HasFormKey(parentUuid, formUuid))
            {
                defaultValues = new Dictionary<string, string>();
                return false;
            }

            defaultValues = forms[parentUuid][formUuid];
            return true;
        }
        
        public static bool AddNote(NoteData noteData)
        {
            if (HasNoteKey(noteData.uuid))
            {
                return false;
            }
            
            _notesToCreate.Add(noteData);
            return true;
        }
        
        /// <summary>
        /// Removes the first note with this uuid. AddNote keeps uuids unique, so that is the only
        /// one.
        /// </summary>
        public static bool RemoveNote(string uuid)
        {
            if (!HasNoteKey(uuid))
            {
                return false;
            }

            NoteData data =
                _notesToCreate.FirstOrDefault(n => uuid == n.uuid);
            
            _notesToCreate.Remove(data);
            return true;
        }
        
        /// <summary>
        /// Returns false when the uuid is already in the area delete list.
        /// </summary>
        public static bool AddAreaToDelete(string uuid)
        {
            if (HasAreaDeleteKey(uuid))
            {
                return false;
            }

            _areasToDelete.Add(uuid);

            _areasToDelete.Add(uuid);
            return true;
        }
        
        public static bool HasAreaDeleteKey(string uuid) =>
            _areasToDelete.Contains(uuid);

        public static void AddArea(SysalinArea area)
        {
            _areasToCreate[area.uuid] = area;
        }

        public static void RemoveArea(string areaUuid)
        {
            if (!HasArea(areaUuid))
            {
                return;
            }

            _areasToCreate.Remove(areaUuid);
        }

        public static bool HasArea(string areaUuid) => _areasToCreate.ContainsKey(areaUuid);

        /// <summary>
        /// Returns the buffer's own form map for the parent, so changes made to it reach the next
        /// Save. Returns null when the parent has no forms.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> GetParentForms(string parentId)
        {
            if (!HasParentFormsKey(parentId))
            {
                return null;
            }

            return forms[parentId];
        }

        /// <summary>
        /// Returns a new list each call, so changing it does not change _formsToCreate.
        /// </summary>
        public static List<SysalinFormInsert> GetFormsToAdd(string parentId)
        {
            return _formsToCreate.Where(f=>f.parentUuid == parentId).ToList();
        }
        /// <summary>
        /// Only the data folder is cleared, through Helper. The static collections keep their
        /// entries, so a later Save writes them to a new file.
        /// </summary>
        public static void ClearAll()
        {
            Helper.ClearAllInFolder(directoryPath);
        }
    }
}
