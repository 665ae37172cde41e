using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Quarelix.Core.Utils
{
    /// <summary>Whether GetAllMessages appends the stack traces.</summary>
    public enum AppendStackTrace
    {
        No,
        Yes,
        /// <summary>Only when the exception is not known (see IsKnownException).</summary>
        YesIfUnknown
    }

    public static class ExceptionEx
    {
        /// <summary>
        /// True when ex or one of its inner exceptions is a condition the user can act on rather
        /// than a fault of the program: an IOException, an UnauthorizedAccessException or an
        /// ApplicationException.
        /// </summary>
        public static bool IsKnownException(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is IOException || e is UnauthorizedAccessException || e is ApplicationException)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The messages of ex and its inner exceptions, one a line, outermost first, optionally
        /// behind their type names and without repeats; then the stack traces when asked for, and
        /// the calling thread's frames from startFrameIndex on.
        /// </summary>
        public static string GetAllMessages(Exception ex, bool includeTypeNames, AppendStackTrace appendStackTrace, bool distinct, StackTrace callingThreadStackTrace = null, int startFrameIndex = 0)
        {
            StringBuilder sb = new StringBuilder();
            List<string> seen = new List<string>();
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (distinct && seen.Contains(e.Message))
                    continue;
                seen.Add(e.Message);
                if (includeTypeNames)
                    sb.Append(e.GetType().FullName).Append(": ");
                sb.AppendLine(e.Message);
            }

            if (appendStackTrace == AppendStackTrace.Yes || (appendStackTrace == AppendStackTrace.YesIfUnknown && !IsKnownException(ex)))
            {
                sb.AppendLine();
                for (Exception e = ex; e != null; e = e.InnerException)
                {
                    if (e.StackTrace != null)
                        sb.AppendLine(e.StackTrace);
                }
                if (callingThreadStackTrace != null)
                {
                    sb.AppendLine("--- calling thread's stack trace ---");
                    for (int i = startFrameIndex; i < callingThreadStackTrace.FrameCount; i++)
                        sb.Append(new StackTrace(callingThreadStackTrace.GetFrame(i)).ToString());
                }
            }
            return sb.ToString().TrimEnd();
        }
    }
}
