// Stand-in of the Unity player: the user's touches and typing, read as lines.
//   call Type.Method [args]   call a public method of a component in the scene (what a button wired to it does);
//                             Type#N picks the N-th active one, e.g. a list's item
//   set Type.field value      set the text of an input, or the value of a toggle, dropdown or slider, that a component's field holds
//   open Type | close Type    show or hide the screen that holds that component (a button wired to GameObject.SetActive)
//   show                      print what the active screens display (texts, inputs, toggles, dropdowns)
//   wait seconds              let the frames run
//   quit                      Application.Quit
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    public sealed class Commands
    {
        readonly TextWriter _out;
        float _waitUntil = -1;

        public Commands(TextWriter output) => _out = output;
        public bool Busy => _waitUntil >= 0;

        public void Tick()
        {
            if (Busy && Time.realtimeSinceStartup >= _waitUntil) { _waitUntil = -1; _out.WriteLine("> ready"); }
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
                    case "open": Find(rest).gameObject.SetActive(true); break;
                    case "close": Find(rest).gameObject.SetActive(false); break;
                    case "show": _out.Write(Show()); break;
                    case "wait": _waitUntil = Time.realtimeSinceStartup + float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture); return;
                    case "quit": Application.Quit(); break;
                    default: _out.WriteLine("> commands: call Type.Method [args] | set Type.field value | open Type | close Type | show | wait seconds | quit"); return;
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
            var m = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argv.Length)
                    ?? throw new ArgumentException("no public " + name + "(" + argv.Length + " args) on " + c.GetType().Name);
            var values = m.GetParameters().Select((p, i) => Convert.ChangeType(argv[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            var result = m.Invoke(c, values);
            if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            return result;
        }

        public static void Set(string text)
        {
            var (c, name, value) = Target(text);
            var f = c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new ArgumentException("no field " + name + " on " + c.GetType().Name);
            switch (f.GetValue(c))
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

        /// <summary>Every active text, input, toggle and dropdown, by its object's path.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            foreach (var c in Engine.FindObjectsOfType<Component>(false))
            {
                string v = c switch
                {
                    TMPro.TMP_Text t => t.text,
                    UnityEngine.UI.Text t => t.text,
                    AdvancedInputFieldPlugin.AdvancedInputField a => "[input] " + a.Text,
                    TMPro.TMP_InputField i => "[input] " + i.text,
                    UnityEngine.UI.Toggle t => "[toggle] " + t.isOn,
                    TMPro.TMP_Dropdown d => "[dropdown] " + string.Join(" | ", d.options.Select((o, i) => (i == d.value ? "*" : "") + o.text)),
                    _ => null
                };
                if (!string.IsNullOrEmpty(v)) sb.Append(Path(c.transform)).Append(": ").AppendLine(v);
            }
            return sb.ToString();
        }

        static string Path(Transform t) => t.parent ? Path(t.parent) + "/" + t.name : t.name;
    }
}
