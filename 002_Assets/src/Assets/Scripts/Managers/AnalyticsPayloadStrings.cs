/// <summary>
/// String keys for analytics data. AnalyticsManager uses the sleep and delivery "User" and
/// "Session" keys as PlayerPrefs keys for its counters; the global, activity
/// end/exit/finished/session-ended and timer keys are declared alongside them.
/// </summary>
public class AnalyticPayloadStrings
{
  public const string SleepCounterUser = "SleepCounterUser";
  public const string SleepCounterGlobal = "SleepCounterGlobal";
  public const string SleepCounterSession = "SleepCounterSession";

  public const string DeliveryCounterUser = "DeliveryCounterUser";
  public const string DeliveryCounterGlobal = "DeliveryCounterGlobal";
  public const string DeliveryCounterSession = "DeliveryCounterSession";

  public const string ActivityEnd = "ActivityEnd";
  public const string ActivityExit = "ActivityExit";
  public const string ActivityFinished = "ActivityFinished";
  public const string ActivitySessionEnded = "ActivitySessionEnded";

  public const string ActivityExitTimer = "ActivityExitTimer";
  public const string ActivityFinishedTimer = "ActivityFinishedTimer";
  public const string ActivitySessionEndedTimer = "ActivitySessionEndedTimer";
}
