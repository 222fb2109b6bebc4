/*
 * Draws a padded on-screen label noting that the map demo has no flight physics, in Play mode and
 * the editor alike.
 */
using UnityEngine;

namespace InfinityCode.OnlineMapsDemos
{
    [ExecuteInEditMode]
    [AddComponentMenu("Infinity Code/Online Maps/Demos/AircraftWarning")]
    public class AircraftWarning : MonoBehaviour
    {
        void OnGUI()
        {
            // Copying the skin's label style lets padding change without altering the shared skin.
            GUIStyle style = new GUIStyle(GUI.skin.label);
            style.padding = new RectOffset(10, 10, 5, 5);

            GUILayout.Label(
                "Online Maps - is a mapping solution and does not contain the physics of flight.\nIt is just an example of how to make the flight emulation.",
                style);
        }
    }
}
