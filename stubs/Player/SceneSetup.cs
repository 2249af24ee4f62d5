// Builds a scene from its objects and their MonoBehaviours (by type name) the way Unity loads one: serialized references
// that the scene data leaves empty are filled generically, UI widgets and UnityEvents are bound to public handlers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SimSpaceStation.Player
{
    /// <summary>One object of a scene: its path ("Parent/Child"), MonoBehaviours by type name and scene data.</summary>
    public sealed class SceneObject
    {
        public SceneObject(string path, params string[] components)
        {
            Path = path;
            Components = components;
        }

        public string Path { get; }
        public string[] Components { get; }
        public bool Active { get; init; } = true;
        public Vector3 Position { get; init; }
        public string[] Disabled { get; init; } = Array.Empty<string>();

        /// <summary>Field values: a string names a Resources asset (a folder for arrays); anything else is set as it is.</summary>
        public Dictionary<string, object> Values { get; init; } = new Dictionary<string, object>();
    }

    public static class SceneSetup
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly string[] Messages = { "OnEnable", "OnDisable", "OnDestroy", "OnValidate", "OnApplicationQuit", "Reset" };
        private static readonly FieldInfo Calls = typeof(UnityEventBase).GetField("calls", BindingFlags.Instance | BindingFlags.NonPublic);

        private static readonly List<Component> Filled = new List<Component>();
        private static readonly HashSet<(Component, MethodInfo)> Bound = new HashSet<(Component, MethodInfo)>();
        private static HashSet<Type> _controllers;
        private static GameObject _templates;

        /// <summary>Creates the objects, fills and binds them, then activates them (Awake, OnEnable) in order.</summary>
        public static void Build(IReadOnlyList<SceneObject> scene)
        {
            Filled.Clear();
            Bound.Clear();
            _controllers = scene.SelectMany(o => o.Components).Select(n => FindType(n)).Where(IsGameType).ToHashSet();
            _templates = Inactive(new GameObject("Prefabs"));
            var roots = new List<GameObject>();
            var declared = new List<(SceneObject Data, GameObject Object)>();
            foreach (var data in scene)
            {
                var go = Create(data.Path, roots);
                go.transform.localPosition = data.Position;
                foreach (var name in data.Components)
                {
                    // In this stub, a component type listed twice for one object gives a single
                    // component, unlike a Unity scene, which can hold several components of one
                    // type.
                    var component = go.GetComponent(FindType(name)) ?? go.AddComponent(FindType(name));
                    if (component is Behaviour behaviour && data.Disabled.Contains(name))
                    {
                        behaviour.enabled = false;
                    }
                }
                declared.Add((data, go));
            }
            foreach (var (data, go) in declared)
            {
                foreach (var component in go.GetComponents<Component>().Where(c => data.Components.Contains(c.GetType().Name)))
                {
                    SetValues(component, data.Values);
                }
            }
            foreach (var (_, go) in declared)
            {
                foreach (var component in go.GetComponents<MonoBehaviour>())
                {
                    Fill(component, 0);
                }
            }
            Bind();
            foreach (var (data, go) in declared.Where(d => d.Object.transform.parent != null))
            {
                go.SetActive(data.Active);
            }
            foreach (var root in roots)
            {
                root.SetActive(declared.FirstOrDefault(d => d.Object == root).Data?.Active ?? true);
            }
        }

        /// <summary>A type of the game, the maker's package or the engine, by name.</summary>
        public static Type FindType(string name, Type baseType = null) =>
            new[] { typeof(StationController), typeof(WorldBehaviour), typeof(Object) }.SelectMany(t => t.Assembly.GetTypes())
                .FirstOrDefault(t => t.Name == name && (baseType ?? typeof(Component)).IsAssignableFrom(t)) ?? throw new ArgumentException($"No type '{name}'.");

        private static GameObject Create(string path, List<GameObject> roots)
        {
            Transform parent = null;
            foreach (var part in path.Split('/'))
            {
                var found = parent == null ? roots.FirstOrDefault(r => r.name == part)?.transform : parent.Find(part);
                if (found == null)
                {
                    var go = new GameObject(part);
                    if (parent == null)
                    {
                        roots.Add(Inactive(go));
                    }
                    else
                    {
                        go.transform.SetParent(parent, false);
                        if (parent is RectTransform)
                        {
                            go.AddComponent<RectTransform>();
                        }
                    }
                    found = go.transform;
                }
                parent = found;
            }
            return parent.gameObject;
        }

        private static GameObject Inactive(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        private static void SetValues(Component component, Dictionary<string, object> values)
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(Instance).Where(f => values.ContainsKey(f.Name)))
                {
                    SetValue(component, field, values[field.Name]);
                }
            }
        }

        private static void SetValue(Component component, FieldInfo field, object value)
        {
            if (value is string path && typeof(Object).IsAssignableFrom(field.FieldType))
            {
                value = Resources.Load(path, field.FieldType);
            }
            else if (value is string folder && field.FieldType.IsArray)
            {
                var all = Resources.LoadAll(folder, field.FieldType.GetElementType());
                var array = Array.CreateInstance(field.FieldType.GetElementType(), all.Length);
                Array.Copy(all, array, all.Length);
                value = array;
            }
            field.SetValue(component, value);
        }

        /// <summary>Unity's serialized fields: public or [SerializeField], not [NonSerialized], declared by the game's types.</summary>
        private static IEnumerable<FieldInfo> Serializable(Type type)
        {
            for (var t = type; t != null && IsGameType(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Instance))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool IsGameType(Type t) => t.Assembly != typeof(Object).Assembly && t.Assembly != typeof(object).Assembly;

        private static string Label(string name)
        {
            name = name.TrimStart('_');
            return Regex.Replace(char.ToUpperInvariant(name[0]) + name.Substring(1), "(?<=[a-z0-9])(?=[A-Z])", " ");
        }

        /// <summary>Fills the empty serialized fields of a game component (and its nested serializable classes) as a loaded scene has them.</summary>
        private static void Fill(Component component, int depth)
        {
            if (!IsGameType(component.GetType()) || Filled.Contains(component))
            {
                return;
            }
            Filled.Add(component);
            var uiParent = component.gameObject;
            FillFields(component, component, "", depth, ref uiParent, Panel(component.GetType()));
        }

        /// <summary>A Canvas field that an On{Name}Clicked handler opens: the component's other widgets live in it.</summary>
        private static FieldInfo Panel(Type type) => Serializable(type).FirstOrDefault(f => f.FieldType == typeof(Canvas)
            && Handlers(type).Any(m => m.Name == "On" + Label(f.Name).Replace(" Canvas", "").Replace(" ", "") + "Clicked"));

        private static void FillFields(object target, Component owner, string prefix, int depth, ref GameObject uiParent, FieldInfo panel)
        {
            var fields = Serializable(target.GetType()).ToList();
            // The panel first; a field holding others (Scenes.Inside) just before the first one it holds.
            int Rank(FieldInfo f) => f == panel ? -2 : fields.Select((g, i) => g == f ? 2 * i : Scenes.Inside.GetValueOrDefault(g.Name) == f.Name ? 2 * i - 1 : int.MaxValue).Min();
            foreach (var field in fields.OrderBy(Rank))
            {
                var type = field.FieldType;
                var value = field.GetValue(target);
                var label = prefix + Label(field.Name);
                if (typeof(Object).IsAssignableFrom(type))
                {
                    // In this stub, an empty object reference is filled with an object that is
                    // found or newly made. In Unity, a reference the scene leaves unassigned stays
                    // null after loading.
                    if ((Object)value == null)
                    {
                        var parent = Scenes.Inside.TryGetValue(field.Name, out var inside) ? Holder(target, inside) ?? uiParent : uiParent;
                        var resolved = Resolve(type, label, owner, field.Name.Contains("Prefab"), depth, parent);
                        field.SetValue(target, resolved);
                        if (field == panel && resolved is Canvas canvas)
                        {
                            uiParent = canvas.gameObject;
                        }
                    }
                }
                else if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
                {
                    // In this stub, an empty array of components can be filled with every matching
                    // component in the scene. In Unity, an array saved empty loads empty.
                    if (value == null || ((Array)value).Length == 0)
                    {
                        var all = _controllers.Any(c => type.GetElementType().IsAssignableFrom(c)) ? SceneComponents(type.GetElementType()) : new List<Component>();
                        var array = Array.CreateInstance(type.GetElementType(), all.Count);
                        all.ForEach(c => array.SetValue(c, all.IndexOf(c)));
                        field.SetValue(target, array);
                    }
                }
                else if (value == null && type == typeof(string))
                {
                    field.SetValue(target, "");
                }
                else if (value == null && (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    field.SetValue(target, type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
                }
                else if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && IsGameType(type) && type.IsDefined(typeof(SerializableAttribute), false))
                {
                    FillFields(value, owner, label + " ", depth, ref uiParent, null);
                    field.SetValue(target, value);
                }
                else if (!type.IsValueType && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    if (value == null)
                    {
                        value = Activator.CreateInstance(type);
                        field.SetValue(target, value);
                    }
                    if (IsGameType(type) && !(value is UnityEventBase))
                    {
                        FillFields(value, owner, label + " ", depth, ref uiParent, null);
                    }
                }
            }
        }

        private static Object Resolve(Type type, string label, Component owner, bool prefab, int depth, GameObject uiParent)
        {
            var go = owner.gameObject;
            if (type == typeof(GameObject))
            {
                return Named(go, label) ?? Child(go, label, false);
            }
            if (type == typeof(Material))
            {
                return new Material((Shader)null) { name = label };
            }
            if (!typeof(Component).IsAssignableFrom(type) || depth > 6)
            {
                return null;
            }
            var name = Regex.Replace(label, " (Button|Toggle|Slider|Input|Input Field|Field)$", "");
            var named = (Named(go, label) ?? Named(go, name))?.GetComponent(type);
            if (named != null || Label(type.Name) == label && (named = go.GetComponent(type)) != null)
            {
                return named;
            }
            if (_controllers.Any(type.IsAssignableFrom))
            {
                return go.GetComponentInChildren(type, true) ?? SceneComponents(type).FirstOrDefault();
            }
            if (type.IsAbstract && !IsGameType(type))
            {
                type = type.Assembly.GetTypes().First(t => type.IsAssignableFrom(t) && !t.IsAbstract);
            }
            if (type.IsAbstract || typeof(Dorredor.DOTS.Presentation.InteractiveEntityBehaviour).IsAssignableFrom(type))
            {
                return null;
            }
            var holder = prefab ? Child(_templates, label, true) : Child(uiParent, uiParent.transform.Find(name) != null ? label : name, type != typeof(Canvas));
            if (go.transform is RectTransform)
            {
                holder.AddComponent<RectTransform>();
            }
            else if (prefab && Serializable(type).Any(f => typeof(Selectable).IsAssignableFrom(f.FieldType)))
            {
                holder.AddComponent<Canvas>();
            }
            var component = holder.GetComponent(type) ?? Add(holder, type);
            foreach (var created in holder.GetComponents<MonoBehaviour>())
            {
                Fill(created, depth + 1);
            }
            return component;
        }

        /// <summary>Adds a component; a new widget gets an Image as its target graphic, as Unity's UI menu makes it, and a UI pointer handler an Image to be hit.</summary>
        private static Component Add(GameObject go, Type type)
        {
            var component = go.AddComponent(type);
            if (component is Selectable selectable)
            {
                selectable.targetGraphic = go.GetComponent<Image>() ?? go.AddComponent<Image>();
            }
            else if (component is IEventSystemHandler && go.transform is RectTransform && go.GetComponent<Graphic>() == null)
            {
                go.AddComponent<Image>();
            }
            return component;
        }

        private static GameObject Holder(object target, string field) => target.GetType().GetField(field, Instance)?.GetValue(target) switch
        {
            Component c => c.gameObject,
            GameObject g => g,
            _ => null,
        };

        private static GameObject Named(GameObject go, string name) =>
            go.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name)?.gameObject;

        private static GameObject Child(GameObject parent, string name, bool active)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.SetActive(active);
            return go;
        }

        private static List<Component> SceneComponents(Type type) =>
            Engine.RootObjects().Where(r => r != _templates).SelectMany(r => r.GetComponentsInChildren(type, true)).ToList();

        /// <summary>
        /// In this stub, widgets and UnityEvents without persistent calls get one chosen by name
        /// similarity, and unbound public On handlers get newly made widgets. Unity binds and
        /// creates nothing by name; its events invoke only the persistent calls saved with the
        /// scene.
        /// </summary>
        private static void Bind()
        {
            foreach (var component in Filled.ToArray())
            {
                var grouped = new List<Toggle>();
                foreach (var field in Serializable(component.GetType()))
                {
                    if (field.GetValue(component) is Selectable widget && widget != null && Event(widget).GetPersistentEventCount() == 0)
                    {
                        var targets = new[] { component }.Concat(References(component)).ToList();
                        var handler = Scenes.Bindings.TryGetValue(field.Name, out var named) ? (Target: component, Method: component.GetType().GetMethod(named))
                            : Match(Key(field.Name), targets, Args(widget), m => m.Name.StartsWith("On") || m.Name.StartsWith("set_"), false);
                        if (handler.Method != null)
                        {
                            AddCall(Event(widget), handler.Target, handler.Method);
                            if (widget is Toggle toggle && handler.Method.GetParameters().Length == 0)
                            {
                                grouped.Add(toggle);
                            }
                        }
                    }
                }
                Group(component, grouped);
            }
            foreach (var component in Filled.ToArray())
            {
                foreach (var field in Serializable(component.GetType()).Where(f => typeof(UnityEventBase).IsAssignableFrom(f.FieldType)))
                {
                    var unityEvent = (UnityEventBase)field.GetValue(component);
                    var owners = Filled.Where(o => o != component && Serializable(o.GetType()).Any(f => !f.Name.Contains("Prefab") && ReferenceEquals(f.GetValue(o), component))).Cast<Component>().ToList();
                    var args = EventArgs(unityEvent.GetType());
                    var handler = Match(Key(field.Name), owners, args, m => m.GetParameters().Length == args.Length, true);
                    if (handler.Method != null && unityEvent.GetPersistentEventCount() == 0)
                    {
                        AddCall(unityEvent, handler.Target, handler.Method);
                    }
                }
            }
            foreach (var component in Filled.ToArray())
            {
                var panel = Panel(component.GetType());
                var choices = new List<Toggle>();
                foreach (var method in Handlers(component.GetType()).Where(m => !Bound.Contains((component, m))))
                {
                    var label = Regex.Replace(Label(method.Name.Substring(2)), "(?<=.) (Clicked|Pressed|Click)$", "");
                    var opener = panel == null || "On" + Label(panel.Name).Replace(" Canvas", "").Replace(" ", "") + "Clicked" == method.Name;
                    var parent = opener ? component.gameObject : ((Canvas)panel.GetValue(component))?.gameObject ?? component.gameObject;
                    if (opener && panel != null && ((Canvas)panel.GetValue(component))?.gameObject == parent)
                    {
                        parent = parent.transform.parent.gameObject;
                    }
                    parent = Scenes.Inside.TryGetValue(method.Name, out var inside) ? Holder(component, inside) ?? parent : parent;
                    var parameter = method.GetParameters().FirstOrDefault()?.ParameterType;
                    if (method.Name == "OnClick" && component.GetComponent<Selectable>() == null)
                    {
                        AddCall(((Button)Add(component.gameObject, typeof(Button))).onClick, component, method);
                        continue;
                    }
                    var type = parameter == typeof(bool) ? typeof(Toggle) : parameter == typeof(float) ? typeof(Slider) : parameter == typeof(string) ? typeof(TMP_InputField) : typeof(Button);
                    var widget = (Selectable)Add(Child(parent, label, true), type);
                    AddCall(Event(widget), component, method);
                    if (widget is Toggle choice)
                    {
                        choices.Add(choice);
                    }
                }
                if (Group(component, choices))
                {
                    choices[0].SetIsOnWithoutNotify(true);
                }
            }
        }

        /// <summary>Toggles that one component handles together are one choice: a ToggleGroup.</summary>
        private static bool Group(Component component, List<Toggle> toggles)
        {
            if (toggles.Count < 2)
            {
                return false;
            }
            var group = component.gameObject.AddComponent<ToggleGroup>();
            toggles.ForEach(t => t.group = group);
            return true;
        }

        private static IEnumerable<MethodInfo> Handlers(Type type)
        {
            for (var t = type; t != null && IsGameType(t); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    var parameters = m.GetParameters();
                    if (m.Name.StartsWith("On") && m.ReturnType == typeof(void) && !Messages.Contains(m.Name) && !m.IsSpecialName && parameters.Length <= 1
                        && parameters.All(p => p.ParameterType == typeof(bool) || p.ParameterType == typeof(float) || p.ParameterType == typeof(string)))
                    {
                        yield return m;
                    }
                }
            }
        }

        private static IEnumerable<Component> References(Component component) =>
            Serializable(component.GetType()).Select(f => f.GetValue(component)).OfType<Component>()
                .Where(c => c != null && IsGameType(c.GetType()) && c.transform.root == component.transform.root);

        private static string Key(string field) => Regex.Replace(Regex.Replace(field.TrimStart('_'), "^on(?=[A-Z])", ""), "(Button|Toggle|Slider|Input|Field)$", "");

        /// <summary>The public method on the targets taking the given arguments (or none) whose name shares the longest run of letters with the key.</summary>
        private static (Component Target, MethodInfo Method) Match(string key, List<Component> targets, Type[] args, Func<MethodInfo, bool> allowed, bool unique)
        {
            var candidates = targets.SelectMany(t => t.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(m => IsGameType(m.DeclaringType) && m.ReturnType == typeof(void) && !Messages.Contains(m.Name) && allowed(m)
                        && (m.GetParameters().Select(p => p.ParameterType).SequenceEqual(args) || m.GetParameters().Length == 0 && !m.Name.EndsWith("Changed")))
                    .Select(m => (Target: t, Method: m)))
                .ToList();
            var best = candidates.Select(c => (c.Target, c.Method, Score: Common(key, c.Method.Name))).OrderByDescending(c => c.Score)
                .ThenByDescending(c => c.Method.GetParameters().Length).ThenBy(c => c.Method.IsSpecialName).FirstOrDefault();
            if (best.Method != null && best.Score >= Math.Min(5, key.Length))
            {
                return (best.Target, best.Method);
            }
            var exact = candidates.Where(c => c.Method.GetParameters().Length == args.Length && args.Length > 0).ToList();
            return unique && exact.Count == 1 ? exact[0] : default;
        }

        private static int Common(string a, string b)
        {
            a = a.ToLowerInvariant();
            b = b.ToLowerInvariant();
            int best = 0;
            for (int i = 0; i < a.Length; i++)
            {
                for (int j = 0; j < b.Length; j++)
                {
                    int k = 0;
                    while (i + k < a.Length && j + k < b.Length && a[i + k] == b[j + k])
                    {
                        k++;
                    }
                    best = Math.Max(best, k);
                }
            }
            return best;
        }

        public static UnityEventBase Event(Selectable widget) => widget switch
        {
            Button button => button.onClick,
            Toggle toggle => toggle.onValueChanged,
            Slider slider => slider.onValueChanged,
            TMP_InputField input => input.onEndEdit,
            _ => null,
        };

        private static Type[] Args(Selectable widget) => EventArgs(Event(widget).GetType());

        private static Type[] EventArgs(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.Namespace == "UnityEngine.Events")
                {
                    return t.GetGenericArguments();
                }
            }
            return Type.EmptyTypes;
        }

        private static void AddCall(UnityEventBase unityEvent, Component target, MethodInfo method)
        {
            ((IList)Calls.GetValue(unityEvent)).Add(new PersistentCall { target = target, method = method.Name });
            Bound.Add((target, method));
        }
    }
}
