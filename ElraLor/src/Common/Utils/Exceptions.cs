/*
 * Declares application-specific exception types, each of which carries only a message and an
 * optional inner exception. Callers tell the failure cases apart by catching the specific type.
 * None of them derives from the framework exceptions named in their doc comments, so a catch for
 * UnauthorizedAccessException or TimeoutException will not catch NoAccessException or
 * DeviceDidNotReplyException.
 */
using System;

namespace ElraLor.Common.Utils
{
    /// <summary>
    /// <see cref="UnauthorizedAccessException"/>
    /// </summary>
    public class NoAccessException : Exception
    {
        public NoAccessException(string message) : base(message)
        {
        }

        public NoAccessException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Adds no data beyond the message, so any identifier of the missing item has to be written
    /// into the message text.
    /// </summary>
    public class ItemNoLongerExistsException : Exception
    {
        public ItemNoLongerExistsException(string message) : base(message)
        {
        }

        public ItemNoLongerExistsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// <see cref="TimeoutException"/>
    /// </summary>
    public class DeviceDidNotReplyException : Exception
    {
        public DeviceDidNotReplyException(string message) : base(message)
        {
        }

        public DeviceDidNotReplyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A direct subclass of Exception, so only a catch for this type or for Exception itself
    /// handles it.
    /// </summary>
    public class TokenFetchException : Exception
    {
        public TokenFetchException(string message) : base(message)
        {
        }

        public TokenFetchException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Thrown when a call needs the network and the device has no internet connection.
    /// </summary>
    public class NoInternetException : Exception
    {
        public NoInternetException(string message) : base(message)
        {
        }

        public NoInternetException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
