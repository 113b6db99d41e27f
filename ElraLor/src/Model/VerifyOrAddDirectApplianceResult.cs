/*
 * Result code plus the appliance returned by a verify-or-add call.
 */
namespace ElraLor.Model
{
    public class VerifyOrAddDirectApplianceResult
    {
        public int ResultCode { get; set; }
        public DirectAppliance DirectAppliance { get; set; }
    }
}
