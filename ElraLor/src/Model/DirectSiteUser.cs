/*
 * Describes a user's membership of a site and derives display text from the names and email.
 */
using System;

namespace ElraLor.Model
{
    public class DirectSiteUser
    {
        public Guid SiteId { get; set; }
        public string SiteName { get; set; }

        public string UserId { get; set; }
        private string _Email;
        public string Email
        {
            // Stored as given but always read lowercased; a null email reads as null.
            get => _Email?.ToLower();
            set => _Email = value;
        }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string RoleName { get; set; }
        public bool IsPendingInvitation { get; set; }

        public string FullName
        {
            get
            {
                // Falls back to the trimmed email only when both names are null or empty;
                // otherwise joins the trimmed names with a space, so FirstName "A" with a null
                // LastName gives "A ".
                if (string.IsNullOrEmpty(FirstName) && string.IsNullOrEmpty(LastName))
                    return Email?.Trim();
                else
                    return $"{FirstName?.Trim()} {LastName?.Trim()}";
            }
        }
        private string _Initials;

        public string Initials
        {
            get
            {
                // Uses the first letter of FirstName, else of the already lowercased Email,
                // upper-cased; with neither, "?". An empty FirstName and Email "abc" give "A".
                if (!string.IsNullOrEmpty(FirstName))
                    return FirstName.Substring(0, 1).ToUpper();
                else if(!string.IsNullOrEmpty(Email))
                    return Email.Substring(0, 1).ToUpper();
                else
                    return "?";
            }
            set => _Initials = value;
        }
        public string RoleType { get; set; }
        public bool CanDelete { get; set; }
    }
}
