using System;

namespace RenlaVik.Helpers
{
    /// <summary>
    /// Writes trace lines of the start-up and connection checks to the console (the device log).
    /// </summary>
    public static class DebugLogHelper
    {
        /// <summary>
        /// One line: class - method - message.
        /// </summary>
        public static void Log(string className, string methodName, string message)
        {
            Console.WriteLine(className + " - " + methodName + " - " + message);
        }
    }
}
