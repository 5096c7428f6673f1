using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.ExceptionServices;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// The exception policy of the library. GenerateException and ReThrowException always throw,
    /// so every caller sees one exception family (GeneralException); HandleException and the two
    /// Trace methods only write a trace line and never throw.
    /// </summary>
    public static class ExceptionHelp
    {
        /// <summary>
        /// Throws e itself when it already is a GeneralException (its HResult and type are kept);
        /// any other exception is traced and wrapped in a GeneralException.
        /// </summary>
        public static void GenerateException(object sender, string method, Exception e, params string[] info)
        {
            if (!(e is GeneralException))
            {
                TraceException("Wrapped", sender, method, e, info);
                throw new GeneralException(e.Message, method, SenderName(sender), e);
            }
            ExceptionDispatchInfo.Capture(e).Throw();
        }

        /// <summary>
        /// Throws a GeneralException with the given message.
        /// </summary>
        public static void GenerateException(object sender, string method, string message)
        {
            throw new GeneralException(message, method, SenderName(sender));
        }

        /// <summary>
        /// Throws a GeneralException for a controller return code: HResult is the code and the
        /// message is the controller's last-error text. A code outside allowedCodes (when a list is
        /// given) is not expected for the call and is traced as well.
        /// </summary>
        public static void GenerateException(string file, string method, ReturnCodeRobAPI code,
                                             ReturnCodeRobAPI[] allowedCodes, string lastErrorText)
        {
            if (allowedCodes != null && Array.IndexOf(allowedCodes, code) < 0)
            {
                NetTrace.Write("[Dcl] {0}.{1}: unexpected return code 0x{2:X8}: {3}\n",
                               file, method, (int)code, lastErrorText);
            }
            throw new GeneralException((int)code, method, file, lastErrorText);
        }

        /// <summary>
        /// Throws the same exception object again, with its original stack trace.
        /// </summary>
        public static void ReThrowException(object sender, string method, Exception e, params string[] info)
        {
            ExceptionDispatchInfo.Capture(e).Throw();
        }

        /// <summary>
        /// Traces an exception that the caller handles itself.
        /// </summary>
        public static void HandleException(object sender, string method, Exception e, params string[] info)
        {
            TraceException("Handled", sender, method, e, info);
        }

        public static void TraceHandledSystemExceptions(object sender, string method, Exception e, params string[] info)
        {
            TraceException("Handled system", sender, method, e, info);
        }

        public static void TraceUnhandledSystemExceptions(object sender, string method, Exception e, params string[] info)
        {
            TraceException("Unhandled system", sender, method, e, info);
        }

        private static void TraceException(string kind, object sender, string method, Exception e, string[] info)
        {
            try
            {
                string context = info == null ? string.Empty : string.Join(" ", info);
                NetTrace.Write("[Dcl] {0} exception in {1}.{2}: {3} (0x{4:X8}) {5} {6}\n", kind,
                               SenderName(sender), method, e == null ? "null" : e.GetType().FullName,
                               e == null ? 0 : e.HResult, e == null ? string.Empty : e.Message, context);
            }
            catch (Exception)
            {
            }
        }

        private static string SenderName(object sender)
        {
            if (sender == null)
            {
                return string.Empty;
            }
            return sender as string ?? sender.GetType().FullName;
        }
    }

    /// <summary>
    /// Debug trace output of the library, written to System.Diagnostics.Trace. It never throws.
    /// </summary>
    public static class NetTrace
    {
        public static void Write(string text)
        {
            try
            {
                Trace.Write(text);
            }
            catch (Exception)
            {
            }
        }

        public static void Write(string format, params object[] args)
        {
            try
            {
                Trace.Write(string.Format(CultureInfo.InvariantCulture, format, args));
            }
            catch (Exception)
            {
            }
        }
    }
}
