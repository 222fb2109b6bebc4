// Stand-in of the Unity player: builds a scene from a list of the app's component types and fills their
// serialized references the way a scene file would (there are no scene files in this project).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
        static Sprite _blankSprite;
        Transform _root;

        /// <param name="extras">"Type.field" → components that the code looks up on the object that field references.</param>
        /// <param name="parts">"Type" → components ("Name") and named children ("/Name") that the code looks up beside or under a component of that type.</param>
        public SceneBuilder(Dictionary<string, string[]> extras, Dictionary<string, string[]> parts)
        {
            _extras = extras;
            _parts = parts;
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
                AddParts(go, type.Name, 0);
                _root = null;
                roots.Add(go);
            }
            foreach (var c in _sceneComponents.ToList()) Fill(c, 0);
            foreach (var go in roots) go.SetActive(true);
        }

        void Fill(object target, int depth)
        {
            for (var t = target.GetType(); t != null && t.Assembly == App; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    var value = f.GetValue(target);
                    var filled = Value(f.FieldType, value, target as Component, f, depth);
                    if (!ReferenceEquals(filled, value)) f.SetValue(target, filled);
                }
        }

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
                var shared = prefab || type == typeof(MonoBehaviour) ? null : _sceneComponents.FirstOrDefault(c => type.IsInstanceOfType(c));
                if (shared) return shared;
                var concrete = ConcreteOf(type);
                return concrete == null || depth >= MaxDepth ? null : Made(Child(owner, field.Name, concrete, depth), prefab);
            }
            if (type.IsArray) return value ?? Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return value ?? Activator.CreateInstance(type);
            if (value == null && type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
                && type.GetConstructor(Type.EmptyTypes) != null && depth < MaxDepth)
            {
                var made = Activator.CreateInstance(type);
                if (type.Assembly == App) Fill(made, depth + 1);
                return made;
            }
            return value;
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

        /// <summary>"Name" adds that component (filled like the others), "/Name" a named child, "^Name" a parent row that holds that component.</summary>
        void AddParts(GameObject go, string key, int depth, Dictionary<string, string[]> table = null)
        {
            if (!(table ?? _parts).TryGetValue(key, out var parts)) return;
            foreach (var part in parts)
            {
                var name = part.TrimStart('/', '^');
                var target = go;
                if (part[0] == '/') { new GameObject(name).transform.SetParent(go.transform, false); continue; }
                if (part[0] == '^')
                {
                    target = new GameObject(go.name + "Row");
                    target.transform.SetParent(go.transform.parent, false);
                    go.transform.SetParent(target.transform, false);
                }
                if (FindType(name) is Type t && !target.GetComponent(t))
                {
                    var c = target.AddComponent(t);
                    if (_root && target.transform == _root) _sceneComponents.Add(c);
                    if (t.Assembly == App) Fill(c, depth);
                }
            }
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
