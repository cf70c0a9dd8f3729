/*
 * Flies resource icons, or a spawned building or caller-supplied content, from a point in the
 * scene to a UI element, then lets their particle trails fade out. StartEffect turns an amount
 * into a number of flyers and starts the CreateItems coroutine, which picks a start point and
 * spawns the flyers one after another through CreateItem. CreateItem and CreateCustomItem
 * configure an instance from EffectsManager and call Play. Update then moves that instance along a
 * curve that closes on the target, and on arrival fires its callback and finishes. The static
 * startCoords table is shared by all callers, and each stored start point is used once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResourceFlyEffect : EffectsManager.BaseEffect
{
    public enum ResourceType
    {
        coin,rubie,ecology,happines,expirience,holiday,product,tool,gem,building,
        custom
    }
    /// <summary>
    /// Start points used when StartEffect receives a null position; CreateItems reads the entry for
    /// the type and resets it to null, so a stored point serves only the next flight of that type.
    /// </summary>
    public static Dictionary<ResourceType, Vector3?> startCoords = new Dictionary<ResourceType, Vector3?>()
    {
        {ResourceType.coin,null},
        {ResourceType.rubie,null},
        {ResourceType.ecology,null},
        {ResourceType.happines,null},
        {ResourceType.expirience,null},
        {ResourceType.holiday,null},
        {ResourceType.product,null},
        {ResourceType.gem,null},
        {ResourceType.building,null},
        {ResourceType.tool,null},
    };
    
    [SerializeField] public tk2dSprite icon;
    private Animation scaleAnim;

    private ResourceType resType;

    // для постройки
    private AqBuilding building;

    /// <summary>
    /// Caller-supplied object that flies in place of the icon; Play keeps the icon hidden while it
    /// is set, and it is destroyed on arrival.
    /// </summary>
    private GameObject content;
    
    private const float DELAY_BETWEEN_ITEMS =  .2F;
    private const float BUILDING_SCALE =  .75F;

    public override EffectsManager.EffectTypes type
    {
        get { return EffectsManager.EffectTypes.ResourceFlyTrail; }
    }

    #region static metods for create items

    public static void StartEffect(Vector3? position ,ResourceType type, int value = 1, string resName = "")
    {
        // Ecology amounts are divided by five before the count thresholds are applied, so 100
        // ecology gives 20 and therefore two flyers.
        if(type == ResourceType.ecology)
            value /= 5;

        int count;

        // For gems the value is not an amount but a GemsData.GemClass, and CreateItems turns it
        // into an icon scale. Otherwise the count comes from thresholds: 10 coins gives one flyer,
        // 30 gives two, 51 gives three, and happiness always gives one.
        if (type == ResourceType.gem)
            count = value;
        else if(value <= 10 || type == ResourceType.happines)
            count = 1;
        else if(value <= 50)
            count = 2;
        else 
            count = 3;

        SceneControl.Instance.StartCoroutine(CreateItems(count,position,type,resName));
    }

    /// <summary>
    /// Spawning waits until Render reports labelsUpdateEnabled, checking again at the end of each
    /// frame.
    /// </summary>
    private static IEnumerator CreateItems(int count,Vector3? position,ResourceType type, string resName = "")
    {
        while (!Render.Instance.labelsUpdateEnabled) {
            yield return new WaitForEndOfFrame();
        }
        if (position == null)
        {
            // Without an explicit position, the stored start point for the type is used. If there
            // is none, the last touch position is converted to world space with the main camera.
            position = startCoords[type] ??
                        Camera.main.ScreenToWorldPoint(SceneControl.Instance.touchPos);

            startCoords[type] = null;
        }
        // A gem spawns a single flyer. timed_3 and immortal_3 scale it to 0.35, timed_2 and
        // immortal_2 to 0.7, and any other class keeps scale 1.
        if (type == ResourceType.gem)
        {
            ResourceFlyEffect rsItem = CreateItem(position.Value, type, resName);
            float scale = 1;
            switch ((GemsData.GemClass) count)
            {
                case GemsData.GemClass.timed_3:
                case GemsData.GemClass.immortal_3:
                    scale = 0.35f;
                    break;
                case GemsData.GemClass.timed_2:
                case GemsData.GemClass.immortal_2:
                    scale = 0.7f;
                    break;
            }
            rsItem.icon.scale = Vector3.one* scale;
            
        }
        else
        {
            for (int i = 0; i < count; i++)
            {
                CreateItem(position.Value , type,resName);
                // The 0.2-second gap between flyers keeps them from overlapping, so three coins
                // take about 0.4 seconds to all leave.
                yield return new WaitForSeconds(DELAY_BETWEEN_ITEMS);
            }
        }
    }
    /// <summary>
    /// When false, Play skips the scale animation; products, tools, gems and buildings fly without
    /// it.
    /// </summary>
    private bool needAnim = true;

    /// <summary>
    /// Создание эффекта полёта иконки ресурса из точки в точку
    /// </summary>
    /// <param name="position">Позиция эффекта в мировых координатах основной камеры</param>
    /// <param name="type">Тип ресурса</param>
    /// <param name="resName">"Название иконки"</param>
    /// <returns>Эффект</returns>
    private static ResourceFlyEffect CreateItem(Vector3 position,ResourceType type,string resName = "")
    {
        // Returns null without spawning if the effects manager, the scene controller or its main
        // UI controller is missing.
        if(EffectsManager.instance == null || SceneControl.Instance == null || SceneControl.Instance.mainUIController == null)
            return null;
        
        var item = EffectsManager.instance.StartEffect(EffectsManager.EffectTypes.ResourceFlyTrail) as ResourceFlyEffect;
        if (item != null)
        {
            // The input position is in main-camera world space and is moved into GUI-camera world
            // space through screen coordinates; z is pinned to -8 for the GUI layer.
            position = SceneControl.Instance.guiCamera.ScreenToWorldPoint(
                Camera.main.WorldToScreenPoint(position));
            
            
            position.z = -8f;
            {
                // удаляем оставшееся здание
                if(item.building != null)
                {
                    // The instance handed back may still carry a building from an earlier flight,
                    // so that building is destroyed before reuse.
                    Destroy(item.building.gameObject);
                    item.building = null;
                }
            }
            item.transform.position = position;
            item.needAnim = true;
            item.resType = type;
            // The colour is reset to white because the building case makes the icon transparent.
            item.icon.color = Color.white;
            switch (type)
            {
                case ResourceType.coin:
                    Render.SwitchSprite(item.icon, "coin");
                    item.target = SceneControl.Instance.mainUIController.coinsBarCoinElement;
                    // The coin bar is forced visible for the flight, and Update hides it again on
                    // arrival; ecology does the same with its bar.
                    SceneControl.Instance.mainUIController.CoinBarHiden = false;
                    break;
                case ResourceType.rubie:
                    Render.SwitchSprite(item.icon, "ruby");
                    item.target = SceneControl.Instance.mainUIController.rubiesBarRubieElement;
                    break;
                case ResourceType.ecology:
                    Render.SwitchSprite(item.icon, "ecology");
                    item.target = SceneControl.Instance.mainUIController.ecologyBarEcologyElement;
                    SceneControl.Instance.mainUIController.EcoBarHiden = false;
                    break;
                case ResourceType.happines:
                    Render.SwitchSprite(item.icon, "joy4");
                    item.target = SceneControl.Instance.mainUIController.happinessBarSmileElement;
                    break;
                case ResourceType.expirience:
                    Render.SwitchSprite(item.icon, "xp");
                    item.target = SceneControl.Instance.mainUIController.expirienceBarExpElement;
                    break;
                case ResourceType.holiday:
                    Render.SwitchSprite(item.icon, "holiday");
                    // Holiday currency flies to an open holiday money panel if there is one,
                    // otherwise to the event panel on the main UI.
                    var panel = WindowsController.Instance.GetMoneyPanel(MoneyType.HOLIDAY);
                    if (panel == null) {
                        panel = SceneControl.Instance.mainUIController.eventMoneyPanel;
                    }
                    item.target = panel.icon;
                    break;
                case ResourceType.product:
                case ResourceType.tool:
                case ResourceType.gem:
                    item.needAnim = false;
                    Render.SwitchSprite(item.icon, resName);
                    item.target = SceneControl.Instance.mainUIController.btnStorageTransform;
                    break;
                case ResourceType.building:
                    item.needAnim = false;
                    // For buildings the icon only serves as a carrier. It is made invisible, and
                    // the spawned building is parented to it on the icon's layer.
                    item.icon.color = Color.clear;
                    item.building = AqBuildingsManager.Instance.SpawnBuilding(resName);
                    
                    if (item.building != null)
                    {
                        // устанавливаем правильный layer
                        UnityExtension.SetLayerRecursively(item.building.RootGameObject, item.icon.gameObject.layer);
                        item.building.RootGameObject.transform.parent = item.icon.gameObject.transform;
                        // The building is fitted into a 0.75 by 0.75 box centred at z -1 in the
                        // icon's local space, then pushed 0.1 further forward so it draws in
                        // front.
                        var bounds = new Bounds(new Vector3(0, 0, -1), new Vector3(BUILDING_SCALE, BUILDING_SCALE, 0));

                        item.building.EncapsulateInsideBounds(bounds);
                        
                        item.building.RootGameObject.transform.localPosition += new Vector3(0,0,-.1f);
                    }

                    // The storage button is the target even if no building could be spawned.
                    item.target = SceneControl.Instance.mainUIController.btnStorageTransform;
                    break;
                case ResourceType.custom:
                    item.target = SceneControl.Instance.transform;
                    break;
            }
            item.icon.scale = Vector3.one;
            // On arrival the main UI plays its income effect for this resource type.
            item.onReachTarget = () =>
            {
                SceneControl.Instance.mainUIController.ResourceIncomeEffect(type);
            };
            item.scaleAnim = item.GetComponent<Animation>();
            item.Play();
            return item;
        }
        return null;
    }

    public static void CreateCustomItem(Vector3 startPosition, Transform targetTransform, GameObject content, bool startCoordsFromGUI = true, bool scaleFromZero = true, System.Action onReachTarget = null)
    {
        var item = EffectsManager.instance.StartEffect(EffectsManager.EffectTypes.ResourceFlyTrail) as ResourceFlyEffect;
        if (item != null)
        {
            // When startCoordsFromGUI is true, startPosition is already in GUI-camera world space.
            // Otherwise it is converted from main-camera world space, as in CreateItem.
            Vector3 pos = startCoordsFromGUI ? startPosition : SceneControl.Instance.guiCamera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(startPosition));
            pos.z = -8;
            item.transform.position = pos;
            item.target = targetTransform;
            item.needAnim = scaleFromZero;
            item.icon.gameObject.SetActive(false);
            item.content = content;
            content.SetLayerRecursively(item.gameObject.layer);
            // The content takes the icon's place under the icon's parent, at its local origin and
            // unit scale, on the effect's layer.
            content.transform.parent = item.icon.transform.parent;
            content.transform.localPosition = Vector3.zero;
            content.transform.localScale = Vector3.one;
            item.onReachTarget = onReachTarget;
            item.resType = ResourceType.custom;
            item.scaleAnim = item.GetComponent<Animation>();
            item.Play();
        }
    }

    #endregion

    private float curentLifeTime;

    private bool targetReached;
    private Transform target;
    private System.Action onReachTarget;
    
    Vector2 randomForce = Vector2.zero;
    Vector2 worldPos = Vector2.zero;

    protected override void Play()
    {
        base.Play();
        // Flight is computed in main-camera world space, so the GUI-space start position is
        // converted once here.
        worldPos = Camera.main.ScreenToWorldPoint(SceneControl.Instance.guiCamera.WorldToScreenPoint(transform.position));
        curentLifeTime = 0;
        targetReached = false;
        icon.gameObject.SetActive(content == null);
        // A random drift of up to 3 units per second bends each flyer's path, so several flyers
        // from the same point spread apart.
        randomForce = Random.insideUnitCircle * 3;
        if (scaleAnim != null && needAnim)
        {
            scaleAnim.Stop();
            scaleAnim.Play();
        }
        var particles = gameObject.GetComponentsInChildren<ParticleSystem>(true);
        foreach (var ps in particles)
        {
            ParticleSystem.EmissionModule emitter = ps.emission;
            // Emission is switched back on because Update switches it off when a flight ends.
            emitter.enabled = true;
        }
    }

    private const float FLY_TIME =  .75F;
    private void Update()
    {
        if (targetReached) return;
        
        curentLifeTime += Time.deltaTime;
        
        if (curentLifeTime >= FLY_TIME)
        {
            // On arrival the visual and content are removed and the callback runs. Particle
            // emission then stops, so the existing particles live out their lifetimes, and Finish
            // is delayed by the longest constant start lifetime among them.
            targetReached = true;
            icon.gameObject.SetActive(false);
            if(content != null) Destroy(content);
            onReachTarget.Fire();
            var maxDuration = 0f;
            // нужно выключить эмиссию чтоб не исчезать мгновенно
            var particles = gameObject.GetComponentsInChildren<ParticleSystem>(true);
            foreach (var ps in particles)
            {
                ParticleSystem.EmissionModule emitter = ps.emission;
                emitter.enabled = false;
                if (ps.main.startLifetime.constant > maxDuration)
                    maxDuration = ps.main.startLifetime.constant;
            }
            switch (resType)
            {
                case ResourceType.coin:
                    SceneControl.Instance.mainUIController.CoinBarHiden = true;
                    break;
                case ResourceType.ecology:
                    SceneControl.Instance.mainUIController.EcoBarHiden = true;
                    break;
            }
            Timer.Delay(maxDuration, Finish);
        }
        else
        {
            // On phones, coin, ruby and holiday flyers are retargeted every frame to an open money
            // panel when one exists, so the target follows any panel that opens mid-flight.
            if (Utilities.isDevicePhone())
            {
                MoneyPanel panel = null;
                switch (resType)
                {
                    case ResourceType.coin:
                        panel = WindowsController.Instance.GetMoneyPanel(MoneyType.COINS);
                        if (panel != null)
                        {
                            target = panel.icon;
                        }
                        else {
                            target = SceneControl.Instance.mainUIController.coinsBarCoinElement;
                            SceneControl.Instance.mainUIController.CoinBarHiden = false;
                        }
                        break;
                    case ResourceType.rubie:
                        panel = WindowsController.Instance.GetMoneyPanel(MoneyType.RUBIES);
                        if (panel != null) {
                            target = panel.icon;
                        }else
                            target = SceneControl.Instance.mainUIController.rubiesBarRubieElement;
                        break;
                    case ResourceType.holiday:
                        panel = WindowsController.Instance.GetMoneyPanel(MoneyType.HOLIDAY);
                        if (panel == null)
                        {
                            panel = SceneControl.Instance.mainUIController.eventMoneyPanel;
                        }
                        target = panel.icon;
                        break;
                    default:
                        break;
                }
               
            }
            worldPos += randomForce * Time.deltaTime;
            // Targets on the Default layer are already in main-camera world space; any other
            // target is converted from GUI-camera space.
            Vector2 targetPos = (Vector2)(target.gameObject.layer == LayerMask.NameToLayer("Default")? target.position :  Camera.main.ScreenToWorldPoint(SceneControl.Instance.guiCamera.WorldToScreenPoint(target.position)));
            var dif = worldPos - targetPos;
            // The gap to the target is multiplied by remaining/(remaining + deltaTime). For
            // example, with 0.5 s left and 0.02 s frames it shrinks by about 4% per frame, and as
            // the remaining time nears zero the factor nears zero, so the flyer ends on the target
            // even if the target moves.
            float scale = (FLY_TIME - curentLifeTime);
            scale = scale / (scale + Time.deltaTime);
            worldPos = targetPos + dif * scale;
            var outPos = SceneControl.Instance.guiCamera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(worldPos));
            transform.position = new Vector3(outPos.x, outPos.y, -8);
        }
    }
}
