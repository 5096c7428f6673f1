using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    // Represents a pointer to the rapid code
    public class ProgramPointerBase
    {
        /// <summary>
        /// Position and routine are swapped freely through setters; only the tick is fixed at
        /// construction.
        /// </summary>
        private TextPos _ppPosition;
        private RoutineInfo _ppRoutine;
        private UInt32 _tick;

        // Gets or sets the text position of the program pointer
        public TextPos Position
        {
            get { return _ppPosition; }
            set { _ppPosition = value; }
        }

        // Gets the module of the program pointer
        public ModuleInfo Module
        {
            get
            {
                try
                {
                    // Throws through the helpers when no routine is set, since the module is read
                    // through the routine.
                    return _ppRoutine.ModuleInfo;
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "Module", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Module", e);
                }
                return null;
            }
        }

        // Gets or sets the routine of the program pointer
        public RoutineInfo Routine
        {
            get { return _ppRoutine; }
            set { _ppRoutine = value; }
        }

        // Gets the tick
        public UInt32 Tick
        {
            // No setter: a new tick means building a new pointer.
            get { return _tick; }
        }

        // Constructs a program pointer to the specified Position and Routine with the specified tick
        public ProgramPointerBase(TextPos ppPosition, RoutineInfo ppRoutine, UInt32 tick)
        {
            _ppPosition = ppPosition;
            _ppRoutine = ppRoutine;
            _tick = tick;
        }
    }

    public class ProgramPointer : ProgramPointerBase
    {
        RobExecutionType _robExeType;

        public RobExecutionType Type
        {
            get
            {
                return _robExeType;
            }
        }

        /// <summary>
        /// Without a tick argument the tick is 0.
        /// </summary>
        public ProgramPointer(TextPos ppPosition, RoutineInfo ppRoutine, RobExecutionType robExeType)
            : base(ppPosition, ppRoutine, 0)
        {
            _robExeType = robExeType;
        }

        public ProgramPointer(TextPos ppPosition, RoutineInfo ppRoutine, UInt32 tick, RobExecutionType robExeType)
            : base(ppPosition, ppRoutine, tick)
        {
            _robExeType = robExeType;
        }
    }

    public class MotionPointer : ProgramPointerBase
    {
        /// <summary>
        /// A motion pointer carries no execution type; apart from that it is the same as the base
        /// pointer, and the tick defaults to 0.
        /// </summary>
        public MotionPointer(TextPos ppPosition, RoutineInfo ppRoutine)
            : base(ppPosition, ppRoutine, 0)
        {
        }

        public MotionPointer(TextPos ppPosition, RoutineInfo ppRoutine, UInt32 tick)
            : base(ppPosition, ppRoutine, tick)
        {
        }
    }
}
