/*
 * Lock states of an appliance or zone; NotLocked is zero and the default.
 */
namespace ElraLor.Common.Constants
{
    public enum ELockStatus
    {
        NotLocked,
        ChildLock
    }
}
