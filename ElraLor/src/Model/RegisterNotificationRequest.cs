/*
 * Carries a registration id and a PnsHandle string for notification registration.
 */
namespace ElraLor.Model
{
    public class RegisterNotificationRequest
    {
        public string RegistrationId { get; set; }
        public string PnsHandle { get; set; }
    }
}
