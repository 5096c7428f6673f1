using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Number of program cycles a start runs; the value is the controller's cycle count.
    /// </summary>
    public enum ExecutionCycle
    {
        ONCE = 1,
    }

    /// <summary>
    /// Raised when the positions of the program cannot be modified; tells why and in which task.
    /// </summary>
    public class ModPosException : GeneralException
    {
        public enum ProblemReason
        {
            CtrStateOutOfSynch,
            ProgramNotLoaded,
            ProgramRunning,
            ProgramLoadAmbigious,
            FileAccessError,
            CtrlStateNotCommanded,
            NotFound,
            OutOfRange,
            NoPlaneTcp,
        }

        private ProblemReason _reason;
        private string _taskName;

        /// <summary>
        /// code is the controller return code; detail, when given, is added to the message.
        /// </summary>
        public ModPosException(int code, string method, string file, ProblemReason reason, string taskName,
                               string detail)
            : base(code, method, file, string.Format("Modify positions failed: {0} (task {1}){2}", reason,
                                                     taskName, detail == null ? string.Empty : ": " + detail))
        {
            _reason = reason;
            _taskName = taskName;
        }

        public ProblemReason Reason
        {
            get { return _reason; }
        }

        /// <summary>
        /// The task the controller reported the problem for.
        /// </summary>
        public string TaskName
        {
            get { return _taskName; }
        }
    }
}
