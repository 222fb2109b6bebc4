/*
 * Places map pins for the local user and for other users inside a UI container and keeps the local
 * pin on the newest point of the location path. Start waits for the API to initialize, runs one
 * update and then hooks UpdatePath to the map's position and zoom events. SpawnUser is called from
 * outside with each user and keeps one pin per uuid.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using Sysalin.Maps;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Markers
{
    public class PathTracer : MonoBehaviour
    {
        [SerializeField] private Map.MapFollower myPinPrefab;
        [SerializeField] private Map.MapFollower otherPinPrefab;
        [SerializeField] private ClusterSystem clusterSystem;

        private Map.MapFollower myPin;
        private Core.CompassDirection compass;
        [SerializeField] private Core.LocationController location;

        [SerializeField] private Shapes.Polyline line;
        [SerializeField] private RectTransform container;

        /// <summary>
        /// Pins of other users keyed by uuid, so each user has at most one pin.
        /// </summary>
        private Dictionary<string, Map.MapFollower> _otherUsers = new Dictionary<string, Map.MapFollower>();

        IEnumerator Start()
        {
            yield return new WaitUntil(() => SysalinAPI.IsInitialized);
            // Short pause after initialization before the first path update.
            yield return new WaitForSeconds(0.2f);
            UpdatePath();
            // From here on every pan or zoom of the map runs UpdatePath again.
            OnlineMaps.instance.OnChangePosition += UpdatePath;
            OnlineMaps.instance.OnChangeZoom += UpdatePath;
        }

        public void SpawnUser(SysalinMapUser newUser)
        {
            if (_otherUsers.ContainsKey(newUser.uuid))
            {
                // A known user's pin is only moved, without refreshing label or image; coordinates
                // go in as (longitude, latitude) narrowed to float.
                _otherUsers[newUser.uuid].SetCoordsPosition(new Vector2((float)newUser.longitude, (float)newUser.latitude));
                return;
            }

            Map.MapFollower newPin = Instantiate(otherPinPrefab, container);
            UserPin userPin = newPin.GetComponent<UserPin>();
            userPin.SetData(newUser.label, newUser.imglink);
            newPin.SetCluster(clusterSystem);
            newPin.SetCoordsPosition(new Vector2((float)newUser.longitude, (float)newUser.latitude));
            _otherUsers[newUser.uuid] = newPin;
        }

        private void UpdatePath()
        {
            // Does nothing until the location path holds at least one point.
            if (location.Path.Count > 0)
            {
                // On the first update with a path the own pin is created once, its compass is
                // cached, the map snaps to the location and is redrawn.
                if (!myPin)
                {
                    myPin = Instantiate(myPinPrefab, container);
                    if (!(SysalinAPI.DefaultUser == null) && !string.IsNullOrWhiteSpace(SysalinAPI.DefaultUser.imgLink))
                    {
                        myPin.GetComponent<UserPin>().SetData("Me", SysalinAPI.DefaultUser.imgLink);
                    }

                    compass = myPin.GetComponent<Core.CompassDirection>();
                    myPin.SetCluster(clusterSystem);
                    myPin.SetCoordsPosition(location.Path[location.Path.Count - 1]);
                    location.SnapToPositionAuto();
                    MapGesturesController.Instance.Redraw();
                }

                // Every update moves the pin to the newest path point and shows the compass only
                // while the device compass is enabled.
                myPin.SetCoordsPosition(location.Path[location.Path.Count - 1]);
                compass.ToggleCompass(Input.compass.enabled);
            }
        }
    }
}
