/*
 * User profile with derived role and full name.
 */
namespace ElraLor.Model
{
    public class User
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string IsActive { get; set; }
        public UserGroup Group { get; set; }
        public bool TermsAccepted { get; set; }
        /// <summary>
        /// The role is the group type's name, or "Consumer" when the group, its type or that name
        /// is null.
        /// </summary>
        public string UserRole => Group?.GroupType?.Name ?? "Consumer";
        /// <summary>
        /// A missing name part still leaves the space: FirstName "Ann" alone gives "Ann " with a
        /// trailing space.
        /// </summary>
        public string FullName => $"{FirstName} {LastName}";
    }
}
