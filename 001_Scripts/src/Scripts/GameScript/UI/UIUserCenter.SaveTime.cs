using System;
using System.Globalization;

namespace RENNOTIA
{
	public partial class UIUserCenter {
		// a reminder keeps its day and takes the hour and minute picked in its dropdown ("HH:mm")
		void saveTime(ref DateTime time, string text) {
			DateTime picked;
			// Text that does not parse leaves time unchanged. Seconds always become 0.
			if (DateTime.TryParseExact (text, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out picked)) {
				time = new DateTime (time.Year, time.Month, time.Day, picked.Hour, picked.Minute, 0);
			}
		}
	}
}
