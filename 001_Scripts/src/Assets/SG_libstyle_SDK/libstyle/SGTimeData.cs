/*
 * Loads and saves play-and-rest timing settings held in one static TRestTime, using Unity
 * PlayerPrefs as the store. InitSGSDKSetting walks the ESGSDKSave values. Each key with a stored
 * value fills its field from that value; each missing key gets a built-in default. SaveRestTime
 * writes the same fields back under the same keys. Durations and 0/1 flags are stored as ints, and
 * points in time as invariant round-trip strings that ParseSavedTime reads back. A separate helper
 * turns Unity's reported system language into an ELanguage code.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace RENNOTIA
{
    /// <summary>
    /// All members are static, so the settings in RestTime are shared by the whole process. They
    /// exist from the first use of the class, holding whatever the TRestTime constructor gives,
    /// until InitSGSDKSetting overwrites them.
    /// </summary>
    public class SGTimeData
    {
        #region SDKSetting
        /// <summary>
        /// Each ESGSDKSave value's enum name is its PlayerPrefs key, so renaming an enum member
        /// leaves the old saved value behind and brings the default back. Stored value or default
        /// is chosen per key, so a store holding only some keys yields a mix of both. Defaults go
        /// into RestTime only, not into PlayerPrefs. Until SaveRestTime runs, every load takes the
        /// default branch again and recomputes the Now-relative times.
        /// </summary>
        public static void InitSGSDKSetting()
        {
            // Each case below sets a different field, so the order Enum.GetValues yields does not
            // change the result. An enum value matched by neither switch is passed over.
            foreach (ESGSDKSave save in Enum.GetValues(typeof(ESGSDKSave)))
            {
                // Only the presence of the key is tested here, not the type it was stored as.
                if (!PlayerPrefs.HasKey(save.ToString()))
                {
                    // Default branch. TimeControl is indexed 0 through 7, so the array from
                    // TRestTime must hold at least eight entries. Otherwise an
                    // IndexOutOfRangeException stops loading partway, leaving earlier fields set
                    // and later ones untouched.
                    switch (save)
                    {
                        case ESGSDKSave.RestTime_IsEveryDay:
                            {
                                // With nothing stored, IsEveryday starts true.
                                RestTime.IsEveryday = true;
                            }
                            break;

                        case ESGSDKSave.RestTime_TC0_PlayTime:
                            {
                                // The slot's default is 15 minutes of play followed by 3 minutes
                                // of rest.
                                RestTime.TimeControl[0].PlayTime = new TimeSpan(0, 15, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC0_RestTime:
                            {
                                // The 3-minute default uses the same minute unit the stored branch
                                // reads for this field.
                                RestTime.TimeControl[0].RestTime = new TimeSpan(0, 3, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC0_RemainPlayTime:
                            {
                                // Zero remaining play; unlike PlayTime and RestTime, this field is
                                // stored in seconds.
                                RestTime.TimeControl[0].RemainPlayTime = new TimeSpan(0, 0, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC0_RestStart:
                            {
                                // Start and end are offsets from the moment of loading. Loaded at
                                // 10:00, RestStart becomes 10:15 and RestEnd 10:18, a 3-minute
                                // window.
                                RestTime.TimeControl[0].RestStart = DateTime.Now.Add(new TimeSpan(0, 15, 0));
                            }
                            break;

                        case ESGSDKSave.RestTime_TC0_RestEnd:
                            {
                                // 18 minutes is the 15-minute PlayTime default plus the 3-minute
                                // RestTime default.
                                RestTime.TimeControl[0].RestEnd = DateTime.Now.Add(new TimeSpan(0, 18, 0));
                            }
                            break;

                        // Slot 1 takes exactly the same defaults as slot 0; the slots differ only
                        // in index.
                        case ESGSDKSave.RestTime_TC1_PlayTime:
                            {
                                RestTime.TimeControl[1].PlayTime = new TimeSpan(0, 15, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC1_RestTime:
                            {
                                RestTime.TimeControl[1].RestTime = new TimeSpan(0, 3, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC1_RemainPlayTime:
                            {
                                RestTime.TimeControl[1].RemainPlayTime = new TimeSpan(0, 0, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC1_RestStart:
                            {
                                RestTime.TimeControl[1].RestStart = DateTime.Now.Add(new TimeSpan(0, 15, 0));
                            }
                            break;

                        case ESGSDKSave.RestTime_TC1_RestEnd:
                            {
                                RestTime.TimeControl[1].RestEnd = DateTime.Now.Add(new TimeSpan(0, 18, 0));
                            }
                            break;

                        case ESGSDKSave.RestTime_TC2_PlayTime:
                            {
                                RestTime.TimeControl[2].PlayTime = new TimeSpan(0, 15, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC2_RestTime:
                            {
                                RestTime.TimeControl[2].RestTime = new TimeSpan(0, 3, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC2_RemainPlayTime:
                            {
                                RestTime.TimeControl[2].RemainPlayTime = new TimeSpan(0, 0, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC2_RestStart:
                            {
                                RestTime.TimeControl[2].RestStart = DateTime.Now.Add(new TimeSpan(0, 15, 0));
                            }
                            break;

                        case ESGSDKSave.RestTime_TC2_RestEnd:
                            {
                                RestTime.TimeControl[2].RestEnd = DateTime.Now.Add(new TimeSpan(0, 18, 0));
                            }
                            break;

                        case ESGSDKSave.RestTime_TC3_PlayTime:
                            {
                                RestTime.TimeControl[3].PlayTime = new TimeSpan(0, 15, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC3_RestTime:
                            {
                                RestTime.TimeControl[3].RestTime = new TimeSpan(0, 3, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC3_RemainPlayTime:
                            {
                                RestTime.TimeControl[3].RemainPlayTime = new TimeSpan(0, 0, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC3_RestStart:
                            {
                                RestTime.TimeControl[3].RestStart = DateTime.Now.Add(new TimeSpan(0, 15, 0));
                            }
                            break;

                        case ESGSDKSave.RestTime_TC3_RestEnd:
                            {
                                RestTime.TimeControl[3].RestEnd = DateTime.Now.Add(new TimeSpan(0, 18, 0));
                            }
                            break;
                        // Slots 4 to 7 follow the same pattern. A slot added to the enum needs its
                        // own case in both switches and its own writes in SaveRestTime, or it is
                        // neither loaded nor saved.
                        case ESGSDKSave.RestTime_TC4_PlayTime:
                            {
                                RestTime.TimeControl[4].PlayTime = new TimeSpan(0, 15, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC4_RestTime:
                            {
                                RestTime.TimeControl[4].RestTime = new TimeSpan(0, 3, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC4_RemainPlayTime:
                            {
                                RestTime.TimeControl[4].RemainPlayTime = new TimeSpan(0, 0, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC4_RestStart:
                            {
                                RestTime.TimeControl[4].RestStart = DateTime.Now.Add(new TimeSpan(0, 15, 0));
                            }
                            break;

                        case ESGSDKSave.RestTime_TC4_RestEnd:
                            {
                                RestTime.TimeControl[4].RestEnd = DateTime.Now.Add(new TimeSpan(0, 18, 0));
                            }
                            break;
                        case ESGSDKSave.RestTime_TC5_PlayTime:
                            {
                                RestTime.TimeControl[5].PlayTime = new TimeSpan(0, 15, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC5_RestTime:
                            {
                                RestTime.TimeControl[5].RestTime = new TimeSpan(0, 3, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC5_RemainPlayTime:
                            {
                                RestTime.TimeControl[5].RemainPlayTime = new TimeSpan(0, 0, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC5_RestStart:
                            {
                                RestTime.TimeControl[5].RestStart = DateTime.Now.Add(new TimeSpan(0, 15, 0));
                            }
                            break;

                        case ESGSDKSave.RestTime_TC5_RestEnd:
                            {
                                RestTime.TimeControl[5].RestEnd = DateTime.Now.Add(new TimeSpan(0, 18, 0));
                            }
                            break;
                        case ESGSDKSave.RestTime_TC6_PlayTime:
                            {
                                RestTime.TimeControl[6].PlayTime = new TimeSpan(0, 15, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC6_RestTime:
                            {
                                RestTime.TimeControl[6].RestTime = new TimeSpan(0, 3, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC6_RemainPlayTime:
                            {
                                RestTime.TimeControl[6].RemainPlayTime = new TimeSpan(0, 0, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC6_RestStart:
                            {
                                RestTime.TimeControl[6].RestStart = DateTime.Now.Add(new TimeSpan(0, 15, 0));
                            }
                            break;

                        case ESGSDKSave.RestTime_TC6_RestEnd:
                            {
                                RestTime.TimeControl[6].RestEnd = DateTime.Now.Add(new TimeSpan(0, 18, 0));
                            }
                            break;
                        // Slot 7 is the highest TimeControl index used anywhere in this class.
                        case ESGSDKSave.RestTime_TC7_PlayTime:
                            {
                                RestTime.TimeControl[7].PlayTime = new TimeSpan(0, 15, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC7_RestTime:
                            {
                                RestTime.TimeControl[7].RestTime = new TimeSpan(0, 3, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC7_RemainPlayTime:
                            {
                                RestTime.TimeControl[7].RemainPlayTime = new TimeSpan(0, 0, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC7_RestStart:
                            {
                                RestTime.TimeControl[7].RestStart = DateTime.Now.Add(new TimeSpan(0, 15, 0));
                            }
                            break;

                        case ESGSDKSave.RestTime_TC7_RestEnd:
                            {
                                RestTime.TimeControl[7].RestEnd = DateTime.Now.Add(new TimeSpan(0, 18, 0));
                            }
                            break;

                        // Both reminder flags start off when nothing is stored.
                        case ESGSDKSave.RestTime_BR_SleepingReminder:
                            {
                                RestTime.BreakReminder.SleepingReminder = false;
                            }
                            break;

                        // BabyAlarmReminder stays false until it is changed and saved.
                        case ESGSDKSave.RestTime_BR_BabyAlarmReminder:
                            {
                                RestTime.BreakReminder.BabyAlarmReminder = false;
                            }
                            break;
                        case ESGSDKSave.RestTime_BR_SleepStart:
                            {
                                // Today's date at 21:00:00. The DateTime constructor used here
                                // sets Kind to Unspecified, and that kind survives the round-trip
                                // save and load.
                                RestTime.BreakReminder.SleepStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 21, 0, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_BR_SleepEnd:
                            {
                                // 21:00 today plus 10 hours is 07:00 on the next day. Add carries
                                // over the day boundary, so SleepEnd falls after SleepStart.
                                RestTime.BreakReminder.SleepEnd = (new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 21, 0, 0)).Add(new TimeSpan(10, 0, 0));
                            }
                            break;

                        case ESGSDKSave.RestTime_BR_BurshTeeth:
                            {
                                // 07:30 on the loading day. The date part is kept and saved along
                                // with the time of day.
                                RestTime.BreakReminder.BrushTeeth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 07, 30, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_BR_Lunch:
                            {
                                // Lunch is set to 12:00 and LunchBreak (below) to 13:00, both on
                                // the day of loading.
                                RestTime.BreakReminder.Lunch = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 12, 0, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_BR_LunchBreak:
                            {
                                RestTime.BreakReminder.LunchBreak = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 13, 0, 0);
                            }
                            break;
                    }
                }
                else
                {
                    // Stored branch. SaveValue is fetched for each key, but only the int-stored
                    // cases use it; the time cases re-read the same key with GetString.
                    int SaveValue = PlayerPrefs.GetInt(save.ToString());
                    // Redeclared for each key, so no string carries over from one iteration to the
                    // next.
                    string SaveValueStr = string.Empty;

                    // Mirrors the default switch: the same keys and fields, filled from saved data
                    // instead.
                    switch (save)
                    {
                        case ESGSDKSave.RestTime_IsEveryDay:
                            {
                                // Only exactly 1 reads as true; 0 or any other stored integer
                                // reads as false.
                                RestTime.IsEveryday = (SaveValue == 1) ? true : false;
                            }
                            break;

                        case ESGSDKSave.RestTime_TC0_PlayTime:
                            {
                                // PlayTime and RestTime are stored as whole minutes, so a saved 20
                                // becomes 00:20:00.
                                RestTime.TimeControl[0].PlayTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC0_RestTime:
                            {
                                RestTime.TimeControl[0].RestTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC0_RemainPlayTime:
                            {
                                // RemainPlayTime is stored in seconds, so a saved 125 becomes
                                // 00:02:05. Reading it as minutes would scale it by 60.
                                RestTime.TimeControl[0].RemainPlayTime = new TimeSpan(0, 0, SaveValue);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC0_RestStart:
                            {
                                // SaveRestTime writes the time fields with SetString, so they come
                                // back through GetString and are parsed.
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                // If the text is neither round-trip form nor readable in the
                                // current culture, ParseSavedTime throws FormatException. That
                                // exception leaves this method, and no later keys in the loop are
                                // loaded.
                                RestTime.TimeControl[0].RestStart = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC0_RestEnd:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[0].RestEnd = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC1_PlayTime:
                            {
                                // Slot 1's stored cases differ from slot 0's only in index; the
                                // same unit rules apply.
                                RestTime.TimeControl[1].PlayTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC1_RestTime:
                            {
                                RestTime.TimeControl[1].RestTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC1_RemainPlayTime:
                            {
                                RestTime.TimeControl[1].RemainPlayTime = new TimeSpan(0, 0, SaveValue);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC1_RestStart:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[1].RestStart = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC1_RestEnd:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[1].RestEnd = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC2_PlayTime:
                            {
                                RestTime.TimeControl[2].PlayTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC2_RestTime:
                            {
                                RestTime.TimeControl[2].RestTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC2_RemainPlayTime:
                            {
                                RestTime.TimeControl[2].RemainPlayTime = new TimeSpan(0, 0, SaveValue);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC2_RestStart:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[2].RestStart = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC2_RestEnd:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[2].RestEnd = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC3_PlayTime:
                            {
                                RestTime.TimeControl[3].PlayTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC3_RestTime:
                            {
                                RestTime.TimeControl[3].RestTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC3_RemainPlayTime:
                            {
                                RestTime.TimeControl[3].RemainPlayTime = new TimeSpan(0, 0, SaveValue);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC3_RestStart:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[3].RestStart = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC3_RestEnd:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[3].RestEnd = ParseSavedTime(SaveValueStr);
                            }
                            break;
                        // Slots 4 to 7 each use three int reads and two string reads, exactly like
                        // slots 0 to 3.
                        case ESGSDKSave.RestTime_TC4_PlayTime:
                            {
                                RestTime.TimeControl[4].PlayTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC4_RestTime:
                            {
                                RestTime.TimeControl[4].RestTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC4_RemainPlayTime:
                            {
                                RestTime.TimeControl[4].RemainPlayTime = new TimeSpan(0, 0, SaveValue);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC4_RestStart:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[4].RestStart = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC4_RestEnd:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[4].RestEnd = ParseSavedTime(SaveValueStr);
                            }
                            break;
                        case ESGSDKSave.RestTime_TC5_PlayTime:
                            {
                                RestTime.TimeControl[5].PlayTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC5_RestTime:
                            {
                                RestTime.TimeControl[5].RestTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC5_RemainPlayTime:
                            {
                                RestTime.TimeControl[5].RemainPlayTime = new TimeSpan(0, 0, SaveValue);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC5_RestStart:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[5].RestStart = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC5_RestEnd:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[5].RestEnd = ParseSavedTime(SaveValueStr);
                            }
                            break;
                        case ESGSDKSave.RestTime_TC6_PlayTime:
                            {
                                RestTime.TimeControl[6].PlayTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC6_RestTime:
                            {
                                RestTime.TimeControl[6].RestTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC6_RemainPlayTime:
                            {
                                RestTime.TimeControl[6].RemainPlayTime = new TimeSpan(0, 0, SaveValue);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC6_RestStart:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[6].RestStart = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC6_RestEnd:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[6].RestEnd = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC7_PlayTime:
                            {
                                RestTime.TimeControl[7].PlayTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC7_RestTime:
                            {
                                RestTime.TimeControl[7].RestTime = new TimeSpan(0, SaveValue, 0);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC7_RemainPlayTime:
                            {
                                RestTime.TimeControl[7].RemainPlayTime = new TimeSpan(0, 0, SaveValue);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC7_RestStart:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[7].RestStart = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_TC7_RestEnd:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.TimeControl[7].RestEnd = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_BR_SleepingReminder:
                            {
                                // The reminder flags follow the same 1-means-true rule as
                                // IsEveryday.
                                RestTime.BreakReminder.SleepingReminder = (SaveValue == 1) ? true : false;
                            }
                            break;

                        case ESGSDKSave.RestTime_BR_BabyAlarmReminder:
                            {
                                RestTime.BreakReminder.BabyAlarmReminder = (SaveValue == 1) ? true : false;
                            }
                            break;

                        case ESGSDKSave.RestTime_BR_SleepStart:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                // Reminder times come back with the date that was saved, not
                                // today's date. Only the default branch builds them from the
                                // current day.
                                RestTime.BreakReminder.SleepStart = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_BR_SleepEnd:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                // SleepEnd is restored as saved and not recomputed from
                                // SleepStart, so the two values stand independently after a load.
                                RestTime.BreakReminder.SleepEnd = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_BR_BurshTeeth:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                // BrushTeeth, Lunch and LunchBreak also keep their saved date
                                // along with the time of day.
                                RestTime.BreakReminder.BrushTeeth = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_BR_Lunch:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.BreakReminder.Lunch = ParseSavedTime(SaveValueStr);
                            }
                            break;

                        case ESGSDKSave.RestTime_BR_LunchBreak:
                            {
                                SaveValueStr = PlayerPrefs.GetString(save.ToString());
                                RestTime.BreakReminder.LunchBreak = ParseSavedTime(SaveValueStr);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the whole RestTime state under the same enum-name keys that InitSGSDKSetting
        /// reads, in matching units, so saving and then loading restores the values up to the
        /// rounding noted below. Every field is written on each call, whether or not it changed.
        /// PlayerPrefs.Save is not called here, so when the data reaches disk depends on Unity's
        /// PlayerPrefs handling.
        /// </summary>
        public static void SaveRestTime()
        {

            // Booleans become 1 or 0, matching the == 1 test on load.
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_IsEveryDay.ToString(), RestTime.IsEveryday ? 1 : 0);

            // Casting TotalMinutes to int drops the fraction. A PlayTime of 15 min 40 s is saved
            // as 15 and reloads as exactly 15 minutes.
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC0_PlayTime.ToString(), (int)RestTime.TimeControl[0].PlayTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC0_RestTime.ToString(), (int)RestTime.TimeControl[0].RestTime.TotalMinutes);
            // RemainPlayTime keeps whole seconds, so 2 min 5.7 s is saved as 125.
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC0_RemainPlayTime.ToString(), (int)RestTime.TimeControl[0].RemainPlayTime.TotalSeconds);
            // The "o" format with the invariant culture gives a fixed pattern that
            // ParseSavedTime's exact parse accepts. It also records the kind: a trailing Z for
            // UTC, an offset for local times, nothing for unspecified.
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC0_RestStart.ToString(), RestTime.TimeControl[0].RestStart.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC0_RestEnd.ToString(), RestTime.TimeControl[0].RestEnd.ToString("o", CultureInfo.InvariantCulture));

            // The blocks for slots 1 to 7 repeat slot 0's five writes with only the index and key
            // names changed. Each key must stay paired with its own index, or the slots trade
            // values silently on the next load.
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC1_PlayTime.ToString(), (int)RestTime.TimeControl[1].PlayTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC1_RestTime.ToString(), (int)RestTime.TimeControl[1].RestTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC1_RemainPlayTime.ToString(), (int)RestTime.TimeControl[1].RemainPlayTime.TotalSeconds);
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC1_RestStart.ToString(), RestTime.TimeControl[1].RestStart.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC1_RestEnd.ToString(), RestTime.TimeControl[1].RestEnd.ToString("o", CultureInfo.InvariantCulture));

            // RestStart and RestEnd are saved as absolute times. After a restart they still point
            // at the moments computed earlier, not at times relative to the new session.
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC2_PlayTime.ToString(), (int)RestTime.TimeControl[2].PlayTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC2_RestTime.ToString(), (int)RestTime.TimeControl[2].RestTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC2_RemainPlayTime.ToString(), (int)RestTime.TimeControl[2].RemainPlayTime.TotalSeconds);
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC2_RestStart.ToString(), RestTime.TimeControl[2].RestStart.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC2_RestEnd.ToString(), RestTime.TimeControl[2].RestEnd.ToString("o", CultureInfo.InvariantCulture));

            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC3_PlayTime.ToString(), (int)RestTime.TimeControl[3].PlayTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC3_RestTime.ToString(), (int)RestTime.TimeControl[3].RestTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC3_RemainPlayTime.ToString(), (int)RestTime.TimeControl[3].RemainPlayTime.TotalSeconds);
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC3_RestStart.ToString(), RestTime.TimeControl[3].RestStart.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC3_RestEnd.ToString(), RestTime.TimeControl[3].RestEnd.ToString("o", CultureInfo.InvariantCulture));

            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC4_PlayTime.ToString(), (int)RestTime.TimeControl[4].PlayTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC4_RestTime.ToString(), (int)RestTime.TimeControl[4].RestTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC4_RemainPlayTime.ToString(), (int)RestTime.TimeControl[4].RemainPlayTime.TotalSeconds);
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC4_RestStart.ToString(), RestTime.TimeControl[4].RestStart.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC4_RestEnd.ToString(), RestTime.TimeControl[4].RestEnd.ToString("o", CultureInfo.InvariantCulture));

            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC5_PlayTime.ToString(), (int)RestTime.TimeControl[5].PlayTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC5_RestTime.ToString(), (int)RestTime.TimeControl[5].RestTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC5_RemainPlayTime.ToString(), (int)RestTime.TimeControl[5].RemainPlayTime.TotalSeconds);
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC5_RestStart.ToString(), RestTime.TimeControl[5].RestStart.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC5_RestEnd.ToString(), RestTime.TimeControl[5].RestEnd.ToString("o", CultureInfo.InvariantCulture));

            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC6_PlayTime.ToString(), (int)RestTime.TimeControl[6].PlayTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC6_RestTime.ToString(), (int)RestTime.TimeControl[6].RestTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC6_RemainPlayTime.ToString(), (int)RestTime.TimeControl[6].RemainPlayTime.TotalSeconds);
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC6_RestStart.ToString(), RestTime.TimeControl[6].RestStart.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC6_RestEnd.ToString(), RestTime.TimeControl[6].RestEnd.ToString("o", CultureInfo.InvariantCulture));

            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC7_PlayTime.ToString(), (int)RestTime.TimeControl[7].PlayTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC7_RestTime.ToString(), (int)RestTime.TimeControl[7].RestTime.TotalMinutes);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_TC7_RemainPlayTime.ToString(), (int)RestTime.TimeControl[7].RemainPlayTime.TotalSeconds);
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC7_RestStart.ToString(), RestTime.TimeControl[7].RestStart.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(ESGSDKSave.RestTime_TC7_RestEnd.ToString(), RestTime.TimeControl[7].RestEnd.ToString("o", CultureInfo.InvariantCulture));

            // Reminder flags use the same 1/0 encoding as IsEveryday.
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_BR_SleepingReminder.ToString(), RestTime.BreakReminder.SleepingReminder ? 1 : 0);
            PlayerPrefs.SetInt(ESGSDKSave.RestTime_BR_BabyAlarmReminder.ToString(), RestTime.BreakReminder.BabyAlarmReminder ? 1 : 0);
            // Reminder times use the same round-trip string format as the slot times.
            PlayerPrefs.SetString(ESGSDKSave.RestTime_BR_SleepStart.ToString(), RestTime.BreakReminder.SleepStart.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(ESGSDKSave.RestTime_BR_SleepEnd.ToString(), RestTime.BreakReminder.SleepEnd.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(ESGSDKSave.RestTime_BR_BurshTeeth.ToString(), RestTime.BreakReminder.BrushTeeth.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(ESGSDKSave.RestTime_BR_Lunch.ToString(), RestTime.BreakReminder.Lunch.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(ESGSDKSave.RestTime_BR_LunchBreak.ToString(), RestTime.BreakReminder.LunchBreak.ToString("o", CultureInfo.InvariantCulture));

        }

        // Times are saved in the invariant round-trip format, so that a new device language or region reads them
        // alike; a time saved before in the device's own format is read as it was then.
        private static DateTime ParseSavedTime(string value)
        {
            // Receives the parsed result when the exact round-trip parse succeeds.
            DateTime time;
            // RoundtripKind keeps the kind recorded in the text. A Z time reloads as UTC, a time
            // with an offset is converted to local time, and a time with no marker stays
            // Unspecified.
            if (DateTime.TryParseExact(value, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time))
                return time;
            // For text not in round-trip form, Convert.ToDateTime parses with the current culture.
            // It throws FormatException on text it cannot read, and InitSGSDKSetting does not
            // catch that.
            return Convert.ToDateTime(value);
        }

        /// <summary>
        /// "__Internal" binds to a native function linked statically into the player build, the
        /// Unity convention for iOS plugins. Where no such native symbol exists, a call fails with
        /// EntryPointNotFoundException.
        /// </summary>
        [DllImport("__Internal")]
        private static extern string CurIOSLang();

        /// <summary>
        /// Returns Unity's Application.systemLanguage, which reflects the operating system's
        /// language setting.
        /// </summary>
        public static SystemLanguage GetSystemLanguage()
        {
            return Application.systemLanguage;
        }

        /// <summary>
        /// Turns the Unity language into an ELanguage code, starting from EN and overwriting it
        /// only for the Chinese variants.
        /// </summary>
        private static ELanguage GetSystemLanguageToELanguage()
        {
            ELanguage nowLng = ELanguage.EN;

            switch (GetSystemLanguage())
            {
                // This case only breaks, so Korean keeps the initial EN value.
                case SystemLanguage.Korean:
                    break;

                // Traditional Chinese maps to TW.
                case SystemLanguage.ChineseTraditional:
                    nowLng = ELanguage.TW;
                    break;
                // The generic Chinese value falls through to the same CN assignment as
                // ChineseSimplified.
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.Chinese:
                    nowLng = ELanguage.CN;
                    break;

                // Every other language ends as EN, the same value nowLng started with.
                default:
                    nowLng = ELanguage.EN;
                    break;

            }

            return nowLng;
        }

        #endregion SDKSetting

        /// <summary> 보호자 설정 보호자 설정 </summary>  
        public static TRestTime RestTime = new TRestTime(true);
    }

}
