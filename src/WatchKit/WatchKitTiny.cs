/*
 * Gathers game state into watch screens and sends them as JSON to a platform watch bridge each
 * time the scene is saved. Init registers the home, residence and product handlers and, once,
 * creates the singleton with the bridge for the current platform. The static constructor hooks
 * SceneControl.OnSave, which does nothing until that singleton exists. On each save the renderer
 * is cleared, WatchKit.Render feeds it screens, and GetJson writes data screens as name/data
 * objects and list screens as arrays, with times as epoch seconds plus an offset from now.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using System.IO;
using UnityEngine;
using System.Linq;

using WatchKit.Native;
using WatchKit.Display;
using WatchKit.Handler;

namespace WatchKit 
{
    public sealed class AquapolisWatchKit
    {
        private static AquapolisWatchKit mInstance;
        private INativeWatchInterface mNative;

        static AquapolisWatchKit()
        {
            // Subscribed once per type. A save that comes before Init has created an instance, or
            // on an unsupported platform, is ignored.
            SceneControl.OnSave += SceneControl_OnSave;
        }

        private AquapolisWatchKit(INativeWatchInterface native)
        {
            mNative = native;
        }

        private static void SceneControl_OnSave()
        {
            if (mInstance == null)
            {
                return;
            }
            mInstance.OnSave();
        }

        /// <summary>
        /// Handlers are registered again on every call, but the singleton is created only by the
        /// first call that finds a bridge.
        /// </summary>
        public static void Init()
        {
            WatchKit.Clear();
            WatchKit.Add(new HomeScreen());
            WatchKit.Add(new ResidenceScreen());
            WatchKit.Add(new ProductScreen());

            if (mInstance != null)
            {
                return;
            }

            var native = GetNativeWatchInterface();
            if (native != null)
            {
                mInstance = new AquapolisWatchKit(native);
            }
        }

        /// <summary>
        /// Returns an instance of native watch interface.
        /// Null if there's nothing devised for given platform.
        /// </summary>
        private static INativeWatchInterface GetNativeWatchInterface()
        {
            INativeWatchInterface native = null;
            
            // Platforms other than the Windows editor, Android and iPhone leave native null, so no
            // instance is created.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                    native = new GenericWatchInterface();
                    break;

                case RuntimePlatform.Android:
                    native = new Assets.Standard_Assets.Scripts.WatchKit.AndroidWearKitBridge();
                    break;

                case RuntimePlatform.IPhonePlayer:
                    // The bridge is set up with an app group only once; later calls reuse its
                    // instance.
                    if (!WatchKitBridge.isInitialized)
                    {
                        var group = "group.com.ixvevik.aquapolisgame";
                        WatchKitBridge.InitialiseWithGroup(group);
                    }
                    native = WatchKitBridge.instance;
                    break;
            }

            return native;
        }

        private void OnSave()
        {
            postScreens(mNative);
        }

        private ScreenRenderer mRenderer = new ScreenRenderer();

        private void postScreens(INativeWatchInterface sender)
        {
            // Clearing first is required, because RenderScreen adds by name and would throw on the
            // next save if the previous screens were still held.
            mRenderer.Clear();
            WatchKit.Render(mRenderer);
            sender.SendMessage("screens", mRenderer.GetJson());
        }

        private class GenericWatchInterface : INativeWatchInterface
        {
            public GenericWatchInterface()
            {
            }

            public void SendMessage(string eventName, string data)
            {
                var text = data.FormatJsonString();
                ALNOMEX.Log.Trace("[Watch] Event:{0}\n{1}\n---------", eventName, text);
                // Each save overwrites the same file, which therefore holds only the latest
                // payload.
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "watch.json"), text);
            }

        }

        private class ScreenRenderer : IWatchKitRenderer
        {
            private Dictionary<string, WatchScreen> mScreens = new Dictionary<string, WatchScreen>();

            public ScreenRenderer()
            {

            }

            public void RenderScreen(WatchScreen screen)
            {
                var name = screen.name;
                // Dictionary.Add throws ArgumentException if two screens share a name within one
                // render.
                mScreens.Add(name, screen);
            }

            private object Serialize(WatchScreen screen)
            {
                // A screen holds either keyed data or a list, not both. A screen with neither is
                // written as an empty array.
                if (screen.data.Count > 0 && screen.list.Count > 0)
                {
                    throw new ArgumentException("List and data present.");
                }

                if (screen.data.Count > 0)
                {
                    var results = new Dictionary<string, object>();
                    results["name"] = screen.name;
                    var data = new Dictionary<string, object>();
                    foreach (var kv in screen.data)
                    {
                        data[kv.Key] = Serialize(kv.Value);
                    }
                    results["data"] = data;
                    return results;
                }

                var listItems = new List<object>();
                foreach (var item in screen.list)
                {
                    listItems.Add(Serialize(item));
                }
                return listItems;
            }

            public static readonly DateTime UnixZeroTimeUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            /// <summary>
            /// Converts utc time to Unix number format.
            /// The number is represents seconds elapsed since Unix zero date (Jan 1, 1970 at GMT)
            /// </summary>
            public static long ToUnixTimeUtc(DateTime dateTime)
            {
                var timespan = dateTime.ToUniversalTime().Ticks - UnixZeroTimeUtc.Ticks;
                // Integer division truncates to whole seconds.
                timespan /= TimeSpan.TicksPerSecond;
                return timespan;
            }

            /// <summary>
            /// Converts local time to Unix number format.
            /// The number is represents seconds elapsed since Unix zero date (Jan 1, 1970 at GMT)
            /// </summary>
            public static long ToUnixTime(DateTime dateTime)
            {
                // The ticks are not converted, so local wall-clock time is counted as if it were
                // UTC. At UTC+3 the result is 10800 more than ToUnixTimeUtc gives for the same
                // value.
                var timespan = dateTime.Ticks - UnixZeroTimeUtc.Ticks;
                timespan /= TimeSpan.TicksPerSecond;
                return timespan;
            }

            private object Serialize(DateTime item)
            {
                var data = new Dictionary<string, object>();
                // The time still left: a completion 90 seconds ahead gives 90, and a past time
                // gives a negative number.
                var offset = (item - DateTime.Now);

                data["time"] = ToUnixTime(item);
                data["timeUtc"] = ToUnixTimeUtc(item);
                data["offset"] = (int)Math.Round(offset.TotalSeconds);
                return data;
            }

            private object Serialize(WatchScreenItem item)
            {
                var data = new Dictionary<string, object>();

                data["text"] = item.text;
                // The icon and completion time are written only when present, so otherwise the
                // receiver gets the text alone.
                if (!item.icon.IsNullOrEmpty())
                {
                    data["icon"] = item.icon;
                }
                if (item.completeTime != null)
                {
                    data["completeTime"] = Serialize(item.completeTime.Value);
                }
                return data;
            }

            public string GetJson()
            {
                // Top-level keys are the screen names.
                var dict = new Dictionary<string, object>();
                foreach (var kv in mScreens)
                {
                    dict.Add(kv.Key, Serialize(kv.Value));
                }

                return Json.Serialize(dict);
            }

            public void Clear()
            {
                mScreens.Clear();
            }

        }
    }
}

namespace WatchKit.Handler
{
    /// <summary>
    /// Base class for all build-in watch screen handlers.
    /// </summary>
    abstract class BaseHandler : IWatchKitHandler
    {
        private readonly string mName;

        protected BaseHandler(string name)
        {
            mName = name;
        }

        public string name { get { return mName; } }

        /// <summary>
        /// Returns true if data is ready to be processed.
        /// </summary>
        protected virtual bool isAvailable
        {
            get
            {
                return DataCore.AllDataIsActual;
            }
        }

        /// <summary>
        /// Returns a list of buildings in the layer.
        /// </summary>
        protected static List<ITileBuilding> GetBuildings(BuildingTypeEnum type)
        {
            var layer = Render.Getlayer_Buildings();
            // Keeps buildings of the requested type, except one that is selected while a new-build
            // game state is active.
            return layer.FindTiles<ITileBuilding>(x => x.BuildType == type && (!x.IsSelected || !(GameState.active is GameStateNewBuild))).ToList();
        }

        /// <summary>
        /// Creates a fillable screen object for overriden class.
        /// </summary>
        protected virtual WatchScreen createScreen()
        {
            return new WatchScreen() { name = this.name };
        }

        /// <summary>
        /// Processes screen information.
        /// </summary>
        protected abstract void process(IWatchKitContext context);

        /// <summary>
        /// Localizes text for the screen.
        /// </summary>
        protected string LocalizeText(string key, object parameters = null)
        {
            // Keys are prefixed with the handler name, so key "title" on the home handler looks up
            // "wk_home_title".
            return Localize.Text("wk_" + name + "_" + key, parameters);
        }

        public void Process(IWatchKitContext context)
        {
            // When data is not ready, no screen is added for this handler.
            if (!isAvailable)
            {
                return;
            }

            process(context);
        }

    }

    class HomeScreen : BaseHandler
    {
        public HomeScreen()
            : base("home")
        {

        }

        protected override void process(IWatchKitContext context)
        {
            var screen = createScreen();
            var data = screen.data;
            data["level"] = new WatchScreenItem(DataCore.Instance.level);
            data["ecology"] = new WatchScreenItem(DataCore.Instance.ecology);
            data["coins"] = new WatchScreenItem(DataCore.Instance.coins);
            data["rubies"] = new WatchScreenItem(DataCore.Instance.rubies);

            // Happiness is included only from the business-building level on, the same gate that
            // getHappyItem uses.
            if (DataCore.Instance.level >= DataCore.Instance.minBusinessBuildingLevel)
            {
                data["happiness"] = new WatchScreenItem(Analytics.CalcHappiness() + "%");
            }

            context.AddScreen(screen);
        }

    }

    class ProductScreen : BaseHandler
    {
        public ProductScreen()
            : base("product")
        {

        }

        /// <summary>
        /// Groups producing or finished buildings by the name of their active product. Buildings
        /// without an active product are left out.
        /// </summary>
        private Dictionary<string, List<ITileBuilding>> collectInfo()
        {
            var buildings = GetBuildings(BuildingTypeEnum.PRODUCTION);
            var products = new Dictionary<string, List<ITileBuilding>>();

            Action<ITileBuilding> add = (building) =>
            {
                var active = building.ActiveProduct;
                if (active == null)
                {
                    return;
                }
                string name = active.Name;
                List<ITileBuilding> product;
                if (!products.TryGetValue(name, out product))
                {// add new group of items
                    products[name] = product = new List<ITileBuilding>();
                }
                product.Add(building);
            };

            foreach (var building in buildings)
            {
                if (building.BuildState == BuildingState.PRODUCTION_COMPLETE 
                 || building.BuildState == BuildingState.PRODUCTION)
                {
                    add(building);
                }
            }
            return products;
        }

        protected override void process(IWatchKitContext context)
        {
            var screen = createScreen();
            var list = screen.list;
            var products = collectInfo();

            foreach (var kv in products)
            {
                string name = kv.Key;
                var buildings = kv.Value;
                // A group completes with its longest remaining wait. Three buildings waiting 0, 60
                // and 120 seconds send "+3" with a time 120 seconds from now; if every wait is 0,
                // no time is sent.
                var longestCycle = buildings.Max(b => b.WaitTime);
                DateTime? time = null;
                if (longestCycle > 0)
                {
                    time = DateTime.Now.AddSeconds(longestCycle);
                }
                
                list.Add(new WatchScreenItem(string.Format("+{0}", buildings.Count), name, time));
            }

            context.AddScreen(screen);
        }
    }

    class ResidenceScreen : BaseHandler
    {
        public ResidenceScreen() : base("residence")
        {

        }

        protected override void process(IWatchKitContext context)
        {
            var screen = createScreen();

            // The house item is always sent; the happy item is added only when getHappyItem
            // returns one.
            screen.data["house"] = getRentItem();
            var happyItem = getHappyItem();
            if (happyItem != null)
            {
                screen.data["happy"] = happyItem;
            }

            context.AddScreen(screen);
        }

        private WatchScreenItem getHappyItem()
        {
            if (DataCore.Instance.level < DataCore.Instance.minBusinessBuildingLevel)
            {
                return null;
            }

            var buildings = GetBuildings(BuildingTypeEnum.BUSINESS);
            float maxLeft = 0;
            var affectedBuildings = new Dictionary<ITileBuilding, float>();

            // For a tile already simulated this returns the recorded value, otherwise its current
            // happiness, so each later simulation builds on the earlier ones.
            Func<ITileBuilding, float> happyProvider = (ITileBuilding tile) =>
            {
                float value;
                if (affectedBuildings.TryGetValue(tile, out value))
                {
                    return value;
                }
                return tile.Happiness;
            };

            AddHappinessHandler handler = (ITileBuilding tile, float happinessAfter, bool maxReached, bool momentalRent) =>
            {
                affectedBuildings[tile] = happinessAfter;
            };
            foreach (TileBuilding b in buildings)
            {
                // Only buildings still producing happiness or finished are simulated, and maxLeft
                // keeps the longest wait among them.
                if (b.BuildState == BuildingState.HAPPINESS_PRODUCTION || b.BuildState == BuildingState.HAPPINESS_PRODUCTION_COMPLETE)
                {
                    maxLeft = Math.Max(maxLeft, b.WaitTime);
                    b.SimulateHappyCollect(handler, happyProvider);
                }
            }

            var originalHappy = Analytics.CalcHappiness();
            var newHappy = Analytics.CalcHappiness(happyProvider);
            // The change in overall happiness if every pending happiness collection were made now,
            // found by recalculating with the simulated values.
            var deltaHappy = newHappy - originalHappy;
            // With nothing left to wait for, the bare number is sent, without a percent sign or a
            // time.
            if (maxLeft <= 0)
            {
                return new WatchScreenItem(deltaHappy, "happy");
            }

            var time = DateTime.Now.AddSeconds(maxLeft);
            return new WatchScreenItem(deltaHappy + "%", "happy", time);
        }

        private WatchScreenItem getRentItem()
        {
            var tiles = GetBuildings(BuildingTypeEnum.RESIDENCE);

            int completedRent = 0;
            int pendingRent = 0;
            // minWaitTime ends up holding the longest wait among buildings still collecting rent.
            float minWaitTime = 0;

            foreach (var tileBase in tiles)
            {
                if (tileBase.BuildState == BuildingState.RENT_COLLECTION_COMPLETE)
                {
                    completedRent += Utilities.GetRentForHappiness(tileBase.Happiness, tileBase);
                }
                if (tileBase.BuildState == BuildingState.RENT_COLLECTION)
                {
                    pendingRent += Utilities.GetRentForHappiness(tileBase.Happiness, tileBase);
                    minWaitTime = Math.Max(minWaitTime, tileBase.WaitTime);
                }
            }

            // With no pending wait only finished rent is sent. Otherwise finished 50 and pending
            // 30, with waits of 40 and 100, send 80 with a time 100 seconds from now.
            if (minWaitTime <= 0)
            {
                return new WatchScreenItem(completedRent, "house");
            }

            var time = DateTime.Now.AddSeconds(minWaitTime);
            return new WatchScreenItem(completedRent + pendingRent, "house", time);
        }
    }
}

namespace WatchKit
{
    static class WatchKitDebugMenu
    {
        [DebugMenu("Watch Kit")]
        public static string[] Actions(string selected)
        {
            return null;
        }

    }
}
