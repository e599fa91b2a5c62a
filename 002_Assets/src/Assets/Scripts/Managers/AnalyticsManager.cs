/*
 * Keeps sleep and delivery counts per session and per user, plus the start time of the current
 * activity. OnInitialize calls StartSession, which zeroes the session counts and reads the user
 * totals from PlayerPrefs. EnvironmentSleep and EnvironmentOpenDelivery then raise both counts
 * once the singleton is initialized. When the application pauses, SaveSession writes all four
 * counts back to PlayerPrefs. The activity-begin methods stamp Time.time through StartActivity,
 * and TimerToMinutes turns the time since that stamp into whole minutes.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnalyticsManager : Singleton<AnalyticsManager>
{
  /// <summary>
  /// Session counts restart at zero in every StartSession, while user counts carry over between
  /// runs through PlayerPrefs.
  /// </summary>
  int m_sleepCounterSession;
  int m_sleepCounterUser;
  int m_deliveryCounterSession;
  int m_deliveryCounterUser;
  /// <summary>
  /// Time.time recorded by the last StartActivity call; TimerToMinutes measures from it.
  /// </summary>
  float m_currentActivityStartTime;

  protected override void OnInitialize()
  {
    // Counters are loaded before the base initialization runs.
    StartSession();
    base.OnInitialize();
  }

  void OnApplicationPause(bool pause)
  {
    // Saving on pause means the user totals are already in PlayerPrefs if the app never comes back
    // from the background.
    if (pause)
    {
      Debug.Log("AnalyticsManager::OnApplicationPause - Paused!");
      SaveSession();
      AbortActivitySession();
    }
    else
    {
      Debug.Log("AnalyticsManager::OnApplicationPause - Resumed!");
    }
  }

  void StartSession()
  {
    m_sleepCounterSession = 0;
    // GetInt's default of 0 covers the first run, when no key has been saved yet.
    m_sleepCounterUser = PlayerPrefs.GetInt(AnalyticPayloadStrings.SleepCounterUser, 0);

    m_deliveryCounterSession = 0;
    m_deliveryCounterUser = PlayerPrefs.GetInt(AnalyticPayloadStrings.DeliveryCounterUser, 0);
  }

  void SaveSession()
  {
    PlayerPrefs.SetInt(AnalyticPayloadStrings.SleepCounterUser, m_sleepCounterUser);
    // The session count is written here, but StartSession never reads it back and resets it to
    // zero instead.
    PlayerPrefs.SetInt(AnalyticPayloadStrings.SleepCounterSession, m_sleepCounterSession);

    PlayerPrefs.SetInt(AnalyticPayloadStrings.DeliveryCounterUser, m_deliveryCounterUser);
    PlayerPrefs.SetInt(AnalyticPayloadStrings.DeliveryCounterSession, m_deliveryCounterSession);

  }

  public void EnvironmentSleep()
  {
    // Calls made before initialization are ignored, because StartSession would overwrite the
    // counts anyway when it loads the saved user total.
    if (!IsInitialized)
    {
       return;
    }
    m_sleepCounterUser += 1;
    m_sleepCounterSession += 1;
  }

  public void EnvironmentOpenDelivery()
  {
    if (!IsInitialized)
    {
       return;
    }

    m_deliveryCounterUser += 1;
    m_deliveryCounterSession += 1;
  }

  public void EnvironmentReadBook()
  {

  }

  //**********************************************
  // Dressing Manager
  //**********************************************
  public void DressingBeginActivity()
  {
    StartActivity(AnalyticEventNames.DressingActivity);
  }

  public void DressingSelectOutfit(string slot, string item)
  {

  }

  //**********************************************
  // Baking Manager
  //**********************************************
  public void BakingBeginActivity()
  {
    StartActivity(AnalyticEventNames.BakingActivity);
  }

  public void BakingAddIngredient(string ingredient)
  {

  }

  public void BakingSetTopping(string topping)
  {

  }

  //**********************************************
  // Bath Manager
  //**********************************************
  public void BathStartActivity()
  {
    StartActivity(AnalyticEventNames.BathActivity);
  }

  public void BathroomToilet()
  {
    
  }

  public void BathroomBrushTeeth()
  {
    
  }

  //**********************************************
  // Garden Manager
  //**********************************************
  public void GardenPlantSeed(string seedType)
  {
    
  }

  public void GardenHarvest(string type)
  {
    
  }

  public void GardenPickFruit(string fruitType)
  {
    
  }

  public void GardenBasketDrop(string type)
  {
    
  }

  //**********************************************
  // Snuffy Manager
  //**********************************************
  public void SnuffyBeginActivity()
  {
    StartActivity(AnalyticEventNames.SnuffyActivity);
  }

  public void SnuffyUpdateCounters(int user, int miffy)
  {
  }

  void UpdateThrowCounter(int count, string payload)
  {
    if (count <= 10) return;
    if (count <= 20) return;
    if (count <= 30) return;   
    if (count <= 40) return;
    if (count <= 50) return;
  }
  

  //**********************************************
  // Building Manager
  //**********************************************
  public void BlocksBeginActivity()
  {
    StartActivity(AnalyticEventNames.BlocksActivity);
  }

  //**********************************************
  // Kite Manager
  //**********************************************
  public void KiteBeginActivity()
  {
    StartActivity(AnalyticEventNames.KiteActivity);
  }

  //**********************************************
  // Scooter Manager
  //**********************************************
  public void ScooterBeginActivity()
  {
    StartActivity(AnalyticEventNames.ScooterActivity);
  }

  //**********************************************
  // Dream Manager
  //**********************************************
  public void DreamStartActivity()
  {
    StartActivity(AnalyticEventNames.DreamActivity);
  }

  public void UpdateDreamPayload(DreamPayload payload)
  {

  }

  //**********************************************
  // General
  //**********************************************
  public void SettingsMuteAudio()
  {

  }

  public void SettingsOpenBookshelf()
  {

  }

  void StartActivity(string name)
  {
    m_currentActivityStartTime = UnityEngine.Time.time;
  }

  /// <summary>
  /// Rounds elapsed seconds up to whole minutes. For example, a start at 100 s and a call at 130 s
  /// gives 30 / 60 = 0.5, which rounds up to 1. Exactly 120 s gives 2, and zero elapsed gives 0.
  /// </summary>
  int TimerToMinutes()
  {            
    var timerSeconds = UnityEngine.Time.time - m_currentActivityStartTime;
    return Mathf.CeilToInt(timerSeconds / 60f);
  }

  public void CompleteActivity()
  {

  }

  public void ExitActivity()
  {
  }

  void AbortActivitySession()
  {
  }

  void SendActivityEvent()
  {
  }

  /// <summary>
  /// Two star tallies, each keyed "Default" and "Special" and starting at zero; the dictionary
  /// references are readonly, but their values can still change.
  /// </summary>
  public class DreamPayload
  {
    public readonly Dictionary<string, int> Stars = new Dictionary<string, int>()
    {
      {"Default", 0},
      {"Special", 0}
    };

    public readonly Dictionary<string, int> ShootingStars = new Dictionary<string, int>()
    {
      {"Default", 0},
      {"Special", 0}
    };
  }
}
