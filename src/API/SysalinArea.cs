using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Map;
using UnityEngine;
using Utils;

namespace API
{
    /// <summary>
    /// Represents an area in the Sysalin application.
    /// </summary>
    [Serializable]
    public class SysalinArea
    {
        //Used for rendering.
        public string uuid;
        /// <summary>
        /// First corner of the area; (latitude2, longitude2) is the opposite corner, and Bounds and
        /// Center are built from the two.
        /// </summary>
        public double latitude;
        public double longitude;
        //Bounds
        public double latitude2;
        public double longitude2;
        public string label;
        public string teamUuid;
        //Used for rendering Area
        public Color color;
        public string descript;
        //Pins
        public List<SysalinAreaPin> pins;

        public DateTime createTime;
        public string createUserUuid;

        // Solar roof areas (SysalinAPI.GetAreas): project data, bill, panels and backing image.
        public bool offline;
        public string rowID;
        public string Uuid;
        public string OpportunityUuid;
        public string ProviderUuid;
        public string SocietyUuid;
        public string PostalCode;
        public string Name;
        public string Address;
        public string SolarVersion;
        public string BackingImage;
        public float x;
        public float y;
        public float Latitude;
        public float Longitude;
        public int activationWattage;
        public int Completed;
        public int endProcessAreaCount;
        public int panel;
        public int realpanel;
        public int itcArea;
        public SysalinAreaBill bill = new SysalinAreaBill();
        public List<Data.Panel> panels = new List<Data.Panel>();
        [NonSerialized] public LitJson.JsonData Json;
        [NonSerialized] public Texture2D BackingTilesTexture;

        /// <summary>
        /// Holds assigned user uuids in insertion order; TryAddUser and TryAddUsers never add a
        /// duplicate, but SetData swaps in the caller's list as is.
        /// </summary>
        private List<string> _assignedUserUuids = new List<string>();
        public string assignedUserUuid
        {
            get
            {
                // With no assigned users this gives an empty string, not null, so the users lookup
                // in GetScrollData has a key to search.
                if(_assignedUserUuids.Count <= 0)
                {
                    return string.Empty;
                }

                // The most recently added user is the one treated as the single assigned user.
                return _assignedUserUuids.LastOrDefault();
            }
        }

        /// <summary>
        /// Username and map view are worked out once and cached; later changes to pins or assigned
        /// users do not refresh them.
        /// </summary>
        private string _user ;
        private Vector2 _coords = new Vector2();
        private int _baseZoom = 0;
        public List<string> assignedUserUuids { get {
                return _assignedUserUuids;
            } }
        /// <summary>
        /// Using Online Maps utils to get center and zoom point based on pins of an area
        /// </summary>
        /// <returns></returns>
        public AreaScroll GetScrollData()
        {
            //Generate Username from Uuid
            if (string.IsNullOrWhiteSpace(_user))
            {
                // Only the last assigned user's label is shown; if that uuid is not in
                // SysalinAPI.users the name stays empty and is looked up again next call.
                _user = SysalinAPI.users.TryGetValue(assignedUserUuid, out var user) ? user.label : String.Empty;
            }

            // A zoom of zero or below means nothing is cached yet, so the center and zoom are
            // worked out from the pins.
            if(_baseZoom <= 0)
            {
                var coordList = new List<Vector2>();
                foreach (var pin in pins)
                {
                    // Pins are stored as latitude/longitude, but the map utilities expect x =
                    // longitude and y = latitude.
                    coordList.Add(new Vector2((float)pin.longitude, (float)pin.latitude));
                }

                OnlineMapsUtils.GetCenterPointAndZoom(coordList.ToArray(), out _coords, out _baseZoom);
            }
        
            // The AreaScroll gets the live list of assigned users, not a copy, so edits to userId
            // change this area too.
            return new AreaScroll() { uuid = this.uuid,label = label, descript = descript, user = _user, team = teamUuid, userId = assignedUserUuids, coords = _coords, zoom = _baseZoom, date = createTime.ToString("MM/dd/yyyy", Helper.UsCulture)};
        }

        public void SetData(AreaScroll areaData)
        {
            label = areaData.label;
            descript = areaData.descript;
            teamUuid = areaData.team;
            // Clearing first also empties the list object held by any earlier AreaScroll, before
            // the reference is replaced by the incoming list.
            if (!ReferenceEquals(_assignedUserUuids, areaData.userId))
            {
                _assignedUserUuids.Clear();
            }
            _assignedUserUuids = areaData.userId;
        }

