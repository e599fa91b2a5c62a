/*
 * Drives the bath activity end to end through simulated touches. BuildBathroom assembles a subset
 * of the boot's singletons, the house managers, two cameras, the character and every part the bath
 * manager reads, then lets seven seconds pass before any test acts. Tap and Rub turn world points
 * into screen touches through whichever camera is active, so the same helpers work before and
 * after the bath camera takes over. StartBath and EndBath bracket each bath. The tests read the
 * outcome from animator triggers, active flags, positions, audio logs and the saved inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>A4: bath time in Miffy's bathroom (BathActivityManager, Spawner, Bubble, TweenScale).</summary>
    public class BathTests : World
    {
        /// <summary>
        /// Layer indices given to the tappable props and to the body collider. They have to be the
        /// indices of the layers named Interactive and CharacterBody, because the masks below are
        /// built by LayerMask.GetMask from those names, and a raycast through them misses objects
        /// on any other index.
        /// </summary>
        const int Interactive = 13, CharacterBody = 15;

        /// <summary>
        /// References kept from BuildBathroom so the tests can tap and inspect the same objects the
        /// bath manager was given. Each is assigned inside the Engine.Build lambda, so none is
        /// usable before BuildBathroom has run.
        /// </summary>
        BathActivityManager bath;
        CharacterBehaviour miffy;
        /// <summary>
        /// Animators whose recorded triggers the tests read: the character's model, the tub water,
        /// the tap stream, the bottle's fluid and the towel.
        /// </summary>
        Animator miffyAnimator, water, tapWater, fluid, towel;
        Camera mainCamera, bathCamera;
        PressableObject tub;
        Button endButton;
        GameObject bottle, nakedTorso, dress, soap, plug;
        Transform body, handLeft, handRight, exitSpot, characterSpot;
        /// <summary>
        /// The two foam pieces handed to the bath manager, kept so the tests can check they switch
        /// on and grow to full size after a pour.
        /// </summary>
        List<TweenScale> foam;
        /// <summary>
        /// The looping tap source; its isPlaying flag shows the tub started filling on the first
        /// tap.
        /// </summary>
        AudioSource tapLoop;

        /// <summary>
        /// Parents with worldPositionStays false before setting localPosition, so position is
        /// always relative to the parent. With a null parent the object stays at the root and
        /// position is its world position, as for the cameras at z 12 and z 6.
        /// </summary>
        static GameObject Obj(string name, Transform parent, Vector3 position, int layer = 0, params Type[] components)
        {
            var go = new GameObject(name, components);
            go.layer = layer;
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            return go;
        }

        /// <summary>
        /// Builds a source that does not play on awake, named after its clip. With withClip the
        /// clip is loaded from Resources under Audio/Bath/ plus the name; otherwise the clip stays
        /// null, as for the music, voice, narrator and secondary sources.
        /// </summary>
        static AudioSource Source(string name, Transform parent, bool withClip = true)
        {
            var source = Obj(name, parent, Vector3.zero, 0, typeof(AudioSource)).GetComponent<AudioSource>();
            source.playOnAwake = false;
            source.clip = withClip ? Resources.Load<AudioClip>("Audio/Bath/" + name) : null;
            // Looping follows the name: TapLoop, TubBubblesLoop and AmbienceLoop loop, while
            // BubblesAudio or SplashAudio play once.
            source.loop = name.EndsWith("Loop");
            return source;
        }

        /// <summary>The boot's singletons, then the house scene as far as the bath reaches: managers, cameras, Miffy, the bathroom.</summary>
        void BuildBathroom()
        {
            // These singletons are initialised before the scene exists, in the same relative order
            // the boot uses in BootTests.
            LocalisationManager.Instance.Initialize();
            InventoryManager.Instance.Initialize();
            UnlockManager.Instance.Initialize();
            GameConfigurationManager.Instance.Initialize();
            TimeController.Instance.Initialize();

            Engine.Build(() =>
            {
                // the bathroom and its cameras, looking down -z at the tub
                Environment room = Obj("MiffyBathroom", null, Vector3.zero, 0, typeof(Environment)).GetComponent<Environment>();
                // Foreground at z 3 is nearer the cameras than Midground. Because the cameras look
                // down -z, screen left is +x, which is why the left border sits at x 4, the right
                // at x -4, and the spawn point at x 3 lies toward the left.
                Set(room, "m_midground", Obj("Midground", room.transform, Vector3.zero).transform);
                Set(room, "m_foreground", Obj("Foreground", room.transform, new Vector3(0f, 0f, 3f)).transform);
                Set(room, "m_borderLimitLeft", Obj("Left", room.transform, new Vector3(4f, 0f, 0f)).transform);
                Set(room, "m_borderLimitRight", Obj("Right", room.transform, new Vector3(-4f, 0f, 0f)).transform);
                Set(room, "m_spawnPoint", Obj("Spawn", room.transform, new Vector3(3f, 0f, 0f)).transform);
                // Both cameras are turned 180° about y, so their forward is -z and their right is
                // -x.
                mainCamera = Obj("Main Camera", null, new Vector3(0f, 1f, 12f), 0, typeof(Camera)).GetComponent<Camera>();
                mainCamera.tag = "MainCamera";
                mainCamera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                // The bath camera stands half as far out (z 6 against 12) and shares the
                // MainCamera tag. It starts disabled so the main camera stays the active one until
                // the bath switches over, which the main test checks through CameraManager.
                bathCamera = Obj("BathCamera", null, new Vector3(0f, 1f, 6f), 0, typeof(Camera)).GetComponent<Camera>();
                bathCamera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                bathCamera.tag = "MainCamera";
                bathCamera.enabled = false;

                // Miffy
                miffy = Obj("Miffy", null, Vector3.zero, 8, typeof(BoxCollider), typeof(PressableObject), typeof(Holder), typeof(CharacterRecipient),
                    typeof(CosmeticEquipmentHolder), typeof(CharacterBehaviourAudioClips), typeof(CharacterBehaviour)).GetComponent<CharacterBehaviour>();
                // The model child carries the Animator whose triggers the tests assert on, and the
                // expressions component is pointed at that same animator.
                miffyAnimator = Obj("Model", miffy.transform, Vector3.zero, 0, typeof(Animator), typeof(CharacterExpressions)).GetComponent<Animator>();
                Set(miffyAnimator.GetComponent<CharacterExpressions>(), "m_animator", miffyAnimator);
                // The box is 1.6 tall and 0.8 deep, centred 0.8 up, so it spans y 0 to 1.6 and z
                // -0.4 to 0.4. The taps and rubs aim at z 0.4, its face toward the bath camera.
                body = Obj("Body", miffy.transform, new Vector3(0f, 0.8f, 0f), CharacterBody, typeof(BoxCollider)).transform;
                body.GetComponent<BoxCollider>().size = new Vector3(1f, 1.6f, 0.8f);
                handLeft = Obj("HandLeft", miffy.transform, new Vector3(0.3f, 2f, 0f)).transform;
                handRight = Obj("HandRight", miffy.transform, new Vector3(-0.4f, 1f, -0.3f)).transform;
                // Hidden until the bath, when the main test expects it shown and the dress hidden;
                // ending the bath reverses both.
                nakedTorso = Obj("NakedTorso", miffy.transform, Vector3.zero);
                nakedTorso.SetActive(false);
                dress = Obj("Dress", miffy.transform, Vector3.zero, 0, typeof(CosmeticEquipment));
                // The dress fills the TORSO slot and is the holder's only default cosmetic.
                Set(dress.GetComponent<CosmeticEquipment>(), "m_slotsUsed", new List<CosmeticEquipment.CosmeticEquipmentSlotType> { CosmeticEquipment.CosmeticEquipmentSlotType.TORSO });
                Set(miffy.GetComponent<CosmeticEquipmentHolder>(), "m_defaultCosmetics", new List<CosmeticEquipment> { dress.GetComponent<CosmeticEquipment>() });
                Set(miffy, "m_animator", miffyAnimator);
                Set(miffy, "m_audioClips", miffy.GetComponent<CharacterBehaviourAudioClips>());
                miffy.Expressions = miffyAnimator.GetComponent<CharacterExpressions>();
                miffy.HeadLookAt = Obj("Head", miffy.transform, new Vector3(0f, 1.5f, 0f), 0, typeof(LookAtOverride)).GetComponent<LookAtOverride>();
                miffy.HandPivotLeft = handLeft;
                miffy.HandPivotRight = handRight;
                miffy.NakedTorso = nakedTorso;
                // The right hand doubles as the holding pivot, which is why the duck and the towel
                // end up parented to handRight.
                miffy.GetComponent<Holder>().holdingPivot = handRight;
                // One giggle array is shared by all five bathroom reaction lists, so every one of
                // those reactions asks for the same voice-over reference.
                var giggle = new[] { new VoiceOverItemReference { Reference = "VO/MIFFY_GIGGLE" } };
                var bathroom = miffy.AudioClips.Bathroom;
                bathroom.DuckyInteractions = bathroom.BoatSongs = bathroom.Tickles = bathroom.Submerged = bathroom.DropItemsOutOfBath = giggle;

                // the managers
                GameObject managers = Obj("Managers", null, Vector3.zero, 0, typeof(InputHandler), typeof(WorldInteractionManager), typeof(LayerMasksDefinitions),
                    typeof(CameraManager), typeof(SelectionManager), typeof(DragManager), typeof(EnvironmentManager), typeof(NarratorManager));
                var input = managers.GetComponent<InputHandler>();
                Set(managers.GetComponent<WorldInteractionManager>(), "m_inputHandler", input);
                var masks = managers.GetComponent<LayerMasksDefinitions>();
                // Masks are built from layer names: Interactive matches the props' layer 13, and
                // the body mask also takes CharacterBodyMask and Suds alongside CharacterBody.
                masks.interactiveLayerMask = LayerMask.GetMask("Interactive");
                masks.interactiveAndCharacterLayerMask = LayerMask.GetMask("Interactive", "Character");
                masks.characterBodyLayerMask = LayerMask.GetMask("CharacterBody", "CharacterBodyMask", "Suds");
                // Only the main camera is given to CameraManager here.
                Set(managers.GetComponent<CameraManager>(), "m_mainCamera", mainCamera);
                var drag = managers.GetComponent<DragManager>();
                Set(drag, "m_selectionManager", managers.GetComponent<SelectionManager>());
                Set(drag, "m_inputHandler", input);
                Set(drag, "m_dragPivot", Obj("DragPivot", null, Vector3.zero).transform);
                var environment = managers.GetComponent<EnvironmentManager>();
                Set(environment, "m_inputHandler", input);
                Set(environment, "m_selectionManager", managers.GetComponent<SelectionManager>());
                Set(environment, "m_dragManager", drag);
                Set(environment, "m_currentEnvironment", room);
                Set(environment, "m_cameraTarget", Obj("CameraTarget", null, Vector3.zero).transform);
                Set(environment, "m_character", miffy);
                Set(mainCamera.gameObject.AddComponent<CameraBehaviour>(), "m_target", Obj("CameraFollow", null, Vector3.zero).transform);
                Set(mainCamera.GetComponent<CameraBehaviour>(), "m_character", miffy);

                var audio = Obj("Audio", null, Vector3.zero, 0, typeof(AudioManager)).GetComponent<AudioManager>();
                Set(audio, "m_backgroundSoundA", Source("MusicA", audio.transform, false));
                Set(audio, "m_backgroundSoundB", Source("MusicB", audio.transform, false));
                AudioSource voice = Source("Voice", audio.transform, false);
                voice.gameObject.AddComponent<AudioReverbFilter>();
                Set(audio, "m_voiceAudioSource", voice);
                Set(audio, "m_narratorAudioSource", Source("Narrator", audio.transform, false));
                Set(audio, "m_secondaryAudioSource", Source("Secondary", audio.transform, false));

                var canvas = Obj("Canvas", null, Vector3.zero);
                var transition = canvas.AddComponent<ScreenTransitionManager>();
                Set(transition, "m_screenCover", Obj("ScreenCover", canvas.transform, Vector3.zero, 0, typeof(Image)).GetComponent<Image>());
                transition.transitionColors = new[] { Color.red, Color.blue, Color.yellow, Color.black };
                var ui = canvas.AddComponent<ActivityUI>();
                GameObject content = Obj("ActivityUI", canvas.transform, Vector3.zero);
                // The activity UI content starts inactive and holds the cancel button, so
                // endButton.activeInHierarchy stays false until that content is shown. EndBath
                // relies on this to tell that the bath has reached the point where it can end.
                content.SetActive(false);
                endButton = Obj("Cancel", content.transform, Vector3.zero, 0, typeof(Image), typeof(Button)).GetComponent<Button>();
                Set(ui, "m_content", content);
                Set(ui, "m_buttonCancel", endButton);

                // the bath
                bath = Obj("BathActivity", null, Vector3.zero, 0, typeof(BathActivityManager)).GetComponent<BathActivityManager>();
                Transform b = bath.transform;
                // The tub is both the activity starter and, on layer Interactive with a 2.4 by 0.8
                // by 1 collider, the target of the first tap. It is hidden during the bath and
                // shown again after it.
                tub = Obj("Bathtub", b, new Vector3(0f, 0.4f, -0.5f), Interactive, typeof(BoxCollider), typeof(PressableObject)).GetComponent<PressableObject>();
                tub.GetComponent<BoxCollider>().size = new Vector3(2.4f, 0.8f, 1f);
                plug = Obj("Plug", b, new Vector3(-2f, 0.2f, 0f), Interactive, typeof(BoxCollider), typeof(PressableObject));
                plug.SetActive(false);
                bath.m_activiyStarters = new[] { tub };
                bath.m_activiyEnders = new[] { plug.GetComponent<PressableObject>() };
                bath.m_activityCamera = bathCamera;
                characterSpot = bath.m_characterSpot = Obj("CharacterSpot", b, Vector3.zero).transform;
                // The exit spot at x 2.2 is where the main test expects the character to stand
                // once the bath is ended.
                exitSpot = bath.m_exitSpot = Obj("ExitSpot", b, new Vector3(2.2f, 0f, 0f)).transform;
                water = bath.m_waterAnimator = Obj("Water", b, Vector3.zero, 0, typeof(Animator)).GetComponent<Animator>();
                tapWater = bath.m_tapWaterAnimator = Obj("TapWater", b, new Vector3(-1f, 1f, 0f), 0, typeof(Animator)).GetComponent<Animator>();
                bath.m_waterLevel = Obj("WaterLevel", b, new Vector3(0f, 0.3f, 0f)).transform;
                towel = bath.m_towel = Obj("Towel", b, new Vector3(-3f, 0.8f, 0f), Interactive, typeof(Animator), typeof(BoxCollider), typeof(DraggableObject)).GetComponent<Animator>();
                bath.m_dropSplashTransform = Obj("DropSplash", b, Vector3.zero).transform;
                // The tub limits follow the same mirrored convention: left at +1.2, right at -1.2.
                bath.m_bathtubLimitLeft = Obj("TubLeft", b, new Vector3(1.2f, 0f, 0f)).transform;
                bath.m_bathtubLimitRight = Obj("TubRight", b, new Vector3(-1.2f, 0f, 0f)).transform;
                // The soap is scaled down and hidden; the main test expects it shown as soon as
                // the character is in the bath.
                soap = Obj("Soap", b, new Vector3(-1.6f, 0.9f, 0f), Interactive, typeof(BoxCollider), typeof(DraggableObject));
                soap.transform.localScale = new Vector3(0.4f, 0.2f, 0.3f);
                soap.SetActive(false);
                bath.m_soapTransform = soap.transform;
                // The toy pivot at (-0.9, 0.3, -0.6) matches the toy recipient's position and is
                // where the duck must float back to. The drop point at (-1.6, 0, -1.5) lies
                // outside the tub limits.
                GameObject toyPivot = Obj("Toy", b, new Vector3(-0.9f, 0.3f, -0.6f));
                toyPivot.SetActive(false);
                bath.m_toy = toyPivot.transform;
                bath.m_toyFallingPosition = Obj("ToyFalling", b, new Vector3(-0.8f, 1f, -1f)).transform;
                bath.m_toyDropPosition = Obj("ToyDrop", b, new Vector3(-1.6f, 0f, -1.5f)).transform;
                bath.m_toyRecipient = Obj("ToyRecipient", b, new Vector3(-0.9f, 0.3f, -0.6f), 0, typeof(Recipient)).GetComponent<Recipient>();
                // Instances of this prefab are what the Suds helper finds by the Sud name prefix.
                bath.m_sudPrefab = Resources.Load<GameObject>("Prefabs/Bath/Sud").transform;
                bath.m_bubblesParticleSystem = Obj("Bubbles", b, Vector3.zero, 0, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
                // The bubble spawner sits at y 0.3; the main test expects a spawned bubble to have
                // risen above that height before it is tapped.
                bath.m_bathBubbleSpawner = Obj("BubbleSpawner", b, new Vector3(1.2f, 0.3f, 1f), 0, typeof(Spawner)).GetComponent<Spawner>();
                Set(bath.m_bathBubbleSpawner, "m_prefab", Resources.Load<GameObject>("Prefabs/Bath/Bubble"));
                bath.m_bubblesAudioSource = Source("BubblesAudio", b);
                bath.m_diveAudioSource = Source("DiveAudio", b);
                bath.m_splashAudioSource = Source("SplashAudio", b);
                bath.m_pickUpToyAudioSource = Source("PickUpToyAudio", b);
                bath.m_toyAudioSource = Source("ToyAudio", b);
                bath.m_putDownToyAudioSource = Source("PutDownToyAudio", b);
                tapLoop = bath.m_tapLoopAudioSource = Source("TapLoop", b);
                bath.m_tubBubblesAudioSource = Source("TubBubblesLoop", b);
                Set(bath, "m_ambientAudioSource", Source("AmbienceLoop", b));
                // The bubble-bath bottle starts hidden, with its fluid child hidden too. The
                // fluid's material colour is what new bubbles must match after a pour.
                bottle = Obj("BubbleBath", b, new Vector3(-2.2f, 1.6f, 0f), Interactive, typeof(BoxCollider), typeof(MeshRenderer), typeof(PressableObject));
                fluid = Obj("Fluid", bottle.transform, Vector3.zero, 0, typeof(Animator), typeof(MeshRenderer)).GetComponent<Animator>();
                fluid.gameObject.SetActive(false);
                bottle.SetActive(false);
                Set(bath, "m_bubbleBathObject", bottle);
                foam = new List<TweenScale>();
                // Two foam pieces at x -0.5 and 0.5 (i - 0.5 for i 0 and 1). Each is inactive with
                // a final scale of one, which the first piece must reach 1.5 s after a pour.
                for (int i = 0; i < 2; i++)
                {
                    GameObject f = Obj("Foam" + i, b, new Vector3(i - 0.5f, 0.3f, 0f), 0, typeof(TweenScale), typeof(MeshRenderer));
                    f.GetComponent<TweenScale>().finalScale = Vector3.one;
                    f.SetActive(false);
                    foam.Add(f.GetComponent<TweenScale>());
                }
                Set(bath, "m_bathFoam", foam);
            });

            // The day starts only once the scene exists. The following seven seconds all pass
            // before any test taps, and the position reached by then is what the main test records
            // as walkedIn.
            TimeController.Instance.StartDay();
            Engine.Run(7f);
        }

        /// <summary>
        /// Every timed wait in these tests goes through here, with 1/30 as Engine.Run's second
        /// argument; that is the same interval Rub waits between moves.
        /// </summary>
        static void Run(float seconds) { Engine.Run(seconds, 1f / 30f); }

        /// <summary>A finger down and up on a world point seen by the active camera.</summary>
        static void Tap(Vector3 world)
        {
            // Projects through whichever camera CameraManager reports active, so one world point
            // maps to different screen points before and after the bath camera takes over.
            Vector2 p = CameraManager.GetInstance().GetActiveCamera().WorldToScreenPoint(world);
            Input.QueueTouch(p, TouchPhase.Began);
            // The finger is held for 0.1 s before release, and one step follows so the release is
            // handled before the caller goes on.
            Run(0.1f);
            Input.QueueTouch(p, TouchPhase.Ended);
            Engine.Step();
        }

        /// <summary>A finger rubbing up and down over a world point for a second.</summary>
        static void Rub(Vector3 world)
        {
            // The camera is captured once, so the whole rub uses one camera's projection.
            Camera cam = CameraManager.GetInstance().GetActiveCamera();
            Vector2 p = cam.WorldToScreenPoint(world);
            Input.QueueTouch(p, TouchPhase.Began);
            Engine.Step();
            // Thirty moves, each followed by 1/30 s, make about one second. The offset sin(i *
            // 0.6) * 0.5 covers 18 radians, close to three up-and-down sweeps within ±0.5 units;
            // for example i = 3 gives sin(1.8) ≈ 0.97, about 0.49 up.
            for (int i = 0; i < 30; i++)
            {
                Vector2 q = cam.WorldToScreenPoint(world + new Vector3(0f, Mathf.Sin(i * 0.6f) * 0.5f, 0f));
                // Each move reports its delta from the previous screen point, then p advances so
                // the next delta starts from there.
                Input.QueueTouch(q, TouchPhase.Moved, 0, q - p);
                p = q;
                Run(1f / 30f);
            }
            Input.QueueTouch(p, TouchPhase.Ended);
            Engine.Step();
        }

        /// <summary>Taps the tub and waits for the end button.</summary>
        void StartBath()
        {
            Tap(tub.transform.position);
            // 5.2 s after the tap is long enough for EndBath's check that the cancel button shows,
            // as the second-bath test ends a bath straight after starting one.
            Run(5.2f);
        }

        void EndBath()
        {
            // Fails at once if the cancel button is not showing. The click is then sent straight
            // to onClick rather than through a touch.
            Assert.True(endButton.gameObject.activeInHierarchy);
            endButton.onClick.Invoke();
            Run(1.5f);
        }

        /// <summary>
        /// triggersSet keeps duplicates, as the final soap check expecting 3 shows, so this counts
        /// how many times a trigger fired.
        /// </summary>
        int Count(Animator animator, string trigger) { return animator.triggersSet.Count(t => t == trigger); }

        /// <summary>
        /// Sud instances are found by name prefix among all TweenScale objects, which leaves out
        /// the Foam pieces even though they are TweenScales too.
        /// </summary>
        static Transform[] Suds() { return UnityEngine.Object.FindObjectsOfType<TweenScale>().Where(t => t.name.StartsWith("Sud")).Select(t => t.transform).ToArray(); }

        /// <summary>
        /// The names are those of the toys spawned for the current bath, hence the (Clone) suffix.
        /// </summary>
        string[] Toys() { return ((List<GameObject>)Get(bath, "m_toyPrefabs")).Select(t => t.name).ToArray(); }

        [Fact]
        public void BathTimeFromTheTubToTheTowelAndBack()
        {
            // Seeding Unity's random generator makes the bath's random choices repeat, so the
            // fixed waits below line up with them.
            UnityEngine.Random.InitState(2); // a run where she drops the duck after playing with it
            BuildBathroom();
            Vector3 walkedIn = miffy.transform.position;

            Tap(tub.transform.position);
            // The tap starts the tap water and its loop at once; the character only moves during
            // the following 3.2 s.
            Assert.Contains("PourStraight", tapWater.triggersSet);
            Assert.True(tapLoop.isPlaying);
            Assert.Equal(walkedIn, miffy.transform.position);
            Run(3.2f);
            Assert.Equal(characterSpot.position, miffy.transform.position);
            Assert.Equal(bathCamera, CameraManager.GetInstance().GetActiveCamera());
            Assert.Contains("Bath", miffyAnimator.triggersSet);
            Assert.True(nakedTorso.activeSelf);
            // A single Assert.False over an OR fails if either the dress or the tub is still
            // active.
            Assert.False(dress.activeSelf || tub.gameObject.activeSelf);
            Assert.True(soap.activeSelf && bottle.activeSelf);
            Assert.Contains(AudioSource.playLog, r => r.clipName == "Bath");

            // the duck floats in; bubbles rise and pop when tapped
            Run(6f);
            GameObject duck = GameObject.Find("Duck(Clone)");
            Assert.NotNull(duck);
            Assert.True(endButton.gameObject.activeInHierarchy);
            Bubble[] bubbles = UnityEngine.Object.FindObjectsOfType<Bubble>();
            Assert.True(bubbles.Length >= 5);
            Bubble bubble = bubbles.Last();
            Assert.True(bubble.transform.position.y > bath.m_bathBubbleSpawner.transform.position.y);
            Tap(bubble.transform.position);
            Run(0.3f);
            Assert.Equal(Vector3.zero, bubble.transform.localScale);
            Run(1f);
            // Unity's overloaded == reports a destroyed object as null while the C# reference
            // still exists, so this checks destruction; Assert.Null would only test the plain
            // reference.
            Assert.True(bubble == null);

            // rubbing: suds on Miffy, tickles; a quick tap: she dives and the suds go
            Rub(body.position + new Vector3(0f, 0f, 0.4f));
            Assert.NotEmpty(Suds());
            Assert.Contains("BathTickles", miffyAnimator.triggersSet);
            Assert.NotEmpty(bath.m_bubblesAudioSource.playedClips);
            Run(1.2f);
            Tap(body.position + new Vector3(0f, 0f, 0.4f));
            Run(0.2f);
            Assert.Contains("BathDiveWash", miffyAnimator.triggersSet);
            Assert.Contains("Raise", water.triggersSet);
            // Two seconds after the dive every Sud instance has been removed.
            Run(2f);
            Assert.Empty(Suds());

            // the duck: in her hand, then dropped out of the tub; a tap puts it back
            Run(1f);
            Tap(duck.transform.position);
            Run(1f);
            Assert.Contains("BathToyPlay", miffyAnimator.triggersSet);
            Assert.Equal(handRight, duck.transform.parent);
            // After 10.5 s of play, the seeded run has her drop the duck exactly at the drop
            // position. A tap then brings it back to the toy pivot at (-0.9, 0.3, -0.6).
            Run(10.5f);
            Assert.Contains("BathDropToy", miffyAnimator.triggersSet);
            Assert.Equal(bath.m_toyDropPosition.position, duck.transform.position);
            Tap(duck.transform.position);
            Run(1f);
            Assert.Equal(new Vector3(-0.9f, 0.3f, -0.6f), duck.transform.position);

            // soap: she washes with it, suds again
            Tap(soap.transform.position);
            Assert.Contains("BathSoap", miffyAnimator.triggersSet);
            Run(3f);
            // The soap ends in the left hand, while the towel and the duck go to the right.
            Assert.Equal(handLeft, soap.transform.parent);
            Assert.NotEmpty(Suds());
            Run(6f);

            // the towel dries her, the suds go
            Tap(towel.transform.position);
            Assert.Contains("BathTowel", miffyAnimator.triggersSet);
            Run(1f);
            Assert.Equal(handRight, towel.transform.parent);
            Run(7f);
            // Suds may still exist after drying, but every one must have shrunk to zero scale.
            Assert.All(Suds(), s => Assert.Equal(Vector3.zero, s.localScale));

            // the bubble bath: foam, and the bottle leaves the inventory for good
            Tap(bottle.transform.position);
            Run(0.5f);
            // The pour triggers the fluid and switches on every foam piece; 1.5 s later the first
            // piece has reached its final scale of one.
            Assert.Contains("PourCurved", fluid.triggersSet);
            Assert.All(foam, f => Assert.True(f.gameObject.activeSelf));
            Run(1.5f);
            Assert.Equal(Vector3.one, foam[0].transform.localScale);
            // Bubbles spawned after the pour take the fluid's colour, checked on the last bubble
            // found.
            Color tint = fluid.GetComponent<Renderer>().material.color;
            Assert.Equal(tint, UnityEngine.Object.FindObjectsOfType<Bubble>().Last().GetComponent<Renderer>().material.color);
            Assert.False(bottle.activeSelf);
            // The bubble bath is used up: no BubbleBathItem remains, and the saved inventory
            // string has none while still listing the bath toy, so the save was rewritten rather
            // than emptied.
            Assert.Null(InventoryManager.Instance.First<BubbleBathItem>(i => true));
            Assert.DoesNotContain("BubbleBathItem", PlayerPrefs.GetString("Inventory"));
            Assert.Contains("BathToyItem", PlayerPrefs.GetString("Inventory"));

            // left alone, she splashes or looks around
            Run(13f);
            // Thirteen idle seconds are enough for the seeded run to show at least one of the two
            // idle reactions.
            Assert.True(miffyAnimator.triggersSet.Contains("BathSplash") || miffyAnimator.triggersSet.Contains("BathIdleVariation"));

            // the end button: dressed at the exit spot, the room as before, the day's time spent
            float elapsed = (float)Get(TimeController.Instance, "m_elapsedPeriodTime");
            EndBath();
            Assert.True((float)Get(TimeController.Instance, "m_elapsedPeriodTime") >= elapsed + 120f);
            Assert.Equal(exitSpot.position, miffy.transform.position);
            Assert.True(dress.activeSelf && tub.gameObject.activeSelf);
            // One OR over all five, so the assertion fails if any of them is still active.
            Assert.False(nakedTorso.activeSelf || soap.activeSelf || bottle.activeSelf || foam[0].gameObject.activeSelf || endButton.gameObject.activeSelf);
            Assert.Equal(mainCamera, CameraManager.GetInstance().GetActiveCamera());
            // The duck clone goes only a moment after the end, hence the extra second before
            // looking for it.
            Run(1f);
            Assert.Null(GameObject.Find("Duck(Clone)"));
            Assert.Equal(CharacterBehaviour.AnimatorType.General, miffy.m_animatorType);

            // left soon after the towel, then soon after the soap: the toy still floats to its place, the soap still works
            StartBath();
            Run(5f);
            Tap(towel.transform.position);
            EndBath();
            StartBath();
            Run(1f);
            Tap(soap.transform.position);
            EndBath();
            StartBath();
            Run(5f);
            // Vector3 == compares with Unity's small tolerance, unlike the exact Assert.Equal used
            // for the same point earlier.
            Assert.True(new Vector3(-0.9f, 0.3f, -0.6f) == GameObject.Find("Duck(Clone)").transform.position);
            Tap(soap.transform.position);
            Assert.Equal(3, Count(miffyAnimator, "BathSoap"));
            NoErrors();
        }

        [Fact]
        public void AnActionWaitsForTheLastOnesCooldown()
        {
            // The soap tap starts an action. About 2 s later, neither a towel tap nor a body tap
            // fires a trigger, yet a towel tap some 5.5 s after that is accepted. So the wait
            // after the soap is longer than about 2 s and no more than about 9 s.
            BuildBathroom();
            StartBath();
            Run(4f);
            Tap(soap.transform.position);
            Run(2f);
            Tap(towel.transform.position);
            Tap(body.position + new Vector3(0f, 0f, 0.4f));
            Run(1f);
            Assert.DoesNotContain("BathTowel", miffyAnimator.triggersSet);
            Assert.DoesNotContain("BathDiveWash", miffyAnimator.triggersSet);
            Run(5.5f);
            Tap(towel.transform.position);
            Assert.Contains("BathTowel", miffyAnimator.triggersSet);
        }

        [Fact]
        public void InASecondBathTheBottlePoursOnceAndThenStaysAway()
        {
            // The first bath ends without a pour. In the second, one bottle tap pours once, plays
            // the put-down sound once and removes the item, so the third bath starts with the
            // bottle hidden.
            BuildBathroom();
            StartBath();
            EndBath();
            StartBath();
            Tap(bottle.transform.position);
            Run(2f);
            Assert.Equal(1, Count(fluid, "PourCurved"));
            Assert.Single(bath.m_putDownToyAudioSource.playedClips);
            Assert.Null(InventoryManager.Instance.First<BubbleBathItem>(i => true));
            EndBath();
            StartBath();
            Assert.False(bottle.activeSelf);
            NoErrors();
        }

        [Fact]
        public void TheBathBringsTheInventorysToysLockedOnesOnceUnlocked()
        {
            // A locked boat is added after the build. The bath spawns it only once the freemium
            // unlock is set, and the duck stays first.
            BuildBathroom();
            InventoryManager.Instance.Add(new BathToyItem { Prefab = "Items/BathToys/Boat", FreemiumLocked = true });
            StartBath();
            Assert.Equal(new[] { "Duck(Clone)" }, Toys());
            EndBath();
            IAPManager.Instance.SetFreemiumUnlocked();
            StartBath();
            Assert.Equal(new[] { "Duck(Clone)", "Boat(Clone)" }, Toys());
            EndBath();
            NoErrors();
        }
    }
}
