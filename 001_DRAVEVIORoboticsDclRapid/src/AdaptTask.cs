/*
 * Wraps the exports of one native per-task library through P/Invoke and turns their results into
 * managed values. Each internal static method makes one native call with a task client handle,
 * copies any returned UTF-16 strings or element arrays into managed objects, and releases the
 * native memory with the matching free export. It then passes an error status, together with the
 * return codes allowed for that call, to ExceptionHelp. Connect produces the handle that every
 * other method takes until Disconnect, and the class keeps no per-client state of its own. In
 * every method the native buffers are freed in a finally block, which runs before the status is
 * checked, and out values are assigned only after that check returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.EventLog;


namespace DRAVEVIO.Robotics.Dcl.Rapid
{
  /// <summary>
  /// Class AdaptTask that wraps the unmanaged methods of one RAPID task (AdaptRapidTask.dll).
  /// Every string that the DLL hands back is copied and then freed with its FreeString.
  /// </summary>
  internal abstract class AdaptTask
  {
    /// <summary>
    /// Native array elements. Natural alignment: the arrays are walked by the element size that
    /// the native side reports, never by Marshal.SizeOf.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct PickListHeadItem
    {
      /// <summary>
      /// Pointer to a UTF-16 headline inside the native array; TaskGetPickListHead copies it with
      /// PtrToString before FreePickListHead releases the block, so the pointer must not be kept
      /// past that call.
      /// </summary>
      public IntPtr headline;
      /// <summary>
      /// Kept beside the headline in the PickListCategory built for this element.
      /// </summary>
      public int listNo;
    }

    /// <summary>
    /// One element of the array from GetPickList; TaskGetPickList copies both strings, passes
    /// parameter and alternative through unchanged and turns keyword into a bool that is true for
    /// any nonzero value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct PickListItem
    {
      /// <summary>
      /// Native UTF-16 pointers; a zero pointer becomes an empty string through PtrToString rather
      /// than null.
      /// </summary>
      public IntPtr name;
      public IntPtr instruction;
      public int parameter;
      public int alternative;
      public int keyword;
    }

    /// <summary>
    /// One element of the GetServiceRoutines array; isServiceRoutine crosses as an int and any
    /// nonzero value becomes true in ServiceRoutineInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct ServiceRoutineItem
    {
      public IntPtr name;
      public IntPtr url;
      public int isServiceRoutine;
    }

    /// <summary>
    /// One element of the GetMechUnits array; type is cast straight to MechXType, so any int the
    /// native side sends is kept, whether or not the enum names it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MechUnitItem
    {
      public IntPtr name;
      public int type;
    }

    /// <summary>
    /// One element of the GetBuildErrors array; task and module are string pointers, line and
    /// column are copied as unsigned values, and code becomes the number of the EventMessage built
    /// for the error.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct BuildErrorItem
    {
      /// <summary>
      /// Both string pointers belong to the native array and are read before FreeBuildErrors runs.
      /// </summary>
      public IntPtr task;
      public IntPtr module;
      public uint line;
      public uint column;
      public int code;
    }

    #region RobAPI communication

    /// <summary>
    /// Every DllImport below resolves against this library name, so all exports must come from the
    /// same DLL.
    /// </summary>
    private const string DLL = "AdaptRapidTask.dll";

    /// <summary>
    /// The url crosses as UTF-16 because of CharSet.Unicode; the native side writes the new handle
    /// into client through the reference.
    /// </summary>
    [DllImport(DLL, EntryPoint = "Connect", CharSet = CharSet.Unicode)]
    private static extern uint NConnect(string url, ref int client, uint clientID);

    /// <summary>
    /// Returns nothing, so Disconnect can report only managed marshalling failures, not a native
    /// status.
    /// </summary>
    [DllImport(DLL, EntryPoint = "Disconnect")]
    private static extern void NDisconnect(int client);

    [DllImport(DLL, EntryPoint = "GetTaskId")]
    private static extern uint NGetTaskId(int client, ref int id);

    [DllImport(DLL, EntryPoint = "GetTaskState")]
    private static extern uint NGetTaskState(int client, ref int state);

    /// <summary>
    /// The native side allocates the name and hands back its pointer; the wrapper copies it and
    /// releases it with Adapt.FreeString.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetProgramName")]
    private static extern uint NGetProgramName(int client, ref IntPtr name);

    [DllImport(DLL, EntryPoint = "SetProgramName", CharSet = CharSet.Unicode)]
    private static extern uint NSetProgramName(int client, string name);

    [DllImport(DLL, EntryPoint = "GetExecutionState")]
    private static extern uint NGetExecutionState(int client, ref int state);

    [DllImport(DLL, EntryPoint = "GetMotionTaskSynchronizedState")]
    private static extern uint NGetMotionTaskSyncState(int client, ref int state);

    [DllImport(DLL, EntryPoint = "GetMotionPointerSynchronizedState")]
    private static extern uint NGetMotionPointerSyncState(int client, ref int state);

    /// <summary>
    /// The four ints are start row, start column, end row and end column of the pointer's span;
    /// tick is handed to the caller as its id.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetPCPPosition")]
    private static extern uint NGetPCPPosition(int client, ref int sr, ref int sc, ref int er, ref int ec,
                                               ref IntPtr module, ref IntPtr routine, ref int execType, ref uint tick);

    /// <summary>
    /// Same span layout as GetPCPPosition but without an execution type.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetMotionPointer")]
    private static extern uint NGetMotionPointer(int client, ref int sr, ref int sc, ref int er, ref int ec,
                                                 ref IntPtr module, ref IntPtr routine, ref uint tick);

    [DllImport(DLL, EntryPoint = "GetProductionEntryPoint")]
    private static extern uint NGetProductionEntryPoint(int client, ref IntPtr name);

    [DllImport(DLL, EntryPoint = "GetEntryPoint")]
    private static extern uint NGetEntryPoint(int client, ref IntPtr name);

    [DllImport(DLL, EntryPoint = "SetEntryPoint", CharSet = CharSet.Unicode)]
    private static extern uint NSetEntryPoint(int client, string name);

    /// <summary>
    /// Both names cross as UTF-16; the target value comes back as an allocated string pointer.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetRobTargetEx", CharSet = CharSet.Unicode)]
    private static extern uint NGetRobTargetEx(int client, string tool, string wobj, ref IntPtr value);

    [DllImport(DLL, EntryPoint = "GetJointTarget")]
    private static extern uint NGetJointTarget(int client, ref IntPtr value);

    /// <summary>
    /// An int enum array is blittable, so it is pinned and the native side writes into it.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetExternalJointState")]
    private static extern uint NGetExternalJointState(int client, int axes, [In, Out] RobJointState[] states, int capacity);

    [DllImport(DLL, EntryPoint = "SetPCPToPosition", CharSet = CharSet.Unicode)]
    private static extern uint NSetPCPToPosition(int client, string module, int sr, int sc, int er, int ec);

    [DllImport(DLL, EntryPoint = "SetPCPToRoutine", CharSet = CharSet.Unicode)]
    private static extern uint NSetPCPToRoutine(int client, string routine);

    [DllImport(DLL, EntryPoint = "SetPCPToRoutineByUrl", CharSet = CharSet.Unicode)]
    private static extern uint NSetPCPToRoutineByUrl(int client, string url);

    [DllImport(DLL, EntryPoint = "SetToRoutineAtUserLevel", CharSet = CharSet.Unicode)]
    private static extern uint NSetToRoutineAtUserLevel(int client, string routine);

    [DllImport(DLL, EntryPoint = "GetPCPInstructionStatus")]
    private static extern uint NGetPCPInstructionStatus(int client, ref int status);

    [DllImport(DLL, EntryPoint = "AbortExecutionLevel")]
    private static extern uint NAbortExecutionLevel(int client);

    [DllImport(DLL, EntryPoint = "GetExecutionType")]
    private static extern uint NGetExecutionType(int client, ref int type);

    [DllImport(DLL, EntryPoint = "GetExecutionLevel")]
    private static extern uint NGetExecutionLevel(int client, ref int level);

    /// <summary>
    /// loadMode is the LoadMode enum cast to int; buildStatus is written back through the reference
    /// and returned as a BuildStatusType.
    /// </summary>
    [DllImport(DLL, EntryPoint = "LoadModule", CharSet = CharSet.Unicode)]
    private static extern uint NLoadModule(int client, string path, int loadMode, ref int buildStatus);

    [DllImport(DLL, EntryPoint = "SaveModule", CharSet = CharSet.Unicode)]
    private static extern uint NSaveModule(int client, string module, string path, string fileName);

    [DllImport(DLL, EntryPoint = "DeleteModule", CharSet = CharSet.Unicode)]
    private static extern uint NDeleteModule(int client, string module);

    [DllImport(DLL, EntryPoint = "GetPossibleModuleAttributes")]
    private static extern uint NGetPossibleModuleAttributes(int client, int filterIn, ref int filterOut, ref int possible);

    /// <summary>
    /// The native side returns the array start, the element count and the element size; the start
    /// pointer and the same count are then passed to FreePickListHead.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetPickListHead")]
    private static extern uint NGetPickListHead(int client, out IntPtr items, ref int count, ref int size);

    [DllImport(DLL, EntryPoint = "FreePickListHead")]
    private static extern void NFreePickListHead(IntPtr items, int count);

    /// <summary>
    /// listNo picks which list is read; the returned array is released with FreePickList.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetPickList")]
    private static extern uint NGetPickList(int client, int listNo, out IntPtr items, ref int count, ref int size);

    [DllImport(DLL, EntryPoint = "FreePickList")]
    private static extern void NFreePickList(IntPtr items, int count);

    /// <summary>
    /// all is a 0 or 1 flag built from a bool by the wrapper.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetServiceRoutines")]
    private static extern uint NGetServiceRoutines(int client, int all, out IntPtr items, ref int count, ref int size);

    [DllImport(DLL, EntryPoint = "FreeServiceRoutines")]
    private static extern void NFreeServiceRoutines(IntPtr items, int count);

    [DllImport(DLL, EntryPoint = "UnloadProgram")]
    private static extern uint NUnloadProgram(int client);

    /// <summary>
    /// unloadExisting crosses as 0 or 1, as BOOL-style flags do throughout this import list.
    /// </summary>
    [DllImport(DLL, EntryPoint = "LoadProgram", CharSet = CharSet.Unicode)]
    private static extern uint NLoadProgram(int client, string path, int loadMode, int unloadExisting, ref int buildStatus);

    [DllImport(DLL, EntryPoint = "LoadS4Program", CharSet = CharSet.Unicode)]
    private static extern uint NLoadS4Program(int client, string path, ref int buildStatus);

    [DllImport(DLL, EntryPoint = "SaveProgram", CharSet = CharSet.Unicode)]
    private static extern uint NSaveProgram(int client, string path);

    /// <summary>
    /// Same export name as AdaptRapid's ResetPCP, but this one lives in the task DLL and resets
    /// only the task of the client.
    /// </summary>
    [DllImport(DLL, EntryPoint = "ResetPCP")]
    private static extern uint NResetPCP(int client);

    /// <summary>
    /// The external-axis option is passed by value as its enum; allowDeact is 0 or 1.
    /// </summary>
    [DllImport(DLL, EntryPoint = "ModifyPositionByUrl", CharSet = CharSet.Unicode)]
    private static extern uint NModifyPositionByUrl(int client, string url, ModPosExternalAxis ext, int allowDeact);

    /// <summary>
    /// The search properties go in by reference and are copied back; bools cross as 4-byte BOOL.
    /// </summary>
    [DllImport(DLL, EntryPoint = "SearchSymbolsByDataType", CharSet = CharSet.Unicode)]
    private static extern uint NSearchByDataType(int client, ref SearchPropertiesLimited p, string blockUrl,
                                                 string dataType, out IntPtr syms, ref int count, ref int size);

    /// <summary>
    /// symbolType is the SymbolType enum cast to int by the wrapper.
    /// </summary>
    [DllImport(DLL, EntryPoint = "SearchSymbolsBySymbolTypes", CharSet = CharSet.Unicode)]
    private static extern uint NSearchBySymbolTypes(int client, ref SearchPropertiesLimited p, string blockUrl,
                                                    int symbolType, out IntPtr syms, ref int count, ref int size);

    /// <summary>
    /// The regular expression string crosses as UTF-16 together with the block URL.
    /// </summary>
    [DllImport(DLL, EntryPoint = "SearchSymbolsByRegularExpression", CharSet = CharSet.Unicode)]
    private static extern uint NSearchByRegExp(int client, ref SearchPropertiesLimited p, string blockUrl,
                                               string regExp, out IntPtr syms, ref int count, ref int size);

    /// <summary>
    /// Combines a data-type filter and a name pattern in one native search.
    /// </summary>
    [DllImport(DLL, EntryPoint = "SearchSymbolsByDataTypeAndRegExp", CharSet = CharSet.Unicode)]
    private static extern uint NSearchByDataTypeAndRegExp(int client, ref SearchPropertiesLimited p, string blockUrl,
                                                          string dataType, string regExp, out IntPtr syms,
                                                          ref int count, ref int size);

    /// <summary>
    /// Takes every filter at once; blockType is marshalled as its enum, the other filters as
    /// strings and an int.
    /// </summary>
    [DllImport(DLL, EntryPoint = "SearchSymbols", CharSet = CharSet.Unicode)]
    private static extern uint NSearchSymbols(int client, ref SearchPropertiesLimited p, string blockUrl, string dataType,
                                              string regExp, int symbolType, SymbolSearchBlockType blockType,
                                              out IntPtr syms, ref int count, ref int size);

    /// <summary>
    /// Releases any array that one of the SearchSymbols exports returned, using the start pointer
    /// and count from that search.
    /// </summary>
    [DllImport(DLL, EntryPoint = "FreeSymbolObjects")]
    private static extern void NFreeSymbolObjects(IntPtr syms, int count);

    /// <summary>
    /// All three values come back as ints; the wrapper casts the first two to enums and tests the
    /// third for nonzero.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetTaskProperties")]
    private static extern uint NGetTaskProperties(int client, ref int type, ref int trustLevel, ref int motion);

    /// <summary>
    /// Returns the mechanical units as a native array with count and element size.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetMechUnits")]
    private static extern uint NGetMechUnits(int client, out IntPtr items, ref int count, ref int size);

    [DllImport(DLL, EntryPoint = "FreeMechUnits")]
    private static extern void NFreeMechUnits(IntPtr items, int count);

    /// <summary>
    /// The build-error array is released with FreeBuildErrors after it is copied.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetBuildErrors")]
    private static extern uint NGetBuildErrors(int client, out IntPtr items, ref int count, ref int size);

    [DllImport(DLL, EntryPoint = "FreeBuildErrors")]
    private static extern void NFreeBuildErrors(IntPtr items, int count);

    [DllImport(DLL, EntryPoint = "Build")]
    private static extern uint NBuild(int client);

    [DllImport(DLL, EntryPoint = "CommitToCurrent")]
    private static extern uint NCommitToCurrent(int client);

    [DllImport(DLL, EntryPoint = "RestoreToOriginal")]
    private static extern uint NRestoreToOriginal(int client);

    /// <summary>
    /// Decodes a data string into a pointer span and two allocated names, without reading the live
    /// task.
    /// </summary>
    [DllImport(DLL, EntryPoint = "UnpackPCPPosition", CharSet = CharSet.Unicode)]
    private static extern uint NUnpackPCPPosition(int client, string data, ref int sr, ref int sc, ref int er, ref int ec,
                                                  ref IntPtr module, ref IntPtr routine);

    /// <summary>
    /// Like UnpackPCPPosition, but it also decodes an execution type from the same data.
    /// </summary>
    [DllImport(DLL, EntryPoint = "UnpackPCPPosition2", CharSet = CharSet.Unicode)]
    private static extern uint NUnpackPCPPosition2(int client, string data, ref int sr, ref int sc, ref int er, ref int ec,
                                                   ref IntPtr module, ref IntPtr routine, ref int execType);

    /// <summary>
    /// Decodes an execution state value from a data string.
    /// </summary>
    [DllImport(DLL, EntryPoint = "UnpackExecutionState", CharSet = CharSet.Unicode)]
    private static extern uint NUnpackExecutionState(int client, string data, ref int state);

    /// <summary>
    /// The module name goes in as UTF-16 and the file name comes back as an allocated pointer.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetModuleFileName", CharSet = CharSet.Unicode)]
    private static extern uint NGetModuleFileName(int client, string module, ref IntPtr fileName);

    /// <summary>
    /// Returns an int status in which zero or above counts as success in GetLastError, and writes
    /// an allocated text pointer that is later freed with Adapt.FreeString.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetLastErrorInfo")]
    internal static extern int GetLastErrorInfo(int client, ref IntPtr text);

    /// <summary>
    /// Needs no client handle, so it can describe a failure in Connect, before any handle exists.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GetLastErrorInfoGeneral")]
    internal static extern int GetLastErrorInfoGeneral(ref IntPtr text);

    #endregion

    #region Return codes

    /// <summary>
    /// Passed as the first argument of every ExceptionHelp call in this class to identify the
    /// source of a report.
    /// </summary>
    private const string FILE = "Dcl.rapid/AdaptTask.cs";

    /// <summary>
    /// Each getter builds a new array through AdaptRapid.ReturnCodes on every read; the array is
    /// handed to ExceptionHelp as the set of codes allowed for a call. 0xC004FFFE heads every list
    /// in this region.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedDefaultCodes
    {
      get { return AdaptRapid.ReturnCodes(0xC004FFFE); }
    }

    /// <summary>
    /// Used by GetRobTargetEx, GetModuleFileName, TaskGetPickList and every symbol search.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedNotFoundCodes
    {
      get { return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0049000); }
    }

    /// <summary>
    /// Used by SetProgramName, SetEntryPoint and AbortExecutionLevel.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedWriteCodes
    {
      get { return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC004841D, 0xC0049007); }
    }

    /// <summary>
    /// Shared by SetPCPToPosition, SetPCPToRoutine, SetPCPToRoutineByUrl and ResetTaskPCP.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedPCPCodes
    {
      get
      {
        return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC004841D, 0xC0049007, 0xC0049008, 0xC0048418,
                           0xC0049000, 0xC004900F, 0xC004900E, 0xC004900D);
      }
    }

    /// <summary>
    /// The PCP list plus 0xC004A801, for SetToRoutineAtUserLevel only.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedUserLevelCodes
    {
      get
      {
        return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC004841D, 0xC0049007, 0xC0049008, 0xC0048418,
                           0xC0049000, 0xC004900F, 0xC004900E, 0xC004900D, 0xC004A801);
      }
    }

    /// <summary>
    /// Task.ProgramPointer swallows the last three codes, Task.MotionPointer the middle two and
    /// Task.ExecutionType 0xC0049007: they must reach it as the HResult.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedProgramPointerCodes
    {
      get { return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0048405, 0xC0049021, 0xC0049007); }
    }

    private static ReturnCodeRobAPI[] AllowedMotionPointerCodes
    {
      get { return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0048405, 0xC0049021); }
    }

    private static ReturnCodeRobAPI[] AllowedExecutionTypeCodes
    {
      get { return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0049007); }
    }

    /// <summary>
    /// Shared by LoadModule, LoadProgram and LoadS4Program.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedLoadCodes
    {
      get
      {
        return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC004841D, 0xC0049007, 0xC0049000, 0xC004A801,
                           0xC0049012);
      }
    }

    /// <summary>
    /// Shared by SaveModule and SaveProgram.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedSaveCodes
    {
      get { return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0049000, 0xC0049012); }
    }

    /// <summary>
    /// Used only by DeleteModule.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedDeleteCodes
    {
      get { return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC004841D, 0xC0049007, 0xC0049000, 0xC004A801); }
    }

    /// <summary>
    /// Used only by UnloadProgram.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedUnloadCodes
    {
      get { return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC004841D, 0xC0049007, 0xC004A801); }
    }

    /// <summary>
    /// The longest list in this region, used only by ModifyPositionByUrl.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedModifyPositionCodes
    {
      get
      {
        return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC004841D, 0xC0049007, 0xC004A800, 0xC004A801,
                           0xC004A803, 0xC0049012, 0xC0049001, 0xC0049000, 0xC004A802, 0xC004A806, 0xC0048420,
                           0xC004841F);
      }
    }

    /// <summary>
    /// Shared by CommitToCurrent and RestoreToOriginal.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedCommitRestoreCodes
    {
      get { return AdaptRapid.ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC004841D, 0xC0049007, 0xC004841E, 0xC0049011); }
    }

    #endregion Return codes

    /// <summary>
    /// Private constructor
    /// </summary>
    private AdaptTask()
    {
    }

    #region Connection

    /// <summary>
    /// Opens a task client for Url and returns its handle through taskClient; that handle is the
    /// first argument of every other method here and is released with Disconnect.
    /// </summary>
    internal static void Connect(string Url, out int taskClient, uint ClientID)
    {
      uint res = 0;
      // taskClient starts at -1, so it stays -1 if the native call never sets it.
      taskClient = -1;
      try
      {
        // If the call throws before returning, res stays 0 and the managed exception goes to
        // ExceptionHelp in the catch below.
        res = NConnect(Url, ref taskClient, ClientID);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "Connect", ex);
      }

      // The status is checked outside the try, so a managed exception from the call and a native
      // error are reported through separate calls.
      if (Adapt.IsError(res))
      {
        // No client exists yet, so the general error text is read.
        ExceptionHelp.GenerateException(FILE, "Connect", (ReturnCodeRobAPI)res, null, GetLastErrorGeneral(res));
      }
    }

    /// <summary>
    /// Releases the handle from Connect; with no native status, only a marshalling exception can
    /// reach ExceptionHelp.
    /// </summary>
    internal static void Disconnect(int taskClient)
    {
      try
      {
        NDisconnect(taskClient);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "Disconnect", ex);
      }
    }

    #endregion

    #region Task state

    /// <summary>
    /// Reads the numeric id of the task behind the client handle.
    /// </summary>
    internal static int GetTaskId(int taskClient)
    {
      uint res = 0;
      // -1 if the native call leaves it unset, so the caller does not cache it.
      int id = -1;
      try
      {
        res = NGetTaskId(taskClient, ref id);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetTaskId", ex);
      }
      ThrowOnError(taskClient, res, "GetTaskId", AllowedDefaultCodes);
      return id;
    }

    /// <summary>
    /// Seeds state with TaskState.Empty, so that value comes back if the native side leaves the int
    /// untouched on success.
    /// </summary>
    internal static TaskState GetTaskState(int taskClient)
    {
      uint res = 0;
      int state = (int)TaskState.Empty;
      try
      {
        res = NGetTaskState(taskClient, ref state);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetTaskState", ex);
      }
      ThrowOnError(taskClient, res, "GetTaskState", AllowedDefaultCodes);
      return (TaskState)state;
    }

    /// <summary>
    /// The string pattern: p starts at IntPtr.Zero, so the finally frees only what the native side
    /// actually set. TakeString yields an empty string when the status is an error, even if a
    /// pointer came back.
    /// </summary>
    internal static string GetProgramName(int taskClient)
    {
      uint res = 0;
      string name = string.Empty;
      IntPtr p = IntPtr.Zero;
      try
      {
        res = NGetProgramName(taskClient, ref p);
        name = TakeString(res, p);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetProgramName", ex);
      }
      finally
      {
        // The free sits in finally, so the buffer is released even when copying it throws.
        if (p != IntPtr.Zero) Adapt.FreeString(p);
      }
      ThrowOnError(taskClient, res, "GetProgramName", AllowedDefaultCodes);
      return name;
    }

    /// <summary>
    /// Writes the program name; write-related codes are allowed on failure.
    /// </summary>
    internal static void SetProgramName(int taskClient, string name)
    {
      uint res = 0;
      try
      {
        res = NSetProgramName(taskClient, name);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SetProgramName", ex);
      }
      ThrowOnError(taskClient, res, "SetProgramName", AllowedWriteCodes);
    }

    /// <summary>
    /// Seeds state with UnInitiated, which is returned if the native side leaves the value
    /// unchanged on success.
    /// </summary>
    internal static ExecutionState GetExecutionState(int taskClient)
    {
      uint res = 0;
      int state = (int)ExecutionState.UnInitiated;
      try
      {
        res = NGetExecutionState(taskClient, ref state);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetExecutionState", ex);
      }
      ThrowOnError(taskClient, res, "GetExecutionState", AllowedDefaultCodes);
      return (ExecutionState)state;
    }

    /// <summary>
    /// Reads whether the task is synchronized with motion; NotSynchronized is the seed value.
    /// </summary>
    internal static TaskMotionState GetMotionTaskSynchronizedState(int taskClient)
    {
      uint res = 0;
      int state = (int)TaskMotionState.NotSynchronized;
      try
      {
        res = NGetMotionTaskSyncState(taskClient, ref state);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetMotionTaskSynchronizedState", ex);
      }
      ThrowOnError(taskClient, res, "GetMotionTaskSynchronizedState", AllowedDefaultCodes);
      return (TaskMotionState)state;
    }

    /// <summary>
    /// Same shape as GetMotionTaskSynchronizedState, but for the motion pointer.
    /// </summary>
    internal static TaskMotionState GetMotionPointerSynchronizedState(int taskClient)
    {
      uint res = 0;
      int state = (int)TaskMotionState.NotSynchronized;
      try
      {
        res = NGetMotionPointerSyncState(taskClient, ref state);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetMotionPointerSynchronizedState", ex);
      }
      ThrowOnError(taskClient, res, "GetMotionPointerSynchronizedState", AllowedDefaultCodes);
      return (TaskMotionState)state;
    }

    /// <summary>
    /// Reads type, trust level and motion in one native call; all three are seeded with 0.
    /// </summary>
    internal static void GetTaskProperties(int taskClient, out TaskType type, out TaskTrustLevel trustLevel, out bool motion)
    {
      uint res = 0;
      int taskType = 0, level = 0, hasMotion = 0;
      try
      {
        res = NGetTaskProperties(taskClient, ref taskType, ref level, ref hasMotion);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetTaskProperties", ex);
      }
      ThrowOnError(taskClient, res, "GetTaskProperties", AllowedDefaultCodes);
      // The outs are the caller's fields: they are written only after a successful read.
      type = (TaskType)taskType;
      trustLevel = (TaskTrustLevel)level;
      // Any nonzero int from the native side counts as the task having motion.
      motion = hasMotion != 0;
    }

    /// <summary>
    /// Copies the mechanical-unit array into a new list; a success status with a zero start pointer
    /// leaves the list empty.
    /// </summary>
    internal static List<MechXInfo> GetMechUnits(int taskClient)
    {
      uint res = 0;
      int count = 0, size = 0;
      List<MechXInfo> list = new List<MechXInfo>();
      try
      {
        IntPtr start;
        res = NGetMechUnits(taskClient, out start, ref count, ref size);
        // The array is read only on success and with a non-zero start, so an error status never
        // leads to a walk over an undefined pointer.
        if (Adapt.Succeeded(res) && start != IntPtr.Zero)
        {
          try
          {
            // Steps by the reported size, not by Marshal.SizeOf: with size 16, element 2 is read
            // at start plus 32.
            for (int i = 0; i < count; i++)
            {
              MechUnitItem item = (MechUnitItem)Marshal.PtrToStructure(Element(start, i, size), typeof(MechUnitItem));
              MechXInfo info = new MechXInfo();
              info.Name = PtrToString(item.name);
              info.Type = (MechXType)item.type;
              list.Add(info);
            }
          }
          finally
          {
            // Frees with the same count that was walked, even if reading an element throws part
            // way through.
            NFreeMechUnits(start, count);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetMechUnits", ex);
      }
      ThrowOnError(taskClient, res, "GetMechUnits", AllowedDefaultCodes);
      return list;
    }

    #endregion

    #region Program pointer and execution

    /// <summary>
    /// Copies the program pointer's span, module, routine, execution type and tick. Both strings
    /// are freed in finally, and nothing reaches the outs unless ThrowOnError returns.
    /// </summary>
    internal static void GetPCPPosition(int taskClient, out int stRow, out int stCol, out int endRow, out int endCol,
                                        out string moduleName, out string routineName, out RobExecutionType executionType,
                                        out uint id)
    {
      uint res = 0, tick = 0;
      int sr = 0, sc = 0, er = 0, ec = 0, type = 0;
      string module = string.Empty, routine = string.Empty;
      IntPtr pModule = IntPtr.Zero, pRoutine = IntPtr.Zero;
      try
      {
        // Both name pointers start at zero, so each free below acts only on a pointer the native
        // side wrote.
        res = NGetPCPPosition(taskClient, ref sr, ref sc, ref er, ref ec, ref pModule, ref pRoutine, ref type, ref tick);
        module = TakeString(res, pModule);
        routine = TakeString(res, pRoutine);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetPCPPosition", ex);
      }
      finally
      {
        if (pModule != IntPtr.Zero) Adapt.FreeString(pModule);
        if (pRoutine != IntPtr.Zero) Adapt.FreeString(pRoutine);
      }
      // Uses AllowedProgramPointerCodes, the list with the extra codes this query must allow
      // through.
      ThrowOnError(taskClient, res, "GetPCPPosition", AllowedProgramPointerCodes);
      // The out values are set here from the locals, after the status check.
      stRow = sr; stCol = sc; endRow = er; endCol = ec;
      moduleName = module;
      routineName = routine;
      executionType = (RobExecutionType)type;
      id = tick;
    }

    /// <summary>
    /// Same flow as GetPCPPosition for the motion pointer, without an execution type.
    /// </summary>
    internal static void GetMotionPointer(int taskClient, out int stRow, out int stCol, out int endRow, out int endCol,
                                          out string moduleName, out string routineName, out uint id)
    {
      uint res = 0, tick = 0;
      int sr = 0, sc = 0, er = 0, ec = 0;
      string module = string.Empty, routine = string.Empty;
      IntPtr pModule = IntPtr.Zero, pRoutine = IntPtr.Zero;
      try
      {
        res = NGetMotionPointer(taskClient, ref sr, ref sc, ref er, ref ec, ref pModule, ref pRoutine, ref tick);
        module = TakeString(res, pModule);
        routine = TakeString(res, pRoutine);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetMotionPointer", ex);
      }
      finally
      {
        if (pModule != IntPtr.Zero) Adapt.FreeString(pModule);
        if (pRoutine != IntPtr.Zero) Adapt.FreeString(pRoutine);
      }
      // Uses the motion-pointer list.
      ThrowOnError(taskClient, res, "GetMotionPointer", AllowedMotionPointerCodes);
      stRow = sr; stCol = sc; endRow = er; endCol = ec;
      moduleName = module;
      routineName = routine;
      id = tick;
    }

    /// <summary>
    /// Returns the production entry point name, or an empty string when the native status is an
    /// error.
    /// </summary>
    internal static string GetProductionEntryPoint(int taskClient)
    {
      uint res = 0;
      string name = string.Empty;
      IntPtr p = IntPtr.Zero;
      try
      {
        res = NGetProductionEntryPoint(taskClient, ref p);
        name = TakeString(res, p);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetProductionEntryPoint", ex);
      }
      finally
      {
        if (p != IntPtr.Zero) Adapt.FreeString(p);
      }
      ThrowOnError(taskClient, res, "GetProductionEntryPoint", AllowedDefaultCodes);
      return name;
    }

    /// <summary>
    /// Reads the current entry point using the same string pattern as GetProductionEntryPoint.
    /// </summary>
    internal static string GetEntryPoint(int taskClient)
    {
      uint res = 0;
      string name = string.Empty;
      IntPtr p = IntPtr.Zero;
      try
      {
        res = NGetEntryPoint(taskClient, ref p);
        name = TakeString(res, p);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetEntryPoint", ex);
      }
      finally
      {
        if (p != IntPtr.Zero) Adapt.FreeString(p);
      }
      ThrowOnError(taskClient, res, "GetEntryPoint", AllowedDefaultCodes);
      return name;
    }

    /// <summary>
    /// Sets the entry point by name; failures are checked against the write codes.
    /// </summary>
    internal static void SetEntryPoint(int taskClient, string name)
    {
      uint res = 0;
      try
      {
        res = NSetEntryPoint(taskClient, name);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SetEntryPoint", ex);
      }
      ThrowOnError(taskClient, res, "SetEntryPoint", AllowedWriteCodes);
    }

    /// <summary>
    /// Moves the program pointer to a text span in a module; the span is sent as four separate
    /// ints.
    /// </summary>
    internal static void SetPCPToPosition(int taskClient, TextPos position)
    {
      uint res = 0;
      try
      {
        // A TextPos without ModuleInfo sends an empty module name instead of dereferencing null.
        string module = position.ModuleInfo != null ? position.ModuleInfo.Name : string.Empty;
        res = NSetPCPToPosition(taskClient, module, position.StartRow, position.StartColumn,
                                position.EndRow, position.EndColumn);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SetPCPToPosition", ex);
      }
      ThrowOnError(taskClient, res, "SetPCPToPosition", AllowedPCPCodes);
    }

    /// <summary>
    /// Moves the program pointer to a routine named by plain name.
    /// </summary>
    internal static void SetPCPToRoutine(int taskClient, string routineName)
    {
      uint res = 0;
      try
      {
        res = NSetPCPToRoutine(taskClient, routineName);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SetPCPToRoutine", ex);
      }
      ThrowOnError(taskClient, res, "SetPCPToRoutine", AllowedPCPCodes);
    }

    /// <summary>
    /// Same as SetPCPToRoutine but identifies the routine by its URL.
    /// </summary>
    internal static void SetPCPToRoutineByUrl(int taskClient, string url)
    {
      uint res = 0;
      try
      {
        res = NSetPCPToRoutineByUrl(taskClient, url);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SetPCPToRoutineByUrl", ex);
      }
      ThrowOnError(taskClient, res, "SetPCPToRoutineByUrl", AllowedPCPCodes);
    }

    /// <summary>
    /// Like SetPCPToRoutine at user level; it allows one more code than the PCP list.
    /// </summary>
    internal static void SetToRoutineAtUserLevel(int taskClient, string routineName)
    {
      uint res = 0;
      try
      {
        res = NSetToRoutineAtUserLevel(taskClient, routineName);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SetToRoutineAtUserLevel", ex);
      }
      ThrowOnError(taskClient, res, "SetToRoutineAtUserLevel", AllowedUserLevelCodes);
    }

    /// <summary>
    /// Resets the program pointer of this client's task; failures are checked against the PCP
    /// codes.
    /// </summary>
    internal static void ResetTaskPCP(int taskClient)
    {
      uint res = 0;
      try
      {
        res = NResetPCP(taskClient);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "ResetTaskPCP", ex);
      }
      ThrowOnError(taskClient, res, "ResetTaskPCP", AllowedPCPCodes);
    }

    /// <summary>
    /// Seeds status with NextToExecute, which is returned if the native side leaves it unchanged on
    /// success.
    /// </summary>
    internal static PCPInstructionStatus GetPCPInstructionStatus(int taskClient)
    {
      uint res = 0;
      int status = (int)PCPInstructionStatus.NextToExecute;
      try
      {
        res = NGetPCPInstructionStatus(taskClient, ref status);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetPCPInstructionStatus", ex);
      }
      ThrowOnError(taskClient, res, "GetPCPInstructionStatus", AllowedDefaultCodes);
      return (PCPInstructionStatus)status;
    }

    /// <summary>
    /// Aborts the current execution level of the task; failures are checked against the write
    /// codes.
    /// </summary>
    internal static void AbortExecutionLevel(int taskClient)
    {
      uint res = 0;
      try
      {
        res = NAbortExecutionLevel(taskClient);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "AbortExecutionLevel", ex);
      }
      ThrowOnError(taskClient, res, "AbortExecutionLevel", AllowedWriteCodes);
    }

    /// <summary>
    /// executionType is ref: its current value seeds the native call and is overwritten only after
    /// ThrowOnError returns, so a rejected call leaves the caller's value as it was.
    /// </summary>
    internal static void GetExecutionType(int taskClient, ref RobExecutionType executionType)
    {
      uint res = 0;
      int type = (int)executionType;
      try
      {
        res = NGetExecutionType(taskClient, ref type);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetExecutionType", ex);
      }
      ThrowOnError(taskClient, res, "GetExecutionType", AllowedExecutionTypeCodes);
      executionType = (RobExecutionType)type;
    }

    /// <summary>
    /// Seeds level with RobExecutionLevel.None before the read.
    /// </summary>
    internal static RobExecutionLevel GetExecutionLevel(int taskClient)
    {
      uint res = 0;
      int level = (int)RobExecutionLevel.None;
      try
      {
        res = NGetExecutionLevel(taskClient, ref level);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetExecutionLevel", ex);
      }
      ThrowOnError(taskClient, res, "GetExecutionLevel", AllowedDefaultCodes);
      return (RobExecutionLevel)level;
    }

    #endregion

    #region Positions

    /// <summary>
    /// Returns the robot target as a string for the given tool and work object; a not-found status
    /// is among the allowed codes.
    /// </summary>
    internal static string GetRobTargetEx(int taskClient, string tool, string workobject)
    {
      uint res = 0;
      string value = string.Empty;
      IntPtr p = IntPtr.Zero;
      try
      {
        // Empty tool and work object names mean the active jogging settings.
        res = NGetRobTargetEx(taskClient, tool, workobject, ref p);
        value = TakeString(res, p);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetRobTargetEx", ex);
      }
      finally
      {
        if (p != IntPtr.Zero) Adapt.FreeString(p);
      }
      ThrowOnError(taskClient, res, "GetRobTargetEx", AllowedNotFoundCodes);
      return value;
    }

    /// <summary>
    /// Returns the joint target as a string copied from the native buffer.
    /// </summary>
    internal static string GetJointTarget(int taskClient)
    {
      uint res = 0;
      string value = string.Empty;
      IntPtr p = IntPtr.Zero;
      try
      {
        res = NGetJointTarget(taskClient, ref p);
        value = TakeString(res, p);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetJointTarget", ex);
      }
      finally
      {
        if (p != IntPtr.Zero) Adapt.FreeString(p);
      }
      ThrowOnError(taskClient, res, "GetJointTarget", AllowedDefaultCodes);
      return value;
    }

    /// <summary>
    /// Fills the caller's array in place rather than returning a new one.
    /// </summary>
    internal static void GetExternalJointState(int taskClient, int axes, RobJointState[] robJointState)
    {
      uint res = 0;
      try
      {
        // The native side writes at most the array length, so the axes must fit in it.
        if (robJointState == null || axes > robJointState.Length)
          throw new ArgumentException("The joint state array cannot hold the requested axes.", "robJointState");
        // The array length is sent as capacity. If the check above throws, for example with axes 6
        // and a 4-element array, res stays 0 and the ArgumentException goes to ExceptionHelp
        // through the catch.
        res = NGetExternalJointState(taskClient, axes, robJointState, robJointState.Length);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetExternalJointState", ex);
      }
      ThrowOnError(taskClient, res, "GetExternalJointState", AllowedDefaultCodes);
    }

    /// <summary>
    /// Modifies the position stored at symbolUrl; the bool crosses as 0 or 1.
    /// </summary>
    internal static void ModifyPositionByUrl(int taskClient, string symbolUrl, ModPosExternalAxis modPosExtAxis, bool allowDeact)
    {
      uint res = 0;
      try
      {
        res = NModifyPositionByUrl(taskClient, symbolUrl, modPosExtAxis, allowDeact ? 1 : 0);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "ModifyPositionByUrl", ex);
      }
      ThrowOnError(taskClient, res, "ModifyPositionByUrl", AllowedModifyPositionCodes);
    }

    /// <summary>
    /// Commits the modified positions to the current value; it shares its allowed codes with
    /// RestoreToOriginal.
    /// </summary>
    internal static void CommitToCurrent(int taskClient)
    {
      uint res = 0;
      try
      {
        res = NCommitToCurrent(taskClient);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "CommitToCurrent", ex);
      }
      ThrowOnError(taskClient, res, "CommitToCurrent", AllowedCommitRestoreCodes);
    }

    /// <summary>
    /// Restores positions to their original values; same error handling as CommitToCurrent.
    /// </summary>
    internal static void RestoreToOriginal(int taskClient)
    {
      uint res = 0;
      try
      {
        res = NRestoreToOriginal(taskClient);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "RestoreToOriginal", ex);
      }
      ThrowOnError(taskClient, res, "RestoreToOriginal", AllowedCommitRestoreCodes);
    }

    #endregion

    #region Modules and programs

    /// <summary>
    /// Returns the native build status as its own value, separate from the call status, which only
    /// decides whether ExceptionHelp is called. OK is the seed value.
    /// </summary>
    internal static BuildStatusType LoadModule(int taskClient, string filePath, LoadMode loadMode)
    {
      uint res = 0;
      int status = (int)BuildStatusType.OK;
      try
      {
        res = NLoadModule(taskClient, filePath, (int)loadMode, ref status);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "LoadModule", ex);
      }
      ThrowOnError(taskClient, res, "LoadModule", AllowedLoadCodes);
      return (BuildStatusType)status;
    }

    /// <summary>
    /// Saves a module under savePath with fileName; all three strings cross as UTF-16.
    /// </summary>
    internal static void SaveModule(int taskClient, string moduleName, string savePath, string fileName)
    {
      uint res = 0;
      try
      {
        res = NSaveModule(taskClient, moduleName, savePath, fileName);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SaveModule", ex);
      }
      ThrowOnError(taskClient, res, "SaveModule", AllowedSaveCodes);
    }

    /// <summary>
    /// Deletes a module from the task by name.
    /// </summary>
    internal static void DeleteModule(int taskClient, string moduleName)
    {
      uint res = 0;
      try
      {
        res = NDeleteModule(taskClient, moduleName);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "DeleteModule", ex);
      }
      ThrowOnError(taskClient, res, "DeleteModule", AllowedDeleteCodes);
    }

    /// <summary>
    /// Returns the file name of a module, or an empty string on a failed status.
    /// </summary>
    internal static string GetModuleFileName(int taskClient, string moduleName)
    {
      uint res = 0;
      string fileName = string.Empty;
      IntPtr p = IntPtr.Zero;
      try
      {
        res = NGetModuleFileName(taskClient, moduleName, ref p);
        fileName = TakeString(res, p);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetModuleFileName", ex);
      }
      finally
      {
        if (p != IntPtr.Zero) Adapt.FreeString(p);
      }
      ThrowOnError(taskClient, res, "GetModuleFileName", AllowedNotFoundCodes);
      return fileName;
    }

    /// <summary>
    /// Sends filterIn as an int and returns two results: the attribute set written back through
    /// filterOut, and whether possible came back nonzero.
    /// </summary>
    internal static bool GetPossibleModuleAttributes(int taskClient, ModuleAttributeType filterIn,
                                                     out ModuleAttributeType filterOut)
    {
      uint res = 0;
      int outAttributes = (int)ModuleAttributeType.None, possible = 0;
      try
      {
        res = NGetPossibleModuleAttributes(taskClient, (int)filterIn, ref outAttributes, ref possible);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetPossibleModuleAttributes", ex);
      }
      ThrowOnError(taskClient, res, "GetPossibleModuleAttributes", AllowedDefaultCodes);
      // filterOut is assigned only after the status check, like every out value in this class.
      filterOut = (ModuleAttributeType)outAttributes;
      return possible != 0;
    }

    /// <summary>
    /// Unloads the task's program; failures are checked against the unload codes.
    /// </summary>
    internal static void UnloadProgram(int taskClient)
    {
      uint res = 0;
      try
      {
        res = NUnloadProgram(taskClient);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "UnloadProgram", ex);
      }
      ThrowOnError(taskClient, res, "UnloadProgram", AllowedUnloadCodes);
    }

    /// <summary>
    /// Like LoadModule, but for a whole program; unloadExisting crosses as 0 or 1.
    /// </summary>
    internal static BuildStatusType LoadProgram(int taskClient, string filePath, LoadMode loadMode, bool unloadExisting)
    {
      uint res = 0;
      int status = (int)BuildStatusType.OK;
      try
      {
        res = NLoadProgram(taskClient, filePath, (int)loadMode, unloadExisting ? 1 : 0, ref status);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "LoadProgram", ex);
      }
      ThrowOnError(taskClient, res, "LoadProgram", AllowedLoadCodes);
      return (BuildStatusType)status;
    }

    /// <summary>
    /// Loads a program through the separate S4 export; same status handling as LoadProgram.
    /// </summary>
    internal static BuildStatusType LoadS4Program(int taskClient, string filePath)
    {
      uint res = 0;
      int status = (int)BuildStatusType.OK;
      try
      {
        res = NLoadS4Program(taskClient, filePath, ref status);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "LoadS4Program", ex);
      }
      ThrowOnError(taskClient, res, "LoadS4Program", AllowedLoadCodes);
      return (BuildStatusType)status;
    }

    /// <summary>
    /// Saves the program to savePath; it uses the same allowed codes as SaveModule.
    /// </summary>
    internal static void SaveProgram(int taskClient, string savePath)
    {
      uint res = 0;
      try
      {
        res = NSaveProgram(taskClient, savePath);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SaveProgram", ex);
      }
      ThrowOnError(taskClient, res, "SaveProgram", AllowedSaveCodes);
    }

    /// <summary>
    /// Triggers a build of the task and reports only the call status.
    /// </summary>
    internal static void Build(int taskClient)
    {
      uint res = 0;
      try
      {
        res = NBuild(taskClient);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "Build", ex);
      }
      ThrowOnError(taskClient, res, "Build", AllowedDefaultCodes);
    }

    /// <summary>
    /// Copies the build errors into BuildError objects; an error status or a zero start returns an
    /// empty array.
    /// </summary>
    internal static BuildError[] GetErrors(int taskClient)
    {
      uint res = 0;
      int count = 0, size = 0;
      BuildError[] errors = new BuildError[0];
      try
      {
        IntPtr start;
        res = NGetBuildErrors(taskClient, out start, ref count, ref size);
        if (Adapt.Succeeded(res) && start != IntPtr.Zero)
        {
          try
          {
            BuildError[] list = new BuildError[count];
            for (int i = 0; i < count; i++)
            {
              BuildErrorItem item = (BuildErrorItem)Marshal.PtrToStructure(Element(start, i, size), typeof(BuildErrorItem));
              // The timestamp is DateTime.Now at the time of copying, not a time supplied by the
              // native side, and each message is built as a System-domain Report.
              EventMessage msg = new EventMessage(EventType.Report, EventLog.DomainType.System, item.code, DateTime.Now);
              list[i] = new BuildError(msg, PtrToString(item.task), PtrToString(item.module), item.line, item.column);
            }
            // Assigned only after every element is converted, so a failure mid-walk leaves errors
            // as the empty array.
            errors = list;
          }
          finally
          {
            // Releases the native array with the count that was read.
            NFreeBuildErrors(start, count);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetErrors", ex);
      }
      ThrowOnError(taskClient, res, "GetErrors", AllowedDefaultCodes);
      return errors;
    }

    #endregion

    #region Pick lists and service routines

    /// <summary>
    /// Copies the pick-list headings; each category keeps its headline and the native listNo.
    /// </summary>
    internal static PickListCategory[] TaskGetPickListHead(int taskClient)
    {
      uint res = 0;
      int count = 0, size = 0;
      PickListCategory[] categories = new PickListCategory[0];
      try
      {
        IntPtr start;
        res = NGetPickListHead(taskClient, out start, ref count, ref size);
        if (Adapt.Succeeded(res) && start != IntPtr.Zero)
        {
          try
          {
            PickListCategory[] list = new PickListCategory[count];
            for (int i = 0; i < count; i++)
            {
              PickListHeadItem item = (PickListHeadItem)Marshal.PtrToStructure(Element(start, i, size), typeof(PickListHeadItem));
              list[i] = new PickListCategory(PtrToString(item.headline), item.listNo);
            }
            // The result is replaced only after the whole loop, so a failure leaves an empty
            // array.
            categories = list;
          }
          finally
          {
            NFreePickListHead(start, count);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "TaskGetPickListHead", ex);
      }
      ThrowOnError(taskClient, res, "TaskGetPickListHead", AllowedDefaultCodes);
      return categories;
    }

    /// <summary>
    /// Builds the PickList by adding one instruction per element, so instructions added before a
    /// failure stay in the returned list.
    /// </summary>
    internal static PickList TaskGetPickList(int taskClient, int listNo)
    {
      uint res = 0;
      int count = 0, size = 0;
      PickList pickList = new PickList();
      try
      {
        IntPtr start;
        res = NGetPickList(taskClient, listNo, out start, ref count, ref size);
        if (Adapt.Succeeded(res) && start != IntPtr.Zero)
        {
          try
          {
            for (int i = 0; i < count; i++)
            {
              PickListItem item = (PickListItem)Marshal.PtrToStructure(Element(start, i, size), typeof(PickListItem));
              pickList.Add(new PickListInstruction(PtrToString(item.name), PtrToString(item.instruction), item.parameter,
                                                   item.alternative, item.keyword != 0));
            }
          }
          finally
          {
            NFreePickList(start, count);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "TaskGetPickList", ex);
      }
      // A not-found status is allowed here, since listNo is supplied by the caller.
      ThrowOnError(taskClient, res, "TaskGetPickList", AllowedNotFoundCodes);
      return pickList;
    }

    /// <summary>
    /// bAll is sent as 1 or 0 and selects which routines the native side returns.
    /// </summary>
    internal static ServiceRoutineInfo[] GetServiceRoutines(int taskClient, bool bAll)
    {
      uint res = 0;
      int count = 0, size = 0;
      ServiceRoutineInfo[] routines = new ServiceRoutineInfo[0];
      try
      {
        IntPtr start;
        res = NGetServiceRoutines(taskClient, bAll ? 1 : 0, out start, ref count, ref size);
        if (Adapt.Succeeded(res) && start != IntPtr.Zero)
        {
          try
          {
            ServiceRoutineInfo[] list = new ServiceRoutineInfo[count];
            for (int i = 0; i < count; i++)
            {
              ServiceRoutineItem item = (ServiceRoutineItem)Marshal.PtrToStructure(Element(start, i, size), typeof(ServiceRoutineItem));
              // Each entry carries name, URL and a flag that is true for any nonzero
              // isServiceRoutine.
              list[i] = new ServiceRoutineInfo(PtrToString(item.name), PtrToString(item.url), item.isServiceRoutine != 0);
            }
            routines = list;
          }
          finally
          {
            NFreeServiceRoutines(start, count);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "GetServiceRoutines", ex);
      }
      ThrowOnError(taskClient, res, "GetServiceRoutines", AllowedDefaultCodes);
      return routines;
    }

    #endregion

    #region Symbol search

    /// <summary>
    /// Searches by data type; copying and freeing the result is left to TakeSymbols.
    /// </summary>
    internal static SymbolInfo[] SearchSymbolsByDataType(int taskClient, SearchPropertiesLimited searchProp,
                                                         string blockUrl, string dataType)
    {
      uint res = 0;
      int count = 0, size = 0;
      SymbolInfo[] symbols = new SymbolInfo[0];
      try
      {
        IntPtr start;
        res = NSearchByDataType(taskClient, ref searchProp, blockUrl, dataType, out start, ref count, ref size);
        // TakeSymbols gets the status too, so it walks the array only on success.
        symbols = TakeSymbols(res, start, count, size);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SearchSymbolsByDataType", ex);
      }
      ThrowOnError(taskClient, res, "SearchSymbolsByDataType", AllowedNotFoundCodes);
      return symbols;
    }

    /// <summary>
    /// Searches by symbol type; the SymbolType enum crosses as an int.
    /// </summary>
    internal static SymbolInfo[] SearchSymbolsBySymbolTypes(int taskClient, SearchPropertiesLimited searchProp,
                                                            string blockUrl, SymbolType type)
    {
      uint res = 0;
      int count = 0, size = 0;
      SymbolInfo[] symbols = new SymbolInfo[0];
      try
      {
        IntPtr start;
        res = NSearchBySymbolTypes(taskClient, ref searchProp, blockUrl, (int)type, out start, ref count, ref size);
        symbols = TakeSymbols(res, start, count, size);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SearchSymbolsBySymbolTypes", ex);
      }
      ThrowOnError(taskClient, res, "SearchSymbolsBySymbolTypes", AllowedNotFoundCodes);
      return symbols;
    }

    /// <summary>
    /// Searches by a name pattern under blockUrl.
    /// </summary>
    internal static SymbolInfo[] SearchSymbolsByRegularExpression(int taskClient, SearchPropertiesLimited searchProp,
                                                                  string blockUrl, string regExp)
    {
      uint res = 0;
      int count = 0, size = 0;
      SymbolInfo[] symbols = new SymbolInfo[0];
      try
      {
        IntPtr start;
        res = NSearchByRegExp(taskClient, ref searchProp, blockUrl, regExp, out start, ref count, ref size);
        symbols = TakeSymbols(res, start, count, size);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SearchSymbolsByRegularExpression", ex);
      }
      ThrowOnError(taskClient, res, "SearchSymbolsByRegularExpression", AllowedNotFoundCodes);
      return symbols;
    }

    /// <summary>
    /// Searches with both a data-type filter and a name pattern.
    /// </summary>
    internal static SymbolInfo[] SearchSymbolsByDataTypeAndRegExp(int taskClient, SearchPropertiesLimited searchProp,
                                                                  string blockUrl, string dataType, string regExp)
    {
      uint res = 0;
      int count = 0, size = 0;
      SymbolInfo[] symbols = new SymbolInfo[0];
      try
      {
        IntPtr start;
        res = NSearchByDataTypeAndRegExp(taskClient, ref searchProp, blockUrl, dataType, regExp, out start,
                                         ref count, ref size);
        symbols = TakeSymbols(res, start, count, size);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SearchSymbolsByDataTypeAndRegExp", ex);
      }
      ThrowOnError(taskClient, res, "SearchSymbolsByDataTypeAndRegExp", AllowedNotFoundCodes);
      return symbols;
    }

    /// <summary>
    /// A null dataType crosses as a NULL pointer (any data type); an empty regExp matches any name.
    /// </summary>
    internal static SymbolInfo[] SearchSymbols(int taskClient, SearchPropertiesLimited searchProp, string blockUrl,
                                               string dataType, string regExp, SymbolType type,
                                               SymbolSearchBlockType blockType)
    {
      uint res = 0;
      int count = 0, size = 0;
      SymbolInfo[] symbols = new SymbolInfo[0];
      try
      {
        IntPtr start;
        // Only this search also takes a block type; the result goes through the same TakeSymbols
        // path as the others.
        res = NSearchSymbols(taskClient, ref searchProp, blockUrl, dataType, regExp, (int)type, blockType,
                             out start, ref count, ref size);
        symbols = TakeSymbols(res, start, count, size);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "SearchSymbols", ex);
      }
      ThrowOnError(taskClient, res, "SearchSymbols", AllowedNotFoundCodes);
      return symbols;
    }

    #endregion

    #region Event data

    /// <summary>
    /// Decodes a pointer position and execution type from event data. It passes null allowed codes,
    /// unlike the live queries, which pass a list.
    /// </summary>
    internal static void UnpackPCPPosition2(int taskClient, string data, out int stRow, out int stCol, out int endRow,
                                            out int endCol, out string module, out string routine,
                                            out RobExecutionType executionType)
    {
      uint res = 0;
      int sr = 0, sc = 0, er = 0, ec = 0, type = 0;
      string moduleName = string.Empty, routineName = string.Empty;
      IntPtr pModule = IntPtr.Zero, pRoutine = IntPtr.Zero;
      try
      {
        res = NUnpackPCPPosition2(taskClient, data, ref sr, ref sc, ref er, ref ec, ref pModule, ref pRoutine, ref type);
        moduleName = TakeString(res, pModule);
        routineName = TakeString(res, pRoutine);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "UnpackPCPPosition2", ex);
      }
      finally
      {
        if (pModule != IntPtr.Zero) Adapt.FreeString(pModule);
        if (pRoutine != IntPtr.Zero) Adapt.FreeString(pRoutine);
      }
      // null is passed for the allowed codes, so no code list comes with an error report from this
      // method.
      ThrowOnError(taskClient, res, "UnpackPCPPosition2", null);
      stRow = sr; stCol = sc; endRow = er; endCol = ec;
      module = moduleName;
      routine = routineName;
      executionType = (RobExecutionType)type;
    }

    /// <summary>
    /// Same as UnpackPCPPosition2 without the execution type.
    /// </summary>
    internal static void UnpackPCPPosition(int taskClient, string data, out int stRow, out int stCol, out int endRow,
                                           out int endCol, out string module, out string routine)
    {
      uint res = 0;
      int sr = 0, sc = 0, er = 0, ec = 0;
      string moduleName = string.Empty, routineName = string.Empty;
      IntPtr pModule = IntPtr.Zero, pRoutine = IntPtr.Zero;
      try
      {
        res = NUnpackPCPPosition(taskClient, data, ref sr, ref sc, ref er, ref ec, ref pModule, ref pRoutine);
        moduleName = TakeString(res, pModule);
        routineName = TakeString(res, pRoutine);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "UnpackPCPPosition", ex);
      }
      finally
      {
        if (pModule != IntPtr.Zero) Adapt.FreeString(pModule);
        if (pRoutine != IntPtr.Zero) Adapt.FreeString(pRoutine);
      }
      ThrowOnError(taskClient, res, "UnpackPCPPosition", null);
      stRow = sr; stCol = sc; endRow = er; endCol = ec;
      module = moduleName;
      routine = routineName;
    }

    /// <summary>
    /// Decodes an execution state from event data; value is seeded with 0.
    /// </summary>
    internal static void UnpackExecutionState(int taskClient, string data, out ExecutionState state)
    {
      uint res = 0;
      int value = 0;
      try
      {
        res = NUnpackExecutionState(taskClient, data, ref value);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(FILE, "UnpackExecutionState", ex);
      }
      ThrowOnError(taskClient, res, "UnpackExecutionState", null);
      state = (ExecutionState)value;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Hands an error status to the exception helper with the allowed codes of the call and the
    /// task client's last error text; a success status does nothing.
    /// </summary>
    private static void ThrowOnError(int taskClient, uint res, string method, ReturnCodeRobAPI[] allowed)
    {
      // GetLastError is called only on the error path, so a successful call costs no extra native
      // lookup.
      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException(FILE, method, (ReturnCodeRobAPI)res, allowed, GetLastError(taskClient, res));
      }
    }

    /// <summary>
    /// Copies a returned string after success; the caller frees the native buffer in all cases.
    /// </summary>
    private static string TakeString(uint res, IntPtr p)
    {
      // An error status gives an empty string even when p is non-zero; freeing p stays with the
      // caller.
      return Adapt.Succeeded(res) ? PtrToString(p) : string.Empty;
    }

    private static string PtrToString(IntPtr p)
    {
      // A zero pointer becomes string.Empty, never null, so callers can use the result without a
      // null check.
      return p != IntPtr.Zero ? Marshal.PtrToStringUni(p) : string.Empty;
    }

    /// <summary>
    /// Address of element i of a native array whose element size the native side reported.
    /// </summary>
    private static IntPtr Element(IntPtr start, int i, int size)
    {
      // Uses 64-bit arithmetic so that pointer-sized addresses and i times size do not overflow
      // int: start 0x1000, i 3 and size 24 give 0x1048.
      return new IntPtr(start.ToInt64() + (long)i * size);
    }

    /// <summary>
    /// Copies a SymbolObject array from a search and frees it with the start pointer and count
    /// that the search returned.
    /// </summary>
    private static SymbolInfo[] TakeSymbols(uint res, IntPtr start, int count, int size)
    {
      // Starts empty, so a failed status or a zero start returns an empty array rather than null.
      SymbolInfo[] symbols = new SymbolInfo[0];
      if (Adapt.Succeeded(res) && start != IntPtr.Zero)
      {
        try
        {
          SymbolInfo[] list = new SymbolInfo[count];
          for (int i = 0; i < count; i++)
          {
            // Reads each Adapt.SymbolObject at the reported stride and copies its name, URL and
            // type.
            Adapt.SymbolObject sym = (Adapt.SymbolObject)Marshal.PtrToStructure(Element(start, i, size), typeof(Adapt.SymbolObject));
            list[i] = new SymbolInfo(PtrToString(sym.namePtr), PtrToString(sym.urlPtr), (SymbolType)sym.type);
          }
          symbols = list;
        }
        finally
        {
          // The free runs even if a conversion throws, and it uses the count the search returned.
          NFreeSymbolObjects(start, count);
        }
      }
      return symbols;
    }

    /// <summary>
    /// Builds the text for an error report. It falls back to the code in decimal, so hRes 10 gives
    /// "RobAPI return code: 10", and swallows any exception so that reporting an error does not
    /// throw from here.
    /// </summary>
    internal static string GetLastError(int client, uint hRes)
    {
      // Fallback text when no detailed message can be fetched; hRes is printed in decimal.
      string sRes = string.Format("RobAPI return code: {0}", hRes.ToString());
      try
      {
        IntPtr pString = IntPtr.Zero;
        // A status of zero or above with a non-zero pointer replaces the fallback with the native
        // message, which is then freed.
        if (GetLastErrorInfo(client, ref pString) >= 0 && pString != IntPtr.Zero)
        {
          sRes = Marshal.PtrToStringUni(pString);
          Adapt.FreeString(pString);
        }
      }
      catch (Exception)
      {
      }
      return sRes;
    }

    /// <summary>
    /// Same flow as GetLastError, but reads the client-independent message through
    /// GetLastErrorInfoGeneral.
    /// </summary>
    internal static string GetLastErrorGeneral(uint hRes)
    {
      // Same as GetLastError but without a client handle, for a failed Connect.
      string sRes = string.Format("RobAPI return code: {0}", hRes.ToString());
      try
      {
        IntPtr pString = IntPtr.Zero;
        // Without a usable message, the decimal fallback built above is returned.
        if (GetLastErrorInfoGeneral(ref pString) >= 0 && pString != IntPtr.Zero)
        {
          sRes = Marshal.PtrToStringUni(pString);
          Adapt.FreeString(pString);
        }
      }
      catch (Exception)
      {
      }
      return sRes;
    }

    #endregion
  }
} // namespace