        public void TryAddUser(string userUuid)
        {
            if (_assignedUserUuids.Contains(userUuid))
            {
                return;
            }

            _assignedUserUuids.Add(userUuid);
        }

        public void TryAddUsers(List<string> userUuids)
        {
            // A null or empty list leaves the current assignments unchanged.
            if(userUuids == null || userUuids.Count == 0)
            {
                return;
            }

            foreach ( var userUuid in userUuids)
            {
                if (_assignedUserUuids.Contains(userUuid))
                {
                    continue;
                }

                _assignedUserUuids.Add(userUuid);
            }

            
        }

        /// <summary>
        /// Check if new created polygon bounds is interset with already created area using their respective bounds
        /// </summary>
        /// <param name="otherBounds"></param>
        /// <returns></returns>
        public bool Intersects(MapBounds otherBounds)
        {
            // Checks each of the four edges of this box against each edge of the other, which
            // gives 16 segment tests.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // Only edges that cross are found, so a box that lies fully inside the other,
                    // with no edges crossing, reports no intersection.
                    if (OnlineMapsUtils.LineIntersection((float)Bounds.edges[i, 0].x, (float)Bounds.edges[i, 0].y,
                                                         (float)Bounds.edges[i, 1].x, (float)Bounds.edges[i, 1].y,
                                                         (float)otherBounds.edges[j, 0].x, (float)otherBounds.edges[j, 0].y,
                                                         (float)otherBounds.edges[j, 1].x, (float)otherBounds.edges[j, 1].y,
                                                         out _, out _))
                    {
                        // Bounding boxes intersect
                        return true;
                    }
                }
            }
            // Bounding boxes do not intersect
            return false;
        }

        /// <summary>
        /// Get min max x & y of polygon
        /// </summary>
        public MapBounds Bounds { get {return new MapBounds(new OnlineMapsVector2d(longitude, latitude), new OnlineMapsVector2d(longitude2, latitude2));} }
        
        /// <summary>
        /// Get center pos of polygon
        /// </summary>
        public Vector2 Center { get { return ((new Vector2((float)longitude, (float)latitude) + new Vector2((float)longitude2, (float)latitude2)) / 2); } }
    }
    /// <summary>
    /// Electricity bill figures of a solar area's customer.
    /// </summary>
    [Serializable]
    public class SysalinAreaBill
    {
        public float offsetKwh;
        public float annualConsumption;
        public float offsetPercent;
        public string updated;
        // Back-reference only; not serialized, so saving an area never loops.
        [NonSerialized] public SysalinArea area;
    }

    /// <summary>
    /// A lighter area record filled from string setters and turned into an AreaScroll for list
    /// display.
    /// </summary>
    public class SysalinAreaList : IScrollData
    {
        public string uuid;
        public string label;
        public DateTime date;
        public string description;
        public List<string> assignedUuid = new ();
        public string assignedName;
        public string assignedTeam;
        public double longitude;
        public double latitude;
        public string Uuid { get { return uuid; } }

        public void SetUser(string value)
        {
            assignedName = value;
            // The value is a comma-separated list of user names; names that do not resolve are
            // left out of assignedUuid but stay in assignedName.
            var arr = value.Split(",");
            foreach (var item in arr)
            {
                if (SysalinAPI.TryGetUserByName(item, out string userUuid))
                {
                    assignedUuid.Add(userUuid);
                }
            }          
        }

        public void SetTeam(string value)
        {
            assignedTeam = value;
        }

        public void SetCoodinates(string value)
        {
            // Expects "lat,lon", for example "34.05,-118.24"; with no comma arr[1] throws, and a
            // failed parse leaves 0.
            var arr = value.Split(",");
            double.TryParse(arr[0], System.Globalization.NumberStyles.Any, Helper.UsCulture, out latitude);
            double.TryParse(arr[1], System.Globalization.NumberStyles.Any, Helper.UsCulture, out longitude);
        }

        public void SetTitle(string value)
        {
            // Only the text before the first hyphen is kept, so "North-East" becomes "North".
            var arr = value.Split("-");
            this.label = arr[0];
        }

        public TScroll GetScrollData()
        {
            // Zoom is fixed at 17 here, unlike SysalinArea, which fits the zoom to its pins.
            return new AreaScroll {uuid = uuid, label = label, descript = description, user = assignedName, userId = assignedUuid, team = assignedTeam, coords = new Vector2((float)longitude, (float)latitude), zoom = 17f };
        }
    }
}
