using System;
using System.Collections.Generic;
using System.Linq;
using SGSdk;
using SGServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>A8 dressing up and A14 freemium parcels in Miffy's bedroom, reached as the game reaches it: the boot scene
    /// logs in through the SG SDK stand-in and loads the next scene, which the test builds as the bedroom (Miffy, the
    /// wardrobe with its camera and two carousels, the kite and the seed bag behind their parcels, the store panel; the main
    /// camera in front looking down -z). It is not named "MiffysDay", whose load starts the wake-up (not part of these jobs).
    /// Clothes and parcels come from the prefabs the game loads.</summary>
    public class DressingParcelTests : SdkWorld
    {
        CharacterBehaviour m_miffy;
        WorldInteractionManager m_world;
        PressableDressingActivity m_wardrobe;
        Animator m_wardrobeModel;
        Carrousel m_torso, m_head;
        Camera m_main, m_wardrobeCamera;
        Transform m_spot;
        Button m_cancel, m_buy, m_close;
        GameObject m_store, m_kite, m_seedBag;
        Image m_screenshot;
        AudioSource m_equipAudio;

        /// <summary>Boot, login, then the bedroom; as the wake-up would leave it: Miffy idle and free, touches on.</summary>
        void Boot()
        {
            // Index 0 is "Boot": its builder adds only the GameLoader, whose login then loads
            // "Bedroom", which House builds.
            SceneManager.SetBuildScenes("Boot", "Bedroom");
            SceneManager.RegisterSceneBuilder("Boot", () => Make("GameLoader", typeof(GameLoader)));
            SceneManager.RegisterSceneBuilder("Bedroom", House);
            SceneManager.LoadScene(0);
            Assert.True(RunUntil(() => m_miffy != null));
            // House has set m_miffy by now; one frame runs in the new scene before Miffy's state
            // is forced, so the forced state is not followed by that first frame.
            Engine.Step();
            m_miffy.Idle();
            m_miffy.BlockInteractions(false);
            m_world.SuspendInput = false;
        }

        static bool RunUntil(Func<bool> condition, float seconds = 30f)
        {
            return Engine.RunUntil(() => WWW.WaitAll() && condition(), seconds);
        }

        void House()
        {
            GameObject managers = Managers();
            var input = managers.GetComponent<InputHandler>();
            m_world = managers.GetComponent<WorldInteractionManager>();
            var selection = managers.GetComponent<SelectionManager>();
            var drag = managers.GetComponent<DragManager>();

            var ui = Make<ActivityUI>("ActivityUI");
            Set(ui, "m_buttonCancel", m_cancel = Make<Button>("Cancel", ui.transform));
            m_cancel.gameObject.SetActive(false);
            Make<InformationDialogManager>("InformationDialog").text = Make<Text>("Message");
            var store = Make<IAPView>("IAPView");
            m_store = Make("Panel");
            m_store.transform.SetParent(store.transform, false);
            m_store.SetActive(false);
            Set(Set(store, "m_panel", m_store), "m_screenshotImage", m_screenshot = Make<Image>("Screenshot", m_store.transform));
            // The sprites follow the enum's names in order, so the screenshot shown is named after
            // its IAPScreenshots value ("Wardrobe", "Garden", "Kite" in the tests).
            Set(store, "m_screenshots", Enum.GetNames(typeof(IAPView.IAPScreenshots)).Select(n => Resources.Load<Sprite>("Textures/IAP/" + n)).ToArray());
            Set(Set(store, "m_buttonBuy", m_buy = Make<Button>("Buy", m_store.transform)), "m_buttonClose", m_close = Make<Button>("Close", m_store.transform));

            Box("Floor", "Floor", new Vector3(0f, -0.5f, 0f), new Vector3(40f, 1f, 20f));
            var room = Room("MiffyBedroom", 0f);

            m_miffy = Miffy();
            m_miffy.AudioClips.Dressing = new CharacterBehaviourAudioClips.DressingVoiceOvers { DressingActivityResponses = new[] { new VoiceOverItemReference { Reference = "VO/MIFFY_GIGGLE" } } };
            // She wears her standard dress unless something else takes its place.
            Set(m_miffy.GetComponent<CosmeticEquipmentHolder>(), "m_defaultCosmetics", new List<CosmeticEquipment> { Resources.Load<CosmeticEquipment>("Items/Clothing/StandardDress") });
            var rooms = Rooms(managers, room, m_miffy, out m_main);

            // The wardrobe: its camera, the carousels beside it (torso below, head above), the dressing manager.
            m_wardrobeCamera = Make("WardrobeCamera", typeof(Camera), typeof(LerpCamera)).GetComponent<Camera>();
            // Disabled until the activity turns to it; the tests read which camera is active from
            // CameraManager, not from this tag.
            m_wardrobeCamera.gameObject.tag = "MainCamera";
            m_wardrobeCamera.enabled = false;
            m_wardrobeCamera.transform.position = new Vector3(3.5f, 1.5f, 9f);
            // A 180° turn about y makes it face -z, like the main camera, from z = 9 in front of
            // the carousels.
            m_wardrobeCamera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            var group = Make<CarrouselGroup>("Carrousels");
            m_torso = Carousel("Torso", group, 1f);
            m_head = Carousel("Head", group, 2.5f);
            Set(group, "m_carrousels", new List<Carrousel> { m_torso, m_head });
            var dressing = Make<DressingManager>("DressingManager");
            Set(Set(Set(dressing, "m_selectionManager", selection), "m_dragManager", drag), "m_inputHandler", input);
            Set(Set(dressing, "m_carrousels", group), "m_equipDressAudio", m_equipAudio = Sound("Equip", dressing));
            Set(dressing, "m_selectedDressAudio", Sound("Select", dressing));
            m_wardrobeModel = Make<Animator>("WardrobeModel");
            m_wardrobe = Box("Wardrobe", "Interactive", new Vector3(5f, 1f, -2f), new Vector3(1.5f, 2f, 1f)).AddComponent<PressableDressingActivity>();
            Set(Set(m_wardrobe, "m_characterActivitySpot", m_spot = Point("DressingSpot", room, new Vector3(2.5f, 0f, 0f))), "m_characterActivityExitSpot", Point("ExitSpot", room, new Vector3(1f, 0f, 0f)));
            Set(Set(Set(m_wardrobe, "m_worldInteractionManager", m_world), "m_activityCamera", m_wardrobeCamera), "m_environmentManager", rooms);
            Set(Set(m_wardrobe, "m_farReference", Point("Far", room, new Vector3(4f, 1f, -1f))), "m_nearReference", Point("Near", room, new Vector3(4f, 1f, 2f)));
            Set(Set(m_wardrobe, "m_dressingManager", dressing), "m_wardrobeAnimator", m_wardrobeModel);
            Set(Set(m_wardrobe, "m_openAudio", Sound("WardrobeOpen", m_wardrobeModel)), "m_closeAudio", Sound("WardrobeClose", m_wardrobeModel));

            // Freemium content on the other side of the room.
            m_kite = Unlockable<UnlockableToyController>(new Vector3(-3f, 0.5f, 0f), "Kite");
            // The controller sits on the spot, the parent of the returned object, hence
            // GetComponentInParent.
            Set(m_kite.GetComponentInParent<UnlockableToyController>(), "m_toyItemType", ToyItemType.Kite);
            m_seedBag = Unlockable<UnlockableSeedBagController>(new Vector3(-4.5f, 0.5f, 0f), "Tomato");
            Set(m_seedBag.GetComponentInParent<UnlockableSeedBagController>(), "m_seedType", "Tomato");
        }

        /// <summary>
        /// Display at x = 4, queue from x = 4.5 to 6, all at height y; for the torso (y = 1) the
        /// focused item rests at (4.5, 1, 0), as the flick test expects.
        /// </summary>
        static Carrousel Carousel(string name, Component parent, float y)
        {
            var carousel = Make<Carrousel>(name, parent.transform);
            Set(carousel, "m_selectionDisplayPosition", Point("Display", carousel, new Vector3(4f, y, 0f)));
            Set(carousel, "m_queueInitialPosition", Point("QueueStart", carousel, new Vector3(4.5f, y, 0f)));
            return Set(carousel, "m_queueEndPosition", Point("QueueEnd", carousel, new Vector3(6f, y, 0f)));
        }

        /// <summary>A freemium object of the scene under the spot that holds its controller.</summary>
        static GameObject Unlockable<T>(Vector3 position, string content) where T : Component
        {
            var spot = Make<T>(content + "Spot");
            spot.transform.position = position;
            GameObject obj = Make(content);
            obj.transform.SetParent(spot.transform, false);
            // As a locked freemium item, a parcel from m_parcelId stands in for the object,
            // textured from m_textureId (e.g. "Textures/Freemium/Kite").
            Set(Set(spot, "m_inventoryObject", obj), "m_freemiumItem", true);
            Set(Set(spot, "m_parcelId", "Prefabs/Freemium/Parcels/Parcel"), "m_textureId", "Textures/Freemium/" + content);
            return obj;
        }

        static AudioSource Sound(string name, Component parent)
        {
            var source = Make<AudioSource>(name, parent.transform);
            source.clip = Resources.Load<AudioClip>("Audio/SFX/" + name);
            source.playOnAwake = false;
            return source;
        }

        // ---- what the player does and sees ----

        static Vector2 ScreenOf(Vector3 world) { return CameraManager.GetInstance().GetActiveCamera().WorldToScreenPoint(world); }

        static void Tap(Vector3 world)
        {
            Input.QueueTouch(ScreenOf(world), TouchPhase.Began);
            Engine.Step();
            Input.QueueTouch(ScreenOf(world), TouchPhase.Ended);
            Engine.Step();
        }

        /// <summary>A finger picks up what is at from, drags it to to and lets go there; then the dressing's pause (or the given one) passes.</summary>
        static void Drag(Vector3 from, Vector3 to, float pause = 1.5f)
        {
            Vector2 a = ScreenOf(from), b = ScreenOf(to);
            Input.QueueTouch(a, TouchPhase.Began);
            Engine.Step();
            // Fifteen Moved touches; i / 15 reaches b exactly at i = 15, so the finger ends where
            // Ended is queued.
            for (int i = 1; i <= 15; i++)
            {
                Input.QueueTouch(Vector2.Lerp(a, b, i / 15f), TouchPhase.Moved);
                Engine.Step();
            }
            Input.QueueTouch(b, TouchPhase.Ended);
            Engine.Step();
            // A pause of 0 leaves the dressing still under way, which the closing-right-after case
            // relies on.
            Engine.Run(pause);
        }

        void OpenWardrobe()
        {
            Tap(m_wardrobe.transform.position);
            Assert.True(Engine.RunUntil(() => m_cancel.gameObject.activeSelf, 5f));
        }

        /// <summary>
        /// Read by reflection; the cast assumes the field holds a float.
        /// </summary>
        float Elapsed { get { return (float)Get(Singleton<TimeController>.Instance, "m_elapsedPeriodTime"); } }

        /// <summary>The clothes a carousel shows, nearest first.</summary>
        static string[] Shown(Carrousel carousel)
        {
            // Nearest means lowest x, so the focused item comes first.
            return carousel.GetComponentsInChildren<CosmeticEquipment>().OrderBy(c => c.transform.position.x).Select(c => c.name).ToArray();
        }

        /// <summary>The carousel's item in focus: the one a finger can pick up.</summary>
        static GameObject Focused(Carrousel carousel)
        {
            // Single throws unless exactly one collider is enabled, so this also checks that a
            // carousel focuses one item at a time.
            return carousel.GetComponentsInChildren<Collider>().Single(c => c.enabled).gameObject;
        }

        string[] Worn() { return m_miffy.GetComponentsInChildren<CosmeticEquipment>().Select(c => c.name).ToArray(); }

        /// <summary>
        /// Null once the parcel is gone or was never there.
        /// </summary>
        static GameObject Parcel(GameObject content) { return content.transform.parent.Find("Parcel(Clone)")?.gameObject; }

        // ---- A8 ----

        [Fact]
        public void TheWardrobeDressesMiffyInHerClothesKeepsLockedOnesOffAndClosingSpendsTheDaysTime()
        {
            Boot();
            Assert.Equal(new[] { "StandardDress(Clone)" }, Worn());

            Tap(m_wardrobe.transform.position);
            // The camera switches on the tap itself, before the cancel button shows.
            Assert.Same(m_wardrobeCamera, CameraManager.GetInstance().GetActiveCamera());
            Assert.True(Engine.RunUntil(() => m_cancel.gameObject.activeSelf, 5f));
            Assert.Equal(new[] { "WardrobeOpen" }, m_wardrobeModel.statesPlayed);
            Assert.Contains(AudioSource.playLog, p => p.clipName == "WardrobeOpen");
            Assert.True(Vector3.Distance(m_miffy.transform.position, m_spot.position) < 0.2f, "Miffy at " + m_miffy.transform.position);
            Assert.Equal(new Vector3(3.5f, 1.5f, 9f), m_wardrobeCamera.transform.position);
            // Her clothes, but the dress she wears; of the locked ones, one per carousel.
            Assert.Equal(new[] { "Dress_Yellow(Clone)", "Dress_Blue(Clone)" }, Shown(m_torso));
            Assert.Equal(new[] { "Hat_Blue(Clone)" }, Shown(m_head));

            // The yellow dress onto Miffy takes the standard dress's place, which goes back into the carousel.
            Drag(Focused(m_torso).transform.position, m_miffy.transform.position + Vector3.up);
            // What she wears is a copy of the carousel's clone, hence the doubled "(Clone)".
            Assert.Equal(new[] { "Dress_Yellow(Clone)(Clone)" }, Worn());
            Assert.Single(m_equipAudio.playedClips);
            // The standard dress goes to the back of the queue, after the blue one.
            Assert.Equal(new[] { "Dress_Blue(Clone)", "StandardDress(Clone)" }, Shown(m_torso));

            // A locked hat is not worn: Miffy shrugs and the store panel opens on the wardrobe.
            Drag(Focused(m_head).transform.position, m_miffy.transform.position + Vector3.up * 1.8f);
            Assert.Equal(new[] { "Dress_Yellow(Clone)(Clone)" }, Worn());
            Assert.Contains("Shrug", m_miffy.GetComponent<Animator>().triggersSet);
            Assert.True(m_store.activeSelf);
            Assert.Equal("Wardrobe", m_screenshot.sprite.name);
            m_close.onClick.Invoke();

            // The second tap closes the wardrobe: the day's time is spent once, the camera goes back, the door closes.
            float elapsed = Elapsed;
            m_cancel.onClick.Invoke();
            // Something was worn, so the wardrobe spends exactly 60 of the day's time when it
            // closes; without a wear it spends none.
            Assert.Equal(elapsed + 60f, Elapsed);
            Assert.False(m_cancel.gameObject.activeSelf);
            Assert.True(Engine.RunUntil(() => CameraManager.GetInstance().GetActiveCamera() == m_main, 3f));
            Engine.Run(1f);
            Assert.Equal(new[] { "WardrobeOpen", "WardrobeClose" }, m_wardrobeModel.statesPlayed);
            // Closing clears the carousels.
            Assert.Empty(Shown(m_torso));
            Assert.True(m_wardrobe.gameObject.activeSelf);

            // Closed right after a dress is put on and opened again as soon as a tap is taken: the wardrobe's camera stays,
            // and only the move that was not cut short reports its end.
            OpenWardrobe();
            int moves = 0;
            m_wardrobeCamera.GetComponent<LerpCamera>().OnFinished += () => moves++;
            Drag(Focused(m_torso).transform.position, m_miffy.transform.position + Vector3.up, 0f);
            m_cancel.onClick.Invoke();
            // Long enough for the camera to head back, short enough to reopen before the wardrobe
            // is done closing.
            Engine.Run(1.25f);
            Tap(m_wardrobe.transform.position + new Vector3(-0.5f, -0.7f, 0f)); // below the clothes still hanging in front
            Assert.True(Engine.RunUntil(() => m_cancel.gameObject.activeSelf, 5f));
            Assert.Same(m_wardrobeCamera, CameraManager.GetInstance().GetActiveCamera());
            // The move cut short by reopening never reports, so only one OnFinished fires.
            Assert.Equal(1, moves);
            NoErrors();
        }

        [Fact]
        public void APurchaseReloadsTheOpenWardrobeWithEveryDressAndAWornHatDraggedAwayIsTakenOff()
        {
            Boot();
            OpenWardrobe();
            Drag(Focused(m_head).transform.position, m_miffy.transform.position + Vector3.up * 1.8f);
            Assert.True(m_store.activeSelf);

            // Only the next purchase is paid; the store's buy button then unlocks freemium content
            // for the whole game.
            m_Sdk.PayNextPurchase();
            m_buy.onClick.Invoke();
            Assert.True(RunUntil(() => IAPManager.FreemiumUnlocked));
            // The dialog has to be closed before the wardrobe can be used again.
            InformationDialogManager.GetInstance().CloseDialog();
            Engine.Run(0.5f);
            // After the purchase the open wardrobe holds every dress, the worn standard dress
            // aside.
            Assert.Equal(new[] { "Dress_Yellow(Clone)", "Dress_Blue(Clone)", "Dress_Red(Clone)" }, Shown(m_torso));
            Assert.Equal(new[] { "Hat_Blue(Clone)", "Hat_Green(Clone)" }, Shown(m_head));

            Drag(Focused(m_head).transform.position, m_miffy.transform.position + Vector3.up * 1.8f);
            Assert.Equal(new[] { "StandardDress(Clone)", "Hat_Blue(Clone)(Clone)" }, Worn());

            // Next time the hat she wears stays out of the carousel; dragged off her and let go, it is gone.
            m_cancel.onClick.Invoke();
            Engine.Run(3f);
            OpenWardrobe();
            Assert.Equal(new[] { "Hat_Green(Clone)" }, Shown(m_head));
            Drag(m_miffy.transform.position + Vector3.up * 0.2f, m_miffy.transform.position + new Vector3(2f, 3f, 0f));
            Assert.Equal(new[] { "StandardDress(Clone)" }, Worn());
            NoErrors();
        }

        // ---- A14 ----

        [Fact]
        public void ParcelsStandInForLockedToysOpenTheStoreAndOnlyAPaidPurchaseRemovesThem()
        {
            Boot();
            GameObject kiteParcel = Parcel(m_kite), seedParcel = Parcel(m_seedBag);
            Assert.False(m_kite.activeSelf || m_seedBag.activeSelf);
            Assert.Equal("Kite", kiteParcel.GetComponentInChildren<MeshRenderer>().materials[0].mainTexture.name);

            Tap(seedParcel.transform.position);
            Assert.True(m_store.activeSelf);
            Assert.Equal("Garden", m_screenshot.sprite.name);
            m_close.onClick.Invoke();
            Assert.False(m_store.activeSelf);
            Tap(kiteParcel.transform.position);
            Assert.Equal("Kite", m_screenshot.sprite.name);

            // Unpaid, the parcels stay; paid, they go and the toys are there.
            m_buy.onClick.Invoke();
            Engine.Run(10f);
            // Unity's == treats a destroyed object as null, so these checks follow the parcels
            // being destroyed.
            Assert.True(kiteParcel != null && seedParcel != null);
            m_Sdk.PayNextPurchase();
            m_buy.onClick.Invoke();
            // One purchase removes both parcels, not just the one tapped.
            Assert.True(RunUntil(() => kiteParcel == null && seedParcel == null));
            Assert.True(m_kite.activeSelf && m_seedBag.activeSelf);
            InformationDialogManager.GetInstance().CloseDialog();

            // The bedroom loaded again opens unlocked.
            GameObject kite = m_kite;
            SceneManager.LoadScene("Bedroom");
            // The old kite is destroyed with the old scene; m_kite is then the one House built
            // again, already unlocked.
            Assert.True(RunUntil(() => kite == null && m_kite.activeSelf, 1f));
            Assert.Null(Parcel(m_kite));
            NoErrors();
        }

        // ---- rules ----

        [Fact]
        public void AFlickShowsTheCarouselsNextItemPastTheWornOneAndATapLeavesItInPlace()
        {
            Boot();
            OpenWardrobe();
            GameObject yellow = Focused(m_torso);
            // A tap without movement only picks the item up and lets it go, so it stays focused
            // and stays at the queue start.
            Tap(yellow.transform.position);
            Engine.Run(0.5f);
            Assert.Same(yellow, Focused(m_torso));
            Assert.Equal(new Vector3(4.5f, 1f, 0f), yellow.transform.position);

            // A flick right and down by (1.5, -0.5) brings the next item into focus and hides the
            // flicked one.
            Drag(yellow.transform.position, yellow.transform.position + new Vector3(1.5f, -0.5f, 0f));
            Assert.Equal("Dress_Blue(Clone)", Focused(m_torso).name);
            Assert.Equal(new Vector3(4.5f, 1f, 0f), Focused(m_torso).transform.position);
            Assert.False(yellow.activeSelf);
            // The worn standard dress is not in the carousel, so the second flick comes back to
            // yellow.
            Drag(Focused(m_torso).transform.position, Focused(m_torso).transform.position + new Vector3(1.5f, -0.5f, 0f));
            Assert.Equal("Dress_Yellow(Clone)", Focused(m_torso).name);

            // Nothing worn: closing spends no time.
            float elapsed = Elapsed;
            m_cancel.onClick.Invoke();
            Assert.Equal(elapsed, Elapsed);
            NoErrors();
        }
    }
}
