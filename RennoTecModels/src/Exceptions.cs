using System;

namespace RennoTec.Models
{
    /// <summary>
    /// The account service could not be reached.
    /// </summary>
    public class OfflineException : InvalidOperationException
    {
        public OfflineException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The account service answered a sign-in with an error.
    /// </summary>
    public class LoginException : Exception
    {
        public LoginException(string message) : base(message) { }
    }

    /// <summary>
    /// The account service knows no such login id.
    /// </summary>
    public class LoginFailedException : LoginException
    {
        public LoginFailedException(string message) : base(message) { }
    }

    /// <summary>
    /// The account has reached its device limit, so this device was not registered.
    /// </summary>
    public class RegistryDeviceException : LoginException
    {
        public RegistryDeviceException(string message) : base(message) { }
    }
}
