// The scenes of the build, which the engine would load from its scene files: the host builds each
// one's objects in code, by name (shared/notes/start-and-jobs.md sections 1.1 and 1.2), and then
// fills the components' null serialized references with placeholders (Placeholders.cs). The
// stand-in runs Awake/OnEnable only after Build returns, as the engine does after a scene loads.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Scenes
{
    // Build order: the index is the scene's buildIndex. The first scene's name is not in the code.
    public static readonly string[] Names = { "Start", "comix", "Loding_static", "comix2", "Loading", "GameScene" };

    public static void Build(Scene scene)
    {
        switch (scene.name)
        {
            case "Start":
                // Its camera passes touches to the buttons of the windows it opens (the notification question).
                Fill(MainCamera("Main Camera", typeof(CCMenuControl)));
                Fill(new GameObject("SceneLogic", typeof(SceneLogicStartScene)));
                // The trackers (their prefabs, which it starts and keeps across scenes).
                var trackers = new GameObject("StartTrackersSelector").AddComponent<StartTrackersSelector>();
                trackers.commonTrackers = new[] { typeof(AppsFlyerClient), typeof(ServerTunableTracker) }
                    .Select(t => EngineLoop.BuildPrefab(() => { var go = new GameObject(t.Name, t); Fill(go); return go; })).ToArray();
                Fill(trackers.gameObject);
                break;
            case "comix":
            case "comix2":
                BuildComix(scene.name);
                break;
            case "Loding_static":
                Fill(MainCamera("Main Camera", typeof(StaticSceneAnimation)));
                break;
            case "Loading":
                BuildLoading();
                break;
            case "GameScene":
                BuildGameScene();
                break;
        }
    }

    static void Fill(GameObject root) => Placeholders.FillTree(root);

    static GameObject MainCamera(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.tag = "MainCamera";
        var cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    // A comic: its driver on the main camera, and one frame (the comic's pictures are art).
    static void BuildComix(string name)
    {
        var cam = MainCamera("Main Camera", typeof(ComixShow));
        var frame = new GameObject("frame_01", typeof(ComixPlayAnimations));
        Fill(frame);
        Fill(cam);
    }

    static void BuildLoading()
    {
        var cam = MainCamera("Main Camera");
        var root = new GameObject("LoadScene");
        // The loading screen's camera is part of it and goes with it (SceneLoading.Disapear): then the game's camera is the main one.
        cam.transform.SetParent(root.transform, false);
        var loading = root.AddComponent<SceneLoading>();
        loading.rootGameObject = root;
        var activator = root.AddComponent<LoadingCameraActivator>();
        Fill(root);
        Fill(cam);
    }

    static void BuildGameScene()
    {
        // The main camera: SceneControl + Camera + CameraController on one object.
        var main = MainCamera("SceneControl", typeof(CameraController));
        int guiLayer = LayerMask.NameToLayer("GUI"), messagesLayer = LayerMask.NameToLayer("messages");
        main.GetComponent<Camera>().depth = 0;
        main.GetComponent<Camera>().cullingMask = ~((1 << guiLayer) | (1 << messagesLayer));
        var control = main.AddComponent<SceneControl>();

        var guiCam = new GameObject("GUICamera");
        var gui = guiCam.AddComponent<Camera>();
        gui.orthographic = true;
        gui.depth = 1;
        gui.clearFlags = CameraClearFlags.Depth;
        gui.cullingMask = 1 << guiLayer;
        guiCam.layer = guiLayer;
        control.guiCamera = gui;
        // The shade behind an open window, over the whole screen: it fades in and out, and a tap on it closes
        // the window (SceneControl.CloseActiveWindow, the close by a tap on the back).
        var shadow = new GameObject("shadowSurfacePlane", typeof(SpriteFadeInOut), typeof(SpriteButton));
        shadow.layer = guiLayer;
        shadow.transform.SetParent(guiCam.transform, false);
        shadow.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 0.1f);
        shadow.GetComponent<SpriteButton>().target = main;
        shadow.GetComponent<SpriteButton>().selector = "CloseActiveWindow";
        control.shadowSurface = shadow;
        // Hidden until a window shows: its fade turns it on, and off again after fading out.
        shadow.GetComponent<SpriteFadeInOut>().switchOffAfterFadeOut = true;
        shadow.SetActive(false);

        var messages = new GameObject("MessagesCamera");
        var mc = messages.AddComponent<Camera>();
        mc.orthographic = true;
        mc.depth = 2;
        mc.clearFlags = CameraClearFlags.Depth;
        mc.cullingMask = 1 << messagesLayer;
        messages.layer = messagesLayer;

        // The HUD sits under the GUI camera; its bars' parents carry GUIAlign.
        var hud = new GameObject("UI", typeof(GUIAlign), typeof(UIController));
        hud.layer = guiLayer;
        var align = hud.GetComponent<GUIAlign>();
        align.alignHorizontal = GUIAlign.AlignH.center;
        align.alignVertical = GUIAlign.AlignV.center;
        hud.transform.SetParent(guiCam.transform, false);
        hud.transform.localPosition = new Vector3(0, 0, 5);
        // The HUD's buttons call SceneControl's methods, as the HUD prefab wires them (the bank's say which money); they
        // sit in a row along the bottom of the screen, out of the way of windows and of the map's popups.
        var ui = hud.GetComponent<UIController>();
        int column = 0;
        foreach (string method in new[] { "ShowBuildDialog", "ShowStorage", "ShowCollections", "ShowTechnologyTree", "ShowSettings", "ShowNews",
                                          "ShowFriends", "ShowWndWOF", "ShowGemStore", "ShowHolidayShop", "ShowBuffsList", "DoSnapShot", "ShowBank:coins", "ShowBank:rubies" })
        {
            string[] call = method.Split(':');
            var button = Placeholders.Button(hud, call.Length > 1 ? call[0] + "_" + call[1] : method);
            button.target = main;
            button.selector = call[0];
            if (call.Length > 1) button.param = call[1];
            button.transform.localPosition = new Vector3(-1.9f + 0.29f * column++, -1.05f, 0);
            if (method == "ShowBuildDialog") ui.buildButton = button;
            if (method == "ShowSettings") ui.settingsButton = button.gameObject;
            if (method == "ShowStorage") ui.btnStorageTransform = button.transform;
            if (method == "ShowCollections") ui.btnCollectionTransform = button.transform;
        }
        // The bottom bar that the hide-bottom button slides off screen (UIController.hideBottomElements): the row above.
        var bottomBar = new GameObject("bottomBar", typeof(GUIAlign));
        bottomBar.layer = guiLayer;
        bottomBar.transform.SetParent(hud.transform, false);
        bottomBar.GetComponent<GUIAlign>().alignHorizontal = GUIAlign.AlignH.other;
        bottomBar.GetComponent<GUIAlign>().alignVertical = GUIAlign.AlignV.other;
        bottomBar.GetComponent<GUIAlign>().hideVectorInPixels = new Vector2(0, -150);
        foreach (var button in hud.GetComponentsInChildren<SpriteButton>(true)) button.transform.SetParent(bottomBar.transform, false);
        ui.hideBottomElements = new[] { bottomBar.GetComponent<GUIAlign>() };
        // The map's switches, in a column left of the action icons (at the right edge): edit mode, edit roads and show grid (hide buildings) on a panel
        // of their own (cinema mode hides it), the hide-bottom button and the camera's zoom presets.
        var switches = new GameObject("editPanel");
        switches.layer = guiLayer;
        switches.transform.SetParent(hud.transform, false);
        int row = 0;
        foreach (string method in new[] { "EnableDisableEditMode", "EnableDisableEditRoadsMode", "HideShowBuildings", "HideShowBottomInterface", "ZoomPreset" })
        {
            var button = Placeholders.Button(row < 3 ? switches : hud, method);
            button.target = method == "ZoomPreset" ? main : hud;
            button.selector = method;
            button.transform.localPosition = new Vector3(1.6f, -0.75f + 0.25f * row++, 0);
            if (method == "EnableDisableEditMode") ui.editButton = button.gameObject.AddComponent<FlipSpriteSwitch>();
            if (method == "EnableDisableEditRoadsMode") ui.editRoadsButton = button.gameObject.AddComponent<FlipSpriteSwitch>();
            if (method == "HideShowBuildings") ui.showGridButton = button.gameObject.AddComponent<FlipSpriteSwitch>();
            if (method == "HideShowBottomInterface") ui.btnHideBottom = button.gameObject;
        }

        var tutorial = new GameObject("Tutorial", typeof(Tutorial));
        control.tutorial = tutorial.GetComponent<Tutorial>();

        var managers = new GameObject("Managers");
        foreach (var t in new[] { typeof(AqBuildingsManager), typeof(AqHumansManager), typeof(CharactersPrefabs),
                                  typeof(TileLayerBuildingsColors), typeof(AqBuildingHighlighter), typeof(AqBaloonsManager),
                                  typeof(DailyBonusLoader) })
            new GameObject(t.Name, t).transform.SetParent(managers.transform, false);
        // The effects pool (TextFlowUp asks it for an effect without a check). The art is missing: the gem stones' glow, which
        // their icons take unchecked, is a blank particle effect; so is a found gem's flight to the storage (a blank icon).
        var effects = new GameObject("EffectsManager", typeof(EffectsManager));
        effects.transform.SetParent(managers.transform, false);
        effects.GetComponent<EffectsManager>().effectPrefabs = new[] { EffectsManager.EffectTypes.GemPassive, EffectsManager.EffectTypes.GemInfinite }
            .Select(type => (EffectsManager.BaseEffect)EngineLoop.BuildPrefab(() =>
            {
                var glow = new GameObject(type.ToString(), typeof(ParticlesEffect));
                glow.GetComponent<ParticlesEffect>().effectType = type;
                return glow;
            }).GetComponent<ParticlesEffect>())
            .Append(EngineLoop.BuildPrefab(() =>
            {
                var flight = new GameObject("ResourceFlyTrail", typeof(ResourceFlyEffect));
                Fill(flight);
                return flight;
            }).GetComponent<ResourceFlyEffect>()).ToArray();
        // The residents that the humans layer spawns are scene data (AqHumansManager's registry): one prefab.
        managers.GetComponentInChildren<AqHumansManager>().HumansRegistry.Add(new AqHumanRegistryEntry { Name = "Resident", Prefab = Resident() });
        // The building prefabs (AqBuildingsManager's registry), by the config's names: blank art, a footprint of 2 x 2.
        var registry = new System.Collections.Generic.List<AqBuildingRegistryEntry>();
        foreach (string name in new[] { "farm", "residential_house_1", "Residence", "Fishery", "Tree", "Cafe", "fountain", "factory" })
            registry.Add(new AqBuildingRegistryEntry { OldName = name, BuildingPrefab = Building(name) });
        // The holiday shop's decorations, by its list (HolidayEvent.shopItems).
        foreach (var item in HolidayEvent.shopItems) registry.Add(new AqBuildingRegistryEntry { OldName = item.decorName, BuildingPrefab = Building(item.decorName) });
        foreach (string name in new[] { "quest_house2", "flower_1", "garbage_1", "quest_house23", "quest_house22", "quest_house12", "quest_house24" })
            registry.Add(new AqBuildingRegistryEntry { OldName = name, BuildingPrefab = Building(name) });
        SetField(managers.GetComponentInChildren<AqBuildingsManager>(), "buildingsRegistry", registry);
        // The HUD's daily bonus icon, above the row's right end: its tap shows the bonus (DailyBonusLoader.ShowDailyBonus).
        var dailyBonus = Placeholders.Button(hud, "ShowDailyBonus");
        dailyBonus.gameObject.AddComponent<GUIDailyBonusIcon>();
        dailyBonus.target = managers.GetComponentInChildren<DailyBonusLoader>().gameObject;
        dailyBonus.selector = "ShowDailyBonus";
        dailyBonus.transform.localPosition = new Vector3(1.87f, -0.8f, 0);
        // The cloud save button, at the top right: it saves to the cloud on its release (GUISaveProgress, on the button's object).
        var saveProgress = Placeholders.Button(hud, "GUISaveProgress");
        saveProgress.gameObject.AddComponent<GUISaveProgress>();
        saveProgress.transform.localPosition = new Vector3(1.87f, 1f, 0);
        var map = new GameObject("Map", typeof(AqGameMap), typeof(FloorObjects));
        // The push messages' receiver, which the device's push service tells its registration (CloudMessaging.RegisterDevice).
        new GameObject("CloudMessaging", typeof(CloudMessaging));

        var camCtl = main.GetComponent<CameraController>();
        // A drag moves the camera by each frame's step at once: Move restarts its tween every frame, and iTween's first
        // frame of a tween applies its start, so any time above 0 would hold the camera still (and give the coast nothing).
        camCtl.moveDuration = 0f;
        // The zoom presets fit the world's bounds: the widest (7) shows them whole across (7 x 2 x 16/9 = 24.9), the
        // one the game starts at (6.25) the whole map's height.
        camCtl.zoomPresetValuesPhone = new System.Collections.Generic.List<float> { 4f, 6.25f, 7f };
        camCtl.zoomPresetValuesTab = new System.Collections.Generic.List<float> { 4f, 6.25f, 7f };
        // The world's bounds, which the camera keeps to: the 100 x 100 map (AqGameMap) spans about 24 x 12 world units about
        // the origin; the water around it takes the rest.
        var worldBounds = new GameObject("GameWorldBounds").AddComponent<BoxCollider>();
        worldBounds.size = new Vector3(25f, 14f, 1f);
        SetField(camCtl, "mGameWorldBoundsCollider", worldBounds);

        Fill(main);
        // The long tap's animation plays one clip of half a second (the code's own length when there is none).
        var longTap = control.longTapPrefab.GetComponent<Animation>();
        longTap.clip = new AnimationClip { name = "longTap", length = 0.5f };
        longTap.AddClip(longTap.clip, longTap.clip.name);
        Fill(guiCam);
        // The quest list runs down the left side below the top bar; its rows fill it from the top.
        hud.GetComponent<UIController>().guiQuestsScroll.transform.localPosition = new Vector3(0, -0.6f, 0);
        // The code places the UFO's and the laboratory's rows (their buttons) as it places the quest rows: they sit where a row's button does in its row.
        GUIQuests quests = ui.guiQuestsScroll;
        var specialRows = new GameObject("specialRows") { layer = guiLayer };
        specialRows.transform.SetParent(quests.transform, false);
        specialRows.transform.localPosition = quests.clonedItem.GetComponent<GUIQuestInfo>().regularQuestBack.transform.localPosition;
        quests.ufoQuestsButton.transform.SetParent(specialRows.transform, false);
        quests.labQuestsButton.transform.SetParent(specialRows.transform, false);
        // The action icons (offers, the holiday shop) stack down the right side from below the top bar.
        ui.actionsIcons.transform.localPosition = new Vector3(1.9f, 0.55f, 0);
        // The HUD waits inactive: it reads the DataCore in Awake, which the rules class creates and then shows it.
        hud.SetActive(false);
        Fill(messages);
        Fill(tutorial);
        Fill(managers);
        // The balloon prefab animates with an Animator on its own object (AqBaloon.Awake gets it).
        managers.GetComponentInChildren<AqBaloonsManager>().BaloonPrefab.gameObject.AddComponent<Animator>();
        Fill(map);
    }

    // A resident (a human, so it can carry quests): one blank frame a direction (the art is missing) and an even walking speed.
    static GameObject Resident() => EngineLoop.BuildPrefab(() =>
    {
        var go = new GameObject("Resident", typeof(SpriteRenderer), typeof(AqHuman));
        var human = go.GetComponent<AqHuman>();
        var frames = new[] { Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f)) };
        SetField(human, "mAnimationSpritesUp", frames);
        SetField(human, "mAnimationSpritesDown", frames);
        human.SharedData = AqHumanSharedData.Create();
        SetField(human.SharedData, "mVelocityMultiplierCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1)));
        SetField(human.SharedData, "mAqHumanType", AqHumanTypeEnum.HumanFlag);
        Fill(go);
        return go;
    });

    // A building: one blank sprite, an animator, its footprint and the bounds of its art.
    static GameObject Building(string name) => EngineLoop.BuildPrefab(() =>
    {
        var go = new GameObject(name, typeof(SpriteRenderer), typeof(Animator), typeof(AqBuilding));
        go.GetComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        var building = go.GetComponent<AqBuilding>();
        building.Size = new Vector2dInt(2, 2);
        SetField(building, "mSharedData", AqBuildingSharedData.Create());
        building.SharedData.VisualBounds.Add(new Bounds(Vector3.zero, Vector3.one));
        Fill(go);
        return go;
    });

    // A serialized private field, as the prefab file would hold it.
    static void SetField(object target, string name, object value) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}
