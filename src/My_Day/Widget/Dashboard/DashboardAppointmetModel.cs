/*
 * Holds the data model for the dashboard lists, parsed from SimpleJSON nodes. Each list type reads
 * the "data" array into items through that item type's Parse method and reads the "columns" array
 * into plain strings. IsEmptyData supplies the shared Data list and the IsEmpty check that the
 * handler relies on. Item Parse methods read fixed keys and parse dates with TryParse under US
 * culture. The result of TryParse is ignored, so a failed parse leaves Date at DateTime.MinValue,
 * which the row view treats as "no date". Task items also compose a description from the
 * customer's name and phone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;
using UnityEngine.Serialization;
using Utils;

namespace My_Day.Widget.Dashboard
{

    /// <summary>
    /// Name is shown on the filter chip and as the list title, and type selects which request and
    /// result list the dashboard uses.
    /// </summary>
    [Serializable]
    public class DashboardFilter
    {
        public string Name;
        public DashboardFilterType type;
    }
    /// <summary>
    /// Date keeps its default, DateTime.MinValue, unless a Parse call fills it. Descr is only
    /// filled for tasks.
    /// </summary>
    public class ItemDataBase
    {
        public string Uuid;
        public string Click;
        public string Name;
        public string Descr;
        public DateTime Date;
    }
    public class IsEmptyData<T> where T : ItemDataBase
    {
        public List<T> Data;
        /// <summary>
        /// Treats a missing list (no "data" key in the JSON) the same as an empty array.
        /// </summary>
        public bool IsEmpty => Data == null || Data.Count == 0;
    } 

    [Serializable]
    public class AppointmentItemData : ItemDataBase
    {
        public static AppointmentItemData Parse(JSONNode appointmentItem)
        {
            var apptData = new AppointmentItemData
            {
                Uuid = appointmentItem["UUID"].Value,
                Name = appointmentItem["Name"].Value,
            };
            // Joins the date and time fields with one space and parses the result in US month/day
            // order. The out argument writes straight into the item's Date field.
            DateTime.TryParse($"{appointmentItem["Appt Date"].Value} {appointmentItem["Appt Time"].Value}", Helper.UsCulture, DateTimeStyles.None, out apptData.Date);
            return apptData;
        }
        public AppointmentItemData() { }
    }
    [Serializable]
    public class AppointmentData : IsEmptyData<AppointmentItemData>
    {
        /// <summary>
        /// Keeps values that Unity serialized under the old field name "Columns".
        /// </summary>
        [FormerlySerializedAs("Columns")]
        public List<string> columns;

        public static AppointmentData Parse(JSONNode data)
        {
            AppointmentData inst = new AppointmentData();

            // Without a "data" key, Data stays null. With an empty array, Data becomes an empty
            // list. Both count as empty.
            if (data.HasKey("data"))
            {
                inst.Data ??= new List<AppointmentItemData>();
                foreach (JSONNode customer in data["data"].AsArray.Values)
                {
                    inst.Data.Add(AppointmentItemData.Parse(customer));
                }
            }

            if (data.HasKey("columns"))
            {
                inst.columns ??= new List<string>();
                // Each column entry keeps only its string value.
                foreach (JSONNode column in data["columns"].AsArray.Values)
                {
                    inst.columns.Add(column.Value);
                }
            }

            return inst;
        }
        
    }
    [Serializable]
    public class NeedsUpdateItemData : ItemDataBase
    {
        [FormerlySerializedAs("ApptStatus")]
        public string apptStatus;

        public static NeedsUpdateItemData Parse(JSONNode appointmentItem)
        {
            var apptData = new NeedsUpdateItemData
            {
                apptStatus = appointmentItem["Appt Status"].Value,
                Uuid = appointmentItem["UUID"].Value,
                Name = appointmentItem["Name"].Value
            };
            // Needs-update rows carry only a single "Date" field with no separate time, matching
            // the date-only display.
            DateTime.TryParse(appointmentItem["Date"].Value, Helper.UsCulture, DateTimeStyles.None, out apptData.Date);
            return apptData;
        }

        public NeedsUpdateItemData()
        {
        }
    }

    [Serializable]
    public class NeedsUpdateData : IsEmptyData<NeedsUpdateItemData>
    {
        public List<string> Columns;

        public static NeedsUpdateData Parse(JSONNode data)
        {
            var inst = new NeedsUpdateData();

            if (data.HasKey("data"))
            {
                inst.Data ??= new List<NeedsUpdateItemData>();
                foreach (JSONNode customer in data["data"].AsArray.Values)
                {
                    inst.Data.Add(NeedsUpdateItemData.Parse(customer));
                }
            }

            if (data.HasKey("columns"))
            {
                inst.Columns ??= new List<string>();
                foreach (JSONNode column in data["columns"].AsArray.Values)
                {
                    inst.Columns.Add(column.Value);
                }
            }

            return inst;
        }
    }

    [Serializable]
    public class FollowUpItemData : ItemDataBase
    {
        public static FollowUpItemData Parse(JSONNode data)
        {
            var apptData = new FollowUpItemData
            {
                Uuid = data["UUID"].Value,
                Name = data["Name"].Value,
            };
            // Same date-and-time join as appointments, using the follow-up date and time keys.
            DateTime.TryParse($"{data["Followup Date"].Value} {data["Followup Time"].Value}", Helper.UsCulture, DateTimeStyles.None, out apptData.Date);

            return apptData;
        }
    }

    [Serializable]
    public class FollowUpData : IsEmptyData<FollowUpItemData>
    {
        public List<string> Columns;
        public static FollowUpData Parse(JSONNode data)
        {
            FollowUpData inst = new FollowUpData();

            if (data.HasKey("data"))
            {
                inst.Data ??= new List<FollowUpItemData>();
                foreach (JSONNode followUp in data["data"].AsArray.Values)
                {
                    inst.Data.Add(FollowUpItemData.Parse(followUp));
                }
            }

            if (data.HasKey("columns"))
            {
                inst.Columns ??= new List<string>();
                foreach (JSONNode column in data["columns"].AsArray.Values)
                {
                    inst.Columns.Add(column.Value);
                }
            }

            return inst;
        }
    }
    
    [Serializable]
    public class TasksItemData : ItemDataBase
    {
        /// <summary>
        /// Holds the task's customer reference, phone and priority. AsInt converts the "Priority"
        /// value to an integer.
        /// </summary>
        public string CustomerUUID;
        public string cPhone;
        public int Priority;
        public static TasksItemData Parse(JSONNode data)
        {
            var tasksData = new TasksItemData()
            {
                CustomerUUID = data["Customer UUID"].Value,
                Priority = data["Priority"].AsInt,
                Uuid = data["UUID"].Value,
                Name = data["Task Name"].Value,
                Click = data["click"].Value,
                cPhone = data["Phone"].Value,
            };
            // Descr starts null, and null plus a string gives that string. First name F, last name
            // L and phone P produce "F L\nPhone:P". A last name without a first name leaves a
            // leading space. If all three are blank, Descr stays null, and the row hides its
            // description box.
            var cName = data["Customer First Name"].Value;
            if (!string.IsNullOrWhiteSpace(cName))
                tasksData.Descr += $"{cName}";
            var cLast = data["Customer Last Name"].Value;
            if (!string.IsNullOrWhiteSpace(cLast))
                tasksData.Descr += $" {cLast}";
            if (!string.IsNullOrWhiteSpace(tasksData.cPhone))
                tasksData.Descr += $"\nPhone:{tasksData.cPhone}";
            // Tasks are dated by the due date alone.
            DateTime.TryParse(data["Due Date"].Value, Helper.UsCulture, DateTimeStyles.None, out tasksData.Date);
            return tasksData;
        }
    }

    [Serializable]
    public class TasksData : IsEmptyData<TasksItemData>
    {
        public List<string> Columns;

        /// <summary>
        /// Follows the same data-then-columns pattern as the other list types, producing task
        /// items.
        /// </summary>
        public static TasksData Parse(JSONNode data)
        {
            TasksData inst = new TasksData();

            if (data.HasKey("data"))
            {
                inst.Data ??= new List<TasksItemData>();
                foreach (JSONNode customer in data["data"].AsArray.Values)
                {
                    inst.Data.Add(TasksItemData.Parse(customer));
                }
            }

            if (data.HasKey("columns"))
            {
                inst.Columns ??= new List<string>();
                foreach (JSONNode column in data["columns"].AsArray.Values)
                {
                    inst.Columns.Add(column.Value);
                }
            }

            return inst;
        }
    }
}
