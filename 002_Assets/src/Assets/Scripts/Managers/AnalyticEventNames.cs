/// <summary>
/// Constant event-name strings for analytics: three counters (sleep, delivery, book) and eleven
/// activities. AnalyticsManager passes eight of the activity names to its private StartActivity
/// when the matching activity begins; this class has no logic of its own.
/// </summary>
public class AnalyticEventNames
{
  public const string SleepCounter = "com.st.miffy.sleepCounter";
  public const string DeliveryCounter = "com.st.miffy.deliveryCounter";
  public const string BookCounter = "com.st.miffy.bookCounter";

  public const string BathActivity = "com.st.miffy.bathActivity";
  public const string KiteActivity = "com.st.miffy.kiteActivity";
  public const string TeethActivity = "com.st.miffy.teethActivity";
  public const string DreamActivity = "com.st.miffy.dreamActivity";
  public const string BlocksActivity = "com.st.miffy.blockActivity";
  public const string BakingActivity = "com.st.miffy.bakingActivity";
  public const string ToiletActivity = "com.st.miffy.toiletActivity";
  public const string SnuffyActivity = "com.st.miffy.snuffyActivity";
  public const string GardenActivity = "com.st.miffy.gardenActivity";
  public const string ScooterActivity = "com.st.miffy.scooterActivity";
  public const string DressingActivity = "com.st.miffy.dressingActivity";
}
