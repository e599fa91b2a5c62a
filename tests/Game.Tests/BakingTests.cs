/*
 * Builds the house and the "ActivityBaking" scene out of code, then plays them with queued touches
 * and button taps, checking the baking activity's states, animator triggers, colours, sounds and
 * inventory along the way. BuildHouse registers BuildBakingScene, so the activity scene is made
 * only when the game loads it, and that call is the one place m_baking is assigned, which every
 * test waits on. Fill, Child, Thing and Cam supply the scene references, and Drag and Tap turn
 * components into screen points through the active camera, so each thing touched needs a collider.
 * Each test goes through StartBaking and then asserts on the fields kept here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>A3: baking with Mum, from the kitchen's cake stand to the eaten slices.</summary>
    public class BakingTests : World
    {
        /// <summary>
        /// Layer indices put straight on GameObjects: Thing puts every tappable on Interactive and
        /// Miffy goes on Character, next to the masks built from layer names in BuildHouse.
        /// </summary>
        const int Interactive = 13, Character = 8;
        CharacterBehaviour m_miffy;
        EnvironmentManager m_rooms;
        Environment m_kitchen;
        PressableCookActivity m_cook;
        ActivityUI m_ui;
        /// <summary>
        /// Assigned only in BuildBakingScene; the tests end by waiting for it to compare equal to
        /// null, as a destroyed UnityEngine.Object does.
        /// </summary>
        BakingActivityManager m_baking;
        CosmeticEquipment m_backpack;

        // ---- the scenes ----

        /// <summary>The boot, then what the house scene holds for baking: systems, camera, Miffy, the living room and the kitchen.</summary>
        void BuildHouse(int daysElapsed)
        {
            // Stored before GameLoader is made, so the day count is already there when the game
            // starts; StartBaking passes 1 for the day-one rules and 2 otherwise.
            PlayerPrefs.SetInt("DaysElapsed", daysElapsed);
            Make<GameLoader>("GameLoader");
            SceneManager.SetBuildScenes("Boot", "Intro", "MiffysDay", "ActivityBaking");
            // Loading "ActivityBaking" has to run BuildBakingScene, the one place m_baking is set;
            // without it StartBaking's wait never sees the activity.
            SceneManager.RegisterSceneBuilder("ActivityBaking", BuildBakingScene);
            // Everything made inside the callback exists before the single Step that follows.
            Engine.Build(() =>
            {
                GameObject sys = Make("Systems", typeof(InputHandler), typeof(SelectionManager), typeof(LayerMasksDefinitions),
                    typeof(EffectsManager), typeof(NarratorManager), typeof(TutorialManager));
                var input = sys.GetComponent<InputHandler>();
                var masks = sys.GetComponent<LayerMasksDefinitions>();
                masks.interactiveLayerMask = LayerMask.GetMask("Interactive");
                masks.interactiveAndCharacterLayerMask = LayerMask.GetMask("Interactive", "Character");
                // Set returns the object it is given, which lets the calls nest and lets the
                // result be stored, as drag and movement are.
                Set(sys.AddComponent<WorldInteractionManager>(), "m_inputHandler", input);
                var drag = Fill(Set(Set(sys.AddComponent<DragManager>(), "m_inputHandler", input), "m_selectionManager", sys.GetComponent<SelectionManager>()));

                GameObject miffy = Make("Miffy", typeof(Animator), typeof(Holder), typeof(CosmeticEquipmentHolder), typeof(PressableObject),
                    typeof(CharacterRecipient), typeof(CharacterBehaviourAudioClips), typeof(CharacterExpressions), typeof(BoxCollider));
                miffy.layer = Character;
                // Drags onto Miffy aim at this collider's centre, one unit above her position.
                miffy.GetComponent<BoxCollider>().center = Vector3.up;
                Make<BoxCollider>("Body", miffy.transform).gameObject.layer = 15; // CharacterBody
                var clips = miffy.GetComponent<CharacterBehaviourAudioClips>();
                clips.VoiceGiggles = Vo("VO/MIFFY_GIGGLE");
                // Every field of KitchenVoiceOvers gets the same four references, so whichever
                // kitchen line plays, its key is VO/MUM_BAKING, which Played("MUM_BAKING") looks
                // for.
                foreach (FieldInfo f in typeof(CharacterBehaviourAudioClips.KitchenVoiceOvers).GetFields()) f.SetValue(clips.Kitchen, Vo("VO/MUM_BAKING"));
                var animator = miffy.GetComponent<Animator>();
                m_miffy = miffy.AddComponent<CharacterBehaviour>();
                Set(Set(m_miffy, "m_animator", animator), "m_audioClips", clips);
                m_miffy.Expressions = Set(miffy.GetComponent<CharacterExpressions>(), "m_animator", animator);
                m_miffy.HeadLookAt = Make<LookAtOverride>("Head", miffy.transform);
                // Fill runs after the explicit Sets, so only references still empty get made-up
                // children.
                Fill(m_miffy); Fill(miffy.GetComponent<Holder>()); Fill(miffy.GetComponent<CharacterRecipient>());
                m_backpack = Make<CosmeticEquipment>("Backpack", miffy.transform);
                // Marked as using the BACK slot; the day-one test expects the backpack inactive on
                // the chair and active again once the activity ends.
                m_backpack.GetSlotsUsed().Add(CosmeticEquipment.CosmeticEquipmentSlotType.BACK);

                // The living room at x -30 is where Miffy starts (m_currentEnvironment below);
                // StartBaking moves her to the kitchen at x 0.
                Environment livingRoom = Room("MiffyLivingRoom", -30f);
                m_kitchen = Room("MiffyKitchen", 0f);
                GameObject camera = Make("Main Camera", typeof(Camera), typeof(CameraBehaviour));
                camera.tag = "MainCamera";
                // Turned 180° about y, it looks down -z toward things placed at z 0.
                camera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                Fill(Set(camera.GetComponent<CameraBehaviour>(), "m_character", m_miffy));
                Set(sys.AddComponent<CameraManager>(), "m_mainCamera", camera.GetComponent<Camera>());

                m_rooms = sys.AddComponent<EnvironmentManager>();
                var movement = Set(Set(Set(sys.AddComponent<CharacterMovementManager>(), "m_inputHandler", input), "m_dragEnvironmentManager", m_rooms), "m_controlledNavigator", m_miffy);
                // These seven fields are set on the environment manager by name before Fill, so
                // Fill leaves them as given.
                foreach (var (field, value) in new (string, object)[] { ("m_inputHandler", input), ("m_selectionManager", sys.GetComponent<SelectionManager>()),
                    ("m_dragManager", drag), ("m_movementManager", movement), ("m_currentEnvironment", livingRoom), ("m_character", m_miffy),
                    ("m_tutorialManager", sys.GetComponent<TutorialManager>()) })
                    Set(m_rooms, field, value);
                Fill(m_rooms);

                ((AudioSource)Get(Fill(Make<AudioManager>("Audio")), "m_voiceAudioSource")).gameObject.AddComponent<AudioReverbFilter>();
                Fill(Make<ScreenTransitionManager>("ScreenTransition")).transitionColors = new[] { Color.red, Color.blue, Color.yellow, Color.black };
                // ActivityUI's empty Button fields, m_buttonNext and m_buttonCancel among them,
                // get children named after the fields; TapButton reads them back by those names.
                m_ui = Fill(Make<ActivityUI>("ActivityUI"));

                // The cake stand StartBaking taps; it is given the environment manager, the
                // kitchen and one Mum clip before Fill.
                m_cook = Thing<PressableCookActivity>("CakeStand", m_kitchen.transform, 1f, 1f);
                Set(Set(Set(m_cook, "m_environmentManager", m_rooms), "m_kitchenEnvironment", m_kitchen), "m_mumAudioClips", new[] { Clip("MumHello") });
                Fill(m_cook);
            });
            Engine.Step();
            // Input is opened by hand here; the end of the first test checks it is open again
            // after the activity.
            WorldInteractionManager.GetInstance().SuspendInput = false; // as the morning's wake-up leaves it
        }

        /// <summary>What the "ActivityBaking" scene holds: the table, its ingredients, the oven, the cake, Mum and the cameras.</summary>
        void BuildBakingScene()
        {
            // The root carries an Environment; the first test expects it to become the current
            // environment during the activity.
            Transform root = new GameObject("ActivityBaking", typeof(Environment)).transform;
            // At x 50 the activity sits apart from the living room (-30) and the kitchen (0).
            root.position = new Vector3(50f, 0f, 0f);
            var b = m_baking = root.gameObject.AddComponent<BakingActivityManager>();
            b.m_standardCakeColor = new Color(1f, 0.9f, 0.6f);
            b.m_chocolateCakeColor = new Color(0.4f, 0.2f, 0.1f);
            // Extras hang under the mixture group, toppings and icing under the decoration group,
            // so activating or deactivating a group takes its children with it.
            Transform mix = b.m_mixtureGroup = Child("Mixture", root), deco = b.m_decorationGroup = Child("Decoration", root);
            Transform extras = b.m_extraIngredientsGroup = Child("Extras", mix), toppings = b.m_toppingGroup = Child("Toppings", deco);
            b.m_icingGroup = Child("Icing", deco);

            b.m_bowlRecipient = Fill(Thing<Recipient>("Bowl", mix, 0f, 0f));
            b.m_bowlRecipient.gameObject.AddComponent<PressableObject>();
            b.m_flourBag = Thing<DraggableObject>("Flour", mix, -2f, 1.5f);
            b.m_cocoaBag = Thing<DraggableObject>("Cocoa", mix, -1f, 1.5f);
            b.m_milkBox = Thing<DraggableObject>("Milk", mix, 1f, 1.5f);
            b.m_eggBox = Child("EggBox", mix, 2f, 1.5f);
            // A single egg, so m_eggs[0] is the only one the tests use.
            b.m_eggs = new[] { Set(Thing<IngredientView>("Egg", b.m_eggBox, 0f, 0f), "m_modelId", "Egg") };
            b.m_eggs[0].gameObject.AddComponent<Animator>();
            // Two pivots for extras; the tests find the inventory's fruit as an IngredientView
            // under the first.
            b.m_extraIngredientPivots = new[] { Child("Extra1", extras, -1f, 3f), Child("Extra2", extras, 1f, 3f) };

            b.m_cakeRecipient = Fill(Thing<Recipient>("Plate", deco, 0f, -0.5f));
            b.m_cakeWhole = Thing<PressableObject>("CakeWhole", deco, 0f, 0.5f).gameObject;
            b.m_cakeToppingPivots = new[] { Child("OnCake", b.m_cakeWhole.transform, 0f, 0.5f) };
            b.m_cakeSliced = Child("CakeSliced", deco).gameObject;
            // Two slices at x -0.5 and 0.5: the first test drags the first to Miffy and the second
            // to Mum's mouth.
            b.m_slices = new[] { -0.5f, 0.5f }.Select(x => Thing<DraggableObject>("Slice", b.m_cakeSliced.transform, x, 0.5f)).ToArray();
            // Each slice is made edible and gets a renderer with three empty material slots; the
            // cocoa test reads the slices' EdibleObject.mainColor.
            b.m_sliceRenderers = b.m_slices.Select(s => { s.gameObject.AddComponent<EdibleObject>(); var r = s.gameObject.AddComponent<MeshRenderer>(); r.sharedMaterials = new Material[3]; return (Renderer)r; }).ToArray();
            b.m_icings = new[] { -3f, 3f }.Select(x => Thing<DraggableObject>("IcingBag", b.m_icingGroup, x, 2.5f)).ToArray();
            foreach (DraggableObject icing in b.m_icings) icing.gameObject.AddComponent<Animator>();
            b.m_icingColors = new[] { Color.magenta, Color.cyan };
            b.m_toppingIngredientsPivots = new[] { Child("Topping1", toppings, -2f, 1.5f), Child("Topping2", toppings, 2f, 1.5f) };
            // The four fields share one list, so a colour set through any of them shows through
            // all; the tests read element 0, the sponge, as fill, cake and icing colour in turn,
            // each time seeing the latest write.
            b.m_cakeRenderers = b.m_wholeCakeIcingRenderers = b.m_icingRenderers = b.m_fillPiecesRenderers =
                new List<Renderer> { Child("Sponge", b.m_cakeWhole.transform).gameObject.AddComponent<MeshRenderer>(), Child("Top", b.m_cakeWhole.transform).gameObject.AddComponent<MeshRenderer>() };

            // Mum stands at x 3 of the root; her mouth, one unit up, is the CharacterRecipient
            // slices are dragged onto.
            b.m_mumAnimator = Make<Animator>("Mum", root);
            b.m_mumAnimator.transform.localPosition = new Vector3(3f, 0f, 0f);
            Fill(Thing<CharacterRecipient>("MumMouth", b.m_mumAnimator.transform, 0f, 1f));
            b.m_mumPickTrayPosition = Child("MumAtTable", root, 3f, 0f);
            // One transform serves as chair and climb point, so StartBaking's wait for the climb
            // point is a wait for Miffy to reach the chair at x -3.
            b.m_chairPosition = b.m_chairClimbPosition = Child("Chair", root, -3f, 0f);
            b.m_tableCamera = Cam("TableCamera", root);
            b.m_ovenCamera = Cam("OvenCamera", root);
            b.m_audioSources = new[] { "Sfx1", "Sfx2", "Loop" }.Select(n => Make<AudioSource>(n, root)).ToArray();
            // The three fields share one two-clip array.
            b.m_mumHummingAudio = b.m_mumAcknowledgeAudio = b.m_eggCrackAudio = new[] { Clip("Mum1"), Clip("Mum2") };
            // The eating effect the first test finds as EatingEffect(Clone) after Mum eats.
            Set(b, "m_icingEffectPrefab", Resources.Load<EatEffect>("Effects/EatingEffect"));
            // Runs last, so the references set above stay; any other field of the listed kinds
            // still empty gets a child of root named after it.
            Fill(b);
            Fill(root.GetComponent<Environment>());
        }

        /// <summary>Every unset scene reference of these kinds a component holds: an object of its own, named after the field.</summary>
        static T Fill<T>(T c) where T : Component
        {
            // Only these types are made; arrays and lists of them are left alone, which is why
            // BuildBakingScene sets those itself.
            Type[] kinds = { typeof(Transform), typeof(GameObject), typeof(Animator), typeof(AudioSource), typeof(Camera), typeof(Renderer), typeof(Button), typeof(Image) };
            // Walks from the component's own type up to, not including, MonoBehaviour, reading
            // each level's own fields once (DeclaredOnly); c must derive from MonoBehaviour for
            // the walk to end there.
            for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields Unity would serialize (public or [SerializeField]) are touched,
                    // and any already holding a live Object are kept; values that are not Objects
                    // read as null through the cast.
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) as Object != null) continue;
                    // An empty AudioClip is loaded by the field's name; it then falls out at the
                    // next check, since AudioClip is not a listed kind.
                    if (f.FieldType == typeof(AudioClip)) f.SetValue(c, Clip(f.Name));
                    if (!kinds.Contains(f.FieldType)) continue;
                    Transform child = Child(f.Name, c.transform);
                    // Example: a Button field m_buttonNext gets a child "m_buttonNext" with a
                    // Button added; a GameObject or Transform field takes the child itself, and a
                    // Renderer field gets a MeshRenderer, Renderer being abstract in Unity.
                    f.SetValue(c, f.FieldType == typeof(GameObject) ? child.gameObject : f.FieldType == typeof(Transform) ? child
                        : (object)child.gameObject.AddComponent(f.FieldType == typeof(Renderer) ? typeof(MeshRenderer) : f.FieldType));
                }
            return c;
        }

        static Transform Child(string name, Transform parent, float x = 0f, float y = 0f)
        {
            Transform t = new GameObject(name).transform;
            // false keeps the object's local values, so the position set next is relative to
            // parent, with z always 0.
            t.SetParent(parent, false);
            t.localPosition = new Vector3(x, y, 0f);
            return t;
        }

        /// <summary>A tappable thing on the interactive layer.</summary>
        static T Thing<T>(string name, Transform parent, float x, float y) where T : Component
        {
            Transform t = Child(name, parent, x, y);
            // On the Interactive layer and with a 0.8 cube collider, whose centre ScreenOf
            // projects.
            t.gameObject.layer = Interactive;
            t.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 0.8f);
            return t.gameObject.AddComponent<T>();
        }

        static Environment Room(string name, float x)
        {
            var room = Fill(Make<Environment>(name));
            room.transform.position = new Vector3(x, 0f, 0f);
            return room;
        }

        static Camera Cam(string name, Transform parent)
        {
            Transform t = Child(name, parent, 0f, 1f);
            // Ten units out along z and one up; turned 180° about y, it looks back along -z at the
            // objects on z 0.
            t.localPosition += new Vector3(0f, 0f, 10f);
            t.rotation = Quaternion.Euler(0f, 180f, 0f);
            t.gameObject.tag = "MainCamera";
            var cam = t.gameObject.AddComponent<Camera>();
            // Off until the activity enables it; the first test asserts that for the table camera.
            cam.enabled = false;
            return cam;
        }

        /// <summary>
        /// Clips come from Resources under Audio/Baking; Fill's clip fields use this with the field
        /// name.
        /// </summary>
        static AudioClip Clip(string name) { return Resources.Load<AudioClip>("Audio/Baking/" + name); }
        /// <summary>
        /// Four entries with the same key, so any index read gives that key.
        /// </summary>
        static VoiceOverItemReference[] Vo(string key) { return Enumerable.Range(0, 4).Select(i => new VoiceOverItemReference { Reference = key }).ToArray(); }

        // ---- the player's hands ----

        static Vector2 ScreenOf(Component c) { return CameraManager.GetInstance().GetActiveCamera().WorldToScreenPoint(c.GetComponent<Collider>().bounds.center); }

        /// <summary>A finger on c, moved onto another thing (a drag) or lifted at once (a tap); then time for the next one.</summary>
        static void Drag(Component c, Component onto)
        {
            // Both points are worked out before the touch begins, so a target that moves during
            // the drag is still aimed at where it was.
            Vector2 from = ScreenOf(c), to = ScreenOf(onto);
            // One Step per queued touch keeps each phase in its own frame.
            Input.QueueTouch(from, TouchPhase.Began);
            Engine.Step();
            // A tap (c == onto) skips the moves: Began and Ended at one point. Otherwise ten
            // moves, each i/10 of the way, the tenth on to; from (100,0) to (200,0) gives 110,
            // 120, … 200.
            for (int i = 1; i <= 10 && c != onto; i++)
            {
                Input.QueueTouch(Vector2.Lerp(from, to, i / 10f), TouchPhase.Moved);
                Engine.Step();
            }
            Input.QueueTouch(to, TouchPhase.Ended);
            Engine.Step();
            // Assertions right after a Tap or Drag see the state 0.6 s after lifting.
            Engine.Run(0.6f);
        }

        static void Tap(Component c) { Drag(c, c); }

        /// <summary>Into the kitchen (Mum comes), a tap on the cake stand: the transition loads the activity and Miffy climbs her chair.</summary>
        GameObject StartBaking(int daysElapsed, params string[] edibles)
        {
            BuildHouse(daysElapsed);
            // Items are added before the activity exists; the tests then find them in it (the
            // apple on an extra pivot) or, for Cheese on day one, in a warning.
            foreach (string name in edibles) InventoryManager.Instance.Add(new EdibleItem { Name = name });
            m_rooms.MoveToEnvironment(m_kitchen);
            // Found after entering the kitchen and before the tap, so the caller can check later
            // that the kitchen's Mum was destroyed.
            GameObject mum = GameObject.Find("Mum(Clone)");
            Tap(m_cook);
            // Up to 10 s: the activity scene must be loaded (m_baking set) and Miffy exactly on
            // the climb point.
            Assert.True(Engine.RunUntil(() => m_baking != null && m_miffy.transform.position == m_baking.m_chairClimbPosition.position, 10f));
            return mum;
        }

        /// <summary>
        /// Polls m_baking.m_state, so m_baking must already be set.
        /// </summary>
        bool RunUntil(BakingActivityManager.BakingState state, float seconds) { return Engine.RunUntil(() => m_baking.m_state == state, seconds); }
        /// <summary>
        /// True if any logged play has exactly this clip name.
        /// </summary>
        static bool Played(string clip) { return AudioSource.playLog.Any(p => p.clipName == clip); }
        static string[] Edibles() { return InventoryManager.Instance.All<EdibleItem>().Select(e => e.Name).ToArray(); }
        /// <summary>
        /// Reads a Button field of ActivityUI by name and taps its GameObject through the event
        /// system, not through a world touch.
        /// </summary>
        void TapButton(string field) { EventSystem.Tap(((Button)Get(m_ui, field)).gameObject); }

        // ---- the job ----

        [Fact]
        public void BakingWithMumFromTheCakeStandToTheEatenSlices()
        {
            GameObject mum = StartBaking(2, "Apple");
            Assert.NotNull(mum);
            // NotNull looks at the C# reference, while == on a UnityEngine.Object is also true
            // once it is destroyed; together they say the kitchen's Mum was found and is gone now.
            Assert.True(mum == null); // Mum of the kitchen leaves the room to the activity's own
            // Rooms stay locked and the activity root is the current environment; both are checked
            // back at the end.
            Assert.True(m_rooms.Locked);
            Assert.Same(m_baking.GetComponent<Environment>(), m_rooms.CurrentEnvirontment);
            Assert.True(m_baking.m_tableCamera.enabled);
            Assert.True(Played("MUM_BAKING")); // BakingStart

            // Three taps on flour, milk and egg; Mixing is then awaited for up to 5 s.
            Tap(m_baking.m_flourBag);
            Tap(m_baking.m_milkBox);
            Tap(m_baking.m_eggs[0]);
            Assert.True(RunUntil(BakingActivityManager.BakingState.Mixing, 5f));
            Assert.True(m_miffy.GetComponent<Animator>().IsTriggerSet("BeginStirring"));
            Assert.True(Played("Baking"));
            // The same 4 s wait precedes the extra in each test that uses one.
            Engine.Run(4f);
            IngredientView apple = m_baking.m_extraIngredientPivots[0].GetComponentInChildren<IngredientView>();
            Tap(apple);
            Assert.True(RunUntil(BakingActivityManager.BakingState.DroppingMixture, 10f));
            // m_usedIngredients keeps the order things went in, the extra last.
            Assert.Equal(new[] { "Flour", "Milk", "Egg", "Apple" }, m_baking.m_usedIngredients.Select(i => i.ItemID));
            // The standard colour set on the manager is (1, 0.9, 0.6), so with the apple only red
            // differs.
            Assert.Equal(new Color(0.95f, 0.9f, 0.6f, 1f), m_baking.m_fillPiecesRenderers[0].material.color);

            Tap(m_baking.m_bowlRecipient);
            // Checked at once after the tap, while reaching Icing may take up to 40 s.
            Assert.True(m_baking.m_bowlAnimator.IsTriggerSet("PouringEnd"));
            Assert.True(RunUntil(BakingActivityManager.BakingState.Icing, 40f));
            Assert.True(m_baking.m_mumAnimator.IsTriggerSet("PutCakeInOven"));
            Assert.True(m_baking.m_raisingDough.gameObject.activeSelf);
            Tap(m_baking.m_cakeWhole.transform);
            // Either icing colour passes; which one the cake gets is not fixed here.
            Assert.Contains(m_baking.m_icingRenderers[0].material.color, m_baking.m_icingColors);
            Assert.True(RunUntil(BakingActivityManager.BakingState.Toppings, 10f));
            Engine.Run(1f);
            Tap(m_baking.m_toppingIngredientsPivots[0].GetComponentInChildren<IngredientView>());
            // The apple's copy is parented to the cake's topping pivot as its first child.
            Assert.Equal("Apple(Clone)", m_baking.m_cakeToppingPivots[0].GetChild(0).name);

            TapButton("m_buttonNext");
            // Next gives Served immediately, without waiting.
            Assert.Equal(BakingActivityManager.BakingState.Served, m_baking.m_state);
            // Offset between the stored period time and Time.time before eating, so real seconds
            // that pass later cancel out of the final comparison.
            float spent = (float)Get(TimeController.Instance, "m_elapsedPeriodTime") - Time.time;
            Drag(m_baking.m_slices[0], m_miffy);
            Assert.True(m_miffy.GetComponent<Animator>().IsTriggerSet("Expression_Chew"));
            // Slice 1 goes to Mum's mouth, found as the CharacterRecipient under her animator.
            Drag(m_baking.m_slices[1], m_baking.m_mumAnimator.GetComponentInChildren<CharacterRecipient>());
            Assert.True(m_baking.m_mumAnimator.IsTriggerSet("Eat"));
            Assert.NotNull(GameObject.Find("EatingEffect(Clone)"));

            Assert.True(Engine.RunUntil(() => m_baking == null, 10f));
            Engine.Run(0.5f);
            // Beyond real time, the period clock moved 120 s since spent was read; the int
            // argument compares to one decimal place.
            Assert.Equal(120f, (float)Get(TimeController.Instance, "m_elapsedPeriodTime") - Time.time - spent, 1);
            // Only a Chocolate edible is left afterwards; the apple is gone, and the saved
            // inventory holds no Flour entry.
            Assert.Equal(new[] { "Chocolate" }, Edibles());
            Assert.DoesNotContain("<Name>Flour</Name>", PlayerPrefs.GetString("Inventory"));
            // The rest checks the activity's changes undone: scene unloaded, rooms unlocked, back
            // in the kitchen with its Mum, main camera active, input on, and nothing logged as
            // error or exception.
            Assert.False(SceneManager.GetSceneByName("ActivityBaking").isLoaded);
            Assert.False(m_rooms.Locked);
            Assert.Same(m_kitchen, m_rooms.CurrentEnvirontment);
            Assert.NotNull(GameObject.Find("Mum(Clone)"));
            Assert.Same(CameraManager.GetInstance().GetMainCamera(), CameraManager.GetInstance().GetActiveCamera());
            Assert.False(WorldInteractionManager.GetInstance().SuspendInput);
            Assert.DoesNotContain(Debug.Logs, l => l.type == LogType.Exception || l.type == LogType.Error);
        }

        // ---- the rules ----

        [Fact]
        public void IngredientsDraggedOverTheBowlGoInAsTappedOnesDo()
        {
            // Pear this time, so the extra's id is seen to follow the inventory.
            StartBaking(2, "Pear");
            Drag(m_baking.m_flourBag, m_baking.m_bowlRecipient);
            Drag(m_baking.m_milkBox, m_baking.m_bowlRecipient);
            // A drop onto the bowl counts as a tap: after two the state is still
            // DroppingIngredients, and the egg's drop gives Mixing at once.
            Assert.Equal(BakingActivityManager.BakingState.DroppingIngredients, m_baking.m_state);
            Drag(m_baking.m_eggs[0], m_baking.m_bowlRecipient); // cracked on hovering, in the bowl on the drop
            Assert.Equal(BakingActivityManager.BakingState.Mixing, m_baking.m_state);
            Assert.True(m_baking.m_flourBagAnimator.IsTriggerSet("Open"));
            Assert.True(m_baking.m_milkFlowAnimator.IsTriggerSet("PourCurved"));

            Engine.Run(4f);
            Drag(m_baking.m_extraIngredientPivots[0].GetComponentInChildren<IngredientView>(), m_baking.m_bowlRecipient);
            Assert.Equal(new[] { "Flour", "Milk", "Egg", "Pear" }, m_baking.m_usedIngredients.Select(i => i.ItemID));
            Assert.True(RunUntil(BakingActivityManager.BakingState.DroppingMixture, 10f));
            // Only exceptions are ruled out here, not errors.
            Assert.DoesNotContain(Debug.Logs, l => l.type == LogType.Exception);
        }

        [Fact]
        public void CocoaMakesAChocolateCakeAndNextSkipsTheExtrasAndServes()
        {
            StartBaking(2, "Apple");
            // Cocoa goes in first and colours the cake and both slices right away, before the
            // other ingredients.
            Tap(m_baking.m_cocoaBag);
            Assert.Equal(m_baking.m_chocolateCakeColor, m_baking.m_cakeRenderers[0].material.color);
            Assert.All(m_baking.m_slices, s => Assert.Equal(m_baking.m_chocolateCakeColor, s.GetComponent<EdibleObject>().mainColor));
            foreach (DraggableObject main in new DraggableObject[] { m_baking.m_flourBag, m_baking.m_milkBox, m_baking.m_eggs[0] }) Tap(main);
            Assert.True(RunUntil(BakingActivityManager.BakingState.Mixing, 5f));

            Engine.Run(4f); // the apple waits, Next shows
            // Next during Mixing leads to DroppingMixture, leaving the apple unused.
            TapButton("m_buttonNext");
            Assert.True(RunUntil(BakingActivityManager.BakingState.DroppingMixture, 5f));
            Tap(m_baking.m_bowlRecipient);
            Assert.True(RunUntil(BakingActivityManager.BakingState.Icing, 40f));
            // The second icing bag gives its colour, cyan, to the cake.
            Tap(m_baking.m_icings[1]);
            Assert.Equal(Color.cyan, m_baking.m_icingRenderers[0].material.color);
            Assert.True(RunUntil(BakingActivityManager.BakingState.Toppings, 10f));
            Drag(m_baking.m_icings[0], m_miffy); // Miffy ices it herself; served and left before she is done
            TapButton("m_buttonNext");
            Assert.Equal(BakingActivityManager.BakingState.Served, m_baking.m_state);

            // Cancel from Served ends the activity; the unused apple stays in the inventory and
            // every collider under Miffy is enabled again.
            TapButton("m_buttonCancel");
            Assert.True(Engine.RunUntil(() => m_baking == null, 5f));
            Assert.Equal(new[] { "Apple" }, Edibles());
            Assert.All(m_miffy.GetComponentsInChildren<Collider>(), c => Assert.True(c.enabled));
        }

        [Fact]
        public void OnDayOneLeavingTheCakeEndsTheDayAndKeepsTheIngredients()
        {
            // Day 1 with Cheese: a warning names it, and no MUM_BAKING voice plays.
            StartBaking(1, "Cheese");
            Assert.Contains(Debug.Logs, l => l.type == LogType.Warning && l.message.Contains("'Cheese'"));
            Assert.False(Played("MUM_BAKING"));
            Assert.False(m_backpack.gameObject.activeSelf); // off for the chair
            Tap(m_baking.m_flourBag);
            // After one ingredient, Cancel shows within 5 s.
            Assert.True(Engine.RunUntil(() => ((Button)Get(m_ui, "m_buttonCancel")).gameObject.activeSelf, 5f));

            TapButton("m_buttonCancel");
            Assert.True(Engine.RunUntil(() => m_baking == null, 5f));
            // Cancelling on day one makes it night and sets DayOneCakeComplete.
            Assert.Equal(TimeController.TimePeriod.Night, TimeController.Instance.CurrentTimePeriod);
            Assert.True(TutorialManager.Instance.DayOneCakeComplete);
            // Flour is still there although it was tapped, and the backpack is active again.
            Assert.Equal(new[] { "Flour", "Chocolate", "Milk", "Egg", "Cheese" }, Edibles());
            Assert.False(m_rooms.Locked);
            Assert.True(m_backpack.gameObject.activeSelf);
        }
    }
}
