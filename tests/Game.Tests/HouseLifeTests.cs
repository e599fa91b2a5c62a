/*
 * Runs household scenes as xUnit facts. House builds a scene: it wires the managers, the audio
 * sources, the main character and the rooms by setting serialized private fields through With. A
 * fact can then add its own objects through the more callback, play input with Tap, Key and Wait,
 * and assert on animator triggers, played clip names and manager flags. Every House call reassigns
 * the instance fields (miffy, anim, voice, wim, cam and others), so any helper that reads them,
 * such as TapMiffy, Lines or InputIsBack, must run after House. Spoken lines are checked through
 * AudioSource.playLog, filtered to the three speaking sources and kept in play order. The
 * escape-and-dialog fact builds its own small setup without House.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Miffy's life and voice, household routines, outdoors, dialogs and audio (W4, W5, W6, C8, C9).</summary>
    public class HouseLifeTests : World
    {
        /// <summary>
        /// Assigned inside House's build callback, so it is null until House has run; TapMiffy and
        /// every fact that reads it must come after House.
        /// </summary>
        CharacterBehaviour miffy;
        /// <summary>
        /// The character's voice-line table; House fills only giggles and yawns, and each fact sets
        /// the other categories it needs after House returns.
        /// </summary>
        CharacterBehaviourAudioClips clips;
        Animator anim;
        AudioManager audio;
        /// <summary>
        /// The five sources House creates under the AudioManager. Lines reads voice, narrator and
        /// secondary; musicA and musicB are the two looping music channels the crossfade fact
        /// watches.
        /// </summary>
        AudioSource voice, narrator, secondary, musicA, musicB;
        EnvironmentManager envs;
        TutorialManager tutorial;
        WorldInteractionManager wim;
        Camera cam;
        /// <summary>
        /// One Environment per room name, filled by Room. House clears it first so that a new build
        /// makes fresh rooms instead of returning ones created by an earlier House call, for
        /// example the one before Relaunch.
        /// </summary>
        readonly Dictionary<string, Environment> rooms = new Dictionary<string, Environment>();

        /// <summary>
        /// Builds one reference per key, prefixed with "VO/": Vo("A", "B") gives "VO/A" and "VO/B".
        /// The facts expect the played clip to carry the bare key as its name, so assertions
        /// compare against the keys without the prefix.
        /// </summary>
        static VoiceOverItemReference[] Vo(params string[] keys) { return keys.Select(k => new VoiceOverItemReference { Reference = "VO/" + k }).ToArray(); }

        /// <summary>
        /// Loads from the Resources folder under Audio/SFX; the facts compare played clip names
        /// against the same name they passed here.
        /// </summary>
        static AudioClip Clip(string name) { return Resources.Load<AudioClip>("Audio/SFX/" + name); }

        /// <summary>Serialized fields as the scene sets them: name, value, name, value...</summary>
        static T With<T>(T target, params object[] fields)
        {
            // Pairs the name at each even index with the value after it. The list must have even
            // length, because a trailing name with no value makes fields[i + 1] throw. Returning
            // the target lets calls nest, as in wim = With(...).
            for (int i = 0; i < fields.Length; i += 2) Set(target, (string)fields[i], fields[i + 1]);
            return target;
        }

        static AudioSource Source(string name, Transform parent = null, string clip = null)
        {
            // playOnAwake is turned off, so a source plays only when code under the test starts
            // it.
            var s = Make<AudioSource>(name, parent);
            s.playOnAwake = false;
            // With no clip name the source is left without a clip for the code under test to fill.
            s.clip = clip == null ? null : Clip(clip);
            return s;
        }

        static Transform At(string name, Vector3 position, Transform parent = null)
        {
            // SetParent with worldPositionStays false and then setting position makes the given
            // position world space whatever the parent: Room's "Left" border at (10, 0, 0) ends up
            // at world x = 10.
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.position = position;
            return t;
        }

        /// <summary>A tappable object: a box collider on the Interactive layer.</summary>
        static T Pressable<T>(string name, Vector3 position, float width = 1) where T : Component
        {
            // The Interactive layer is part of the interactiveAndCharacterLayerMask House sets.
            // The width widens the box along x only: the sofa at x = -4 with width 3 spans -5.5 to
            // -2.5, so a tap at x = -2.8 still hits it.
            var t = Make<T>(name);
            t.transform.position = position;
            t.gameObject.layer = LayerMask.NameToLayer("Interactive");
            t.gameObject.AddComponent<BoxCollider>().size = new Vector3(width, 1, 1);
            return t;
        }

        /// <summary>The boot's singletons, the MiffysDay scene (what these jobs reach), the day's start, and Miffy awake.</summary>
        void House(Action more = null)
        {
            // Clears the room cache before the build so Room creates new rooms for this scene.
            rooms.Clear();
            Make("GameLoader", typeof(GameLoader));
            // The more callback runs at the end of this build, so objects a fact adds exist in the
            // same build and can use tutorial, envs, miffy and cam, which are already assigned by
            // then.
            Engine.Build(() =>
            {
                GameObject managers = Make("Managers");
                var input = managers.AddComponent<InputHandler>();
                // GetMask returns an int, so each result is cast to LayerMask to match the fields'
                // type. Taps use the combined Character and Interactive mask.
                With(managers.AddComponent<LayerMasksDefinitions>(), "interactiveAndCharacterLayerMask", (LayerMask)LayerMask.GetMask("Character", "Interactive"),
                    "floorLayerMask", (LayerMask)LayerMask.GetMask("Floor"), "furnitureLayerMask", (LayerMask)LayerMask.GetMask("Furniture"));
                wim = With(managers.AddComponent<WorldInteractionManager>(), "m_inputHandler", input);
                var selection = managers.AddComponent<SelectionManager>();
                var drag = With(managers.AddComponent<DragManager>(), "m_selectionManager", selection, "m_inputHandler", input, "m_dragPivot", At("DragPivot", Vector3.zero));
                tutorial = managers.AddComponent<TutorialManager>();
                var movement = managers.AddComponent<CharacterMovementManager>();

                // The AudioManager's five sources are its children; the voice source also carries
                // a reverb filter.
                audio = Make<AudioManager>("AudioManager");
                voice = Source("Voice", audio.transform);
                voice.gameObject.AddComponent<AudioReverbFilter>();
                narrator = Source("Narrator", audio.transform);
                secondary = Source("Secondary", audio.transform);
                musicA = Source("MusicA", audio.transform);
                musicB = Source("MusicB", audio.transform);
                // Both music sources loop, so a track keeps playing until the crossfade stops it.
                musicA.loop = musicB.loop = true;
                // The mixer comes from Resources; the ducking fact reads its current snapshot name
                // from this same object through Get.
                With(audio, "m_voiceAudioSource", voice, "m_narratorAudioSource", narrator, "m_secondaryAudioSource", secondary,
                    "m_backgroundSoundA", musicA, "m_backgroundSoundB", musicB, "m_mainAudioMixer", Resources.Load<AudioMixer>("Audio/MainMixer"));

                // The character is pressable and on the Character layer.
                GameObject m = Make("Miffy", typeof(Animator), typeof(CharacterRecipient), typeof(Holder), typeof(CosmeticEquipmentHolder), typeof(PressableObject), typeof(BoxCollider));
                m.layer = LayerMask.NameToLayer("Character");
                // A centre one unit up with a height of 2 makes the box span y = 0 to 2 above the
                // feet, so TapMiffy's point one unit up lands in its middle.
                m.GetComponent<BoxCollider>().center = Vector3.up;
                m.GetComponent<BoxCollider>().size = new Vector3(0.6f, 2, 0.6f);
                anim = m.GetComponent<Animator>();
                clips = m.AddComponent<CharacterBehaviourAudioClips>();
                clips.VoiceGiggles = Vo("MIFFY_GIGGLE");
                clips.VoiceYawns = Vo("MIFFY_YAWN");
                miffy = m.AddComponent<CharacterBehaviour>();
                // The expressions share the character's animator, which is why expression triggers
                // such as "Expression_Smiling_EyesClosed" show up in anim.triggersSet.
                miffy.Expressions = With(m.AddComponent<CharacterExpressions>(), "m_animator", anim);
                miffy.HeadLookAt = Make<LookAtOverride>("Head", m.transform);
                With(miffy, "m_animator", anim, "m_audioClips", clips, "m_audioSourceSFX", Source("Sfx", m.transform));

                envs = managers.AddComponent<EnvironmentManager>();
                var camTarget = At("CameraTarget", Vector3.zero);
                var camGo = Make("Main Camera", typeof(Camera));
                camGo.tag = "MainCamera";
                // A 180° turn about y points the camera's forward along -z and its right along -x,
                // so a larger world x appears further left on screen.
                camGo.transform.rotation = Quaternion.Euler(0, 180, 0);
                cam = camGo.GetComponent<Camera>();
                With(managers.AddComponent<CameraManager>(), "m_mainCamera", cam);
                // The hall becomes the current room through Room, so a later Enter("MiffyHall")
                // gets this same cached Environment.
                With(envs, "m_inputHandler", input, "m_selectionManager", selection, "m_dragManager", drag, "m_movementManager", movement,
                    "m_currentEnvironment", Room("MiffyHall"), "m_cameraTarget", camTarget, "m_character", miffy, "m_tutorialManager", tutorial,
                    "m_cameraBehaviour", With(camGo.AddComponent<CameraBehaviour>(), "m_target", camTarget, "m_character", miffy));
                With(movement, "m_inputHandler", input, "m_dragEnvironmentManager", envs, "m_controlledNavigator", miffy);

                // The rooms' tutorial lines: MIFFY_IDLE unless named here.
                var triggers = Make<EnvironmentTriggers>("EnvironmentTriggers");
                // Every non-public instance field holding a VoiceOverItemReference array gets
                // three MIFFY_IDLE references. This loop must run before the With below, or it
                // would overwrite the three arrays that With names.
                foreach (var f in typeof(EnvironmentTriggers).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                    if (f.FieldType == typeof(VoiceOverItemReference[])) f.SetValue(triggers, Vo("MIFFY_IDLE", "MIFFY_IDLE", "MIFFY_IDLE"));
                // The bathroom, kitchen-blocked and kitchen-unblocked arrays get distinct keys, so
                // the room-entry fact can read their order from the play log.
                With(triggers, "m_environmentManager", envs, "m_tutorialManager", tutorial, "m_narratorManager", Make<NarratorManager>("NarratorManager"),
                    "m_tutorialExploreBathroom", Vo("NARRATOR_PARCEL", "MIFFY_GIGGLE"), "m_tutorialKitchenBlocked", Vo("MUM_BAKING", "BORIS_HELLO"),
                    "m_tutorialKitchenUnblocked", Vo("FRIEND_SNUFFY", "NARRATOR_PARCEL"), "m_introduceLivingRoomTrigger", At("Trigger", new Vector3(100, 0, 0)),
                    "m_unclePilotSfxAudio", Source("UnclePilot"), "m_unclePilotSfxClips", new[] { Clip("Plane") });
                more?.Invoke();
            });
            // The day starts with a delay, and the facts assume the waking sequence has ended
            // after the seven-second wait. Only then do Idle and AllowMovement hand the character
            // over to input.
            TimeController.Instance.StartDayDelayed();
            Wait(7f);
            miffy.Idle(); // as waking up ends
            miffy.AllowMovement(true);
        }

        /// <summary>A room: its planes at its own place, its borders 10 to each side.</summary>
        Environment Room(string name)
        {
            // Repeated names return the cached room, so transitions to the same name reach the
            // same object.
            if (rooms.TryGetValue(name, out Environment env)) return env;
            env = Make<Environment>(name);
            // All three planes are the room's own transform. Left sits at x = +10 and Right at x =
            // -10 because, with the camera facing -z, screen left is world +x.
            return rooms[name] = With(env, "m_foreground", env.transform, "m_midground", env.transform, "m_background", env.transform,
                "m_borderLimitLeft", At("Left", new Vector3(10, 0, 0), env.transform), "m_borderLimitRight", At("Right", new Vector3(-10, 0, 0), env.transform));
        }

        /// <summary>Miffy walks into a room (an edge transition of no time).</summary>
        bool Enter(string room)
        {
            // A new transition object is made on each call. With a TransitionTime of 0 the move
            // finishes without waiting.
            var t = Make<EnvironmentTransition>("To" + room);
            t.Environment = Room(room);
            t.TransitionTime = 0;
            // The facts treat a false result as a refused entry, as with the locked kitchen.
            return envs.Transition(t);
        }

        /// <summary>
        /// Projects a world point to the screen and queues a touch that begins and ends, with a
        /// step after each, so one tap spans two frames.
        /// </summary>
        void Tap(Vector3 at)
        {
            // Only x and y of the screen point are used; the depth in z is dropped.
            Vector3 s = cam.WorldToScreenPoint(at);
            foreach (var phase in new[] { TouchPhase.Began, TouchPhase.Ended })
            {
                Input.QueueTouch(new Vector2(s.x, s.y), phase);
                Engine.Step();
            }
        }

        /// <summary>
        /// Aims one unit above the feet, the centre of the character's collider.
        /// </summary>
        void TapMiffy() { Tap(miffy.transform.position + Vector3.up); }

        /// <summary>
        /// Runs the engine for the given seconds, passing it a 0.05-second step.
        /// </summary>
        static void Wait(float seconds) { Engine.Run(seconds, 0.05f); }

        static void Key(KeyCode key)
        {
            Input.QueueKey(key);
            Engine.Step();
        }

        /// <summary>
        /// Vectors count as near when they are less than 0.2 apart; the message shows both so a
        /// failure prints the miss.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) { Assert.True(Vector3.Distance(expected, actual) < 0.2f, expected + " != " + actual); }

        /// <summary>
        /// Takes object because Get returns object; it yields the clip names in the order the
        /// source recorded them.
        /// </summary>
        static string[] Played(object source) { return ((AudioSource)source).playedClips.Select(c => c.name).ToArray(); }

        /// <summary>
        /// Reads the shared play log for the three speaking sources, so it holds every line played
        /// since the scene began. Facts use Skip to drop earlier lines; the room-entry fact's
        /// Skip(2) drops the upstairs pair.
        /// </summary>
        string[] Lines() { return AudioSource.playLog.Where(r => r.source == voice || r.source == narrator || r.source == secondary).Select(r => r.clipName).ToArray(); }

        // ---- W4 character life and voice ----

        [Fact]
        public void ATapOnIdleMiffyGiggles()
        {
            House();
            TapMiffy();
            Assert.True(anim.IsTriggerSet("Giggle"));
            Assert.Equal(new[] { "MIFFY_GIGGLE" }, Played(voice));
            // The expression trigger is checked one step after the giggle, because the fact
            // expects it to appear on the following frame.
            Engine.Step();
            Assert.Contains("Expression_Smiling_EyesClosed", anim.triggersSet);
            TapMiffy(); // within two seconds: no second giggle
            // Single with "Giggle" counts occurrences, so the second tap must not have added
            // another Giggle trigger.
            Assert.Single(anim.triggersSet, "Giggle");
            NoErrors();
        }

        [Fact]
        public void IdleLeadsToVariationsAndTheEveningToYawns()
        {
            House();
            // Gives the idle state a line, so the variation check below can also check which voice
            // lines played.
            clips.VoiceIdles = Vo("MIFFY_IDLE");
            int Count(string trigger) { return anim.triggersSet.Count(t => t == trigger); }
            // Calls Idle and waits 15.1 s, at most 20 times, until the trigger's count rises above
            // the count taken at the start; that is at most about 302 simulated seconds.
            void IdleUntil(string trigger)
            {
                for (int i = 0, n = Count(trigger); i < 20 && Count(trigger) == n; i++)
                {
                    miffy.Idle(); // as each arrival does
                    Wait(15.1f);
                }
            }
            IdleUntil("IdleVariation");
            // Distinct lets the idle line repeat across rounds, but nothing other than MIFFY_IDLE
            // may have played on the voice source.
            Assert.Equal(new[] { "MIFFY_IDLE" }, Played(voice).Distinct());
            Wait(1.1f); // the line ends

            // Each Space press moves time on one period; the sky fact uses morning, afternoon,
            // evening and night, so two presses from the morning reach the evening.
            Key(KeyCode.Space);
            Key(KeyCode.Space);
            Assert.True(anim.IsTriggerSet("Yawn")); // the evening has come
            Assert.Equal("MIFFY_YAWN", Played(voice).Last());
            Engine.Step();
            Assert.Equal("Expression_Yawn", anim.triggersSet.Last());
            // From here on, idling must yield yawns and no more variations: Yawn reaches two (one
            // on the evening's arrival, one from idling) while the variation count stays
            // unchanged.
            int variations = Count("IdleVariation");
            IdleUntil("Yawn");
            Assert.Equal(2, Count("Yawn"));
            Assert.Equal(variations, Count("IdleVariation"));
            NoErrors();
        }

        [Fact]
        public void EnteringRoomsPlaysTheirTutorialLinesInOrderOnceAndSetsTheirFlags()
        {
            House();
            Assert.True(Enter("MiffyUpstairs"));
            // Entering upstairs sets the brushing encouragement flag at once, before any line has
            // played.
            Assert.True(tutorial.DayOneBrushTeethEncouragement);
            Wait(3f);
            var log = AudioSource.playLog.Where(r => r.source == narrator || r.source == voice).ToArray();
            Assert.Equal(new[] { "NARRATOR_PARCEL", "MIFFY_GIGGLE" }, log.Select(r => r.clipName));
            Assert.InRange(log[1].time - log[0].time, 1.25f, 1.35f); // the first line's length, then the interval
            Enter("MiffyHall");
            Enter("MiffyUpstairs"); // said once

            // Day one: the kitchen is locked and its first refusal is explained; once open it is introduced, then Miffy greets Mum.
            Assert.False(Enter("MiffyKitchen") || Enter("MiffyKitchen"));
            Wait(3f);
            tutorial.KitchenUnlocked = true;
            Assert.True(Enter("MiffyKitchen"));
            Wait(3f);
            Assert.True(tutorial.DayOneKitchenLockedIntroduced && tutorial.DayOneKitchenUnlockedIntroduced);
            // GreetMum is set only after both kitchen introductions, so only the later kitchen
            // visit can say it.
            clips.Kitchen.GreetMum = Vo("DAD_GARDEN");
            Enter("MiffyHall");
            Enter("MiffyKitchen");
            Wait(3f);
            // After the upstairs pair, the blocked-kitchen pair plays once (the second refusal
            // adds nothing), then the unblocked pair, then the greeting.
            Assert.Equal(new[] { "MUM_BAKING", "BORIS_HELLO", "FRIEND_SNUFFY", "NARRATOR_PARCEL", "DAD_GARDEN" }, Lines().Skip(2));
            NoErrors();
        }

        [Fact]
        public void MumBlocksTheKitchenOnDayOneAndSnuffyRunsInOnTheFirstVisitOutside()
        {
            // Set from inside House's callback, so both are null until House has run.
            MumTutorialBlocker blocker = null;
            Transform target = null;
            House(() =>
            {
                blocker = With(Make<MumTutorialBlocker>("MumBlocker"), "m_tutorialManager", tutorial, "m_mainCharacter", miffy.gameObject, "m_environmentManager", envs);
                blocker.transform.position = new Vector3(1, 0, -1);
                target = At("SnuffyTarget", new Vector3(2, 0, 0));
                var spawn = With(Make<SnuffyTutorialSpawn>("SnuffySpawn"), "m_environmentManager", envs, "m_tutorialManager", tutorial, "m_snuffyTarget", target);
                spawn.transform.position = new Vector3(6, 0, 0);
            });
            // The Mum object is found under the blocker right after House, so it exists on day
            // one; "(Clone)" is Unity's suffix for instantiated objects.
            Transform mum = blocker.transform.Find("TutorialMum(Clone)");
            Enter("MiffyUpstairs");
            Enter("MiffyHall");
            Wait(10.1f);
            var mumAnim = mum.GetComponent<Animator>();
            Assert.Contains("Smile", mumAnim.triggersSet);
            Assert.Contains(mumAnim.triggersSet, t => t == "Idle_A" || t == "Idle_B");
            tutorial.KitchenUnlocked = true;
            Engine.Step();
            // Unity's == reports a destroyed object as null, which Assert.Null would not see,
            // because it tests the plain reference.
            Assert.True(mum == null);

            Assert.True(Enter("MiffyHouseExterior"));
            Engine.Step();
            // The step after entering outside shows the day-two introduction flag set, and both
            // room changes and input held, while the run-in plays.
            Assert.True(tutorial.DayTwoSnuffyIntroduced && envs.Locked && wim.SuspendInput);
            Wait(3f);
            // Three seconds later the instantiated Snuffy must stand at its target, with rooms and
            // input released and two barks on the secondary source.
            Near(target.position, GameObject.Find("SnuffySpawn/TutorialSnuffy(Clone)").transform.position);
            Assert.False(envs.Locked || wim.SuspendInput);
            Assert.Equal(new[] { "Bark", "Bark" }, Played(secondary));

            TimeController.Instance.EndDay();
            // Ending and starting a day moves on to day two; Find then returns a real null because
            // no Mum is created.
            TimeController.Instance.StartDay();
            Engine.Step();
            Assert.Null(blocker.transform.Find("TutorialMum(Clone)")); // day two: no Mum
            NoErrors();
        }

        // ---- W5 household routines ----

        /// <summary>Input is back: not suspended, the rooms unlocked, Miffy free to walk, the main camera on.</summary>
        void InputIsBack()
        {
            Assert.False(wim.SuspendInput || envs.Locked);
            Assert.True(miffy.CanMove());
            Assert.Same(cam, CameraManager.GetInstance().GetActiveCamera());
            NoErrors();
        }

        [Fact]
        public void BathroomRoutinesWalkMiffyThereAndPlayThroughThenGiveInputBack()
        {
            ToothBrush brush = null;
            WashHands wash = null;
            SeatView toilet = null;
            ToiletManager toilets = null;
            Animator brushAnim = null, tap = null;
            House(() =>
            {
                // The bathroom camera records the main camera as its previous one; the fact
                // expects the view to switch to it and back.
                var camera = With(Make<TransitionCamera>("BathroomCamera"), "previousCamera", cam);
                // One tap sound is shared by the toothbrush and the basin, so both routines play
                // through the same source.
                var tapSound = Source("Tap", null, "Tap");
                brush = Pressable<ToothBrush>("ToothBrush", new Vector3(3, 1, -1));
                // The assignment inside the argument sets the brush's parent to Sink and also
                // passes Sink on as the animator's parent, so the brush and its animator are
                // siblings under it.
                brushAnim = Make<Animator>("BrushAndPaste", brush.transform.parent = At("Sink", Vector3.zero));
                brush.pivot = At("Pivot", new Vector3(3, 0, 0));
                (brush.m_toothbrushAndPasteAnimator, brush.m_tapWaterAnimator, brush.transitionCamera) = (brushAnim, tap = Make<Animator>("TapWater"), camera);
                With(brush, "m_tapAudioSource", tapSound, "m_brushingAudioSource", Source("Brushing", null, "Brushing"));
                wash = With(Pressable<WashHands>("Basin", new Vector3(4.5f, 1, -1)), "m_tapAnimator", tap, "m_tapAudioSource", tapSound);
                (wash.m_pivot, wash.transitionCamera) = (At("Pivot", new Vector3(4.5f, 0, 0)), camera);
                toilet = Pressable<SeatView>("Toilet", new Vector3(-3, 0.5f, -1));
                toilet.m_frontPivot = At("Front", new Vector3(-3, 0, 0));
                toilets = With(Make<ToiletManager>("ToiletManager"), "m_flushSFX", Clip("Flush"), "m_flushSource", Source("Flush"), "toilets", new[] { toilet }, "washHandsTap", wash);
            });
            var bathroom = clips.Bathroom;
            (bathroom.BrushTeeth, bathroom.FinishedTeeth, bathroom.ToiletBegin, bathroom.ToiletEnd) = (Vo("MIFFY_GIGGLE")[0], Vo("MIFFY_IDLE"), Vo("BORIS_HELLO")[0], Vo("MIFFY_YAWN")[0]);

            Tap(brush.transform.position);
            // The tap has to suspend input within five seconds, as the walk to the sink begins.
            Assert.True(Engine.RunUntil(() => wim.SuspendInput, 5f));
            Wait(2f);
            Near(brush.pivot.position, miffy.transform.position);
            Assert.True(anim.GetBool("Toothbrush") && anim.IsTriggerSet("BathroomTap") && brushAnim.CurrentStateName() == "Brushteeth");
            Assert.Same(brush.transitionCamera.GetComponent<Camera>(), CameraManager.GetInstance().GetActiveCamera());
            // The 15-second wait lets the brushing run to its end before the tap, sound and line
            // checks.
            Wait(15f);
            Assert.Equal(new[] { "PourStraight", "Stop" }, tap.triggersSet);
            Assert.Equal(new[] { "Tap", "Brushing" }, Played(Get(brush, "m_tapAudioSource")).Concat(Played(Get(brush, "m_brushingAudioSource"))));
            Assert.Equal(new[] { "MIFFY_GIGGLE", "MIFFY_IDLE" }, Lines());
            Assert.True(brushAnim.IsTriggerSet("Stop"));
            // The character must end two units further along +z from the brush pivot.
            Near(brush.pivot.position + new Vector3(0, 0, 2), miffy.transform.position);
            InputIsBack();

            // The toilet: Miffy sits, stands up, flushes and goes to wash her hands.
            Tap(toilet.transform.position);
            Wait(3f);
            Assert.True(wim.SuspendInput && anim.IsTriggerSet("SitOnCouch"));
            Near(toilet.m_frontPivot.position, miffy.transform.position);
            // Waits up to 20 s for the collider to turn off.
            Assert.True(Engine.RunUntil(() => !miffy.GetComponent<Collider>().enabled, 20f)); // at the basin
            Assert.True(anim.IsTriggerSet("StandFromSitting"));
            Assert.Equal(new[] { "Flush" }, Played(Get(toilets, "m_flushSource")));
            Wait(1f);
            Near(wash.m_pivot.position, miffy.transform.position);
            Wait(7.5f);
            // Skip(2) drops the two brushing lines. The toilet's begin and end lines follow, then
            // a further MIFFY_IDLE line closes the washing.
            Assert.Equal(new[] { "BORIS_HELLO", "MIFFY_YAWN", "MIFFY_IDLE" }, Lines().Skip(2));
            // The first PourStraight/Stop pair comes from brushing and the second from washing; by
            // the end the tap has one more Stop than PourStraight.
            Assert.Equal(new[] { "PourStraight", "Stop", "PourStraight", "Stop", "Stop" }, tap.triggersSet);
            // At the end the collider and the main camera's behaviour must both be back on.
            Assert.True(miffy.GetComponent<Collider>().enabled && cam.GetComponent<CameraBehaviour>().enabled);
            InputIsBack();
        }

        [Fact]
        public void ReadingOnTheSofaTakesTheNextBookEachTime()
        {
            SeatView sofa = null;
            Animator book = null;
            SittingManager sitting = null;
            House(() =>
            {
                // Width 3 lets the tap at +1.2 from the sofa's centre land on its box.
                sofa = Pressable<SeatView>("Sofa", new Vector3(-4, 0.5f, -1.5f), 3);
                sofa.m_frontPivot = At("Front", new Vector3(-4, 0, 0));
                book = Pressable<Animator>("Book", new Vector3(-5.5f, 0.5f, 0));
                book.gameObject.AddComponent<PressableObject>();
                sitting = Make<SittingManager>("SittingManager");
                sitting.sits = new[] { sofa };
                sitting.book = book;
            });
            var stories = new[] { "MIFFY_GIGGLE", "MUM_BAKING", "BORIS_HELLO", "FRIEND_SNUFFY", "DAD_GARDEN" };
            // Each book is its story key followed by two MIFFY_IDLE lines, so the first new line
            // after tapping the book tells which book was read.
            var books = stories.Select(s => Vo(s, "MIFFY_IDLE", "MIFFY_IDLE")).ToArray();
            var room = clips.LivingRoom;
            (room.StoryOne, room.StoryTwo, room.StoryThree, room.StoryFour, room.StoryFive) = (books[0], books[1], books[2], books[3], books[4]);
            room.EndStory = Vo("NARRATOR_PARCEL");
            clips.VoiceGiggles = Vo("MIFFY_YAWN");

            var read = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                Tap(sofa.transform.position + new Vector3(1.2f, 0, 0));
                Wait(2f);
                // Reads the manager's private "sitting" flag to confirm the character sat down
                // before the book is tapped.
                Assert.True((bool)Get(sitting, "sitting"));
                int before = Lines().Length;
                Tap(book.transform.position);
                Wait(3.5f);
                Assert.True(book.IsTriggerSet("Reading"));
                // Exactly one new line must have played 3.5 s after the tap: the chosen book's
                // first key.
                read.Add(Lines().Skip(before).Single());
                // Three taps on the character, three seconds apart, step through the pages.
                for (int page = 1; page <= 3; page++)
                {
                    TapMiffy();
                    Wait(3f);
                }
                // After the story key come the book's two further lines and then the end-story key
                // twice.
                Assert.Equal(new[] { "MIFFY_IDLE", "MIFFY_IDLE", "NARRATOR_PARCEL", "NARRATOR_PARCEL" }, Lines().Skip(before + 1));
                Wait(1.5f);
                TapMiffy(); // stands up
                Wait(1.5f);
                // A tap on the character stands it up, and it must be able to walk again before
                // the next round.
                Assert.True(miffy.CanMove());
            }
            Assert.Equal(3, read.Distinct().Count()); // a shelf of four books: three readings, three books
            Assert.Subset(new HashSet<string>(stories), new HashSet<string>(read));
            NoErrors();
        }

        [Fact]
        public void TheJackInTheBoxIsWoundThenPopsOrFails()
        {
            JackInTheBox box = null;
            ToyChest chest = null;
            AudioSource winding = null, pop = null;
            House(() =>
            {
                chest = Pressable<ToyChest>("ToyChest", new Vector3(-3, 0.5f, -1), 3);
                chest.lidPivot = chest.toyPivot = chest.transform;
                // The chest gets a single source and only its opening clip, since this fact only
                // walks to it.
                With(chest, "audioSource", new[] { Source("Chest") }, "openAudio", Clip("ChestOpen"));
                box = Pressable<JackInTheBox>("JackInTheBox", new Vector3(5.5f, 0.5f, -0.5f));
                box.m_pivot = At("Pivot", new Vector3(4.5f, 0, 0.5f));
                winding = Source("Winding", null, "Winding");
                winding.loop = true;
                pop = Source("Pop", null, "Pop");
                // With returns the box, so the Animator is added on the same object in the same
                // expression.
                With(box, "m_windingSource", winding, "m_popSource", pop).gameObject.AddComponent<Animator>();
            });
            clips.Toys.JackPop = Vo("BORIS_HELLO");
            clips.Toys.JackFail = Vo("DAD_GARDEN");
            var boxAnim = box.GetComponent<Animator>();

            var outcomes = new HashSet<bool>();
            // Taps the box again, at most 15 times, until both a pop and a fail have been seen;
            // the final assertion needs both.
            for (int i = 0; i < 15 && outcomes.Count < 2; i++)
            {
                // Takes the line and pop counts before each attempt, so the checks read only this
                // attempt's effects.
                int lines = Lines().Length, pops = pop.playedClips.Count;
                // The tap at +0.3 stays inside the box's default width of 1.
                Tap(box.transform.position + new Vector3(0.3f, 0, 0));
                Wait(2.5f);
                Near(box.m_pivot.position, miffy.transform.position);
                Assert.True(wim.SuspendInput && anim.IsTriggerSet("JackInTheBox") && boxAnim.IsTriggerSet("Play") && winding.isPlaying);
                // The outcome must arrive within nine seconds, and the winding sound must stop
                // with it.
                Assert.True(Engine.RunUntil(() => boxAnim.IsTriggerSet("Pop") || boxAnim.IsTriggerSet("Fail"), 9f));
                bool popped = boxAnim.IsTriggerSet("Pop");
                outcomes.Add(popped);
                Assert.False(winding.isPlaying);
                Wait(3.5f);
                // A pop plays a giggle and then JackPop; a fail plays JackFail only. The pop sound
                // and the JackInTheBox_End trigger appear only when it popped.
                Assert.Equal(popped ? new[] { "MIFFY_GIGGLE", "BORIS_HELLO" } : new[] { "DAD_GARDEN" }, Lines().Skip(lines));
                Assert.Equal(popped ? pops + 1 : pops, pop.playedClips.Count);
                Assert.Equal(popped, anim.IsTriggerSet("JackInTheBox_End"));
                InputIsBack();
            }
            Assert.Equal(2, outcomes.Count);

            Tap(chest.transform.position + new Vector3(-1.2f, 0, 0)); // the next walk keeps its own input suspension
            Engine.Step();
            Assert.True(wim.SuspendInput);
            Wait(2f);
            InputIsBack();
        }

        [Fact]
        public void TheToyChestOpensWithItsToysAndClosesThem()
        {
            ToyChest chest = null;
            AudioSource[] sources = null;
            var places = new[] { new Vector3(-4, 1, -0.5f), new Vector3(-2, 1, -0.5f) };
            House(() =>
            {
                chest = Pressable<ToyChest>("ToyChest", new Vector3(-3, 0.5f, -1), 3);
                chest.lidPivot = At("Lid", new Vector3(-3, 1, -1.5f), chest.transform);
                chest.toyPivot = At("ToyPivot", new Vector3(-3, 0.5f, -1), chest.transform);
                chest.toys = places.Select(p => At("Toy", p).gameObject).ToList();
                sources = new[] { Source("ChestA"), Source("ChestB") };
                With(chest, "audioSource", sources, "openAudio", Clip("ChestOpen"), "toyEmergeAudio", new[] { Clip("ToyOut1"), Clip("ToyOut2") }, "toyReceed", Clip("ToysIn"));
            });
            // Before opening, the toys sit ten units below the toy pivot.
            Assert.All(chest.toys, t => Near(chest.toyPivot.position + new Vector3(0, -10, 0), t.transform.position));
            string[] Sounds() { return AudioSource.playLog.Where(r => sources.Contains(r.source)).Select(r => r.clipName).ToArray(); }

            Tap(chest.transform.position + new Vector3(-1.2f, 0, 0));
            Engine.Step();
            Assert.True(wim.SuspendInput);
            Wait(2f);
            // Opening turns the lid 130° about x and brings each toy to its place.
            Assert.True(chest.IsOpen && Quaternion.Angle(Quaternion.Euler(130, 0, 0), chest.lidPivot.localRotation) < 1f);
            for (int i = 0; i < 2; i++) Near(places[i], chest.toys[i].transform.position);
            // The toy pivot is at (-3, 0.5, -1), so the character must stand at (-3, 0, 1.5): on
            // the floor, 2.5 units along +z.
            Near(chest.toyPivot.position + new Vector3(0, -0.5f, 2.5f), miffy.transform.position);
            Assert.Equal(new[] { "ChestOpen", "ToyOut1", "ToyOut2" }, Sounds());

            Tap(chest.transform.position + new Vector3(-1.2f, 0, 0));
            Wait(2.5f);
            Assert.True(!chest.IsOpen && Quaternion.Angle(Quaternion.identity, chest.lidPivot.localRotation) < 1f);
            Assert.All(chest.toys, t => Near(chest.toyPivot.position, t.transform.position)); // their last tweens end after they were put away
            // Closing adds ToysIn, then the opening clip again; the two sources' plays are read
            // together in log order.
            Assert.Equal(new[] { "ChestOpen", "ToyOut1", "ToyOut2", "ToysIn", "ChestOpen" }, Sounds());
            InputIsBack();
        }

        // ---- W6 outdoors ----

        [Fact]
        public void TheSnailHidesWhenTappedAndComesOutAgain()
        {
            SnailBehaviour snail = null;
            SnailAnimationListener listener = null;
            House(() =>
            {
                snail = Pressable<SnailBehaviour>("Snail", new Vector3(2, 0.2f, 0));
                listener = Make<SnailAnimationListener>("Shell", snail.transform);
                // The snail starts at B (x = 2), and A lies half a unit further along +x.
                With(snail, "m_animator", snail.gameObject.AddComponent<Animator>(), "m_animationListener", listener,
                    "m_popInAudioSource", Source("PopIn", null, "PopIn"), "m_popOutAudioSource", Source("PopOut", null, "PopOut"),
                    "m_waypoints", new[] { At("A", new Vector3(2.5f, 0.2f, 0)).gameObject, At("B", new Vector3(2, 0.2f, 0)).gameObject });
            });
            var snailAnim = snail.GetComponent<Animator>();
            // The garden room is entered before the tap.
            Enter("GardeningActivityEnvironment");
            Tap(snail.transform.position);
            // Tapping hides the snail at once: a Hide trigger, a move multiplier of 100 and the
            // pop-in sound.
            Assert.True(snailAnim.IsTriggerSet("Hide") && snailAnim.GetFloat("MoveMultiplier") == 100f);
            Assert.Equal(new[] { "PopIn" }, Played(Get(snail, "m_popInAudioSource")));
            float x = snail.transform.position.x;
            Wait(4f);
            // After four seconds it has neither moved nor appeared.
            Assert.True(x == snail.transform.position.x && !snailAnim.IsTriggerSet("Appear"));
            Wait(1.5f);
            // It must appear between 4 and 5.5 s after the tap, with the multiplier back at 1 and
            // the pop-out sound played.
            Assert.True(snailAnim.IsTriggerSet("Appear") && snailAnim.GetFloat("MoveMultiplier") == 1f);
            Assert.Equal(new[] { "PopOut" }, Played(Get(snail, "m_popOutAudioSource")));
            listener.Appear(); // the animation's events
            Assert.True(snailAnim.IsTriggerSet("AppearToMove"));
            listener.MoveForward();
            Wait(1f);
            // In one second it must have moved more than 0.04 along +x, toward A.
            Assert.True(snail.transform.position.x > x + 0.04f);
            NoErrors();
        }

        [Fact]
        public void AButterflyFliesOffWhenTappedAndIsBackWhenTheRoomChangesOrTheDayEnds()
        {
            ButterflyBehaviour butterfly = null;
            Transform spawn = null;
            House(() =>
            {
                spawn = At("ButterflySpawn", new Vector3(-2, 1, 0));
                butterfly = Pressable<ButterflyBehaviour>("Butterfly", spawn.position);
                var wings = butterfly.gameObject.AddComponent<SkinnedMeshRenderer>();
                wings.sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null) };
                // maxHeight of 2 is the height FlyOff waits for.
                With(butterfly, "m_renderer", wings, "spawn", spawn, "maxHeight", 2f,
                    "m_interactionAudioSource", Source("Flutter"), "m_interactionAudioClips", new[] { Clip("Flutter") });
                // The ResetController lists the butterfly, and the fact expects it back at spawn
                // on a room change and at the day's end.
                With(Make<ResetController>("ResetController"), "m_objects", new PressableObject[] { butterfly });
            });
            void FlyOff()
            {
                Tap(butterfly.transform.position);
                // Waits up to 20 s, in 0.05-second steps, for the butterfly to reach the height of
                // 2.
                Assert.True(Engine.RunUntil(() => butterfly.transform.position.y >= 2f, 20f, 0.05f));
                Wait(1f);
            }

            FlyOff();
            Assert.Equal(new[] { "Flutter" }, Played(Get(butterfly, "m_interactionAudioSource")));
            Vector3 stopped = butterfly.transform.position;
            Wait(1f);
            // Exact equality: once stopped, it must not drift at all.
            Assert.Equal(stopped, butterfly.transform.position);
            Enter("MiffyHouseExterior"); // still outside: it stays away
            Assert.Equal(stopped, butterfly.transform.position);
            Enter("MiffyHall");
            // Entering the hall puts it back exactly at its spawn point.
            Assert.Equal(spawn.position, butterfly.transform.position);

            FlyOff();
            // A second flight followed by the end of the day must also return it to spawn.
            TimeController.Instance.EndDay();
            Wait(1f);
            Assert.Equal(spawn.position, butterfly.transform.position);
            NoErrors();
        }

        [Fact]
        public void TheSkyFollowsTheTimeOfDayAndTheRainTheWeatherWhichStaysSunnyInTheFreemiumBuild()
        {
            SkyManager sky = null;
            ParticleSystem rain = null;
            MeshRenderer[] skies = null;
            Camera skyCamera = null;
            var colors = new[] { Color.yellow, Color.cyan, Color.red, Color.blue };
            House(() =>
            {
                sky = Make<SkyManager>("Sky");
                skies = Enumerable.Range(0, 4).Select(i => Make<MeshRenderer>("Sky" + i, sky.transform)).ToArray();
                skyCamera = Make<Camera>("SkyCamera");
                With(sky, "m_skyRenderers", skies, "m_skyCamera", skyCamera, "m_skyColorMorning", colors[0], "m_skyColorAfternoon", colors[1],
                    "m_skyColorEvening", colors[2], "m_skyColorNight", colors[3]);
                rain = Make<ParticleSystem>("Rain");
                rain.Play();
                With(Make<RainfallBehaviour>("Rainfall"), "m_particleSystem", rain,
                    "m_weatherManager", With(Make<WeatherManager>("Weather"), "m_tutorialManager", tutorial));
            });
            // After House, the rain that Play started has been stopped.
            Assert.False(rain.isPlaying);
            // The morning sky sits at z = 10 and the other three at 11.
            Assert.Equal(new[] { 10f, 11f, 11f, 11f }, skies.Select(r => r.transform.localPosition.z));
            Assert.Equal(Color.white, skies[0].material.color);
            Assert.Equal(colors[0], skyCamera.backgroundColor);

            // Each Space press brings the next period's sky forward to z = 10. After 4.1 s it is
            // opaque white, the previous sky has faded to alpha 0 and the camera shows that
            // period's colour; periods 1 to 3 are afternoon, evening and night.
            for (int period = 1; period <= 3; period++)
            {
                Key(KeyCode.Space);
                Assert.Equal(10f, skies[period].transform.localPosition.z);
                Wait(4.1f);
                Assert.Equal(Color.white, skies[period].material.color);
                Assert.Equal(0f, skies[period - 1].material.color.a);
                Assert.Equal(colors[period], skyCamera.backgroundColor);
            }
            // With this flag set and a new day started, the rain must still not play.
            tutorial.DayTwoBoxOpened = true;
            TimeController.Instance.EndDay();
            TimeController.Instance.StartDay();
            Assert.False(rain.isPlaying);
            NoErrors();
        }

        // ---- C8 escape and dialogs ----

        [Fact]
        public void EscapeGoesToTheSubscriberElseOpensTheExitDialogElseQuitsAndTheYesNoDialogAnswers()
        {
            // Builds only the loader, the input handler and the exit dialog; no House scene.
            Make("GameLoader", typeof(GameLoader));
            var input = Make<InputHandler>("Input");
            var exit = Make<ExitDialog>("ExitDialog");
            int escapes = 0;
            Action subscriber = () => escapes++;
            // While a handler is subscribed, Escape goes to it and the exit dialog stays closed.
            UIGlobalInteractions.Instance.OnPressedEscape += subscriber;
            Key(KeyCode.Escape);
            Assert.Equal(1, escapes);
            Assert.False(exit.gameObject.activeSelf);

            UIGlobalInteractions.Instance.OnPressedEscape -= subscriber;
            // With no subscriber, Escape opens the exit dialog and turns input off.
            Key(KeyCode.Escape);
            Assert.True(exit.gameObject.activeSelf && !input.enabled);
            Key(KeyCode.Escape); // the open dialog takes Escape: it closes
            Assert.True(!exit.gameObject.activeSelf && input.enabled && !Engine.QuitRequested);

            // The yes/no dialog answers its callback.
            var dialog = Make<YesNoDialog>("YesNoDialog");
            dialog.text = Make<Text>("Question", dialog.transform);
            var answers = new List<YesNoDialog.DialogResult>();
            // Button 1 then button 0 must answer Yes and then No, through answers.Add as the
            // callback.
            foreach (int button in new[] { 1, 0 })
            {
                YesNoDialog.Instance.ShowDialog("Are you sure?", answers.Add);
                Assert.True(dialog.gameObject.activeSelf && !input.enabled && dialog.text.text == "Are you sure?");
                dialog.Trigger(button);
                Assert.True(!dialog.gameObject.activeSelf && input.enabled);
            }
            Assert.Equal(new[] { YesNoDialog.DialogResult.Yes, YesNoDialog.DialogResult.No }, answers);

            // With no exit dialog left, Escape must request the quit.
            UnityEngine.Object.Destroy(exit.gameObject);
            Key(KeyCode.Escape);
            Assert.True(Engine.QuitRequested);
            NoErrors();
        }

        [Fact]
        public void TheInformationDialogPausesTimeAudioAndInputUntilClosed()
        {
            InformationDialogManager info = null;
            House(() =>
            {
                info = Make<InformationDialogManager>("InformationDialog");
                info.text = Make<Text>("Message", info.transform);
            });
            Assert.False(info.gameObject.activeSelf);
            // A narrator line is playing before the dialog opens, so the fact can check that it is
            // held and then resumes.
            narrator.clip = Clip("Line");
            narrator.Play();
            float time = Time.time;

            // The localisation key must resolve to the English message shown, in the FontManager's
            // font.
            info.OpenDialog(LocalisationManager.Instance.GetText("IAP/RESTORE_PURCHASES_SUCCEEDED_MESSAGE"));
            Assert.Equal("Your purchases have been restored.", info.text.text);
            Assert.Equal(FontManager.Instance.Font, info.text.font);
            // After 120 steps the game time must not have advanced.
            for (int i = 0; i < 120; i++) Engine.Step();
            Assert.Equal(time, Time.time);
            Assert.True(narrator.isPlaying && musicA.isPlaying); // paused, and the music ignores the pause
            Assert.True(wim.SuspendInput && !InputHandler.GetInstance().enabled);

            Key(KeyCode.Escape);
            // Escape closes the dialog and restores the audio, input, time scale and input
            // handler.
            Assert.False(info.gameObject.activeSelf || AudioListener.pause || wim.SuspendInput);
            Assert.True(Time.timeScale == 1f && InputHandler.GetInstance().enabled);
            // Once unpaused, the narrator line runs on and must have ended 1.1 s later.
            Wait(1.1f);
            Assert.False(narrator.isPlaying);
            NoErrors();
        }

        // ---- C9 audio ----

        [Fact]
        public void TheBackgroundMusicCrossFadesToTheNewClip()
        {
            House();
            // House starts Environment_01 on music source A at full volume, with B silent.
            Assert.Equal("Environment_01", musicA.clip.name);
            Assert.True(musicA.isPlaying && !musicB.isPlaying);
            Assert.Equal(1f, musicA.volume, 2);

            Assert.True(Enter("MiffyLivingRoom"));
            Wait(1.05f);
            // Entering the living room puts Toys on B. After 1.05 s both sources play at about
            // half volume.
            Assert.Equal("Toys", musicB.clip.name);
            Assert.True(musicA.isPlaying && musicB.isPlaying);
            Assert.Equal(0.5f, musicA.volume, 1);
            Assert.Equal(0.5f, musicB.volume, 1);
            Wait(1.5f);
            // By 2.55 s A has stopped and B plays at full volume.
            Assert.True(!musicA.isPlaying && musicB.isPlaying);
            Assert.Equal(1f, musicB.volume, 2);

            Enter("MiffyDownstairs"); // back to the house's music
            Wait(2.5f);
            // The downstairs music comes back on A, with B stopped.
            Assert.Equal("Environment_02", musicA.clip.name);
            Assert.True(musicA.isPlaying && !musicB.isPlaying);

            audio.FadeOutBackgroundSound(0.5f); // as the easel does; then the same track again
            Wait(0.6f);
            audio.PlayBackgroundSound("Audio/Music/Environment_02", 0.5f);
            Wait(1f);
            // The replayed track may be on either source; one of them must be playing it.
            Assert.Contains(new[] { musicA, musicB }, s => s.isPlaying && s.clip.name == "Environment_02");
            NoErrors();
        }

        [Fact]
        public void VoiceLinesPlayOnTheirSpeakersSourceDuckingSwitchesSnapshotsAndTheMusicVolumeIsSaved()
        {
            House();
            // Miffy keys play on voice and narrator keys on narrator; the Mum, Boris, Snuffy and
            // Dad keys all play on secondary.
            foreach (var (key, source) in new[] { ("MIFFY_GIGGLE", voice), ("NARRATOR_PARCEL", narrator), ("MUM_BAKING", secondary),
                ("BORIS_HELLO", secondary), ("FRIEND_SNUFFY", secondary), ("DAD_GARDEN", secondary) })
            {
                // PlayVoice returns 1 for a known line, and that speaker's source must then be
                // playing a clip named by the key.
                Assert.Equal(1f, audio.PlayVoice(Vo(key)[0]));
                Assert.True(source.isPlaying && source.clip.name == key);
            }
            // An unknown key returns 0.
            Assert.Equal(0f, audio.PlayVoice(Vo("NO_SUCH_LINE")[0]));
            Assert.Equal(0f, audio.PlayAmbient(Vo("MIFFY_YAWN"))); // not over a voice that is playing
            // Only the six known lines reached the log; the unknown key and the refused ambient
            // line added nothing.
            Assert.Equal(6, Lines().Length);
            // Stopping the Mum speaker stops the secondary source.
            audio.StopVoice(VoiceOverCharacterSource.Mum);
            Assert.False(secondary.isPlaying);

            var mixer = (AudioMixer)Get(audio, "m_mainAudioMixer");
            // The snapshot is DuckMusic after 2.1 s and Default again after a further 6.5 s,
            // matching the call's two arguments.
            audio.DuckBackgroundAudio(6.5f, 2f);
            Wait(2.1f);
            Assert.Equal("DuckMusic", mixer.currentSnapshot.name);
            Wait(6.5f);
            Assert.Equal("Default", mixer.currentSnapshot.name);

            // The music volume follows AudioProperties and is saved.
            AudioProperties.Instance.MusicVolume = 0.4f;
            // Setting the volume through AudioProperties applies it to music source A at once.
            Assert.Equal(0.4f, musicA.volume);
            Application.Quit();
            // Quitting and relaunching, then building the house again, must keep the 0.4 volume
            // (checked to three decimals).
            Relaunch();
            House();
            Assert.Equal(0.4f, musicA.volume, 3);
            NoErrors();
        }
    }
}
