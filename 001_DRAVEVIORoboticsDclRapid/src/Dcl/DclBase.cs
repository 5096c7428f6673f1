using System;
using System.Diagnostics;
using DRAVEVIO.Robotics.Dcl.EventLog;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Base of the classes that stand for a controller object. It gives the controller URL and
    /// the client identity, and the dispose pattern: Dispose() and the finalizer both reach the
    /// virtual Dispose(bool), whose overrides release their handles and call the base last.
    /// </summary>
    public abstract class DclBase : IDisposable
    {
        private const string CONTROLLER_URL = "/Controller";
        private static readonly uint _clientID = (uint)Process.GetCurrentProcess().Id;
        private bool _isDisposed;

        protected DclBase()
        {
        }

        ~DclBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// The prefix of every controller object URL, "/&lt;controller&gt;".
        /// </summary>
        public static string ControllerUrl
        {
            get { return CONTROLLER_URL; }
        }

        /// <summary>
        /// Identifies this client (the process) to the controller.
        /// </summary>
        public static uint ClientID
        {
            get { return _clientID; }
        }

        /// <summary>
        /// The URL of the controller the object belongs to.
        /// </summary>
        public string Url
        {
            get { return ControllerUrl; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Base of the event arguments; carries the time of the event.
    /// </summary>
    public class DclEventArgs : EventArgs
    {
        private DateTime _time;

        public DclEventArgs()
            : this(DateTime.Now)
        {
        }

        public DclEventArgs(DateTime time)
        {
            _time = time;
        }

        public DateTime Time
        {
            get { return _time; }
        }
    }

    public enum EventType
    {
        Report,
    }

    /// <summary>
    /// A controller event log style message: its type, domain, code and time.
    /// </summary>
    public class EventMessage : EventArgs
    {
        private EventType _type;
        private DomainType _domain;
        private int _code;
        private DateTime _time;

        public EventMessage(EventMessage msg)
            : this(msg._type, msg._domain, msg._code, msg._time)
        {
        }

        public EventMessage(EventType type, DomainType domain, int code, DateTime time)
        {
            _type = type;
            _domain = domain;
            _code = code;
            _time = time;
        }

        public EventType Type
        {
            get { return _type; }
        }

        public DomainType Domain
        {
            get { return _domain; }
        }

        public int Code
        {
            get { return _code; }
        }

        public DateTime Time
        {
            get { return _time; }
        }
    }

    /// <summary>
    /// Controller return codes (bit 31 set = error). Only the build results are named; every
    /// other code travels as its raw value.
    /// </summary>
    public enum ReturnCodeRobAPI : int
    {
        ERR_TP_BUILD_OK = 0x00048100,
        ERR_TP_BUILD_SYN_ERRORS = unchecked((int)0xC0048101),
        ERR_TP_BUILD_SEM_ERRORS = unchecked((int)0xC0048102),
    }

    /// <summary>
    /// Kind of a controller object listed by the ObjectBrowser. The module kinds have the numbers
    /// of Internal.ActiveDataProviderObjectType.
    /// </summary>
    public enum RobObjectInfoType
    {
        RobObjInfoTypeTask = 1,
        RobObjInfoTypeTaskCollection = 2,
        RobObjInfoTypeStaticTask = 3,
        RobObjInfoTypeSemiStaticTask = 4,
        ModuleProgram = 10,
        ModuleSystem = 11,
        ModuleDynProgram = 12,
        ModuleDynSystem = 13,
        Function = 20,
        Procedure = 21,
        Trap = 22,
    }

    /// <summary>
    /// One child object listed by the ObjectBrowser.
    /// </summary>
    public class RobObjectInfo
    {
        private string _name;
        private string _url;
        private RobObjectInfoType _type;

        public RobObjectInfo(string name, string url, RobObjectInfoType type)
        {
            _name = name;
            _url = url;
            _type = type;
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The absolute URL of the object.
        /// </summary>
        public string Url
        {
            get { return _url; }
        }

        public RobObjectInfoType Type
        {
            get { return _type; }
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl.EventLog
{
    public enum DomainType
    {
        System,
    }
}
