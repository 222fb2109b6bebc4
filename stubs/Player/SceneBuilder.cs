// Stand-in of the Unity player: builds a scene from a list of the app's component types and fills their
// serialized references the way a scene file would (there are no scene files in this project).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    public sealed class SceneBuilder
    {
        static readonly Assembly App = typeof(API.SysalinAPI).Assembly;
        const int MaxDepth = 6;

        // Concrete types for abstract field types, as a scene would hold them.
        static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type>
        {
            { typeof(UnityEngine.UI.Graphic), typeof(UnityEngine.UI.Image) },
            { typeof(UnityEngine.UI.MaskableGraphic), typeof(UnityEngine.UI.Image) },
            { typeof(UnityEngine.UI.Selectable), typeof(UnityEngine.UI.Button) },
            { typeof(TMPro.TMP_Text), typeof(TMPro.TextMeshProUGUI) },
            { typeof(Component), typeof(RectTransform) },
            { typeof(Transform), typeof(RectTransform) },
        };

        readonly List<Component> _sceneComponents = new List<Component>();
        readonly Dictionary<string, string[]> _extras, _parts;
        readonly Dictionary<string, string> _values;
        static Sprite _blankSprite;
        Transform _root;
        readonly HashSet<GameObject> _inactive = new HashSet<GameObject>();
        readonly List<Action> _late = new List<Action>();

        /// <param name="extras">"Type.field" → components that the code looks up on the object that field references.</param>
        /// <param name="parts">"Type" → components ("Name") and named children ("/Name") that the code looks up beside or under a component of that type.</param>
        /// <param name="values">"DeclaringType.field" → what the scene sets there (see Scenes.Values).</param>
        public SceneBuilder(Dictionary<string, string[]> extras, Dictionary<string, string[]> parts, Dictionary<string, string> values = null)
        {
            _extras = extras;
            _parts = parts;
            _values = values ?? new Dictionary<string, string>();
        }

        public static Type FindType(string name) =>
            App.GetType(name) ?? App.GetTypes().FirstOrDefault(t => t.Name == name || t.FullName == name)
            ?? typeof(OnlineMaps).Assembly.GetTypes().FirstOrDefault(t => t.Name == name || t.FullName == name)
            ?? typeof(GameObject).Assembly.GetTypes().FirstOrDefault(t => t.Name == name || t.FullName == name);

        /// <summary>One object per component (each scene holds one instance of the app's own components), wired, then activated.</summary>
        public void Build(IEnumerable<string> componentNames)
        {
            var roots = new List<GameObject>();
            foreach (var name in componentNames)
            {
                var type = FindType(name);
                if (type == null) { Debug.LogWarning("[player] no component type " + name); continue; }
                var go = new GameObject(type.Name);
                _root = go.transform;
                go.SetActive(false);
                _sceneComponents.Add(go.AddComponent(type));
                // Components that [RequireComponent] added are part of the scene too (saved and filled with it).
                _sceneComponents.AddRange(go.GetComponents<MonoBehaviour>().Where(c => c.GetType().Assembly == App && !_sceneComponents.Contains(c)));
                AddParts(go, type.Name, 0);
                _root = null;
                roots.Add(go);
            }
            foreach (var c in _sceneComponents.ToList()) Fill(c, 0);
            for (int i = 0; i < _late.Count; i++) _late[i]();
            foreach (var go in roots) go.SetActive(!_inactive.Contains(go));
        }

        /// <summary>Fills the serialized fields of the app's types (what the Values table sets first); of a UI or plugin
        /// element, only the fields its spec names ({"field": spec}), or all of them for the spec "*".</summary>
        void Fill(object target, int depth, JToken spec = null, Component owner = null)
        {
            owner = target as Component ?? owner; // a serializable class value belongs to the component that holds it
            bool all = spec is JValue { Type: JTokenType.String } star && (string)star == "*";
            for (var t = target.GetType(); t != null && t != typeof(Object) && (t.Assembly == App || spec != null); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    var set = (spec as JObject)?[f.Name] ?? (t.Assembly == App && _values.TryGetValue(t.Name + "." + f.Name, out var v) ? (v == "*" ? new JValue(v) : JToken.Parse(v)) : null);
                    if (t.Assembly != App && !all && set == null) continue;
                    // "=path" is found once the whole scene is made (it may name an object that a later field makes).
                    if (set is JValue { Type: JTokenType.String } late && ((string)late).StartsWith("="))
                    {
                        var (tg, fi, ow, d) = (target, f, owner, depth);
                        _late.Add(() => fi.SetValue(tg, Spec(fi.FieldType, late, ow, fi.Name, d)));
                        continue;
                    }
                    var value = f.GetValue(target);
                    var filled = set == null ? Value(f.FieldType, value, owner, f, depth) : Spec(f.FieldType, set, owner, f.Name, depth);
                    if (!ReferenceEquals(filled, value)) f.SetValue(target, filled);
                }
        }

        /// <summary>What a Values spec sets in a field named <paramref name="name"/> (see Scenes.Values).</summary>
        object Spec(Type type, JToken spec, Component owner, string name, int depth)
        {
            var et = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            // "=path": an object the scene already holds at that path under the owner (e.g. a parent row an Extras "^" made; "../x": a sibling).
            if (spec is JValue { Type: JTokenType.String } at && ((string)at).StartsWith("=") && owner && At(owner.transform, ((string)at).Substring(1)) is Transform found)
                return type == typeof(GameObject) ? found.gameObject : found.GetComponent(type);
            // "@Type.Method" in an event: a listener that the scene wires to that method of that component, the one beside or above the event's
            // owner if there is one, else the scene's (a parameter that the event doesn't pass gets the owner's own component of that type; a
            // value that the event passes and the method doesn't take is dropped).
            if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(type) && spec is JValue { Type: JTokenType.String } call && ((string)call).StartsWith("@"))
            {
                var e = Activator.CreateInstance(type);
                var dot = ((string)call).LastIndexOf('.');
                bool Named(Component c) => c.GetType().Name == ((string)call).Substring(1, dot - 1);
                var to = (owner ? owner.GetComponentsInParent<Component>(true).FirstOrDefault(Named) : null) ?? _sceneComponents.First(Named);
                var m = to.GetType().GetMethods().FirstOrDefault(x => x.Name == ((string)call).Substring(dot + 1));
                var add = type.GetMethod("AddPersistentListener");
                var dt = add.GetParameters()[0].ParameterType;
                object Listener()
                {
                    // "@Type.SetActive": the event shows that component's object (GameObject.SetActive(true) wired in the scene).
                    if (m == null) return (UnityEngine.Events.UnityAction)(() => to.gameObject.SetActive(true));
                    var taken = m.GetParameters();
                    if (dt.GetMethod("Invoke").GetParameters().Length == taken.Length) return Delegate.CreateDelegate(dt, to, m);
                    if (taken.Length == 0 && dt.IsGenericType)
                        return typeof(SceneBuilder).GetMethod(nameof(Dropping), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(dt.GetGenericArguments())
                            .Invoke(null, new object[] { (Action)(() => m.Invoke(to, null)) });
                    return (UnityEngine.Events.UnityAction)(() => m.Invoke(to, taken.Select(p => (object)owner.GetComponent(p.ParameterType)).ToArray()));
                }
                add.Invoke(e, new[] { Listener() });
                return e;
            }
            // "@Type": the component of that type that the scene holds (its object, for a GameObject field).
            if (spec is JValue { Type: JTokenType.String } refTo && ((string)refTo).StartsWith("@"))
            {
                var target = _sceneComponents.FirstOrDefault(c => c.GetType().Name == ((string)refTo).Substring(1));
                return !target ? null : type == typeof(GameObject) ? target.gameObject : type.IsInstanceOfType(target) ? target : target.GetComponent(type);
            }
            if (et != null && (spec.Type == JTokenType.Integer || spec is JArray && (et == typeof(GameObject) || typeof(Object).IsAssignableFrom(et) || et.Assembly != App || Refs(et))))
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                var items = spec is JArray a ? a.ToList() : Enumerable.Repeat<JToken>(null, (int)spec).ToList();
                for (int i = 0; i < items.Count; i++)
                {
                    var item = Spec(et, items[i], owner, name, depth);
                    if (item is Component ic) ic.gameObject.name = name + i; else if (item is GameObject ig) ig.name = name + i;
                    list.Add(item);
                }
                if (!type.IsArray) return list;
                var array = Array.CreateInstance(et, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                // {"$type": "Name", "field": value, …}: the component of that type the scene holds there, with those fields set.
                var concrete = spec is JObject { } o && o["$type"] is JValue tn ? FindType((string)tn) : ConcreteOf(type);
                var c = Made(Child(owner, name, type == typeof(GameObject) ? null : concrete, depth), IsPrefab(name));
                if (type == typeof(GameObject)) return c.gameObject;
                if (spec != null && (c.GetType().Assembly != App || spec is JObject)) Fill(c, depth + 1, spec);
                return c;
            }
            if (spec == null || et == null && spec is JObject && (type.Assembly != App || Refs(type)) && !typeof(Object).IsAssignableFrom(type))
            {
                var made = !typeof(Object).IsAssignableFrom(type) ? Activator.CreateInstance(type)
                    : typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Value(type, null, owner, null, depth);
                if (!(made is Object)) Fill(made, depth + 1, type.Assembly == App ? spec : spec ?? "*", owner);
                return made;
            }
            return spec.ToObject(type);
        }

        static UnityEngine.Events.UnityAction<T> Dropping<T>(Action call) => _ => call();

        /// <summary>An app class that holds scene references (JSON alone can't make it).</summary>
        static bool Refs(Type t) => t.Assembly == App && t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => typeof(Object).IsAssignableFrom(f.FieldType));

        static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute)) && f.GetCustomAttribute<System.Runtime.CompilerServices.CompilerGeneratedAttribute>() == null &&
            (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        object Value(Type type, object value, Component owner, FieldInfo field, int depth)
        {
            if (type == typeof(string)) return value ?? "";
            if (type == typeof(Sprite)) return value ?? BlankSprite();
            if (type == typeof(Texture2D) || type == typeof(Texture)) return value ?? BlankSprite().texture;
            bool prefab = IsPrefab(field.Name);
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return value ?? ScriptableObject.CreateInstance(type);
            if (type == typeof(GameObject))
                return value ?? Made(Child(owner, field.Name, null, depth), prefab).gameObject;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (value is Object o && o) return value;
                // A field with an Extras row references its own object (the row says what that object carries).
                // "=" in that row: the component sits on the owner's own object.
                if (owner && _extras.TryGetValue(owner.GetType().Name + "." + field.Name, out var row) && row.Contains("=")) return Beside(owner, type, depth);
                var own = prefab || type == typeof(MonoBehaviour) || owner && _extras.ContainsKey(owner.GetType().Name + "." + field.Name);
                var shared = own ? null : _sceneComponents.FirstOrDefault(c => type.IsInstanceOfType(c));
                if (shared) return shared;
                var concrete = ConcreteOf(type);
                return concrete == null || depth >= MaxDepth ? null : Made(Child(owner, field.Name, concrete, depth), prefab);
            }
            if (type.IsArray) return value ?? Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return value ?? Activator.CreateInstance(type);
            // Unity fills the fields of a serializable class value too, also of one that a field initializer made.
            if (type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
                && (value != null || type.GetConstructor(Type.EmptyTypes) != null) && depth < MaxDepth)
            {
                var made = value ?? Activator.CreateInstance(type);
                if (type.Assembly == App) Fill(made, depth + 1, null, owner);
                return made;
            }
            return value;
        }

        Component Beside(Component owner, Type type, int depth)
        {
            var c = owner.GetComponent(type);
            if (c) return c;
            c = owner.gameObject.AddComponent(ConcreteOf(type));
            if (c.GetType().Assembly == App) Fill(c, depth + 1);
            AddParts(owner.gameObject, c.GetType().Name, depth + 1);
            return c;
        }

        /// <summary>The object at a path under t; leading "../" steps go up to the parent ("..": the parent itself).</summary>
        static Transform At(Transform t, string path)
        {
            for (; t && (path == ".." || path.StartsWith("../")); path = path.Length > 2 ? path.Substring(3) : "") t = t.parent;
            return !t || path == "" ? t : t.Find(path);
        }

        /// <summary>A field named like a prefab or template holds an asset: it gets no messages; Instantiate makes live copies.</summary>
        static bool IsPrefab(string name) => name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;

        static Component Made(Component c, bool prefab)
        {
            if (prefab && c) Engine.AsPrefab(c.gameObject);
            return c;
        }

        static Type ConcreteOf(Type type)
        {
            if (Concrete.TryGetValue(type, out var c)) return c;
            if (!type.IsAbstract) return type;
            return App.GetTypes().FirstOrDefault(t => !t.IsAbstract && type.IsAssignableFrom(t) && !t.ContainsGenericParameters);
        }

        /// <summary>A fresh UI element under the owner, as a scene would hold it; its own references are filled too.</summary>
        Component Child(Component owner, string name, Type type, int depth)
        {
            var go = new GameObject(name);
            if (owner) go.transform.SetParent(owner.transform, false);
            var c = type == null || type == typeof(RectTransform) || type == typeof(Transform) ? go.transform : go.AddComponent(type);
            if (c.GetType().Assembly == App) Fill(c, depth + 1);
            AddParts(go, c.GetType().Name, depth + 1);
            if (owner) AddParts(go, owner.GetType().Name + "." + name, depth + 1, _extras);
            return c;
        }

        /// <summary>"Name" adds that component (filled like the others), "/Name" a named child, "^Name" a parent row that holds that component,
        /// "-" leaves the object inactive (as saved in the scene), "prefab" makes it a prefab asset (not in the scene), "+Name=A,B" an item prefab of its LoopListView2, "/Name=A" a named child holding A ("/Name=-": one that starts closed),
        /// ">Type" (of a scene component) puts it under the object of that scene component (a screen of that page; ">Type/Name": under its child Name; in an Extras
        /// row, ">Name" not a scene component's type puts the field's object under its sibling Name, a path), "<Name" puts its other
        /// children under its child Name (the window that shows them; "<Name,Other": Other stays beside it).</summary>
        void AddParts(GameObject go, string key, int depth, Dictionary<string, string[]> table = null)
        {
            if (!(table ?? _parts).TryGetValue(key, out var parts)) return;
            foreach (var part in parts)
            {
                var name = part.TrimStart('/', '^');
                var target = go;
                if (part == "-") { if (_root && go.transform == _root) _inactive.Add(go); else go.SetActive(false); continue; }
                if (part == "prefab") { Engine.AsPrefab(go); continue; }
                if (part[0] == '+') { AddItemPrefab(go, part.Substring(1), depth); continue; }
                if (part[0] == '>') { var at = name.Substring(1).Split('/', 2); if (_root && go.transform == _root || table == _extras) _late.Add(() => go.transform.SetParent(
                    _sceneComponents.FirstOrDefault(c => c.GetType().Name == at[0]) is Component sc ? At(sc.transform, at.Length > 1 ? at[1] : "") : go.transform.parent.Find(name.Substring(1)), false)); continue; }
                if (part[0] == '<') { var keep = name.Substring(1).Split(','); _late.Add(() => { foreach (var ch in go.transform.Cast<Transform>().Where(ch => !keep.Contains(ch.name)).ToList()) ch.SetParent(go.transform.Find(keep[0]), false); }); continue; }
                if (part[0] == '/')
                {
                    // "/Name=A,B": a named child holding those components (found by transform.Find; "A{json}": with those fields set); "/P/Name": under the child P made before.
                    var kv = name.Split('=', 2);
                    var slash = kv[0].LastIndexOf('/');
                    var child = new GameObject(kv[0].Substring(slash + 1));
                    child.transform.SetParent(slash < 0 ? go.transform : go.transform.Find(kv[0].Substring(0, slash)), false);
                    foreach (var n in kv.Length > 1 ? kv[1].Split(',') : new string[0])
                        if (n == "-") child.SetActive(false); // "/Name=-": a page that starts closed
                        else if (FindType(n.Split('{')[0]) is Type ct && child.AddComponent(ct) is var cc && (ct.Assembly == App || n.Contains('{')))
                            Fill(cc, depth, n.Contains('{') ? JObject.Parse(n.Substring(n.IndexOf('{'))) : null);
                    continue;
                }
                if (part[0] == '^' && go.transform.parent && go.transform.parent.name == go.name + "Row") target = go.transform.parent.gameObject;
                else if (part[0] == '^')
                {
                    target = new GameObject(go.name + "Row");
                    target.transform.SetParent(go.transform.parent, false);
                    go.transform.SetParent(target.transform, false);
                }
                var brace = name.IndexOf('{'); // "Name{json}": that component with those fields set (as a Values spec)
                if (FindType(brace < 0 ? name : name.Substring(0, brace)) is Type t && !target.GetComponent(t))
                {
                    var c = target.AddComponent(t);
                    if (_root && target.transform == _root) _sceneComponents.Add(c);
                    if (t.Assembly == App || brace >= 0) Fill(c, depth, brace < 0 ? null : JObject.Parse(name.Substring(brace)));
                }
                else if (brace >= 0 && FindType(name.Substring(0, brace)) is Type had) Fill(target.GetComponent(had), depth, JObject.Parse(name.Substring(brace))); // one it has: those fields set
            }
        }

        /// <summary>"+Name=A,B": an item prefab asset named Name holding A and B, registered in the object's LoopListView2 (as a scene lists its items).</summary>
        void AddItemPrefab(GameObject go, string spec, int depth)
        {
            var list = go.GetComponent<SuperScrollView.LoopListView2>();
            var kv = spec.Split('=', 2);
            if (!list || list.mItemPrefabDataList.Exists(c => c?.mItemPrefab && c.mItemPrefab.name == kv[0])) return;
            var item = Engine.AsPrefab(new GameObject(kv[0]));
            foreach (var n in kv.Length > 1 ? kv[1].Split(',') : new string[0])
                if (FindType(n) is Type t && !item.GetComponent(t))
                {
                    var c = item.AddComponent(t);
                    if (t.Assembly == App) Fill(c, depth + 1);
                    AddParts(item, t.Name, depth + 1);
                }
            list.mItemPrefabDataList.Add(new SuperScrollView.ItemPrefabConfData { mItemPrefab = item });
        }

        static Sprite BlankSprite()
        {
            if (_blankSprite) return _blankSprite;
            var tex = new Texture2D(4, 4);
            _blankSprite = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            _blankSprite.name = "blank";
            return _blankSprite;
        }
    }
}
