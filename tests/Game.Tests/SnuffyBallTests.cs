/*
 * Runs the Snuffy ball activity end to end through queued touches, key presses and engine frames.
 * House builds the two rooms, Miffy, an activity camera and a BallActivityManager wired through
 * private field names, then starts the day. Each test walks Miffy into Snuffy's room, sometimes
 * completes a purchase, throws toys and leaves through the cancel button. The Snuffy and Toy
 * helpers look objects up live, so Snuffy or a toy counts as present only while its object exists.
 * The checks cover who appears, where toys end up, what PlayerPrefs saves and how much period time
 * leaving spends.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>A5 playing ball with Snuffy: Miffy's bedroom (+x, the screen's left) beside Snuffy's room (x 0), the main
    /// and the activity camera in front looking down -z; Snuffy and the toys come from the prefabs the game loads.</summary>
    public class SnuffyBallTests : World
    {
        EnvironmentManager m_rooms;
        Environment m_bedroom, m_snuffyRoom;
        CharacterBehaviour m_miffy;
        BallActivityManager m_ball;
        Camera m_activityCamera;
        Button m_exit;
        /// <summary>
        /// Spots handed to the activity, kept so tests can compare Snuffy's and the toys' positions
        /// against them.
        /// </summary>
        Transform m_sleepSpot, m_waitSpot, m_userSpot, m_switchSpot;

        void House()
        {
            // A fixed seed makes the Random draws during setup and play repeat from run to run.
            Random.InitState(13);
            Make("GameLoader", typeof(GameLoader));
            Engine.Build(() =>
            {
                GameObject managers = Managers();

                var ui = Make<ActivityUI>("ActivityUI");
                // The cancel button starts hidden and the activity shows it once Miffy is in;
                // EnterSnuffysRoom and Exit both rely on its visibility.
                m_exit = Make<Button>("Cancel", ui.transform);
                m_exit.gameObject.SetActive(false);
                Set(ui, "m_buttonCancel", m_exit);
                // Buy closes this dialog whenever the purchase opens it.
                Make<InformationDialogManager>("InformationDialog").text = Make<Text>("Message");

                // The floor's top face lies at y 0 (centre -0.5, height 1), which is where the
                // toys and characters rest.
                Box("Floor", "Floor", new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 40f));
                m_snuffyRoom = Room("SnuffyBallActivityEnvironment", 0f, 22f);
                m_bedroom = Room("MiffyBedroom", 20f, 22f);
                // The locked test expects Miffy to stop within 0.5 of the Snuffy room's spawn
                // point.
                foreach (Environment room in new[] { m_snuffyRoom, m_bedroom })
                    Set(room, "m_spawnPoint", Point("Spawn", room, new Vector3(2f, 0f, 1f)));
                // The passages run both ways, so Transition(Vector2.right) from the bedroom enters
                // Snuffy's room and the exit can lead back.
                m_snuffyRoom.LeftEnvironmentTransition = Passage(m_bedroom);
                m_bedroom.RightEnvironmentTransition = Passage(m_snuffyRoom);

                m_miffy = Miffy();
                m_miffy.transform.position = m_bedroom.Midground;
                // One two-item list fills every voice slot the test sets, so each cue has
                // something to play.
                var vo = new[] { new VoiceOverItemReference { Reference = "VO/MIFFY_GIGGLE" }, new VoiceOverItemReference { Reference = "VO/MIFFY_GIGGLE" } };
                m_miffy.AudioClips.VoiceGiggles = vo;
                m_miffy.AudioClips.Snuffy = new CharacterBehaviourAudioClips.SnuffyVoiceOvers
                {
                    TutorialActivityStart = vo, ActivityStart = vo, SnuffySleeping = vo, BeckonSnuffy = vo,
                    MiffyThrowBall = vo, UserThrowBall = vo, ActivityEnd = vo, NarratorGeneric = vo
                };
                // The room camera from the out parameter is discarded; positions on screen are
                // measured with the activity camera.
                m_rooms = Rooms(managers, m_bedroom, m_miffy, out _);

                m_activityCamera = Make<Camera>("SnuffyCamera");
                // The camera starts disabled but carries the MainCamera tag. At z 12, turned 180°
                // about y, it looks down -z, so world +x shows on the screen's left.
                m_activityCamera.gameObject.tag = "MainCamera";
                m_activityCamera.enabled = false;
                m_activityCamera.fieldOfView = 30f;
                m_activityCamera.transform.position = new Vector3(0f, 2f, 12f);
                m_activityCamera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);

                m_ball = Make<BallActivityManager>("BallActivity");
                // The field names are built from the toy names: Ball gives m_ballPrefab, loaded
                // from Prefabs/SnuffyToys/Ball.
                foreach (string toy in new[] { "Ball", "Bone", "Treat" })
                    Set(m_ball, "m_" + toy.ToLower() + "Prefab", Resources.Load<GameObject>("Prefabs/SnuffyToys/" + toy));
                // Each chained Set acts on the component the inner call returns, so one line fills
                // several fields of m_ball.
                Set(Set(m_ball, "m_ballSpot", Point("BallSpot", m_snuffyRoom, new Vector3(0f, 0.25f, 3f))), "m_worldInteractionManager", managers.GetComponent<WorldInteractionManager>());
                Set(m_ball, "m_userBallSpot", m_userSpot = Point("UserBallSpot", m_snuffyRoom, new Vector3(1f, 0.25f, 2f)));
                Set(m_ball, "m_switchToySpot", m_switchSpot = Point("SwitchToySpot", m_snuffyRoom, new Vector3(-5f, 0.25f, -3f)));
                // The night test expects Snuffy exactly at this bed; the day test expects him
                // within 1.5 of the waiting spot.
                Set(m_ball, "m_snuffySleepTransform", m_sleepSpot = Point("SnuffyBed", m_snuffyRoom, new Vector3(-4f, 0f, -2f)));
                Set(m_ball, "m_snuffyAwakeTransform", m_waitSpot = Point("SnuffyWaits", m_snuffyRoom, new Vector3(-2f, 0f, 0f)));
                Set(Set(Set(m_ball, "m_activityEnvironment", m_snuffyRoom), "m_exitEnvironment", m_bedroom), "m_environmentManager", m_rooms);
                Set(Set(Set(m_ball, "m_character", m_miffy), "m_activityCamera", m_activityCamera), "m_pressableActivityEnder", Make<PressableObject>("Ender"));
                Set(m_ball, "m_cameraBoundsColliders", Bounds());
            });
            // One Engine.Step runs the built scene once before StartDay. Miffy is then made idle
            // and free to walk, and seven seconds of play pass before NoErrors checks the log.
            Engine.Step();
            // The day starts; the wake-up leaves Miffy idle and free to walk.
            Singleton<TimeController>.Instance.StartDay();
            m_miffy.Idle();
            m_miffy.AllowMovement(true);
            Engine.Run(7f);
            NoErrors();
        }

        /// <summary>The walls around the activity camera's view: Left/Right/Top/Bottom/Near/FarCollider under one group.</summary>
        static CameraBoundsColliders Bounds()
        {
            var bounds = Make<CameraBoundsColliders>("CameraBounds");
            var group = Make("CameraBoundsGroup");
            Set(bounds, "m_colliderGroup", group);
            // Names come from the side: Left fills m_leftCollider, while NearPlane fills
            // m_nearPlaneCollider on an object named NearCollider.
            foreach (string side in new[] { "Left", "Right", "Top", "Bottom", "NearPlane", "FarPlane" })
                Set(bounds, "m_" + char.ToLower(side[0]) + side.Substring(1) + "Collider", Make<BoxCollider>(side.Replace("Plane", "") + "Collider", group.transform));
            // The group is left inactive once built.
            group.SetActive(false);
            return bounds;
        }

        // ---- what the player does ----

        /// <summary>Miffy walks from her bedroom over the edge into Snuffy's room, as the room's edge asks, until she is in
        /// and the exit shows.</summary>
        void EnterSnuffysRoom()
        {
            // Transition reports whether the move was accepted. The wait lasts until the exit
            // shows and Miffy has stopped, for at most 30 seconds.
            Assert.True(m_rooms.Transition(Vector2.right));
            Assert.True(Engine.RunUntil(() => m_exit.gameObject.activeInHierarchy && !m_miffy.Moving, 30f));
        }

        void Exit()
        {
            // The click is raised only while the button is visible, as a player could press it
            // only then.
            Assert.True(m_exit.gameObject.activeInHierarchy);
            m_exit.onClick.Invoke();
        }

        /// <summary>The purchase succeeds (what the SDK's success callback calls); the player closes the thank-you dialog.</summary>
        static void Buy()
        {
            Singleton<IAPManager>.Instance.DoPurchaseSuccess();
            InformationDialogManager dialog = InformationDialogManager.GetInstance();
            // The dialog may stay closed, so it is closed only when active.
            if (dialog.gameObject.activeSelf) dialog.CloseDialog();
        }

        /// <summary>
        /// Screen points come from the activity camera even while it is disabled.
        /// </summary>
        Vector2 ScreenOf(Vector3 world) { return m_activityCamera.WorldToScreenPoint(world); }

        /// <summary>A finger picks the toy up, flicks it by offset (screen pixels) and lets go a few frames later.</summary>
        void Throw(GameObject toy, Vector2 offset)
        {
            // The finger lands on the toy's screen point, jumps by offset on the first of six
            // moved frames, stays there and lifts. With the camera facing -z, a positive x offset
            // heads toward world -x.
            Vector2 start = ScreenOf(toy.transform.position);
            Input.QueueTouch(start, TouchPhase.Began);
            Engine.Step();
            for (int i = 0; i < 6; i++)
            {
                Input.QueueTouch(start + offset, TouchPhase.Moved);
                Engine.Step();
            }
            Input.QueueTouch(start + offset, TouchPhase.Ended);
            Engine.Step();
        }

        /// <summary>
        /// Null once no DogBehaviour exists, which the tests use to see that Snuffy has gone.
        /// </summary>
        static DogBehaviour Snuffy { get { return Object.FindObjectOfType<DogBehaviour>(); } }

        static GameObject Toy(string name)
        {
            // Returns the first toy collider whose object's name starts with name, or null.
            return Object.FindObjectsOfType<SnuffyToyCollider>().Select(t => t.gameObject).FirstOrDefault(g => g.name.StartsWith(name));
        }

        // ---- A5 ----

        [Fact]
        public void LockedMiffyWalksInAloneAndTheExitTakesHerBack()
        {
            House();

            EnterSnuffysRoom();

            // Without a purchase no Snuffy and no ball appear, yet a clip named Snuffy is still
            // logged.
            Assert.Null(Snuffy);
            Assert.Null(Toy("Ball"));
            Assert.InRange(Vector3.Distance(m_miffy.transform.position, m_snuffyRoom.SpawnPoint.position), 0f, 0.5f);
            Assert.Contains(AudioSource.playLog, p => p.clipName == "Snuffy");

            Exit();
            // An x above 14 lies well inside the bedroom, which is centred at 20.
            Assert.True(Engine.RunUntil(() => m_miffy.transform.position.x > 14f, 20f));
            Assert.Same(m_bedroom, m_rooms.CurrentEnvirontment);
            Assert.False(m_rooms.Locked);
            Assert.False(m_exit.gameObject.activeSelf);

            // Bought at night in his room: Snuffy plays all the same, and the exit clears the toys away.
            Assert.True(Engine.RunUntil(() => !m_rooms.Transitioning, 20f));
            // Three frames with Space queued; in the night test the same three bring the period to
            // Night.
            for (int i = 0; i < 3; i++)
            {
                Input.QueueKey(KeyCode.Space);
                Engine.Step();
            }
            EnterSnuffysRoom();
            Buy();
            // The private m_startedActivity flag is polled so that Exit happens only once the
            // activity has begun.
            Assert.True(Engine.RunUntil(() => (bool)Get(m_ball, "m_startedActivity"), 20f));
            Exit();
            Assert.True(Engine.RunUntil(() => Snuffy == null && Toy("Ball") == null, 20f));
            NoErrors();
        }

        [Fact]
        public void UnlockedSnuffyRunsInFetchesEatsTheTreatAndTheEndSpendsTime()
        {
            House();
            // Serialize saves the treat, so the later check on the Inventory string in PlayerPrefs
            // can see it go.
            var inventory = Singleton<InventoryManager>.Instance;
            inventory.Add(new SnuffyToyItem { SnuffyToyType = SnuffyToyType.Treat });
            inventory.Serialize();
            EnterSnuffysRoom();

            Buy();
            DogBehaviour snuffy = Snuffy;
            // Just after the purchase, Snuffy stands more than 6 units toward -x of the waiting
            // spot, on the screen's right, and has to run in.
            Assert.True(snuffy.transform.position.x < m_waitSpot.position.x - 6f);
            Assert.True(Engine.RunUntil(() => (bool)Get(m_ball, "m_startedActivity"), 20f));
            Assert.True(Engine.RunUntil(() => Vector3.Distance(snuffy.transform.position, m_waitSpot.position) < 1.5f, 10f));

            // The treat comes first: thrown, fetched to Snuffy's spot and eaten; it leaves the saved inventory.
            Throw(Toy("Treat"), new Vector2(-150f, 100f));
            Assert.True(Engine.RunUntil(() => Toy("Treat") == null, 20f));
            Assert.Contains(snuffy.GetComponent<AudioSource>().playedClips, c => c.name == "Eating");
            Assert.Null(inventory.First<SnuffyToyItem>(t => t.SnuffyToyType == SnuffyToyType.Treat));
            // Eating the treat must also remove it from the saved inventory string.
            Assert.DoesNotContain("Treat", PlayerPrefs.GetString("Inventory"));

            // Then the ball: Snuffy fetches it to Miffy; the player throws it, Snuffy chases it and brings it back.
            GameObject ball = Toy("Ball");
            // Snuffy first brings the ball to Miffy, seen as HoldingBall turning on and then off.
            Assert.True(Engine.RunUntil(() => snuffy.HoldingBall, 20f));
            Assert.True(Engine.RunUntil(() => !snuffy.HoldingBall, 20f));
            Engine.Run(1f);
            // The resting spot after the fetch is kept; half a second after a 400-pixel flick the
            // ball must be more than 2 units from it.
            Vector3 picked = ball.transform.position;
            Throw(ball, new Vector2(400f, 150f));
            Engine.Run(0.5f);
            Assert.True(Vector3.Distance(ball.transform.position, picked) > 2f, "ball at " + ball.transform.position);
            Assert.True(Engine.RunUntil(() => snuffy.HoldingBall, 20f));
            Assert.True(snuffy.GetComponent<Animator>().triggersSet.Contains("PickBall"));
            Assert.True(Engine.RunUntil(() => !snuffy.HoldingBall, 20f));
            Engine.Run(1f);
            float toMiffy = Vector3.Distance(ball.transform.position, m_miffy.transform.position);
            // Snuffy may drop the ball by Miffy (within 2.5) or on the user's ball spot (within
            // 1).
            Assert.True(toMiffy < 2.5f || Vector3.Distance(ball.transform.position, m_userSpot.position) < 1f, "ball at " + ball.transform.position);
            Assert.Equal(1, PlayerPrefs.GetInt("SnuffyPlayCount"));

            // The end: Miffy walks back to her bedroom, Snuffy and the toys go, the activity's time is spent.
            float elapsed = (float)Get(Singleton<TimeController>.Instance, "m_elapsedPeriodTime");
            Exit();
            Assert.InRange((float)Get(Singleton<TimeController>.Instance, "m_elapsedPeriodTime") - elapsed, 119.5f, 120.5f);
            Assert.True(Engine.RunUntil(() => m_miffy.transform.position.x > 14f, 20f));
            Assert.Same(m_bedroom, m_rooms.CurrentEnvirontment);
            Assert.Null(Snuffy);
            Assert.Null(Toy("Ball"));
            // Back in the bedroom, one of the two environment tracks has played.
            Assert.Contains(AudioSource.playLog, p => p.clipName == "Environment_01" || p.clipName == "Environment_02");

            // The next day a visit left before any throw spends no time.
            Assert.True(Engine.RunUntil(() => !m_rooms.Transitioning, 20f));
            // StartDay begins the next day; entering and leaving with no throw must leave the
            // elapsed time unchanged.
            Singleton<TimeController>.Instance.StartDay();
            EnterSnuffysRoom();
            elapsed = (float)Get(Singleton<TimeController>.Instance, "m_elapsedPeriodTime");
            Exit();
            Assert.Equal(elapsed, (float)Get(Singleton<TimeController>.Instance, "m_elapsedPeriodTime"));
            NoErrors();
        }

        // ---- rules ----

        [Fact]
        public void AtNightSnuffySleepsInHisBedAndNothingIsPlayed()
        {
            House();
            // Here the purchase comes before the night falls and before Miffy goes in.
            Buy();
            for (int i = 0; i < 3; i++)
            {
                Input.QueueKey(KeyCode.Space);
                Engine.Step();
            }
            Assert.Equal(TimeController.TimePeriod.Night, Singleton<TimeController>.Instance.CurrentTimePeriod);

            EnterSnuffysRoom();
            DogBehaviour snuffy = Snuffy;
            Engine.Run(5f);
            Assert.True(snuffy.Sleeping);
            // At night Snuffy sits exactly on the bed spot, with no Run trigger and no ball.
            Assert.Equal(m_sleepSpot.position, snuffy.transform.position);
            Assert.DoesNotContain("Run", snuffy.GetComponent<Animator>().triggersSet);
            Assert.Null(Toy("Ball"));

            // A finger stroking him, refused while he sleeps, does not rouse him either.
            int idles = snuffy.GetComponent<Animator>().triggersSet.Count(t => t == "Idle");
            Vector2 dog = ScreenOf(snuffy.transform.position + Vector3.up * 0.5f);
            Input.QueueTouch(dog, TouchPhase.Began);
            Engine.Step();
            Input.QueueTouch(dog + Vector2.right * 5f, TouchPhase.Moved);
            Engine.Step();
            Input.QueueTouch(dog + Vector2.right * 5f, TouchPhase.Ended);
            Engine.Step();
            Assert.Equal(idles, snuffy.GetComponent<Animator>().triggersSet.Count(t => t == "Idle"));

            float elapsed = (float)Get(Singleton<TimeController>.Instance, "m_elapsedPeriodTime");
            Exit();
            // Leaving at night spends no period time and never writes SnuffyPlayCount.
            Assert.Equal(elapsed, (float)Get(Singleton<TimeController>.Instance, "m_elapsedPeriodTime"));
            Assert.True(Engine.RunUntil(() => m_miffy.transform.position.x > 14f, 20f));
            Assert.Same(m_bedroom, m_rooms.CurrentEnvirontment);
            Assert.Null(Snuffy);
            Assert.False(PlayerPrefs.HasKey("SnuffyPlayCount"));
            NoErrors();
        }

        [Theory]
        [InlineData(1f)]
        [InlineData(0f)]
        public void AToyHittingTheRightWallIsSwappedForTheNextAsOftenAsTheSceneSays(float probability)
        {
            House();
            // The switch probability is overwritten for each case, 1 or 0, before anything plays.
            Set(m_ball, "m_switchToyProbability", probability);
            Singleton<InventoryManager>.Instance.Add(new SnuffyToyItem { SnuffyToyType = SnuffyToyType.Bone });
            Buy();
            EnterSnuffysRoom();
            DogBehaviour snuffy = Snuffy;
            GameObject bone = Toy("Bone");

            // Flung to the screen's right it slides into the RightCollider wall of the camera's bounds.
            Throw(bone, new Vector2(900f, 100f));
            float furthest = 0f;
            // furthest keeps the lowest x the bone reaches while the test waits for Snuffy to hold
            // a toy.
            Assert.True(Engine.RunUntil(() => { furthest = Mathf.Min(furthest, bone.transform.position.x); return snuffy.HoldingBall; }, 20f));
            Assert.True(furthest < -5.5f, "the bone stopped at x " + furthest);
            if (probability == 1f)
            {
                // Swapped: the bone went to the switch spot and Snuffy fetches the next toy from there.
                Assert.True(Vector3.Distance(snuffy.transform.position, m_switchSpot.position) < 1f);
            }
            else
            {
                // With no swap, Snuffy holds the bone itself out past x -5.
                Assert.Same(bone.transform, snuffy.GetComponent<Holder>().HeldObject);
                Assert.True(snuffy.transform.position.x < -5f);
            }
            NoErrors();
        }

        [Fact]
        public void ThePlayCountRisesOnceADayAndAPlayerWithoutToysGetsTheYellowBall()
        {
            House();
            var inventory = Singleton<InventoryManager>.Instance;
            // Every Snuffy toy is removed and saved, so the activity has to supply its own ball.
            inventory.RemoveAll<SnuffyToyItem>(t => true);
            inventory.Serialize();
            Buy();

            // Two visits on each of two days. After every visit the count equals the day number,
            // so a second visit on the same day adds nothing.
            for (int day = 1; day <= 2; day++)
            {
                for (int visit = 0; visit < 2; visit++)
                {
                    EnterSnuffysRoom();
                    Assert.Equal("YELLOW_Resx", Toy("Ball").GetComponent<MeshRenderer>().sharedMaterial.name);
                    // Miffy throws on her own; Snuffy fetches.
                    Assert.True(Engine.RunUntil(() => Snuffy.HoldingBall, 30f));
                    Assert.Equal(day, PlayerPrefs.GetInt("SnuffyPlayCount"));
                    Exit();
                    // Miffy must be back in the bedroom and the transition finished, plus two
                    // seconds, before the next visit starts.
                    Assert.True(Engine.RunUntil(() => m_miffy.transform.position.x > 14f && !m_rooms.Transitioning, 20f));
                    Engine.Run(2f);
                }
                Singleton<TimeController>.Instance.StartDay();
            }
            NoErrors();
        }
    }
}
