/*
 * Tracks the day count and the current period within a day, advances the period on a timer, and
 * raises events when a day starts, a day ends and the period changes. The day count is loaded from
 * PlayerPrefs on Awake, increased by StartDay and saved by EndDay. Finished activities push the
 * period timer forward, counting each sender only once per day.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TimeController : Singleton<TimeController>
{
    private int m_period;
    private float m_elapsedPeriodTime;
    private float m_periodTime;

    private List<System.Object> m_completedActivitiesForDay = new List<System.Object>();

	readonly string mainScene = "MiffysDay";

    public event DayPassageHandler OnDayStarted;
    public event DayPassageHandler OnDayEnd;

    public event TimePeriodHandler OnTimePeriodChange;
    
    public int Day { get; private set; }

    public enum TimePeriod { Morning, Afternoon, Evening, Night }
    public TimePeriod CurrentTimePeriod{ get { return (TimePeriod)m_period;} }

    public delegate void DayPassageHandler(int day);
    public delegate void TimePeriodHandler(TimePeriod timePeriod);

    void Awake()
    {
        // DayLength is split over the three period changes from Morning to Night, then scaled by
        // 60 to compare with frame time in seconds; e.g. 15 gives 5, then 300.
        m_periodTime = Singleton<GameConfigurationManager>.Instance.Gameplay.DayLength / 3f;
        Debug.Log("Period Time: " + m_periodTime);
        m_periodTime = m_periodTime * 60;
        Day = PlayerPrefs.GetInt("DaysElapsed");
    }

	IEnumerator StartDayDelayedRoutine() {
		yield return 0;
		StartDay();
		// Input returns 1.5 s after this. StartDay's own 6.5 s call still runs later and sets the
		// same value again.
		Invoke(nameof(EnableInput), 1.5f);
	}

	public void StartDayDelayed() {
		StartCoroutine(StartDayDelayedRoutine());
	}

	public void StartDay() {
		Invoke(nameof(EnableInput), 6.5f);
		m_completedActivitiesForDay.Clear();
		Day++;
		m_period = 0;
		m_elapsedPeriodTime = 0f;
		Singleton<UnlockManager>.Instance.EvaluateAll(EvaluationTrigger.Completion);
        if (OnDayStarted != null) {
            OnDayStarted(Day);
        }
	}

	void EnableInput() {
		WorldInteractionManager.GetInstance().SuspendInput = false;
	}
    
    public void EndDay()
    {
        Singleton<AnalyticsManager>.Instance.EnvironmentSleep();
        Singleton<UnlockManager>.Instance.EvaluateAll(EvaluationTrigger.Sleeping);
        if (OnDayEnd != null)
        {
            OnDayEnd(Day);
        }
        PlayerPrefs.SetInt("DaysElapsed", Day);
    }

    public bool AdvancePeriod()
    {
    	// Night is the last period; once there, this returns false and no event fires.
    	if (m_period < (int)TimePeriod.Night)
    	{
	        m_period++;

	        Debug.Log(string.Format("TimeController::AdvancePeriod - Moved to '{0}'.", CurrentTimePeriod));
	
	        if(OnTimePeriodChange != null)
	        {
	        	OnTimePeriodChange(CurrentTimePeriod);
	        }
	        
	        return true;
        }
        
        return false;
    }

    public void EndActivity(System.Object sender, float activityTimer) {
        if (!m_completedActivitiesForDay.Contains(sender)) {
            m_completedActivitiesForDay.Add(sender);
            // For example, an activityTimer of 2 adds 120 s to the period timer.
            m_elapsedPeriodTime += activityTimer * 60;
        }
    }

    void Update()
    {
        m_elapsedPeriodTime += Time.deltaTime;
        
        if(m_elapsedPeriodTime > m_periodTime)
        {
            AdvancePeriod();
            // The timer resets even at Night, where AdvancePeriod does nothing.
            m_elapsedPeriodTime = 0;
        }

        if(Input.GetKeyDown(KeyCode.Space))
        {
            AdvancePeriod();
        }
    }

    public void OverrideTime(float elapsedTime, float periodTime, TimePeriod period)
    {
        // The event fires before the fields change, so handlers still see the old
        // CurrentTimePeriod.
        if (period != CurrentTimePeriod && OnTimePeriodChange != null)
        {
          	OnTimePeriodChange(period);
        }

        m_elapsedPeriodTime = elapsedTime;
        m_periodTime = periodTime;
        m_period = (int)period;
    }
}
