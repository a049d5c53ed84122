/*
 * Forwards a message with its category to the System.Diagnostics.Trace listeners.
 */
using System.Diagnostics;

namespace TordeZo.BuildingAcoustics.Core
{
    public static class Log
    {
        public static void Add(string message, string category)
        {
            Trace.WriteLine(message, category);
        }
    }
}
