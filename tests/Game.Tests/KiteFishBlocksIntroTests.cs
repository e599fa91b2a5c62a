/*
 * Scenario tests for four activities in a simulated engine: kite, fish tank, building blocks and
 * intro. Helpers build scenes by creating objects and writing their private fields through With.
 * The tests drive the scenes with queued touches, each one engine frame of 0.05 s, and with
 * fixed-step waits. They assert on animator triggers, audio play logs, positions and PlayerPrefs.
 * The kite and fish tank tests build on House; the fish tank test first boots against a local
 * server so a purchase can unlock it. The blocks test builds its own camera and controller, and
 * the intro test registers scene builders so that loading "Intro" and then "MiffysDay" creates
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIA;
using SGSdk;
using SGServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // A10 kite, A11 fish tank, A12 building blocks, A13 intro. The house: Miffy at 0, the camera 20 in front looking down -z.
    public class KiteFishBlocksIntroTests : World
    {
        /// <summary>
        /// Set by HouseScene (the camera also by the blocks and intro builders); each build
        /// replaces them, and helpers and assertions read them afterwards.
        /// </summary>
        CharacterBehaviour miffy;
        TutorialManager tutorial;
        Animator anim;
        Camera cam;
        /// <summary>
        /// Lines reads voice and narrator; musicA and musicB are the two background sources,
        /// assigned again by the intro builder.
        /// </summary>
        AudioSource voice, narrator, musicA, musicB;

        static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }

        /// <summary>
        /// One reference per key, in order, with "VO/" in front of each key.
        /// </summary>
        static VoiceOverItemReference[] Vo(params string[] keys) { return keys.Select(k => new VoiceOverItemReference { Reference = "VO/" + k }).ToArray(); }

        /// <summary>
        /// fields must alternate a field name and its value; Set runs once per pair in order, and
        /// the target is returned so calls can be nested inline.
        /// </summary>
        static T With<T>(T target, params object[] fields)
        {
            for (int i = 0; i < fields.Length; i += 2) Set(target, (string)fields[i], fields[i + 1]);
            return target;
        }

        /// <summary>
        /// SetParent keeps local values, so position is relative to the parent; with no parent it
        /// is a world position.
        /// </summary>
        static Transform At(string name, Vector3 position, Component parent = null)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent == null ? null : parent.transform, false);
            t.localPosition = position;
            return t;
        }

        /// <summary>
        /// When T is BoxCollider, the component Make added is already the collider and is reused
        /// rather than doubled; the layer defaults to Interactive.
        /// </summary>
        static T Boxed<T>(string name, Vector3 position, Vector3 size, string layer = "Interactive", Transform parent = null) where T : Component
        {
            var t = Make<T>(name, parent);
            t.transform.localPosition = position;
            t.gameObject.layer = LayerMask.NameToLayer(layer);
            (t.GetComponent<BoxCollider>() ?? t.gameObject.AddComponent<BoxCollider>()).size = size;
            return t;
        }

        static AudioSource Sound(string name, Component parent) { return Make<AudioSource>(name, parent.transform); }

        // The boot's singletons, the house, the day started, Miffy free to walk.
        void House(Action more = null)
        {
            // Made before Build, so the loader exists when the house objects are built.
            Make("GameLoader", typeof(GameLoader));
            Engine.Build(() => { HouseScene(); more?.Invoke(); });
            // The 7 s wait covers the delayed day start before the character is set idle and
            // allowed to move.
            TimeController.Instance.StartDayDelayed();
            Wait(7f);
            miffy.Idle();
            miffy.AllowMovement(true);
        }

        // What "MiffysDay" holds that these jobs reach.
        void HouseScene()
        {
            // The input handler's object is the shared managers object; the other managers are
            // added to it.
            var input = Make<InputHandler>("Managers");
            GameObject managers = input.gameObject;
            // Cast so the boxed values have the fields' LayerMask type rather than int.
            With(managers.AddComponent<LayerMasksDefinitions>(), "interactiveAndCharacterLayerMask", (LayerMask)LayerMask.GetMask("Character", "Interactive"),
                "floorLayerMask", (LayerMask)LayerMask.GetMask("Floor"));
            With(managers.AddComponent<WorldInteractionManager>(), "m_inputHandler", input);
            var selection = managers.AddComponent<SelectionManager>();
            var drag = With(managers.AddComponent<DragManager>(), "m_selectionManager", selection, "m_inputHandler", input, "m_dragPivot", At("DragPivot", Vector3.zero));
            tutorial = managers.AddComponent<TutorialManager>();
            var movement = managers.AddComponent<CharacterMovementManager>();
            var audio = Make<AudioManager>("AudioManager");
            voice = Sound("Voice", audio);
            voice.gameObject.AddComponent<AudioReverbFilter>();
            // Assignments inside the argument list store the narrator and music sources in fields
            // while wiring them.
            With(audio, "m_voiceAudioSource", voice, "m_narratorAudioSource", narrator = Sound("Narrator", audio), "m_secondaryAudioSource", Sound("Secondary", audio),
                "m_backgroundSoundA", musicA = Sound("MusicA", audio), "m_backgroundSoundB", musicB = Sound("MusicB", audio));
            Make<NarratorManager>("NarratorManager");
            // Top face at y 0, 100 wide and 30 deep, on the layer floorLayerMask selects.
            Boxed<BoxCollider>("Floor", V(0, -0.5f, 0), V(100, 1, 30), "Floor");

            // On the Character layer with a collider centred one unit up, so taps at position + up
            // hit it.
            GameObject m = Make("Miffy", typeof(Animator), typeof(CharacterRecipient), typeof(Holder), typeof(CosmeticEquipmentHolder), typeof(PressableObject));
            m.layer = LayerMask.NameToLayer("Character");
            m.AddComponent<BoxCollider>().center = Vector3.up;
            anim = m.GetComponent<Animator>();
            var clips = m.AddComponent<CharacterBehaviourAudioClips>();
            clips.VoiceGiggles = Vo("MIFFY_GIGGLE");
            clips.Toys = new CharacterBehaviourAudioClips.ToysVoiceOvers
            {
                KiteStart = Vo("MIFFY_GIGGLE"), KiteFlying = Vo("MIFFY_GIGGLE"), KiteFalls = Vo("NARRATOR_PARCEL", "MIFFY_IDLE"), KiteEnd = Vo("MIFFY_YAWN")
            };
            // CleanFish's line is what the fish test expects last after wiping the dirt.
            clips.LivingRoom = new CharacterBehaviourAudioClips.LivingroomVoiceOvers { FeedFish = Vo("MIFFY_GIGGLE"), CleanFish = Vo("NARRATOR_PARCEL") };
            miffy = m.AddComponent<CharacterBehaviour>();
            miffy.Expressions = With(m.AddComponent<CharacterExpressions>(), "m_animator", anim);
            miffy.HeadLookAt = Make<LookAtOverride>("Head", m.transform);
            miffy.HandPivotLeft = At("HandLeft", V(0.4f, 1, 0.3f), m.transform);
            // The right hand pivot is also the Holder's pivot, so a held object sits at it; the
            // fish test compares the food's x with it.
            m.GetComponent<Holder>().holdingPivot = miffy.HandPivotRight = At("HandRight", V(-0.4f, 1, 0.3f), m.transform);
            With(m.GetComponent<CharacterRecipient>(), "m_pivot", At("Lap", V(0, 1, 0.4f), m.transform));
            With(miffy, "m_animator", anim, "m_audioClips", clips, "m_audioSourceSFX", Sound("Sfx", m.transform));

            var camTarget = At("CameraTarget", Vector3.zero);
            cam = Make<Camera>("Main Camera");
            cam.tag = "MainCamera";
            // A 180° yaw looks along -z; with the camera offset's z of 20, the camera sits 20 in
            // front of the character.
            cam.transform.rotation = Quaternion.Euler(0, 180, 0);
            With(managers.AddComponent<CameraManager>(), "m_mainCamera", cam);
            var room = Make<Environment>("MiffyGarden");
            With(room, "m_foreground", room.transform, "m_midground", room.transform, "m_background", room.transform,
                "m_borderLimitLeft", At("Left", V(10, 0, 0), room), "m_borderLimitRight", At("Right", V(-10, 0, 0), room));
            room.CameraDistance = 20;
            var envs = With(managers.AddComponent<EnvironmentManager>(), "m_inputHandler", input, "m_selectionManager", selection, "m_dragManager", drag,
                "m_movementManager", movement, "m_currentEnvironment", room, "m_cameraTarget", camTarget, "m_character", miffy, "m_tutorialManager", tutorial,
                "m_cameraBehaviour", With(cam.gameObject.AddComponent<CameraBehaviour>(), "m_target", camTarget, "m_character", miffy, "m_offset", V(0, 1.75f, 20)));
            // Wired last because it needs the environment manager created just above.
            With(movement, "m_inputHandler", input, "m_dragEnvironmentManager", envs, "m_controlledNavigator", miffy);
        }

        /// <summary>
        /// Waits in 0.05 s steps, the same as a Finger frame.
        /// </summary>
        static void Wait(float seconds) { Engine.Run(seconds, 0.05f); }

        Vector2 OnScreen(Vector3 world) { Vector3 s = cam.WorldToScreenPoint(world); return new Vector2(s.x, s.y); }

        /// <summary>
        /// Each phase is one queued touch plus one 0.05 s frame.
        /// </summary>
        static void Finger(Vector2 at, TouchPhase phase) { Input.QueueTouch(at, phase); Engine.Step(0.05f); }

        // One finger down at from, moved to to over the frames, held still, up.
        static void Touch(Vector2 from, Vector2 to, int frames = 0, int still = 0, Action down = null)
        {
            Finger(from, TouchPhase.Began);
            down?.Invoke();
            // Example: with frames 10 and still 10, i 1..10 sends Moved at Lerp t = i/10, reaching
            // to at i 10; i 11..20 send Stationary at to (t capped at 1); then Ended. With frames
            // and still both 0 the loop is skipped, which gives a tap.
            for (int i = 1; i <= frames + still; i++) Finger(Vector2.Lerp(from, to, Mathf.Min(1f, (float)i / frames)), i > frames ? TouchPhase.Stationary : TouchPhase.Moved);
            Finger(to, TouchPhase.Ended);
        }

        void Tap(Vector3 world) { Touch(OnScreen(world), OnScreen(world)); }


        /// <summary>
        /// Clip names played on the voice or narrator source, in play order, from the global play
        /// log.
        /// </summary>
        string[] Lines() { return AudioSource.playLog.Where(r => r.source == voice || r.source == narrator).Select(r => r.clipName).ToArray(); }

        // ---- A10 kite ----

        KiteView kite;
        Animator kiteAnim;
        Button cancel;

        // The kite lying 3 to Miffy's left, and the activity buttons.
        void Kite()
        {
            kite = Boxed<KiteView>("Kite", V(-3, 0.25f, 0), V(1, 0.5f, 1));
            // The same Animator is stored on the kite and in kiteAnim for the trigger checks.
            kite.kiteAnimator = kiteAnim = Make<Animator>("Model", kite.transform);
            Transform joints = kite.kiteJointsGroup = At("Joints", Vector3.zero, kite);
            kite.kiteHandler = At("Handle", V(0, 0.2f, 0), joints);
            kite.kiteJoint = At("Joint", V(0, 0.5f, 0), joints);
            kite.stringRoot = At("String", Vector3.zero, kite.kiteJoint);
            kite.kitePositionReference = At("Reference", Vector3.zero, kite);
            kite.kiteMissileBehaviour = Make<MissileBehaviour>("Missile", kite.transform);
            kite.movementCollider = Boxed<BoxCollider>("GardenPath", V(0, 0, -5), Vector3.one, "Floor");
            kite.miffyHand = miffy.HandPivotRight;
            kite.AudioSource = Sound("KiteSound", kite);
            kite.TakeOffClip = Resources.Load<AudioClip>("Audio/SFX/KiteTakeOff");
            kite.FlyingClip = Resources.Load<AudioClip>("Audio/SFX/KiteWind");
            var content = Make("ActivityUI");
            // The cancel button lives under content, so its activeInHierarchy follows content,
            // which starts hidden.
            With(Make<ActivityUI>("ActivityUIManager"), "m_content", content, "m_buttonCancel", cancel = Make<Button>("Cancel", content.transform));
            content.SetActive(false);
        }

        /// <summary>
        /// 10 moved frames, 10 held frames (0.5 s), then release one unit above the character,
        /// where its collider is.
        /// </summary>
        void DropKiteOnMiffy() { Touch(OnScreen(kite.transform.position), OnScreen(miffy.transform.position + Vector3.up), 10, 10); }

        [Fact]
        public void TheKiteDroppedOnMiffyFliesFollowsAFingerAndLandsWhenLetGoLow()
        {
            House(Kite);
            // Read now so the activity's advance of the day clock can be measured after landing.
            float before = (float)Get(TimeController.Instance, "m_elapsedPeriodTime");

            DropKiteOnMiffy();
            Assert.Contains("KiteLift", anim.triggersSet);
            Assert.Contains("Lift", kiteAnim.triggersSet);
            // 8.5 s covers the lift up to take-off, music and the visible cancel button.
            Wait(8.5f);
            Assert.Contains("KiteTakeOff", kite.AudioSource.playedClips.Select(c => c.name));
            Assert.Contains("Kite", AudioSource.playLog.Where(r => r.source == musicA || r.source == musicB).Select(r => r.clipName));
            // A joint above y 8 means the kite is airborne.
            Assert.True(cancel.gameObject.activeInHierarchy && kite.kiteJoint.position.y > 8);

            // Miffy walks: the kite stays up over her
            Tap(V(6, 0, 1));
            Wait(4f);
            // Precision 0 compares the values rounded to whole units.
            Assert.Equal(6, miffy.transform.position.x, 0);
            Vector2 seen = OnScreen(kite.kiteJoint.position);
            // The kite stays in the upper 40% of the screen and within its width.
            Assert.True(seen.y > Screen.height * 0.6f && seen.x > 0 && seen.x < Screen.width);

            // held high it goes under the finger, 40 in front of the camera; let go low, it comes down
            Finger(new Vector2(600, 860), TouchPhase.Began);
            Finger(new Vector2(600, 860), TouchPhase.Stationary);
            // ScreenToWorldPoint with z 40 gives the point 40 in front of the camera under the
            // finger.
            Assert.InRange(Vector3.Distance(cam.ScreenToWorldPoint(V(600, 860, 40)), kite.kitePositionReference.position), 0, 0.1f);
            Finger(new Vector2(900, 860), TouchPhase.Moved);
            Assert.Equal(900, OnScreen(kite.kitePositionReference.position).x, 0);
            // Moving down to y 200 makes the release a low one, which lands the kite.
            Finger(new Vector2(600, 200), TouchPhase.Moved);
            Finger(new Vector2(600, 200), TouchPhase.Ended);
            Wait(4f);
            Assert.Contains("KiteDown", anim.triggersSet);
            Assert.Contains("Down", kiteAnim.triggersSet);
            Assert.Null(kite.transform.parent);
            Assert.Equal("MIFFY_YAWN", Lines().Last());
            Assert.True(kite.GetComponent<Collider>().enabled && !cancel.gameObject.activeSelf);
            Assert.False(WorldInteractionManager.GetInstance().SuspendInput);
            // The flight advanced the day's period time by more than 120.
            Assert.True((float)Get(TimeController.Instance, "m_elapsedPeriodTime") - before > 120);

            // lifted again and let go low during the lift, it stays down
            DropKiteOnMiffy();
            // Dragged from high to low over 2 frames during the lift and released; after 9 s the
            // kite must still be down.
            Touch(new Vector2(600, 860), new Vector2(600, 200), 2);
            Wait(9f);
            Assert.True(kite.kiteJoint.position.y < 2, "kite at " + kite.kiteJoint.position);
            // The latest Kite trigger is KiteDown, so no lift followed.
            Assert.Equal("KiteDown", anim.triggersSet.Last(t => t.StartsWith("Kite")));
            Assert.Null(miffy.GetComponent<Holder>().HeldObject);
            NoErrors();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ATapOnMiffyOrCancelLandsTheKiteAFingerLetGoHighDoesNot(bool tapMiffy)
        {
            House(Kite);
            DropKiteOnMiffy();
            Wait(6f);
            // At 6 s the cancel button is not yet shown; 2.5 s more matches the 8.5 s after which
            // the first test sees it.
            Assert.False(cancel.gameObject.activeInHierarchy);
            Wait(2.5f);
            // A release at y 500 leaves the kite up, unlike the release at y 200 in the first
            // test.
            Touch(new Vector2(500, 1000), new Vector2(500, 500), 5);
            Wait(1f);
            Assert.DoesNotContain("KiteDown", anim.triggersSet);
            // tapMiffy true lands the kite by tapping the character; false presses the cancel
            // button.
            if (tapMiffy) Tap(miffy.transform.position + Vector3.up);
            else cancel.onClick.Invoke();
            Wait(4f);
            Assert.Contains("KiteDown", anim.triggersSet);
            Assert.Contains("Down", kiteAnim.triggersSet);
            // Landing this way sets no Giggle trigger.
            Assert.DoesNotContain("Giggle", anim.triggersSet);
            NoErrors();
        }

        // ---- A11 fish tank ----

        FishTankManager fish;
        FishTankView bowl, tank;
        /// <summary>
        /// The same instance is installed in BootedHouse and told to pay in Buy.
        /// </summary>
        readonly AndroidSdk sdk = new AndroidSdk();

        // The boot with the SDK and server stand-ins, then the house.
        void BootedHouse(Action more)
        {
            using (var server = new GameServer())
            {
                sdk.Install();
                // During the boot, requests to each server host go to the local server's address.
                foreach (string host in GameServer.Hosts) WWW.HostMap[host] = server.Address;
                SceneManager.SetBuildScenes("Boot", "Intro");
                SceneManager.RegisterSceneBuilder("Boot", () => Make("GameLoader", typeof(GameLoader)));
                SceneManager.LoadScene(0);
                // Waits until all requests have finished, "Intro" is active, and the SDK's private
                // product list is non-empty.
                Assert.True(Engine.RunUntil(() => WWW.WaitAll() && SceneManager.GetActiveScene().name == "Intro"
                    && ((List<SGUProduct>)Get(SGUSDKCallback.Instance, "mProductList")).Count > 0));
                // The mappings are removed before the server is disposed at the end of the using
                // block.
                foreach (string host in GameServer.Hosts) WWW.HostMap.Remove(host);
            }
            House(more);
        }

        // The bowl and tank (inactive until set up), the spawned prefabs, the purchase's dialog.
        void FishTank()
        {
            // Children of this inactive object are templates; spawned copies get "(Clone)" names,
            // which Dirt and the food lookup match.
            var prefabs = Make("Prefabs");
            prefabs.SetActive(false);
            var fishPrefab = Make<FishView>("Fish", prefabs.transform);
            fishPrefab.gameObject.AddComponent<Animator>();
            Make<MeshRenderer>("Body", fishPrefab.transform);
            var food = Boxed<Rigidbody>("Food", Vector3.zero, Vector3.one * 0.1f, "Default", prefabs.transform);
            // On the Suds layer, which dirtLayerMask selects.
            var dirt = Boxed<BoxCollider>("Dirt", Vector3.zero, V(0.3f, 0.3f, 0.05f), "Suds", prefabs.transform);
            Make<MeshRenderer>("Stain", dirt.transform);
            FishTankView View(string name, float x)
            {
                var v = Boxed<FishTankView>(name, V(x, 1, -1), Vector3.one);
                // Three fish slots at local x -0.2, 0.2 and 0.
                v.fishPivots = new[] { -0.2f, 0.2f, 0 }.Select(px => At("Fish", V(px, 0, 0), v)).ToArray();
                v.fishEatingPivot = At("Top", V(0, 0.4f, 0), v);
                v.characterFeedingPivot = At("Feeding", V(-1, -1, 1), v);
                // Two dirt spots at local x ±0.25, in front at z 0.6.
                v.dirtySpots = new[] { -0.25f, 0.25f }.Select(px => At("Spot", V(px, 0, 0.6f), v)).ToArray();
                v.particleSystem = Make<ParticleSystem>("Sparkles", v.transform);
                // Inactive until the purchase sets it up.
                v.gameObject.SetActive(false);
                return v;
            }
            bowl = View("Bowl", 4);
            tank = View("Tank", 7);
            // The bowl comes first and the tank second; the bowl's two fish take red and yellow,
            // and the tank adds the third, blue.
            fish = With(Make<FishTankManager>("FishTankManager"), "m_fishPrefab", fishPrefab, "m_fishFoodPrefab", food.transform, "m_fishTanks", new[] { bowl, tank },
                "m_dirtyPrefab", dirt.transform, "m_fishColors", new[] { Color.red, Color.yellow, Color.blue });
            fish.dirtLayerMask = LayerMask.GetMask("Suds");
            fish.m_audioSourceSFX = Sound("FishSfx", fish);
            fish.m_cleaningFinishSFX = Resources.Load<AudioClip>("Audio/SFX/Sparkle");
            // The dialog this assigns text to opens on purchase, and Buy closes it with Escape.
            Make<InformationDialogManager>("InformationDialog").text = Make<Text>("Message");
        }

        // The player pays through the SDK, then closes the purchase's dialog.
        void Buy()
        {
            sdk.PayNextPurchase();
            SGUSDKCallback.Instance.Buy();
            // Waits until the purchase unlocks the freemium content.
            Assert.True(Engine.RunUntil(() => IAPManager.FreemiumUnlocked));
            Input.QueueKey(KeyCode.Escape);
            Engine.Step();
        }

        static BoxCollider[] Dirt() { return Object.FindObjectsOfType<BoxCollider>().Where(c => c.name == "Dirt(Clone)").ToArray(); }

        /// <summary>
        /// Only active fish, so the template under the inactive Prefabs object is left out.
        /// </summary>
        static FishView[] Fish() { return Object.FindObjectsOfType<FishView>().Where(f => f.gameObject.activeInHierarchy).ToArray(); }

        [Fact]
        public void TheFishTankOpensOnPurchaseFeedsOnATapIsWipedWhenDirtyAndGrowsWithATank()
        {
            PlayerPrefs.SetInt("DaysElapsed", 5);
            BootedHouse(FishTank);
            TimeController.Instance.StartDay(); // day 7, a dirty day, while locked
            Assert.False(bowl.gameObject.activeSelf || tank.gameObject.activeSelf);
            // Concat<Component> joins the fish and collider arrays into one sequence.
            Assert.Empty(Fish().Concat<Component>(Dirt()));

            Buy();
            Assert.True(bowl.gameObject.activeSelf && !tank.gameObject.activeSelf);
            // Sorted by blue, red (b 0) comes before yellow (b about 0.016).
            Assert.Equal(new[] { Color.red, Color.yellow }, Fish().Select(f => f.GetComponentInChildren<Renderer>().material.color).OrderBy(c => c.b));

            Tap(bowl.transform.position);
            Wait(5f);
            Assert.Contains("FeedFish", anim.triggersSet);
            Assert.All(Fish(), f => Assert.Contains("Eating", f.GetComponent<Animator>().triggersSet));
            Assert.Equal(1, PlayerPrefs.GetInt("FishFeedCount"));
            Transform food = GameObject.Find("Food(Clone)").transform;
            // The 0.1 food box rests on the floor top at y 0, so its centre is at about 0.05.
            Assert.Equal(0.05f, food.position.y, 1);
            Assert.Equal(miffy.HandPivotRight.position.x, food.position.x, 0);
            Tap(bowl.transform.position);
            Wait(5f);
            // A second feed on the same day does not increase the count.
            Assert.Equal(1, PlayerPrefs.GetInt("FishFeedCount"));

            // dirty 3 days after the last cleaning (day 4 at first); rubbed from the tank over the spots, clean
            TimeController.Instance.StartDay();
            BoxCollider[] dirt = Dirt();
            // Dirt sorted by x lines up with the bowl's spots at -0.25 and +0.25.
            Assert.Equal(bowl.dirtySpots.Select(d => d.position), dirt.Select(d => d.transform.position).OrderBy(p => p.x));
            // Began just below the bowl; the down callback moves to dirt[0]; 2 moved frames then
            // go to dirt[1]; then Ended.
            Touch(OnScreen(bowl.transform.position + Vector3.down * 0.3f), OnScreen(dirt[1].transform.position), 2, 0, () => Finger(OnScreen(dirt[0].transform.position), TouchPhase.Moved));
            Wait(1f);
            // Destroyed Unity objects compare equal to null.
            Assert.All(dirt, d => Assert.True(d == null));
            Assert.Equal("NARRATOR_PARCEL", Lines().Last());
            Assert.Equal(new[] { "Sparkle" }, fish.m_audioSourceSFX.playedClips.Select(c => c.name));
            Assert.True(bowl.particleSystem.isPlaying);
            Assert.Equal(8, PlayerPrefs.GetInt("fish_tank_clean_up"));
            Tap(bowl.transform.position);
            Wait(5f);
            // After cleaning on a new day, a feed counts again.
            Assert.Equal(2, PlayerPrefs.GetInt("FishFeedCount"));

            // a tank in the inventory: the fish move into it, one more
            FishView[] inBowl = Fish();
            // Adding the tank item switches views at once.
            InventoryManager.Instance.Add(new FishActivityItem { FishItemType = FishItemType.Tank });
            Assert.True(tank.gameObject.activeSelf && !bowl.gameObject.activeSelf);
            // The bowl's fish are destroyed when the tank opens.
            Assert.All(inBowl, f => Assert.True(f == null));
            Wait(1f);
            Assert.Equal(3, Fish().Length);
            // Each fish sits within 0.1 of one of the tank's pivots.
            Assert.All(Fish(), f => Assert.Contains(tank.fishPivots, p => Vector3.Distance(p.position, f.transform.position) < 0.1f));
            Assert.DoesNotContain(Debug.Logs, l => l.type == LogType.Exception); // (the purchase logs an error)
        }

        // ---- A12 building blocks ----

        BuildingBlocksController blocks;
        Animator miffyBlocks;
        LookAtOverride head;

        // The camera 2 up looking along +z, the building plane 5 around it, block A in it, B and C in front; Miffy watching.
        BuildingBlock[] Blocks()
        {
            // Index 0 is A, inside the plane; 1 and 2 are B and C, in front of it.
            var abc = new BuildingBlock[3];
            Engine.Build(() =>
            {
                cam = Make<Camera>("BlocksCamera");
                cam.transform.position = V(0, 2, 0);
                // Placed 2 up and pitched 20° down, looking along +z.
                cam.transform.rotation = Quaternion.Euler(20, 0, 0);
                var input = Make<InputManager>("InputManager");
                input.inputCamera = cam;
                input.interactablesLayerMask = LayerMask.GetMask("BuildingBlocks");
                Boxed<BoxCollider>("Floor", V(0, -0.5f, 50), V(100, 1, 200), "Default");
                // A trigger 12 wide and 5 tall, centred at z 5.
                var plane = Boxed<BoxCollider>("BuildingPlane", V(0, 2.5f, 5), V(12, 5, 0.1f), "Default");
                plane.isTrigger = true;
                miffyBlocks = Make<Animator>("Miffy");
                head = Make<LookAtOverride>("Head", miffyBlocks.transform);
                // The field names are written as the controller declares them.
                blocks = With(Make<BuildingBlocksController>("BuildingBlocks"), "buildingBlocksCamera", cam, "buildingPlnaneCollider", plane, "dragDistance", 3f,
                    "buildingPlaneRadius", 5f, "buldingBlocksLayerMask", (LayerMask)LayerMask.GetMask("BuildingBlocks"), "lookAtOverride", head, "miffyAnimator", miffyBlocks,
                    "blockMaterials", new[] { Resources.Load<Material>("Materials/Block") },
                    "transparentMaterial", Resources.Load<Material>("Materials/BlockFade"));
                // A sits at z 5 in the plane; B and C sit at z 2.5, 1.5 to each side.
                var places = new[] { V(0, 0.5f, 5), V(-1.5f, 0.5f, 2.5f), V(1.5f, 0.5f, 2.5f) };
                for (int i = 0; i < 3; i++)
                {
                    var block = abc[i] = Boxed<BuildingBlock>("ABC"[i].ToString(), places[i], Vector3.one, "BuildingBlocks");
                    block.gameObject.AddComponent<Rigidbody>();
                    // Unit bounds give each block's renderer a size of one.
                    block.gameObject.AddComponent<MeshRenderer>().localBounds = new Bounds(Vector3.zero, Vector3.one);
                    block.gameObject.AddComponent<AudioSource>();
                    Make<Projector>("Shadow", block.transform);
                    block.impactClips = new[] { Resources.Load<AudioClip>("Audio/SFX/BlockImpact") };
                }
                blocks.buildingBlocks.AddRange(abc);
            });
            // One second lets the blocks settle on the floor.
            Wait(1f);
            return abc;
        }

        // Drags the block (Miffy looks at it) to the point.
        void DragBlock(BuildingBlock block, Vector3 to, int frames, int still)
        {
            // The down callback checks, just after Began, that the head targets the dragged block.
            Touch(OnScreen(block.transform.position), OnScreen(to), frames, still, () => Assert.Same(block.transform, Get(head, "m_target")));
        }

        [Fact]
        public void ABlockDraggedOntoAnotherStacksMiffyCheersAndOneFlungOffMakesHerShrug()
        {
            BuildingBlock[] abc = Blocks();
            // B is dropped just above A's top at y 1; stacked, its centre should end at y 1.5.
            DragBlock(abc[1], V(0, 1.6f, 5), 10, 20);
            Wait(3f);
            Assert.InRange(Vector3.Distance(V(0, 1.5f, 5), abc[1].transform.position), 0, 0.1f);
            Assert.Contains("Cheer", miffyBlocks.triggersSet);
            // The head's target is cleared after the drop.
            Assert.Null(Get(head, "m_target"));

            Vector2 c = OnScreen(abc[2].transform.position);
            // C is flung 600 px upward over 5 frames.
            Touch(c, c + new Vector2(0, 600), 5);
            Wait(6f);
            Assert.Contains("Shrug", miffyBlocks.triggersSet);
            Assert.Contains(Debug.Logs, l => l.message == "Not a successfull stack");
            Assert.True(abc[2] == null);
            // C is also removed from the controller's list, leaving A and B.
            Assert.Equal(abc.Take(2), blocks.buildingBlocks);
            NoErrors();
        }

        // ---- A13 intro ----

        IntroSceneScript intro;
        Image cover;
        Text title, loading;

        // The boot's singletons, then "Intro"; "MiffysDay" is the house with Miffy's bed.
        void Intro()
        {
            Make("GameLoader", typeof(GameLoader));
            SceneManager.SetBuildScenes("Boot", "Intro", "MiffysDay");
            // Runs when "MiffysDay" loads: the house plus a waking-up manager with one wake pivot
            // at the bed.
            SceneManager.RegisterSceneBuilder("MiffysDay", () =>
            {
                HouseScene();
                With(Make<WakingUpManager>("WakingUpManager"), "m_character", miffy, "m_wakeUpPivots", new[] { At("Bed", V(-5, 0.5f, -2)) },
                    "m_pressableGoToBed", Make<PressableObject>("GoToBed"), "m_frontBedFloorCollider", Make<BoxCollider>("BedFloor"),
                    "m_tutorialManager", tutorial, "m_tutorialLetsWakeMiffy", Vo("NARRATOR_PARCEL"));
            });
            SceneManager.RegisterSceneBuilder("Intro", () =>
            {
                var input = Make<InputHandler>("InputHandler");
                With(input.gameObject.AddComponent<WorldInteractionManager>(), "m_inputHandler", input);
                input.gameObject.AddComponent<LayerMasksDefinitions>().interactiveAndCharacterLayerMask = LayerMask.GetMask("Interactive");
                cam = Make<Camera>("Main Camera");
                cam.tag = "MainCamera";
                // At z 40 looking along -z; the title screen's 20×20 box at z 30 is under the
                // screen centre.
                cam.transform.position = V(0, 1, 40);
                cam.transform.rotation = Quaternion.Euler(0, 180, 0);
                With(input.gameObject.AddComponent<CameraManager>(), "m_mainCamera", cam);
                var audio = Make<AudioManager>("AudioManager");
                With(audio, "m_backgroundSoundA", musicA = Sound("MusicA", audio), "m_backgroundSoundB", musicB = Sound("MusicB", audio));
                cover = Make<Image>("Cover");
                title = Make<Text>("Title");
                loading = Make<Text>("Loading");
                // All three start transparent, and the intro fades them in.
                cover.color = title.color = loading.color = new Color(1, 1, 1, 0);
                intro = Boxed<IntroSceneScript>("TitleScreen", V(0, 1, 30), V(20, 20, 1));
                With(intro, "m_cameraTransform", cam.transform, "m_transitionImage", cover, "m_labelTitle", title, "m_labelLoading", loading, "m_audioManager", audio,
                    "m_titleString", new StringItemReference { Reference = "INTRO/TITLE" }, "m_loadingString", new StringItemReference { Reference = "INTRO/LOADING" });
            });
            SceneManager.LoadScene("Intro");
            Wait(0.1f);
        }

        [Fact]
        public void TheIntroShowsItsLabelsPlaysMusicAndATapLeadsIntoMiffysDay()
        {
            Intro();
            Assert.Equal(("Miffy's Day", "Loading..."), (title.text, loading.text));
            Assert.Equal("HelveticaRoundedLTStd-Bd - Texture", title.font.name);
            Assert.Same(FontManager.Instance.Font, loading.font);
            Assert.False(loading.gameObject.activeSelf || cover.gameObject.activeSelf);
            Wait(2.1f);
            // About 2.2 s in, the title is fully opaque.
            Assert.Equal(Color.white, title.color);
            Wait(4f);
            Assert.Empty(AudioSource.playLog);
            Wait(1f);
            // Music starts between about 6.2 and 7.2 s, and only once.
            Assert.Equal("Environment_01", AudioSource.playLog.Single().clipName);

            var middle = new Vector2(Screen.width / 2, Screen.height / 2);
            Touch(middle, middle);
            // The tap shows the loading label and the cover at once.
            Assert.True(loading.gameObject.activeSelf && cover.gameObject.activeSelf);
            Wait(2.8f);
            // The camera has moved back past z 41 while the cover fades in and the music fades
            // out.
            Assert.InRange(cam.transform.position.z, 41, 50);
            Assert.True(cover.color.a > 0.7f && loading.color.a > 0.7f);
            Assert.True(musicA.volume < 0.2f && musicB.volume < 0.2f);
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "MiffysDay", 1));
            Wait(1f);
            // The waking-up setup put the character at the bed pivot.
            Assert.Equal(V(-5, 0.5f, -2), miffy.transform.position);
            // A freshly booted game starts on day 1.
            Assert.Equal(1, TimeController.Instance.Day);
            NoErrors();
        }
    }
}
