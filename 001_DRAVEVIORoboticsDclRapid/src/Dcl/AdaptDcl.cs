/*
 * Wraps the native controller calls of AdaptDcl.dll as static methods: configuration reads and
 * writes, operating mode, environment variables, object-browser children and an event client. Each
 * wrapper starts with a result code of 0 and makes the native call inside a try block, handing any
 * managed exception to ExceptionHelp.GenerateException. It then passes the code to CheckResult,
 * which reports error codes together with the text from GetLastErrorGeneral. Returned strings are
 * copied and released through TakeString, and child blocks through FreeChildren. The client id
 * from EventServerConnect is what Subscribe, WaitEvent, Unsubscribe and EventServerDisconnect
 * take.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Class AdaptDcl that wraps the unmanaged controller services of AdaptDcl.dll: configuration,
    /// operating mode, environment variables, the object browser and the event server. Strings
    /// it returns are freed with its own FreeString.
    /// </summary>
    internal abstract class AdaptDcl
    {
        /// <summary>
        /// Source name passed with every GenerateException call from this class.
        /// </summary>
        private const string THIS = "Dcl/AdaptDcl.cs";

        /// <summary>
        /// Returned by WaitEvent when no event came in time.
        /// </summary>
        private const uint RET_NOT_FOUND = 0xC0049000;

        /// <summary>
        /// One element of the block GetChildren returns; the block is walked by the element size
        /// the native side reports.
        /// </summary>
        [StructLayout(LayoutKind.Sequential), ComVisible(false)]
        private struct ObjectItem
        {
            /// <summary>
            /// Native UTF-16 string read with PtrToStringUni; it belongs to the block, so it is
            /// released by FreeChildren, not FreeString.
            /// </summary>
            public IntPtr name;
            public IntPtr url;
            /// <summary>
            /// Cast directly to RobObjectInfoType, so the native numbering must match that enum.
            /// </summary>
            public int type;
        }

        #region DLL Import Definitions

        /// <summary>
        /// CharSet.Unicode sends managed strings as UTF-16, which matches the PtrToStringUni reads
        /// of the returned pointers.
        /// </summary>
        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "CfgReadData", CharSet = CharSet.Unicode)]
        private static extern uint AdaptCfgReadData(string url, out IntPtr value);

        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "CfgWriteData", CharSet = CharSet.Unicode)]
        private static extern uint AdaptCfgWriteData(string url, string value);

        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "GetOperatingMode")]
        private static extern uint AdaptGetOperatingMode(out int mode);

        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "GetEnvVariable", CharSet = CharSet.Unicode)]
        private static extern uint AdaptGetEnvVariable(string name, out IntPtr value);

        /// <summary>
        /// Returns a block of count elements, each size bytes apart, that the caller must release
        /// with FreeChildren.
        /// </summary>
        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "GetChildren", CharSet = CharSet.Unicode)]
        private static extern uint AdaptGetChildren(string url, out IntPtr items, out int count, out int size);

        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "FreeChildren")]
        private static extern void AdaptFreeChildren(IntPtr items, int count);

        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "EventServerConnect")]
        private static extern uint AdaptEventServerConnect(out int client);

        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "EventServerDisconnect")]
        private static extern void AdaptEventServerDisconnect(int client);

        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "Subscribe", CharSet = CharSet.Unicode)]
        private static extern uint AdaptSubscribe(int client, string url, string resource, string param,
                                                  out int subscription);

        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "Unsubscribe")]
        private static extern uint AdaptUnsubscribe(int client, int subscription);

        /// <summary>
        /// On return, subscription identifies which Subscribe result produced the event, and data
        /// is a native string to be freed.
        /// </summary>
        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "WaitEvent")]
        private static extern uint AdaptWaitEvent(int client, int timeoutMs, out int subscription, out IntPtr data,
                                                  out int status, out uint tick);

        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "FreeString")]
        private static extern void FreeString(IntPtr str);

        /// <summary>
        /// A non-negative return means text holds a native string that must be freed with
        /// FreeString.
        /// </summary>
        [DllImport("AdaptDcl.dll", SetLastError = false, EntryPoint = "GetLastErrorInfoGeneral")]
        private static extern int GetLastErrorInfoGeneral(out IntPtr text);

        #endregion

        /// <summary>
        /// Private constructor on an abstract class means no instances exist; every member is used
        /// statically.
        /// </summary>
        private AdaptDcl()
        {
        }

        internal static string CfgReadData(string url)
        {
            // If the native call throws before assigning, res stays 0, so CheckResult sees 0
            // rather than a stale code.
            uint res = 0;
            string value = string.Empty;
            try
            {
                IntPtr valuePtr;
                res = AdaptCfgReadData(url, out valuePtr);
                // TakeString frees valuePtr only on a non-error, non-null result, so this method
                // never frees it itself.
                value = TakeString(res, valuePtr);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(THIS, "CfgReadData", ex);
            }
            // Runs after the try so that an error code returned normally, not just a thrown
            // exception, is reported.
            CheckResult("CfgReadData", res);
            return value;
        }

        internal static void CfgWriteData(string url, string value)
        {
            uint res = 0;
            try
            {
                res = AdaptCfgWriteData(url, value);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(THIS, "CfgWriteData", ex);
            }
            CheckResult("CfgWriteData", res);
        }

        internal static int GetOperatingMode()
        {
            uint res = 0;
            // Stays 0 if the native call throws.
            int mode = 0;
            try
            {
                res = AdaptGetOperatingMode(out mode);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(THIS, "GetOperatingMode", ex);
            }
            CheckResult("GetOperatingMode", res);
            return mode;
        }

        internal static string GetEnvVariable(string name)
        {
            uint res = 0;
            string value = string.Empty;
            try
            {
                IntPtr valuePtr;
                res = AdaptGetEnvVariable(name, out valuePtr);
                value = TakeString(res, valuePtr);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(THIS, "GetEnvVariable", ex);
            }
            CheckResult("GetEnvVariable", res);
            return value;
        }

        /// <summary>
        /// Lists the children of the object at url as RobObjectInfo items.
        /// </summary>
        internal static ArrayList GetChildren(string url)
        {
            uint res = 0;
            ArrayList children = new ArrayList();
            try
            {
                IntPtr items;
                int count, size;
                // count and size are read only when the call succeeded and items is non-null;
                // otherwise the list is returned empty after CheckResult.
                res = AdaptGetChildren(url, out items, out count, out size);
                if (Adapt.Succeeded(res) && items != IntPtr.Zero)
                {
                    try
                    {
                        for (int i = 0; i < count; i++)
                        {
                            // The address steps by the size reported by the native side, not
                            // Marshal.SizeOf; for example, with size 24, i = 2 reads at items +
                            // 48.
                            ObjectItem item = (ObjectItem)Marshal.PtrToStructure(
                                new IntPtr(items.ToInt64() + (long)i * size), typeof(ObjectItem));
                            // Both strings are copied into managed memory here, before the finally
                            // block frees the native block.
                            children.Add(new RobObjectInfo(Marshal.PtrToStringUni(item.name),
                                                           Marshal.PtrToStringUni(item.url),
                                                           (RobObjectInfoType)item.type));
                        }
                    }
                    finally
                    {
                        // The finally block releases the block even if marshaling an element
                        // throws partway through.
                        AdaptFreeChildren(items, count);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(THIS, "GetChildren", ex);
            }
            CheckResult("GetChildren", res);
            return children;
        }

        internal static int EventServerConnect()
        {
            uint res = 0;
            // Stays -1 if the native call throws before assigning the client.
            int client = -1;
            try
            {
                res = AdaptEventServerConnect(out client);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(THIS, "EventServerConnect", ex);
            }
            CheckResult("EventServerConnect", res);
            return client;
        }

        /// <summary>
        /// The native disconnect returns no code, so only managed exceptions are reported and
        /// CheckResult is not called.
        /// </summary>
        internal static void EventServerDisconnect(int client)
        {
            try
            {
                AdaptEventServerDisconnect(client);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(THIS, "EventServerDisconnect", ex);
            }
        }

        internal static int Subscribe(int client, string url, string resource, string param)
        {
            uint res = 0;
            int subscription = 0;
            try
            {
                res = AdaptSubscribe(client, url, resource, param, out subscription);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(THIS, "Subscribe", ex);
            }
            CheckResult("Subscribe", res);
            return subscription;
        }

        internal static void Unsubscribe(int client, int subscription)
        {
            uint res = 0;
            try
            {
                res = AdaptUnsubscribe(client, subscription);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(THIS, "Unsubscribe", ex);
            }
            CheckResult("Unsubscribe", res);
        }

        /// <summary>
        /// Waits up to timeoutMs for the next event of the client. Returns false when none came in
        /// time.
        /// </summary>
        internal static bool WaitEvent(int client, int timeoutMs, out int subscription, out string data,
                                       out int status, out uint tick)
        {
            uint res = 0;
            // Every out parameter must be assigned before any return, so these defaults are what
            // the caller gets if the native call throws.
            subscription = 0;
            data = string.Empty;
            status = 0;
            tick = 0;
            try
            {
                IntPtr dataPtr;
                res = AdaptWaitEvent(client, timeoutMs, out subscription, out dataPtr, out status, out tick);
                // data is empty when Adapt.IsError flags res or no pointer came back.
                data = TakeString(res, dataPtr);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(THIS, "WaitEvent", ex);
            }
            // The timeout code is checked before CheckResult so a quiet wait returns false instead
            // of being reported as a failure.
            if (res == RET_NOT_FOUND)
            {
                return false;
            }
            CheckResult("WaitEvent", res);
            return true;
        }

        /// <summary>
        /// Copies a returned string and frees the native one; a failed call or a null pointer
        /// gives an empty string.
        /// </summary>
        private static string TakeString(uint res, IntPtr str)
        {
            // On an error code the pointer is neither read nor freed.
            if (Adapt.IsError(res) || str == IntPtr.Zero)
            {
                return string.Empty;
            }
            string value = Marshal.PtrToStringUni(str);
            FreeString(str);
            return value;
        }

        private static void CheckResult(string method, uint res)
        {
            if (Adapt.IsError(res))
            {
                // res is cast to ReturnCodeRobAPI, and the native last-error text is added as the
                // message.
                ExceptionHelp.GenerateException(THIS, method, (ReturnCodeRobAPI)res, null, GetLastErrorGeneral(res));
            }
        }

        [SuppressUnmanagedCodeSecurity]
        private static string GetLastErrorGeneral(uint hRes)
        {
            // Fallback message formatted in decimal; for example, the timeout code 0xC0049000
            // gives "RobAPI return code: 3221524480".
            string sRes = string.Format("RobAPI return code: {0}", hRes.ToString());
            try
            {
                IntPtr pString;
                // Only a non-negative native return replaces the fallback, and the native text is
                // freed right after it is copied.
                if (GetLastErrorInfoGeneral(out pString) >= 0)
                {
                    sRes = Marshal.PtrToStringUni(pString);
                    FreeString(pString);
                }
            }
            catch (Exception)
            {
            }
            // Any exception while fetching the text is swallowed, so the fallback message is
            // returned instead.
            return sRes;
        }
    }
}
