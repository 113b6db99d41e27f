/*
 * Describes a site with its name, zone count, connection state, time-zone fields, coordinates,
 * role name, a default flag and the primary user's email. All properties except NumberOfZones and
 * ConnectionState are stored through SetProperty; those two are plain auto-properties. Name alone
 * carries [Required].
 */
using ElraLor.Common.Validation;
using System;
using System.ComponentModel.DataAnnotations;

namespace ElraLor.Model
{
    public class DirectSite : ValidatableBase
    {
        private Guid _Id;
        public Guid Id
        {
            get { return _Id; }
            set { SetProperty(ref _Id, value); }
        }

        public int NumberOfZones { get; set; }
        public int ConnectionState { get; set; }

        private string _Name;
        [Required]
        public string Name
        {
            get { return _Name; }
            set { SetProperty(ref _Name, value); }
        }

        /// <summary>
        /// TimeZoneId, Timezone and TimeZoneName are three separate fields; nothing here keeps them
        /// consistent with each other, and TimeZoneId may be null.
        /// </summary>
        private int? _TimeZoneId;
        public int? TimeZoneId
        {
            get { return _TimeZoneId; }
            set { SetProperty(ref _TimeZoneId, value); }
        }

        private string _Timezone;
        public string Timezone
        {
            get { return _Timezone; }
            set { SetProperty(ref _Timezone, value); }
        }

        private string _TimeZoneName;
        public string TimeZoneName
        {
            get { return _TimeZoneName; }
            set { SetProperty(ref _TimeZoneName, value); }
        }

        /// <summary>
        /// Latitude and Longitude are nullable, so a site can have no coordinates; null here means
        /// unset, not zero.
        /// </summary>
        private double? _Latitude;
        public double? Latitude
        {
            get { return _Latitude; }
            set { SetProperty(ref _Latitude, value); }
        }

        private double? _Longitude;
        public double? Longitude
        {
            get { return _Longitude; }
            set { SetProperty(ref _Longitude, value); }
        }

        private string _RoleName;
        public string RoleName
        {
            get { return _RoleName; }
            set { SetProperty(ref _RoleName, value); }
        }

        private bool _IsDefault;
        public bool IsDefault
        {
            get { return _IsDefault; }
            set { SetProperty(ref _IsDefault, value); }
        }

        private string _PrimaryUserEmail;
        public string PrimaryUserEmail
        {
            get { return _PrimaryUserEmail; }
            set { SetProperty(ref _PrimaryUserEmail, value); }
        }
    }

}
