/*
 * Site invitation outcomes; Unsuccessful is zero, so an unset result reads Unsuccessful.
 */
namespace ElraLor.Common.Constants
{
    public enum SiteInvitationResult
    {
        Unsuccessful,
        Successful, 
        UserAlreadyInvited, 
        UserAlreadyHasAccess, 
        UserTriedToInviteSelf
    }
}
