/*
 * Builds a three-room house (kitchen, fruit trees, garden) on a chosen day of play, wiring the
 * garden tools, seed bag, gardening manager, Dad's gardening manager, an apple tree and the
 * kitchen shelf into private fields through Set. The tests then act as a finger would, queuing
 * touches and stepping frames through Go, Tap and Drag. They check slot models, animator triggers,
 * the inventory and the shared TimeController's elapsed period time. State that outlives a launch
 * sits in PlayerPrefs: SavedGarden writes slots before House runs, and a test calls Relaunch and
 * then House again for a later day.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>A6 the garden and A7 Dad's basket: the kitchen (-x), the fruit trees where Dad works (x 0) and the garden (+x),
    /// the main camera and the garden's camera in front looking +z; slots, plants, seeds and Dad come from the prefabs the game loads.</summary>
    public class GardenTests : World
    {
        EnvironmentManager m_rooms;
        Environment m_kitchen, m_fruitTrees, m_garden;
        CharacterBehaviour m_miffy;
        GardeningManager m_gardening;
        DraggableObject m_shovel, m_can;
        SeedBag m_seedBag;
        Vase m_vase;
        Transform m_fruitSpot;
        /// <summary>
        /// The shelf's edible objects, in the order Carrot, Apple, Pear; tests read which of them
        /// are active.
        /// </summary>
        List<GameObject> m_shelf;

        /// <summary>The scene on the given day of play (the days before were played).</summary>
        void House(int day = 3)
        {
            // A fixed seed makes any use of UnityEngine.Random during the build and the run repeat
            // the same sequence on every run.
            Random.InitState(7);
            // The stored count is the days already played. House(3) writes 2 and House(1) writes
            // 0.
            PlayerPrefs.SetInt("DaysElapsed", day - 1);
            Make("GameLoader", typeof(GameLoader));
            Engine.Build(() =>
            {
                GameObject managers = Managers();
                var input = managers.GetComponent<InputHandler>();
                var selection = managers.GetComponent<SelectionManager>();

                Box("Floor", "Floor", new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 40f));
                // The rooms sit 20 apart on x: kitchen at -20, fruit trees at 0, garden at +20.
                m_kitchen = Room("MiffyKitchen", -20f, -20f, 7f);
                m_fruitTrees = Room("FruitTreesActivityEnvironment", 0f, -20f, 7f);
                m_garden = Room("GardeningActivityEnvironment", 20f, -20f, 7f);
                // The left passages lead kitchen to fruit trees to garden and the right ones lead
                // back. Go(Vector2.left) twice therefore reaches the garden from the kitchen.
                m_kitchen.LeftEnvironmentTransition = Passage(m_fruitTrees);
                m_fruitTrees.RightEnvironmentTransition = Passage(m_kitchen);
                m_fruitTrees.LeftEnvironmentTransition = Passage(m_garden);
                m_garden.RightEnvironmentTransition = Passage(m_fruitTrees);

                m_miffy = Miffy(-1f);
                // Miffy starts in the kitchen, the same room handed to Rooms as the starting
                // environment.
                m_miffy.transform.position = m_kitchen.Midground;
                m_miffy.AudioClips.VoiceIdles = m_miffy.AudioClips.VoiceShrugs = Voices();
                // Every field of the garden voice-over set gets the same five-entry list by
                // reflection, so whichever one the garden plays has clips.
                foreach (var f in typeof(CharacterBehaviourAudioClips.GardenVoiceOvers).GetFields()) f.SetValue(m_miffy.AudioClips.Garden, Voices());
                m_rooms = Rooms(managers, m_kitchen, m_miffy, out _);

                // The garden: two slots behind Miffy's path, the trowel, the watering can and a bag of carrot seeds.
                var gardenCamera = Make<Camera>("GardenCamera");
                // Disabled and tagged MainCamera until the gardening manager switches to it; the
                // first garden test asserts it is the active camera on arrival.
                gardenCamera.enabled = false;
                gardenCamera.gameObject.tag = "MainCamera";
                gardenCamera.transform.position = new Vector3(22f, 2f, -10f);
                // Tools are placed relative to the garden: the trowel 2 to the left of its centre,
                // the can 3.5 to the left, both 1 nearer on z.
                m_shovel = Tool<Trowel>("Trowel", new Vector3(-2f, 0.5f, -1f));
                m_can = Tool<WateringCan>("WateringCan", new Vector3(-3.5f, 0.5f, -1f));
                Set(Set(Set(m_can, "m_animator", m_can.GetComponent<Animator>()), "m_audioSource", m_can.gameObject.AddComponent<AudioSource>()),
                    "m_waterParticles", Make<ParticleSystem>("Water", m_can.transform));
                m_seedBag = Box("CarrotSeeds", "Interactive", m_garden.transform.position + new Vector3(1.5f, 0.3f, -2f), Vector3.one * 0.6f).AddComponent<SeedBag>();
                m_seedBag.animator = m_seedBag.gameObject.AddComponent<Animator>();
                Set(m_seedBag, "m_seedPrefab", Resources.Load<SeedView>("Prefabs/Garden/CarrotSeed"));
                m_gardening = Make<GardeningManager>("Gardening");
                Set(Set(Set(m_gardening, "m_audioSourceSFX", Make<AudioSource>("GardenSfx")), "m_inputHandler", input), "m_selectionManager", selection);
                Set(Set(Set(m_gardening, "m_toolShovel", m_shovel), "m_wateringCan", m_can), "m_seeds", new List<SeedBag> { m_seedBag });
                Set(m_gardening, "m_gardenSlotViewPrefab", Resources.Load<GardenSlotView>("Prefabs/Garden/GardenSlot"));
                // Two slots at garden x +3 and +5. Slot(i) sorts by x, so Slot(0) is the one at
                // +3.
                Set(m_gardening, "m_gardenSlotsPositions", new List<Transform> { Point("Slot0", m_garden, new Vector3(3f, 0f, 2f)), Point("Slot1", m_garden, new Vector3(5f, 0f, 2f)) });
                Set(Set(Set(m_gardening, "m_activityCamera", gardenCamera), "m_activityEnvironment", m_garden), "m_digEffect", Resources.Load<GameObject>("Effects/DigEffect"));
                Set(Set(m_gardening, "m_seedBagTap", Resources.Load<AudioClip>("Audio/Garden/SeedBag")), "m_harvestAudioClip", Resources.Load<AudioClip>("Audio/Garden/Harvest"));

                // Dad's corner: Dad comes from his prefab into the fruit trees and the garden; a vase, an apple tree; the kitchen shelf.
                var dad = Make<DadGardeningManager>("DadGardening");
                // Dad is present only in the fruit trees and the garden. With the kitchen as the
                // unload room, he is gone once Miffy returns there (the A7 test asserts Dad is
                // null).
                Set(Set(dad, "m_validEnvironments", new List<Environment> { m_fruitTrees, m_garden }), "m_unloadOnTransition", m_kitchen);
                // One position per valid environment, in the same order: the fruit-tree spot, then
                // the garden spot.
                Set(dad, "m_positions", new[] { Point("DadSpot", m_fruitTrees, new Vector3(-3f, 0f, 1f)), Point("DadGardenSpot", m_garden, new Vector3(-5f, 0f, 1.5f)) });
                Set(dad, "m_vases", new[] { m_vase = Make<Vase>("Vase", m_fruitTrees.transform) });
                Set(Set(dad, "m_collectedItemSFX", new[] { Resources.Load<AudioClip>("Audio/Garden/Collect") }), "m_hummingSFX", new[] { Resources.Load<AudioClip>("Audio/Garden/Humming") });
                Set(dad, "m_audioClips", m_miffy.AudioClips);
                var tree = Make<FruitTree>("AppleTree");
                m_fruitSpot = Point("Branch", m_fruitTrees, new Vector3(3f, 1.5f, 1f));
                // One fruit spot on the tree. An apple appears there at day start, and a new one
                // appears after EndDay and StartDay.
                Set(Set(Set(tree, "m_fruitPrefab", Resources.Load<IngredientView>("Items/Ingredients/Apple")), "m_fruitSpots", new[] { m_fruitSpot }), "m_audioSource", Make<AudioSource>("Leaves", tree.transform));
                tree.GetComponentInChildren<AudioSource>().clip = Resources.Load<AudioClip>("Audio/Garden/Leaves");
                var shelf = Make<EdiblesContainerView>("Shelf");
                m_shelf = new[] { "Carrot", "Apple", "Pear" }.Select(n => Make(n)).ToList();
                Set(Set(shelf, "m_ediblePrefabs", m_shelf), "m_Environment", m_kitchen);
            });
            // One step lets the built objects start before the tutorial flag and the day are set.
            Engine.Step();
            TutorialManager.Instance.KitchenUnlocked = true;
            Singleton<TimeController>.Instance.StartDay();
            // Miffy idle and free to move, as the wake-up leaves her.
            m_miffy.Idle();
            m_miffy.BlockInteractions(false);
            // Seven seconds settle Miffy and Dad into place before any test acts, and NoErrors
            // checks that the setup logged nothing.
            Engine.Run(7f);
            NoErrors();
        }

        T Tool<T>(string name, Vector3 local) where T : DraggableObject
        {
            GameObject go = Box(name, "Interactive", m_garden.transform.position + local, Vector3.one * 0.6f);
            go.AddComponent<Animator>();
            // The tool's own Animator is the one the tests read, for example the trowel's "Dig"
            // trigger.
            go.AddComponent<LockPosition>();
            return go.AddComponent<T>();
        }

        static VoiceOverItemReference[] Voices()
        {
            // Five entries, all pointing at the same voice-over reference.
            return Enumerable.Range(0, 5).Select(i => new VoiceOverItemReference { Reference = "VO/MIFFY_GARDEN" }).ToArray();
        }

        // ---- what the player does ----

        void Go(Vector2 edge, Environment to)
        {
            // Transition must accept the edge. The wait then lasts until both the room change and
            // Miffy's walk are over (up to 30 s), then the room is checked and half a second
            // passes.
            Assert.True(m_rooms.Transition(edge));
            Assert.True(Engine.RunUntil(() => !m_rooms.Transitioning && !m_miffy.Moving, 30f));
            Assert.Same(to, m_rooms.CurrentEnvirontment);
            Engine.Run(0.5f);
        }

        Vector2 ScreenOf(Vector3 world) { return CameraManager.GetInstance().GetActiveCamera().WorldToScreenPoint(world); }

        /// <summary>
        /// A tap is a drag with zero frames: Began and Ended at the object's own position with no
        /// Moved touch in between.
        /// </summary>
        void Tap(Component target) { Drag(target, target.transform.position, 0); }

        /// <summary>A finger presses the object, holds it for the given frames while moving it to a point and lets go.</summary>
        void Drag(Component target, Vector3 to, int frames = 30)
        {
            // The press lands 0.2 above the object's origin, converted through whichever camera is
            // active at that moment.
            Vector2 from = ScreenOf(target.transform.position + Vector3.up * 0.2f);
            Input.QueueTouch(from, TouchPhase.Began);
            Engine.Step();
            for (int i = 1; i <= frames; i++)
            {
                // Because of the 2× factor, the finger reaches the target at half the frames and
                // holds there for the rest. With 30 frames, i = 8 gives 0.53 of the way and i = 15
                // onward gives 1. The target is re-projected each frame, so a camera change
                // mid-drag is followed.
                Input.QueueTouch(Vector2.Lerp(from, ScreenOf(to), Mathf.Clamp01(2f * i / frames)), TouchPhase.Moved);
                Engine.Step();
            }
            Input.QueueTouch(ScreenOf(to), TouchPhase.Ended);
            Engine.Step();
        }

        /// <summary>The garden as an earlier launch saved it at its day end.</summary>
        static void SavedGarden(params GardenPlant[] plants)
        {
            // One PlayerPrefs key per plant, "GardenSlot0", "GardenSlot1", …, each holding a
            // Json.NET-serialised slot whose index matches the key.
            for (int i = 0; i < plants.Length; i++)
                PlayerPrefs.SetString("GardenSlot" + i, JsonConvert.SerializeObject(new GardenSlot { Plant = plants[i], index = i }));
        }

        static GardenPlant Plant(string id, string category, string harvested, int levels, int level)
        {
            // Graphics ids run id_0 to id_(levels-1). Plant("Carrot", …, 3, 2) yields Carrot_0,
            // Carrot_1 and Carrot_2 at level 2, the last of its three.
            return new GardenPlant(id, category, Enumerable.Range(0, levels).Select(l => id + "_" + l).ToList(), harvested, level, levels);
        }

        /// <summary>
        /// Null when no BasketHolder exists, as in the kitchen after Dad is unloaded.
        /// </summary>
        static Transform Dad { get { return Object.FindObjectOfType<BasketHolder>()?.transform; } }

        GardenSlotView Slot(int i) { return Object.FindObjectsOfType<GardenSlotView>().OrderBy(s => s.transform.position.x).ElementAt(i); }

        static bool Shows(Component parent, string graphics)
        {
            // Instantiated copies carry Unity's "(Clone)" suffix, so this finds a spawned graphic
            // such as Carrot_1 under the slot.
            return parent.GetComponentsInChildren<Transform>().Any(t => t.name == graphics + "(Clone)");
        }

        // ---- A6 ----

        [Fact]
        public void MiffyDigsSowsAndWatersASlotThePlantGrowsEachDayAndIsHarvested()
        {
            House();
            Go(Vector2.left, m_fruitTrees);
            Go(Vector2.left, m_garden);
            Assert.Same(Get(m_gardening, "m_activityCamera"), CameraManager.GetInstance().GetActiveCamera());
            Assert.True(m_shovel.gameObject.activeSelf && m_can.gameObject.activeSelf);
            GardenSlotView slot = Slot(0);

            // The trowel digs the slot.
            Tap(slot);
            Assert.True(slot.Model.Dug);
            Assert.True(m_shovel.GetComponent<Animator>().IsTriggerSet("Dig"));
            Engine.Run(2.5f);
            Assert.True(Shows(slot, "DugSoil"));

            // A seed from the bag is sown in it.
            Tap(slot);
            Engine.Run(1f);
            GardenPlant plant = slot.Model.Plant;
            Assert.Equal("Carrot", plant.ItemID);
            Assert.Equal(0, plant.Level);
            Assert.False(slot.Model.Dug);
            Assert.True(Shows(slot, "Carrot_0"));
            Assert.True(m_seedBag.animator.IsTriggerSet("PuffClose"));

            // The can waters it: the can pours, the plant grows a step.
            Tap(slot);
            Assert.True(slot.Model.Watered);
            Assert.True(m_can.GetComponent<Animator>().IsTriggerSet("Watering"));
            Assert.True(m_can.GetComponentInChildren<ParticleSystem>().isPlaying);
            Engine.Run(4f);
            Assert.Contains("Grow", slot.GetComponentsInChildren<Animator>().SelectMany(a => a.statesPlayed));
            Assert.True(slot.GetComponentInChildren<GardenPlantView>().growFeedbackParticles.isPlaying);

            // Leaving the garden spends the activity's time.
            float elapsed = (float)Get(Singleton<TimeController>.Instance, "m_elapsedPeriodTime");
            Go(Vector2.right, m_fruitTrees);
            // Leaving the garden adds at least 120 seconds to the period's elapsed time.
            Assert.True((float)Get(Singleton<TimeController>.Instance, "m_elapsedPeriodTime") - elapsed >= 120f);

            // At the day's end the garden is saved; the next launch brings the carrot back, a night later it is grown.
            Singleton<TimeController>.Instance.EndDay();
            Assert.Contains("\"ItemID\":\"Carrot\"", PlayerPrefs.GetString("GardenSlot0"));
            // After the relaunch, House(4) rebuilds the scene one day later; the saved carrot
            // comes back at level 1, and one more EndDay/StartDay brings Carrot_2.
            Relaunch();
            House(4);
            Go(Vector2.left, m_fruitTrees);
            Go(Vector2.left, m_garden);
            slot = Slot(0);
            Assert.Equal(1, slot.Model.Plant.Level);
            Assert.True(Shows(slot, "Carrot_1"));
            Singleton<TimeController>.Instance.EndDay();
            Singleton<TimeController>.Instance.StartDay();
            Assert.True(Shows(slot, "Carrot_2"));

            // Miffy pulls it out and holds it; the slot is empty.
            Engine.Run(7f);
            // At its last level a tap harvests. Miffy picks the plant, holds an ingredient and the
            // slot's plant is cleared.
            Tap(slot);
            Assert.True(Engine.RunUntil(() => m_miffy.GetComponent<Holder>().HeldObject != null, 15f));
            Assert.True(m_miffy.GetComponent<Animator>().IsTriggerSet("Pick"));
            Assert.NotNull(m_miffy.GetComponent<Holder>().HeldObject.GetComponentInChildren<IngredientView>());
            Assert.Null(slot.Model.Plant);
            NoErrors();
        }

        // ---- A7 ----

        [Fact]
        public void DadFollowsMiffyAndHisBasketTakesFruitFlowersAndVegetablesToTheKitchen()
        {
            // The carrot is at level 2 of 3 and the daisy at 1 of 2, so both start at their last
            // level, ready to pick.
            SavedGarden(Plant("Carrot", "Vegetables", "Items/Ingredients/Carrot", 3, 2), Plant("Daisy", "Flowers", "Items/Flowers/Daisy", 2, 1));
            House();
            Go(Vector2.left, m_fruitTrees);
            Assert.InRange(Vector3.Distance(Dad.position, m_fruitTrees.transform.position + new Vector3(-3f, 0f, 1f)), 0f, 0.5f);
            Transform basket = Dad.Find("Basket");

            // An apple picked from the tree and dropped in the basket: a kitchen ingredient and an edible of the inventory.
            IngredientView apple = m_fruitSpot.GetComponentInChildren<IngredientView>();
            Drag(apple, basket.position);
            Assert.Contains(AudioSource.playLog, p => p.clipName == "Leaves");
            Assert.Same(basket.Find("Slot0"), apple.transform.parent);
            // The dropped apple is stored as an ingredient both in memory and under the
            // "Inventory" key.
            Assert.Equal(new[] { "Apple" }, Inventory.GetIngredients().Select(i => i.ItemID));
            Assert.Contains("Apple", PlayerPrefs.GetString("Inventory"));
            Assert.True(Dad.GetComponent<Animator>().IsTriggerSet("Acknowledge"));

            // Dad follows Miffy into the garden.
            Go(Vector2.left, m_garden);
            Assert.True(Engine.RunUntil(() => !Dad.GetComponent<NavigatorBehaviour>().Moving && Vector3.Distance(Dad.position, m_garden.transform.position + new Vector3(-5f, 0f, 1.5f)) < 0.5f, 15f));
            // Of the Walk and Idle triggers, the last two must be Walk then Idle: Dad walked to
            // his garden spot and stopped.
            Assert.Equal(new[] { "Walk", "Idle" }, Dad.GetComponent<Animator>().triggersSet.Where(t => t == "Walk" || t == "Idle").TakeLast(2));

            // The daisy pulled out of its slot and dropped in the basket goes into the vase.
            GardenSlotView flowerSlot = Slot(1);
            // Sixty frames give a 30-frame hold on the basket after the finger arrives.
            Drag(flowerSlot.GetComponentInChildren<GardenPlantView>(), basket.position, 60);
            Assert.True(m_vase.HasPlant);
            Assert.Null(flowerSlot.Model.Plant);
            Assert.Same(basket.Find("Slot1"), Object.FindObjectsOfType<GardenPlantView>().Single(v => v.Model.ItemID == "Daisy").transform.parent);

            // Miffy pulls the carrot out and carries it to the basket.
            Engine.Run(1f);
            Tap(Slot(0));
            Assert.True(Engine.RunUntil(() => m_miffy.GetComponent<Holder>().HeldObject != null, 15f));
            Engine.Run(3f);
            Tap(basket);
            // Basket slots fill in order: the apple took Slot0, the daisy Slot1, so the carrot
            // lands in Slot2.
            Assert.True(Engine.RunUntil(() => basket.Find("Slot2").childCount > 0, 15f));
            Assert.Equal(new[] { "Apple", "Carrot" }, Inventory.GetIngredients().Select(i => i.ItemID));

            // The kitchen shelf shows what the inventory holds; Dad stays outside.
            Go(Vector2.right, m_fruitTrees);
            Go(Vector2.right, m_kitchen);
            Assert.Null(Dad);
            // The order follows m_shelf (Carrot, Apple, Pear) filtered to active objects, not the
            // order of the inventory.
            Assert.Equal(new[] { "Carrot", "Apple" }, m_shelf.Where(g => g.activeSelf).Select(g => g.name));

            // A new day: a new apple on the tree.
            Singleton<TimeController>.Instance.EndDay();
            Singleton<TimeController>.Instance.StartDay();
            Assert.NotNull(m_fruitSpot.GetComponentInChildren<IngredientView>());
            NoErrors();
        }

        // ---- the rules ----

        [Fact]
        public void TheKitchenKeepsTheLastThreeIngredientsBroughtEachOnce()
        {
            // Traced: Apple, Pear; the second Apple adds nothing; Orange gives Apple, Pear,
            // Orange; Carrot pushes out the oldest, leaving Pear, Orange, Carrot.
            foreach (string id in new[] { "Apple", "Pear", "Apple", "Orange", "Carrot" })
                Inventory.SaveIngredient(ItemsDefinitions.GetInstance().GetCookingIngredient(id));
            Relaunch();
            Assert.Equal(new[] { "Pear", "Orange", "Carrot" }, Inventory.GetIngredients().Select(i => i.ItemID));
        }

        [Fact]
        public void AnUngrownPlantHeldOrVisitedByMiffyIsTendedNotHarvested()
        {
            // Level 0 of 3, so the plant is not ready to harvest.
            SavedGarden(Plant("Carrot", "Vegetables", "Items/Ingredients/Carrot", 3, 0));
            House();
            Go(Vector2.left, m_fruitTrees);
            Go(Vector2.left, m_garden);
            GardenSlotView slot = Slot(0);
            Tap(slot);
            Assert.True(slot.Model.Watered);
            Engine.Run(3f);

            // The plant is pressed and lifted 3 up over 60 frames. The tap that follows makes
            // Miffy tend it, and neither the lift nor the tap pulls it out.
            Drag(slot, slot.transform.position + Vector3.up * 3f, 60);
            Tap(slot);
            Assert.True(Engine.RunUntil(() => m_miffy.GetComponent<Animator>().IsTriggerSet("TendPlant"), 15f));
            Engine.Run(5f);
            Assert.Equal(1, slot.Model.Plant.Level);
            Assert.NotNull(slot.GetComponentInChildren<GardenPlantView>());
            Assert.Null(m_miffy.GetComponent<Holder>().HeldObject);
            Assert.False(m_miffy.GetComponent<Animator>().IsTriggerSet("Pick"));
            NoErrors();
        }

        [Fact]
        public void OnDayOneTheToolsAreOutMiffyDigsWithTheTrowelAndADroppedSeedIsSown()
        {
            // On day one the tools are out too, but here Miffy digs only after she is handed the
            // trowel.
            House(1);
            Go(Vector2.left, m_fruitTrees);
            Go(Vector2.left, m_garden);
            Assert.True(m_shovel.gameObject.activeSelf && m_can.gameObject.activeSelf);
            GardenSlotView slot = Slot(0);

            Drag(m_shovel, m_miffy.transform.position + Vector3.up);
            Assert.Same(m_shovel.transform, m_miffy.GetComponent<Holder>().HeldObject);
            Tap(slot);
            Assert.True(Engine.RunUntil(() => slot.Model.Dug, 15f));
            Assert.True(m_miffy.GetComponent<Animator>().IsTriggerSet("Dig"));
            Engine.Run(5f);
            Assert.NotNull(GameObject.Find("DigEffect(Clone)"));

            // A seed bag dropped straight on the dug slot sows it, and no loose seed object is
            // left in the scene.
            Drag(m_seedBag, slot.transform.position);
            Assert.Equal("Carrot", slot.Model.Plant.ItemID);
            Assert.Null(Object.FindObjectOfType<SeedView>());
            NoErrors();
        }
    }
}
