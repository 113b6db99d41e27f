/*
 * Id, display name and extra text for one list entry.
 */
namespace ElraLor.Model
{
    public class ListItem
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        // Extra information
        public string ExtraInfo { get; set; }
        public string TrimmedDisplayName
        {
            // Names longer than 37 characters become their first 37 plus "...", 40 in all. A null
            // DisplayName throws.
            get => DisplayName.Length <= 37 ? DisplayName : DisplayName.Substring(0, 37) + "...";
        }
    }
}
