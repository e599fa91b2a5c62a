/*
 * Runs the day cycle end to end on scenes built by hand. Boot registers builders, so loading
 * "MiffysDay" or "Dreaming" builds the House or the dream objects and stores them in m_house and
 * m_dream for inspection. Components are wired by serialized field name through Fill. Builders
 * must be registered before LoadHouse, so Boot has to run first. Time moves through Engine.Step,
 * Run and RunUntil, and input through queued touches and keys. The checks then read animator
 * triggers, scene names and PlayerPrefs keys. The unlock-script tests build their XML in memory
 * and evaluate it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DayCycleTests : World
    {
        /// <summary>
        /// Each element is built by the lambda, which ignores its argument; Repeat only sets the
        /// length. Vo(2) gives two references, both to "VO/NARRATOR_PARCEL".
        /// </summary>
        static VoiceOverItemReference[] Vo(int count, string key = "NARRATOR_PARCEL") { return Enumerable.Repeat(0, count).Select(i => new VoiceOverItemReference { Reference = "VO/" + key }).ToArray(); }

        static Transform At(string name, Transform parent, float x, float y = 0f, float z = 0f)
        {
            // With a null parent the transform stays at the scene root, so localPosition is also
            // its world position.
            var t = new GameObject(name).transform;
            // worldPositionStays false keeps the local values, so the position set next is
            // measured from the parent.
            t.SetParent(parent, false);
            t.localPosition = new Vector3(x, y, z);
            return t;
        }

        /// <summary>Sets serialized fields as the scene does: name, value, name, value...</summary>
        static T Fill<T>(T target, params object[] fields) where T : Component
        {
            // Fields are read two at a time as name then value, so the list must have an even
            // length; an odd count indexes past the end at fields[i + 1].
            for (int i = 0; i < fields.Length; i += 2) Set(target, (string)fields[i], fields[i + 1]);
            return target;
        }

        /// <summary>A tappable scene object: collider on the Interactive layer at x, z.</summary>
        static T Tappable<T>(string name, float x, float z = 0f) where T : Component
        {
            var go = new GameObject(name, typeof(BoxCollider));
            go.layer = LayerMask.NameToLayer("Interactive");
            // The object has no parent, so this is its world position, which Tap projects to the
            // screen.
            go.transform.position = new Vector3(x, 0f, z);
            return go.AddComponent<T>();
        }

        // What "MiffysDay" holds that the day cycle reaches: camera and input, the bedroom and living room, audio, Miffy,
        // the bed and duvet, the delivery crate, toy chest, easel, front door, sky and screen cover.
        class House
        {
            public CharacterBehaviour Miffy;
            public Animator Duvet;
            public PressableObject Bed;
            public WakingUpManager Waking;
            public DeliveryCrate Crate;
            public TutorialManager Tutorial;
            public ToyChest Chest;
            public PressablePaintingActivity Easel;
            public DoorView Door;
            /// <summary>
            /// Four sky renderers whose z positions and material colours the clock test reads.
            /// </summary>
            public Renderer[] Sky;
            public Camera SkyCamera;
            public AudioSource Voice, Narrator;
            /// <summary>
            /// The full-screen image the transition fades; the painting test reads its alpha and
            /// colour.
            /// </summary>
            public Image Cover;
        }

        /// <summary>
        /// Reassigned by the "MiffysDay" builder on every load of that scene, so callers replace
        /// their House after each LoadHouse.
        /// </summary>
        House m_house;
        /// <summary>
        /// Set by the "Dreaming" builder each time that scene loads.
        /// </summary>
        DreamSequenceManager m_dream;

        /// <summary>
        /// Builds everything the day scene provides and returns the parts the tests touch. The
        /// string names passed to Fill must match the components' serialized fields.
        /// </summary>
        House BuildHouse()
        {
            var h = new House();
            var cam = Make<Camera>("Main Camera");
            cam.tag = "MainCamera";
            // A 180° yaw turns the camera to face negative Z, so world +X appears on the left of
            // the screen.
            cam.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            Fill(Make<CameraManager>("CameraManager"), "m_mainCamera", cam);
            var input = Make<InputHandler>("Input");
            Fill(input.gameObject.AddComponent<WorldInteractionManager>(), "m_inputHandler", input);
            // Miffy sits on the Character layer and the tappables on Interactive, so both layers
            // are in this mask.
            input.gameObject.AddComponent<LayerMasksDefinitions>().interactiveAndCharacterLayerMask = LayerMask.GetMask("Character", "Interactive");
            var selection = input.gameObject.AddComponent<SelectionManager>();
            var drag = Fill(input.gameObject.AddComponent<DragManager>(), "m_selectionManager", selection, "m_inputHandler", input);
            var movement = input.gameObject.AddComponent<CharacterMovementManager>();
            h.Tutorial = Make<TutorialManager>("TutorialManager");

            var environments = new GameObject("Environments").transform;
            // Each room gets its own floor parent under Environments, a foreground 3 units toward
            // -Z, and border limits at local x 10 (left) and -10 (right), which matches the
            // mirrored camera.
            Environment Room(string floor, string name, float x)
            {
                var room = At(name, At(floor, environments, 0f), x).gameObject.AddComponent<Environment>();
                return Fill(room, "m_midground", At("Mid", room.transform, 0f), "m_foreground", At("Front", room.transform, 0f, 0f, -3f),
                    "m_borderLimitLeft", At("Left", room.transform, 10f), "m_borderLimitRight", At("Right", room.transform, -10f));
            }
            // The living room is placed 40 units along +X from the bedroom, which sits at 0 and is
            // handed to EnvironmentManager as the current environment.
            Room("FirstFloor", "MiffyLivingRoom", 40f);
            var bedroom = Room("SecondFloor", "MiffyBedroom", 0f);

            var miffy = new GameObject("Miffy", typeof(Animator), typeof(BoxCollider), typeof(PressableObject), typeof(CharacterRecipient),
                typeof(Holder), typeof(CosmeticEquipmentHolder), typeof(CharacterBehaviourAudioClips));
            miffy.layer = LayerMask.NameToLayer("Character");
            var clips = miffy.GetComponent<CharacterBehaviourAudioClips>();
            clips.VoiceYawns = Vo(1, "MIFFY_YAWN");
            // The chained assignment makes all three bedtime fields share one single-clip array.
            clips.Bed.NarratorBedTime = clips.Bed.MiffyBedTime = clips.Bed.StartDay = Vo(1, "MIFFY_GIGGLE");
            h.Miffy = Fill(miffy.AddComponent<CharacterBehaviour>(), "m_animator", miffy.GetComponent<Animator>(), "m_audioClips", clips);
            h.Miffy.Expressions = Make<CharacterExpressions>("Face", miffy.transform);
            Fill(h.Miffy.Expressions, "m_animator", h.Miffy.Expressions.gameObject.AddComponent<Animator>());
            h.Miffy.HeadLookAt = Make<LookAtOverride>("Head", miffy.transform);

            var cameraTarget = new GameObject("CameraTarget").transform;
            var follow = Fill(cam.gameObject.AddComponent<CameraBehaviour>(), "m_target", cameraTarget, "m_character", h.Miffy);
            // CharacterMovementManager is created before this call but filled after it, because
            // the two managers refer to each other.
            var environment = Fill(Make<EnvironmentManager>("EnvironmentManager"), "m_inputHandler", input, "m_selectionManager", selection, "m_dragManager", drag,
                "m_movementManager", movement, "m_currentEnvironment", bedroom, "m_cameraTarget", cameraTarget, "m_cameraBehaviour", follow,
                "m_character", h.Miffy, "m_tutorialManager", h.Tutorial);
            Fill(movement, "m_inputHandler", input, "m_dragEnvironmentManager", environment, "m_controlledNavigator", h.Miffy);

            var audio = Make<AudioManager>("AudioManager");
            // Every source is parented under AudioManager.
            AudioSource Source(string name) { return Make<AudioSource>(name, audio.transform); }
            h.Voice = Source("Voice");
            // Only the voice source gets a reverb filter.
            h.Voice.gameObject.AddComponent<AudioReverbFilter>();
            h.Narrator = Source("Narrator");
            Fill(audio, "m_backgroundSoundA", Source("MusicA"), "m_backgroundSoundB", Source("MusicB"), "m_voiceAudioSource", h.Voice,
                "m_narratorAudioSource", h.Narrator, "m_secondaryAudioSource", Source("Secondary"), "m_mainAudioMixer", Resources.Load<AudioMixer>("Audio/MainMixer"));
            var narrator = Make<NarratorManager>("NarratorManager");

            var screen = Make<ScreenTransitionManager>("ScreenTransition");
            h.Cover = Make<Image>("ScreenCover", screen.transform);
            // These are the transition colours the screen cover can take; the painting test
            // expects the cover to be blue when the scene changes.
            Fill(screen, "m_screenCover", h.Cover, "transitionColors", new[] { Color.red, Color.blue, Color.yellow, Color.black });

            // Miffy lies at x = 0 with the bed behind her, gets up to x = -2 and goes to bed from x = -1.
            h.Bed = Tappable<PressableObject>("Bed", 0f, 2f);
            h.Duvet = Make<Animator>("Duvet", h.Bed.transform);
            // Wake pivots sit at x = -0.5·i for i 0..4, that is 0, -0.5, -1, -1.5 and -2, so
            // waking ends at -2. Bed pivots at -1 + 0.5·i give -1, -0.5 and 0, ending where she
            // lies. The tutorial voice arrays hold 1, 2, 2, 3 and 4 references.
            h.Waking = Fill(Make<WakingUpManager>("WakingUpManager"), "m_pressableObjects", new[] { miffy.GetComponent<PressableObject>(), h.Bed },
                "m_character", h.Miffy, "m_duvetAnimator", h.Duvet, "m_pressableGoToBed", h.Bed, "m_tutorialManager", h.Tutorial,
                "m_frontBedFloorCollider", Make<BoxCollider>("BedFloor"), "m_bedroomEnvironment", bedroom,
                "m_wakeUpPivots", Enumerable.Range(0, 5).Select(i => At("Wake" + i, null, -0.5f * i)).ToArray(),
                "m_goToBedPivots", Enumerable.Range(0, 3).Select(i => At("Sleep" + i, null, -1f + 0.5f * i)).ToArray(),
                "m_tutorialLetsWakeMiffy", Vo(1), "m_tutorialFirstClick", Vo(2), "m_tutorialSecondClick", Vo(2), "m_tutorialGreeting", Vo(3), "m_tutorialUnclePilotPending", Vo(4));

            h.Crate = Tappable<DeliveryCrate>("DeliveryCrate", 4f);
            // The open and closed boxes are child objects; the parcel test finds "Closed" by name
            // to check the crate starts closed.
            Fill(h.Crate, "m_environmentManager", environment, "m_narrator", narrator, "m_character", h.Miffy, "m_tutorialManager", h.Tutorial,
                "m_parcelAnimator", h.Crate.gameObject.AddComponent<Animator>(), "m_closedBox", At("Closed", h.Crate.transform, 0f).gameObject,
                "m_openBox", At("Open", h.Crate.transform, 0f).gameObject, "m_colorPrimary", new[] { Color.red },
                "parcelScreenPrefab", Resources.Load<GameObject>("Prefabs/ParcelScreen"), "m_genericVoiceOverResponses", Vo(1), "m_tutorialResponses", Vo(6));

            h.Easel = Tappable<PressablePaintingActivity>("Easel", 8f);
            h.Chest = Tappable<ToyChest>("ToyChest", -6f);
            // toyPivot is the chest's own transform, and the lid child is the object whose
            // rotation the painting test measures.
            Fill(h.Chest, "audioSource", new[] { h.Chest.gameObject.AddComponent<AudioSource>() }, "lidPivot", At("Lid", h.Chest.transform, 0f), "toyPivot", h.Chest.transform);
            h.Door = Make<DoorView>("FrontDoor");
            Fill(h.Door, "animator", h.Door.gameObject.AddComponent<Animator>(), "audioSource", h.Door.gameObject.AddComponent<AudioSource>(), "m_tutorialManager", h.Tutorial);

            var sky = Make<SkyManager>("Sky");
            // The cast turns the MeshRenderers into the Renderer[] that m_skyRenderers takes.
            h.Sky = Enumerable.Range(0, 4).Select(i => (Renderer)Make<MeshRenderer>("Sky" + i, sky.transform)).ToArray();
            h.SkyCamera = Make<Camera>("SkyCamera");
            // One colour per period; after the afternoon change the clock test expects the sky
            // camera background to be yellow.
            Fill(sky, "m_skyRenderers", h.Sky, "m_skyCamera", h.SkyCamera, "m_skyColorMorning", Color.white, "m_skyColorAfternoon", Color.yellow,
                "m_skyColorEvening", Color.red, "m_skyColorNight", Color.black);
            return h;
        }

        // "Dreaming": camera, input, screen cover, Miffy's pivot with her star trigger, and the prefabs the dream spawns
        // (under an inactive holder, as prefab assets are: their copies are active).
        DreamSequenceManager BuildDream()
        {
            var cam = Make<Camera>("DreamCamera");
            cam.tag = "MainCamera";
            Fill(Make<CameraManager>("CameraManager"), "m_mainCamera", cam);
            var input = Make<InputHandler>("Input");
            Fill(input.gameObject.AddComponent<WorldInteractionManager>(), "m_inputHandler", input);
            // The dream raycasts Character and Stars in place of Interactive.
            input.gameObject.AddComponent<LayerMasksDefinitions>().interactiveAndCharacterLayerMask = LayerMask.GetMask("Character", "Stars");
            var screen = Make<ScreenTransitionManager>("ScreenTransition");
            Fill(screen, "m_screenCover", Make<Image>("ScreenCover", screen.transform), "transitionColors", new[] { Color.red, Color.blue });

            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject Prefab(string name, params Type[] types)
            {
                // AutoRotate is added to every prefab on top of the types asked for, and each gets
                // a "Model" child with a MeshRenderer.
                var go = new GameObject(name, types.Append(typeof(AutoRotate)).ToArray());
                go.transform.SetParent(prefabs.transform, false);
                Make<MeshRenderer>("Model", go.transform);
                return go;
            }
            var d = Make<DreamSequenceManager>("DreamSequence");
            d.starPrefabs = new[] { Prefab("Star", typeof(BoxCollider), typeof(TimerEvent), typeof(DreamStar)) };
            // Only the star prefab carries the "Star" tag; clouds share the DreamStar component
            // but not the tag.
            d.starPrefabs[0].tag = "Star";
            // Clouds and cloud trails use one shared array.
            d.cloudPrefabs = d.cloudTrailPrefabs = new[] { Prefab("Cloud", typeof(TimerEvent), typeof(DreamStar)) };
            d.shootingStarPrefab = Prefab("ShootingStar");
            d.rewardCharacterPrefabs = new[] { Prefab("Snuffy") };
            d.specialStarColor = new[] { Color.yellow };
            d.starColor = Color.white;
            d.cameraOffset = new Vector3(0f, 0f, -10f);
            d.activityCamera = cam;
            // Miffy starts at y 3, halfway between MinFloat at 0 and MaxFloat at 6, which the Hold
            // checks rely on.
            d.characterPivot = At("Miffy", null, 0f, 3f);
            d.characterAnimator = d.characterPivot.gameObject.AddComponent<Animator>();
            d.characterPressable = d.characterPivot.gameObject.AddComponent<PressableObject>();
            d.characterAudioSource = d.characterPivot.gameObject.AddComponent<AudioSource>();
            d.characterExpressions = Fill(Make<CharacterExpressions>("Face", d.characterPivot), "m_animator", d.characterAnimator);
            Make<LookAtOverride>("Head", d.characterPivot);
            d.characterTrigger = Make<TriggerEvent>("StarTrigger", d.characterPivot);
            // The box is 8 tall around the pivot, so it reaches 4 units above and below Miffy.
            var trigger = d.characterTrigger.gameObject.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = new Vector3(2f, 8f, 4f);
            // A kinematic Rigidbody lets the trigger collider report overlaps while physics does
            // not move it.
            d.characterTrigger.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            d.lookAtTrigger = Make<TriggerEvent>("LookTrigger", d.characterPivot);
            d.minFloatPosition = At("MinFloat", null, 0f, 0f);
            d.maxFloatPosition = At("MaxFloat", null, 0f, 6f);
            // Stars and clouds spawn into one shared world-root group.
            d.starGroup = d.cloudGroup = At("Sky", null, 0f);
            d.starGroupPivot = Make<AutoRotate>("StarPivot", d.characterPivot).transform;
            // buttonCancel is assigned through Fill, as it is not set directly like the other
            // fields.
            Fill(d, "buttonCancel", new GameObject("Door"));
            d.musicIntro = Make<AudioSource>("MusicIntro", d.transform);
            d.musicIntro.clip = Resources.Load<AudioClip>("Audio/Music/DreamIntro");
            d.musicLoop = Make<AudioSource>("MusicLoop", d.transform);
            d.sfxSources = new[] { Make<AudioSource>("Sfx", d.transform) };
            // Ten star sounds, loaded as Star0 to Star9.
            d.starSFX = Enumerable.Range(0, 10).Select(i => Resources.Load<AudioClip>("Audio/Dream/Star" + i)).ToArray();
            d.miffyHighSpeedVO = new[] { Resources.Load<AudioClip>("Audio/Dream/Whee") };
            return d;
        }

        /// <summary>The start as the Player does it: the boot scene (GameLoader); the scenes build as registered here.</summary>
        void Boot(int daysElapsed = 0)
        {
            // DaysElapsed is written only when it is positive, so Boot() keeps whatever value is
            // already stored.
            if (daysElapsed > 0) PlayerPrefs.SetInt("DaysElapsed", daysElapsed);
            // "Boot" is listed first, so LoadScene(0) below loads the boot scene with its
            // GameLoader.
            SceneManager.SetBuildScenes("Boot", "Intro", "MiffysDay", "Dreaming", "PaintingActivity");
            SceneManager.RegisterSceneBuilder("Boot", () => new GameObject("GameLoader").AddComponent<GameLoader>());
            // The lambdas assign the fields on every build, so each reload gives fresh objects.
            SceneManager.RegisterSceneBuilder("MiffysDay", () => m_house = BuildHouse());
            SceneManager.RegisterSceneBuilder("Dreaming", () => m_dream = BuildDream());
            SceneManager.LoadScene(0);
            Engine.Step();
        }

        House LoadHouse(float seconds = 2f)
        {
            // One step runs the load and the builder; the run that follows advances time. Passing
            // 0 seconds lets a test inspect the state right after the first frame.
            SceneManager.LoadScene("MiffysDay");
            Engine.Step();
            Engine.Run(seconds);
            return m_house;
        }

        /// <summary>
        /// The target's world position is projected through the active camera, so taps depend on
        /// CameraManager's current camera.
        /// </summary>
        static void Tap(Component target) { TapAt(CameraManager.GetInstance().GetActiveCamera().WorldToScreenPoint(target.transform.position)); }

        static void TapAt(Vector2 p)
        {
            // Began and Ended are queued with a step after each, so a tap spans two frames.
            Input.QueueTouch(p, TouchPhase.Began);
            Engine.Step();
            Input.QueueTouch(p, TouchPhase.Ended);
            Engine.Step();
        }

        static bool Suspended { get { return WorldInteractionManager.GetInstance().SuspendInput; } }
        static Animator Anim(Component c) { return c.GetComponent<Animator>(); }
        /// <summary>
        /// The state lives in a private field and is read back by reflection through Get.
        /// </summary>
        static WakingUpManager.SleepingState State(House h) { return (WakingUpManager.SleepingState)Get(h.Waking, "m_sleepingState"); }

        [Fact]
        public void TheDayClockMovesThroughItsPeriodsAndCountsTheDays()
        {
            Boot();
            House h = LoadHouse();
            var periods = new List<TimeController.TimePeriod>();
            TimeController.Instance.OnTimePeriodChange += periods.Add;
            Assert.Equal(1, TimeController.Instance.Day);

            // With 0.1 s steps, 235 s brings no change and the next 5 s bring Afternoon, so the
            // first boundary falls between 235 and 240 s after subscribing.
            Engine.Run(235f, 0.1f);
            Assert.Empty(periods);
            Engine.Run(5f, 0.1f);
            Assert.Equal(new[] { TimeController.TimePeriod.Afternoon }, periods);
            Assert.Equal(new[] { 10f, 10f, 11f }, h.Sky.Take(3).Select(r => r.transform.localPosition.z));
            // The extra 2.1 s let the colour change finish before the colours are read.
            Engine.Run(2.1f);
            Assert.Equal(Color.yellow, h.SkyCamera.backgroundColor);
            Assert.Equal(Color.white, h.Sky[1].material.color);

            Input.QueueKey(KeyCode.Space);
            Engine.Step();
            // EndActivity is called twice with the same crate. The later check lists Evening only
            // once, so the repeat adds no second period change.
            TimeController.Instance.EndActivity(h.Crate, 3f);
            TimeController.Instance.EndActivity(h.Crate, 3f);
            Engine.Step();
            Assert.Equal(TimeController.TimePeriod.Evening, periods.Last());
            Engine.Run(60f, 0.1f);
            Input.QueueKey(KeyCode.Space);
            Engine.Step();
            Assert.Equal(new[] { TimeController.TimePeriod.Afternoon, TimeController.TimePeriod.Evening, TimeController.TimePeriod.Night }, periods);

            TimeController.Instance.EndDay();
            // Ending the day stores the count as DaysElapsed; StartDay then advances to day 2,
            // resets to Morning and puts the first sky renderer back at z 10.
            Assert.Equal(1, PlayerPrefs.GetInt("DaysElapsed"));
            TimeController.Instance.StartDay();
            Assert.Equal((2, TimeController.TimePeriod.Morning), (TimeController.Instance.Day, TimeController.Instance.CurrentTimePeriod));
            Assert.Equal(10f, h.Sky[0].transform.localPosition.z);
            // EndActivity with 4 moves Morning straight to Afternoon within one step.
            TimeController.Instance.EndActivity(h.Crate, 4f);
            Engine.Step();
            Assert.Equal(TimeController.TimePeriod.Afternoon, TimeController.Instance.CurrentTimePeriod);
            NoErrors();
        }

        [Fact]
        public void TutorialFlagsStartFalseAreSetByTheDayAndTheParcelAndAreReadBack()
        {
            Boot(1);
            House h = LoadHouse(0f);
            // Splitting on the False marker yields one more piece than there are matches, so the
            // minus one counts 22 flags stored as False.
            Assert.Equal(22, PlayerPrefs.GetString("TutorialFlags").Split("Value=\"False\"").Length - 1);
            var set = new List<string>();
            h.Tutorial.ValueSet += (key, value) => set.Add(key + "=" + value);
            Engine.Run(2f);
            Assert.Equal(2, UnlockManager.Instance.CacheCount);

            Tap(h.Crate);
            Assert.True(Engine.RunUntil(() => !h.Crate.gameObject.activeSelf, 10f));
            // The flags are set in this order by one crate opening on day two.
            Assert.Equal(new[] { "LivingRoomUnlocked=True", "DayTwoBoxOpened=True", "FrontDoorUnlocked=True" }, set);
            Assert.True(h.Door.animator.IsTriggerSet("Open"));
            Assert.NotNull(InventoryManager.Instance.First<BathToyItem>(b => b.Prefab == "Items/BathToys/Boat"));
            Engine.Pause(true);
            NoErrors();
            Application.Quit();

            // The values saved before quitting come back when the house loads after the relaunch.
            Relaunch();
            Boot();
            h = LoadHouse();
            Assert.True(h.Tutorial.DayTwoBoxOpened && h.Tutorial.FrontDoorUnlocked && h.Tutorial.LivingRoomUnlocked);
            Assert.False(h.Tutorial.KitchenUnlocked);
            Assert.Equal(SnuffyToyType.Bone, UnlockManager.Instance.First<UnlockSnuffyToy>(t => true).SnuffyToyType);
            Assert.True(h.Crate.gameObject.activeSelf);
            // The stored living-room flag is flipped back to False, yet the next load reports it
            // as unlocked again.
            PlayerPrefs.SetString("TutorialFlags", PlayerPrefs.GetString("TutorialFlags").Replace("LivingRoomUnlocked\" Value=\"True", "LivingRoomUnlocked\" Value=\"False"));
            Assert.True(LoadHouse(0f).Tutorial.LivingRoomUnlocked);
            NoErrors();
        }

        [Fact]
        public void TheHouseWakesUpOnLoadAndAfterPaintingReturnsToTheLivingRoomAsItWas()
        {
            Boot();
            House h = LoadHouse(0f);
            // Straight after loading, Miffy's animator State is 0, the sleep state is Sleeping and
            // the day is still 0; one more step starts day 1.
            Assert.Equal(0, Anim(h.Miffy).GetInteger("State"));
            Assert.Equal((WakingUpManager.SleepingState.Sleeping, 0), (State(h), TimeController.Instance.Day));
            Engine.Step();
            Assert.Equal(1, TimeController.Instance.Day);
            // Input is still suspended at 1.4 s and free again by 1.6 s.
            Engine.Run(1.4f);
            Assert.True(Suspended);
            Engine.Run(0.2f);
            Assert.False(Suspended);

            Tap(h.Chest);
            Engine.Run(5f);
            Tap(h.Easel);
            Assert.True(Suspended);
            // At 2.5 s the cover is visible and partly faded (alpha between 0.3 and 0.7); at 3.05
            // s it is blue and the painting scene is active.
            Engine.Run(2.5f);
            Assert.True(h.Cover.gameObject.activeSelf);
            Assert.InRange(h.Cover.color.a, 0.3f, 0.7f);
            Engine.Run(0.55f);
            Assert.Equal(Color.blue, h.Cover.color);
            Assert.Equal("PaintingActivity", SceneManager.GetActiveScene().name);
            Engine.Run(1.5f);
            Assert.False(h.Cover.gameObject.activeSelf);

            // Reloading after painting puts the house back in the living room with the chest still
            // open, its lid within 1° of a 130° tilt, and the day unchanged.
            h = LoadHouse(0f);
            Assert.Equal("MiffyLivingRoom", EnvironmentManager.GetInstance().CurrentEnvirontment.name);
            Assert.True(h.Chest.IsOpen);
            Assert.True(Quaternion.Angle(Quaternion.Euler(130f, 0f, 0f), h.Chest.lidPivot.localRotation) < 1f);
            Assert.False(Suspended);
            Assert.Contains("Idle", Anim(h.Miffy).triggersSet);
            Assert.Equal(1, TimeController.Instance.Day);
            NoErrors();
        }

        [Fact]
        public void TwoTapsWakeMiffyAndAfterTheParcelBedtimeEndsTheDayIntoTheDream()
        {
            Boot();
            House h = LoadHouse();
            Animator miffy = Anim(h.Miffy);
            // The first tap sets WakeUp_1 and the second sets WakeUp, and Miffy cannot move until
            // the wake sequence ends.
            Tap(h.Miffy);
            Assert.True(miffy.IsTriggerSet("WakeUp_1"));
            Tap(h.Miffy);
            Assert.True(miffy.IsTriggerSet("WakeUp"));
            Assert.False(h.Miffy.CanMove());
            Engine.Run(11f);
            Assert.Equal(new[] { "Sit", "Unfold", "Fold" }, h.Duvet.triggersSet);
            // -2 is the last wake pivot, reached within 11 s.
            Assert.Equal(-2f, h.Miffy.transform.position.x, 2);
            Assert.Contains(h.Voice.playedClips, c => c.name.EndsWith("MIFFY_YAWN"));
            Assert.True(h.Miffy.CanMove());
            // After about 300 s in 0.25 s steps the bed collider is disabled.
            Engine.Run(290f, 0.25f);
            Assert.False(h.Bed.GetComponent<Collider>().enabled);
            Engine.Run(10f, 0.25f);
            int narrated = h.Narrator.playedClips.Count;
            Tap(h.Bed);
            // Tapping the bed before the parcel plays one narrator clip and leaves Miffy Awake.
            Assert.Equal((WakingUpManager.SleepingState.Awake, narrated + 1), (State(h), h.Narrator.playedClips.Count));

            Tap(h.Crate);
            Assert.True(Engine.RunUntil(() => !h.Crate.gameObject.activeSelf, 10f));
            Engine.Run(3f);
            Tap(h.Bed);
            Assert.True(Engine.RunUntil(() => State(h) == WakingUpManager.SleepingState.ReadyToSleep, 10f));
            Assert.True(miffy.IsTriggerSet("PrepareToSleep"));
            // Tapping an empty screen point while she is ready to sleep makes her jump from the
            // bed, and she is back to Awake within 5 s.
            TapAt(new Vector2(5f, 5f));
            Assert.True(miffy.IsTriggerSet("JumpFromBed"));
            Engine.Run(5f);
            Assert.Equal(WakingUpManager.SleepingState.Awake, State(h));
            Assert.True(h.Miffy.CanMove());

            Tap(h.Bed);
            Assert.True(Engine.RunUntil(() => State(h) == WakingUpManager.SleepingState.ReadyToSleep, 10f));
            // Going to bed takes a Miffy tap (yawn), a 3.1 s wait and a second tap; then the
            // duvet's last trigger is Sleep and the dream scene follows within 12 s.
            Tap(h.Miffy);
            Assert.True(miffy.IsTriggerSet("PrepareToSleepYawn"));
            Engine.Run(3.1f);
            Tap(h.Miffy);
            Assert.Equal(WakingUpManager.SleepingState.Sleeping, State(h));
            Assert.Equal("Sleep", h.Duvet.triggersSet.Last());
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Dreaming", 12f));
            // Sleeping stores one elapsed day and one night slept.
            Assert.Equal((1, 1), (PlayerPrefs.GetInt("DaysElapsed"), PlayerPrefs.GetInt("NightsSlept")));
            NoErrors();
        }

        [Fact]
        public void TheDreamCollectsStarsIntoCirclesAndAfterTheLastShootingStarWakesUp()
        {
            Boot();
            SceneManager.LoadScene("Dreaming");
            Engine.Run(1f);
            DreamSequenceManager d = m_dream;
            Transform miffy = d.characterPivot;
            // Holds a touch dy units above or below Miffy for 1 s, then releases it.
            void Hold(float dy)
            {
                Vector2 p = d.activityCamera.WorldToScreenPoint(miffy.position + Vector3.up * dy);
                Input.QueueTouch(p, TouchPhase.Began);
                Engine.Run(1f);
                Input.QueueTouch(p, TouchPhase.Ended);
                Engine.Step();
            }
            // Holding above lifts her from y 3 into 4.5–6.2; holding below brings her back into
            // -0.1–4.
            Hold(2f);
            Assert.InRange(miffy.position.y, 4.5f, 6.2f);
            Hold(-3f);
            Assert.InRange(miffy.position.y, -0.1f, 4f);

            // The conditions are reached in sequence: 9 stars collected, a circle formation, speed
            // factor above 2, bonus speed above 1.1, then the return to the day scene after 5
            // shooting stars.
            Assert.True(Engine.RunUntil(() => d.collectedStars.Count == 9, 90f, 0.05f));
            Assert.True(Engine.RunUntil(() => d.starFormation == DreamSequenceManager.StarFormation.Circle, 30f, 0.05f));
            Assert.True(Engine.RunUntil(() => d.speedFactor > 2f, 10f, 0.05f));
            Assert.True(Engine.RunUntil(() => (float)Get(d, "bonusMoveSpeed") > 1.1f, 10f, 0.05f));
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "MiffysDay", 400f, 0.05f));
            Assert.Equal(5, (int)Get(d, "totalShootingStars"));
            Assert.Contains("Point", d.characterAnimator.triggersSet);
            NoErrors();
        }

        /// <summary>
        /// E("SetBool", "&lt;Key&gt;A&lt;/Key&gt;") yields &lt;Expression
        /// Type="SetBool"&gt;&lt;Key&gt;A&lt;/Key&gt;&lt;/Expression&gt;.
        /// </summary>
        static string E(string type, string properties) { return "<Expression Type=\"" + type + "\">" + properties + "</Expression>"; }

        // Scripts as Data/Unlockables holds them; each ends by setting PlayerPrefs key <name> when all its checks pass.
        static List<UnlockScript> Scripts(params (string name, string expressions)[] items)
        {
            // Each item gets its name, a StartDay trigger, the given expressions and a trailing
            // SetBool that writes the name as true. It is then deserialized from a UTF-8 memory
            // stream.
            string xml = "<UnlockScripts>" + string.Concat(items.Select(i => "<Item><Name>" + i.name + "</Name><EvaluationTrigger>StartDay</EvaluationTrigger><Expressions>"
                + i.expressions + E("SetBool", "<Key>" + i.name + "</Key><Value>true</Value>") + "</Expressions></Item>")) + "</UnlockScripts>";
            return UnlockScriptDeserializer.Deserialize(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));
        }

        [Fact]
        public void ChecksCompareWithTheirOperatorsAndInvertAndAScriptStopsAtItsFirstFalseCheck()
        {
            PlayerPrefs.SetInt("Days", 5);
            PlayerPrefs.SetString("Who", "Miffy");
            // Dates are today plus offset in yyyy/MM/dd form.
            string Day(int offset) { return DateTime.Now.AddDays(offset).ToString("yyyy/MM/dd"); }
            string Int(string op, int value, bool invert = false) { return E("CheckInt", "<Key>Days</Key><Operator>" + op + "</Operator><Value>" + value + "</Value><Invert>" + invert + "</Invert>"); }
            string Date(int offset, string op) { return E("CheckDate", "<Date>" + Day(offset) + "</Date><Operator>" + op + "</Operator>"); }
            string Range(int from, int to, bool invert = false) { return E("CheckDateRange", "<StartDate>" + Day(from) + "</StartDate><EndDate>" + Day(to) + "</EndDate><Invert>" + invert + "</Invert>"); }
            string Who(string check, bool invert = false) { return E(check, "<Key>Who</Key><Value>Miffy</Value><Invert>" + invert + "</Invert>"); }
            // With Days = 5, Greater 4 and Equals 5 pass, Less 5 fails and inverted Equals fails.
            // Tomorrow counts as Greater but not as Less. Pet is unset, so inverted KeyHasValue
            // and CheckBool false both pass. Inverting the backwards range (tomorrow to yesterday)
            // still fails.
            var scripts = Scripts(("IntGreater", Int("Greater", 4)), ("IntLess", Int("Less", 5)), ("IntEquals", Int("Equals", 5)), ("IntEqualsInverted", Int("Equals", 5, true)),
                ("DateToday", Date(0, "Equals")), ("DateAhead", Date(1, "Greater")), ("DatePast", Date(1, "Less")),
                ("InRange", Range(-1, 1)), ("InRangeInverted", Range(-1, 1, true)), ("BackwardsRange", Range(1, -1, true)),
                ("Name", Who("CheckString")), ("NameInverted", Who("CheckString", true)), ("HasName", Who("CheckKeyHasValue")),
                ("HasNoPet", E("CheckKeyHasValue", "<Key>Pet</Key><Invert>true</Invert>")), ("HasPet", E("CheckKeyHasValue", "<Key>Pet</Key>")), ("NoPetFlag", E("CheckBool", "<Key>Pet</Key><Value>false</Value>")),
                ("Stopped", Int("Less", 5) + E("SetInt", "<Key>Count</Key>")),
                ("Counted", E("SetInt", "<Key>Count</Key>") + E("SetInt", "<Key>Count</Key>") + E("SetInt", "<Key>Set</Key><Increment>false</Increment><Value>7</Value>")));
            foreach (UnlockScript script in scripts) script.Evaluate(UnlockManager.Instance);

            Assert.Equal(new[] { "IntGreater", "IntEquals", "DateToday", "DateAhead", "InRange", "Name", "HasName", "HasNoPet", "NoPetFlag", "Counted" },
                scripts.Select(x => x.Name).Where(n => PlayerPrefs.GetInt(n) == 1));
            // Count is 2 and not 3: Stopped fails its Less check before its SetInt runs, and
            // Counted's two SetInts add one each. Set is 7 because its Increment is false.
            Assert.Equal((2, 7), (PlayerPrefs.GetInt("Count"), PlayerPrefs.GetInt("Set")));
            NoErrors();
        }

        [Fact]
        public void ADayCachesItsFreeItemsOnceAndTheCacheIsReadBackWithEveryItemType()
        {
            Boot(2);
            // Day two's start caches two items: a red hat for the head slot and a sunflower seed.
            TimeController.Instance.StartDay();
            Assert.Equal(2, UnlockManager.Instance.CacheCount);
            Assert.Equal(ClothingItemSlotType.Head, UnlockManager.Instance.First<UnlockClothing>(c => c.Resource == "Items/Clothing/Hat_Red").SlotType);
            Assert.NotNull(UnlockManager.Instance.First<UnlockSeed>(c => c.SeedType == "Sunflower"));
            TimeController.Instance.StartDay();
            Scripts(("Again", E("UnlockSeed", "<SeedType>Sunflower</SeedType>") + E("UnlockSeed", "<SeedType>Carrot</SeedType>")
                + E("UnlockEdible", "<Name>Pear</Name>") + E("UnlockEdible", "<Name>Pear</Name>")))[0].Evaluate(UnlockManager.Instance);
            // Four unlock expressions, two of them repeats, take the cache from 2 to 3.
            Assert.Equal(3, UnlockManager.Instance.CacheCount);
            Assert.Equal(1, PlayerPrefs.GetInt("Again"));

            Relaunch();
            // A cache written by hand is parsed on boot, including the probability 0.5 and the
            // treat's toy type.
            PlayerPrefs.SetString("UnlockCache", "<Cache>" + E("UnlockBubbleBath", "<Color>Red</Color>") + E("UnlockFremiumEdible", "<Probability>0.5</Probability><Name>Cake</Name>")
                + E("UnlockFremiumSnuffyTreat", "<Probability>1</Probability>") + "</Cache>");
            Boot();
            Assert.Equal(0.5f, UnlockManager.Instance.First<UnlockFremiumEdible>(e => e.Name == "Cake").Probability);
            Assert.Equal(SnuffyToyType.Treat, UnlockManager.Instance.First<UnlockFremiumSnuffyTreat>(e => e.Probability == 1f).SnuffyToyType);
            InventoryManager.Instance.Remove(InventoryManager.Instance.First<BubbleBathItem>(b => true));
            // Green replaces the red bubble bath after the inventory copy is removed; after the
            // relaunch the cache still holds 3 entries and its bubble bath is Green.
            Scripts(("Green", E("UnlockBubbleBath", "<Color>Green</Color>")))[0].Evaluate(UnlockManager.Instance);
            NoErrors();
            Application.Quit();

            Relaunch();
            UnlockManager.Instance.Initialize();
            Assert.Equal(3, UnlockManager.Instance.CacheCount);
            Assert.Equal(BubbleBathColor.Green, UnlockManager.Instance.First<UnlockBubbleBath>(b => true).Color);
        }

        [Fact]
        public void ADayStartDeliversAParcelAndTheCratePresentsOneItemOfEachKindADay()
        {
            Boot(2);
            // The inventory's bubble bath is removed first, so the red one can be offered again
            // and the cache starts with 3 items.
            InventoryManager.Instance.Remove(InventoryManager.Instance.First<BubbleBathItem>(b => true));
            House h = LoadHouse();
            Assert.Equal(3, UnlockManager.Instance.CacheCount);
            Assert.Contains("Items/Clothing/Hat_Red", PlayerPrefs.GetString("UnlockCache"));
            Assert.True(h.Crate.gameObject.activeSelf && h.Crate.transform.Find("Closed").gameObject.activeSelf);

            var shown = new List<string>();
            for (int day = 0; day < 3; day++)
            {
                Tap(h.Crate);
                Assert.True(Suspended);
                Engine.Run(1f);
                // The parcel screen's first child is the presented item.
                Transform item = UnityEngine.Object.FindObjectOfType<ParcelScreen>().transform.GetChild(0);
                // The null-conditional gives a null colour when there is no renderer, so neither
                // colour tag matches and the label gets no suffix.
                Color? color = item.GetComponent<Renderer>()?.materials[0].color;
                shown.Add(item.name + (color == BrandColors.Blue ? " blue" : color == BrandColors.Red ? " red" : "") + (item.childCount > 0 && item.GetChild(0).gameObject.activeSelf ? " shown" : ""));
                Assert.True(Engine.RunUntil(() => !h.Crate.gameObject.activeSelf, 10f));
                // Unity's overloaded equality reports a destroyed object as null, so this checks
                // that the item was removed once the crate hid.
                Assert.True(item == null);
                TimeController.Instance.StartDay();
            }
            // One item per day in cache order: the hat, the blue sunflower with its child shown,
            // then the red bubble bath.
            Assert.Equal(new[] { "Hat_Red(Clone)", "Sunflower(Clone) blue shown", "BubbleBath_Red(Clone) red" }, shown);
            Assert.True(Anim(h.Crate).IsTriggerSet("Open"));
            Assert.Contains(h.Narrator.playedClips, c => c.name.EndsWith("NARRATOR_PARCEL"));
            Assert.Contains("<Resource>Items/Clothing/Hat_Red</Resource>", PlayerPrefs.GetString("Inventory"));
            Assert.NotNull(InventoryManager.Instance.First<SeedItem>(c => c.SeedType == "Sunflower"));
            Assert.Equal(BubbleBathColor.Red, InventoryManager.Instance.First<BubbleBathItem>(b => true).Color);
            // After the three openings the stored cache is an empty Cache element.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Cache />", PlayerPrefs.GetString("UnlockCache"));
            Assert.Contains("Key=\"DayThreeBoxOpened\" Value=\"True\"", PlayerPrefs.GetString("TutorialFlags"));
            Assert.False(h.Crate.gameObject.activeSelf);
            Assert.False(Suspended);
            NoErrors();
        }
    }
}
