// Stands in for what the engine's scene and prefab files would hold: each null serialized reference
// field (public or [SerializeField], of a Component or GameObject type) of a component gets a blank
// placeholder object of that type, named after the field, as a child of the component's object.
// Serialized arrays and lists are never null in the engine (empty instead), and serializable plain
// classes are always instances; the filler does the same. SpriteButtons of one root get their own
// cells in a grid so that no two of them overlap on screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

static class Placeholders
{
    const int MaxDepth = 4;
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // Abstract component types and the concrete type that stands in for them.
    static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>();

    // A card (PrefabNames.IsCard) lays out its own buttons: on the card, which its window moves (Cell).
    sealed class Layout { public int buttons; public Transform card; }

    // Fills every component on root and its children (as found now).
    public static void FillTree(GameObject root)
    {
        var layout = LayoutOf(root);
        foreach (var c in root.GetComponentsInChildren<Component>(true).ToArray())
            Fill(c, 0, layout);
    }

    // A button child of owner, in the next free cell of owner's grid.
    public static SpriteButton Button(GameObject owner, string name) => (SpriteButton)Make(typeof(SpriteButton), name, owner, 0, LayoutOf(owner));
    // A blank sprite child of owner (a part the code finds by name).
    public static GameObject Sprite(GameObject owner, string name) => (GameObject)Make(typeof(GameObject), name, owner, 0, LayoutOf(owner));

    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<GameObject, Layout> layouts = new System.Runtime.CompilerServices.ConditionalWeakTable<GameObject, Layout>();
    static Layout LayoutOf(GameObject root) => layouts.GetValue(root, _ => new Layout());

    public static void Fill(Component c, int depth = 0) => Fill(c, depth, new Layout());

