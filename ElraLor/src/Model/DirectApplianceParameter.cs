/*
 * Bundles an appliance id, site id and security code with a DirectAppliance object.
 */
namespace ElraLor.Model
{
    public class DirectApplianceParameter
    {
        public string Id { get; set; }
        public System.Guid SiteId { get; set; }
        public string SecurityCode { get; set; }
        public DirectAppliance DirectAppliance { get; set; }
    }
}
