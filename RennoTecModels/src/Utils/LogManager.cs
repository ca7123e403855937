using System.Diagnostics;

namespace RennoTec.Models.Utils
{
    public static class LogManager
    {
        public static readonly Logger Logger = new Logger();
    }

    /// <summary>
    /// Writes to the trace listeners.
    /// </summary>
    public class Logger
    {
        public void Debug(string text)
        {
            Trace.WriteLine(text, "Debug");
        }
    }
}