    // A blank material with a blank texture for a placeholder's renderer (the code reads its size), of the default sprite
    // shader (a material always has one: the store's greyed card reads its name).
    static void GiveMaterial(GameObject go)
    {
        Renderer r = go.GetComponent<Renderer>();
        if (r != null && r.sharedMaterial == null)
            r.sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = go.name, mainTexture = new Texture2D(64, 64) { name = go.name } };
    }

    static void Fill(Component c, int depth, Layout layout)
    {
        if (c == null || depth > MaxDepth) return;
        if (!(c is MonoBehaviour)) return;
        FillObject(c, c.GetType(), c.gameObject, depth, layout, 0);
        // Parts that sit on a group part of the component (PrefabNames.Groups), where they were made.
        foreach (string[] names in PrefabNames.Groups(c.GetType()).Select(g => g.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries)))
            for (int i = 1; i < names.Length; i++) PartOf(c, names[i]).SetParent(PartOf(c, names[0]), true);
    }

    static Transform PartOf(Component c, string field)
    {
        object at = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(c);
        return at is GameObject go ? go.transform : ((Component)at).transform;
    }

    static void FillObject(object target, Type type, GameObject owner, int depth, Layout layout, int plainDepth)
    {
        for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
        {
            foreach (var f in t.GetFields(Fields))
            {
                // A part is what the prefab holds there, even at a field hidden from the inspector.
                if (!IsSerialized(f) && PrefabNames.Part(t, f.Name) == null) continue;
                // The base window's own references stay null (see below); its lists are empty, as in the engine.
                // A window's prefab may hold a part at one of them ("Window.field": the holiday shop's money panel).
                string windowPart = t == typeof(GUIWindow) ? PrefabNames.Part(type, f.Name) : null;
                if (t == typeof(GUIWindow) && windowPart == null && !f.FieldType.IsArray && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))) continue;
                Type ft = f.FieldType;
                object value = f.GetValue(target);
                try
                {
                    string part = PrefabNames.Part(t, f.Name) ?? windowPart;
                    // "0" at a single reference: the prefab holds nothing there.
                    if (part == "0" && !ft.IsArray) continue;
                    if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) || (ft == typeof(AnimationClip) && part != null))
                    {
                        if (value is Object o && o != null) continue;
                        Object made = part == null ? Make(ft, f.Name, owner, depth, layout) : MakePart(part, ft, f.Name, target, owner, depth, layout);
                        if (made != null) f.SetValue(target, made);
                    }
                    else if (ft.IsArray && ft.GetArrayRank() == 1)
                    {
                        if (value != null) continue;
                        // A part "a,b,..." at a string array is its strings (keys the prefab holds).
                        if (ft.GetElementType() == typeof(string) && part != null) { f.SetValue(target, part.Split(',')); continue; }
                        // A part "a,b,..." at another array is the objects of the owner's fields a, b, ... (filled before it);
                        // "-" is a blank placeholder of its own there (a part with nothing the code names on it).
                        if (part != null && part.Contains(','))
                        {
                            Array refs = Array.CreateInstance(ft.GetElementType(), part.Split(',').Length);
                            for (int i = 0; i < refs.Length; i++)
                            {
                                var at = part.Split(',')[i] == "-" ? ((GameObject)Make(typeof(GameObject), f.Name + i, owner, depth, layout)).transform
                                    : t.GetField(part.Split(',')[i], Fields).GetValue(target) as Component;
                                refs.SetValue(ft.GetElementType() == typeof(GameObject) ? (object)at.gameObject : at, i);
                            }
                            f.SetValue(target, refs);
                            continue;
                        }
                        // A part "name:Class" at an array is one child of that name with that component (a tab the code matches by name);
                        // "name:Class name:Class ..." one child each.
                        if (part != null && part.Contains(':') && !part.Contains('*'))
                        {
                            string[] named = part.Split(' ');
                            Array one = Array.CreateInstance(ft.GetElementType(), named.Length);
                            for (int i = 0; i < named.Length; i++) one.SetValue(MakePart(named[i], ft.GetElementType(), f.Name, target, owner, depth, layout), i);
                            f.SetValue(target, one);
                            continue;
                        }
                        // A part "N" is an array of N placeholders; "N*Method" makes each a button that sends Method its index (a row of tabs);
                        // "N#field" sets each one's field to its index (an item for each value of an enum); "N+Class" gives each that component too.
                        string[] each = (part ?? "0").Split('*'), numbered = each[0].Split('#'), with = numbered[0].Split('+');
                        int count = int.Parse(with[0]);
                        // Values (colours) are the type's default, as many as the part says.
                        if (!typeof(Object).IsAssignableFrom(ft.GetElementType())) { f.SetValue(target, Array.CreateInstance(ft.GetElementType(), count)); continue; }
                        Array items = Array.CreateInstance(ft.GetElementType(), count);
                        for (int i = 0; i < count; i++)
                        {
                            Object item = each.Length > 1 ? MakePart(each[1] + "()", ft.GetElementType(), f.Name + i, target, owner, depth, layout) : Make(ft.GetElementType(), f.Name + i, owner, depth, layout);
                            if (each.Length > 1) (item is GameObject g ? g : ((Component)item).gameObject).GetComponent<SpriteButton>().param = i.ToString();
                            foreach (string component in with.Skip(1)) AddPart(item is GameObject w ? w : ((Component)item).gameObject, component);
                            FieldInfo index = numbered.Length > 1 ? item.GetType().GetField(numbered[1]) : null;
                            index?.SetValue(item, index.FieldType.IsEnum ? Enum.ToObject(index.FieldType, i) : i);
                            items.SetValue(item, i);
                        }
                        f.SetValue(target, items);
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        if (value == null) f.SetValue(target, value = Activator.CreateInstance(ft));
                        Type element = ft.GetGenericArguments()[0];
                        // A part "N*Method" at a list of parts is N of them, each a button that calls Method (a building's gem slots).
                        for (int i = 0; part != null && part.Contains('*') && i < int.Parse(part.Split('*')[0]); i++)
                            ((System.Collections.IList)value).Add(MakePart(part.Split('*')[1] + "()", element, f.Name + i, target, owner, depth, layout));
                        // A part "N" at a list of objects is N slots in a row, right of the owner's origin (where the code puts its clones);
                        // at a list of components, each slot holds one.
                        for (int i = 0; part != null && !part.Contains('*') && i < int.Parse(part); i++)
                        {
                            var slot = (GameObject)Make(typeof(GameObject), f.Name + i, owner, depth, layout);
                            slot.transform.localPosition = new Vector3(0.3f * (i + 1), 0f, 0f);
                            ((System.Collections.IList)value).Add(element == typeof(GameObject) ? (object)slot : slot.GetComponent(element) ?? slot.AddComponent(Concrete(element)));
                        }
                    }
                    // A part "X Y" at a vector is its value.
                    else if (ft == typeof(Vector2) && part != null)
                        f.SetValue(target, new Vector2(float.Parse(part.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(part.Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture)));
                    else if (IsPlainSerializable(ft) && plainDepth < 2)
                    {
                        if (value == null)
                        {
                            value = Activator.CreateInstance(ft, true);
                            f.SetValue(target, value);
                        }
                        FillObject(value, ft, owner, depth, layout, plainDepth + 1);
                        if (ft.IsValueType) f.SetValue(target, value);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("host: no placeholder for " + type.Name + "." + f.Name + ": " + ex.Message);
                }
            }
        }
    }

    // The base window's own references (fader, coinsPanel, objectsToAlign) are optional: the code
    // checks them for null, and a placeholder would change what it does (coinsPanel needs DataCore).

    static bool IsSerialized(FieldInfo f)
    {
        if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
        if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
        // Not settable in the editor, so null in the scene and prefab files: the code sets these itself.
        if (f.IsDefined(typeof(HideInInspector), false)) return false;
        return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
    }

    static bool IsPlainSerializable(Type t) =>
        t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsGenericType
        && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
        && !typeof(IEnumerable).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

    static Object Make(Type type, string name, GameObject owner, int depth, Layout layout, bool reuse = true)
    {
        if (type == typeof(GameObject))
        {
            // Such fields hold sprites almost everywhere (arrows, size qualifiers, tiles) and the code reads
            // their renderer's bounds: a blank sprite gives it one.
            var go = new GameObject(name);
            go.layer = owner.layer;
            go.transform.SetParent(owner.transform, false);
            Type sprite = FindType("tk2dSprite");
            if (sprite != null) go.AddComponent(sprite);
            GiveMaterial(go);
            return go;
        }
        Type ct = Concrete(type);
        if (ct == null) return null;
        // Below the top level, a reference to one of the game's own components that the tree already
        // holds points at that one (such references go back up: a panel's owner, a list's scroll); a button is
        // a part of its own (the code shows and hides it).
        if (reuse && depth >= 1 && ct.Assembly == typeof(SceneControl).Assembly && !typeof(SpriteButton).IsAssignableFrom(ct))
        {
            Component existing = owner.transform.root.GetComponentInChildren(ct, true);
            if (existing != null) return existing;
        }
        var child = new GameObject(name);
        child.layer = owner.layer;
        // A label sits on a panel of its own, as in the prefabs (the code shows and hides a label's parent).
        Transform parent = owner.transform;
        if (ct.Name == "tk2dTextMesh")
        {
            parent = new GameObject(name + "Panel").transform;
            parent.gameObject.layer = owner.layer;
            parent.SetParent(owner.transform, false);
        }
        child.transform.SetParent(parent, false);
        if (ct == typeof(Transform)) return child.transform;
        Component comp = child.GetComponent(ct) ?? child.AddComponent(ct);
        GiveMaterial(child);
        if (comp is SpriteButton)
        {
            // A hit area of its own (a blank placeholder has no sprite to give it one); on a card, a corner of its frame.
            if (child.GetComponent<Collider>() == null)
                child.AddComponent<BoxCollider>().size = layout.card != null ? new Vector3(0.07f, 0.07f, 0.1f) : new Vector3(0.26f, 0.2f, 0.1f);
            // A grid of cells, one per button of this root, in the root's local units.
            child.transform.position = Cell(layout, owner, layout.buttons++);
        }
        Fill(comp, depth + 1, PrefabNames.IsCard(ct) ? new Layout { card = child.transform } : layout);
        return comp;
    }

    // Cells of 0.3 x 0.25 world units from 0.5 down: inside a GUI camera of orthographic size 1.2 (the game's GUI
    // size), with room above for the windows that move themselves up to fit their content. A card's are the corners of
    // its frame (a blank sprite of 0.21 units, which its window spaces the cards by), in front of the frame at its middle.
    static Vector3 Cell(Layout layout, GameObject owner, int n)
    {
        Vector3 local = layout.card != null ? new Vector3(n % 2 == 0 ? -0.065f : 0.065f, n / 2 % 2 == 0 ? 0.065f : -0.065f, -0.01f)
            : new Vector3(-1.8f + (n % 12) * 0.3f, 0.5f - (n / 12) * 0.25f, 0f);
        return (layout.card ?? owner.transform.root).position + local;
    }

    // Whether the component's class has a method of that name (by name: SendMessage calls the overload without a parameter).
    internal static bool HasMethod(Component c, string name) =>
        c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(m => m.Name == name);

    // What the prefab holds at a reference field (PrefabNames.Part): "Class" is a child with that component (its own
    // references filled), "Method()" a button that calls that method of the owner or, if the owner has none, of the
    // nearest object above it that has one ("Class+Method()" a button with that component too); "name:..." names the child as the prefab does; "." the owner's own object with the field's component; "^" is the component of
    // the field's type on the nearest object above (the window that holds the panel), or at a GameObject field that object itself;
    // "=field" is the object at another field; "!..." is a part that the prefab holds hidden (the code shows it).
    static Object MakePart(string part, Type type, string name, object owner, GameObject ownerObject, int depth, Layout layout)
    {
        // "clip" at a clip field: a blank clip named after the field (the code plays it by name).
        if (type == typeof(AnimationClip)) return new AnimationClip { name = name };
        if (part.StartsWith("!"))
        {
            Object hidden = MakePart(part.Substring(1), type, name, owner, ownerObject, depth, layout);
            (hidden as GameObject ?? ((Component)hidden).gameObject).SetActive(false);
            return hidden;
        }
        // "@...": the part at its owner's origin, where the prefab puts it, not in the grid of buttons (the code places another
        // button by it: a task's go button moves to halfway between itself and its hidden skip button).
        if (part.StartsWith("@"))
        {
            Object placed = MakePart(part.Substring(1), type, name, owner, ownerObject, depth, layout);
            (placed as GameObject ?? ((Component)placed).gameObject).transform.localPosition = Vector3.zero;
            return placed;
        }
        // "~...": a button in the cell of the one made just before it, which it stands in for (the code shows one of them).
        if (part.StartsWith("~"))
        {
            int cell = layout.buttons;
            Object instead = MakePart(part.Substring(1), type, name, owner, ownerObject, depth, layout);
            layout.buttons = cell;
            (instead as GameObject ?? ((Component)instead).gameObject).transform.position = Cell(layout, ownerObject, cell - 1);
            return instead;
        }
        // "=field": the object at the owner's field of that name (filled before it), as this field's type (one object, two roles).
        if (part.StartsWith("="))
        {
            object at = owner.GetType().GetField(part.Substring(1), Fields).GetValue(owner);
            GameObject go = at as GameObject ?? ((Component)at).gameObject;
            return type == typeof(GameObject) ? (Object)go : go.GetComponent(type) ?? go.AddComponent(Concrete(type));
        }
        // ".": the owner's own object, holding the field's component (where the code falls back to GetComponent).
        if (part == ".") return type == typeof(GameObject) ? (Object)ownerObject : ownerObject.GetComponent(type) ?? ownerObject.AddComponent(Concrete(type));
        if (part == "^")
        {
            // A GameObject there is the object that holds the part (a row that hides itself).
            if (type == typeof(GameObject)) return ownerObject;
            for (Transform t = ownerObject.transform; t != null; t = t.parent)
                if (t.GetComponent(type) != null) return t.GetComponent(type);
            return null;
        }
        // "zoom:a,b,...": an Animation on the owner itself, whose clip scales its children a, b ... up from nothing to full size
        // (a window's zoom-in).
        if (part.StartsWith("zoom:"))
        {
            var animation = ownerObject.GetComponent<Animation>() ?? ownerObject.AddComponent<Animation>();
            animation.clip = new AnimationClip { name = "zoom", length = 0.3f };
            foreach (string zoomed in part.Substring(5).Split(','))
                foreach (string axis in new[] { "x", "y", "z" })
                    animation.clip.SetCurve(zoomed, typeof(Transform), "localScale." + axis, new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.3f, 1)));
            return animation;
        }
        int colon = part.IndexOf(':');
        if (colon >= 0)
        {
            name = part.Substring(0, colon);
            part = part.Substring(colon + 1);
        }
        // "panel/name": the child sits on a panel of its own (the code reads its parent's parent).
        Transform parent = ownerObject.transform;
        for (int slash; (slash = name.IndexOf('/')) >= 0; name = name.Substring(slash + 1))
        {
            var panel = new GameObject(name.Substring(0, slash)) { layer = ownerObject.layer };
            panel.transform.SetParent(parent, false);
            parent = panel.transform;
        }
        if (part.EndsWith("()"))
        {
            // A field of a kind of button (a check box) is that button itself.
            var button = (SpriteButton)Make(typeof(SpriteButton).IsAssignableFrom(type) ? type : typeof(SpriteButton), name, parent.gameObject, depth, layout, false);
            // "Class+Method()": the button holds that component too (a sprite, whose bounds the code reads).
            string[] with = part.Split('+');
            part = with[with.Length - 1];
            // (The game's own components there have their references filled: a card that is a button.)
            foreach (Component held in with.Take(with.Length - 1).Select(component => AddPart(button.gameObject, component)).ToArray())
                if (held.GetType().Assembly == typeof(SceneControl).Assembly) Fill(held, depth + 1, layout);
            GiveMaterial(button.gameObject);
            // A card's button of a sprite of its own is the card's frame (its sprite the hit area): at the card's middle.
            if (layout.card != null && button.GetComponent<Renderer>() != null) button.transform.position = layout.card.position;
            button.selector = part.Substring(0, part.Length - 2);
            // (By name: the method may have overloads, of which SendMessage calls the one without a parameter.)
            bool Has(MonoBehaviour c) => HasMethod(c, button.selector);
            // A part that the button holds calls its own method (a card that selects itself).
            Transform target = button.GetComponents<MonoBehaviour>().Any(c => !(c is SpriteButton) && Has(c)) ? button.transform : ownerObject.transform;
            while (target.parent != null && !target.GetComponents<MonoBehaviour>().Any(Has))
                target = target.parent;
            button.target = target.gameObject;
            if (type == typeof(GameObject)) return button.gameObject;
            Component own = button.GetComponent(type);
            if (own != null) return own;
            // A part of another kind that is a button too (a cargo bay): its own references filled.
            Component added = button.gameObject.AddComponent(Concrete(type));
            Fill(added, depth + 1, layout);
            // Its button calls the part's own method when it has one (a store slot's ShowInfo).
            if (added.GetType().GetMethod(button.selector, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
                button.target = button.gameObject;
            return added;
        }
        var child = new GameObject(name);
        child.layer = ownerObject.layer;
        child.transform.SetParent(parent, false);
        // "A+B": a child with both components (e.g. a sprite that gives it a size, and its script).
        foreach (string component in part.Split('+'))
        {
            Component added = AddPart(child, component);
            Fill(added, depth + 1, PrefabNames.IsCard(added.GetType()) ? new Layout { card = child.transform } : layout);
        }
        GiveMaterial(child);
        return type == typeof(GameObject) ? (Object)child : child.GetComponent(type);
    }

    // A component of a part, by its class; "clip" is an Animation that holds a blank clip named after its object (the code reads the clip's name).
    static Component AddPart(GameObject go, string component)
    {
        if (component != "clip") return go.AddComponent(FindType(component));
        var animation = go.AddComponent<Animation>();
        animation.clip = new AnimationClip { name = go.name };
        return animation;
    }

    static Type Concrete(Type type)
    {
        if (!type.IsAbstract && !type.IsInterface && !type.ContainsGenericParameters) return type;
        if (concrete.TryGetValue(type, out Type found)) return found;
        if (type.Name == "tk2dBaseSprite") found = FindType("tk2dSprite");
        if (found == null)
            found = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .Where(t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters)
                .OrderBy(t => t.FullName, StringComparer.Ordinal).FirstOrDefault();
        concrete[type] = found;
        return found;
    }

    public static Type FindType(string name)
    {
        foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type t = a.GetType(name, false);
            if (t != null) return t;
        }
        return null;
    }
}
