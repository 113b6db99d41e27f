/*
 * Account deletion outcomes; Successfull is zero and therefore the default value.
 */
namespace ElraLor.Common.Constants
{
    public enum DeleteAccountResult
    {
        Successfull,
        DeleteFromB2CFailed,
        DeleteFromDBFailedButB2CRemoved
    }
}
