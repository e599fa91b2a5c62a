/*
 * Tests drive the painting activity through a scripted engine. Each test builds scenes from
 * registered builder methods, advances frames with Engine.Step or Engine.Run, feeds touches and
 * keys through Input, and then asserts on the components the builders stored in fields. Boot
 * registers builders for "Boot", "MiffysDay" and "PaintingActivity" and loads scene 0. Easel then
 * opens the painting scene directly, while the first test reaches it from the house by tapping the
 * easel and returns there through the exit. The fields are only valid once LoadScene has run the
 * matching builder, and each builder run reassigns the fields it sets.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Painting at the easel (A9): strokes, brushes, colours, images, clearing, dialogs, exit to the house.</summary>
    public class PaintingTests : World
    {
        /// <summary>
        /// Passed as the behaviour's "colors", so SetColor(1) picks green, which the first test
        /// expects on every brush tip and on the stroke.
        /// </summary>
        readonly Color[] m_colors = { Color.red, Color.green, Color.blue };
        /// <summary>
        /// Passed as "brushSizes"; SetBrush(2) selects 16, which the first test reads back as the
        /// stroke's Scale.
        /// </summary>
        readonly float[] m_sizes = { 4f, 8f, 16f };
        PaintingBehaviour m_paint;
        /// <summary>
        /// Root under which PaintingBrushStroke meshes are expected to appear; Strokes() counts
        /// them here.
        /// </summary>
        GameObject m_strokes;
        /// <summary>
        /// m_overlay shows the chosen image, and its texture name identifies that image. m_preview
        /// is the easel's canvas in the house, which must show the saved 540 x 720 picture after
        /// the exit.
        /// </summary>
        MeshRenderer m_overlay, m_preview;
        RectTransform m_left, m_right;
        ExitDialog m_exit;
        MainMenu m_menu;
        InformationDialogManager m_info;
        YesNoDialog m_yesNo;
        AudioSource m_sfx, m_music;
        /// <summary>
        /// Miffy's animator, whose set triggers the first test checks for "Idle" after returning
        /// from painting.
        /// </summary>
        Animator m_miffy;
        /// <summary>
        /// Used to project the easel's world position to a screen point for the tap.
        /// </summary>
        Camera m_houseCam;

        /// <summary>Serialized fields as the scene sets them: name, value, name, value...</summary>
        static T With<T>(T target, params object[] fields)
        {
            // Reads name/value pairs: an odd count throws when fields[i + 1] is read, and a
            // non-string name throws on the cast.
            for (int i = 0; i < fields.Length; i += 2) Set(target, (string)fields[i], fields[i + 1]);
            // Returning the target lets calls nest, as when a component is configured and passed
            // in one expression.
            return target;
        }

        static AudioClip[] Clips(string name, int count)
        {
            // Loads name0 to name(count - 1), so Clips("Brush", 3) gives Brush0, Brush1 and
            // Brush2.
            return Enumerable.Range(0, count).Select(i => Resources.Load<AudioClip>("Audio/Painting/" + name + i)).ToArray();
        }

        static RectTransform Rect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 size, params Type[] types)
        {
            // RectTransform is put first so a UI object gets it ahead of the extra component
            // types.
            var rt = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray()).GetComponent<RectTransform>();
            // False keeps local values, so the anchors set below stay relative to the parent.
            rt.SetParent(parent, false);
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.sizeDelta = size;
            return rt;
        }

        // The scene "PaintingActivity": a camera with its UI canvas, the easel layout around the image canvas (540 x 720 px in the
        // middle of the 1920 x 1080 screen) that PaintingBehaviour paints on, the mesh camera filming the strokes far below, the
        // overlay of the chosen image, brushes, design thumbnails, the dialogs, audio and the screen cover.
        void BuildPainting()
        {
            // The MainCamera tag is what Unity's Camera.main looks up.
            var cam = Make<Camera>("Main Camera");
            cam.tag = "MainCamera";
            var ui = Make<Canvas>("UI");
            // Screen Space - Camera ties the UI canvas to this camera, and the GraphicRaycaster
            // lets it receive pointer events.
            ui.renderMode = RenderMode.ScreenSpaceCamera;
            ui.worldCamera = cam;
            ui.gameObject.AddComponent<GraphicRaycaster>();
            Make("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));

            var layout = Rect("Easel", ui.transform, Vector2.zero, Vector2.one, Vector2.zero);
            // These start at 0.3 and 0.7; the first test expects EaselViewLayout to move Left's
            // anchorMax to 690/1920, which is 960 - 540/2, the image's left edge.
            m_left = Rect("Left", layout, Vector2.zero, new Vector2(0.3f, 1f), Vector2.zero);
            m_right = Rect("Right", layout, new Vector2(0.7f, 0f), Vector2.one, Vector2.zero);
            // Equal anchors at the centre make sizeDelta an absolute 540 x 720 size, so the image
            // sits around the screen point (960, 540).
            var image = Rect("ImageCanvas", layout, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(540f, 720f), typeof(RawImage));
            With(layout.gameObject.AddComponent<EaselViewLayout>(), "mainCamera", cam, "leftSide", m_left, "center", image, "rightSide", m_right);

            var meshCam = Make<Camera>("MeshCamera");
            meshCam.orthographic = true;
            // A half-height of 360 gives the orthographic view a height of 720 units, the same as
            // the image canvas in pixels.
            meshCam.orthographicSize = 360f;
            meshCam.transform.position = new Vector3(0f, -5000f, 0f);
            m_strokes = new GameObject("Strokes");
            // The strokes root shares the mesh camera's position far below the scene.
            m_strokes.transform.position = meshCam.transform.position;
            m_overlay = Make<MeshRenderer>("Overlay");

            m_sfx = Make<AudioSource>("Sfx");
            m_music = Make<AudioSource>("Music");
            m_music.clip = Resources.Load<AudioClip>("Audio/Music/Painting");
            // Looped music; the first test asserts it is playing once painting starts.
            m_music.loop = true;
            var info = Rect("InfoBox", ui.transform, Vector2.zero, Vector2.one, Vector2.zero);
            m_info = info.gameObject.AddComponent<InformationDialogManager>();
            m_info.text = Rect("Text", info, Vector2.zero, Vector2.one, Vector2.zero, typeof(Text)).GetComponent<Text>();
            m_exit = Rect("ExitDialog", ui.transform, Vector2.zero, Vector2.one, Vector2.zero, typeof(ExitDialog)).GetComponent<ExitDialog>();
            m_yesNo = Rect("YesNoDialog", ui.transform, Vector2.zero, Vector2.one, Vector2.zero, typeof(YesNoDialog)).GetComponent<YesNoDialog>();
            m_menu = Make<MainMenu>("MainMenu", ui.transform);
            // Starts hidden; one test activates it to stand for pressing the menu button.
            m_menu.gameObject.SetActive(false);
            var cancel = new GameObject("Cancel");
            // The cancel button starts hidden.
            cancel.SetActive(false);

            m_paint = image.gameObject.AddComponent<PaintingBehaviour>();
            // The brushes, tips and designs are built per entry: three brush objects named Brush4,
            // Brush8 and Brush16, three tips, and four design thumbnails. With four images,
            // calling NextImage from index 2 goes to 3 and then wraps to 0.
            With(m_paint, "mainMenu", m_menu, "exitDialog", m_exit, "brushSizes", m_sizes, "colors", m_colors, "uiCanvas", ui,
                "imageCanvas", image.GetComponent<RawImage>(), "overlayImageMaterial", m_overlay.gameObject, "meshRoot", m_strokes,
                "mainCamera", cam, "meshCamera", meshCam, "infoBox", m_info, "musicLoop", m_music, "sfxSource", m_sfx, "buttonCancel", cancel,
                "brushTransforms", m_sizes.Select(s => new GameObject("Brush" + s)).ToArray(),
                "brushTips", m_sizes.Select(s => Rect("Tip" + s, layout, Vector2.zero, Vector2.zero, Vector2.one, typeof(Image)).GetComponent<Image>()).ToArray(),
                "templateImages", Enumerable.Range(0, 4).Select(i => Rect("Design" + i, m_right, Vector2.zero, Vector2.zero, Vector2.one, typeof(RawImage)).GetComponent<RawImage>()).ToArray(),
                "selectBrushAudio", Clips("Brush", 3), "selectPaintAudio", Clips("Paint", 2), "selectPaperAudio", Clips("Paper", 2),
                "eraseAudio", Resources.Load<AudioClip>("Audio/Painting/Erase"));
            // The activity manager only gets a reference to the painting behaviour.
            With(Make<PaintingActivityManager>("PaintingActivityManager"), "paintingBehaviour", m_paint);

            var screen = Make<ScreenTransitionManager>("ScreenTransition");
            Set(screen, "m_screenCover", Make<Image>("ScreenCover", screen.transform));
            // Same cover and colour list as the house scene, so both scenes can run screen
            // transitions.
            screen.transitionColors = new[] { Color.red, Color.blue, Color.yellow, Color.black };
        }

        // What "MiffysDay" holds that the easel reaches: input, camera, audio, Miffy, the hall and living room, the toy chest,
        // the easel with its canvas preview, and the screen cover.
        void BuildHouse()
        {
            GameObject managers = Make("Managers");
            var input = managers.AddComponent<InputHandler>();
            // The casts make each value a LayerMask rather than the int that GetMask returns.
            With(managers.AddComponent<LayerMasksDefinitions>(), "interactiveAndCharacterLayerMask", (LayerMask)LayerMask.GetMask("Character", "Interactive"),
                "floorLayerMask", (LayerMask)LayerMask.GetMask("Floor"), "furnitureLayerMask", (LayerMask)LayerMask.GetMask("Furniture"));
            With(managers.AddComponent<WorldInteractionManager>(), "m_inputHandler", input);
            var selection = managers.AddComponent<SelectionManager>();
            var drag = With(managers.AddComponent<DragManager>(), "m_selectionManager", selection, "m_inputHandler", input);
            var movement = managers.AddComponent<CharacterMovementManager>();

            var audio = Make<AudioManager>("AudioManager");
            var voice = Make<AudioSource>("Voice", audio.transform);
            // The voice source carries a reverb filter.
            voice.gameObject.AddComponent<AudioReverbFilter>();
            With(audio, "m_voiceAudioSource", voice, "m_narratorAudioSource", Make<AudioSource>("Narrator", audio.transform),
                "m_secondaryAudioSource", Make<AudioSource>("Secondary", audio.transform), "m_backgroundSoundA", Make<AudioSource>("MusicA", audio.transform),
                "m_backgroundSoundB", Make<AudioSource>("MusicB", audio.transform), "m_mainAudioMixer", Resources.Load<AudioMixer>("Audio/MainMixer"));

            // Miffy is a single object with the components the house expects on the character.
            GameObject m = Make("Miffy", typeof(Animator), typeof(CharacterRecipient), typeof(Holder), typeof(CosmeticEquipmentHolder), typeof(PressableObject));
            m_miffy = m.GetComponent<Animator>();
            var miffy = m.AddComponent<CharacterBehaviour>();
            // Expressions drive the same animator as the character itself.
            miffy.Expressions = With(m.AddComponent<CharacterExpressions>(), "m_animator", m_miffy);
            miffy.HeadLookAt = Make<LookAtOverride>("Head", m.transform);
            With(miffy, "m_animator", m_miffy, "m_audioClips", m.AddComponent<CharacterBehaviourAudioClips>());

            var floor = new GameObject("FirstFloor").transform;
            floor.SetParent(new GameObject("Environments").transform, false);
            // Each room is an Environment at a given x. It uses its own transform for all three
            // depth layers and has two border children 10 units either side.
            Environment Room(string name, float x)
            {
                var env = Make<Environment>(name, floor);
                env.transform.position = new Vector3(x, 0f, 0f);
                // The left limit sits at +10 and the right at -10 because the camera below is
                // turned 180 degrees about Y, so its screen left lies toward world +x.
                Transform Border(float dx) { var t = new GameObject("Border").transform; t.SetParent(env.transform, false); t.localPosition = new Vector3(dx, 0f, 0f); return t; }
                return With(env, "m_foreground", env.transform, "m_midground", env.transform, "m_background", env.transform,
                    "m_borderLimitLeft", Border(10f), "m_borderLimitRight", Border(-10f));
            }
            // The hall at x = 0 is the starting environment; the living room at x = 40 is where
            // the first test expects to end up after painting.
            var hall = Room("MiffyHall", 0f);
            Room("MiffyLivingRoom", 40f);

            m_houseCam = Make<Camera>("Main Camera");
            m_houseCam.tag = "MainCamera";
            m_houseCam.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            With(managers.AddComponent<CameraManager>(), "m_mainCamera", m_houseCam);
            var camTarget = new GameObject("CameraTarget").transform;
            With(managers.AddComponent<EnvironmentManager>(), "m_inputHandler", input, "m_selectionManager", selection, "m_dragManager", drag,
                "m_movementManager", movement, "m_currentEnvironment", hall, "m_cameraTarget", camTarget, "m_character", miffy,
                "m_cameraBehaviour", With(m_houseCam.gameObject.AddComponent<CameraBehaviour>(), "m_target", camTarget, "m_character", miffy));
            // Reads the EnvironmentManager instance, so this line comes after that manager is
            // added above.
            With(movement, "m_inputHandler", input, "m_controlledNavigator", miffy, "m_dragEnvironmentManager", EnvironmentManager.GetInstance());

            var easel = Make<PressablePaintingActivity>("Easel");
            // The Interactive layer and the BoxCollider make the easel hittable with the
            // interactive mask, at x = 3 in front of the camera.
            easel.gameObject.layer = LayerMask.NameToLayer("Interactive");
            easel.gameObject.AddComponent<BoxCollider>();
            easel.transform.position = new Vector3(3f, 0f, 0f);
            m_preview = Make<MeshRenderer>("Canvas", easel.transform);
            // The preview controller gets the easel's canvas mesh, whose texture the first test
            // checks.
            With(Make<CanvasPreviewController>("Preview", easel.transform), "mesh", m_preview);
            var chest = Make<ToyChest>("ToyChest");
            // The toy and lid pivots both point at the chest itself.
            chest.toyPivot = chest.lidPivot = chest.transform;
            var bed = Make<PressableObject>("Bed");
            // The waking-up flow holds input at the start of the day, which is why the first test
            // runs 7 s before tapping.
            With(Make<WakingUpManager>("WakingUpManager"), "m_character", miffy, "m_pressableGoToBed", bed, "m_tutorialManager", managers.AddComponent<TutorialManager>(),
                "m_frontBedFloorCollider", bed.gameObject.AddComponent<BoxCollider>(), "m_wakeUpPivots", new[] { bed.transform },
                "m_tutorialLetsWakeMiffy", new[] { new VoiceOverItemReference { Reference = "VO/NARRATOR_PARCEL" } });
            Make<NarratorManager>("NarratorManager");

            var screen = Make<ScreenTransitionManager>("ScreenTransition");
            Set(screen, "m_screenCover", Make<Image>("ScreenCover", screen.transform));
            screen.transitionColors = new[] { Color.red, Color.blue, Color.yellow, Color.black };
        }

        void Boot()
        {
            // The build order sets the indices, so LoadScene(0) opens "Boot", whose builder only
            // creates a GameLoader.
            SceneManager.SetBuildScenes("Boot", "MiffysDay", "PaintingActivity");
            SceneManager.RegisterSceneBuilder("Boot", () => Make("GameLoader", typeof(GameLoader)));
            SceneManager.RegisterSceneBuilder("MiffysDay", BuildHouse);
            SceneManager.RegisterSceneBuilder("PaintingActivity", BuildPainting);
            SceneManager.LoadScene(0);
            // One step lets the boot scene start before a test loads another scene.
            Engine.Step();
        }

        /// <summary>The painting scene on its own, after the boot; the cancel button shows after 2 s.</summary>
        void Easel()
        {
            Boot();
            SceneManager.LoadScene("PaintingActivity");
            // The 2.5 s run passes the 2 s mark, so the cancel button is already shown.
            Engine.Run(2.5f);
        }

        /// <summary>
        /// The centre of the 1920 x 1080 screen, where the image canvas is centred.
        /// </summary>
        static Vector2 Centre = new Vector2(960f, 540f);

        static void Touch(Vector2 at, TouchPhase phase, int finger = 0)
        {
            Input.QueueTouch(at, phase, finger);
            // One step per touch makes each phase arrive in its own frame.
            Engine.Step();
        }

        /// <summary>A finger paints a line dx pixels to the right from the canvas's centre.</summary>
        static void Stroke(float dx, int finger = 0)
        {
            // Began, two Moved samples at the half and full distance, then Ended in place.
            // Stroke(100) ends at (1060, 540).
            Touch(Centre, TouchPhase.Began, finger);
            Touch(Centre + new Vector2(dx * 0.5f, 0f), TouchPhase.Moved, finger);
            Touch(Centre + new Vector2(dx, 0f), TouchPhase.Moved, finger);
            Touch(Centre + new Vector2(dx, 0f), TouchPhase.Ended, finger);
        }

        PaintingBrushStroke[] Strokes() { return m_strokes.GetComponentsInChildren<PaintingBrushStroke>(); }

        static void Key(KeyCode key)
        {
            Input.QueueKey(key);
            Engine.Step();
        }

        [Fact]
        public void TheEaselOpensThePaintingRoomWhoseStrokesAreSavedAndShownOnTheEaselBackInTheLivingRoom()
        {
            Boot();
            SceneManager.LoadScene("MiffysDay");
            Engine.Run(7f); // the day's start gives input back
            // The touch is aimed at the easel's projected screen position.
            Vector3 p = m_houseCam.WorldToScreenPoint(GameObject.Find("Easel").transform.position);
            Touch(new Vector2(p.x, p.y), TouchPhase.Began);
            Touch(new Vector2(p.x, p.y), TouchPhase.Ended);
            // Input is expected to be suspended as soon as the easel is tapped, before the scene
            // changes.
            Assert.True(WorldInteractionManager.GetInstance().SuspendInput);
            Engine.Run(3.5f);
            Assert.Equal("PaintingActivity", SceneManager.GetActiveScene().name);
            Engine.Run(1f);

            // the easel's layout, the first image, brush and colour; the brush switch is held back 0.35 s of wall-clock time
            Assert.Equal(690f / 1920f, m_left.anchorMax.x, 3);
            Assert.Equal(1240f / 1920f, m_right.anchorMin.x, 3);
            Assert.Equal("canvas_img_none768x1024", m_overlay.material.mainTexture.name);
            // Sleeping 400 ms of real time passes the 0.35 s hold, so SetBrush(2) is accepted.
            System.Threading.Thread.Sleep(400);
            m_paint.SetBrush(2);
            m_paint.SetBrush(1); // within the switch: ignored
            m_paint.SetColor(1);
            Engine.Run(0.5f);
            var brushes = (GameObject[])Get(m_paint, "brushTransforms"); // the chosen brush up, the last one back down
            // Brush16 (index 2) rises to y = 50, while Brush4 goes back to 0 and the ignored
            // Brush8 stays at 0.
            Assert.Equal(new[] { 0f, 0f, 50f }, brushes.Select(g => Mathf.Round(g.transform.localPosition.y)));
            Assert.All((Image[])Get(m_paint, "brushTips"), t => Assert.Equal(Color.green, t.color));
            Assert.True(m_music.isPlaying);
            Stroke(100f);
            PaintingBrushStroke stroke = Assert.Single(Strokes());
            Assert.Equal(Color.green, stroke.Color);
            // 16 is the third entry of m_sizes, chosen by SetBrush(2).
            Assert.Equal(16f, stroke.Scale);
            Bounds b = stroke.GetComponent<MeshFilter>().mesh.bounds;
            // The mesh must cover the 100 px travel and may extend up to one 32 px brush width
            // beyond it.
            Assert.InRange(b.size.x, 100f, 132f);
            // The height of 32 is twice the brush size of 16.
            Assert.Equal(32f, b.size.y, 2);
            // Only the brush and colour choices made sounds; the stroke itself added none.
            Assert.Equal(new[] { "Brush2", "Paint1" }, m_sfx.playedClips.Select(c => c.name));
            // A second finger (index 1) must not start another stroke.
            Stroke(50f, 1); // a second finger does not paint
            Assert.Single(Strokes());

            Key(KeyCode.Escape);
            Assert.True(m_exit.gameObject.activeSelf);
            m_paint.ExitActivity(); // the exit dialog's yes
            Engine.Run(2f);
            Assert.Equal("MiffysDay", SceneManager.GetActiveScene().name);
            // The saved picture matches the 540 x 720 image canvas and is written to the
            // persistent path as a JPEG.
            Texture shown = m_preview.material.mainTexture;
            Assert.Equal(540, shown.width);
            Assert.Equal(720, shown.height);
            Assert.True(File.Exists(Path.Combine(PersistentPath, "CanvasPreviewImage.jpg")));
            // Leaving the painting puts Miffy in the living room with input released.
            Assert.Equal("MiffyLivingRoom", EnvironmentManager.GetInstance().CurrentEnvirontment.name);
            Assert.False(WorldInteractionManager.GetInstance().SuspendInput);
            Assert.Contains("Idle", m_miffy.triggersSet);
            NoErrors();
        }

        [Fact]
        public void AnotherImageAsksWhenTheCanvasHasStrokesAndClearingEmptiesIt()
        {
            Easel();
            string Shown() { return m_overlay.material.mainTexture.name; }
            m_paint.SetImageIndirect(1); // nothing painted: no question
            Assert.False(m_yesNo.gameObject.activeSelf);
            Assert.Equal("canvas_img_boat768x1024", Shown());

            Stroke(40f);
            // With one stroke on the canvas, changing the image asks first.
            m_paint.SetImageIndirect(2);
            Assert.True(m_yesNo.gameObject.activeSelf);
            m_yesNo.Trigger(0); // No
            Engine.Step();
            Assert.False(m_yesNo.gameObject.activeSelf);
            // Answering No keeps both the image and the stroke.
            Assert.Equal("canvas_img_boat768x1024", Shown());
            Assert.Single(Strokes());

            m_paint.SetImageIndirect(2);
            m_yesNo.Trigger(1); // Yes
            Engine.Step();
            // Answering Yes switches to the third image, removes all strokes and plays one of the
            // Paper clips.
            Assert.Equal("canvas_img_play768x1024", Shown());
            Assert.Empty(Strokes());
            Assert.StartsWith("Paper", m_sfx.playedClips.Last().name);

            Stroke(40f);
            Stroke(-40f);
            // Clearing removes every stroke and plays the Erase clip.
            m_paint.ClearImage();
            Engine.Step();
            Assert.Empty(Strokes());
            Assert.Equal("Erase", m_sfx.playedClips.Last().name);
            m_paint.NextImage();
            // From index 2, the first call goes to index 3 and the second wraps to index 0.
            m_paint.NextImage(); // after the last image, the first
            Assert.Equal("canvas_img_none768x1024", Shown());
            NoErrors();
        }

        [Fact]
        public void EscapeClosesTheOpenDialogElseOpensTheExitDialog()
        {
            Easel();
            // Escape toggles the exit dialog: the first press opens it and the second closes it.
            Key(KeyCode.Escape);
            Assert.True(m_exit.gameObject.activeSelf);
            Key(KeyCode.Escape);
            Assert.False(m_exit.gameObject.activeSelf);

            m_menu.gameObject.SetActive(true); // the menu button
            Key(KeyCode.Escape);
            Assert.False(m_menu.gameObject.activeSelf);

            m_info.OpenDialog("Saved");
            // The info box stops time while it is open, and closing it with Escape sets the time
            // scale back to 1.
            Assert.Equal(0f, Time.timeScale);
            Key(KeyCode.Escape);
            Assert.False(m_info.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);

            Stroke(40f);
            m_paint.SetImageIndirect(3);
            // The pending image question is closed without an answer, so the image stays "none"
            // and the stroke remains.
            Key(KeyCode.Escape); // the question is dropped: the painting stays
            Assert.False(m_yesNo.gameObject.activeSelf);
            Assert.False(m_exit.gameObject.activeSelf);
            Assert.Equal("canvas_img_none768x1024", m_overlay.material.mainTexture.name);
            Assert.Single(Strokes());
            Assert.Equal(3, Debug.Logs.Count(l => l.message == "PaintingBehaviour::DialogOpened")); // exit dialog, menu, info box
            NoErrors();
        }
    }
}
