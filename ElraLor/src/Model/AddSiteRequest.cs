/*
 * Wraps a DirectSite and a retry count for adding a site; both are stored through SetProperty, and
 * SiteDetails stays null until assigned.
 */
using ElraLor.Common.Validation;

namespace ElraLor.Model
{
    public class AddSiteRequest : ValidatableBase
    {
        private DirectSite _SiteDetails;
        public DirectSite SiteDetails
        {
            get { return _SiteDetails; }
            set { SetProperty(ref _SiteDetails, value); }
        }

        private int _RetryCount;
        public int RetryCount
        {
            get { return _RetryCount; }
            set { SetProperty(ref _RetryCount, value); }
        }
    }
}
