/*
 * Checks start-up and persistence. Loading the boot scene twice must initialise every singleton
 * once and in a fixed order. The inventory and the analytics counters must be written to
 * PlayerPrefs and read back after Relaunch, and notification strings must follow the locale. Each
 * test seeds PlayerPrefs or subscribes to Initialized events first, then drives the singletons and
 * asserts on what they hold or store.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class BootTests : World
    {
        /// <summary>
        /// Registers three build scenes and makes Boot build nothing but a GameLoader. It then
        /// loads index 0, which is Boot, and runs 0.1 s so the loader can start.
        /// </summary>
        static void LoadBootScene()
        {
            SceneManager.SetBuildScenes("Boot", "Intro", "MiffysDay");
            SceneManager.RegisterSceneBuilder("Boot", () => new GameObject("GameLoader").AddComponent<GameLoader>());
            SceneManager.LoadScene(0);
            Engine.Run(0.1f);
        }

        [Fact]
        public void BootInitialisesEverySingletonInOrderOnce()
        {
            // Stored before boot, so TimeController reads day 4.
            PlayerPrefs.SetInt("DaysElapsed", 4);
            var order = new List<string>();
            // Each Initialized handler appends its singleton's name, so the list records both the
            // order of initialisation and any repeat.
            LocalisationManager.Instance.Initialized += () => order.Add("Localisation");
            FontManager.Instance.Initialized += () => order.Add("Font");
            InventoryManager.Instance.Initialized += () => order.Add("Inventory");
            UnlockManager.Instance.Initialized += () => order.Add("Unlock");
            GameConfigurationManager.Instance.Initialized += () => order.Add("GameConfiguration");
            NotificationManager.Instance.Initialized += () => order.Add("Notification");
            AnalyticsManager.Instance.Initialized += () => order.Add("Analytics");
            UIGlobalInteractions.Instance.Initialized += () => order.Add("UIGlobalInteractions");
            IAPManager.Instance.Initialized += () => order.Add("IAP");
            SceneTransitionManager.Instance.Initialized += () => order.Add("SceneTransition");
            TimeController.Instance.Initialized += () => order.Add("TimeController");

            LoadBootScene();
            // The second load must add nothing: the expected list holds each name once.
            LoadBootScene();

            Assert.Equal(new[] { "Localisation", "Font", "Inventory", "Unlock", "GameConfiguration", "Notification", "Analytics",
                "UIGlobalInteractions", "IAP", "SceneTransition", "TimeController" }, order);
            Assert.Equal("en", LocalisationManager.Instance.CurrentLocale.LocaleString);
            Assert.Equal("HELVETICAROUNDEDLTSTD BD", FontManager.Instance.Font.name);
            Assert.NotNull(InventoryManager.Instance.First<EdibleItem>(e => e.Name == "Flour"));
            Assert.Equal(4, ((System.Collections.IList)Get(UnlockManager.Instance, "m_scriptItems")).Count);
            Assert.Contains("Miffy is waiting for you!", (List<string>)Get(NotificationManager.Instance, "notificationKeys"));
            Assert.Equal(4, TimeController.Instance.Day);
            Assert.Equal(12f, GameConfigurationManager.Instance.Gameplay.DayLength);
        }

        [Fact]
        public void FirstLaunchSavesTheDefaultInventoryAndTheNextReadsItBack()
        {
            // With no stored inventory, initialising writes the defaults at once: the stored XML
            // already contains a Chocolate entry, and the default kite is locked.
            InventoryManager.Instance.Initialize();
            Assert.Contains("<Name>Chocolate</Name>", PlayerPrefs.GetString("Inventory"));
            ToyItem kite = InventoryManager.Instance.First<ToyItem>(t => t.ToyItemType == ToyItemType.Kite);
            Assert.True(kite.FreemiumLocked);

            // ItemAdded hands over the very instance that was passed to Add.
            InventoryItem added = null;
            InventoryManager.Instance.ItemAdded += i => added = i;
            var pear = new EdibleItem { Name = "Pear" };
            InventoryManager.Instance.Add(pear);
            Assert.Same(pear, added);
            Assert.True(InventoryManager.Instance.Remove(InventoryManager.Instance.First<EdibleItem>(e => e.Name == "Flour")));
            InventoryManager.Instance.Serialize();
            // After Serialize the stored text has no Kite in it, yet after Relaunch exactly one
            // kite is present.
            Assert.DoesNotContain("Kite", PlayerPrefs.GetString("Inventory"));
            Application.Quit();

            // PlayerPrefs outlive Relaunch, as the Pear read back and the missing Flour show, and
            // the load logs that it found the stored inventory.
            Relaunch();
            InventoryManager.Instance.Initialize();
            Assert.Contains(Debug.Logs, l => l.message == "Inventory found in PlayerPrefs!");
            Assert.NotNull(InventoryManager.Instance.First<EdibleItem>(e => e.Name == "Pear"));
            Assert.Null(InventoryManager.Instance.First<EdibleItem>(e => e.Name == "Flour"));
            Assert.Single(InventoryManager.Instance.All<ToyItem>(t => t.ToyItemType == ToyItemType.Kite));
        }

        [Fact]
        public void EveryItemTypeSurvivesASaveAndLoad()
        {
            // An empty stored inventory followed by RemoveAll leaves only the eight items added
            // below to be saved.
            PlayerPrefs.SetString("Inventory", "<Inventory />");
            InventoryManager.Instance.Initialize();
            InventoryManager.Instance.RemoveAll<InventoryItem>(i => true);
            InventoryManager.Instance.Add(new ToyItem { ToyItemType = ToyItemType.Scooter });
            InventoryManager.Instance.Add(new SnuffyToyItem { SnuffyToyType = SnuffyToyType.Stick, SnuffyToyMaterial = "Materials/RED" });
            InventoryManager.Instance.Add(new BubbleBathItem { Color = BubbleBathColor.Green });
            InventoryManager.Instance.Add(new FishActivityItem { FishItemType = FishItemType.Tank });
            InventoryManager.Instance.Add(new EdibleItem { Name = "Orange" });
            InventoryManager.Instance.Add(new SeedItem { SeedType = "Pear" });
            InventoryManager.Instance.Add(new ClothingItem { Resource = "Items/Clothing/Cape", SlotType = ClothingItemSlotType.Back });
            InventoryManager.Instance.Add(new BathToyItem { Prefab = "Items/BathToys/Whale" });
            InventoryManager.Instance.Serialize();
            Application.Quit();

            Relaunch();
            InventoryManager.Instance.Initialize();
            InventoryManager inventory = InventoryManager.Instance;
            // The FreemiumLocked filters skip locked items of the same type that may be present
            // beside the saved one.
            Assert.Equal(ToyItemType.Scooter, inventory.First<ToyItem>(t => !t.FreemiumLocked).ToyItemType);
            SnuffyToyItem stick = inventory.First<SnuffyToyItem>(t => true);
            Assert.Equal((SnuffyToyType.Stick, "Materials/RED"), (stick.SnuffyToyType, stick.SnuffyToyMaterial));
            Assert.Equal(BubbleBathColor.Green, inventory.First<BubbleBathItem>(t => true).Color);
            // Consumable was not set when the item was added, yet it reads true after the reload.
            Assert.True(inventory.First<BubbleBathItem>(t => true).Consumable);
            Assert.Equal(FishItemType.Tank, inventory.First<FishActivityItem>(t => !t.FreemiumLocked).FishItemType);
            Assert.Equal("Orange", inventory.First<EdibleItem>(t => true).Name);
            Assert.Equal("Pear", inventory.First<SeedItem>(t => !t.FreemiumLocked).SeedType);
            ClothingItem cape = inventory.First<ClothingItem>(t => true);
            Assert.Equal(("Items/Clothing/Cape", ClothingItemSlotType.Back), (cape.Resource, cape.SlotType));
            Assert.Equal("Items/BathToys/Whale", inventory.First<BathToyItem>(t => true).Prefab);
        }

        [Fact]
        public void AnUnknownItemTypeInStoredXmlIsSkipped()
        {
            // The stored XML has an item of an unknown type before a known one. Loading still
            // reads the Pear and logs an error naming the unknown type.
            PlayerPrefs.SetString("Inventory", "<Inventory><Item Type=\"RocketItem\"><Fuel>9</Fuel></Item><Item Type=\"EdibleItem\"><Name>Pear</Name></Item></Inventory>");
            InventoryManager.Instance.Initialize();

            Assert.Equal("Pear", InventoryManager.Instance.First<EdibleItem>(t => true).Name);
            Assert.Contains(Debug.Logs, l => l.type == LogType.Error && l.message.Contains("'RocketItem'"));
            // The first unlocked item that is not edible reports ItemType.Unknown.
            Assert.Equal(ItemType.Unknown, InventoryManager.Instance.First(i => !(i is EdibleItem) && !i.FreemiumLocked).ItemType);
        }

        [Fact]
        public void NotificationStringsAreLocalisedAtInitAndOnLocaleChange()
        {
            LocalisationManager.Instance.Initialize();
            NotificationManager.Instance.Initialize();
            // The list is fetched once, before the locale change, and shows the new text
            // afterwards. So the manager updates this same list in place, keeping its three
            // entries.
            var keys = (List<string>)Get(NotificationManager.Instance, "notificationKeys");
            Assert.Equal(new[] { "Miffy is waiting for you!", "A parcel has arrived for Miffy!", "Snuffy wants to play!" }, keys);

            LocalisationManager.Instance.CurrentLocale = LocalisationManager.FromSystemLanguage(SystemLanguage.Japanese);

            Assert.Equal("ミッフィーがまっているよ！", keys.First());
            Assert.Equal(3, keys.Count);
        }

        [Fact]
        public void AnalyticsCountersAreWrittenOnPauseAndReadBackNextSession()
        {
            // This call comes before Initialize and is not counted: after two more calls the
            // stored sleep count is 2.
            AnalyticsManager.Instance.EnvironmentSleep();
            AnalyticsManager.Instance.Initialize();
            AnalyticsManager.Instance.EnvironmentSleep();
            AnalyticsManager.Instance.EnvironmentSleep();
            AnalyticsManager.Instance.EnvironmentOpenDelivery();
            // Pausing writes the counters to PlayerPrefs: sleep 2, delivery 1.
            Engine.Pause(true);
            Assert.Equal((2, 1), (PlayerPrefs.GetInt("SleepCounterUser"), PlayerPrefs.GetInt("DeliveryCounterUser")));
            Application.Quit();

            Relaunch();
            // The next session reads the stored counts back and adds one sleep, giving 3 overall,
            // while the per-session sleep counter starts again and stands at 1.
            AnalyticsManager.Instance.Initialize();
            AnalyticsManager.Instance.EnvironmentSleep();
            Engine.Pause(true);
            Assert.Equal((3, 1), (PlayerPrefs.GetInt("SleepCounterUser"), PlayerPrefs.GetInt("DeliveryCounterUser")));
            Assert.Equal(1, PlayerPrefs.GetInt("SleepCounterSession"));
        }
    }
}
