// Stand-in for the larger system's diagnosis service; not part of the transformer.
using System;
using System.Diagnostics;

namespace Siemens.Welrator.Hmi.Utah.SystemDiagnosis
{
    /// <summary>
    /// Where a message goes.
    /// </summary>
    public enum OutputChannels
    {
        /// <summary>
        /// Messages for developers.
        /// </summary>
        Debug
    }

    /// <summary>
    /// Reports errors of the system.
    /// </summary>
    public static class ErrorService
    {
        /// <summary>
        /// Reports an exception to the trace.
        /// </summary>
        public static void AddMessage(object sender, OutputChannels channel, Exception exception)
        {
            Trace.WriteLine(sender?.GetType().FullName + ": " + exception, channel.ToString());
        }
    }
}
