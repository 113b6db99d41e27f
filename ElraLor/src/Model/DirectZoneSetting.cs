/*
 * Zone settings model that also derives display strings for when the current heater state ends.
 * Both string properties read DirectSchedule's current and next periods and the site's local now,
 * then choose by CurrentMode. GetNextPeriodString turns the next period's start minute into either
 * HH:mm or a full date and time. Eco-type modes show OverrideDateTo instead, and the permanent
 * modes show a localized continuous text. With no DirectSchedule, or an unlisted mode, the result
 * is an empty string.
 */
using ElraLor.Common.Validation;
using System;
using System.ComponentModel.DataAnnotations;

namespace ElraLor.Model
{
    public class DirectZoneSetting : ValidatableBase
    {
        public Guid Id { get; set; }

        public short ComfortTemp { get; set; }
        public short EcoTemp { get; set; }
        public short CurrentMode { get; set; }

        public DateTime? OverrideDateTo { get; set; }

        public Guid ScheduleId { get; set; }

        public short LockStatus { get; set; }

        public DirectSchedule DirectSchedule { get; set; }

        /// <summary>
        /// True only when LockStatus equals the child-lock enum value; any other value reads as
        /// false.
        /// </summary>
        public bool IsApplianceChildLocked => LockStatus == (short)Common.Constants.ELockStatus.ChildLock;

        public string NextPeriodString
        {
            get
            {
                string nextPeriodString = string.Empty;

                if (DirectSchedule != null)
                {
                    DateTime nowTimeInSiteTZ = App.GetDateTimeForSiteTimeZone(DateTime.UtcNow);

                    var currentPeriod = DirectSchedule?.CurrentPeriod;
                    var nextPeriod = DirectSchedule?.NextPeriod;

                    // Off passes timeOnly false, so a next period on another weekday shows with
                    // its date; comfort-type modes force time only.
                    switch (CurrentMode)
                    {
                        case (short)Common.Constants.HeaterMode.Off:
                            nextPeriodString = $"{GetNextPeriodString(nowTimeInSiteTZ, currentPeriod, nextPeriod)}";
                            break;
                        case (short)Common.Constants.HeaterMode.Comf:
                        case (short)Common.Constants.HeaterMode.OvCo:
                        case (short)Common.Constants.HeaterMode.Instant:
                            nextPeriodString = $"{GetNextPeriodString(nowTimeInSiteTZ, currentPeriod, nextPeriod, true)}";
                            break;
                        case (short)Common.Constants.HeaterMode.Eco:
                        case (short)Common.Constants.HeaterMode.OvEc:
                        case (short)Common.Constants.HeaterMode.Warm:
                            // Without an override end time, eco-type modes leave the string empty.
                            if (OverrideDateTo!=null && OverrideDateTo.HasValue)
                            {
                                // OverrideDateTo is in site time, so it is compared with the
                                // site's today taken above.
                                if (OverrideDateTo.Value.Date == nowTimeInSiteTZ.Date)
                                {
                                    // Example: an override ending today at 18:30 shows "18:30",
                                    // while one ending on a later day shows dd-MMM-yyyy HH:mm.
                                    nextPeriodString = $"{OverrideDateTo.Value.ToString("HH:mm")}";
                                }
                                else
                                {
                                    nextPeriodString = $"{OverrideDateTo.Value.ToString("dd-MMM-yyyy HH:mm")}";
                                }
                            }
                            break;
                        case (short)Common.Constants.HeaterMode.Off_Permanent:
                        case (short)Common.Constants.HeaterMode.Eco_Permanent:
                        case (short)Common.Constants.HeaterMode.Comf_Permanent:
                            nextPeriodString = Resx.LanguageResources.Continuous;
                            break;
                        default:
                            break;
                    }
                }
                return nextPeriodString;
            }
        }

        /// <summary>
        /// Unlike NextPeriodString, this gives a value only in Off mode, always as time only. Every
        /// other mode returns an empty string.
        /// </summary>
        public string NextSchedulePeriodTimeString
        {
            get
            {
                string nextSchedulePeriodString = string.Empty;

                if (DirectSchedule != null)
                {
                    DateTime nowTimeInSiteTZ = App.GetDateTimeForSiteTimeZone(DateTime.UtcNow);

                    var currentPeriod = DirectSchedule?.CurrentPeriod;
                    var nextPeriod = DirectSchedule?.NextPeriod;

                    switch (CurrentMode)
                    {
                        case (short)Common.Constants.HeaterMode.Off:
                            nextSchedulePeriodString = $"{GetNextPeriodString(nowTimeInSiteTZ, currentPeriod, nextPeriod,true)}";
                            break;
                        default:
                            break;
                    }
                }
                return nextSchedulePeriodString;
            }
        }

        /// <summary>
        /// The result is empty unless both periods are present. StartTime is read as minutes after
        /// midnight, so 450 gives 07:30.
        /// </summary>
        private string GetNextPeriodString(DateTime dateTimeNow, DirectSchedulePeriod currentPeriod, DirectSchedulePeriod nextPeriod, bool timeOnly = false)
        {
            string nextperiodString = string.Empty;

            if (nextPeriod != null && currentPeriod != null)
            {
                // Same day - show time only, otherwise show full date and time
                if (currentPeriod.DayOfWeek == nextPeriod.DayOfWeek || timeOnly)
                {
                    var time = TimeSpan.FromMinutes(nextPeriod.StartTime);
                    // Only Hours and Minutes are printed, so whole days in the span are dropped:
                    // 1500 minutes prints 01:00.
                    nextperiodString = $"{$"{time.Hours.ToString("00")}:{time.Minutes.ToString("00")}"}";
                }
                else
                {
                    // The date is the day after the site's today, plus StartTime minutes; for
                    // example, 1350 gives 22:30 on that day.
                    var nextDate = dateTimeNow.Date.AddDays(1) + TimeSpan.FromMinutes(nextPeriod.StartTime);

                    nextperiodString = $"{nextDate.ToString("dd-MMM-yyyy HH:mm")}";
                }
            }
            return nextperiodString;
        }
    }
}
