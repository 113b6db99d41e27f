namespace ElraLor.Model
{
    public class DirectZoneParameter
    {
        public System.Guid ZoneId { get; set; }
        public System.Guid SiteId { get; set; }
    }
}
