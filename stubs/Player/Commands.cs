// Stand-in of the Unity player: the user's touches and typing, read as lines.
//   call Type.Method [args]   call a public method of a component in the scene (what a button wired to it does; optional parameters may be left out);
//                             Type#N picks the N-th active one, e.g. a list's item
//   set Type.field value      set the text of an input, or the value of a toggle, dropdown or slider, that a component's field holds
//   open Type | close Type    show or hide the screen that holds that component (a button wired to GameObject.SetActive)
//   show                      print what the active screens display (texts, inputs, toggles, dropdowns)
//   wait seconds              let the frames run
//   quit                      Application.Quit
//   press Thing               a tap on a button or toggle (Thing: a line or path that show prints, Type.field, Type#N.field)
//   tap|longpress|doubletap lng lat, pan|drag lng lat lng lat [...], zoom delta [lng lat]   a finger on the map
//   dragui Thing onto Thing   drag one UI object onto another
//   network off|on            airplane mode
//   pick file [file...]       the file(s) the next file or gallery pick returns; photo file: what the camera takes next
//   gps lng lat               a position fix of the device
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DigitalRubyShared;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace Player
{
    public sealed class Commands
    {
        readonly TextWriter _out;
        float _waitUntil = -1;

        public Commands(TextWriter output) => _out = output;
        public bool Busy => _waitUntil >= 0 || Finger.Touching;

        public void Tick()
        {
            if (_waitUntil >= 0 && Time.realtimeSinceStartup >= _waitUntil) { _waitUntil = -1; _out.WriteLine("> ready"); }
        }

        public void Run(string line)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            var rest = parts.Length > 1 ? parts[1] : "";
            try
            {
                switch (parts[0])
                {
                    case "call": Call(rest); break;
                    case "set": Set(rest); break;
                    case "open": var o = Find(rest).transform; while (o.gameObject.activeSelf && o.parent) o = o.parent; o.gameObject.SetActive(true); break; // its closed page
                    case "close": Find(rest).gameObject.SetActive(false); break;
                    case "show": _out.Write(Show()); break;
                    case "wait": _waitUntil = Time.realtimeSinceStartup + float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture); return;
                    case "quit": Application.Quit(); break;
                    case "press": Press(rest); break;
                    case "tap": case "longpress": case "doubletap": case "pan": case "drag": case "zoom": Finger.Touch(parts[0], rest); break;
                    case "dragui": DragUi(rest); break;
                    case "network": Application.internetReachability = rest == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; break;
                    case "pick": Crosstales.FB.FileBrowser.NextPaths = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries); break;
                    case "photo": WebCamTexture.NextFrame = rest; break;
                    case "gps": var g = Finger.Numbers(rest); Input.location.SetFix((float)g[1], (float)g[0]); break;
                    default: _out.WriteLine("> commands: call Type.Method [args] | set Type.field value | open Type | close Type | show | wait seconds | quit"
                                            + " | press Thing | tap|longpress|doubletap lng lat | pan|drag lng lat lng lat [...] | zoom delta [lng lat] | dragui Thing onto Thing"
                                            + " | network off|on | pick file... | photo file | gps lng lat"); return;
                }
                _out.WriteLine("> ok");
            }
            catch (Exception e) { _out.WriteLine("> " + (e.InnerException ?? e).Message); }
        }

        /// <summary>"Type" is the first component of that type in the scene; "Type#N" the N-th active one (a list's items, from 0).</summary>
        public static Component Find(string typeName)
        {
            var hash = typeName.IndexOf('#');
            var name = hash < 0 ? typeName : typeName.Substring(0, hash);
            var all = Engine.FindObjectsOfType<MonoBehaviour>(hash >= 0 ? false : true).Where(c => c.GetType().Name == name || c.GetType().FullName == name);
            return (hash < 0 ? all.FirstOrDefault() : all.ElementAtOrDefault(int.Parse(typeName.Substring(hash + 1))))
                   ?? throw new ArgumentException("no " + typeName + " in the scene");
        }

        static (Component, string, string) Target(string text)
        {
            var words = text.Split(' ', 2);
            var dot = words[0].LastIndexOf('.');
            return (Find(words[0].Substring(0, dot)), words[0].Substring(dot + 1), words.Length > 1 ? words[1] : "");
        }

        public static object Call(string text)
        {
            var (c, name, args) = Target(text);
            var argv = args.Length == 0 ? new string[0] : args.Split(' ');
            // Of the overloads that take that many words (optional parameters left out), the first that the words convert to.
            var (m, values) = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                                  .Where(x => x.Name == name && argv.Length <= x.GetParameters().Length && argv.Length >= x.GetParameters().Count(p => !p.IsOptional))
                                  .Select(x => (x, v: Values(x, argv))).FirstOrDefault(x => x.v != null);
            if (m == null) throw new ArgumentException("no public " + name + "(" + argv.Length + " args) on " + c.GetType().Name + " that takes these words");
            var result = m.Invoke(c, values);
            if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            return result;
        }

        static object[] Values(MethodInfo m, string[] argv)
        {
            try { return m.GetParameters().Select((p, i) => i < argv.Length ? Convert.ChangeType(argv[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture) : p.DefaultValue).ToArray(); }
            catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException) { return null; }
        }

        public static void Set(string text)
        {
            var (c, name, value) = Target(text);
            switch (FieldOf(c, name))
            {
                case AdvancedInputFieldPlugin.AdvancedInputField a: a.SetText(value); break;
                case TMPro.TMP_InputField t: t.text = value; break;
                case UnityEngine.UI.InputField i: i.text = value; break;
                case UnityEngine.UI.Toggle t: t.isOn = bool.Parse(value); break;
                case TMPro.TMP_Dropdown d: d.value = int.Parse(value); break;
                case UnityEngine.UI.Dropdown d: d.value = int.Parse(value); break;
                case UnityEngine.UI.Slider s: s.value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
                default: throw new ArgumentException(name + " is not an input, toggle, dropdown or slider");
            }
        }

        static object FieldOf(Component c, string name)
        {
            for (var t = c.GetType(); t != null; t = t.BaseType)
                if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is { } f) return f.GetValue(c);
            throw new ArgumentException("no field " + name + " on " + c.GetType().Name);
        }

        /// <summary>An active object by its line as show prints it ("path: text"), by its path ("path#N": the N-th of that path), or
        /// the object of Type.field, Type#N.field or Type.</summary>
        public static GameObject Thing(string text)
        {
            var colon = text.IndexOf(": ", StringComparison.Ordinal);
            if (colon > 0)
                return Engine.FindObjectsOfType<Component>(false).FirstOrDefault(c => Path(c.transform) == text.Substring(0, colon) && Shown(c) == text.Substring(colon + 2))?.gameObject
                       ?? throw new ArgumentException("nothing shows " + text);
            var hash = text.LastIndexOf('#');
            var n = hash > 0 && int.TryParse(text.Substring(hash + 1), out var i) ? i : 0;
            var path = n > 0 || text.EndsWith("#0") ? text.Substring(0, hash) : text;
            var byPath = Engine.FindObjectsOfType<Transform>(false).Where(t => Path(t) == path).ElementAtOrDefault(n);
            if (byPath) return byPath.gameObject;
            if (text.IndexOf('.') < 0) return Find(text).gameObject;
            var (c, name, _) = Target(text);
            return FieldOf(c, name) switch { Component f when f => f.gameObject, GameObject go when go => go, _ => throw new ArgumentException(text + " is no object") };
        }

        /// <summary>A tap on the object: pointer down, up and click go to it or the nearest parent that takes them, as the event system
        /// sends them; an object that no button holds is taken as on the first button inside it, else (a row's text) the first
        /// in its parent, and one with none fails.</summary>
        public static void Press(string text)
        {
            var go = Thing(text);
            if (!ExecuteEvents.GetEventHandler<IPointerClickHandler>(go))
                go = Finger.Handler<IPointerClickHandler>(go) ?? Finger.Handler<IPointerClickHandler>(go.transform.parent ? go.transform.parent.gameObject : null)
                     ?? throw new ArgumentException("no button at " + text);
            var ev = new PointerEventData(EventSystem.current) { pointerPressRaycast = new RaycastResult { gameObject = go } };
            ev.pointerCurrentRaycast = ev.pointerPressRaycast;
            ExecuteEvents.ExecuteHierarchy(go, ev, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(go, ev, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(go, ev, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>Drags the first object onto the second (the finger moves from the one's position to the other's): begin-drag and
        /// drag on the first, drop on the second, end-drag on the first.</summary>
        public static void DragUi(string text)
        {
            var words = text.Split(" onto ", 2);
            GameObject from = Thing(words[0].Trim()), to = Thing(words[1].Trim());
            var ev = new PointerEventData(EventSystem.current)
                { pointerPressRaycast = new RaycastResult { gameObject = from }, dragging = true, pressPosition = from.transform.position, position = from.transform.position,
                  delta = to.transform.position - from.transform.position };   // a drag begins once the finger has moved (that way)
            ev.pointerDrag = ExecuteEvents.ExecuteHierarchy(from, ev, ExecuteEvents.beginDragHandler) ?? from;
            ev.pointerCurrentRaycast = new RaycastResult { gameObject = to };
            ev.position = to.transform.position;
            ev.delta = ev.position - ev.pressPosition;
            ExecuteEvents.Execute(ev.pointerDrag, ev, ExecuteEvents.dragHandler);
            ExecuteEvents.ExecuteHierarchy(to, ev, ExecuteEvents.dropHandler);
            ExecuteEvents.Execute(ev.pointerDrag, ev, ExecuteEvents.endDragHandler);
        }

        /// <summary>Every active text, input, toggle and dropdown, by its object's path.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            foreach (var c in Engine.FindObjectsOfType<Component>(false))
            {
                var v = Faded(c.transform) ? null : Shown(c);
                if (!string.IsNullOrEmpty(v)) sb.Append(Path(c.transform)).Append(": ").AppendLine(v);
            }
            return sb.ToString();
        }

        static string Shown(Component c) => c switch
        {
            TMPro.TMP_Text t => t.text,
            UnityEngine.UI.Text t => t.text,
            AdvancedInputFieldPlugin.AdvancedInputField a => "[input] " + a.Text,
            TMPro.TMP_InputField i => "[input] " + i.text,
            UnityEngine.UI.Toggle t => "[toggle] " + t.isOn,
            TMPro.TMP_Dropdown d => "[dropdown] " + string.Join(" | ", d.options.Select((o, i) => (i == d.value ? "*" : "") + o.text)),
            _ => null
        };

        /// <summary>Under a canvas group at alpha 0 (a window saved faded out, that its fade shows): nothing is seen.</summary>
        static bool Faded(Transform t) => t && (t.GetComponent<CanvasGroup>() is { alpha: 0 } || Faded(t.parent));

        static string Path(Transform t) => t.parent ? Path(t.parent) + "/" + t.name : t.name;
    }
}

namespace Player
{
    /// <summary>The user's finger on the map, as a device reports it: the touch as mouse button 0 at Input.mousePosition (which
    /// Online Maps and the app read each frame), the Fingers gestures that it makes, and the pointer events for the pin under it
    /// (no geometry: a shown pin, homeowner or area corner within 24 pixels of the finger; each event goes to the first object of the
    /// pin, itself and then its children, that takes it).</summary>
    public sealed class Finger : MonoBehaviour
    {
        static Finger s_Host;
        int _running;
        public static bool Touching => s_Host && s_Host._running > 0;

        public static double[] Numbers(string text) =>
            text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => double.Parse(w, System.Globalization.CultureInfo.InvariantCulture)).ToArray();

        /// <summary>tap|longpress|doubletap lng lat; pan|drag lng lat lng lat [lng lat ...] along those points (drag holds first, as a pin
        /// is lifted); zoom delta [lng lat] (wheel notches).</summary>
        public static void Touch(string verb, string text)
        {
            var v = Numbers(text);
            var control = OnlineMapsControlBase.instance ?? throw new ArgumentException("no map on the screen");
            var zoom = verb == "zoom";
            var at = (zoom ? v.Skip(1) : v).Chunk(2).Select(c => control.GetScreenPosition(c[0], c[1])).ToList();
            if (zoom && at.Count == 0) at.Add(new Vector2(Screen.width, Screen.height) / 2);
            if (verb is "pan" or "drag" ? at.Count < 2 : at.Count != 1) throw new ArgumentException(verb + " takes " + (zoom ? "delta [lng lat]" : verb is "pan" or "drag" ? "lng lat lng lat [lng lat ...]" : "lng lat"));
            if (!s_Host) { var go = new GameObject("Finger"); DontDestroyOnLoad(go); s_Host = go.AddComponent<Finger>(); }
            s_Host._running++;
            s_Host.StartCoroutine(s_Host.Run(verb, at, zoom ? (int)v[0] : 0));
        }

        /// <summary>The finger moves between frames: after one frame's LateUpdate, before the next one's Update.</summary>
        static readonly WaitForEndOfFrame NextFrame = new WaitForEndOfFrame();

        IEnumerator Run(string verb, List<Vector2> at, int notches)
        {
            try
            {
                Input.SetMousePosition(at[0]);
                for (int i = 0; i < Math.Abs(notches); i++) { Input.SetMouseScrollDelta(new Vector2(0, Math.Sign(notches))); yield return NextFrame; }
                Input.SetMouseScrollDelta(Vector2.zero);
                if (notches != 0) yield break;
                var pin = Engine.FindObjectsOfType<MonoBehaviour>(false).Where(m => m is Markers.Marker3dBase and not Map.MapFollower or Markers.AreaPoint)
                    .Select(m => (m.gameObject, d: (OnScreen(m) - at[0]).magnitude))
                    .Where(m => m.d < 24).OrderBy(m => m.d).Select(m => m.gameObject).FirstOrDefault();
                var ev = new PointerEventData(EventSystem.current) { position = at[0], pressPosition = at[0] };
                Input.SetMouseButton(0, true);
                Send(pin, ev, ExecuteEvents.pointerDownHandler);
                yield return NextFrame;
                if (verb == "doubletap")
                {
                    Input.SetMouseButton(0, false);
                    Send(pin, ev, ExecuteEvents.pointerUpHandler);
                    Send(pin, ev, ExecuteEvents.pointerClickHandler);
                    yield return NextFrame;
                    Input.SetMouseButton(0, true);
                    Send(pin, ev, ExecuteEvents.pointerDownHandler);
                    yield return NextFrame;
                }
                if (verb is "longpress" or "drag")
                {
                    var control = OnlineMapsControlBase.instance;
                    var hold = Gestures<LongPressGestureRecognizer>().Select(g => g.MinimumDurationSeconds).Append(control ? control.longPressDelay : 0).Max();
                    yield return new WaitForSeconds(hold + 0.1f);
                    yield return NextFrame;
                    Raise<LongPressGestureRecognizer>(GestureRecognizerState.Began, at[0]);
                    if (verb == "drag") { yield return new WaitForSeconds(0.5f); yield return NextFrame; }   // a lifted pin follows the finger once it is up
                }
                if (verb is "pan" or "drag")
                {
                    const int steps = 10;
                    for (int i = 1; i <= steps * (at.Count - 1); i++)
                    {
                        var p = Vector2.Lerp(at[(i - 1) / steps], at[(i - 1) / steps + 1], (float)((i - 1) % steps + 1) / steps);
                        ev.delta = p - ev.position;
                        ev.position = p;
                        Input.SetMousePosition(p);
                        Raise<PanGestureRecognizer>(i == 1 ? GestureRecognizerState.Began : GestureRecognizerState.Executing, p);
                        if (verb == "drag") Raise<LongPressGestureRecognizer>(GestureRecognizerState.Executing, p);
                        if (i == 1) ev.pointerDrag = Send(pin, ev, ExecuteEvents.beginDragHandler) ?? Handler<IDragHandler>(pin);
                        ev.dragging = ev.pointerDrag != null;
                        ExecuteEvents.Execute(ev.pointerDrag, ev, ExecuteEvents.dragHandler);
                        yield return NextFrame;
                    }
                }
                Input.SetMouseButton(0, false);
                var end = ev.position;
                Send(pin, ev, ExecuteEvents.pointerUpHandler);
                if (verb is not ("pan" or "drag")) Send(pin, ev, ExecuteEvents.pointerClickHandler);   // a touch that did not move clicks
                if (verb is "tap") Raise<TapGestureRecognizer>(GestureRecognizerState.Ended, end, 1);
                if (verb is "doubletap") Raise<TapGestureRecognizer>(GestureRecognizerState.Ended, end, 2);
                if (verb is "longpress" or "drag") Raise<LongPressGestureRecognizer>(GestureRecognizerState.Ended, end);
                if (verb is "pan" or "drag") { Raise<PanGestureRecognizer>(GestureRecognizerState.Ended, end); ExecuteEvents.Execute(ev.pointerDrag, ev, ExecuteEvents.endDragHandler); }
                Send(pin, ev, ExecuteEvents.pointerExitHandler);
                yield return NextFrame;
            }
            finally { _running--; }
        }

        /// <summary>Where the finger sees an object: a UI pin through the main camera; a sprite on the map's plane (a homeowner's
        /// house) where the map shows its coordinates.</summary>
        static Vector2 OnScreen(MonoBehaviour m) =>
            m.GetComponentInChildren<SpriteRenderer>(true) && OnlineMapsTileSetControl.instance is { } map && map.GetCoordsByWorldPosition(m.transform.position, out var lng, out var lat)
                ? map.GetScreenPosition(lng, lat) : Camera.main.WorldToScreenPoint(m.transform.position);

        static IEnumerable<T> Gestures<T>() where T : GestureRecognizer => FingersScript.Instance.Gestures.OfType<T>().ToList();

        static void Raise<T>(GestureRecognizerState state, Vector2 p, int taps = 0) where T : GestureRecognizer
        {
            foreach (var g in Gestures<T>())
                if (taps == 0 || ((TapGestureRecognizer)(object)g).NumberOfTapsRequired == taps) g.Simulate(state, p.x, p.y);
        }

        /// <summary>The first object of the pin (itself, then its children) that takes the event.</summary>
        internal static GameObject Handler<T>(GameObject pin) where T : IEventSystemHandler =>
            pin ? pin.GetComponentsInChildren<Transform>(false).Select(t => t.gameObject).FirstOrDefault(ExecuteEvents.CanHandleEvent<T>) : null;

        static GameObject Send<T>(GameObject pin, PointerEventData ev, ExecuteEvents.EventFunction<T> f) where T : IEventSystemHandler
        {
            var target = Handler<T>(pin);
            return ExecuteEvents.Execute(target, ev, f) ? target : null;
        }
    }
}
