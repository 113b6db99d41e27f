/*
 * Pairs a schedule id with a site id as one argument.
 */
namespace ElraLor.Model
{
    public class DirectScheduleParameter
    {
        public System.Guid DirectScheduleId { get; set; }
        public System.Guid SiteId { get; set; }
    }
}
