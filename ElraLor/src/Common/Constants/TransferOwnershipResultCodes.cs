/*
 * Ownership transfer outcomes: Unsuccessful 0, Successful 1, NotPrimaryUser 2, ToUserDoesNotExist
 * 3.
 */
namespace ElraLor.Common.Constants
{
    public enum TransferOwnershipResultCodes
    {
        Unsuccessful, Successful, NotPrimaryUser, ToUserDoesNotExist
    }
}
