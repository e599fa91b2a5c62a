/*
 * Serves as an Inspector-filled catalogue of a character's sound effects and voice-over
 * references, grouped first by reaction type and then by activity area. Each nested [Serializable]
 * class shows as one collapsible group under its field, so designers fill the arrays on the scene
 * object or prefab and other components read them by field name. The only runtime step is Awake,
 * which passes the dressing responses through Shuffle once, before any Start method runs.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

public class CharacterBehaviourAudioClips : MonoBehaviour
{
    /// <summary>
    /// Narrator and Miffy lines are kept in separate arrays for greeting and for bedtime, with
    /// StartDay between them.
    /// </summary>
    [Serializable]
    public class BedVoiceOvers
    {
        public VoiceOverItemReference[] NarratorGreeting;
        public VoiceOverItemReference[] MiffyGreeting;
        public VoiceOverItemReference[] StartDay;
        public VoiceOverItemReference[] NarratorBedTime;
        public VoiceOverItemReference[] MiffyBedTime;
    }

    [Serializable]
    public class DressingVoiceOvers
    {
        public VoiceOverItemReference[] DressingActivityResponses;
    }

    /// <summary>
    /// Mixes single references (Step, BrushTeeth, ToiletBegin, ToiletEnd) with arrays; each single
    /// field holds exactly one line, and each array holds any number, including none.
    /// </summary>
    [Serializable]
    public class BathroomVoiceOvers
    {
        public VoiceOverItemReference Step;
        public VoiceOverItemReference BrushTeeth;
        public VoiceOverItemReference[] FinishedTeeth;
        public VoiceOverItemReference ToiletBegin;
        public VoiceOverItemReference ToiletEnd;
        public VoiceOverItemReference[] BoatSongs;
        public VoiceOverItemReference[] DuckyInteractions;
        public VoiceOverItemReference[] DropItemsOutOfBath;
        public VoiceOverItemReference[] Tickles;
        public VoiceOverItemReference[] Washed;
        public VoiceOverItemReference[] Submerged;
    }

    /// <summary>
    /// Each of StoryOne to StoryFive holds its own story's lines, and BeginStory and EndStory are
    /// separate arrays.
    /// </summary>
    [Serializable]
    public class LivingroomVoiceOvers
    {
        public VoiceOverItemReference[] StoryOne;
        public VoiceOverItemReference[] StoryTwo;
        public VoiceOverItemReference[] StoryThree;
        public VoiceOverItemReference[] StoryFour;
        public VoiceOverItemReference[] StoryFive;
        public VoiceOverItemReference[] BeginStory;
        public VoiceOverItemReference[] EndStory;
        public VoiceOverItemReference[] FeedFish;
        public VoiceOverItemReference[] CleanFish;
    }

    [Serializable]
    public class ToysVoiceOvers
    {
        public VoiceOverItemReference[] JackWinding;
        public VoiceOverItemReference[] JackPop;
        public VoiceOverItemReference[] JackFail;
        public VoiceOverItemReference[] Scooter;
        public VoiceOverItemReference[] ScooterHurry;
        public VoiceOverItemReference[] KiteStart;
        public VoiceOverItemReference[] KiteFlying;
        public VoiceOverItemReference[] KiteFalls;
        public VoiceOverItemReference[] KiteEnd;
    }

    /// <summary>
    /// Fields follow the baking steps' names in order, from greeting and starting through eating
    /// the cake to leaving the activity.
    /// </summary>
    [Serializable]
    public class KitchenVoiceOvers
    {
        public VoiceOverItemReference[] GreetMum;
        public VoiceOverItemReference[] BakingStart;
        public VoiceOverItemReference[] BakingAddEggs;
        public VoiceOverItemReference[] BakingAddMilk;
        public VoiceOverItemReference[] BakingAddFlour;
        public VoiceOverItemReference[] BakingMixing;
        public VoiceOverItemReference[] BakingMixingEnd;
        public VoiceOverItemReference[] BakingHandTrayToMum;
        public VoiceOverItemReference[] BakingIntoOven;
        public VoiceOverItemReference[] BakingOutOfOven;
        public VoiceOverItemReference[] BakingIcing;
        public VoiceOverItemReference[] BakingIcingComplete;
        public VoiceOverItemReference[] BakingAddToppings;
        public VoiceOverItemReference[] BakingCakeReady;
        public VoiceOverItemReference[] BakingEatCake;
        public VoiceOverItemReference[] BakingExitActivity;
    }

    /// <summary>
    /// The tutorial and regular starts have separate arrays, as do throws by Miffy and by the user.
    /// </summary>
    [Serializable]
    public class SnuffyVoiceOvers
    {
        public VoiceOverItemReference[] TutorialActivityStart;
        public VoiceOverItemReference[] ActivityStart;
        public VoiceOverItemReference[] SnuffySleeping;
        public VoiceOverItemReference[] BeckonSnuffy;
        public VoiceOverItemReference[] MiffyThrowBall;
        public VoiceOverItemReference[] UserThrowBall;
        public VoiceOverItemReference[] ActivityEnd;
        public VoiceOverItemReference[] NarratorGeneric;
    }

    [Serializable]
    public class GardenVoiceOvers
    {
        public VoiceOverItemReference[] TutorialDropInBasket;
        public VoiceOverItemReference[] MiffyDigging;
        public VoiceOverItemReference[] MiffyWatering;
        public VoiceOverItemReference[] MiffyTending;
        public VoiceOverItemReference[] HoleDug;
        public VoiceOverItemReference[] SeedPlanted;
        public VoiceOverItemReference[] NoHarvest;
        public VoiceOverItemReference[] CarrotHarvested;
        public VoiceOverItemReference[] PickFlower;
        public VoiceOverItemReference[] BasketDropIngredient;
    }

    /// <summary>
    /// Plain AudioClips rather than voice-over references, for landing, digging, patting and flower
    /// harvesting.
    /// </summary>
    public AudioClip JumpLand;
    public AudioClip[] DigClips;
    public AudioClip[] PatClips;
    public AudioClip HarvestFlower;

    // Response Groups..
    public VoiceOverItemReference[] VoiceGiggles;

    /// <summary>
    /// Generic reaction pools not bound to any one activity, alongside VoiceGiggles above.
    /// </summary>
    public VoiceOverItemReference[] VoiceShrugs;

    public VoiceOverItemReference[] VoiceYawns;

    public VoiceOverItemReference[] VoiceIdles;

    public VoiceOverItemReference[] VoiceGrunts;

    public VoiceOverItemReference[] VoiceWaking;

    public VoiceOverItemReference[] VoiceNegatives;

    public VoiceOverItemReference[] VoiceCounting;

    // Activities
    public BedVoiceOvers Bed;

    /// <summary>
    /// One group per activity area, eight in all counting Bed above; each field is an instance of
    /// the matching nested class.
    /// </summary>
    public DressingVoiceOvers Dressing;

    public BathroomVoiceOvers Bathroom;

    public LivingroomVoiceOvers LivingRoom;

    public ToysVoiceOvers Toys;

    public KitchenVoiceOvers Kitchen;

    public SnuffyVoiceOvers Snuffy;

    public GardenVoiceOvers Garden;

    /// <summary>
    /// Runs once per component instance, so anything reading the dressing responses later sees the
    /// order Shuffle left.
    /// </summary>
    private void Awake()
    {
        Dressing.DressingActivityResponses.Shuffle();
    }
}
