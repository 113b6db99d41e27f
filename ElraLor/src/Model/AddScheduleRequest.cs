/*
 * Gathers input for creating a schedule on a site, optionally copying an existing one named by
 * CopyScheduleFromId and CopyScheduleFromName. Every property except RetryCount is stored through
 * SetProperty, and only the name and description carry [Required].
 */
using System;
using System.ComponentModel.DataAnnotations;
using ElraLor.Common.Validation;
using ElraLor.Resx;

namespace ElraLor.Model
{
    public class AddScheduleRequest : ValidatableBase
    {
        /// <summary>
        /// Stays Guid.Empty until set, since it has no initializer.
        /// </summary>
        private Guid _CopyScheduleFromId;

        public Guid CopyScheduleFromId
        {
            get
            {
                return _CopyScheduleFromId;
            }
            set
            {
                SetProperty(ref _CopyScheduleFromId, value);
            }
        }

        /// <summary>
        /// Starts as the localized LanguageResources.None text, so reading it before any set gives
        /// that text rather than null.
        /// </summary>
        string _CopyScheduleFromName = LanguageResources.None;

        public string CopyScheduleFromName
        {
            get
            {
                return _CopyScheduleFromName;
            }
            set
            {
                SetProperty(ref _CopyScheduleFromName, value);
            }
        }

        private Guid _SiteId;

        public Guid SiteId
        {
            get
            {
                return _SiteId;
            }
            set
            {
                SetProperty(ref _SiteId, value);
            }
        }

        string _ScheduleName;

        [Required]
        public string ScheduleName
        {
            get { return _ScheduleName; }
            set { SetProperty(ref _ScheduleName, value); }
        }

        string _ScheduleDescription;

        [Required]
        public string ScheduleDescription
        {
            get { return _ScheduleDescription; }
            set { SetProperty(ref _ScheduleDescription, value); }
        }

        public int RetryCount { get; set; }
    }
}
