using System;

namespace RennoTec.Models.API
{
    /// <summary>
    /// Addresses of the account service; RENNOTEC_SERVICE names the service (default: the stand-in on this machine).
    /// </summary>
    public static class NortaVioAuth
    {
        public static readonly Uri ServiceRoot = new Uri(Environment.GetEnvironmentVariable("RENNOTEC_SERVICE") ?? "http://127.0.0.1:5090/");

        public static string SignUpPath => new Uri(ServiceRoot, "signup").ToString();

        public static string StorePath => new Uri(ServiceRoot, "store").ToString();
    }
}
