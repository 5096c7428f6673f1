/*
 * Wraps the entry points of the native library AdaptRapid.dll in internal static methods that take
 * a client handle, call the native function and turn its unsigned return code into either out
 * values or a reported failure. Every wrapper follows the same steps: run the native call inside a
 * try block, pass any managed exception to ExceptionHelp.GenerateException, then check the code
 * with Adapt.IsError and report it together with a per-operation list of allowed codes and the
 * controller's last error text. Connect yields the integer handle that every later call needs, and
 * Disconnect releases it. Arrays and strings allocated on the native side are copied into managed
 * objects first and only then released through the matching native Free function. The position
 * naming rule is read and written through the Cfg configuration service instead of the native
 * library.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;
using DRAVEVIO.Robotics.Dcl.EventLog;
using DRAVEVIO.Robotics.Dcl.Rapid;


namespace DRAVEVIO.Robotics.Dcl.Rapid
{
  /// <summary>
  /// Class AdaptRapid that wraps unmanaged methods.
  /// </summary>
  internal abstract class AdaptRapid
  {
    /// <summary>
    /// Managed view of one native task panel entry. Pack = 1 makes PtrToStructure read the fields
    /// back to back with no padding, so the field order and types decide how each native item is
    /// decoded.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1), ComVisible(false)]
    private struct RobTaskPanelItem
    {
      /// <summary>
      /// Points at a native UTF-16 string owned by the panel buffer; it must be copied with
      /// PtrToStringUni before FreePanelItems releases that buffer.
      /// </summary>
      public IntPtr namePtr;
      public TaskSelectionState state;
      /// <summary>
      /// Native integer flag; GetTaskPanelItems treats any nonzero value as true.
      /// </summary>
      public int motion;

      private RobTaskPanelItem(RobTaskPanelItem item)
      {
        this.namePtr = item.namePtr;
        this.state = item.state;
        this.motion = item.motion;
      }
    }

    /// <summary>
    /// Managed view of one native text position record as returned by GetAllModPossible, laid out
    /// without padding like RobTaskPanelItem.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1), ComVisible(false)]
    private struct PositionExObject
    {
      /// <summary>
      /// Both name pointers refer to native UTF-16 strings inside the position array and stay valid
      /// only until FreePositionExArray is called on that array.
      /// </summary>
      public IntPtr TaskName;
      public IntPtr ModuleName;
      /// <summary>
      /// Start and end line/column pairs are passed straight to the TextPos constructor without any
      /// conversion.
      /// </summary>
      public int startLine;
      public int startCol;
      public int endLine;
      public int endCol;

      /// <summary>
      /// The int argument is ignored; the constructor exists only to give every field an explicit
      /// zero value.
      /// </summary>
      public PositionExObject(int dummy)
      {
        this.TaskName = this.ModuleName = IntPtr.Zero;
        this.startLine = this.endLine = this.startCol = this.endCol = 0;
      }
    }


    #region RobAPI communication

    /// <summary>
    /// CharSet.Unicode marshals Url as a UTF-16 string; the native side writes the new client
    /// handle through the ref parameter.
    /// </summary>
    [DllImport("AdaptRapid.dll", CharSet = CharSet.Unicode, EntryPoint = "Connect")]
    private static extern uint AdaptRapidConnect(
      string Url, 
      ref int client, 
      uint clientID);

    /// <summary>
    /// Returns nothing, so Disconnect can only detect exceptions raised by the call itself, never a
    /// controller-side failure.
    /// </summary>
    [DllImport("AdaptRapid.dll", EntryPoint = "Disconnect")]
    private static extern void AdaptRapidDisconnect(int client);

    [DllImport("AdaptRapid.dll", EntryPoint = "SetTimeout")]
    private static extern uint AdaptRapidTimeout(int client, uint time);

    /// <summary>
    /// Total and used program memory come back through the two ref parameters; the uint result is
    /// the return code.
    /// </summary>
    [DllImport("AdaptRapid.dll", EntryPoint = "GetPgmMemory", SetLastError = false)]
    private static extern uint AdaptRapidGetPgmMemory(
      int client, 
      ref uint refTotal, 
      ref uint refUsed);

    /// <summary>
    /// refData receives a native array of panel items, size the byte stride between items, number
    /// the item count and changeAllowed an integer flag.
    /// </summary>
    [DllImport("AdaptRapid.dll", EntryPoint = "GetTaskPanel", SetLastError = false)]
    private static extern uint AdaptRapidGetTaskPanel(
      int client,
      ref IntPtr refData, 
      ref int changeAllowed, 
      ref int size, 
      ref int number);

    /// <summary>
    /// The task name is marshalled as UTF-16 and the selection state is passed as its enum value.
    /// </summary>
    [DllImport("AdaptRapid.dll", EntryPoint = "SetTaskSelectionState", CharSet = CharSet.Unicode, SetLastError = false)]
    private static extern uint AdaptRapidSetTaskSelectionState(
      int client, 
      string name, 
      TaskSelectionState state);

    /// <summary>
    /// Releases the array obtained from GetTaskPanel; it takes the same pointer that was returned
    /// together with the item count.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "FreePanelItems")]
    private static extern void AdaptRapidFreePanelItems(
      IntPtr pData, 
      int number);

    /// <summary>
    /// The status is written straight into the enum through the out parameter.
    /// </summary>
    [DllImport("AdaptRapid.dll", EntryPoint = "GetExecutionStatus", SetLastError = false)]
    private static extern uint AdaptRapidGetExecutionStatus(
      int client, 
      out ExecutionStatus refState);

    /// <summary>
    /// Decodes an event payload string into an integer that the wrapper later casts to
    /// ExecutionStatus.
    /// </summary>
    [DllImport("AdaptRapid.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UnpackCtrlExecState")]
    private static extern uint AdaptRapidUnpackCtrlExecState(
      int client, 
      string data, 
      ref int nEvent);

    /// <summary>
    /// Decodes an event payload string into an integer that the wrapper later casts to
    /// ExecutionCycle.
    /// </summary>
    [DllImport("AdaptRapid.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UnpackCycle")]
    private static extern uint AdaptRapidUnpackCtrlExecCycle(
      int client, 
      string data, 
      ref int cycle);

    /// <summary>
    /// Decodes an execution event payload; refTask receives a native string that the caller must
    /// copy and free.
    /// </summary>
    [DllImport("AdaptRapid.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UnpackExecutionEvent")]
    private static extern uint AdaptRapidUnpackExecutionEvent(
      int client, 
      string data,
      ref IntPtr refTask, 
      ref int nEvent, 
      ref int nInfo );

    /// <summary>
    /// Releases an array returned by GetAllModPossible; it needs the start pointer of the array and
    /// its element count.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "FreePositionExArray")]
    private static extern void AdaptFreePositionExArray(
      IntPtr pData, 
      int nCount);

    /// <summary>
    /// The cycle count is unsigned here, while the managed Start wrapper accepts an int and casts
    /// it.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "Start3")]
    private static extern uint AdaptRapidStart(
      int client, 
      RegainMode regMode, 
      uint nCycle, 
      ExecutionMode execMode, 
      StartCheck check, 
      RobStopAtBreakpoint stopBreak,
      RobUseTSPState AllTasksByTSP);

    /// <summary>
    /// The stop mode crosses as a plain int; Stop converts its enum before calling.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "Stop3")]
    private static extern uint AdaptRapidStop(
      int client, 
      int nStopMode,
      RobUseTSPState AllTasksByTSP);

    /// <summary>
    /// Sets the cycle count for the client; Get's counterpart writes the current count through a
    /// ref int.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "SetCycle")]
    private static extern uint AdaptRapidSetCycle(
      int client, 
      int nCount);

    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "GetCycle")]
    private static extern uint AdaptRapidGetCycle(
      int client, 
      ref int nCount);

    /// <summary>
    /// Takes only the client handle; all state of interest lives on the controller.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "ResetPCP")]
    private static extern uint AdaptRapidResetPCP(int client);

    /// <summary>
    /// Sends a hold-to-run command value for the client.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "HoldToRunCommand")]
    private static extern uint AdaptRapidHoldToRunCommand(
      int client, 
      HoldToRunCommand state );

    #endregion RobAPI communication

    #region Symbol access methods

    /// <summary>
    /// Search criteria go in by reference; the native side returns an array pointer, the number of
    /// matches in count and the byte stride per element in size.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "SearchSymbolsEx", CharSet = CharSet.Unicode)]
    private static extern uint AdaptRapidSearchSymbolsEx(
      int client, 
      ref SearchPropertiesLimited properties, 
      string dataType,
      string regExp, 
      string blockUrl, 
      SymbolSearchBlockType blockType,
      out IntPtr refSymbol,
      ref int count,
      ref int size);

    /// <summary>
    /// Like SearchSymbolsEx but with no block type parameter, returning dynamic symbol records
    /// instead of SymbolInfo data.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "SearchRobSymbolDynamic", CharSet = CharSet.Unicode)]
    private static extern uint AdaptRapidSearchRobSymbolDynamic(
      int client, 
      ref SearchPropertiesLimited properties, 
      string dataType,
      string regExp,
      string blockUrl,
      out IntPtr symbolArrayPtr, 
      ref int count,
      ref int size);

    /// <summary>
    /// Returns one native properties object through refProps, later released by the single-argument
    /// FreeSymbolProperties import.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "GetSymbolProperties", CharSet = CharSet.Unicode)]
    private static extern uint AdaptRapidGetSymbolProperties(
      int client, 
      string symbolUrl,
      out IntPtr refProps);

    /// <summary>
    /// Returns one native dynamic symbol record, later released by FreeRobSymbolDynamic with a
    /// count of 1.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError=false, EntryPoint = "GetRobSymbolDynamic", CharSet = CharSet.Unicode)]
    private static extern uint AdaptRapidGetRobSymbolDynamic(
      int client, 
      string symbolUrl,
      out IntPtr refsymbol);

    /// <summary>
    /// This overload and the next share one managed name but bind different entry points: with a
    /// count it releases a FreeSymbolObjects array, with a single pointer it releases a
    /// FreeSymbolProperties object.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "FreeSymbolObjects")]
    private static extern void AdaptRapidFreeSymbolObjects(
      IntPtr pData,
      int nCount);

    /// <summary>
    /// Single-argument overload bound to FreeSymbolProperties, used for the result of
    /// GetSymbolProperties.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "FreeSymbolProperties")]
    private static extern void AdaptRapidFreeSymbolObjects(
      IntPtr pData);

    /// <summary>
    /// Releases arrays from SearchRobSymbolDynamic and GetRecordComponentsEx as well as the single
    /// record from GetRobSymbolDynamic.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "FreeRobSymbolDynamic", CharSet = CharSet.Unicode)]
    private static extern uint AdaptRapidFreeRobSymbolDynamic(
      IntPtr symbolArrayPtr, 
      int count);

    #endregion Symbol access methods

    #region TargetPositionModifier (ModPos)

    /// <summary>
    /// Returns a native array of position records with its element count and per-element byte
    /// stride.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "GetAllModPossible", CharSet = CharSet.Unicode)]
    private static extern uint AdaptRapidGetAllModPossible(
      int client, 
      out IntPtr pModPossible, 
      ref int count,
      ref int size);

    /// <summary>
    /// On failure the native side can hand back the name of the task involved through
    /// refErrorTaskName, as a native string that must be freed.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "ModifyAllPositions", CharSet = CharSet.Unicode)]
    private static extern uint AdaptRapidModifyAllPositions(
      int client,
      ModPosExternalAxis modPosExtAxis,
      ref IntPtr refErrorTaskName);

    #endregion TargetPositionModifier (ModPos)

    #region Local usage only

    /// <summary>
    /// Frees strings allocated by this library, such as the error texts read by GetLastError and
    /// GetLastErrorGeneral.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "FreeString")]
    internal static extern void FreeString(IntPtr str);

    /// <summary>
    /// A non-negative result is treated by GetLastError as success with a valid string pointer in
    /// refName.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "GetLastErrorInfo")]
    internal static extern int GetLastErrorInfo(int client, ref IntPtr refName);

    /// <summary>
    /// Same as GetLastErrorInfo but not tied to a client handle, so it can be used when Connect has
    /// failed.
    /// </summary>
    [DllImport("AdaptRapid.dll", SetLastError = false, EntryPoint = "GetLastErrorInfoGeneral")]
    internal static extern int GetLastErrorInfoGeneral(ref IntPtr refName);

    /// <summary>
    /// Returns the components of a record data type as a native dynamic symbol array with count and
    /// stride.
    /// </summary>
    [DllImport("AdaptRapid.dll", EntryPoint = "GetRecordComponentsEx", SetLastError = false, CharSet = CharSet.Unicode)]
    private static extern uint AdaptRapidGetRecordComponentsEx(
      int client, 
      string symbolUrl,
      out IntPtr refSymbol,
      ref int count,
      ref int size);

    #endregion Local usage only

    #region Return codes

    /// <summary>
    /// Codes that Start and ModifyAllPositions compare against directly to choose a specific
    /// outcome instead of the generic error path.
    /// </summary>
    private const uint RET_NOT_FOUND = 0xC0049000;
    private const uint RET_CTRLSTATE_NOT_COMMANDED = 0xC0049001;
    private const uint RET_CTRLSTATE_OUT_OF_SYNCH = 0xC0049007;
    private const uint RET_REQUEST_REGAIN = 0xC0049009;
    private const uint RET_ILLEGAL_ENTRY_POINT = 0xC004900F;
    private const uint RET_GENERIC_ERROR = 0xC0049012;
    private const uint RET_REQUEST_REGAIN_NOCLEAR = 0xC0049014;
    private const uint RET_PATH_REMAIN = 0xC0049015;
    private const uint RET_PROG_NOT_LOADED = 0xC004A800;
    private const uint RET_PROG_RUNNING = 0xC004A801;
    private const uint RET_MODPOS_OUT_OF_RANGE_ERROR = 0xC004A802;
    private const uint RET_PROG_LOAD_AMBIGUOUS = 0xC004A803;
    private const uint RET_MODPOS_TCP_NO_PLANE_OBJ = 0xC004A806;

    /// <summary>
    /// Casts each raw code to ReturnCodeRobAPI in order; ReturnCodes(a, b) yields a two-element
    /// array [a, b], and an empty call yields an empty array.
    /// </summary>
    internal static ReturnCodeRobAPI[] ReturnCodes(params uint[] codes)
    {
      ReturnCodeRobAPI[] result = new ReturnCodeRobAPI[codes.Length];
      for (int i = 0; i < codes.Length; i++)
        result[i] = (ReturnCodeRobAPI)codes[i];
      return result;
    }

    /// <summary>
    /// Each property getter builds a new array on every access, so a caller cannot change the list
    /// another wrapper sees.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedDefaultCodes
    {
      get { return ReturnCodes(0xC004FFFE); }
    }

    /// <summary>
    /// Allowed-code lists are passed to GenerateException along with the failing code; the lists
    /// differ per operation and must be edited in their own getter.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedTasksStateSettings
    {
      get
      {
        return ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC004841D, 0xC0049007, 0xC004841F, 0xC0048424);
      }
    }

    /// <summary>
    /// Longest list, used only for Start codes that did not match one of the four codes Start maps
    /// to a StartResult.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedStartReturnCodes
    {
      get
      {
        return ReturnCodes(0xC004901A, 0xC004FFFE, 0xC0048416, 0xC0048407, 0xC004841C, 0xC004841D, 0xC004841E,
                           0xC0049007, 0xC004901F, 0xC0049008, 0xC0048418, 0xC004900D, 0xC004900E, 0xC004900C,
                           0xC0049016, 0xC0049017);
      }
    }

    private static ReturnCodeRobAPI[] AllowedCycleSettings
    {
      get
      {
        return ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC004841D, 0xC0049007, 0xC0049008);
      }
    }

    private static ReturnCodeRobAPI[] AllowedPCPRobotCodes
    {
      get
      {
        return ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC004841D, 0xC0049007, 0xC0049008, 0xC0048418,
                           0xC0049000, 0xC004900F, 0xC004900E, 0xC004900D);
      }
    }

    private static ReturnCodeRobAPI[] AllowedHoldToRunCodes
    {
      get { return ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC0049017); }
    }

    /// <summary>
    /// Shared by GetSymbolProperties and GetRobSymbolDynamic.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedSymbolPropertiesCodes
    {
      get { return ReturnCodes(0xC004FFFE, 0xC0049000); }
    }

    /// <summary>
    /// Shared by all three SearchSymbols overloads and GetRecordComponentsEx.
    /// </summary>
    private static ReturnCodeRobAPI[] AllowedSearchSymbolsCodes
    {
      get { return ReturnCodes(0xC004FFFE, 0xC0049000); }
    }

    private static ReturnCodeRobAPI[] AllowedModifyPositionsCodes
    {
      get { return ReturnCodes(0xC004FFFE, 0xC0048407, 0xC004841C, 0xC004841D); }
    }

    #endregion Return codes

    /// <summary>
    /// Private constructor
    /// </summary>
    private AdaptRapid()
    {
    }

    /// <summary>
    /// The handle is set to -1 before the call, so it stays -1 unless the native side writes a
    /// handle; the error text comes from GetLastErrorGeneral because no usable client handle exists
    /// yet.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void Connect(string Url, out int rapidClient, uint ClientID)
    {
      uint res = 0;
      rapidClient = -1;
      try
      {
        res = AdaptRapidConnect(Url, ref rapidClient, ClientID);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "Connect", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "Connect", (ReturnCodeRobAPI)res, null,
                                         AdaptRapid.GetLastErrorGeneral(res));
      }
    }

    /// <summary>
    /// Only exceptions from the call are reported, because the native Disconnect returns no code.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void Disconnect(int rapidClient)
    {
      try
      {
        AdaptRapidDisconnect(rapidClient);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "Disconnect", ex);
      }
    }

    #region RAPID PROGRAM EXECUTION SERVICE

    /// <summary>
    /// A null list of allowed codes is passed on failure, unlike most wrappers that pass a named
    /// list.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void UnpackExecutionStatusEvent(int rapidClient, string data, out ExecutionStatus exeStatus)
    {
      int status = 0;
      uint res = 0;

      try
      {
        res = AdaptRapidUnpackCtrlExecState(rapidClient, data, ref status);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "UnpackExecutionStatusEvent", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "UnpackExecutionStatusEvent",
                                         (ReturnCodeRobAPI)res, null, AdaptRapid.GetLastError(rapidClient, res));
      }

      // The cast happens after the error check. status is still 0 if the native call did not write
      // it.
      exeStatus = (ExecutionStatus)status;
    }

    /// <summary>
    /// task is preset to an empty string and replaced only when the call succeeds and returns a
    /// non-null pointer, so callers never receive null for it from this method.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void UnpackExecutionEvent(int rapidClient, string data, out string task, out ExecutionEvent execEvent,
                                              out ExecutionEventInfo execEventInfo)
    {
      task = String.Empty;
      int eventValue = 0, info = 0;
      uint res = 0;

      try
      {
        IntPtr stringPtr = IntPtr.Zero;
        res = AdaptRapidUnpackExecutionEvent(rapidClient, data, ref stringPtr, ref eventValue, ref info);
        if (Adapt.Succeeded(res) && stringPtr != IntPtr.Zero)
        {
          // The text is copied into a managed string before the native buffer is freed; reversing
          // these two lines would read released memory.
          task = Marshal.PtrToStringUni(stringPtr);
          Adapt.FreeString(stringPtr);
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "UnpackExecutionEvent", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "UnpackExecutionEvent",
                                         (ReturnCodeRobAPI)res, null, AdaptRapid.GetLastError(rapidClient, res));
      }

      // Both casts use the integers as the native call left them; they stay 0 if it did not write
      // them.
      execEvent = (ExecutionEvent)eventValue;
      execEventInfo = (ExecutionEventInfo)info;
    }

    /// <summary>
    /// Stopped is only the initial value of the variable; on success the native call writes the
    /// real status through the out parameter.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static ExecutionStatus GetExecutionStatus(int rapidClient)
    {
      ExecutionStatus exeStatus = ExecutionStatus.Stopped;
      uint res = 0;

      try
      {
        res = AdaptRapidGetExecutionStatus(rapidClient, out exeStatus);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetExecutionStatus", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetExecutionStatus",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedDefaultCodes,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }

      return exeStatus;
    }

    /// <summary>
    /// Failures are checked against the task-state list of allowed codes, which also includes
    /// RET_CTRLSTATE_OUT_OF_SYNCH.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void SetTaskSelectionState(int rapidClient, string name, TaskSelectionState state)
    {
      uint res = 0;

      try
      {
        res = AdaptRapidSetTaskSelectionState(rapidClient, name, state);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SetTaskSelectionState", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SetTaskSelectionState",
                                       (ReturnCodeRobAPI)res, AdaptRapid.AllowedTasksStateSettings,
                                       AdaptRapid.GetLastError(rapidClient, res));
      }
    }

    /// <summary>
    /// items is preset to null and bUserChangeAllowed to false, then items becomes an empty array
    /// inside the try, so a successful call with no entries yields an empty array.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void GetTaskPanelItems(int rapidClient, out Rapid.TaskPanelItem[] items, out bool bUserChangeAllowed)
    {
      uint res = 0;
      int size = 0;
      int number = 0;
      int changeAllowed = 0;

      items = null;
      bUserChangeAllowed = false;

      try
      {
        items = new Rapid.TaskPanelItem[0];

        IntPtr dataPtr = IntPtr.Zero;

        res = AdaptRapidGetTaskPanel(rapidClient, ref dataPtr, ref changeAllowed, ref size, ref number);
        if (Adapt.Succeeded(res))
        {
          // Convert.ToBoolean treats any nonzero int as true, for example 1 or -1.
          bUserChangeAllowed = Convert.ToBoolean(changeAllowed);

          IntPtr iterator = dataPtr;
          // Items are copied only when the count is positive and the pointer is non-null;
          // otherwise the empty array stays in place.
          if (number > 0 && dataPtr != IntPtr.Zero)
          {
            items = new Rapid.TaskPanelItem[number];
            for (int p = 0; p < number; p++)
            {
              // copy one item from dataPtr
              RobTaskPanelItem item = (RobTaskPanelItem)Marshal.PtrToStructure(iterator, typeof(RobTaskPanelItem));
              Rapid.TaskPanelItem extItem = new Rapid.TaskPanelItem();
              extItem.Name = Marshal.PtrToStringUni(item.namePtr);
              extItem.Motion = item.motion != 0;
              extItem.State = item.state;
              // copy in output array
              items[p] = extItem;
              // move to next item
              long inc = iterator.ToInt64();
              // The step is the native size value, not Marshal.SizeOf of the managed struct; with
              // size 24 and number 3, items are read at dataPtr, dataPtr + 24 and dataPtr + 48.
              inc += size;
              iterator = new IntPtr(inc);
            }

            // The C++ side allocates structure's memory, must be freed (DLL FreePanelItems function)
            AdaptRapidFreePanelItems(dataPtr, number);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetTaskPanelItems", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetTaskPanelItems",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedDefaultCodes,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }
    }

    /// <summary>
    /// Both ref values are zeroed before the call so that they read 0 if the native call does not
    /// write them.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void GetProgramMemory(int rapidClient, ref uint refTotal, ref uint refUsed)
    {
      uint res = 0;
      refUsed = refTotal = 0;

      try
      {
        res = AdaptRapidGetPgmMemory(rapidClient, ref refTotal, ref refUsed);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetProgramMemory", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetProgramMemory",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedDefaultCodes,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }
    }

    /// <summary>
    /// As with the status event, a null list of allowed codes is passed on failure.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void UnpackExecutionCycleEvent(int rapidClient, string data, out ExecutionCycle cycle)
    {
      int cycleValue = 0;
      uint res = 0;

      try
      {
        res = AdaptRapidUnpackCtrlExecCycle(rapidClient, data, ref cycleValue);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "UnpackExecutionCycleEvent", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "UnpackExecutionCycleEvent",
                                         (ReturnCodeRobAPI)res, null, AdaptRapid.GetLastError(rapidClient, res));
      }

      cycle = (ExecutionCycle)cycleValue;
    }

    /// <summary>
    /// nCycle is cast to uint, so a negative int wraps, for example -1 becomes 4294967295; stop at
    /// breakpoint is always sent as disabled.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static StartResult Start(int rapidClient, RegainMode regainMode, ExecutionMode execMode, int nCycle,  StartCheck check,
                                                                                                     RobUseTSPState AllTasksbyTSP)
    {
      StartResult startResult = StartResult.Ok;
      uint res = 0;

      try
      {
        res = AdaptRapidStart(rapidClient, regainMode, (uint)nCycle, execMode, check,
                               RobStopAtBreakpoint.RobStopAtBreakpoint_Disabled,
                               AllTasksbyTSP);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "Start", ex);
      }

      if (Adapt.IsError(res))
      {
        // Four specific codes become StartResult values instead of errors, so callers see
        // RET_REQUEST_REGAIN, RET_REQUEST_REGAIN_NOCLEAR, RET_PATH_REMAIN and
        // RET_ILLEGAL_ENTRY_POINT as return values.
        if (RET_REQUEST_REGAIN == res)
        {
          startResult = StartResult.RegainRequest;
        }
        else if (RET_REQUEST_REGAIN_NOCLEAR == res)
        {
          startResult = StartResult.RegainRequestNoClear;
        }
        else if (RET_PATH_REMAIN == res)
        {
          startResult = StartResult.PathRemain;
        }
        else if (RET_ILLEGAL_ENTRY_POINT == res)
        {
          startResult = StartResult.IllegalEntryPoint;
        }
        else
          ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "Start",
                                           (ReturnCodeRobAPI)res, AdaptRapid.AllowedStartReturnCodes,
                                           AdaptRapid.GetLastError(rapidClient, res));
      }

      return startResult;
    }

    /// <summary>
    /// The StopMode enum is converted to its int value because the native import takes an int.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void Stop(int rapidClient, StopMode stopMode, RobUseTSPState AllTasksByTSP)
    {
      uint res = 0;

      try
      {
        res = AdaptRapidStop(rapidClient, (int)stopMode, AllTasksByTSP);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "Stop", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "Stop",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedDefaultCodes,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }
    }

    /// <summary>
    /// Uses the cycle-settings list of allowed codes, which differs from the default list used by
    /// GetCycle.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void SetCycle(int rapidClient, int nCount)
    {
      uint res = 0;

      try
      {
        res = AdaptRapidSetCycle(rapidClient, nCount);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SetCycle", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SetCycle",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedCycleSettings,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }
    }

    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void GetCycle(int rapidClient, out int nCount)
    {
      uint res = 0;
      // Zeroed first so that a failed call leaves 0 in the out value.
      nCount = 0;

      try
      {
        res = AdaptRapidGetCycle(rapidClient, ref nCount);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetCycle", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetCycle",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedDefaultCodes,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }
    }

    /// <summary>
    /// Uses the widest non-start list, which also contains RET_NOT_FOUND and
    /// RET_ILLEGAL_ENTRY_POINT.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void ResetPCP(int rapidClient)
    {
      uint res = 0;

      try
      {
        res = AdaptRapidResetPCP(rapidClient);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "ResetPCP", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "ResetPCP",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedPCPRobotCodes,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }
    }

    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void HoldToRunCommand(int rapidClient, HoldToRunCommand state)
    {
      uint res = 0;

      try
      {
        res = AdaptRapidHoldToRunCommand(rapidClient, state);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "HoldToRunCommand", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "HoldToRunCommand",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedHoldToRunCodes,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }
    }

    #endregion  RAPID PROGRAM EXECUTION SERVICE

    #region Symbol Help Services
    /// <summary>
    /// symData is first an empty SymbolData, so a successful call that returns a null pointer still
    /// gives the caller an object; otherwise it is replaced by the marshalled copy before the
    /// native object is freed.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void GetSymbolProperties(int rapidClient, string symbolUrl, out SymbolData symData)
    {
      uint res = 0;
      symData = null;
      try
      {
        symData = new SymbolData();
        IntPtr symbolData;
        res = AdaptRapidGetSymbolProperties(rapidClient, symbolUrl, out symbolData);
        if (Adapt.Succeeded(res) && symbolData != IntPtr.Zero)
        {
          symData = Adapt.MarshalSymbolProperties(symbolData);
          // Resolves to the single-argument overload bound to FreeSymbolProperties, which matches
          // how this object was allocated.
          AdaptRapidFreeSymbolObjects(symbolData);
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetSymbolProperties", ex);
      }

      if (Adapt.IsError(res))
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetSymbolProperties",
                                          (ReturnCodeRobAPI)res, AdaptRapid.AllowedSymbolPropertiesCodes,
                                          AdaptRapid.GetLastError(rapidClient, res));
    }

    /// <summary>
    /// Same pattern as GetSymbolProperties; the single returned record is released with a count of
    /// 1.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void GetRobSymbolDynamic(int rapidClient, string symbolUrl, out RobSymbolDynamic symData)
    {
      uint res = 0;
      symData = null;
      try
      {
        symData = new RobSymbolDynamic();
        IntPtr symbolData;
        res = AdaptRapidGetRobSymbolDynamic(rapidClient, symbolUrl, out symbolData);
        if (Adapt.Succeeded(res) && symbolData != IntPtr.Zero)
        {
          symData = Adapt.MarshalRobSymbolDynamic(symbolData);
          AdaptRapidFreeRobSymbolDynamic(symbolData, 1);
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetRobSymbolDynamic", ex);
      }

      if (Adapt.IsError(res))
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetRobSymbolDynamic",
                                          (ReturnCodeRobAPI)res, AdaptRapid.AllowedSymbolPropertiesCodes,
                                          AdaptRapid.GetLastError(rapidClient, res));
    }

    /// <summary>
    /// Searches symbols (without names)
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void SearchSymbols(int rapidClient, SearchPropertiesLimited properties, string dataType,
                                       string regExp, string blockUrl, SymbolSearchBlockType blockType, out int nOfItems)
    {
      int count = 0;
      int size = 0;
      uint res = 0;
      nOfItems = 0;
      try
      {
        properties.Output = SymbolSearchOutput.None;
        IntPtr symbolArrayPtr;
        res = AdaptRapidSearchSymbolsEx(rapidClient, ref properties, dataType, regExp, blockUrl, blockType,
                                        out symbolArrayPtr, ref count, ref size);
        if (Adapt.Succeeded(res))
        {
          nOfItems = count;
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SearchSymbols", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SearchSymbols",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedSearchSymbolsCodes,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }
    }

    /// <summary>
    /// Searches symbols (with full URL)
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void SearchSymbols(int rapidClient, SearchPropertiesLimited properties, string dataType,
                                       string regExp, string blockUrl, SymbolSearchBlockType blockType, out SymbolInfo[] collection)
    {
      int count = 0;
      int size = 0;
      uint res = 0;
      collection = null;

      try
      {
        IntPtr symbolArrayPtr;
        res = AdaptRapidSearchSymbolsEx(rapidClient, ref properties, dataType, regExp, blockUrl, blockType, 
                                        out symbolArrayPtr, ref count, ref size);
        if (Adapt.Succeeded(res))
        {
          collection = new SymbolInfo[count];
          if (count > 0 && symbolArrayPtr != IntPtr.Zero)
          {
            // the array of symbols returned is allocated on the C++ side
            // the memory must be released by calling AdaptRapidFreeSymbolObjects function
            // 'collection' is only an array of references   
            collection = Adapt.MarshalSymbols(symbolArrayPtr, count, size);
            // Resolves to the two-argument overload bound to FreeSymbolObjects, with the same
            // pointer and count that were marshalled.
            AdaptRapidFreeSymbolObjects(symbolArrayPtr, count);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SearchSymbols", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SearchSymbols",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedSearchSymbolsCodes,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }
    }

    /// <summary>
    /// Searches symbols (with dynamic information)
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void SearchSymbols(int rapidClient, SearchPropertiesLimited properties, string dataType,
                                       string regExp, string blockUrl, out RobSymbolDynamic[] symbols)
    {
      int count = 0;
      int size = 0;
      uint res = 0;
      symbols = null;

      try
      {
        IntPtr symbolArrayPtr;
        res = AdaptRapidSearchRobSymbolDynamic(rapidClient, ref properties, dataType, regExp, blockUrl,
                                               out symbolArrayPtr, ref count, ref size);
        if (Adapt.Succeeded(res))
        {
          symbols = new RobSymbolDynamic[0];
          if (count > 0 && symbolArrayPtr != IntPtr.Zero)
          {
            // the array of symbols returned is allocated on the C++ side
            // the memory must be released by calling AdaptRapidFreeRobSymbolDynamic function
            symbols = Adapt.MarshalRobSymbolDynamic(symbolArrayPtr, count, size);
            // Freed after marshalling, with the same count so the native side releases every
            // element.
            AdaptRapidFreeRobSymbolDynamic(symbolArrayPtr, count);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SearchSymbols", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SearchSymbols",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedSearchSymbolsCodes,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }
    }

    /// <summary>
    /// Search components of a record type symbol
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void GetRecordComponentsEx(int rapidClient, string stUrlOfDataType,
                                                out RobSymbolDynamic[] symbols)
    {
      int size = 0, count = 0;
      uint res = 0;
      symbols = null;

      try
      {
        IntPtr symbolArrayPtr;
        res = AdaptRapidGetRecordComponentsEx(rapidClient, stUrlOfDataType, out symbolArrayPtr, ref count, ref size);
        if (Adapt.Succeeded(res))
        {
          symbols = new RobSymbolDynamic[0];
          if (count > 0 && symbolArrayPtr != IntPtr.Zero)
          {
            symbols = Adapt.MarshalRobSymbolDynamic(symbolArrayPtr, count, size);
            AdaptRapidFreeRobSymbolDynamic(symbolArrayPtr, count);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SearchSymbols", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SearchSymbols",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedSearchSymbolsCodes,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }
    }

    #endregion Symbol Help Services

    #region TargetPositionModifier (ModPos)
    /// <summary>
    /// On success modpossibles holds one TextPos for each native record; a count of 0 returns at
    /// once with an empty collection.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void GetAllModPossible(int rapidClient, out PositionCollection modpossibles)
    {
      int count = 0;
      int size = 0;
      uint res = 0;
      modpossibles = null;

      try
      {
        IntPtr modpos;
        res = AdaptRapidGetAllModPossible(rapidClient, out modpos, ref count, ref size);
        if (Adapt.Succeeded(res))
        {
          modpossibles = new PositionCollection(count);
          if (count == 0)
            return;

          // the array of items returned is allocated on the C++ side
          // the memory must be released by calling AdaptFreePositionExArray function
          IntPtr itStart = modpos;
          if (count > 0 && modpos != IntPtr.Zero)
          {
            for (int p = 0; p < count; p++)
            {
              // Each record's task and module names are copied into TaskInfo and ModuleInfo before
              // the array is released.
              PositionExObject position = (PositionExObject)Marshal.PtrToStructure(modpos, typeof(PositionExObject));
              string taskname = Marshal.PtrToStringUni(position.TaskName);
              TaskInfo ti = new TaskInfo(taskname);
              string modname = Marshal.PtrToStringUni(position.ModuleName);
              ModuleInfo mi = new ModuleInfo(modname, ti);
              modpossibles.Add(new TextPos(mi, position.startLine, position.startCol, position.endLine, position.endCol));
              long inc = modpos.ToInt64();
              // Advances by the native stride; with size 32 and count 2 the records are read at
              // itStart and itStart + 32.
              inc += size;
              modpos = new IntPtr(inc);
            }
            AdaptFreePositionExArray(itStart, count);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetAllModPossible", ex);
      }

      if (Adapt.IsError(res))
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetAllModPossible",
                                         (ReturnCodeRobAPI)res, AdaptRapid.AllowedDefaultCodes,
                                         AdaptRapid.GetLastError(rapidClient, res));
      }
    }
    
    /// <summary>
    /// Performs ModifyAllPositions via rapid client
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void ModifyAllPositions(int rapidClient, ModPosExternalAxis modPosExtAxis)
    {
      uint res = 0;
      // Stays empty unless the call fails and returns a task name pointer.
      string errorTaskName = string.Empty;

      try
      {
        IntPtr pString = IntPtr.Zero;
        res = AdaptRapidModifyAllPositions(rapidClient, modPosExtAxis, ref pString);
        // The task name is read only on failure, then copied before Adapt.FreeString releases the
        // native string.
        if (Adapt.IsError(res) && pString != IntPtr.Zero)
        {
          errorTaskName = Marshal.PtrToStringUni(pString);
          Adapt.FreeString(pString);
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "ModifyAllPositions", ex);
      }

      if (Adapt.IsError(res))
      {
        // Each listed constant maps to one ProblemReason; RET_GENERIC_ERROR is reported as
        // FileAccessError.
        switch (res)
        {
          case RET_CTRLSTATE_OUT_OF_SYNCH:
            throw new ModPosException((int)res, "ModifyAllPositions", "Dcl.Rapid/AdaptRapid.cs",
                                      ModPosException.ProblemReason.CtrStateOutOfSynch, errorTaskName, null);

          case RET_PROG_NOT_LOADED:
            throw new ModPosException((int)res, "ModifyAllPositions", "Dcl.Rapid/AdaptRapid.cs",
                                      ModPosException.ProblemReason.ProgramNotLoaded, errorTaskName, null);

          case RET_PROG_RUNNING:
            throw new ModPosException((int)res, "ModifyAllPositions", "Dcl.Rapid/AdaptRapid.cs",
                                      ModPosException.ProblemReason.ProgramRunning, errorTaskName, null);

          case RET_PROG_LOAD_AMBIGUOUS:
            throw new ModPosException((int)res, "ModifyAllPositions", "Dcl.Rapid/AdaptRapid.cs",
                                      ModPosException.ProblemReason.ProgramLoadAmbigious, errorTaskName, null);

          case RET_GENERIC_ERROR:
            throw new ModPosException((int)res, "ModifyAllPositions", "Dcl.Rapid/AdaptRapid.cs",
                                      ModPosException.ProblemReason.FileAccessError, errorTaskName, null);

          case RET_CTRLSTATE_NOT_COMMANDED:
            throw new ModPosException((int)res, "ModifyAllPositions", "Dcl.Rapid/AdaptRapid.cs",
                                      ModPosException.ProblemReason.CtrlStateNotCommanded, errorTaskName, null);

          case RET_NOT_FOUND:
            throw new ModPosException((int)res, "ModifyAllPositions", "Dcl.Rapid/AdaptRapid.cs",
                                      ModPosException.ProblemReason.NotFound, errorTaskName, null);

          case RET_MODPOS_OUT_OF_RANGE_ERROR:
            throw new ModPosException((int)res, "ModifyAllPositions", "Dcl.Rapid/AdaptRapid.cs",
                                      ModPosException.ProblemReason.OutOfRange, errorTaskName, null);

          case RET_MODPOS_TCP_NO_PLANE_OBJ:
            throw new ModPosException((int)res, "ModifyAllPositions", "Dcl.Rapid/AdaptRapid.cs",
                                      ModPosException.ProblemReason.NoPlaneTcp, errorTaskName, null);

          // Codes without a dedicated reason are reported with the ModifyAllPositions allowed list
          // and the controller's last error text.
          default:
            ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "ModifyAllPositions",
                                             (ReturnCodeRobAPI)res, AdaptRapid.AllowedModifyPositionsCodes,
                                             AdaptRapid.GetLastError(rapidClient, res));
            break;
        }
      }
    }
    #endregion

    /// <summary>
    /// The rule is stored as a configuration value under the controller URL rather than through a
    /// native call; the Cfg instance is disposed once the write finishes.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void SetPositionNamingRule(int rapidClient, PositionNamingRule rule)
    {
      try
      {
        string cfgUrl = DclBase.ControllerUrl + "/CONFIG/MMC/MMC_REAL_PARAM_SEQ_METHOD/method/value";
        using (Cfg.Cfg cfg = new Cfg.Cfg())
        {
          // The enum is written as its decimal integer text, so a rule whose value is 2 is stored
          // as "2".
          cfg.WriteData(cfgUrl, Convert.ToInt32(rule).ToString());
        }
      }
      catch (DRAVEVIO.Robotics.GeneralException ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SetPositionNamingRule", ex);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "SetPositionNamingRule", ex);
      }
    }

    /// <summary>
    /// Reads the same configuration value that SetPositionNamingRule writes and maps it back to an
    /// enum, with UnKnown as the value before anything is read.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static void GetPositionNamingRule(int rapidClient, out PositionNamingRule rule)
    {
      rule = PositionNamingRule.UnKnown;
      try
      {
        string cfgUrl = DclBase.ControllerUrl + "/CONFIG/MMC/MMC_REAL_PARAM_SEQ_METHOD/method/value";
        string ruleText = String.Empty;
        using (Cfg.Cfg cfg = new Cfg.Cfg())
        {
          cfg.ReadData(cfgUrl, ref ruleText);
        }
        // An empty value becomes Auto, with a trace message noting that the rule could not be
        // read.
        if (ruleText != String.Empty)
        {
          // Text that is not numeric makes Convert.ToInt32 throw a FormatException, which the
          // general catch below passes to ExceptionHelp.
          int iRule = Convert.ToInt32(ruleText);
          // The value is compared with the integer of each known rule; a number matching none of
          // them becomes Auto with a trace message, for example a stored value outside Auto, Star
          // and Next.
          if (iRule == Convert.ToInt32(PositionNamingRule.Auto))
            rule = PositionNamingRule.Auto;
          else if (iRule == Convert.ToInt32(PositionNamingRule.Star))
            rule = PositionNamingRule.Star;
          else if (iRule == Convert.ToInt32(PositionNamingRule.Next))
            rule = PositionNamingRule.Next;
          else
          {
            rule = PositionNamingRule.Auto;
            NetTrace.Write("[Dcl.Rapid].AdaptRapid: GetPositionNamingRule could not evaluate the rule from controller. Default rule is set to Auto!\n");
          }
        }
        else
        {
          rule = PositionNamingRule.Auto;
          NetTrace.Write("[Dcl.Rapid].AdaptRapid: GetPositionNamingRule could not get the rule from controller. Default rule is set to Auto!\n");
        }
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetPositionNamingRule", ex);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException("Dcl.rapid/AdaptRapid.cs", "GetPositionNamingRule", ex);
      }
    }

    /// <summary>
    /// Returns a fallback text built from the code unless GetLastErrorInfo reports success, in
    /// which case the controller's message replaces it; any exception during the lookup is
    /// swallowed so the fallback is returned.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static string GetLastError(int client, uint hRes)
    {
      // uint.ToString formats in decimal, so hRes 5 gives "RobAPI return code: 5".
      string sRes = string.Format("RobAPI return code: {0}", hRes.ToString());
      try
      {
        IntPtr pString = IntPtr.Zero;
        if (GetLastErrorInfo(client, ref pString) >= 0)
        {
          sRes = Marshal.PtrToStringUni(pString);
          // The native string is freed right after it is copied into sRes.
          AdaptRapid.FreeString(pString);
        }
      }
      catch (Exception)
      {
      }
      return sRes;
    }

    /// <summary>
    /// Same as GetLastError but uses the client-independent lookup, which is why Connect calls this
    /// one.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static string GetLastErrorGeneral(uint hRes)
    {
      string sRes = string.Format("RobAPI return code: {0}", hRes.ToString());
      try
      {
        IntPtr pString = IntPtr.Zero;
        if (GetLastErrorInfoGeneral(ref pString) >= 0)
        {
          sRes = Marshal.PtrToStringUni(pString);
          AdaptRapid.FreeString(pString);
        }
      }
      catch (Exception)
      {
      }
      return sRes;
    }
  }
} // namespace
