// Stand-in of Unity UI Extensions: ScrollConflictManager (plain), GetOrAddComponent and ColorPicker's HexColorField.HexToColor.
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Only keeps the parent ScrollRect given to setParentScrollRect. Unlike the library's
    /// ScrollConflictManager, it handles no drag events and never passes a drag on to the parent
    /// scroll view.
    /// </summary>
    public class ScrollConflictManager : MonoBehaviour
    {
        public ScrollRect ParentScrollRect { get; private set; }

        public void setParentScrollRect(ScrollRect parentScrollRect) => ParentScrollRect = parentScrollRect;
    }

    public static class ExtensionMethods
    {
        /// <summary>The object's component of type T, added first when it has none.</summary>
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component =>
            gameObject.TryGetComponent(out T component) ? component : gameObject.AddComponent<T>();
    }
}

namespace UnityEngine.UI.Extensions.ColorPicker
{
    public class HexColorField : MonoBehaviour
    {
        /// <summary>Reads "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA" ('#' optional); false and clear black otherwise.</summary>
        public static bool HexToColor(string hex, out Color32 color)
        {
            color = new Color32(0, 0, 0, 0);
            if (hex == null) return false;
            hex = hex.Trim().TrimStart('#');
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _)) return false;
            if (hex.Length == 3 || hex.Length == 4)
            {
                var sb = new System.Text.StringBuilder();
                foreach (char c in hex) sb.Append(c).Append(c);
                hex = sb.ToString();
            }
            if (hex.Length == 6) hex += "FF";
            if (hex.Length != 8) return false;
            byte Part(int i) => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            color = new Color32(Part(0), Part(1), Part(2), Part(3));
            return true;
        }
    }
}
