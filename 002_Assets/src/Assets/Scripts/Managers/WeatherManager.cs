/*
 * Holds the current weather and raises StateChanged only when the value actually changes. Outside
 * Freemium, each day start sets Rain when the DaysElapsed pref is zero or the day-two box is
 * unopened, and Sun otherwise. Setting DayTwoBoxOpened to true switches to Sun at once. In
 * Freemium nothing subscribes.
 */
using System;
using UnityEngine;

public class WeatherManager : MonoBehaviour
{
	public event System.Action<WeatherState> StateChanged;

	private WeatherState m_state;

	[SerializeField]
	private TutorialManager m_tutorialManager;

	private void Awake()
	{
		if(IAPManager.Freemium) return;

		Singleton<TimeController>.Instance.OnDayStarted += DayStarted;

		m_tutorialManager.ValueSet += ( key, value ) =>
		{
			if( key == "DayTwoBoxOpened" && value == true )
			{
				State = WeatherState.Sun;
			}
		};
	}

	private void DayStarted( int day )
	{
		if( PlayerPrefs.GetInt( "DaysElapsed") == 0 )
		{
			State = WeatherState.Rain;
		}
		else if( m_tutorialManager.DayTwoBoxOpened )
		{
			State = WeatherState.Sun;
		}
		else
		{
			State = WeatherState.Rain;
		}
	}

	private void OnDestroy()
	{
		Singleton<TimeController>.Instance.OnDayStarted -= DayStarted;
	}

	public WeatherState State
	{
		get
		{
			return m_state;
		}
		private set
		{
			if( m_state != value )
			{
				m_state = value;
				if( StateChanged != null )
				{
					StateChanged( m_state );
				}
			}
		}
	}
}
