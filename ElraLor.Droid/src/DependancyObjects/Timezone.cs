/*
 * Returns the identifier of the device's local time zone as reported by TimeZoneInfo.Local.
 */
using System;
using ElraLor.Common.DependancyService;

[assembly: Xamarin.Forms.Dependency(typeof(ElraLor.Droid.DependancyObjects.Timezone))]

namespace ElraLor.Droid.DependancyObjects
{
	public class Timezone : ITimezone
	{
		public string GetTimeZone()
		{
			var tz = TimeZoneInfo.Local;

			var timeZone = tz.Id;

			return timeZone.ToString();
		}
	}
}
