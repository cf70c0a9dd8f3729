/// <summary>
/// Builds a touch- and keyboard-driven debug menu, shown only in debug builds, from methods and
/// properties marked with DebugMenuAttribute. Initialize, or Awake for the DebugInfo component,
/// reflects over the given types and objects and turns each matching member into a MenuItem under a
/// category tree taken from the attribute's slash-separated path. The Hotkeys helper mirrors that
/// tree, merges key bindings and colours from a bundled hotkeys resource and a per-device JSON
/// file, and raises Pressed on matching key-down events. Update opens and closes the menu from taps
/// and runs hotkey actions deferred from OnGUI, and OnGUI draws the active menu level on the left
/// half of the screen. While the menu is open, SceneControl.Instance is disabled, and it is
/// re-enabled when the menu closes.
/// </summary>
public class DebugMenu : UnityEngine.MonoBehaviour {
    /// <summary>
    /// The menu level currently drawn: the root, a category or an enumerator item. Back buttons
    /// move it to the item's Parent.
    /// </summary>
    private DebugMenu.MenuItem ActiveMenu;
    private bool isEnabled;
    /// <summary>
    /// Close request from RequestClose or a tap outside the menu. Update acts on it and clears it,
    /// so a request made during OnGUI takes effect on the next Update.
    /// </summary>
    private bool wantToBeDisabled;
    private UnityEngine.Vector2 scrollPosition;
    private DebugInfo debugInfo;
    private DebugMenu.Hotkeys hotkeys;
    /// <summary>
    /// Hotkey handling stored by the Pressed handler during OnGUI and run once, then cleared, at
    /// the start of the next Update.
    /// </summary>
    private System.Action pendedHotKeyAction;
    private UnityEngine.GUISkin skin;
    private UnityEngine.GUIStyle buttonStyle;
    private UnityEngine.GUIStyle navButtonStyle;
    private UnityEngine.GUIStyle enumButtonStyle;
    private DebugMenu.MenuItem RootMenuItem = new DebugMenu.MenuItem();
    /// <summary>
    /// Font size scales with screen height, read when the component is created; for example, 1080
    /// px gives (int)29.16 = 29.
    /// </summary>
    private int FONT_SIZE = (int)(UnityEngine.Screen.height * 0.027f);
    public DebugMenu() {
    }
    /// <summary>
    /// Every entry point checks this, so in non-debug builds the component disables itself and
    /// draws nothing.
    /// </summary>
    private static bool needUseDebugMenu {
        get {
            return UnityEngine.Debug.isDebugBuild;
        }
    }
    /// <summary>
    /// Loads the skin, sizes its font and vertical scrollbars from the screen, makes the root item
    /// active, then adds a DebugInfo component and registers its attributed members under the root.
    /// </summary>
    private void Awake() {
        if (!needUseDebugMenu) {
            base.enabled = false;
            return;
        }
        skin = CGResourceLoader.Load("DebugMenuSkin") as UnityEngine.GUISkin;
        skin.font = UnityEngine.Font.CreateDynamicFontFromOSFont("Arial", FONT_SIZE);
        // One thirty-second of the screen width, e.g. 1920 px gives 60 px for every vertical
        // scrollbar and slider part.
        int scrollbarWidth = UnityEngine.Screen.width / 32;
        skin.verticalScrollbar.fixedWidth = scrollbarWidth;
        skin.verticalScrollbarThumb.fixedWidth = scrollbarWidth;
        skin.verticalSlider.fixedWidth = scrollbarWidth;
        skin.verticalSliderThumb.fixedWidth = scrollbarWidth;
        RootMenuItem.ItemName = "Debug Menu";
        ActiveMenu = RootMenuItem;
        debugInfo = base.gameObject.AddComponent<DebugInfo>();
        RegisterObject(debugInfo);
    }
    /// <summary>
    /// Runs the pending hotkey action first, then handles taps. A tap in the small corner region
    /// opens the menu, and while the menu is open a tap on the right 45% of the screen closes it.
    /// </summary>
    private void Update() {
        if (!needUseDebugMenu) {
            return;
        }
        ActionExtension.Fire(pendedHotKeyAction);
        pendedHotKeyAction = null;
        if (!isEnabled) {
            // Normalized region x in [0, 0.05), y in [0.95, 1.0); the scene controller is disabled
            // so taps in the menu are not handled by it.
            if (IsTouched(new UnityEngine.Rect(0f, 0.95f, 0.05f, 0.05f))) {
                isEnabled = true;
                SceneControl.Instance.enabled = false;
            }
        } else if (IsTouched(new UnityEngine.Rect(0.55f, 0f, 0.45f, 1f))) {
            wantToBeDisabled = true;
        }
        // Also handles requests from RequestClose, which are made while drawing, so hiding happens
        // here rather than in the middle of a GUI pass.
        if (wantToBeDisabled) {
            isEnabled = false;
            SceneControl.Instance.enabled = true;
            wantToBeDisabled = false;
        }
    }
    /// <summary>
    /// Only the first touch counts, and only in its Ended phase, so one tap triggers once rather
    /// than on every frame it is held. The pixel position is divided by the screen size before the
    /// normalized Rect test, e.g. (30, 1050) on 1920x1080 gives (0.016, 0.97).
    /// </summary>
    private bool IsTouched(UnityEngine.Rect rect) {
        if (iPhoneToMouse.touchCount > 0) {
            iPhoneToMouse.pos touch = iPhoneToMouse.GetTouch(0);
            return touch.phase == iPhoneTouchPhase.Ended && rect.Contains(new UnityEngine.Vector2(touch.position.x / UnityEngine.Screen.width, touch.position.y / UnityEngine.Screen.height));
        }
        return false;
    }
    /// <summary>
    /// Hotkeys are polled even while the menu is hidden, so Initialize must have run before the
    /// first OnGUI, since hotkeys is assigned only there.
    /// </summary>
    private void OnGUI() {
        if (!needUseDebugMenu) {
            return;
        }
        hotkeys.OnGUI();
        if (isEnabled) {
            DrawMenu(ActiveMenu);
        }
    }
    /// <summary>
    /// Only sets a flag; Update performs the actual close.
    /// </summary>
    private void RequestClose() {
        wantToBeDisabled = true;
    }
    /// <summary>
    /// System.Type entries contribute their static members and any other entry contributes both its
    /// instance and static members. Hotkeys is built only after registration so that its tree copy
    /// includes every item added here.
    /// </summary>
    public void Initialize(System.Collections.Generic.IEnumerable<object> typesAndObjects) {
        foreach (object typeOrObject in typesAndObjects) {
            System.Type type = typeOrObject as System.Type;
            if (type != null) {
                RegisterClass(type);
            } else {
                RegisterObject(typeOrObject);
            }
        }
        // Handler does not act directly; it stores a closure that Update runs, keeping menu state
        // unchanged while the current GUI event is processed.
        hotkeys = new DebugMenu.Hotkeys(RootMenuItem);
        hotkeys.Pressed += (DebugMenu.MenuItem item) => {
            pendedHotKeyAction = () => {
                // For Category or Enumerator items, a hotkey for the level already shown toggles
                // visibility, and a hotkey for any other level jumps there and shows the menu.
                if (item.ItemType == DebugMenu.MenuItemType.Category || item.ItemType == DebugMenu.MenuItemType.Enumerator) {
                    if (item == ActiveMenu) {
                        isEnabled = !isEnabled;
                    } else {
                        ActiveMenu = item;
                        isEnabled = true;
                    }
                    // Keeps the scene controller in the opposite state to the menu.
                    SceneControl.Instance.enabled = !isEnabled;
                } else {
                    // Actions and toggles run through the same path as a button press, even while
                    // the menu is hidden.
                    ProcessPress(item);
                }
            };
        };
    }
    /// <summary>
    /// Static members only, so no target object is needed and null is passed on.
    /// </summary>
    private void RegisterClass(System.Type type) {
        System.Reflection.MethodInfo[] methods = type.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        RegisterMethods(methods, null);
        System.Reflection.PropertyInfo[] properties = type.GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        RegisterProperties(properties, null);
    }
    /// <summary>
    /// Static methods found here are still bound with a null target in RegisterMethods.
    /// </summary>
    private void RegisterObject(object targetObject) {
        System.Type type = targetObject.GetType();
        System.Reflection.MethodInfo[] methods = type.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        RegisterMethods(methods, targetObject);
        System.Reflection.PropertyInfo[] properties = type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        RegisterProperties(properties, targetObject);
    }
    /// <summary>
    /// Only the first DebugMenuAttribute on a method is used. A void method with no parameters
    /// becomes an Action item, a method taking one string and returning string[] becomes an
    /// Enumerator item, and every other signature is ignored.
    /// </summary>
    private void RegisterMethods(System.Reflection.MethodInfo[] methods, object targetObject) {
        foreach (System.Reflection.MethodInfo method in methods) {
            object[] attributes = method.GetCustomAttributes(typeof(DebugMenuAttribute), true);
            if (attributes.Length > 0) {
                DebugMenuAttribute attribute = attributes[0] as DebugMenuAttribute;
                System.Reflection.ParameterInfo[] parameters = method.GetParameters();
                if (method.ReturnType == typeof(void)) {
                    if (parameters.Length == 0) {
                        // CreateDelegate needs the signature to match ActionMethod exactly; static
                        // methods are bound with a null target.
                        System.Delegate action = System.Delegate.CreateDelegate(typeof(DebugMenu.ActionMethod), method.IsStatic ? null : targetObject, method);
                        DebugMenu.MenuItem category = GetOrCreateCategory(attribute.Category);
                        DebugMenu.MenuItem item = new DebugMenu.MenuItem();
                        item.ItemType = DebugMenu.MenuItemType.Action;
                        item.ItemName = attribute.ReadableName ?? method.Name;
                        item.ItemFunc = action;
                        item.HideOnSelect = attribute.HideOnSelect;
                        category.AddItem(item);
                    }
                } else if (method.ReturnType == typeof(string[]) && parameters.Length == 1 && parameters[0].ParameterType == typeof(string)) {
                    System.Delegate enumeratorFunc = System.Delegate.CreateDelegate(typeof(DebugMenu.EnumeratorMethod), method.IsStatic ? null : targetObject, method);
                    DebugMenu.MenuItem category = GetOrCreateCategory(attribute.Category);
                    DebugMenu.MenuItem item = new DebugMenu.MenuItem();
                    item.ItemType = DebugMenu.MenuItemType.Enumerator;
                    item.ItemName = attribute.ReadableName ?? method.Name;
                    item.ItemFunc = enumeratorFunc;
                    category.AddItem(item);
                }
            }
        }
    }
    /// <summary>
    /// Only bool properties are registered, as Toggle items; ItemObject is null for static
    /// properties.
    /// </summary>
    private void RegisterProperties(System.Reflection.PropertyInfo[] properties, object targetObject) {
        foreach (System.Reflection.PropertyInfo property in properties) {
            object[] attributes = property.GetCustomAttributes(typeof(DebugMenuAttribute), true);
            if (attributes.Length > 0) {
                DebugMenuAttribute attribute = attributes[0] as DebugMenuAttribute;
                if (property.PropertyType == typeof(bool)) {
                    DebugMenu.MenuItem category = GetOrCreateCategory(attribute.Category);
                    DebugMenu.MenuItem item = new DebugMenu.MenuItem();
                    item.ItemType = DebugMenu.MenuItemType.Toggle;
                    item.ItemName = attribute.ReadableName ?? property.Name;
                    item.ItemProperty = property;
                    item.ItemObject = targetObject;
                    item.HideOnSelect = attribute.HideOnSelect;
                    category.AddItem(item);
                }
            }
        }
    }
    /// <summary>
    /// Splits the attribute's category on '/', e.g. "Cheats/Money" gives the chain Debug Menu &gt;
    /// Cheats &gt; Money, creating any missing level.
    /// </summary>
    private DebugMenu.MenuItem GetOrCreateCategory(string category) {
        return GetOrCreateCategoryBranch(RootMenuItem, category.Split(new char[]{'/'}), 0);
    }
    /// <summary>
    /// Walks one path segment per call from startIndex; an existing child is reused, otherwise a
    /// Category child is created and the walk continues below it.
    /// </summary>
    private DebugMenu.MenuItem GetOrCreateCategoryBranch(DebugMenu.MenuItem menu, string[] categoryChain, int startIndex) {
        string name = categoryChain[startIndex];
        foreach (DebugMenu.MenuItem subItem in menu.SubMenuItems) {
            // Matching is by name only, so the first child with that name is reused whatever its
            // ItemType.
            if (subItem.ItemName == name) {
                if (startIndex == categoryChain.Length - 1) {
                    return subItem;
                }
                return GetOrCreateCategoryBranch(subItem, categoryChain, startIndex + 1);
            }
        }
        // No child matched, so this segment and, through the recursion, every later one are
        // created fresh.
        DebugMenu.MenuItem newItem = new DebugMenu.MenuItem();
        newItem.ItemName = name;
        newItem.ItemType = DebugMenu.MenuItemType.Category;
        menu.AddItem(newItem);
        if (startIndex < categoryChain.Length - 1) {
            return GetOrCreateCategoryBranch(newItem, categoryChain, startIndex + 1);
        }
        return newItem;
    }
    /// <summary>
    /// Title joins ancestor names with " &gt; ", e.g. "Debug Menu &gt; Cheats &gt; Money". The
    /// three button styles are rebuilt on every call from the current skin and FONT_SIZE.
    /// </summary>
    private void DrawMenu(DebugMenu.MenuItem rootItem) {
        string title = rootItem.ItemName;
        for (DebugMenu.MenuItem parent = rootItem.Parent; parent != null; parent = parent.Parent) {
            title = parent.ItemName + " > " + title;
        }
        UnityEngine.GUI.Box(new UnityEngine.Rect(0f, 0f, UnityEngine.Screen.width * 0.5f, UnityEngine.Screen.height), title);
        UnityEngine.GUI.skin = skin;
        buttonStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.button){normal = new UnityEngine.GUIStyleState(){background = UnityEngine.GUI.skin.button.normal.background, textColor = UnityEngine.Color.white}, fontSize = FONT_SIZE, alignment = UnityEngine.TextAnchor.MiddleCenter};
        navButtonStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.button){normal = new UnityEngine.GUIStyleState(){background = UnityEngine.GUI.skin.button.normal.background, textColor = UnityEngine.Color.white}, fontStyle = UnityEngine.FontStyle.Bold, fontSize = FONT_SIZE, alignment = UnityEngine.TextAnchor.MiddleCenter};
        enumButtonStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.button){normal = new UnityEngine.GUIStyleState(){background = UnityEngine.GUI.skin.button.normal.background, textColor = UnityEngine.Color.white}, fontStyle = UnityEngine.FontStyle.Bold, fontSize = FONT_SIZE, alignment = UnityEngine.TextAnchor.MiddleLeft};
        if (rootItem.ItemType == DebugMenu.MenuItemType.Enumerator) {
            DrawEnumerator(rootItem);
        } else {
            DrawSubMenu(rootItem);
        }
    }
    /// <summary>
    /// Category and Enumerator presses only change the active level. Action and Toggle presses run
    /// at once and, if HideOnSelect is set, request a close.
    /// </summary>
    private void ProcessPress(DebugMenu.MenuItem menuItem) {
        switch (menuItem.ItemType) {
        case DebugMenu.MenuItemType.Category:
            ActiveMenu = menuItem;
            break;
        case DebugMenu.MenuItemType.Action:
            // ActionMethod takes no arguments, so an empty argument array is passed.
            menuItem.ItemFunc.DynamicInvoke(new object[0]);
            if (menuItem.HideOnSelect) {
                RequestClose();
            }
            break;
        case DebugMenu.MenuItemType.Toggle:
            // Reads the current bool by reflection and writes back its negation.
            bool value = (bool)menuItem.ItemProperty.GetValue(menuItem.ItemObject, null);
            menuItem.ItemProperty.SetValue(menuItem.ItemObject, !value, null);
            if (menuItem.HideOnSelect) {
                RequestClose();
            }
            break;
        case DebugMenu.MenuItemType.Enumerator:
            ActiveMenu = menuItem;
            break;
        default:
            break;
        }
    }
    /// <summary>
    /// Lays out one row per child: a named button, plus a hotkey suffix when one is bound, and a
    /// right-hand marker showing the item type or, for toggles, the current ON/OFF state.
    /// </summary>
    private void DrawSubMenu(DebugMenu.MenuItem rootItem) {
        // Row height is 6% of screen height on phones and 5% elsewhere, e.g. 64.8 or 54 px at 1080
        // px.
        float rowHeight = Utilities.isDevicePhone() ? UnityEngine.Screen.height * 0.06f : UnityEngine.Screen.height * 0.05f;
        float buttonWidth = UnityEngine.Screen.width * 0.35f;
        float labelWidth = UnityEngine.Screen.width * 0.1f;
        UnityEngine.GUILayout.BeginHorizontal(new UnityEngine.GUILayoutOption[0]);
        // Empty row that reserves space below the box title.
        UnityEngine.GUILayout.Label(string.Empty, new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight)});
        UnityEngine.GUILayout.EndHorizontal();
        scrollPosition = UnityEngine.GUILayout.BeginScrollView(scrollPosition, new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinWidth(UnityEngine.Screen.width * 0.5f), UnityEngine.GUILayout.MinHeight(UnityEngine.Screen.height - rowHeight - 0.05f)});
        // The root has no parent, so the back row is drawn only below it.
        if (rootItem != RootMenuItem) {
            UnityEngine.GUILayout.BeginHorizontal(new UnityEngine.GUILayoutOption[0]);
            if (UnityEngine.GUILayout.Button("<<<<<<<<<<<<<<<", navButtonStyle, new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight), UnityEngine.GUILayout.MinWidth(buttonWidth)})) {
                ActiveMenu = rootItem.Parent;
            }
            UnityEngine.GUILayout.Label("<<<", new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight), UnityEngine.GUILayout.MinWidth(labelWidth)});
            UnityEngine.GUILayout.EndHorizontal();
        }
        foreach (DebugMenu.MenuItem item in rootItem.SubMenuItems) {
            UnityEngine.GUILayout.BeginHorizontal(new UnityEngine.GUILayoutOption[0]);
            string caption = item.ItemName;
            // Lookup uses the cached full path, e.g. "Debug Menu/Cheats/God Mode [F1]" when F1 is
            // bound.
            UnityEngine.KeyCode key = hotkeys.GetPathKey(item.GetFullName());
            if (key != UnityEngine.KeyCode.None) {
                caption = string.Format("{0} [{1}]", caption, key);
            }
            // buttonStyle is shared, so its text colour is reset for every row to that item's
            // hotkey-derived colour.
            buttonStyle.normal.textColor = item.color;
            if (UnityEngine.GUILayout.Button(caption, buttonStyle, new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight), UnityEngine.GUILayout.MinWidth(buttonWidth)})) {
                ProcessPress(item);
            }
            switch (item.ItemType) {
            case DebugMenu.MenuItemType.Category:
                UnityEngine.GUILayout.Label(">>>", new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight), UnityEngine.GUILayout.MinWidth(labelWidth)});
                break;
            case DebugMenu.MenuItemType.Action:
                UnityEngine.GUILayout.Label(string.Empty, new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight), UnityEngine.GUILayout.MinWidth(labelWidth)});
                break;
            case DebugMenu.MenuItemType.Toggle:
                string state = (bool)item.ItemProperty.GetValue(item.ItemObject, null) ? "ON" : "OFF";
                UnityEngine.GUILayout.Label(state, new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight), UnityEngine.GUILayout.MinWidth(labelWidth)});
                break;
            case DebugMenu.MenuItemType.Enumerator:
                UnityEngine.GUILayout.Label(">>>", new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight), UnityEngine.GUILayout.MinWidth(labelWidth)});
                break;
            default:
                UnityEngine.GUILayout.Label("-", new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight), UnityEngine.GUILayout.MinWidth(labelWidth)});
                break;
            }
            UnityEngine.GUILayout.EndHorizontal();
        }
        UnityEngine.GUILayout.EndScrollView();
    }
    /// <summary>
    /// Draws a back row and then one button per option string. The option list is requested again
    /// on every GUI pass, so it can change while the level is shown.
    /// </summary>
    private void DrawEnumerator(DebugMenu.MenuItem enumerator) {
        float rowHeight = Utilities.isDevicePhone() ? UnityEngine.Screen.height * 0.06f : UnityEngine.Screen.height * 0.05f;
        float buttonWidth = UnityEngine.Screen.width * 0.35f;
        float labelWidth = UnityEngine.Screen.width * 0.1f;
        UnityEngine.GUILayout.BeginHorizontal(new UnityEngine.GUILayoutOption[0]);
        UnityEngine.GUILayout.Label(string.Empty, new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight)});
        UnityEngine.GUILayout.EndHorizontal();
        scrollPosition = UnityEngine.GUILayout.BeginScrollView(scrollPosition, new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinWidth(UnityEngine.Screen.width * 0.5f), UnityEngine.GUILayout.MinHeight(UnityEngine.Screen.height - rowHeight - 0.05f)});
        UnityEngine.GUILayout.BeginHorizontal(new UnityEngine.GUILayoutOption[0]);
        if (UnityEngine.GUILayout.Button("<<<<<<<<<<<<<<<", navButtonStyle, new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight), UnityEngine.GUILayout.MinWidth(buttonWidth)})) {
            ActiveMenu = enumerator.Parent;
        }
        UnityEngine.GUILayout.Label("<<<", new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight), UnityEngine.GUILayout.MinWidth(labelWidth)});
        UnityEngine.GUILayout.EndHorizontal();
        // Calling with an empty string asks the method for its current options.
        string[] values = (string[])enumerator.ItemFunc.DynamicInvoke(new object[]{string.Empty});
        foreach (string value in values) {
            UnityEngine.GUILayout.BeginHorizontal(new UnityEngine.GUILayoutOption[0]);
            enumButtonStyle.normal.textColor = enumerator.color;
            if (UnityEngine.GUILayout.Button(value, enumButtonStyle, new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight), UnityEngine.GUILayout.MinWidth(buttonWidth)})) {
                // Passes the chosen option back to the same method; its returned array is ignored
                // here.
                enumerator.ItemFunc.DynamicInvoke(new object[]{value});
                if (enumerator.HideOnSelect) {
                    RequestClose();
                }
            }
            UnityEngine.GUILayout.Label("-", new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.MinHeight(rowHeight), UnityEngine.GUILayout.MinWidth(labelWidth)});
            UnityEngine.GUILayout.EndHorizontal();
        }
        UnityEngine.GUILayout.EndScrollView();
    }
    /// <summary>
    /// Delegate shape required for Action items; CreateDelegate fails for methods that do not match
    /// it.
    /// </summary>
    private delegate void ActionMethod();
    
    /// <summary>
    /// Delegate shape required for Enumerator items: one string in, the option list out.
    /// </summary>
    private delegate string[] EnumeratorMethod(string s);
    
    /// <summary>
    /// Holds one HotKey per menu node, keyed by full path, with the bound key and colour loaded
    /// from JSON. It maps key-down events back to menu items and supplies each item's display
    /// colour.
    /// </summary>
    private class Hotkeys {
        private const string FILE_NAME = "hotkeys.json";
        /// <summary>
        /// Complete list built from the menu tree; loaded entries only update members of this list.
        /// </summary>
        private System.Collections.Generic.List<DebugMenu.Hotkeys.HotKey> hotkeys;
        /// <summary>
        /// Only keys other than None are entered; if two paths share a key, the one visited later
        /// wins.
        /// </summary>
        private System.Collections.Generic.Dictionary<UnityEngine.KeyCode, DebugMenu.Hotkeys.HotKey> keyMap;
        private System.Collections.Generic.Dictionary<string, DebugMenu.Hotkeys.HotKey> pathMap;
        /// <summary>
        /// Order matters: the tree list is built first, then bundled defaults are merged, then the
        /// device file overrides them. The merged list is written back, or written fresh when no
        /// file exists, and only then are the lookup maps and item colours filled.
        /// </summary>
        public Hotkeys(DebugMenu.MenuItem menuRoot) {
            hotkeys = new System.Collections.Generic.List<DebugMenu.Hotkeys.HotKey>();
            FillHotkeysR(null, menuRoot);
            System.Collections.Generic.List<DebugMenu.Hotkeys.HotKey> loaded;
            // The resource name is the file name without ".json".
            UnityEngine.TextAsset asset = CGResourceLoader.Load(System.IO.Path.GetFileNameWithoutExtension(FILE_NAME)) as UnityEngine.TextAsset;
            if (asset != null && TryLoad(asset.text, out loaded)) {
                Merge(loaded);
            }
            // After a successful merge the file is rewritten, so paths for menu items added since
            // it was saved appear in it; a file that fails to parse is left untouched.
            if (System.IO.File.Exists(CustomFilePath)) {
                if (TryLoad(System.IO.File.ReadAllText(CustomFilePath), out loaded)) {
                    Merge(loaded);
                    SaveCustom();
                }
            } else {
                SaveCustom();
            }
            keyMap = new System.Collections.Generic.Dictionary<UnityEngine.KeyCode, DebugMenu.Hotkeys.HotKey>();
            pathMap = new System.Collections.Generic.Dictionary<string, DebugMenu.Hotkeys.HotKey>();
            FillMapR(menuRoot);
        }
        public event System.Action<DebugMenu.MenuItem> Pressed;
        /// <summary>
        /// Returns KeyCode.None for paths with no bound key.
        /// </summary>
        public UnityEngine.KeyCode GetPathKey(string path) {
            DebugMenu.Hotkeys.HotKey hotKey;
            pathMap.TryGetValue(path, out hotKey);
            return hotKey != null ? hotKey.key : UnityEngine.KeyCode.None;
        }
        /// <summary>
        /// Only KeyDown events whose key is mapped raise Pressed, with the bound MenuItem.
        /// </summary>
        public void OnGUI() {
            DebugMenu.Hotkeys.HotKey hotKey;
            if (UnityEngine.Event.current.type == UnityEngine.EventType.KeyDown && keyMap.TryGetValue(UnityEngine.Event.current.keyCode, out hotKey)) {
                ActionExtension.Fire<DebugMenu.MenuItem>(Pressed, hotKey.item);
            }
        }
        private string DefaultFilePath {
            get {
                return System.IO.Path.Combine(string.Empty, FILE_NAME);
            }
        }
        private string CustomFilePath {
            get {
                return System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, FILE_NAME);
            }
        }
        /// <summary>
        /// Expects a JSON array of objects. Entries missing "path" or "key" are skipped and unknown
        /// key names become KeyCode.None. Any exception, such as a non-array root or a non-object
        /// entry, is reported and returns false, discarding the whole file.
        /// </summary>
        private bool TryLoad(string jsonText, out System.Collections.Generic.List<DebugMenu.Hotkeys.HotKey> result) {
            try {
                System.Collections.Generic.List<DebugMenu.Hotkeys.HotKey> keys = new System.Collections.Generic.List<DebugMenu.Hotkeys.HotKey>();
                System.Collections.Generic.List<object> entries = MiniJSON.Json.Deserialize(jsonText) as System.Collections.Generic.List<object>;
                foreach (System.Collections.Generic.Dictionary<string, object> entry in entries) {
                    string path, keyName;
                    if (DictionaryStringObjectExtensions.TryGetStringValue(entry, "path", out path) && DictionaryStringObjectExtensions.TryGetStringValue(entry, "key", out keyName)) {
                        UnityEngine.KeyCode key = StringConverter.TryToEnum<UnityEngine.KeyCode>(keyName, UnityEngine.KeyCode.None);
                        DebugMenu.Hotkeys.HotKey hotKey = new DebugMenu.Hotkeys.HotKey(){key = key, path = path};
                        string colorText;
                        if (DictionaryStringObjectExtensions.TryGetStringValue(entry, "color", out colorText)) {
                            hotKey.color = parseColor(colorText);
                        }
                        keys.Add(hotKey);
                    }
                }
                result = keys;
                return true;
            } catch (System.Exception ex) {
                LogMonitor.ReportError(ex, true);
            }
            result = null;
            return false;
        }
        private void SaveCustom() {
            System.Collections.Generic.List<object> entries = new System.Collections.Generic.List<object>();
            foreach (DebugMenu.Hotkeys.HotKey hotKey in hotkeys) {
                System.Collections.Generic.Dictionary<string, object> entry = new System.Collections.Generic.Dictionary<string, object>(){{ "key", hotKey.key }, { "path", hotKey.path }};
                // A colour set by parseColor has alpha 1 while the default colour has alpha 0, so
                // only colours that were set are written.
                if (hotKey.color.a == 1f) {
                    entry["color"] = ToString(hotKey.color);
                }
                entries.Add(entry);
            }
            System.IO.File.WriteAllText(CustomFilePath, JsonHelper.FormatJsonString(MiniJSON.Json.Serialize(entries), "\t"));
        }
        /// <summary>
        /// Binds keys only for paths that have a HotKey, then sets the item's display colour,
        /// inherited from the nearest ancestor with a colour, or white.
        /// </summary>
        private void FillMapR(DebugMenu.MenuItem menu) {
            string fullName = menu.GetFullName();
            DebugMenu.Hotkeys.HotKey hotKey = Find(fullName);
            if (hotKey != null) {
                if (hotKey.key != UnityEngine.KeyCode.None) {
                    keyMap[hotKey.key] = hotKey;
                    pathMap[hotKey.path] = hotKey;
                }
                menu.color = hotKey.resultColor;
            }
            foreach (DebugMenu.MenuItem child in menu.SubMenuItems) {
                FillMapR(child);
            }
        }
        /// <summary>
        /// Depth-first walk that records each node's parent HotKey, which resultColor later uses
        /// for colour inheritance.
        /// </summary>
        private void FillHotkeysR(DebugMenu.Hotkeys.HotKey parent, DebugMenu.MenuItem menu) {
            DebugMenu.Hotkeys.HotKey hotKey = new DebugMenu.Hotkeys.HotKey(){path = menu.GetFullName(), item = menu, parent = parent};
            hotkeys.Add(hotKey);
            foreach (DebugMenu.MenuItem child in menu.SubMenuItems) {
                FillHotkeysR(hotKey, child);
            }
        }
        /// <summary>
        /// Entries whose path matches no current menu item are dropped.
        /// </summary>
        private void Merge(System.Collections.Generic.List<DebugMenu.Hotkeys.HotKey> fromKeys) {
            foreach (DebugMenu.Hotkeys.HotKey from in fromKeys) {
                DebugMenu.Hotkeys.HotKey existing = Find(from.path);
                if (existing != null) {
                    // The key is always overwritten, so a loaded entry with an unknown key name
                    // clears an earlier binding to None.
                    existing.key = from.key;
                    // Only a set colour replaces the existing one; an absent or unparsable colour
                    // leaves it unchanged.
                    if (from.color != default(UnityEngine.Color)) {
                        existing.color = from.color;
                    }
                }
            }
        }
        private DebugMenu.Hotkeys.HotKey Find(string path) {
            return hotkeys.Find((DebugMenu.Hotkeys.HotKey hk) => hk.path == path);
        }
        /// <summary>
        /// Packs RGB into 24 bits and writes hex without leading zeros, e.g. (1, 0.5, 0) gives
        /// 255&lt;&lt;16 | 127&lt;&lt;8 | 0 = "FF7F00"; alpha is not stored.
        /// </summary>
        private static string ToString(UnityEngine.Color color) {
            return ((int)(color.r * 255f) << 16 | (int)(color.g * 255f) << 8 | (int)(color.b * 255f)).ToString("X");
        }
        /// <summary>
        /// Reads hex RGB, e.g. "FF7F00" gives (1, 127/255, 0) with alpha 1. Empty or non-hex text
        /// returns the default colour, which Merge and resultColor treat as unset.
        /// </summary>
        private static UnityEngine.Color parseColor(string s) {
            uint value;
            if (string.IsNullOrEmpty(s) || !uint.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out value)) {
                return default(UnityEngine.Color);
            }
            return new UnityEngine.Color((value >> 16 & 255u) / 255f, (value >> 8 & 255u) / 255f, (value & 255u) / 255f);
        }
        private class HotKey {
            public UnityEngine.KeyCode key;
            public string path;
            public UnityEngine.Color color;
            public DebugMenu.MenuItem item;
            public DebugMenu.Hotkeys.HotKey parent;
            public HotKey() {
            }
            /// <summary>
            /// Own colour if set, otherwise the parent's resolved colour, ending at white for the
            /// root.
            /// </summary>
            public UnityEngine.Color resultColor {
                get {
                    return color != default(UnityEngine.Color) ? color : parent != null ? parent.resultColor : UnityEngine.Color.white;
                }
            }
        }
    }
    /// <summary>
    /// One node of the menu tree. ItemFunc, ItemProperty and ItemObject are filled according to
    /// ItemType, and Parent is set by AddItem.
    /// </summary>
    internal class MenuItem {
        /// <summary>
        /// Cached on first call for non-root items, so a later rename or reparenting does not
        /// change the result.
        /// </summary>
        private string fullName;
        public MenuItem() {
            SubMenuItems = new System.Collections.Generic.List<DebugMenu.MenuItem>();
            color = UnityEngine.Color.white;
        }
        public DebugMenu.MenuItemType ItemType {
            get;
            set;
        }
        public string ItemName {
            get;
            set;
        }
        public System.Delegate ItemFunc {
            get;
            set;
        }
        public System.Reflection.PropertyInfo ItemProperty {
            get;
            set;
        }
        public object ItemObject {
            get;
            set;
        }
        public bool HideOnSelect {
            get;
            set;
        }
        public DebugMenu.MenuItem Parent {
            get;
            set;
        }
        public System.Collections.Generic.List<DebugMenu.MenuItem> SubMenuItems {
            get;
            set;
        }
        public UnityEngine.Color color {
            get;
            set;
        }
        /// <summary>
        /// Slash-joined names from the root down, e.g. "Debug Menu/Cheats/Money"; these strings are
        /// the paths stored in the hotkeys JSON.
        /// </summary>
        public string GetFullName() {
            if (Parent != null) {
                if (fullName == null) {
                    fullName = Parent.GetFullName() + "/" + ItemName;
                }
                return fullName;
            }
            return ItemName;
        }
        /// <summary>
        /// The only place Parent is set, so items must be attached through this method for back
        /// navigation, titles and full names to work.
        /// </summary>
        public void AddItem(DebugMenu.MenuItem item) {
            SubMenuItems.Add(item);
            item.Parent = this;
        }
    }
    /// <summary>
    /// ItemType decides what a press does: Category and Enumerator items open a level, while Action
    /// and Toggle items run at once.
    /// </summary>
    internal enum MenuItemType : int {
        Category = 0,
        Action = 1,
        Toggle = 2,
        Switch = 3,
        Enumerator = 4,
    }
}
