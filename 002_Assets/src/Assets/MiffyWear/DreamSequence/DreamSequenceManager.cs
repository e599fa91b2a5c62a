/*
 * Runs a side-scrolling dream activity: a character flies right at a speed built from several
 * multipliers, rising or sinking toward the pointer while touched, and the camera follows with
 * extra lag and depth. Invoke chains and one coroutine keep spawning pooled clouds, background
 * stars and collectable stars ahead of the character. Stars it touches join a two-row trail. At
 * ten stars the trail closes into a ring that collapses into a shooting star, which briefly spawns
 * more stars and raises the speed bonus. After maxShootingStars shooting stars, EndDream sends the
 * character down, records analytics and loads the home scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DreamSequenceManager : MonoBehaviour
{
    // Door button.
    [SerializeField]
    GameObject buttonCancel;

    // Transform to control the path the character takes.
    public Transform characterPivot;

    // Animator that controls character movement.
    public Animator characterAnimator;

    // Pressable component that enables the character to be pet.
    public PressableObject characterPressable;

    // Position determining max vertical movement.
    public Transform maxFloatPosition;

    // Position determining min vertical movement.
    public Transform minFloatPosition;

    // Camera.
    public Camera activityCamera;

    // Offset from object to camera.
    public Vector3 cameraOffset;

    // CharacterExpressions script for updating character expressions.
    public CharacterExpressions characterExpressions;

    // Star prefabs.
    public GameObject[] starPrefabs;

    // Cloud prefabs.
    public GameObject[] cloudPrefabs;

    // Cloud trail prefabs.
    public GameObject[] cloudTrailPrefabs;

    // Smol cloud
    public GameObject cloudEffectPrefab;

    /// <summary>
    /// Clouds already in the scene; Start gives each the same tap bounce as spawned clouds, so each
    /// needs a DreamStar component.
    /// </summary>
    public GameObject[] StaticCloudGroup;

    private ObjectPool smallCloudEffectPool;

    // Star pools.
    private List<ObjectPool> starPools = new List<ObjectPool>();

    // Cloud pools
    private List<ObjectPool> cloudPools = new List<ObjectPool>();

    private List<ObjectPool> cloudTrailPools = new List<ObjectPool>();

    // Shooting star prefab to spawn at intervals.
    public GameObject shootingStarPrefab;

    // Transform that acts as a root object for stars while in trail formation.
    public Transform starGroup;

    // Transform that acts as a root object for clouds.
    public Transform cloudGroup;

    // Reference to the instantiated shooting star.
    private Transform shootingStar;

    /// <summary>
    /// True between a press and its release; it gates vertical steering and multiplies horizontal
    /// speed and star easing by 1.6 and 1.5.
    /// </summary>
    private bool touching;

    /// <summary>
    /// Order matters: LateUpdate makes each entry follow the entry two places before it, so the
    /// list defines the trail's two rows.
    /// </summary>
    public List<Transform> collectedStars = new List<Transform>();

    public Transform starGroupPivot;

    /// <summary>
    /// characterTrigger collects stars on contact; lookAtTrigger only turns the head toward stars
    /// or characters entering it.
    /// </summary>
    public TriggerEvent characterTrigger, lookAtTrigger;

    private LookAtOverride headLookAt;

    /// <summary>
    /// Counts every collectable star spawned, by InstantiateStar and by ShootingStarSpawn's plain
    /// stars, so every tenth of them across both gets the special colour.
    /// </summary>
    private int starSpawns;

    /// <summary>
    /// Stars spawned around the current shooting star; at 4 the shooting star is destroyed, and
    /// SpawnShootingStar resets it to 0.
    /// </summary>
    private int shootingStarSpawns;

    /// <summary>
    /// Set each frame when the character is within 0.2 units of the lowest float height;
    /// CloudTrailCoroutine reads it to emit puffs.
    /// </summary>
    private bool characterBetweenClouds;

    // Float speed.
    public float floatSpeed = 5f;

    // Move speed.
    public float moveSpeed = 3f;

    // Bonus speed that comes with stacking sets of 10 stacked stars together. Increases move speed by 1x.
    public float bonusMoveSpeed = 1f;

    // Bonus speed add at each stage.
    public float bonusMoveSpeedIncrement = 0.2f;

    // Bonus speed limit.
    public float bonusMoveSpeedLimit = 2f;

    // Speed scaling factor. Acts as a way to fake prop acceleration (moving pivots).. 
    public float speedFactor = 1f;

    public float shootingStarBounceFrequency = 2f;

    public float shootingStarBounceRange = 2f;

    // Easing value for movement.
    public float easing = 3f;

    // Easing value for collected stars following the character.
    public float starEasing = 3f;

    // Move speed at the start, used as the range for the camera lag.
    private float startingMoveSpeed = 3f;

    // Current movement velocity.
    private Vector3 movementValue;

    // Color given to spawned stars.
    public Color starColor;

    // Colors applied to special stars and the trail.
    public Color[] specialStarColor;

    public Color backgroundStarColor;
    public Color backgroundStarColor2;

    /// <summary>
    /// Collected stars whose colour matched the current special colour; ShootingStar spends 10 of
    /// them to make a special shooting star.
    /// </summary>
    private int specialStarsCollected;

    /// <summary>
    /// Incremented once per shooting star; compared with maxShootingStars both to allow the circle
    /// formation and to end the dream.
    /// </summary>
    private int totalShootingStars;

    /// <summary>
    /// Index into specialStarColor, re-rolled each shooting star, so the special colour of newly
    /// spawned stars changes with it.
    /// </summary>
    private int shootingStarColorIndex;

    public enum StarFormation { Trail, Circle};

    // Current star formation.
    public StarFormation starFormation;

    // SFX
    public AudioClip[] starSFX;
    public AudioClip specialStarSFX;
    public AudioClip specialStarRevealedSFX;
    public AudioClip starCircleSFX;
    public AudioClip shootingStarSFX;
    public AudioClip[] cloudSFX;
    public AudioClip[] miffyHighSpeedVO;

    public CharacterBehaviourAudioClips miffyClips;

    public AudioSource characterAudioSource;

    // Intro and loop
    public AudioSource musicIntro, musicLoop;

    /// <summary>
    /// Layer numbers looked up once in Start; background stars go on the sky layer and collectable
    /// stars on the stars layer.
    /// </summary>
    private int skyLayer;

    private int starsLayer;

    // Pointer's world position used to calculate the target position of the character.
    private Vector3 pointerPosition = new Vector3(0, Screen.height / 2f);

    /// <summary>
    /// Star and shooting star counts keyed "Special" and "Default", sent to analytics when the
    /// activity ends or is exited.
    /// </summary>
    private AnalyticsManager.DreamPayload analyticsPayload = new AnalyticsManager.DreamPayload();

    private int maxShootingStars = 5;

    // Reward character prefabs.
    public GameObject[] rewardCharacterPrefabs;

    private int currentRewardCharacter;

    /// <summary>
    /// Radius of the ring stars form at ten collected; the collapse first pushes them out to 1.2
    /// times this.
    /// </summary>
    public float circleFormationRadius = 3f;

    /// <summary>
    /// The pivot's inspector rotation, saved in Start so the ring can ease back to it after
    /// spinning at 180 degrees per axis.
    /// </summary>
    private Vector3 circleFormationAutoRotateAngles;

    /// <summary>
    /// Once true, LateUpdate stops moving the character, the head stops tracking, and EndDream
    /// ignores further calls.
    /// </summary>
    private bool endTransition;

    /// <summary>
    /// Three cloud lanes: index i pairs depth cloudDepths[i] with height offset cloudHeights[i]
    /// below the lowest float position.
    /// </summary>
    private float[] cloudDepths = new float[] { -10, 15, 40 };
    private float[] cloudHeights = new float[] { -0.5f, -5, -8 };

    /// <summary>
    /// Per-lane depth nudge that grows by CloudDepthOffset per cloud, so successive clouds in one
    /// lane sit at slightly different depths.
    /// </summary>
    private float[] cloudDepthOffsets = new float[] { 0, 0, 0 };

    private const float CloudDepthOffset = 0.4f;

    /// <summary>
    /// Clouds mid-bounce; a tap on one already in the set is ignored until its bounce ends.
    /// </summary>
    private HashSet<GameObject> tappedClouds = new HashSet<GameObject>();

    // SFX sources that are cycled.
    public AudioSource[] sfxSources;

    // Current SFX source.
    private int currentSfxSource;

    /// <summary>
    /// Pools and layer numbers are set up before any spawning, since the spawn methods use both
    /// straight away.
    /// </summary>
    private void Start()
    {
        skyLayer = LayerMask.NameToLayer("Sky");
        starsLayer = LayerMask.NameToLayer("Stars");

        // Set up input event handling.
        InputHandler.GetInstance().OnPressed += HandleInputPressed;
        InputHandler.GetInstance().OnReleased += HandleInputReleased;
        InputHandler.GetInstance().OnHold += HandleInputHold;
        InputHandler.GetInstance().OnDragged += HandleInputDrag;

        // One pool per prefab; the spawn code keeps the random prefab index so a timed-out object
        // goes back to the pool it came from.
        for (var i = 0; i < cloudPrefabs.Length; i++)
        {
            var pool = new ObjectPool(cloudPrefabs[i]);
            cloudPools.Add(pool);
        }

        for (var i = 0; i < cloudTrailPrefabs.Length; i++)
        {
            var pool = new ObjectPool(cloudTrailPrefabs[i]);
            cloudTrailPools.Add(pool);
        }

        // Create a star pool for each star prefab.
        for (var i = 0; i < starPrefabs.Length; i++)
        {
            var pool = new ObjectPool(starPrefabs[i]);
            starPools.Add(pool);
        }

        for (var i = 0; i < StaticCloudGroup.Length; i++)
        {
            var cloud = StaticCloudGroup[i];

            cloud.GetComponent<DreamStar>().SetPressAction(() =>
            {
                TappedCloud(cloud);
            });
        }

        // Pool for the small cloud effect prefab.
        smallCloudEffectPool = new ObjectPool(cloudEffectPrefab);

        // Set character to default expression.
        characterExpressions.SetExpression(0, CharacterExpressions.Expressions.PokerFace, 1,
            CharacterExpressions.Expressions.PokerFace);

        // Starts the bottom cloud chain; each call schedules the next one itself.
        InstantiateBottomClouds();

        // Seeds background stars across the screen width at fractions 0.2 to 0.9, so the sky is
        // filled at start instead of only from the right edge.
        InstantiateBackgroundStar(0.2f);
        InstantiateBackgroundStar(0.3f);
        InstantiateBackgroundStar(0.5f);
        InstantiateBackgroundStar(0.6f);
        InstantiateBackgroundStar(0.7f);
        InstantiateBackgroundStar(0.8f);
        InstantiateBackgroundStar(0.9f);

        // Spawn first sets of stars.
        CancelInvoke(nameof(InstantiateBackgroundStar));
        // The CancelInvoke above drops the seven 1.2 second repeats the seeding calls queued, so
        // only this call's single repeat chain stays, spawning at 1.1 of screen width.
        InstantiateBackgroundStar();

        // Captured before any bonus is applied; LateUpdate measures camera lag against it.
        startingMoveSpeed = moveSpeed;

        // Starts the collectable star chain; headLookAt is found after this but is only used by
        // later trigger callbacks.
        InstantiateStar();

        headLookAt = characterPivot.GetComponentInChildren<LookAtOverride>();

        characterTrigger.OnTriggerEnterEvent += CollectStar;
        lookAtTrigger.OnTriggerEnterEvent += LookAtStar;

        // Setup star circle formation.
        circleFormationAutoRotateAngles = starGroupPivot.GetComponent<AutoRotate>().angles;

        // Starts the intro clip, queues the loop after it and fades the volume in.
        PlaySong();

        // Allows world interaction input, which stays on for the rest of the activity.
        WorldInteractionManager.GetInstance().SuspendInput = false;

        // Runs for the component's lifetime; EndDream's CancelInvoke does not stop it.
        StartCoroutine(CloudTrailCoroutine());

        characterPressable.OnPressed += HandleCharacterPressed;

        Singleton<AnalyticsManager>.Instance.DreamStartActivity();

        // The exit button appears two seconds after start.
        Invoke(nameof(EnableCancelButton), 2);
    }

    // Door BG button.

    private void EnableCancelButton()
    {
        buttonCancel.SetActive(true);
    }

    // Gets a world position where the character is at based on the screen position.
    private Vector3 GetWorldPointerPosition(Vector2 pointerPosition)
    {
        // Uses the camera-to-character distance as depth, so the returned point lies at roughly
        // the character's depth and can be compared with its y.
        var depth = Vector3.Distance(activityCamera.transform.position, characterPivot.position);

        return GetWorldPointerPosition(pointerPosition, depth);
    }

    // World position from screen position at a specific depth (based on camera).
    private Vector3 GetWorldPointerPosition(Vector2 pointerPosition, float depth)
    {
        Vector3 worldPointerPosition = new Vector3(pointerPosition.x, pointerPosition.y, depth);

        // The z of the input is the distance in front of the camera, not a world z.
        return activityCamera.ScreenToWorldPoint(worldPointerPosition);
    }

    // Get the side speed based on the move speed and bonus multiplier.
    private float GetMoveSpeed()
    {
        // Product of all speed terms. Example: moveSpeed 3, bonus 1.2, speedFactor 1, touching
        // gives 3 * 1.2 * 1 * 1.6 = 5.76 units per second.
        return moveSpeed * bonusMoveSpeed * speedFactor * (touching ? 1.6f : 1);
    }

    // Float speed multiplied by the speed factor.
    private float GetFloatSpeed()
    {
        return floatSpeed * speedFactor;
    }

    /// <summary>
    /// Head tracking is skipped during the boost (speedFactor above 1) and once the end transition
    /// has started.
    /// </summary>
    private void LookAtStar(Collider other)
    {
        if (speedFactor > 1 || endTransition)
        {
            return;
        }

        if (other.gameObject.tag == "Star" || other.gameObject.tag == "Character")
        {
            headLookAt.LookAt(other.transform);
        }
    }

    // Camera's depth, makes the camera pull back as more stars are collected and speed increases.
    private float CameraExtraDepth()
    {
        // Each collected star pulls the camera 1.5 units back, and the boost adds a share of the
        // offset. Example: 4 stars, speedFactor 3, cameraOffset.z -10 gives -6 + -10 * 0.5 = -11.
        return -(collectedStars.Count * 1.5f) + (cameraOffset.z * ((speedFactor - 1f) * 0.25f));
    }

    // LateUpdate: do some last minute calculations.
    public float cameraMaximumLag = 2f;

    /// <summary>
    /// Order within the frame: vertical steering, horizontal speed, move, then camera, trail stars
    /// and shooting star, so the followers use this frame's character position.
    /// </summary>
    private void LateUpdate()
    {
        // Taken before the character moves this frame; used below to speed up the camera when the
        // character is far from the screen's middle.
        var characterScreenPosition = activityCamera.WorldToScreenPoint(characterPivot.position);
        var touchVertical = false;

        // Steering only happens while touching; the 0.2 unit dead zone stops the character
        // jittering when the pointer is level with it.
        if (touching)
        {
            if (pointerPosition.y > characterPivot.position.y + 0.2f)
            {
                // Climbing stops just above the top bound (0.1 margin); once there, the
                // not-vertical branch eases vertical speed back to zero.
                if (characterPivot.position.y < maxFloatPosition.position.y + 0.1f)
                {
                    movementValue.y = Mathf.Lerp(movementValue.y, GetFloatSpeed(), Time.deltaTime * easing);
                    characterPivot.rotation = Quaternion.Lerp(characterPivot.rotation,
                        Quaternion.Euler(-10, 90, 10), Time.deltaTime * 3f);
                    touchVertical = true;
                }
            }
            else if (pointerPosition.y < characterPivot.position.y - 0.2f)
            {
                // Sinking stops at the bottom bound, with no margin below it.
                if (characterPivot.position.y > minFloatPosition.position.y)
                {
                    movementValue.y = Mathf.Lerp(movementValue.y, -GetFloatSpeed(), Time.deltaTime * easing);
                    characterPivot.rotation = Quaternion.Lerp(characterPivot.rotation,
                        Quaternion.Euler(10f, 90, -10f), Time.deltaTime * 3f);
                    touchVertical = true;
                }
            }
        }

        // The cloud trail band is the lowest 0.2 units above the bottom bound.
        if (characterPivot.position.y < minFloatPosition.position.y + 0.2f)
        {
            characterBetweenClouds = true;
        }
        else
        {
            characterBetweenClouds = false;
        }

        // With no steering this frame, vertical speed and tilt ease back toward level flight.
        if (!touchVertical)
        {
            movementValue.y = Mathf.Lerp(movementValue.y, 0, Time.deltaTime * easing);
            characterPivot.rotation = Quaternion.Lerp(characterPivot.rotation,
                Quaternion.Euler(0, 90, 0), Time.deltaTime * 3f);
        }

        // Horizontal speed is set outright each frame, not eased; only vertical speed is smoothed.
        movementValue.x = GetMoveSpeed();

        // During the end transition a tween moves the character instead, so this translate is
        // skipped to avoid fighting it.
        if (!endTransition)
        {
            characterPivot.Translate(movementValue * Time.deltaTime, Space.World);
        }

        // Camera target: character plus offset, then lag, height compensation and extra depth are
        // added.
        var cameraPosition = characterPivot.position + cameraOffset;

        // Move the camera forward based on a lerp between speed and startingMoveSpeed (startingMoveSpeed being the entire range).
        cameraPosition.x += Mathf.Clamp01((moveSpeed * speedFactor) / startingMoveSpeed - 1f) * cameraMaximumLag;

        // Half the float band height; added to the bottom bound below it gives the band's midpoint
        // for the shooting star.
        var middleFloat = (maxFloatPosition.position.y - minFloatPosition.position.y) * 0.5f;

        // Moves the camera against the character's height in the band. Example: band 10 units
        // high, character at top gives (1 - 0.5) * -4 + 1 = -1, at the bottom 3, in the middle 1.
        var up = (((characterPivot.position.y - minFloatPosition.position.y)
                   / (maxFloatPosition.position.y - minFloatPosition.position.y)) - 0.5f) *
                 ((maxFloatPosition.position.y - minFloatPosition.position.y) * -0.4f) + 1;

        cameraPosition.y += up;

        cameraPosition.z += CameraExtraDepth();

        // Signed fraction of screen height between the character and the screen centre, for
        // example 0.25 when the character is a quarter screen below it.
        var dif = (Screen.height / 2f - characterScreenPosition.y) / Screen.height;

        var t = activityCamera.transform;

        // Depth is eased separately at a fixed rate of 8 so pull-back stays smooth whatever the
        // positional easing below.
        cameraPosition.z = Mathf.Lerp(t.position.z, cameraPosition.z, Time.deltaTime * 8);

        // Catches up faster the further the character is from the screen centre and the higher the
        // bonus: dif 0.25 and bonus 1 gives rate 6.25.
        t.position = Vector3.Lerp(t.position, cameraPosition, Time.deltaTime * ((1f + Mathf.Abs(dif)) * 5f) * bonusMoveSpeed);

        // Make each of the collected stars follow behind the character using fancy lerps
        for (var i = 0; i < collectedStars.Count; i++)
        {
            // Even indices make the upper row and odd indices the lower row, one unit lower.
            if (i % 2 == 0)
            {
                // The first star of each row follows a point behind the pivot.
                if (i - 2 < 0)
                {
                    var startingPosition = starGroupPivot.transform.position + new Vector3(-1.25f, 0f, -0.5f);
                    collectedStars[i].position = Vector3.Lerp(collectedStars[i].position, startingPosition,
                    Time.deltaTime * (touching ? starEasing * 1.5f : starEasing) * bonusMoveSpeed);
                }
                else
                {
                    // Later stars follow the star two places ahead, 0.1 units further left, so
                    // each row trails in a chain.
                    var position = collectedStars[i - 2].position + new Vector3(-0.1f, 0, 0);
                    collectedStars[i].position = Vector3.Lerp(collectedStars[i].position, position,
                    Time.deltaTime * (touching ? starEasing * 1.5f : starEasing) * bonusMoveSpeed);
                }
            }
            else
            {
                if (i - 2 < 0)
                {
                    var startingPosition = starGroupPivot.transform.position + new Vector3(-1.25f, -1f, -0.5f);
                    collectedStars[i].position = Vector3.Lerp(collectedStars[i].position, startingPosition,
                    Time.deltaTime * (touching ? starEasing * 1.5f : starEasing) * bonusMoveSpeed);
                }
                else
                {
                    var position = collectedStars[i - 2].position + new Vector3(-0.1f, 0, 0);
                    collectedStars[i].position = Vector3.Lerp(collectedStars[i].position, position,
                    Time.deltaTime * (touching ? starEasing * 1.5f : starEasing) * bonusMoveSpeed);
                }
            }
        }

        // Oscillate the shooting star up and down on y position.
        Vector3 shootingStarTargetPosition = characterPivot.position;
        // Point at 90% of screen width and mid height, at the character's depth; its x gives the
        // shooting star's forward position.
        Vector3 shootingStarLookAtPos = GetWorldPointerPosition(new Vector2(Screen.width * 0.9f, Screen.height * 0.5f));

        // Bobs around the float band's midpoint with the frequency and range re-rolled per
        // shooting star.
        shootingStarTargetPosition.y = minFloatPosition.position.y + middleFloat + Mathf.Sin(Time.time * shootingStarBounceFrequency) * shootingStarBounceRange;
        // The shooting star stays 8 units further right until the boost passes speedFactor 2, then
        // comes level with the 90% mark.
        shootingStarTargetPosition.x = shootingStarLookAtPos.x + (speedFactor > 2f ? 0 : 8f);
        // Fixed depth, independent of the character.
        shootingStarTargetPosition.z = 1.5f;

        Debug.DrawLine(shootingStarTargetPosition, shootingStarTargetPosition + (Vector3.up * 10));

        // Null both before the first shooting star and after ShootingStarSpawn destroys it, since
        // Unity's null check covers destroyed objects.
        if (shootingStar != null)
        {
            shootingStar.LookAt(shootingStarTargetPosition);
            shootingStar.position = Vector3.Lerp(shootingStar.position, shootingStarTargetPosition, Time.deltaTime * 8);
        }

        // Pressing Space ends the dream at once.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            EndDream();
        }
    }

    /// <summary>
    /// Spawns one pooled cloud below the float band off the right edge, then schedules itself
    /// again.
    /// </summary>
    private void InstantiateBottomClouds()
    {
        // Picks one of the three lanes; depth, height offset and depth nudge all use this index.
        var randomDepth = Random.Range(0, cloudDepths.Length);

        var randomCloud = Random.Range(0, cloudPrefabs.Length);

        var cloud = cloudPools[randomCloud].Acquire();
        cloud.transform.parent = cloudGroup;
        cloud.SetActive(true);

        // 1.5 screen widths puts the cloud past the right edge; the screen y is replaced right
        // below.
        var cloudPosition = GetWorldPointerPosition(new Vector2(Screen.width * 1.5f, 0));
        cloudPosition.y = minFloatPosition.position.y + cloudHeights[randomDepth] + Random.Range(-1f, 0.25f);
        // The lane's nudge grows before use. Example: a fresh lane gets 0.4, then 0.8 and so on;
        // after 3.2 it resets, so the next cloud there gets 0.4 again.
        cloudPosition.z = cloudDepths[randomDepth] + (cloudDepthOffsets[randomDepth] += CloudDepthOffset);

        if (cloudDepthOffsets[randomDepth] > 3f)
        {
            cloudDepthOffsets[randomDepth] = 0;
        }

        cloud.transform.position = cloudPosition;
        cloud.transform.localScale = new Vector3(1, 1, 1) * Random.Range(0.75f, 1f);
        // On timeout the cloud is hidden and returned to the pool picked above.
        cloud.GetComponent<TimerEvent>().OnTimeUp += () =>
        {
            cloud.SetActive(false);
            cloudPools[randomCloud].Release(cloud);
        };

        cloud.GetComponent<DreamStar>().SetPressAction(() =>
        {
            TappedCloud(cloud);
        });

        cloud.name = "Bottom Cloud";

        // While a shooting star exists clouds come every 0.1 to 0.5 seconds, otherwise every 0.5
        // to 1 second.
        if (shootingStar != null)
        {
            Invoke(nameof(InstantiateBottomClouds), Random.Range(0.1f, 0.5f));
        }
        else
        {
            Invoke(nameof(InstantiateBottomClouds), Random.Range(0.5f, 1f));
        }
    }

    /// <summary>
    /// Emits a cloud puff every 0.6 to 1.6 seconds while the character is within the cloud band.
    /// </summary>
    private IEnumerator CloudTrailCoroutine()
    {
        while (true)
        {
            if (characterBetweenClouds == true)
            {
                CloudTrail();
            }

            yield return new WaitForSeconds(Random.Range(0.6f, 1.6f));
        }
    }

    /// <summary>
    /// A puff appears just behind and at or below the character, grows from zero to 0.3 scale and
    /// drifts 1 to 2 units up over 3 seconds.
    /// </summary>
    private void CloudTrail()
    {
        var random = Random.Range(0, cloudTrailPools.Count);
        var trail = cloudTrailPools[random].Acquire();
        var trailTransform = trail.transform;
        trailTransform.position = characterPivot.position + new Vector3(-1f, Random.Range(0f, -1f), 1);
        trail.SetActive(true);
        // Zero scale before the tween so the puff grows in instead of popping at its pooled size.
        trailTransform.localScale = Vector3.zero;
        trailTransform.PlayTweenLocalScale(Vector3.one * 0.3f, Random.Range(0.6f, 2f), Tweens.EasingMode.outQuad);

        trail.GetComponent<TimerEvent>().OnTimeUp += () =>
        {
            trail.SetActive(false);
            cloudTrailPools[random].Release(trail);
        };

        trailTransform.PlayTweenPosition(trailTransform.position + new Vector3(0, Random.Range(1f, 2f), 0), 3f, Tweens.EasingMode.outQuad);
    }

    // Instantiate another star, called by an invoke
    private void InstantiateStar()
    {
        // Spawns just past the right edge (1.15 screen width) at the depth of the z = 0 plane,
        // then z is forced to 0 so the star lies in the character's flight plane.
        var position = GetWorldPointerPosition(new Vector2(Screen.width * 1.15f, Screen.height * 0.5f), -cameraOffset.z - CameraExtraDepth() - 1.5f);
        position.z = 0;

        var range = maxFloatPosition.position.y - minFloatPosition.position.y;

        // Kept between 15% and 85% of the float band so each star can be reached by steering.
        position.y = minFloatPosition.position.y + range * Random.Range(0.15f, 0.85f);

        var randomStar = Random.Range(0, starPrefabs.Length);

        var star = starPools[randomStar].Acquire().transform;
        star.parent = starGroup;
        star.gameObject.layer = starsLayer;
        star.gameObject.SetActive(true);
        star.position = position;
        star.localScale = Vector3.one;
        star.GetComponent<Collider>().enabled = true;
        // A random spin of up to 40 degrees per second either way; the tap handlers keep its sign.
        star.GetComponentInChildren<AutoRotate>().angles = new Vector3(0, 0, Random.Range(-40f, 40f));
        // On timeout the star is hidden, reparented and returned to the pool it was taken from.
        star.GetComponent<TimerEvent>().OnTimeUp += () =>
        {
            star.gameObject.SetActive(false);
            star.parent = starGroup;
            starPools[randomStar].Release(star.gameObject);
        };

        star.GetComponent<DreamStar>().SetPressAction(() =>
        {
            TappedStar(star);
        });

        // Every tenth star will become special.
        starSpawns++;

        // Example: the 10th, 20th and 30th spawns are special. The counter is shared with
        // ShootingStarSpawn.
        var special = starSpawns % 10 == 0;

        // The assignment in this branch replaces the one made above, so special stars respond with
        // TappedSpecialStar.
        if (special)
        {
            star.GetComponent<DreamStar>().SetPressAction(() =>
            {
                TappedSpecialStar(star);
            });
        }
        else
        {
            star.GetComponent<DreamStar>().SetPressAction(() =>
            {
                TappedStar(star);
            });
        }

        // Set star colors.
        Renderer[] renderers = star.GetComponentsInChildren<Renderer>();

        // Special stars take the current special colour; CollectStar later recognises them only by
        // comparing this colour.
        for (var i = 0; i < renderers.Length; i++)
        {
            if (special)
            {
                renderers[i].material.color = specialStarColor[shootingStarColorIndex];
            }
            else
            {
                renderers[i].material.color = starColor;
            }
        }

        // We dont need to check star pool sizes and instantiate more stars.
        Invoke(nameof(InstantiateStar), Random.Range(2, 6f));
    }

    // No args version... just calls the float variant.
    private void InstantiateBackgroundStar()
    {
        // 1.1 places repeating background stars just off the right edge.
        InstantiateBackgroundStar(1.1f);
    }

    // Instantiates a background star at a horizontal screen position.
    private void InstantiateBackgroundStar(float xPosition)
    {
        // 75% of background stars are far ones: 130 instead of 80 units beyond the star plane,
        // smaller scale and backgroundStarColor2.
        var frontOf75 = Random.Range(0, 100f) < 75;
        var position = GetWorldPointerPosition(new Vector2(Screen.width * xPosition, Random.Range(0f, Screen.height)), -cameraOffset.z - CameraExtraDepth() + (frontOf75 ? 130f : 80f));

        var randomStar = Random.Range(0, starPrefabs.Length);
        var star = starPools[randomStar].Acquire().transform;
        star.parent = starGroup;
        star.gameObject.SetActive(true);
        // The sky layer sets them apart from collectable stars on the stars layer.
        star.gameObject.layer = skyLayer;
        star.position = position;
        star.localScale = frontOf75 ? new Vector3(0.6f, 0.6f, 0.6f) : new Vector3(0.85f, 0.85f, 0.85f);
        star.GetComponent<Collider>().enabled = true;
        star.GetComponentInChildren<AutoRotate>().angles = new Vector3(0, 0, Random.Range(-20f, 20f));
        // Same pool return as collectable stars, so background and collectable stars share pools.
        star.GetComponent<TimerEvent>().OnTimeUp += () =>
        {
            star.gameObject.SetActive(false);
            star.parent = starGroup;
            starPools[randomStar].Release(star.gameObject);
        };
        Renderer[] renderers = star.GetComponentsInChildren<Renderer>();

        for (var i = 0; i < renderers.Length; i++)
        {
            renderers[i].material.color = frontOf75 ? backgroundStarColor2 : backgroundStarColor;
        }

        // We don't need to check star pool sizes and instantiate more stars.
        Invoke(nameof(InstantiateBackgroundStar), 1.2f);
    }

    // Check if the collider was a star and add it to the stars list.
    private void CollectStar(Collider collider)
    {
        // Ignores anything not tagged Star, and all stars while the ring formation runs, since its
        // stars are then being tweened.
        if (starFormation == StarFormation.Circle || collider.gameObject.tag != "Star")
        {
            return;
        }

        var star = collider.transform;

        // Triggers can fire again for a star already in the trail; this keeps each star in the
        // list once.
        if (collectedStars.Contains(star))
        {
            return;
        }

        var special = false;

        // Check if the star is the same colour as a shooting star which determines if
        // it should count towards the special counter.

        var r = collider.GetComponentInChildren<Renderer>();
        if (r != null)
        {
            // Special only if the colour equals the current special colour; stars coloured before
            // the index was re-rolled count as plain.
            if (r.material.color == specialStarColor[shootingStarColorIndex])
            {
                specialStarsCollected += 1;
                special = true;
            }
        }

        // Special stars play the reveal spin; plain ones play the tap feedback, whose clip index
        // is the count before this star is added.
        if (special)
        {
            CollectedSpecialStar(star);
            analyticsPayload.Stars["Special"]++;
        }
        else
        {
            TappedStar(star);
            analyticsPayload.Stars["Default"]++;
        }

        // Cancels the pending timeout, so a collected star is not hidden and pooled while in the
        // trail.
        collider.gameObject.GetComponent<TimerEvent>().CancelInvoke();
        collectedStars.Add(star);

        // Reaching exactly ten stars forms the ring, but only while shooting stars remain;
        // afterwards the trail keeps growing.
        if (collectedStars.Count == 10 && totalShootingStars < maxShootingStars)
        {
            // Star formation changeover, from start to circle.
            CircleFormation();
        }
        else
        {
            // Fixes the star's trail position, equal to the count TappedStar used a moment
            // earlier, so later taps replay the same clip.
            var index = collectedStars.Count - 1;

            if (special)
            {
                star.GetComponent<DreamStar>().SetPressAction(() =>
                {
                    TappedSpecialStar(star);
                });
            }
            else
            {
                star.GetComponent<DreamStar>().SetPressAction(() =>
                {
                    TappedStar(star, index);
                });
            }
        }
    }

    // Instantiates a star and causes it to follow the shooting star.
    private void ShootingStarSpawn()
    {
        // Stops the chain when there is no shooting star, for example after it was destroyed.
        if (shootingStar == null)
        {
            return;
        }

        var position = shootingStar.position;

        var randomStar = Random.Range(0, starPrefabs.Length);
        // Instantiated rather than taken from a pool, but handed to the pool of its prefab on
        // timeout.
        var star = Instantiate(starPrefabs[randomStar]).transform;
        star.parent = starGroup;
        star.gameObject.SetActive(true);
        star.gameObject.layer = starsLayer;
        star.position = position;
        star.localScale = Vector3.one;
        star.GetComponentInChildren<AutoRotate>().angles = new Vector3(0, 0, Random.Range(-40f, 40f));
        star.GetComponent<Collider>().enabled = true;

        // Color the star according to any special colors/ stars in the shooting star.
        var special = false;

        // The colour of the shooting star's first renderer; any value other than starColor marks
        // it special.
        var c = shootingStar.GetComponentInChildren<Renderer>().material.color;

        // Example: a special shooting star has specialStarColor[shootingStarColorIndex], so all
        // its stars take that colour.
        if (c != starColor)
        {
            special = true;
        }

        if (special)
        {
            star.GetComponent<DreamStar>().SetPressAction(() =>
            {
                TappedSpecialStar(star);
            });
        }
        else
        {
            star.GetComponent<DreamStar>().SetPressAction(() =>
            {
                TappedStar(star);
            });
        }

        Renderer[] renderers = star.GetComponentsInChildren<Renderer>();

        for (var i = 0; i < renderers.Length; i++)
        {
            if (special)
            {
                renderers[i].material.color = c;
            }
            else
            {
                // Every tenth star will become special.
                starSpawns++;

                // For plain shooting stars the shared counter moves inside the renderer loop, so a
                // star's renderers are each checked against the every-tenth rule.
                if (starSpawns % 10 == 0)
                {
                    renderers[i].material.color = specialStarColor[shootingStarColorIndex];
                }
                else
                {
                    renderers[i].material.color = starColor;
                }
            }
        }

        // Set a timeout for the star.
        star.GetComponent<TimerEvent>().OnTimeUp += () =>
        {
            star.gameObject.SetActive(false);
            star.parent = starGroup;
            starPools[randomStar].Release(star.gameObject);
            Debug.Log("Shooting Starling Timed Up " + star);
        };

        // Stop spawning after a while
        shootingStarSpawns++;

        // First call comes 2 seconds after ShootingStar; at the fourth the shooting star is
        // destroyed, otherwise the next comes 1 to 2 seconds later.
        if (shootingStarSpawns == 4)
        {
            Destroy(shootingStar.gameObject);
        }
        else
        {
            Invoke(nameof(ShootingStarSpawn), Random.Range(1f, 2f));
        }
    }

    /// <summary>
    /// Collapses the ring into its centre, launches the next shooting star and runs the speed
    /// boost. Expects the stars listed by CircleFormationRoutine.
    /// </summary>
    private void SpawnShootingStar(List<Transform> stars)
    {
        for (var i = 0; i < stars.Count; i++)
        {
            var star = stars[i];
            // Stars move under the pivot so the local-position tweens below are relative to the
            // ring centre.
            star.parent = starGroupPivot;
            star.StopTweens();

            // Pushes each star out to 1.2 times the ring radius at its own angle, for example i =
            // 4 of 10 at -180 degrees.
            star.PlayTweenLocalPosition(Quaternion.Euler(-360f * ((i + 1f) / stars.Count), 0f, 0f) *
                Vector3.up * circleFormationRadius * 1.2f,
            0, 0.5f, Tweens.EasingMode.outQuad);

            // Shrinks and pulls each star to the centre, both starting after 0.5 seconds, then
            // returns it to a star pool picked at random.
            star.PlayTweenLocalScale(Vector3.zero, 0.5f, 0.3f, Tweens.EasingMode.inQuad,
                null);

            star.PlayTweenLocalPosition(Vector3.zero, 0.5f, 0.3f, Tweens.EasingMode.inQuad,
                Tweens.EasingMode.inQuad,
                Tweens.EasingMode.inQuad, () =>
                {
                    star.parent = starGroup;
                    starPools[Random.Range(0, starPools.Count)].Release(star.gameObject);
                });
        }

        // Trail mode again, so CollectStar accepts stars from now on.
        starFormation = StarFormation.Trail;

        // Stops any remaining spawns from the previous shooting star before the new one appears
        // 0.8 seconds later.
        CancelInvoke(nameof(ShootingStarSpawn));
        Invoke(nameof(ShootingStar), 0.8f);

        // Fewer than ten special stars is reset to zero; a count of ten or more is kept for
        // ShootingStar to spend.
        if (specialStarsCollected < 10)
        {
            specialStarsCollected = 0;
        }

        shootingStarBounceFrequency = Random.Range(0.5f, 3f);
        shootingStarBounceRange = Random.Range(1f, 5f);

        // First tween raises speedFactor to 3 and plays a random high-speed voice clip when done.
        Tweens.TweenValue(speedFactor, 3, 0, 1, Tweens.EasingMode.inQuad, (current) =>
        {
            speedFactor = current;
        },
        () =>
        {
            characterAudioSource.clip = miffyHighSpeedVO[Random.Range(0, miffyHighSpeedVO.Length)];
            characterAudioSource.Play();
        });

        // Second tween brings speedFactor from 3 back to 1; on completion the bonus grows and a
        // reward character appears, or the dream ends once the count has reached maxShootingStars.
        Tweens.TweenValue(3, 1, 4, 2, Tweens.EasingMode.inQuad, (current) =>
        {
            speedFactor = current;
        },
        () =>
        {
            BonusMoveSpeedIncrement();
            characterAnimator.ResetTrigger("Point");
            characterAnimator.SetTrigger("Sit");

            if (totalShootingStars < maxShootingStars)
            {
                SpawnRandomCharacter();
            }
            else
            {
                EndDream();
            }
        });

        shootingStarSpawns = 0;
    }

    /// <summary>
    /// Example: increment 0.2 and limit 2 take the bonus 1, 1.2, 1.4, 1.6, 1.8, 2, and it stays at
    /// 2.
    /// </summary>
    private void BonusMoveSpeedIncrement()
    {
        bonusMoveSpeed += bonusMoveSpeedIncrement;

        // Clamp bonusMoveSpeed to the limit.
        if (bonusMoveSpeed > bonusMoveSpeedLimit)
        {
            bonusMoveSpeed = bonusMoveSpeedLimit;
        }
    }

    // Instantiate the shooting star and play effects.
    private void ShootingStar()
    {
        // Only one shooting star exists at a time; a leftover one is destroyed first.
        if (shootingStar != null)
        {
            Destroy(shootingStar.gameObject);
        }

        // Starts at the ring's centre, where the stars just collapsed.
        shootingStar = Instantiate(shootingStarPrefab).transform;
        shootingStar.position = starGroupPivot.position;

        headLookAt.LookAt(shootingStar);
        characterAnimator.ResetTrigger("Sit");
        characterAnimator.SetTrigger("Point");

        // Re-rolled before colouring, so this shooting star and the stars spawned after it share
        // the new special colour.
        shootingStarColorIndex = Random.Range(0, specialStarColor.Length);

        // Ten collected special stars make this shooting star special; the remainder carries over.
        if (specialStarsCollected >= 10)
        {
            specialStarsCollected -= 10;

            // Set it to be a special star.
            Renderer[] renderers = shootingStar.GetComponentsInChildren<Renderer>();

            for (var i = 0; i < renderers.Length; i++)
            {
                renderers[i].material.color = specialStarColor[shootingStarColorIndex];
            }
            analyticsPayload.ShootingStars["Special"]++;
        }
        else
        {
            analyticsPayload.ShootingStars["Default"]++;
        }

        // Start spawning stars around the shooting star after two seconds.
        Invoke(nameof(ShootingStarSpawn), 2f);

        PlaySFX(shootingStarSFX);

        // Counted here, 0.8 seconds into SpawnShootingStar, before its second speed tween ends and
        // checks the limit.
        totalShootingStars++;
    }

    private void CircleFormation()
    {
        StartCoroutine(CircleFormationRoutine());
    }

    /// <summary>
    /// Takes the trail's stars and places them one by one on a ring around starGroupPivot, then
    /// calls SpawnShootingStar. Expects a non-empty trail; CollectStar starts it at ten stars.
    /// </summary>
    private IEnumerator CircleFormationRoutine()
    {
        PlaySFX(starCircleSFX);

        // Copies then clears the trail so LateUpdate stops pulling these stars and new collections
        // start an empty trail.
        List<Transform> stars = new List<Transform>(collectedStars);
        collectedStars.Clear();

        starFormation = StarFormation.Circle;

        var autoRotate = starGroupPivot.GetComponent<AutoRotate>();
        // Faces the ring toward the camera and spins it fast while stars arrive.
        starGroupPivot.localEulerAngles = new Vector3(-90, 0, 0);
        autoRotate.angles = new Vector3(180, 0, 0);

        // Colliders off so ring stars cannot retrigger collection; parenting to the pivot's parent
        // keeps them out of the spin until their turn.
        for (var i = 0; i < stars.Count; i++)
        {
            stars[i].GetComponent<Collider>().enabled = false;
            stars[i].parent = starGroupPivot.parent;
        }

        // The last star goes first to -360 degrees, the top of the ring, taking the full-circle
        // slot.
        stars[stars.Count - 1].parent = starGroupPivot;

        stars[stars.Count - 1].PlayTweenLocalPosition(Quaternion.Euler(-360f, 0f, 0f) * Vector3.up * circleFormationRadius,
            0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.outQuad, Tweens.EasingMode.outQuad,
            null);

        // Other stars follow every 0.2 seconds at evenly spaced angles. Example: ten stars gives
        // -36 degrees for i = 0, -72 for i = 1, and so on.
        for (var i = 0; i < stars.Count - 1; i++)
        {
            stars[i].parent = starGroupPivot;

            // The second-last star is the final one placed; its arrival starts the spin slowdown.
            if (i == stars.Count - 2)
            {
                stars[i].PlayTweenLocalPosition(Quaternion.Euler(-360f * ((i + 1f) / stars.Count), 0f, 0f) *
                    Vector3.up * circleFormationRadius, 0, 0.5f, Tweens.EasingMode.outQuad,
                    Tweens.EasingMode.outQuad, Tweens.EasingMode.outQuad, () =>
                    {
                        // Eases the spin from the fast value back to the saved rotation over one
                        // second, then spawns a reward character in about 90% of cases.
                        var currentAngles = autoRotate.angles;
                        Tweens.TweenValue(0f, 1f, 0f, 1f, Tweens.EasingMode.outQuad, (current) =>
                        {
                            autoRotate.angles = Vector3.Lerp(currentAngles, circleFormationAutoRotateAngles, current);
                        }, () =>
                        {
                            if (Random.Range(0f, 100f) > 10f)
                            {
                                SpawnRandomCharacter();
                            }
                        });
                    });
            }
            else
            {
                stars[i].PlayTweenLocalPosition(Quaternion.Euler(-360f * ((i + 1f) / stars.Count), 0f, 0f) *
                    Vector3.up * circleFormationRadius, 0, 0.5f, Tweens.EasingMode.outQuad);
            }
            yield return new WaitForSeconds(0.2f);
        }

        // One more pause after the final star before the collapse starts.
        yield return new WaitForSeconds(0.2f);

        SpawnShootingStar(stars);
    }

    /// <summary>
    /// Flicks the star's spin to 360 degrees per second in its current direction, then eases it
    /// over 1.6 seconds to a new rate of 1 to 30.
    /// </summary>
    private void TappedSpecialStar(Transform star)
    {
        PlaySFX(specialStarSFX);

        var autoRotate = star.GetComponent<AutoRotate>();

        // Mathf.Sign returns 1 for zero, so a star with no spin turns positive.
        var newAngles = new Vector3(0, 0, Mathf.Sign(autoRotate.angles.z) * Random.Range(1f, 30f));

        var tapAngles = new Vector3(0, 0, Mathf.Sign(newAngles.z) * 360);

        autoRotate.angles = tapAngles;

        Tweens.TweenValue(0f, 1f, 0f, 1.6f, Tweens.EasingMode.outQuad, (current) =>
        {
            autoRotate.angles = Vector3.Lerp(tapAngles, newAngles, current);
        }, () =>
        {
            autoRotate.angles = newAngles;

        });
    }

    /// <summary>
    /// Same spin feedback as a tap on a special star but stronger and shorter: 1080 degrees per
    /// second easing down over 0.6 seconds.
    /// </summary>
    private void CollectedSpecialStar(Transform star)
    {
        PlaySFX(specialStarRevealedSFX);

        var autoRotate = star.GetComponent<AutoRotate>();

        var newAngles = new Vector3(0, 0, Mathf.Sign(autoRotate.angles.z) * Random.Range(1f, 30f));

        var tapAngles = new Vector3(0, 0, Mathf.Sign(newAngles.z) * 720 * 1.5f);

        autoRotate.angles = tapAngles;

        Tweens.TweenValue(0f, 1f, 0f, 0.6f, Tweens.EasingMode.outQuad, (current) =>
        {
            autoRotate.angles = Vector3.Lerp(tapAngles, newAngles, current);
        }, () =>
        {
            autoRotate.angles = newAngles;
        });
    }

    /// <summary>
    /// Uses the current trail length as the clip index, so a star about to be collected plays the
    /// clip for its own trail position.
    /// </summary>
    private void TappedStar(Transform star)
    {
        TappedStar(star, collectedStars.Count);
    }
    /// <summary>
    /// Plays starSFX[index] and, if the star has an AutoRotate, flicks it to 270 degrees per second
    /// before easing to a new rate of 1 to 30 over 1.6 seconds.
    /// </summary>
    private void TappedStar(Transform star, int index)
    {
        // Play sfx
        PlaySFX(starSFX[index]);

        var autoRotate = star.GetComponent<AutoRotate>();

        if (autoRotate != null)
        {
            var newAngles = new Vector3(0, 0, Mathf.Sign(autoRotate.angles.z) * Random.Range(1f, 30f));

            var tapAngles = new Vector3(0, 0, Mathf.Sign(newAngles.z) * 270);

            autoRotate.angles = tapAngles;

            Tweens.TweenValue(0f, 1f, 0f, 1.6f, Tweens.EasingMode.outQuad, (current) =>
            {
                autoRotate.angles = Vector3.Lerp(tapAngles, newAngles, current);
            },
            () =>
            {
                autoRotate.angles = newAngles;
            });
        }
    }

    /// <summary>
    /// Fades in the intro, then the loop, and keeps both in step with the music volume setting
    /// until StopSong.
    /// </summary>
    public void PlaySong()
    {
        Singleton<AudioProperties>.Instance.MusicVolumeChanged += MusicVolumeChanged;
        musicIntro.PlayDelayed(0.2f);
        // The loop is queued to start when the intro ends: 0.2 seconds of delay plus the intro
        // clip length.
        musicLoop.PlayDelayed(0.2f + musicIntro.clip.length);

        var musicVolume = Singleton<AudioProperties>.Instance.MusicVolume;

        // Ramps both sources from silent to the current music volume over one second, starting
        // with the 0.2 second delay.
        Tweens.TweenValue(0, musicVolume, 0.2f, 1f, Tweens.EasingMode.inQuad, (volume) =>
        {
            musicIntro.volume = volume;
            musicLoop.volume = volume;
        }, null);
    }

    private void MusicVolumeChanged(float value)
    {
        musicIntro.volume = value;
        musicLoop.volume = value;
    }

    /// <summary>
    /// Unsubscribes before the fade so a volume change cannot override the fade-out; only the loop
    /// is stopped at the end.
    /// </summary>
    public void StopSong()
    {
        Singleton<AudioProperties>.Instance.MusicVolumeChanged -= MusicVolumeChanged;

        Tweens.TweenValue(musicLoop.volume, 0f, 0f, 1f, Tweens.EasingMode.inQuad, (volume) =>
        {
            musicIntro.volume = volume;
            musicLoop.volume = volume;
        }, () =>
        {
            musicLoop.Stop();
        });
    }

    /// <summary>
    /// Places a random reward character ahead of and behind the character and turns it toward the
    /// character's head.
    /// </summary>
    public void SpawnRandomCharacter()
    {
        if (Random.Range(0f, 100f) < 0)
        {
            return;
        }

        // 32 units ahead and 40 units deeper than the character.
        var position = characterPivot.position;

        // Adjust subject position
        position += new Vector3(32, 0, 40);

        // The prefab is picked at random; currentRewardCharacter only cycles from 0 to the array
        // length.
        var characterPrefab = rewardCharacterPrefabs[Random.Range(0, rewardCharacterPrefabs.Length)];

        var character = Instantiate(characterPrefab);

        character.transform.position = position;

        var look = character.GetComponentInChildren<LookAtOverride>();

        if (look != null)
        {
            look.LookAt(headLookAt.transform);
        }

        currentRewardCharacter++;

        if (currentRewardCharacter >= rewardCharacterPrefabs.Length)
        {
            currentRewardCharacter = 0;
        }
    }

    /// <summary>
    /// Ends a completed dream: stops spawning, sends the character down asleep, reports completion
    /// and leaves after 6 seconds.
    /// </summary>
    private void EndDream()
    {
        if (endTransition)
        {
            return;
        }

        // Cancels every pending Invoke on this component, stopping the star, background star,
        // cloud and shooting star spawn chains.
        CancelInvoke();

        endTransition = true;

        // Over 8 seconds the character drifts forward by five seconds of its current speed and
        // sinks 10 units below the bottom bound.
        characterPivot.PlayTweenPosition(new Vector3(characterPivot.position.x + GetMoveSpeed() * 5f,
            minFloatPosition.position.y - 10, characterPivot.position.z), 0f, 8f, Tweens.EasingMode.outQuad, null);

        headLookAt.Stop();
        characterExpressions.SetExpression(CharacterExpressions.Expressions.Sleeping);

        Singleton<AnalyticsManager>.Instance.UpdateDreamPayload(analyticsPayload);
        Singleton<AnalyticsManager>.Instance.CompleteActivity();
        // The scene change starts 6 seconds in, before the 8 second descent ends.
        Invoke(nameof(EndActivity), 6f);
    }

    /// <summary>
    /// Leaves at once with an exit event instead of completion, skipping the descent.
    /// </summary>
    public void ExitActivity()
    {
        Singleton<AnalyticsManager>.Instance.UpdateDreamPayload(analyticsPayload);
        Singleton<AnalyticsManager>.Instance.ExitActivity();
        EndActivity();
    }

    /// <summary>
    /// Fades the music and runs the house transition; the scene loads 0.1 seconds after the
    /// transition callback.
    /// </summary>
    public void EndActivity()
    {
        StopSong();
        ScreenTransitionManager.Instance.Transition(0, 1, () =>
        {
            Invoke(nameof(BackToRealWorld), 0.1f);
        }, transitionColor: ScreenTransitionManager.TransitionColors.Blue, transitionPrefab: "TransitionHouse");
    }

    public void BackToRealWorld()
    {
        // UnloadUnusedAssets frees resources no longer referenced after the scene change.
        SceneManager.LoadScene("MiffysDay");

        // Scene is loaded, clean up memory
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Rotates through sfxSources so overlapping effects do not cut each other off. Example: with
    /// three sources the fourth call reuses source 0, stopping whatever it was playing.
    /// </summary>
    public void PlaySFX(AudioClip clip)
    {
        sfxSources[currentSfxSource].clip = clip;
        sfxSources[currentSfxSource].Play();

        currentSfxSource++;

        if (currentSfxSource >= sfxSources.Length)
        {
            currentSfxSource = 0;
        }
    }

    /// <summary>
    /// Gives a tapped cloud a squash and overshoot bounce (85%, 105%, back to its own scale over
    /// 0.46 seconds) and plays a random cloud sound.
    /// </summary>
    private void TappedCloud(GameObject cloud)
    {
        // Repeat taps during a bounce are ignored, so scales are not captured mid-squash and the
        // sound does not stack.
        if (tappedClouds.Contains(cloud))
        {
            return;
        }

        tappedClouds.Add(cloud);

        var trans = cloud.transform;
        var scale = trans.localScale;

        trans.PlayTweenLocalScale(scale * 0.85f, 0.2f, Tweens.EasingMode.outQuad, () =>
        {
            trans.PlayTweenLocalScale(scale * 1.05f, 0.16f, Tweens.EasingMode.outQuad, () =>
            {
                trans.PlayTweenLocalScale(scale, 0.1f, Tweens.EasingMode.inQuad, () =>
                {
                    // The cloud accepts taps again only after the final step restores its scale.
                    tappedClouds.Remove(cloud);
                });
            });
        });

        PlaySFX(cloudSFX.Pick());
    }

    /// <summary>
    /// Pointer positions are converted to world space at the character's depth so LateUpdate can
    /// compare their y with the character's y.
    /// </summary>
    private void HandleInputPressed(Vector2 position)
    {
        pointerPosition = GetWorldPointerPosition(position);

        // The initial pointerPosition is a screen value, but it is only read while touching, and
        // this handler sets a world position first.
        touching = true;
    }

    private void HandleInputReleased(Vector2 position)
    {
        pointerPosition = GetWorldPointerPosition(position);

        touching = false;
    }

    /// <summary>
    /// Hold and drag only refresh the target; only press and release change touching.
    /// </summary>
    private void HandleInputHold(Vector2 position)
    {
        pointerPosition = GetWorldPointerPosition(position);
    }

    private void HandleInputDrag(Vector2 position, Vector2 delta)
    {
        pointerPosition = GetWorldPointerPosition(position);
    }

    /// <summary>
    /// Plays a giggle with a smile when the character is petted, only while its audio source is
    /// idle, so it never cuts off a giggle or the high-speed voice clip.
    /// </summary>
    private void HandleCharacterPressed()
    {
        if (!characterAudioSource.isPlaying)
        {
            AudioClip clip = null;
            VoiceOverCharacterSource voiceOverSource = VoiceOverCharacterSource.Unknown;
            // The localisation manager fills clip for a random giggle; the clip plays with
            // whatever value it is given.
            Singleton<LocalisationManager>.Instance.TryLoadVoiceOverClip(miffyClips.VoiceGiggles.Pick(), ref clip, ref voiceOverSource);
            characterAudioSource.clip = clip;
            characterAudioSource.Play();
            characterExpressions.SetExpression(0, CharacterExpressions.Expressions.Smiling_EyesClosed, 2);
        }
    }
}
