/*
 * Formats exceptions and plain messages as 'Label : value' lines for logging, one label per line.
 */
using System;
using System.Text;

namespace brataVia.Infrastructure
{
    public class LogUtility
    {
        public static string BuildExceptionMessage(Exception x)
        {
            var logException = x;
            // Only one level is unwrapped. When an inner exception exists its details replace the
            // outer one's, and deeper inner exceptions are not reported.
            if (x.InnerException != null)
                logException = x.InnerException;

            var stringBuilder = new StringBuilder();

            stringBuilder.AppendFormat("{0} : {1}", "Message", logException.Message).AppendLine();
            stringBuilder.AppendFormat("{0} : {1}", "Source", logException.Source).AppendLine();
            stringBuilder.AppendFormat("{0} : {1}", "Stack Trace", logException.StackTrace).AppendLine();
            stringBuilder.AppendFormat("{0} : {1}", "TargetSite", logException.TargetSite).AppendLine();

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Produces the same layout with only the Message line.
        /// </summary>
        public static string BuildMessage(string message)
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.AppendFormat("{0} : {1}", "Message", message).AppendLine();

            return stringBuilder.ToString();
        }
    }
}
