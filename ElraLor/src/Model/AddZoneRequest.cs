/*
 * Wraps a DirectZone and a retry count for adding a zone; both are stored through SetProperty, and
 * ZoneDetails stays null until assigned.
 */
using ElraLor.Common.Validation;

namespace ElraLor.Model
{
    public class AddZoneRequest : ValidatableBase
    {
        private DirectZone _ZoneDetails;
        public DirectZone ZoneDetails
        {
            get { return _ZoneDetails; }
            set { SetProperty(ref _ZoneDetails, value); }
        }

        private int _RetryCount;
        public int RetryCount
        {
            get { return _RetryCount; }
            set { SetProperty(ref _RetryCount, value); }
        }
    }
}
