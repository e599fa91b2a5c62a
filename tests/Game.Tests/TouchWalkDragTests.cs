/*
 * Checks touch handling on pressables, walking between rooms and drag and drop in a built house.
 * House lays out three rooms joined by passages, Miffy with a mouth point and eating sounds, and
 * the managers. It also lets a test add its own objects inside the same build, before the first
 * frame. Helpers turn world points into screen touches through the active camera and queue one
 * touch phase per frame. Pressable and room events go into m_events, whose order the assertions
 * compare. Audio checks read the global play log, filtered by source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>W1 touch on pressables, W2 walking and rooms, W3 drag and drop, in a house as the MiffysDay scene holds it:
    /// the hall (x 0) between the bathroom (Miffy's right, x -20) and the kitchen (x 20), the camera 20 in front looking down -z.</summary>
    public class TouchWalkDragTests : World
    {
        InputHandler m_input;
        WorldInteractionManager m_world;
        EnvironmentManager m_rooms;
        TutorialManager m_tutorial;
        CharacterBehaviour m_miffy;
        Animator m_anim;
        Camera m_camera;
        Environment m_hall, m_bathroom;
        /// <summary>
        /// An ordered log: Count adds pressable events, and House subscribes the Begin, End and
        /// Locked room events. House clears it once setup ends, so each test sees only its own
        /// events.
        /// </summary>
        readonly List<string> m_events = new List<string>();

        /// <summary>The scene, then the day as the wake-up leaves it: Miffy idle and free to move, touches on.</summary>
        void House(Action more = null)
        {
            GameConfigurationManager.Instance.Initialize();
            Engine.Build(() =>
            {
                GameObject managers = Managers();
                m_input = managers.GetComponent<InputHandler>();
                m_world = managers.GetComponent<WorldInteractionManager>();
                m_tutorial = managers.GetComponent<TutorialManager>();
                Make<EffectsManager>("EffectsManager");

                // The floor's top face is at y 0, so a 0.5 cube rests with its centre at y 0.25.
                Box("Floor", "Floor", new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 30f));
                // The hall is at x 0. The bathroom at -20 sits behind the hall's right transition
                // and the kitchen at 20 behind its left one. Only the bathroom leads back to the
                // hall.
                m_hall = Room("MiffyHall", 0f);
                m_bathroom = Room("MiffyBathroom", -20f);
                m_hall.RightEnvironmentTransition = Passage(m_bathroom);
                m_hall.LeftEnvironmentTransition = Passage(Room("MiffyKitchen", 20f));
                m_bathroom.LeftEnvironmentTransition = Passage(m_hall);

                m_miffy = Miffy();
                m_anim = m_miffy.GetComponent<Animator>();
                var mouth = m_miffy.GetComponent<CharacterRecipient>();
                // Point uses local coordinates, so the mouth sits 1.5 above and 0.4 in front of
                // Miffy's origin.
                mouth.mouthPosition = Point("Mouth", m_miffy, 0f, 1.5f, 0.4f);
                Set(Set(mouth, "m_chompAudio", Sound("Chomp", m_miffy)), "m_eatingAudio", Sound("Eating", m_miffy));
                // Rooms hands back the room camera, which the walking and camera-cut tests compare
                // against.
                m_rooms = Rooms(managers, m_hall, m_miffy, out m_camera);
                // Extra objects are built inside the same Build call, so they exist before the
                // first Step.
                more?.Invoke();
            });
            // Room events are hooked only after Build, and whatever fires during setup is cleared
            // below.
            m_rooms.BeginTransition += t => m_events.Add("Begin " + t.Environment.name);
            m_rooms.EndTransition += () => m_events.Add("End " + m_rooms.CurrentEnvirontment.name);
            m_rooms.EnvironmentLockedTutorial += room => m_events.Add("Locked " + room);
            Engine.Step();
            // After one frame, Miffy is made idle, her interactions are unblocked and world input
            // is resumed. A second frame lets that take effect before NoErrors checks the log.
            m_miffy.Idle();
            m_miffy.BlockInteractions(false);
            m_world.SuspendInput = false;
            Engine.Step();
            NoErrors();
            m_events.Clear();
        }

        /// <summary>
        /// Positions count as equal within 0.1 units.
        /// </summary>
        static void Near(Vector3 a, Vector3 b) { Assert.InRange(Vector3.Distance(a, b), 0f, 0.1f); }

        static T P<T>(string name, float x, float y, string layer = "Interactive") where T : Component
        {
            // A unit box at (x, y, 0) on the given layer, default Interactive, with T added.
            return Box(name, layer, new Vector3(x, y, 0f), Vector3.one).AddComponent<T>();
        }

        static DraggableObject Small<T>(string name, float x) where T : Component
        {
            // A 0.5 cube at (x, 0.25, 1), resting on the floor. It reuses a DraggableObject
            // already on the object, as with Small<DraggableObject>, otherwise it adds one.
            var go = Box(name, "Interactive", new Vector3(x, 0.25f, 1f), new Vector3(0.5f, 0.5f, 0.5f));
            go.AddComponent<T>();
            return go.GetComponent<DraggableObject>() ?? go.AddComponent<DraggableObject>();
        }

        static Transform Point(string name, Component parent, float x, float y, float z)
        {
            var t = new GameObject(name).transform;
            // SetParent with false keeps the values local, so (x, y, z) is an offset from the
            // parent.
            t.SetParent(parent.transform, false);
            t.localPosition = new Vector3(x, y, z);
            return t;
        }

        static AudioSource Sound(string clip, Component parent)
        {
            var source = Make<AudioSource>(clip, parent.transform);
            // Sounds never play on awake, so the play log holds only the plays the test causes.
            source.playOnAwake = false;
            source.clip = Resources.Load<AudioClip>("Audio/" + clip);
            return source;
        }

        /// <summary>
        /// Always goes through the active camera, so touches follow camera cuts.
        /// </summary>
        static Vector2 ScreenOf(Vector3 world) { return CameraManager.GetInstance().GetActiveCamera().WorldToScreenPoint(world); }

        /// <summary>One finger: down, moved to the end over the given frames, held there still, up.</summary>
        static void Touch(Vector2 start, Vector2 end, int movingFrames = 1, int stillFrames = 0)
        {
            Input.QueueTouch(start, TouchPhase.Began);
            Engine.Step();
            for (int i = 0; i < movingFrames + stillFrames; i++)
            {
                // The finger moves in equal steps and then holds still. With movingFrames 2 it is
                // halfway on frame one and at the end on frame two. A frame counts as Stationary
                // if the finger is still at the start or in the held frames, so a Tap, where start
                // equals end, queues Began, Stationary, Ended.
                Vector2 at = Vector2.Lerp(start, end, Mathf.Min(1f, (i + 1f) / movingFrames));
                Input.QueueTouch(at, at == start || i >= movingFrames ? TouchPhase.Stationary : TouchPhase.Moved);
                Engine.Step();
            }
            Input.QueueTouch(end, TouchPhase.Ended);
            Engine.Step();
        }

        static void Tap(Vector3 world) { Touch(ScreenOf(world), ScreenOf(world)); }
        static void Tap(Component c) { Tap(c.transform.position); }

        /// <summary>
        /// Queues one phase at the component's screen point and runs one frame, for presses held
        /// across other checks.
        /// </summary>
        static void Finger(Component c, TouchPhase phase)
        {
            Input.QueueTouch(ScreenOf(c.transform.position), phase);
            Engine.Step();
        }

        void Count(PressableObject p)
        {
            // Logs as "name pressed", "name clicked" and "name released".
            p.OnPressed += () => m_events.Add(p.name + " pressed");
            p.OnClicked += () => m_events.Add(p.name + " clicked");
            p.OnReleased += () => m_events.Add(p.name + " released");
        }

        static string[] Played(params AudioSource[] sources)
        {
            var names = new List<string>();
            // Clip names come in play order, filtered to the given sources.
            foreach (AudioPlayRecord r in AudioSource.playLog)
                if (Array.IndexOf(sources, r.source) >= 0) names.Add(r.clipName);
            return names.ToArray();
        }

        // ---- W1 ----

        [Fact]
        public void ATouchOnAPressablePressesClicksAndReleasesItAndItsChildren()
        {
            PressableObject lamp = null, bulb = null;
            House(() =>
            {
                lamp = P<PressableObject>("Lamp", 3f, 1f);
                // The bulb is set as the lamp's child pressable, so it receives the lamp's events
                // after the lamp.
                Set(lamp, "m_children", new[] { bulb = Make<PressableObject>("Bulb", lamp.transform) });
            });
            Count(lamp);
            Count(bulb);
            // A Began then Canceled touch runs before the tap; the log is then cleared, so only
            // the tap is compared.
            Finger(lamp, TouchPhase.Began);
            Finger(lamp, TouchPhase.Canceled);
            m_events.Clear();

            Tap(lamp);

            // Press and release both come before click, the lamp first in each.
            Assert.Equal(new[] { "Lamp pressed", "Bulb pressed", "Lamp released", "Bulb released", "Lamp clicked", "Bulb clicked" }, m_events);
            // A tap on a pressable does not walk Miffy away from x 0.
            Assert.Equal(0f, m_miffy.transform.position.x);
            NoErrors();
        }

        [Fact]
        public void LongMovedSuspendedOrRestrictedTouchesHoldTheClickBack()
        {
            PressableObject lamp = null, chair = null;
            House(() =>
            {
                lamp = P<PressableObject>("Lamp", 3f, 1f);
                chair = P<PressableObject>("Chair", -3f, 1f);
            });
            Count(lamp);
            Count(chair);
            int hovers = 0;
            // Enter adds 1 and exit adds 10, so 11 means one entry and one exit.
            lamp.OnHoverEnter += () => hovers++;
            lamp.OnHoverExit += () => hovers += 10;
            Vector2 onLamp = ScreenOf(lamp.transform.position);

            // Twenty still frames, then a 300-pixel drag: each gives a press and a release but no
            // click.
            Touch(onLamp, onLamp, 20);
            Assert.Equal(11, hovers);
            Touch(onLamp, onLamp + new Vector2(0f, 300f));
            Assert.Equal(new[] { "Lamp pressed", "Lamp released", "Lamp pressed", "Lamp released" }, m_events);

            m_events.Clear();
            // A tap while input is suspended logs nothing. Under a restriction to the chair, the
            // lamp tap logs nothing and the chair runs fully; once unrestricted, the lamp runs
            // fully.
            m_world.SuspendInput = true;
            Tap(lamp);
            m_world.SuspendInput = false;
            m_world.RestrictInput(new List<PressableObject> { chair });
            Tap(lamp);
            Tap(chair);
            m_world.UnrestrictInput();
            Tap(lamp);
            Assert.Equal(new[] { "Chair pressed", "Chair released", "Chair clicked", "Lamp pressed", "Lamp released", "Lamp clicked" }, m_events);
            NoErrors();
        }

        [Fact]
        public void GatesLetATouchThroughOnlyWhenTheirRuleHolds()
        {
            PressableAllowInputs stopInput = null;
            PressableAllowMovement freeze = null;
            PressableObjectInterval bell = null;
            PressableObjectRequireCharacterState idleOnly = null;
            PressableObjectRequireEnvironment bathOnly = null;
            House(() =>
            {
                stopInput = P<PressableAllowInputs>("StopInput", -4f, 1f);
                freeze = P<PressableAllowMovement>("Freeze", -2f, 1f);
                bell = P<PressableObjectInterval>("Bell", 2f, 1f);
                // The bell fires on release and on click.
                bell.triggerOnReleased = bell.triggerOnClicked = true;
                idleOnly = Set(P<PressableObjectRequireCharacterState>("IdleOnly", 4f, 1f), "m_validStates", new[] { 2 });
                bathOnly = Set(P<PressableObjectRequireEnvironment>("BathOnly", 5.5f, 1f), "m_environments", new List<Environment> { m_bathroom });
            });
            foreach (PressableObject p in new PressableObject[] { bell, idleOnly, bathOnly }) Count(p);

            // Three bell taps. The tap one second after the first adds nothing, while the tap 2.5
            // seconds later runs fully.
            Tap(bell);
            Engine.Run(1f);
            Tap(bell);
            Engine.Run(2.5f);
            Tap(bell);
            Tap(idleOnly);
            Tap(bathOnly);
            m_miffy.ChangeState(6);
            Tap(idleOnly);
            // BathOnly logs nothing in the hall. IdleOnly, limited to state 2, logs only a lone
            // press, after ChangeState(6).
            Assert.Equal(new[] { "Bell pressed", "Bell released", "Bell clicked", "Bell pressed", "Bell released", "Bell clicked", "IdleOnly pressed" }, m_events);

            m_miffy.Idle();
            // Freeze locks the rooms and stops Miffy moving; StopInput suspends world input.
            Tap(freeze);
            Assert.True(m_rooms.Locked);
            Assert.False(m_miffy.CanMove());
            Tap(stopInput);
            Assert.True(m_world.SuspendInput);
            NoErrors();
        }

        [Fact]
        public void PressableReactionsAnimatePlayToggleAndCycle()
        {
            PressableAnimator door = null, clock = null;
            PressableAnimation swing = null;
            PictureFrame frame = null;
            PressableActivateObjects lamp = null;
            PressableParticleSystem fountain = null;
            PressableSwitchParticleSystem fire = null;
            PressablePlayAudioSource radio = null;
            PressablePlayAlternateAudioSources piano = null;
            PressableWithState toy = null;
            PressableEnableCollider drawer = null;
            var light = new GameObject("Light");
            House(() =>
            {
                door = P<PressableAnimator>("Door", -5f, 1f);
                // The door's animator states are Open and Close, and two taps must play them in
                // that order.
                Set(Set(door, "m_animator", door.gameObject.AddComponent<Animator>()), "m_states", new[] { "Open", "Close" });
                clock = P<PressableAnimator>("Clock", -5f, 3f);
                Set(Set(clock, "m_animator", clock.gameObject.AddComponent<Animator>()), "m_states", new[] { "Chime" });
                Set(clock, "m_playType", PressableAnimator.PlayType.Trigger);
                swing = P<PressableAnimation>("Swing", -3.5f, 1f);
                swing.gameObject.AddComponent<Animation>().clip = new AnimationClip { name = "Swinging" };
                frame = Set(P<PictureFrame>("Frame", -3.5f, 3f), "m_textures", new List<Texture2D> { new Texture2D(2, 2), new Texture2D(2, 2) { name = "Dog" } });
                Set(frame, "m_meshRenderer", frame.gameObject.AddComponent<MeshRenderer>());
                // The light starts off and one tap turns it on.
                lamp = Set(Set(P<PressableActivateObjects>("Lamp", -2f, 1f), "m_objects", new[] { light }), "m_initialState", false);
                fountain = P<PressableParticleSystem>("Fountain", -2f, 3f);
                Set(Set(fountain, "m_particles", new[] { Make<ParticleSystem>("Spray", fountain.transform) }), "m_audioSource", Sound("Splash", fountain));
                fire = P<PressableSwitchParticleSystem>("Fire", -0.5f, 3f);
                Set(fire, "m_particleSystem", Make<ParticleSystem>("Flames", fire.transform));
                radio = P<PressablePlayAudioSource>("Radio", 1f, 3f);
                Set(radio, "m_audioSource", Sound("Song", radio));
                piano = P<PressablePlayAlternateAudioSources>("Piano", 2.5f, 1f);
                Set(piano, "m_audioSource", new[] { Sound("Do", piano), Sound("Re", piano) });
                toy = P<PressableWithState>("Toy", 2.5f, 3f);
                toy.totalStates = 3;
                drawer = P<PressableEnableCollider>("Drawer", 4f, 1f);
                Set(Set(drawer, "m_colliders", new Collider[] { drawer.GetComponent<Collider>() }), "m_delayAfterRelease", 1f);
            });
            int states = 0;
            // Each new state is appended as a decimal digit. For three taps giving 1, 2 and 0:
            // 0·10+1=1, 1·10+2=12, 12·10+0=120.
            toy.OnChangeState += state => states = states * 10 + state;

            // The door is tapped again later in the list, and the piano three times, to show
            // cycling.
            foreach (Component c in new Component[] { door, clock, swing, frame, lamp, fire, radio, toy, toy, toy, door, piano, piano, piano }) Tap(c);

            Assert.Equal(new[] { "Open", "Close" }, door.GetComponent<Animator>().statesPlayed);
            Assert.True(clock.GetComponent<Animator>().IsTriggerSet("Chime"));
            Assert.Equal(new[] { "Swinging", "Swinging" }, swing.GetComponent<Animation>().clipsPlayed);
            Assert.Equal("Dog", frame.GetComponent<MeshRenderer>().materials[0].mainTexture.name);
            Assert.True(light.activeSelf);
            Assert.True(fire.isEmitting);
            Assert.Equal(new[] { "Song" }, Played(radio.GetComponentInChildren<AudioSource>()));
            Assert.Equal(120, states);
            // Three piano taps alternate between the two sources: Do, Re, Do.
            Assert.Equal(new[] { "Do", "Re", "Do" }, Played(piano.GetComponentsInChildren<AudioSource>()));

            // The fountain sprays and sounds only while the finger is down.
            Finger(fountain, TouchPhase.Began);
            Assert.True(fountain.GetComponentInChildren<ParticleSystem>().isPlaying);
            Assert.True(fountain.GetComponentInChildren<AudioSource>().isPlaying);
            Finger(fountain, TouchPhase.Ended);
            Assert.False(fountain.GetComponentInChildren<ParticleSystem>().isPlaying);

            // The collider goes off on press and stays off for m_delayAfterRelease, 1 second,
            // after the lift. It is still off at 0.5 and back on by 1.1.
            Finger(drawer, TouchPhase.Began);
            Assert.False(drawer.GetComponent<Collider>().enabled);
            Finger(drawer, TouchPhase.Ended);
            Engine.Run(0.5f);
            Assert.False(drawer.GetComponent<Collider>().enabled);
            Engine.Run(0.6f);
            Assert.True(drawer.GetComponent<Collider>().enabled);
            NoErrors();
        }

        [Fact]
        public void PressableReactionsTurnMiffyRunTheTapsPlayTheSpoonsAndMakeRainOutdoors()
        {
            PressableCharacterLookAtCamera wave = null;
            TapWater tap = null;
            SinkTap sink = null;
            KitchenSpoons spoons = null;
            RainCloud cloud = null;
            MeshRenderer flow = null;
            PressableGoToEnvironment garden = null;
            House(() =>
            {
                wave = P<PressableCharacterLookAtCamera>("Wave", -4f, 3f);
                tap = P<TapWater>("Tap", -4f, 1f);
                Set(Set(tap, "m_animator", tap.gameObject.AddComponent<Animator>()), "m_tapLoopAudio", Sound("TapLoop", tap));
                Set(tap, "m_tapFinishAudio", Sound("TapEnd", tap));
                sink = P<SinkTap>("Sink", 2.5f, 1f);
                Set(Set(sink, "m_particleSystem", Make<ParticleSystem>("Water", sink.transform)), "m_character", m_miffy);
                Set(sink, "m_waterFlowMesh", flow = Make<MeshRenderer>("Flow", sink.transform));
                Set(sink, "m_waterFlowCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
                spoons = Set(P<KitchenSpoons>("Spoons", 4f, 1f), "m_audioClips", new[] { Resources.Load<AudioClip>("Audio/Ding"), Resources.Load<AudioClip>("Audio/Dong") });
                Set(spoons, "m_audioSource", Sound("Spoons", spoons));
                cloud = Set(P<RainCloud>("Cloud", 15f, 5f), "m_environmentManager", m_rooms);
                Set(Set(cloud, "m_particleSystem", Make<ParticleSystem>("Rain", cloud.transform)), "m_audioSource", Sound("Rain", cloud));
                garden = Set(P<PressableGoToEnvironment>("GardenGate", 0f, 5f), "m_environment", Room("MiffyHouseExterior", 30f));
            });
            Engine.Run(2f);
            // Miffy is turned 90° so the wave has to turn her back to identity, facing +z toward
            // the camera.
            m_miffy.transform.rotation = Quaternion.Euler(0f, 90f, 0f);

            Tap(wave);
            Engine.Run(1f);
            Assert.InRange(Quaternion.Angle(m_miffy.transform.rotation, Quaternion.identity), 0f, 2f);

            // The tap first sets QuickTap; two seconds later Stop follows, with the loop sound and
            // then the end sound.
            Tap(tap);
            Assert.Equal(new[] { "QuickTap" }, tap.GetComponent<Animator>().triggersSet);
            Engine.Run(2f);
            Assert.Equal(new[] { "QuickTap", "Stop" }, tap.GetComponent<Animator>().triggersSet);
            Assert.Equal(new[] { "TapLoop", "TapEnd" }, Played(tap.GetComponentsInChildren<AudioSource>()));

            // The first sink tap starts the water and shows the flow mesh at a small scale; the
            // second stops and hides it.
            Tap(sink);
            Engine.Run(1f);
            Assert.True(sink.isEmitting && flow.gameObject.activeSelf);
            Assert.InRange(flow.transform.localScale.x, 0.0005f, 0.01f);
            Tap(sink);
            Assert.False(sink.isEmitting || flow.gameObject.activeSelf);

            // Two quick taps and a third after 0.3 seconds play only two clips, Ding then Dong.
            Tap(spoons);
            Tap(spoons);
            Engine.Run(0.3f);
            Tap(spoons);
            Assert.Equal(new[] { "Ding", "Dong" }, Played(spoons.GetComponentInChildren<AudioSource>()));

            var rain = cloud.GetComponentInChildren<ParticleSystem>();
            // A cloud tap in the hall leaves the rain off. Once the gate takes Miffy outside, to x
            // 30, a tap rains until before 8.1 seconds have passed and plays Rain once.
            Tap(cloud);
            Assert.False(rain.emission.enabled);
            Tap(garden);
            Assert.Equal("MiffyHouseExterior", m_rooms.CurrentEnvirontment.name);
            Assert.Equal(30f, m_miffy.transform.position.x);
            Tap(cloud);
            Assert.True(rain.emission.enabled);
            Engine.Run(8.1f);
            Assert.False(rain.emission.enabled);
            Assert.Equal(new[] { "Rain" }, Played(cloud.GetComponentInChildren<AudioSource>()));
            NoErrors();
        }

        // ---- W2 ----

        [Fact]
        public void ATapOnTheFloorWalksMiffyThereAndATapPastTheEdgeTakesHerToTheNextRoom()
        {
            House();
            // The Idle trigger is cleared so the later check shows Idle being set again when the
            // walk ends.
            m_anim.ResetTrigger("Idle");

            // A floor tap walks Miffy to the point (state 4, Walking). Once she stops she is in
            // state 2 with Idle set.
            Tap(new Vector3(3f, 0f, 1f));
            Assert.Equal(4, m_miffy.GetState());
            Assert.True(m_anim.IsTriggerSet("Walking"));
            Assert.True(Engine.RunUntil(() => !m_miffy.Moving, 3f));
            Near(m_miffy.transform.position, new Vector3(3f, 0f, 1f));
            Assert.Equal(2, m_miffy.GetState());
            Assert.True(m_anim.IsTriggerSet("Idle"));

            // A tap at x -9 stops her at -8 without any room event. A tap at -10, past that,
            // begins the move to the bathroom at once.
            Tap(new Vector3(-9f, 0f, 1f));
            Assert.True(Engine.RunUntil(() => !m_miffy.Moving, 6f));
            Assert.Equal(-8f, m_miffy.transform.position.x, 1);
            Assert.Empty(m_events);

            Tap(new Vector3(-10f, 0f, 1f));
            Assert.Equal(new[] { "Begin MiffyBathroom" }, m_events);
            // CurrentEnvirontment already names the bathroom at Begin, before End fires.
            Assert.Same(m_bathroom, m_rooms.CurrentEnvirontment);
            Assert.True(Engine.RunUntil(() => m_events.Count == 2 && !m_miffy.Moving, 8f));
            Assert.Equal("End MiffyBathroom", m_events[1]);
            Engine.Run(2f);
            // Both Miffy and the camera settle on the bathroom's x of -20.
            Assert.Equal(-20f, m_miffy.transform.position.x, 1);
            Assert.Equal(-20f, m_camera.transform.position.x, 0);
            NoErrors();
        }

        [Fact]
        public void LockedRoomsRefuseAndASwipeChangesRoom()
        {
            PressableLockEnvironment gate = null, ungate = null;
            House(() =>
            {
                gate = P<PressableLockEnvironment>("Gate", -3f, 3f);
                ungate = P<PressableLockEnvironment>("Ungate", 3f, 3f);
                ungate.allowInput = true;
            });
            // The camera faces -z, so world x 4 shows on the screen's left and x -4 on its right.
            Vector2 screenLeft = ScreenOf(new Vector3(4f, 0f, 1f)), screenRight = ScreenOf(new Vector3(-4f, 0f, 1f));

            // After Gate, a two-frame swipe from screen right to left leaves Miffy in the hall.
            // After Ungate, the same swipe takes her to the bathroom.
            Tap(gate);
            Touch(screenRight, screenLeft, 2);
            Engine.Run(3f);
            Assert.Same(m_hall, m_rooms.CurrentEnvirontment);
            Tap(ungate);
            Touch(screenRight, screenLeft, 2);
            Assert.True(Engine.RunUntil(() => m_events.Count == 2, 3f));
            Assert.Equal(new[] { "Begin MiffyBathroom", "End MiffyBathroom" }, m_events);

            // The swipe back adds a Begin and End pair; Miffy then walks to the hall's edge at 9.
            Touch(screenLeft, screenRight, 2);
            Assert.True(Engine.RunUntil(() => m_events.Count == 4 && !m_miffy.Moving, 8f));
            Tap(new Vector3(9f, 0f, 1f));
            Assert.True(Engine.RunUntil(() => !m_miffy.Moving, 6f));
            // Past the edge the kitchen is refused with a Locked event. Once KitchenUnlocked is
            // set, the same tap begins the move.
            Tap(new Vector3(10f, 0f, 1f));
            Assert.Equal("Locked MiffyKitchen", m_events[4]);
            Assert.Same(m_hall, m_rooms.CurrentEnvirontment);
            m_tutorial.KitchenUnlocked = true;
            Tap(new Vector3(10f, 0f, 1f));
            Assert.Equal("Begin MiffyKitchen", m_events[5]);
            NoErrors();
        }

        [Fact]
        public void DoorsStairsMoveCharacterPressablesAndCameraCutsWalkMiffyAndSwitchViews()
        {
            DoorView door = null;
            PressableGoUpstairs stairs = null;
            PressableMoveCharacter stool = null;
            PressableTransitionCamera cut = null, back = null;
            PressableObject seated = null;
            TransitionCamera closeUp = null;
            House(() =>
            {
                // The door answers only in the hall, on the Doors layer.
                door = Set(P<DoorView>("Door", -5f, 1f, "Doors"), "m_environments", new List<Environment> { m_hall });
                // Pivots are local: on a door at (-5, 1, 0), (1, -1, 1) puts the open pivot at
                // (-4, 0, 1).
                door.openPivot = Point("OpenPivot", door, 1f, -1f, 1f);
                door.closePivot = Point("ClosePivot", door, 2f, -1f, 1f);
                door.animator = door.gameObject.AddComponent<Animator>();
                door.audioSource = Make<AudioSource>("DoorAudio", door.transform);
                door.openDoorAudio = Resources.Load<AudioClip>("Audio/DoorOpen");
                door.closeDoorAudio = Resources.Load<AudioClip>("Audio/DoorClose");
                Set(door, "m_tutorialManager", m_tutorial);
                stairs = P<PressableGoUpstairs>("Stairs", 5f, 1f);
                Set(stairs, "m_stairsPivot", Point("StairsPivot", stairs, 0f, -1f, 1f));
                stool = Set(P<PressableMoveCharacter>("Stool", 3f, 3f), "m_character", m_miffy);
                // The seat at local (0, -3, 1) on a stool at (3, 3, 0) is world (3, 0, 1), where
                // Miffy must end.
                Set(Set(stool, "m_targetPosition", Point("Seat", stool, 0f, -3f, 1f)), "m_eventEndChildren", new[] { seated = Make<PressableObject>("Seated", stool.transform) });
                closeUp = Make<TransitionCamera>("CloseUp");
                closeUp.transform.position = new Vector3(0f, 2f, 12f);
                closeUp.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                closeUp.previousCamera = m_camera;
                cut = Set(P<PressableTransitionCamera>("Cut", 0f, 4f), "transitionCamera", closeUp);
                back = Set(P<PressableTransitionCamera>("Back", 1.5f, 4f), "transitionCamera", closeUp);
                back.reverse = true;
            });
            Count(seated);

            // Tapping the door walks Miffy to the open pivot before Open and OpenDoor are set. The
            // second tap brings the triggers to Close, Open, Close, with one open sound and one
            // close sound.
            Tap(door);
            Assert.True(m_miffy.Moving);
            Assert.True(Engine.RunUntil(() => door.animator.IsTriggerSet("Open"), 5f));
            Near(m_miffy.transform.position, door.openPivot.position);
            Assert.True(m_anim.IsTriggerSet("OpenDoor"));
            Engine.Run(1f);
            Tap(door);
            Assert.True(Engine.RunUntil(() => door.animator.triggersSet.Count == 3, 5f));
            Assert.Equal(new[] { "Close", "Open", "Close" }, door.animator.triggersSet);
            Assert.Equal(new[] { "DoorOpen", "DoorClose" }, Played(door.audioSource));
            Engine.Run(1f);

            Tap(stool);
            Assert.True(Engine.RunUntil(() => m_events.Count > 0, 5f));
            // The children fire clicked before released, unlike an ordinary tap.
            Assert.Equal(new[] { "Seated pressed", "Seated clicked", "Seated released" }, m_events);
            Near(m_miffy.transform.position, new Vector3(3f, 0f, 1f));

            // The stairs pivot at local (0, -1, 1) on stairs at (5, 1, 0) is (5, 0, 1), reached
            // within 0.6 seconds.
            Tap(stairs);
            Engine.Run(0.6f);
            Assert.Equal(new Vector3(5f, 0f, 1f), m_miffy.transform.position);
            Assert.Contains("Walking", m_anim.statesPlayed);
            Assert.True(m_anim.IsTriggerSet("Upstairs"));

            Camera view = closeUp.GetComponent<Camera>();
            // Cut makes the close-up camera active and disables the room camera. Back restores the
            // room camera and disables the close-up after its 2.1-second run.
            Tap(cut);
            Assert.Same(view, CameraManager.GetInstance().GetActiveCamera());
            Assert.False(m_camera.enabled);
            Engine.Run(2.1f);
            Assert.Equal(new Vector3(0f, 2f, 12f), closeUp.transform.position);
            Tap(back);
            Engine.Run(2.1f);
            Assert.Same(m_camera, CameraManager.GetInstance().GetActiveCamera());
            Assert.True(m_camera.enabled && !view.enabled);
            NoErrors();
        }

        // ---- W3 ----

        [Fact]
        public void ADraggedObjectFollowsTheFingerSnapsOntoARecipientOrFallsToTheFloor()
        {
            DraggableObject cup = null, plate = null;
            Recipient table = null;
            House(() =>
            {
                // The hall's DraggableObjectsDistance is set to 19 before the objects are built.
                m_hall.DraggableObjectsDistance = 19f;
                cup = Small<DraggableGravity>("Cup", 2f);
                plate = Set(Small<DraggableObject>("Plate", 4f), "m_pressOnDroppedOnRecipient", new[] { Make<PressableObject>("Served") });
                table = Box("Table", "Interactive", new Vector3(-3f, 0.5f, 0f), new Vector3(2f, 1f, 1f)).AddComponent<Recipient>();
                Set(table, "m_pivot", Point("Top", table, 0f, 0.6f, 0f));
            });
            table.OnHoverEnter += d => m_events.Add("hover " + d.name);
            table.OnDroppedObject += d => m_events.Add("table got " + d.name);
            plate.OnDroppedOnRecipient += r => m_events.Add("Plate on " + r.name);
            Count(GameObject.Find("Served").GetComponent<PressableObject>());
            var air = new Vector3(1f, 3f, 1f);

            // Ten moving frames and forty held ones carry the cup to within 0.15 of the air point.
            // Half a second after release, gravity has dropped it to y 0.25, resting on the floor
            // at x 1, with no parent.
            Touch(ScreenOf(cup.transform.position), ScreenOf(air), 10, 40);
            Assert.InRange(Vector3.Distance(cup.transform.position, air), 0f, 0.15f);
            Engine.Run(0.5f);
            Assert.Equal(0.25f, cup.transform.position.y, 2);
            Assert.Equal(1f, cup.transform.position.x, 0);
            Assert.Null(cup.transform.parent);

            // The table's top point, at local (0, 0.6, 0) on a table centred at y 0.5, is world
            // (-3, 1.1, 0), where the plate snaps.
            Touch(ScreenOf(plate.transform.position), ScreenOf(table.transform.position), 10, 40);
            Assert.Equal(new Vector3(-3f, 1.1f, 0f), plate.transform.position);
            // The drop runs hover, the table's event, the plate's event, then a press on its
            // pressable.
            Assert.Equal(new[] { "hover Plate", "table got Plate", "Plate on Table", "Served pressed" }, m_events);
            Assert.Equal(0f, m_miffy.transform.position.x);
            // Even with a DraggableObject, Miffy herself cannot be dragged by a tap.
            m_miffy.gameObject.AddComponent<DraggableObject>();
            Tap(m_miffy.transform.position + Vector3.up);
            Assert.False(DragManager.GetInstance().IsDragging);
            NoErrors();
        }

        [Fact]
        public void FoodDroppedOnMiffyIsEatenAndAPickupIsWalkedToHeldAndDropped()
        {
            PickupObject teddy = null;
            PressableCharacterDropObject putDown = null;
            DraggableObject cake = null;
            House(() =>
            {
                Set(Set(Make<PickupManager>("PickupManager"), "m_inputHandler", m_input), "m_characterBehaviour", m_miffy);
                teddy = P<PickupObject>("Teddy", -4f, 0.5f);
                teddy.gameObject.AddComponent<Holdable>().armsPosition = 1;
                putDown = P<PressableCharacterDropObject>("PutDown", -2f, 3f);
                cake = Small<EdibleObject>("Cake", 3f);
                cake.GetComponent<EdibleObject>().mainColor = Color.red;
            });
            var eaten = new List<EdibleObject>();
            m_miffy.GetComponent<CharacterRecipient>().OnAteFood += eaten.Add;

            // A cake dragged onto Miffy is destroyed, and Unity's null check then sees it as null.
            // It is eaten once, with red crumbs, a chew expression and Chomp then Eating; the
            // effect is gone after 1.1 seconds.
            Touch(ScreenOf(cake.transform.position), ScreenOf(m_miffy.transform.position + Vector3.up), 10, 40);
            Assert.True(cake == null);
            Assert.Single(eaten);
            var effect = UnityEngine.Object.FindObjectOfType<EatEffect>();
            Assert.Equal(Color.red, effect.transform.Find("Crumbs").GetComponent<Renderer>().material.color);
            Assert.True(m_anim.IsTriggerSet("Expression_Chew"));
            Assert.Equal(new[] { "Chomp", "Eating" }, Played(m_miffy.GetComponentsInChildren<AudioSource>()));
            Engine.Run(1.1f);
            Assert.True(effect == null);

            Tap(teddy);
            // A floor tap right after the teddy tap sends Miffy to the floor point, and she ends
            // holding nothing.
            Tap(new Vector3(2f, 0f, 1f));
            Assert.True(Engine.RunUntil(() => !m_miffy.Moving, 4f));
            Assert.False(m_miffy.HoldingObject());
            // Tapped alone, the teddy is walked to and held in the right hand pivot, since
            // armsPosition is 1.
            Tap(teddy);
            Assert.True(Engine.RunUntil(() => m_miffy.GetComponent<Holder>().HeldObject != null, 4f));
            Assert.Same(m_miffy.HandPivotRight, teddy.transform.parent);
            Assert.True(m_miffy.HoldingObject() && m_anim.IsTriggerSet("HoldOneHand"));
            // PutDown unparents the teddy and releases Miffy's hands.
            Tap(putDown);
            Assert.Null(teddy.transform.parent);
            Assert.False(m_miffy.HoldingObject());
            Assert.True(m_anim.IsTriggerSet("ReleaseHands"));
            NoErrors();
        }
    }
}
