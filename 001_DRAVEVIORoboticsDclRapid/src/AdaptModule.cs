/*
 * Wraps the native library AdaptRapidModule.dll in static methods that all take an integer client
 * handle, which Connect obtains and Disconnect releases. Most wrappers follow one pattern. They
 * set outputs and a uint result code to defaults, then call the import inside a try. They copy any
 * native strings or struct arrays into managed objects and free the native memory with the
 * matching Free export. Last, they pass any error code to ExceptionHelp.GenerateException with a
 * method-specific list of codes and the text from GetLastError. Native arrays come back as a base
 * pointer plus an element count and an element size, and the code walks them by hand. The private
 * structs at the end mirror the native records read with Marshal.PtrToStructure, so their field
 * order is part of the contract with the library.
 */
using System;
using System.Runtime.InteropServices;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.EventLog;
using System.ComponentModel;

using DRAVEVIO.Robotics.Controllers.RapidDomain;


namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Summary description for AdaptModule.
    /// </summary>
    internal abstract class AdaptModule
    {
        #region DLL IMPORTS
        /// <summary>
        /// The release exports come first. Native arrays and records returned through an IntPtr are
        /// handed back with the export that matches their shape: plain pointer arrays, position
        /// records, symbol records, symbol properties, argument records and rules records each have
        /// their own. The count passed in is the element count reported by the call that produced
        /// the memory. The wrappers below always free from the saved base pointer, never from a
        /// walking cursor.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "FreeArray")]
        static extern void AdaptFreeArray( IntPtr pData, int nCount);

        /// <summary>
        /// Besides whole arrays, this export also releases single PositionObject records.
        /// GetObjectListExt, GetStatementsRange and GetSymbolDeclaration call it with a count of 0
        /// for those.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "FreePositionArray")]
        static extern void AdaptFreePositionArray(IntPtr pData, int nCount);

        /// <summary>
        /// Releases the symbol-record arrays produced by the GetRoutineParameters,
        /// GetRecordComponents and SearchSymbols imports. The wrappers call it only after
        /// Adapt.MarshalSymbols has copied the records out.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "FreeSymbolObjects")]
        static extern void AdaptModuleFreeSymbolObjects(IntPtr pData, int nCount);

        /// <summary>
        /// Takes only the pointer, because GetSymbolProperties returns a single properties record
        /// rather than an array.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "FreeSymbolProperties")]
        static extern void AdaptModuleFreeSymbolProperties(IntPtr pData);

        /// <summary>
        /// Releases the ArgumentObject array returned by GetRoutineArguments.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "FreeArgumentObjectArray")]
        static extern void AdaptFreeArgumentObjectArray(IntPtr pData, int nCount);

        /// <summary>
        /// Releases the RobRulesArg array returned by GenerateInstruction, including whatever the
        /// string pointers inside each record refer to on the native side.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "FreeRulesArray")]
        static extern void AdaptFreeRulesArray(IntPtr pData, int nCount);

        /// <summary>
        /// CharSet.Unicode makes the marshaler pass Url as a UTF-16 string. The handle comes back
        /// through the ref int, and the uint result is the status that Adapt.IsError inspects.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", 
            EntryPoint = "Connect", CharSet = CharSet.Unicode)]
        static extern uint AdaptModuleConnect(string Url, ref int client, uint clientID);

        /// <summary>
        /// Takes only the handle and returns nothing, so the Disconnect wrapper has no result code
        /// to check.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "Disconnect")]
        static extern void AdaptModuleDisconnect(int client);

        /// <summary>
        /// The attribute flags come back as a raw int, which GetModuleAttributes casts to
        /// ModuleAttributeType.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetModuleAttributes")]
        static extern uint AdaptGetModuleAttributes(int client, 
            ref int refAttributes);

        /// <summary>
        /// Reports two text dimensions through ref ints; GetTextProperties exposes them as maxRows
        /// and maxColumns.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetTextExt")]
        static extern uint AdaptGetTextExt(int client, ref int refRows, 
            ref int refColumns );

        /// <summary>
        /// Returns a pointer to a UTF-16 string allocated by the library. The caller reads it with
        /// Marshal.PtrToStringUni and must release it with FreeString.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetText")]
        static extern uint AdaptGetText(int client, 
            ref IntPtr refName);

        /// <summary>
        /// Like every range-taking import in this class, the coordinates arrive in the order start
        /// row, start column, end row, end column. The wrappers fill them from the matching TextPos
        /// properties.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetTextRange")]
        static extern uint AdaptGetTextRange(int client, int startrow, 
            int startcolumn, int endrow, int endcolumn, 
            ref IntPtr refName);

        /// <summary>
        /// Replace mode and query mode come before the coordinates. The wrapper casts its
        /// ReplaceMode and QueryMode enums to int for them.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "SetTextRange", CharSet = CharSet.Unicode)]
        static extern uint AdaptSetTextRange(int client, int replaceMode, 
            int queryMode, int startrow, int startcolumn, int endrow, 
            int endcolumn, string text);

        /// <summary>
        /// Only a start position is passed. The match position is written back through refRow and
        /// refColumn, and SearchText turns it into a TextPos.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "SearchText", CharSet = CharSet.Unicode)]
        static extern uint  AdaptSearchText(int client, int startrow, 
            int startcolumn, string text, 
            ref int refRow,  ref int refColumn);

        /// <summary>
        /// No text crosses the boundary here: CopyToBuffer sends only a range, and PasteFromBuffer
        /// sends only a target range and modes. So the copied text is held on the native side
        /// between the two calls, per client handle.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "CopyToBuffer")]
        static extern uint AdaptCopyToBuffer( int client, int startrow, 
            int startcolumn, int endrow, 
            int endcolumn);

        [DllImport("AdaptRapidModule.dll", EntryPoint = "PasteFromBuffer")]
        static extern uint AdaptPasteFromBuffer( int client, 
            int replaceMode, int queryMode, 
            int startrow, int startcolumn, int endrow, 
            int endcolumn);

        /// <summary>
        /// Takes only the handle. The SyncPers wrapper interprets one specific success code from it
        /// as a false result.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "SyncPers")]
        static extern uint AdaptSyncPers(int client);

        /// <summary>
        /// Declared internal with no wrapper in this class, so other code in the assembly calls it
        /// directly. The change count is written through cc.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetChangeCount")]
        internal static extern uint AdaptGetChangeCount(int client, 
            ref int cc);

        /// <summary>
        /// The status is written through result as an int. GetSyncPersStatus treats any non-zero
        /// value as true.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetSyncPersStatus")]
        static extern uint AdaptGetSyncPersStatus(int client, 
            ref int result);

        /// <summary>
        /// Answers with an int flag through refModPossible, while the two imports below return
        /// whole arrays of positions.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "IsModPossible")]
        static extern uint AdaptIsModPossible(int client, 
            int startrow, 
            int startcolumn, int endrow, int endcolumn, 
            ref int refModPossible);

        /// <summary>
        /// Returns a native array of PositionObject records: refObjects is its base, count its
        /// length and size the byte stride between elements. GetModPossible walks it and frees it.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetModPossible")]
        static extern uint AdaptGetModPossible(int client, 
            int startrow, 
            int startcolumn, int endrow, int endcolumn, 
            out IntPtr refObjects, 
            ref int count, 
            ref int size);

        /// <summary>
        /// Same signature and array contract as GetModPossible, but it is a separate native entry
        /// point. GetAllModPossible reads its output the same way.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetAllModPossible")]
        static extern uint AdaptGetAllModPossible(int client, 
            int startrow, 
            int startcolumn, int endrow, int endcolumn, 
            out IntPtr refObjects, 
            ref int count, 
            ref int size);

        /// <summary>
        /// allowDeact is an int flag here; the ModifyPosition wrapper maps its bool to 1 or 0.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "ModifyPosition")]
        static extern uint AdaptModifyPosition( int client, 
            int startrow, 
            int startcolumn, int endrow, int endcolumn, 
            ModPosExternalAxis modPosExtAxis, int allowDeact);

        /// <summary>
        /// Every offset is an int, so OffsetRobTarget multiplies its double inputs by a fixed scale
        /// before the call and passes that scale as its own argument.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "OffsetRobTarget")]
        static extern uint AdaptOffsetRobTarget( int client, 
            int startrow, 
            int startcolumn, int endrow, int endcolumn,
            int deltaX, int deltaY, int deltaZ, 
            int deltaRx, int deltaRy, int deltaRz,  
            int deltaAx1, int deltaAx2, int deltaAx3, 
            int deltaAx4, int deltaAx5, int deltaAx6, 
            int scale, 
            DRAVEVIO.Robotics.Controllers.RapidDomain.CoordinateSystemType coordsys);

        /// <summary>
        /// The object's extent, type codes, index and statement-list length come back through refs,
        /// and its data type name comes back as a native string in refDataType. GetObject reads
        /// that string and then frees it.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetRapidObject")]
        static extern uint AdaptGetObject(int client, 
            int row, int column, int nObjectDest, 
            ref int startLine, ref int startCol, 
            ref int endLine, ref int endCol, 
            ref int nType, 
            ref int expType, 
            out IntPtr refDataType, 
            ref int index,
            ref int smtListLength);

        /// <summary>
        /// Returns through refDeclPos a pointer to a single PositionObject, which GetObjectListExt
        /// copies and then releases with FreePositionArray.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetRapidObjectListExt", CharSet = CharSet.Unicode)]
        static extern uint AdaptGetObjectListExt(int client,
            string symbolUrl,
            int nObjectListType, 
            out IntPtr refDeclPos);

        /// <summary>
        /// GetRapidSymbol and GetRoutine below share one shape: a position in, then two native
        /// string pointers for the URL and name plus an int type code out. Both strings must be
        /// released with FreeString after they are read.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetRapidSymbol")]
        static extern uint AdaptGetSymbol(int client, 
            int row, int column,
            ref IntPtr refUrl, ref IntPtr refName,
            ref int nType);

        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetRoutine")]
        static extern uint AdaptGetRoutine(int client, 
            int row, int column, 
            ref IntPtr refUrl, 
            ref IntPtr refName, 
            ref int nType);  

        /// <summary>
        /// Returns an ArgumentObject array with its count and byte stride, released with
        /// AdaptFreeArgumentObjectArray.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetRoutineArguments")]
        static extern uint AdaptGetRoutineArguments(int client,
            int row, int column, 
            out IntPtr refArg, 
            ref int count, 
            ref int size);

        /// <summary>
        /// Returns two separate PositionObject pointers, one for the declaration and one for the
        /// value. Each one is released individually.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetSymbolDeclaration", CharSet = CharSet.Unicode)]
        static extern uint AdaptGetSymbolDeclaration(int client,
            string symbolUrl,  
        out IntPtr refDeclPos,
            out IntPtr refValPos);

        /// <summary>
        /// RobObjectChildren is passed by ref, so the marshaler copies the ten-slot struct to the
        /// native side and back. The library fills it in place instead of allocating memory that
        /// would need freeing.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetObjectChildren")]
        static extern uint AdaptGetObjectChildren(int client,
            int startLine, int startColumn,
            int endLine, int endColumn,
            ref int refType,
            ref RobObjectChildren refChildren);

        /// <summary>
        /// Yields a single PositionObject pointer plus a change count written through cc.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetStatementsRange", CharSet=CharSet.Unicode)]
        static extern uint AdaptGetStatementsRange(int client,
            int startLine, int startCol,
            int endLine, int endCol,
            out IntPtr refPosRange,
            ref int cc);

        /// <summary>
        /// The routine-parameter and record-component imports both return symbol-record arrays. The
        /// wrappers convert them with Adapt.MarshalSymbols and release them with
        /// AdaptModuleFreeSymbolObjects.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetRoutineParameters", CharSet=CharSet.Unicode)]
        static extern uint AdaptModuleGetRoutineParameters(int client, 
            string symbolUrl, out IntPtr refSymbol,
            ref int count, ref int size);

        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetRecordComponents", CharSet = CharSet.Unicode)]
        static extern uint AdaptModuleGetRecordComponents(int client, 
            string symbolUrl, 
            out IntPtr refSymbol, ref int count, ref int size);

        /// <summary>
        /// Returns one properties record rather than an array, so the release call takes no count.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetSymbolProperties", CharSet=CharSet.Unicode)]
        static extern uint AdaptModuleGetSymbolProperties(int client, 
            string symbolUrl, out IntPtr refProps);

         /// <summary>
         /// The four search imports share the same search-options struct by ref, a block URL that
         /// scopes the search, and the same array output. They differ only in the filter: a data
         /// type, a symbol-type code, a regular expression, or both a data type and a regular
         /// expression.
         /// </summary>
         [DllImport("AdaptRapidModule.dll", EntryPoint = "SearchSymbolsByDataType", CharSet=CharSet.Unicode)]
        static extern uint AdaptModuleSearchSymbolsByDataType(int client, 
            ref SearchPropertiesLimited p,
            string blockUrl, string dataType, 
            out IntPtr refSymbol,
            ref int count, ref int size);

        [DllImport("AdaptRapidModule.dll", EntryPoint = "SearchSymbolsBySymbolTypes", CharSet=CharSet.Unicode)]
        static extern uint AdaptModuleSearchSymbolsBySymbolTypes(int client,
            ref SearchPropertiesLimited p,
            string blockUrl, int symbolType, 
            out IntPtr refSymbol,
            ref int count, ref int size);

        [DllImport("AdaptRapidModule.dll", EntryPoint = "SearchSymbolsByRegularExpression", CharSet=CharSet.Unicode)]
        static extern uint AdaptModuleSearchSymbolsByRegularExpression(int client,
            ref SearchPropertiesLimited p,
            string blockUrl, string regExp, 
            out IntPtr refSymbol, 
            ref int count, ref int size);

        [DllImport("AdaptRapidModule.dll", EntryPoint = "SearchSymbolsByDataTypeAndRegExp", CharSet=CharSet.Unicode)]
        static extern uint AdaptModuleSearchSymbolsByDataTypeAndRegExp(int client, 
            ref SearchPropertiesLimited p,
            string blockUrl, string dataType, string regExp, 
            out IntPtr refSymbol,
            ref int count,  ref int size);

        #region INSTR HELP
        /// <summary>
        /// Returns an array whose elements each hold a pointer to a template string, together with
        /// an index written through selected. The wrapper reads the strings and releases the array
        /// with AdaptFreeArray.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GenerateInstructionTemplate", CharSet=CharSet.Unicode)]
        static extern uint AdaptGenerateInstructionTemplate(int client,
            string instruction, 
            int row, int column, 
            int parameter,  
            int alternative, 
            out IntPtr refInstr, 
            ref int selected, 
            ref int count, ref int size);

        /// <summary>
        /// Produces a single native string, released with Adapt.FreeString by
        /// GenerateDataTypeTemplate.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GenerateDataTypeTemplate", CharSet=CharSet.Unicode)]
        static extern uint AdaptGenerateDataTypeTemplate(int client, 
            string datatype, 
            int row, int column,  
            ref IntPtr refDataTypeDecl);

        /// <summary>
        /// Returns an array of RobRulesArg records, each holding several native string pointers.
        /// The whole array is released at once with AdaptFreeRulesArray.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GenerateInstruction", CharSet=CharSet.Unicode)]
        static extern uint AdaptGenerateInstruction(int client,
            string instruction, 
            int row, int column, 
            int parameter, int alternative, 
            out IntPtr refInstr,
            ref int count, ref int size);

        /// <summary>
        /// No EntryPoint is given, so the marshaler looks up an export named ValidateData. The
        /// managed wrapper of the same name further down is a separate overload, told apart by its
        /// ref string last parameter.
        /// </summary>
        [DllImport("AdaptRapidModule.dll",CharSet=CharSet.Unicode)]
        static extern uint ValidateData (int client, string type, string value, 
            out IntPtr refComp);

        /// <summary>
        /// Returns an array of PrefDataTypeObj records (two string pointers each), released by the
        /// internal AdaptFreePreferableDataTypesArray below.
        /// </summary>
        [DllImport("AdaptRapidModule.dll", EntryPoint = "GetPreferableDataTypes", CharSet=CharSet.Unicode)]
        static extern uint AdaptGetPreferableDataTypes(int client, 
            string instruction, 
            string parameter, 
            out IntPtr dataTypes, 
            ref int count, ref int size);

        [DllImport("AdaptRapidModule.dll", EntryPoint = "FreePreferableDataTypesArray")]
        internal static extern void AdaptFreePreferableDataTypesArray(IntPtr dataTypes, int nCount);
        #endregion INSTR HELP 

        /// <summary>
        /// The three imports that follow have no EntryPoint, so the export names equal the method
        /// names. The managed wrappers with the same names take a TextPos instead of four ints, and
        /// overload resolution picks the import from inside each wrapper.
        /// </summary>
        [DllImport("AdaptRapidModule.dll")]
        static extern uint CommitToCurrent(int client, int startrow, int startcolumn,
            int endrow, int  endcolumn);

        [DllImport("AdaptRapidModule.dll")]
        static extern uint RestoreToOriginal(int client, int startrow, 
            int startcolumn,  
            int endrow, int  endcolumn, 
            ref int count);
            
        /// <summary>
        /// The value comes back as a native string in refValue, and the change count is exchanged
        /// through count.
        /// </summary>
        [DllImport("AdaptRapidModule.dll")]
        static extern uint GetOriginalValue(int client, int startrow, 
            int startcolumn, 
            int endrow, int endcolumn, 
            out IntPtr refValue, ref int count);

        /// <summary>
        /// Frees strings from this library. GetLastError, GetLastErrorGeneral, ValidateData and
        /// GetOriginalValue call it directly, while the other wrappers go through Adapt.FreeString.
        /// </summary>
        [DllImport("AdaptRapidModule.dll")]
        internal static extern void FreeString(IntPtr str);

        /// <summary>
        /// Unlike the other imports, these return int. The error helpers treat any non-negative
        /// result as meaning refName holds a message string to read and free.
        /// </summary>
        [DllImport("AdaptRapidModule.dll")]
        internal static extern int GetLastErrorInfo(int client, 
            ref IntPtr refName);

        [DllImport("AdaptRapidModule.dll")]
        internal static extern int GetLastErrorInfoGeneral(
        ref IntPtr refName);              
        #endregion DLL IMPORTS

        /// <summary>
        /// Private constructor on an abstract class: nothing can create an instance, so all use
        /// goes through the static members.
        /// </summary>
        private AdaptModule()
        {
        }


                #region CONNECT
                /// <summary>
                /// Opens a client for Url and hands back its handle through moduleClient. Every
                /// other wrapper here needs that handle as its first argument until Disconnect is
                /// called.
                /// </summary>
                internal static void Connect(string Url, out int moduleClient, 
            uint ClientID)
        {
            // The handle starts at -1, so if the native call throws or fails, the caller still
            // gets -1 rather than an unassigned value.
            moduleClient = -1;
            uint hRes = 0;
            // hRes starts at 0. If the import throws before returning, the IsError check below
            // sees that initial 0 rather than a library code.
            try
            {
                hRes = AdaptModuleConnect(Url, ref moduleClient, ClientID);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "Connect", ex);
            }
            // Error text comes from GetLastErrorGeneral because there may not be a valid client
            // handle yet, and GetLastError needs one. No allowed list is passed here.
            if(Adapt.IsError(hRes))
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "Connect", 
                    (ReturnCodeRobAPI)hRes, null, 
                    GetLastErrorGeneral(hRes)); 
            }
        }

        /// <summary>
        /// Releases the client handle. The native function returns no status, so only an exception
        /// from the call itself reaches GenerateException.
        /// </summary>
        internal static void Disconnect( int moduleClient)
        {
            try
            {
                AdaptModuleDisconnect(moduleClient);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "Disconnect", ex);
            }

        }
        #endregion CONNECT

        #region MODUEL ATTRIBUTES
        /// <summary>
        /// Reads the module attribute flags as an int and casts them to ModuleAttributeType.
        /// attributes starts at 0, so the cast yields the zero value if the native call never
        /// writes it.
        /// </summary>
        internal static ModuleAttributeType GetModuleAttributes(int moduleClient)
        {
            int attributes = 0;
            uint hRes = 0;

            try
            {
                hRes = AdaptGetModuleAttributes( moduleClient, ref attributes);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule",
                    "GetModuleAttributes", ex);
            }
            if(Adapt.IsError(hRes))
            {
                // The list passed as allowed holds a single code. The message text comes from
                // GetLastError for this client, and that text is produced before GenerateException
                // runs.
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                                       unchecked( (ReturnCodeRobAPI)
                                                                        0xC004FFFE )  /* Module error */};

                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetModuleAttributes",(ReturnCodeRobAPI)hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
            // This line is reached after an error only if GenerateException returns, and then it
            // returns whatever the native call left in attributes.
            return  (ModuleAttributeType)attributes;
        }
        #endregion MODUEL ATTRIBUTES

        #region TextProperties
        /// <summary>
        /// Fills maxRows and maxColumns from the native text extent. Both are zeroed before the
        /// call, so a call that throws leaves them at 0.
        /// </summary>
        internal static void GetTextProperties(int moduleClient, 
            out int maxRows, out int maxColumns)
        {
            uint hRes = 0;
            maxRows = maxColumns = 0;
            try
            {
                hRes = AdaptGetTextExt(moduleClient, ref maxRows, ref maxColumns);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetTextProperties", ex);
            }
            if(Adapt.IsError(hRes))
            {
                // Two codes are passed as allowed here, the same pair used by GetText and
                // SyncPers.
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                                       unchecked((ReturnCodeRobAPI)  (0xC004FFFE) )/* Module error */ ,
                                                                       unchecked((ReturnCodeRobAPI)0xC0049005)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetTextProperties",(ReturnCodeRobAPI)hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }

        }
        #endregion TextProperties

        #region GetText
        /// <summary>
        /// Reads the whole module text into Text as a managed string and releases the native copy.
        /// </summary>
        internal static void GetText(int moduleClient, out string Text)
        {
            uint hRes = 0;
            // Text stays null unless the call succeeds. GetTextRange, by contrast, falls back to
            // string.Empty.
            Text = null;
            IntPtr handle = IntPtr.Zero;        
            try
            {
                // The inner try hands conversion errors to GenerateException. The outer finally
                // still frees the native string even if that path throws, so the buffer is
                // released on every exit.
                try
                {
                    hRes = AdaptGetText(moduleClient, ref handle);
                    if(Adapt.Succeeded(hRes))
                    {
                        Text =Marshal.PtrToStringUni(handle);
                    }
                }
                catch(Exception ex)
                {
                    ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                        "GetText", ex);
                }
            }
            finally
            {
                // The free depends only on a non-zero handle, not on hRes, so a string handed back
                // with a failing code is still released.
                if(handle != IntPtr.Zero)
                {
                    Adapt.FreeString(handle);
                }
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                   unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)), /* Module error */
                    unchecked((ReturnCodeRobAPI)0xC0049005)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetText",(ReturnCodeRobAPI)hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }
        #endregion GetText 

        #region GetTextRange
        /// <summary>
        /// Reads the text between the start and end of textPos. The range is passed to the library
        /// as given; no ordering or bounds check happens on this side.
        /// </summary>
        internal static void GetTextRange(int moduleClient, TextPos textPos, 
            out string Text)
        {
            // The default is string.Empty, so the caller sees an empty string rather than null
            // when the call does not succeed and GenerateException returns.
            Text = string.Empty;
            uint hRes = 0;
            IntPtr handle = IntPtr.Zero;
            try
            {
                try
                {                    
                    hRes = AdaptGetTextRange( moduleClient, textPos.StartRow, 
                        textPos.StartColumn, textPos.EndRow, 
                        textPos.EndColumn, ref handle);
                    if(Adapt.Succeeded(hRes))
                    {
                        Text = Marshal.PtrToStringUni(handle);
                    }
                }
                catch(Exception ex)
                {
                    ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                        "GetTextRange", ex);
                }
            }
            finally
            {
                // The same ownership rule as GetText applies: the native string is freed in
                // finally whenever a handle came back.
                if(handle != IntPtr.Zero)
                {
                    Adapt.FreeString(handle);
                }
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                    unchecked((ReturnCodeRobAPI)
                    (0xC004FFFE)), /* Module error */
                                                    unchecked((ReturnCodeRobAPI)0xC0049001),
                                                    unchecked((ReturnCodeRobAPI)0xC0049005)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetTextRange",(ReturnCodeRobAPI)hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }

        }
        #endregion GetTextRange

        #region SetTextRange
        /// <summary>
        /// Writes textInfo.Text over the range in textInfo.Position. Mode and queryMode are passed
        /// as their integer values, so the enum numbering must match what the library expects.
        /// </summary>
        internal static void SetTextRange(int moduleClient, TextInfo textInfo,
            ReplaceMode mode, QueryMode queryMode)
        {
            uint hRes = 0;
            try
            {
                hRes = AdaptSetTextRange( moduleClient, 
                    (int)mode, 
                    (int)queryMode,  
                    textInfo.Position.StartRow, 
                    textInfo.Position.StartColumn,  
                    textInfo.Position.EndRow, 
                    textInfo.Position.EndColumn, 
                    textInfo.Text);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "SetTextRange", ex);
            }
            if(Adapt.IsError(hRes))
            {
                // This is the largest allowed set in the file apart from ModifyPosition's. It is
                // passed with the failing code so GenerateException can treat these text-editing
                // codes in its own way.
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]
                                                 {
                                                     unchecked((ReturnCodeRobAPI)
                     0xC004FFFE) /* Module error */,                                                         
                     unchecked((ReturnCodeRobAPI)0xC0048417),
                     unchecked((ReturnCodeRobAPI)0xC0040408),
                     unchecked((ReturnCodeRobAPI)0xC0048407),
                     unchecked((ReturnCodeRobAPI)0xC004841C),
                     unchecked((ReturnCodeRobAPI)0xC004841D),
                     unchecked((ReturnCodeRobAPI)0xC004841E), 
                     unchecked((ReturnCodeRobAPI)0xC0049007), 
                     unchecked((ReturnCodeRobAPI)0xC0049008),
                     unchecked((ReturnCodeRobAPI)0xC0049001), 
                     unchecked((ReturnCodeRobAPI)0xC004900B), 
                     unchecked((ReturnCodeRobAPI)0xC0049006),
                     unchecked((ReturnCodeRobAPI)0xC004900D)                        
                                                 };
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "SetTextRange",(ReturnCodeRobAPI)hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }
        #endregion SetTextRange

        #region SearchText
        /// <summary>
        /// Searches forward for text from the start of searchStart and returns the match position,
        /// or null when the call does not succeed.
        /// </summary>
        internal static TextPos SearchText(int moduleClient, 
            TextPos searchStart,
            string text)
        {
            uint hRes = 0;
            TextPos textPos = null;
            try
            {
                // row and column start at 0 and are overwritten only by the native call. They are
                // used only when Adapt.Succeeded accepts hRes.
                int row = 0;
                int column = 0;
                hRes = AdaptSearchText(moduleClient, 
                    searchStart.StartRow, 
                    searchStart.StartColumn, 
                    text,  
                    ref row, ref column);
                if(Adapt.Succeeded(hRes))
                {
                    // Only the start of the match is known, so the end row and column are set to
                    // -1. The ModuleInfo is copied from searchStart, so the result belongs to the
                    // same module. For example, a match at row 12, column 4 gives TextPos(info,
                    // 12, 4, -1, -1).
                    textPos = new TextPos(searchStart.ModuleInfo, 
                        row, column, -1, -1);
                }

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "SearchText", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                    unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)), /* Module error */
                                                    unchecked((ReturnCodeRobAPI)0xC0049001),
                                                    unchecked((ReturnCodeRobAPI)0xC0049005)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "SearchText",(ReturnCodeRobAPI)hRes,
                    allowed, GetLastError(moduleClient, hRes));
            }
            // A null return is the signal that nothing was found or the call failed without
            // GenerateException stopping execution.
            return textPos;
        }
        #endregion SearchText

        #region CopyToBuffer  
        /// <summary>
        /// Copies the given range into the library's buffer for a later PasteFromBuffer on the same
        /// client.
        /// </summary>
        internal static void CopyToBuffer(int moduleClient, TextPos textRange)
        {
            uint hRes = 0;
            try
            {
                hRes = AdaptCopyToBuffer(moduleClient, 
                    textRange.StartRow, 
                    textRange.StartColumn,  
                    textRange.EndRow, 
                    textRange.EndColumn);
            }
            catch(Exception e)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "CopyToBuffer", e);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                    unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)), /* Module error */
                                                    unchecked((ReturnCodeRobAPI)0xC0048407),
                                                    unchecked((ReturnCodeRobAPI)0xC004841C),
                                                    unchecked((ReturnCodeRobAPI)0xC004841D),                                              
                                                    unchecked((ReturnCodeRobAPI)0xC0049001),
                                                    unchecked((ReturnCodeRobAPI)0xC0048417),
                                                    unchecked((ReturnCodeRobAPI)0xC0049005)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "CopyToBuffer",(ReturnCodeRobAPI)hRes,
                    allowed, GetLastError(moduleClient, hRes));
            }
        }
        #endregion CopyToBuffer

        #region PasteFromBuffer
        /// <summary>
        /// Inserts the buffered text at textRange using the replace and query modes, cast to int in
        /// that order, ahead of the coordinates.
        /// </summary>
        internal static void PasteFromBuffer(int moduleClient, TextPos textRange, 
            ReplaceMode replMode, 
            QueryMode queryMode)
        {   
            uint hRes = 0;
            try
            {
                hRes = AdaptPasteFromBuffer( moduleClient,
                    (int)replMode, 
                    (int)queryMode,
                    textRange.StartRow, 
                    textRange.StartColumn, 
                    textRange.EndRow, 
                    textRange.EndColumn);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "PasteFromBuffer", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                    unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)), /* Module error */                                                   
                                                    unchecked((ReturnCodeRobAPI)0xC0048407),
                                                    unchecked((ReturnCodeRobAPI)0xC004841C),
                                                    unchecked((ReturnCodeRobAPI)0xC004841D),
                                                    unchecked((ReturnCodeRobAPI)0xC0049001),
                                                    unchecked((ReturnCodeRobAPI)0xC0049007),
                                                    unchecked((ReturnCodeRobAPI)0xC0049008),
                                                    unchecked((ReturnCodeRobAPI)0xC004900B),
                                                    unchecked((ReturnCodeRobAPI)0xC0049006),
                                                    unchecked((ReturnCodeRobAPI)0xC004900D)}; 
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "PasteFromBuffer",(ReturnCodeRobAPI)hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }
        #endregion PasteFromBuffer   
     
        #region SyncPers
        /// <summary>
        /// Asks the library to synchronize persistent data for this client. Errors go to
        /// GenerateException, and the bool result is derived from the exact success code.
        /// </summary>
        internal static bool SyncPers(int moduleClient)
        {
            uint hRes = 0;
            try
            {
                // The result code is the only output of this import, so the return value below is
                // derived from it alone.
                hRes = AdaptSyncPers(moduleClient);
            }
            catch(Exception e)
            {
                ExceptionHelp.GenerateException(
                "Dcl.Rapid/AdaptModule", "SyncPers", e);
            }
            if (Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                    unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)), /* Module error */
                                                    unchecked((ReturnCodeRobAPI)0xC0049005)};

                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "SyncPers",(ReturnCodeRobAPI) hRes, allowed, 
                    GetLastError(moduleClient, hRes));
            }
            // Returns false only when the call returns exactly 0x00048005; any other code yields
            // true. A failing code that GenerateException lets through also yields true.
            return (hRes != 0x00048005u);        
        }

        #endregion SyncPers

        #region GetSyncPersStatus
        /// <summary>
        /// Reports the synchronization status flag for this client as a bool.
        /// </summary>
        internal static bool GetSyncPersStatus(int moduleClient)
        {
            uint hRes = 0;
            bool result = false;
            try
            {
                int status = 0;
                hRes = AdaptGetSyncPersStatus( moduleClient, ref status);
                // The flag is derived before hRes is checked. On a failing call, result is
                // whatever the library wrote into status, and since status starts at 0, it is
                // false if nothing was written.
                result = status != 0;

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "GetSyncPersStatus", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                    unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE))/* Module error */};
                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "GetSyncPersStatus", (ReturnCodeRobAPI)hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
            return result;            

        }

        #endregion GetSyncPersStatus

        #region IsModPossible
        /// <summary>
        /// Asks whether the range in textPos can be modified and returns the native flag as a bool.
        /// </summary>
        internal static bool IsModPossible(int moduleClient, TextPos textPos)
        {
            int modPossible = 0;
            uint hRes = 0;
            try
            {
                hRes = AdaptIsModPossible( moduleClient, 
                    textPos.StartRow, 
                    textPos.StartColumn, 
                    textPos.EndRow,
                    textPos.EndColumn, 
                    ref modPossible);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "IsModPossible", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                    unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)),
                                                    unchecked((ReturnCodeRobAPI)0xC0049011)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "IsModPossible",(ReturnCodeRobAPI)hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
            // Convert.ToBoolean on an int is true for any non-zero value. A flag of 1 or 2 gives
            // true, and 0, including the untouched initial value after a failure, gives false.
            return Convert.ToBoolean(modPossible);

        }
        #endregion IsModPossible

        #region  ModifyPosition
        /// <summary>
        /// Modifies the position held in the text range. The external-axis option is passed through
        /// unchanged, and allowDeact becomes an int flag.
        /// </summary>
        internal static void ModifyPosition(int moduleClient, TextPos textPos, 
            ModPosExternalAxis modPosExtAxis, 
            bool allowDeact)
        {
            uint hRes = 0;
            try
            {
                // The flag is mapped as true to 1 and false to 0 before crossing into native code.
                hRes = AdaptModifyPosition(moduleClient, 
                    textPos.StartRow,
                    textPos.StartColumn, 
                    textPos.EndRow, 
                    textPos.EndColumn, 
                    modPosExtAxis, 
                    !allowDeact ? 0 : 1);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "ModifyPosition", ex);
            }
            if(Adapt.IsError(hRes))
            {
                // This is the widest allowed set in the class. Position edits share several codes
                // with the text-edit calls above and add a group of their own.
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                    unchecked((ReturnCodeRobAPI)
                    (0xC004FFFE)),/* Module error */
                                                    unchecked((ReturnCodeRobAPI)0xC0048407),
                                                    unchecked((ReturnCodeRobAPI)0xC004841C),
                                                    unchecked((ReturnCodeRobAPI)0xC004841D),
                                                    unchecked((ReturnCodeRobAPI)0xC0049007),
                                                    unchecked((ReturnCodeRobAPI)0xC004A800),
                                                    unchecked((ReturnCodeRobAPI)0xC004A801),
                                                    unchecked((ReturnCodeRobAPI)0xC004A803),
                                                    unchecked((ReturnCodeRobAPI)0xC0049012),
                                                    unchecked((ReturnCodeRobAPI)0xC0049001),
                                                    unchecked((ReturnCodeRobAPI)0xC0049000),
                                                    unchecked((ReturnCodeRobAPI)0xC004A802),
                                                    unchecked((ReturnCodeRobAPI)0xC004A806),
                                                    unchecked((ReturnCodeRobAPI)0xC0048420),
                                                    unchecked((ReturnCodeRobAPI)0xC004841F)}; 
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "ModifyPosition",(ReturnCodeRobAPI)hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }

        }
        #endregion  ModifyPosition

        #region GetModPossible
        /// <summary>
        /// Collects every modifiable position inside textPos into modpossibles, one TextPos per
        /// native PositionObject, all tagged with textPos.ModuleInfo.
        /// </summary>
        internal static void GetModPossible( int moduleClient, TextPos textPos, 
            out PositionCollection modpossibles)
        {    
            uint hRes = 0;
            // modpossibles stays null unless the call succeeds, so callers can tell a failed call
            // from an empty result.
            modpossibles = null;
            try 
            {
                int cnt = 0;
                int sz = 0;
                // refObjects is assigned by the import through out, so it needs no initial value;
                // its copy arrayStart below is what gets freed.
                IntPtr refObjects;
                hRes = AdaptGetModPossible( moduleClient, textPos.StartRow, 
                    textPos.StartColumn, 
                    textPos.EndRow, textPos.EndColumn,
                    out refObjects,
                    ref cnt, ref sz);
                if(Adapt.Succeeded(hRes) )
                {
                    // The collection is created as soon as the call succeeds, so a successful call
                    // with no positions yields an empty collection rather than null.
                    modpossibles = new PositionCollection(cnt);
                    // The base pointer is saved because refObjects is advanced element by element
                    // in the loop. The free needs the original base.
                    IntPtr arrayStart = refObjects;
                    // With zero positions the method returns at once with the empty collection.
                    // This skips the IsError check, which the Succeeded test above has already
                    // made moot.
                    if(cnt == 0)
                        return ;
                    // Both a positive count and a non-zero base pointer are required before
                    // anything is read, so a zero pointer with a count never reaches
                    // PtrToStructure.
                    if ( cnt > 0 && refObjects != IntPtr.Zero)
                    {
                        try
                        {
                            // The loop reads cnt records, stepping by the native stride in sz
                            // rather than by Marshal.SizeOf, so the stride matches however the
                            // library laid out the array.
                            for(int i=0;i<cnt;i++)
                            {
                                //Copy the struct to managed interface
                                PositionObject pos  = (PositionObject)
                                    Marshal.PtrToStructure(refObjects, 
                                    typeof(PositionObject));
                                //Copy the unmanaged list to managed collection
                                modpossibles.Add(new TextPos(
                                    textPos.ModuleInfo, 
                                    pos.startLine, pos.startCol,
                                    pos.endLine, pos.endCol));                        
                                //increase by the size
                                long address = refObjects.ToInt64();
                                // For example, a base of 4096 with sz 16 and cnt 3 reads records
                                // at 4096, 4112 and 4128; refObjects ends at 4144, past the array.
                                address +=sz;
                                refObjects = new IntPtr(address);

                            }

                        }
                        finally
                        {
                            // The array is freed from its saved start pointer, arrayStart, because
                            // refObjects has been advanced past the last item by now. The free
                            // runs in finally so the block is released even if marshaling throws
                            // partway through.
                            AdaptFreePositionArray(arrayStart, cnt);
                        }     
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetModPossible", ex);
            }

            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                    unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE))/* Module error */};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetModPossible",(ReturnCodeRobAPI)hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }

        }
        #endregion GetModPossible

        #region GetAllModPossible
        /// <summary>
        /// Works like GetModPossible but calls the GetAllModPossible export, and it has no separate
        /// early return for a zero count.
        /// </summary>
        internal static void GetAllModPossible( int moduleClient, TextPos textPos, 
            out PositionCollection modpossibles)
        {    
            modpossibles = null;
            uint hRes=0;

            try 
            {
                int cnt = 0;
                int sz = 0;
                System.IntPtr refObjects;
                hRes = AdaptGetAllModPossible( moduleClient, textPos.StartRow, 
                    textPos.StartColumn, 
                    textPos.EndRow, textPos.EndColumn,
                    out refObjects,
                    ref cnt, ref sz);
                if(Adapt.Succeeded(hRes))
                {
                    // As in GetModPossible, a successful call always yields a collection, even if
                    // it stays empty.
                    modpossibles = new PositionCollection(cnt);
                    IntPtr arrayStart = refObjects;
                    // The inner test also requires a positive count and a non-zero pointer. A
                    // successful call with nothing to read therefore returns an empty collection,
                    // and no free is attempted.
                    if(Adapt.Succeeded(hRes) && cnt > 0 && refObjects != IntPtr.Zero)
                    {
                        try
                        {
                            for(int i=0;i<cnt;i++)
                            {
                                //Copy the struct to managed interface
                                PositionObject pos  = (PositionObject)
                                    Marshal.PtrToStructure(refObjects, 
                                    typeof(PositionObject));
                                //Copy the unmanaged list to managed collection
                                modpossibles.Add(new TextPos(textPos.ModuleInfo, pos.startLine, pos.startCol,
                                    pos.endLine, pos.endCol));                        
                                //increase by the size
                                long address = refObjects.ToInt64();
                                // The cursor advances by the native stride sz, exactly as in
                                // GetModPossible.
                                address +=sz;
                                refObjects = new IntPtr(address);

                            }
                        }
                        finally
                        {
                            AdaptFreePositionArray(arrayStart, cnt);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetAllModPossible", ex);
            }

            if(Adapt.IsError(hRes))
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetAllModPossible",(ReturnCodeRobAPI)hRes, 
                    new ReturnCodeRobAPI[]{
                                              unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE))/* Module error */}, 
                    GetLastError(moduleClient, hRes));
            }
        }
        #endregion GetAllModPossible

        #region OffsetRobTarget
        /// <summary>
        /// Offsets the robtarget in textPos by a translation, an Euler rotation and six
        /// external-axis deltas, expressed in coordsys. The doubles are sent as scaled integers.
        /// </summary>
        internal static void OffsetRobTarget( int moduleClient, TextPos textPos, 
            DRAVEVIO.Robotics.Controllers.RapidDomain.Pos dTrans, 
            DRAVEVIO.Robotics.Controllers.RapidDomain.Pos dEulerRot,
            DRAVEVIO.Robotics.Controllers.RapidDomain.ExtJoint dJoint, 
            DRAVEVIO.Robotics.Controllers.RapidDomain.CoordinateSystemType coordsys)
        {    
            uint hRes =0;
            try
            {
                // Every delta is multiplied by 10000 and truncated toward zero by the int cast. A
                // translation of 1.5 becomes 15000, -0.25 becomes -2500, and 0.00004 becomes 0, so
                // anything below 0.0001 in magnitude is lost. Values beyond about 214748 overflow
                // the int range, because the product exceeds int.MaxValue.
                int scale = 10000;
                // The twelve scaled deltas follow the coordinates in a fixed order: X, Y, Z
                // translation, then X, Y, Z rotation, then external axes a through f. Then come
                // the scale factor itself and the coordinate system.
                hRes = AdaptOffsetRobTarget( moduleClient, textPos.StartRow, 
                    textPos.StartColumn, 
                    textPos.EndRow, 
                    textPos.EndColumn, 
                    (int)(scale * dTrans.X), //dX
                    (int)(scale * dTrans.Y), //dY
                    (int)(scale * dTrans.Z), //dZ
                    (int)(scale * dEulerRot.X), //dRx
                    (int)(scale * dEulerRot.Y), //dRy
                    (int)(scale * dEulerRot.Z), //dRz
                    (int)(scale * dJoint.Eax_a), //dAx1
                    (int)(scale * dJoint.Eax_b), //dAx2
                    (int)(scale * dJoint.Eax_c), //dAx3
                    (int)(scale * dJoint.Eax_d), //dAx4
                    (int)(scale * dJoint.Eax_e), //dAx5
                    (int)(scale * dJoint.Eax_f), //dAx6
                    scale, 
                    coordsys);

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "OffsetRobTarget", ex);
            }
            if(Adapt.IsError(hRes) )
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)),/* Module error */                                                    
                                                unchecked((ReturnCodeRobAPI)0xC004841C),
                                                unchecked((ReturnCodeRobAPI)0xC004841D),
                                                unchecked((ReturnCodeRobAPI)0xC0049011),
                                                unchecked((ReturnCodeRobAPI)0xC004A800),
                                                unchecked((ReturnCodeRobAPI)0xC004A801),
                                                unchecked((ReturnCodeRobAPI)0xC0049013),
                                                unchecked((ReturnCodeRobAPI)0xC004A803)
                                            }; 

                // The error is tagged "OffsetRobTarget2" here, while the catch block above tags
                // "OffsetRobTarget", so both names can appear for this method.
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "OffsetRobTarget2",(ReturnCodeRobAPI)hRes,
                    allowed, GetLastError(moduleClient, hRes));
            }

        }

        #endregion OffsetRobTarget

        #region GetObject 
        /// <summary>
        /// Finds the program object at the start of textPos for the given destination kind. It
        /// returns the object's extent, type codes, data type name, index and statement-list length
        /// through out parameters.
        /// </summary>
        internal static void GetObject( int moduleClient, TextPos textPos, 
            ObjectDestination objectDestination, 
            out int startLine, out int startCol, 
            out int endLine, out int endCol, 
            out ObjectType type, 
            out ObjectExpType expType,
            out string DataType,
            out int index,
            out int smtListLenght)
        {
            DataType = string.Empty;
            int objType = 0;
            int expobjType = 0;
            // The extent outputs start at -1, and index and smtListLenght at 0. Those are the
            // values the caller sees if the code falls through to the error path and
            // GenerateException returns.
            startLine = startCol = endLine =endCol =-1;
            index = 0;
            smtListLenght = 0;

            IntPtr handle;
            uint hRes =0;
            try 
            {                
                // Only StartRow and StartColumn of textPos are sent; the end of the range is
                // ignored. The destination enum is converted to its integer value.
                hRes = AdaptGetObject( moduleClient, textPos.StartRow, 
                    textPos.StartColumn, Convert.ToInt32(objectDestination), 
                    ref startLine, ref  startCol, 
                    ref endLine, ref endCol, 
                    ref objType, ref expobjType , out handle, 
                    ref index, ref smtListLenght);      
                // On success the data type string is copied, the native string is freed, and the
                // two int codes are cast to their enums. Returning here is the only path that
                // assigns type and expType.
                if(Adapt.Succeeded(hRes))
                {
                    DataType = Marshal.PtrToStringUni(handle);
                    Adapt.FreeString(handle);
                    type = (ObjectType)objType;
                    expType = (ObjectExpType)expobjType;
                    return;
                }

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetObject", ex);
            }
            // Reached whenever the call does not succeed, without a separate IsError test, or
            // after the catch block. So any result that Succeeded rejects is handed to
            // GenerateException.
            ReturnCodeRobAPI[] allowed ={
                                            unchecked((ReturnCodeRobAPI)
                ( 0xC004FFFE)),/* Module error */
                                            unchecked((ReturnCodeRobAPI)0xC0049001)};
            ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                "GetObject",(ReturnCodeRobAPI) hRes, allowed, 
                GetLastError(moduleClient, hRes)); 
            // The throw runs only if GenerateException returns. It also satisfies the compiler,
            // because type and expType are not assigned on this path.
            throw new InternalException("Dcl.rapid/AdaptModule::GetObject shouldn't be here", "GetObject", "Dcl.Rapid/AdaptModule.cs");
        }
        #endregion GetObject

        #region Object List
        /// <summary>
        /// Looks up the declaration position of a symbol by URL for the given list type and returns
        /// it as a TextPos in moduleInfo. A successful call with nothing found returns a default
        /// TextPos rather than null.
        /// </summary>
        internal static void GetObjectListExt( int moduleClient, 
            ModuleInfo moduleInfo, 
            string symbolUrl, 
            RobObjectListType type, 
            out TextPos declarationPos)
        {
            uint hRes = 0;
            declarationPos = null;
            try
            {
                //Remove the controller part of the url because
                //this file can be stored somewhere else.
                if(symbolUrl.StartsWith(DclBase.ControllerUrl))
                {
                    // The leading character is dropped, and then everything through the first
                    // remaining slash. A string such as "/host/a/b" becomes "host/a/b" and then
                    // "a/b". If no slash remains, the string keeps its first character removed.
                    symbolUrl =symbolUrl.Remove(0, 1);
                    int i=symbolUrl.IndexOf("/");
                    if(i!=-1)
                    {
                        symbolUrl=symbolUrl.Substring( i+1);
                    }
                }


                IntPtr handle;
                // The list type enum is sent as its integer value, and the single position record
                // comes back through handle.
                hRes = AdaptGetObjectListExt(moduleClient, 
                    symbolUrl,
                    Convert.ToInt32(type), 
                    out handle);

                if(Adapt.Succeeded(hRes))
                {
                    // A default TextPos is set before the pointer is checked, so a successful call
                    // with a zero handle still gives the caller a non-null position.
                    declarationPos=new TextPos();
                    if(handle != IntPtr.Zero)
                    {
                        try
                        {
                            //Copy the struct to managed interface
                            PositionObject declPosObj= (PositionObject)
                                Marshal.PtrToStructure(handle, 
                                typeof(PositionObject));

                            declarationPos = new TextPos(moduleInfo, 
                                declPosObj.startLine, declPosObj.startCol, 
                                declPosObj.endLine, declPosObj.endCol);
                        }
                        finally
                        {

                            // The count is 0 because handle points to one record, not an array.
                            // The free sits in finally so it runs even if PtrToStructure throws.
                            AdaptFreePositionArray(handle, 0);
                        }
                    }

                }

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetObjectListExt", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetObjectListExt",(ReturnCodeRobAPI) hRes,
                    new ReturnCodeRobAPI[]{
                                              unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)),/* Module error */
                                              unchecked((ReturnCodeRobAPI)0xC0049000),
                                              unchecked((ReturnCodeRobAPI)
                    ( 0xC0048405))}
                    , GetLastError(moduleClient, hRes));
            }

        }

        /// <summary>
        /// Asks the library for the statement range covering the given coordinates and returns it
        /// with the module's change count. The change count is set on any successful call, even
        /// when no range comes back.
        /// </summary>
        internal static void GetStatementsRange(int moduleClient,
            ModuleInfo moduleInfo,
            int startLine, int startCol,
            int endLine, int endCol,
            out TextPos range, out int changeCount)
        {
            uint hRes=0;
            range=null;
            // -1 marks a change count that was never reported: failure, or an exception before the
            // call returned.
            changeCount = -1;
            try
            {
                int cc=0;
                IntPtr handle;
                hRes = AdaptGetStatementsRange(moduleClient,
                    startLine,startCol,endLine,endCol,
                    out handle,
                    ref cc);

                if(Adapt.Succeeded(hRes))
                {
                    //We need to store without check for null.
                    changeCount =cc;
                    // TextPos.Empty stands in until a record is read, so success with a zero
                    // handle yields Empty rather than null.
                    range= TextPos.Empty;
                    if(handle != IntPtr.Zero)
                    {
                        try
                        {
                            PositionObject declPosObj= (PositionObject)
                                Marshal.PtrToStructure(handle,
                                typeof(PositionObject));

                            range = new TextPos(moduleInfo, 
                                declPosObj.startLine, declPosObj.startCol, 
                                declPosObj.endLine, declPosObj.endCol);
                        }
                        finally
                        {

                            // As in GetObjectListExt, the single record is released with a count
                            // of 0 in finally.
                            AdaptFreePositionArray(handle, 0);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "GetStatementsRange", ex);
            }

            if(Adapt.IsError(hRes))
            {
                // Unlike most wrappers here, this allowed set does not include 0xC004FFFE; it
                // lists two other codes instead.
                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "GetStatementsRange",(ReturnCodeRobAPI)hRes,
                    new ReturnCodeRobAPI[]{
                                              unchecked((ReturnCodeRobAPI)0xC0048416),
                                              unchecked((ReturnCodeRobAPI)0xC0048409)}, 
                    GetLastError(moduleClient, hRes));
            }


        }    
        #endregion Obejct List

        #region Symbol
        /// <summary>
        /// Resolves the symbol at the start of textPos into its URL, name and SymbolType. When no
        /// symbol is there, it returns empty strings and NoSymbol instead of raising an error.
        /// </summary>
        internal static void GetSymbol( int moduleClient, TextPos textPos, 
            out string Url, out string Name, 
            out SymbolType type)
        {
            int symType = 0;
            // These defaults are what the caller receives when the call returns 0xC0049000, since
            // that code is excluded from error reporting below.
            type = SymbolType.NoSymbol;
            Url = string.Empty;
            Name = string.Empty;
            uint hRes = 0;

            try
            {
                IntPtr urlPtr = IntPtr.Zero;
                IntPtr namePtr = IntPtr.Zero;
                hRes = AdaptGetSymbol(moduleClient, 
                    textPos.StartRow, 
                    textPos.StartColumn,
                    ref urlPtr, 
                    ref namePtr,  
                    ref symType);
                if(Adapt.Succeeded(hRes))
                {
                    // Both strings are copied before either is freed; the two pointers are
                    // independent native allocations.
                    Url = Marshal.PtrToStringUni(urlPtr);
                    Name = Marshal.PtrToStringUni(namePtr);
                    Adapt.FreeString(urlPtr);
                    Adapt.FreeString(namePtr);
                    type = (SymbolType)symType;
                }

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetSymbol", ex);
            }
            // The code 0xC0049000 is let through silently. The outputs then keep their defaults
            // and the method returns normally, whereas any other error goes to GenerateException.
            if(Adapt.IsError(hRes) && hRes != 0xC0049000u)
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)),/* Module error */
                                                unchecked((ReturnCodeRobAPI)0xC0049001)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetSymbol",(ReturnCodeRobAPI) hRes, 
                    allowed, GetLastError(moduleClient, hRes)); 
            }
        }
        #endregion Symbol

        #region Routine       
        /// <summary>
        /// Same contract as GetSymbol, including the silent 0xC0049000 case, but it calls the
        /// GetRoutine export to find the routine at the start of textPos.
        /// </summary>
        internal static void GetRoutine( int moduleClient, TextPos textPos, out string Url, out string Name,out SymbolType type)
        {   
            int symType = 0;
            type = SymbolType.NoSymbol;
            Url = string.Empty;
            Name = string.Empty;
            uint hRes = 0;  

            try
            {
                IntPtr urlPtr = IntPtr.Zero;
                IntPtr namePtr = IntPtr.Zero;
                hRes = AdaptGetRoutine(moduleClient, 
                    textPos.StartRow, 
                    textPos.StartColumn,
                    ref urlPtr,  
                    ref namePtr,  
                    ref symType);
                if(Adapt.Succeeded(hRes))
                {

                    Url = Marshal.PtrToStringUni(urlPtr);
                    Name = Marshal.PtrToStringUni(namePtr);
                    Adapt.FreeString(urlPtr);
                    Adapt.FreeString(namePtr);
                    type = (SymbolType)symType;
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetRoutine", ex);
            }
            if(Adapt.IsError(hRes) && hRes != 0xC0049000u)
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)),/* Module error */
                                                unchecked((ReturnCodeRobAPI)0xC0049001)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetRoutine",(ReturnCodeRobAPI)hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }
        #endregion Routine

        #region GetRoutineArguments
        /// <summary>
        /// Reads the arguments of the routine call at the start of textRange into argumentArray.
        /// Each entry has an argument number, an alternative number and its own TextPos in the same
        /// module.
        /// </summary>
        internal static void GetRoutineArguments( int moduleClient, 
            TextPos textRange, 
            out ArgumentInfo[] argumentArray)
        {   
            uint hRes = 0;
            int cnt=0;
            int sz=0;  
            // refArg is declared outside the try because it is assigned by the import's out
            // parameter and then advanced inside the loop.
            IntPtr refArg;
            try
            {
                hRes=AdaptGetRoutineArguments( moduleClient, 
                    textRange.StartRow, 
                    textRange.StartColumn,
                    out refArg, 
                    ref cnt,
                    ref sz);
                if(Adapt.Succeeded(hRes))
                {
                    // The array is sized to the reported count before any pointer check, so
                    // success with zero arguments returns an empty array.
                    argumentArray = new ArgumentInfo[cnt];
                    // The base pointer is kept for the free, since refArg is moved forward by sz
                    // for each element.
                    IntPtr arrayStart = refArg;
                    if(cnt > 0 && refArg != IntPtr.Zero)
                    {
                        try
                        {
                            for(int i=0;i<cnt;i++)
                            {
                                //Copy the struct to the list
                                ArgumentObject arg  =
                                    (ArgumentObject)Marshal.PtrToStructure(
                                    refArg, typeof(ArgumentObject));
                                // Each ArgumentObject supplies argNo and altNo directly, and its
                                // four coordinates become a TextPos tied to textRange.ModuleInfo.
                                argumentArray[i] =
                                    new ArgumentInfo(arg.argNo, arg.altNo, 
                                    new TextPos(
                                    textRange.ModuleInfo, arg.startLine,
                                    arg.startCol, arg.endLine, arg.endCol));                        
                                //increase by the size
                                long address = refArg.ToInt64();
                                address +=sz;
                                refArg = new IntPtr(address);

                            }

                        }
                        finally
                        {
                            // Freed from arrayStart in finally, with the same count that was read,
                            // even if marshaling an element throws.
                            AdaptFreeArgumentObjectArray(arrayStart, cnt);
                        }
                    }
                    // This return is the only way to leave normally. Anything that does not
                    // succeed falls through to the unconditional error reporting below.
                    return;
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetRoutineArguments", ex);
            }
            ReturnCodeRobAPI[] allowed ={
                                            unchecked((ReturnCodeRobAPI)
                ( 0xC004FFFE)),/* Module error */
                                            unchecked((ReturnCodeRobAPI)0xC004900E),                                                
                                            unchecked((ReturnCodeRobAPI)0xC0049001)};
            ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                "GetRoutineArguments",(ReturnCodeRobAPI) hRes, 
                allowed, GetLastError(moduleClient, hRes)); 
            // Thrown only if GenerateException returns; argumentArray is never assigned on this
            // path.
            throw new InternalException("Dcl.rapid/AdaptModule::GetObject shouldn't be here", "GetRoutineArguments", "Dcl.Rapid/AdaptModule.cs");
        }  
        #endregion GetRoutineArguments

        #region GetSymbol Declaration

        /// <summary>
        /// Finds where the symbol named by symbolUrl is declared and where its value is, and
        /// returns both as TextPos objects in moduleInfo.
        /// </summary>
        internal static void GetSymbolDeclaration(int moduleClient, 
            string symbolUrl, 
            ModuleInfo moduleInfo, 
            out TextPos declarationPos, 
            out TextPos valuePos)
        {    
            uint hRes = 0;
            try 
            {
                IntPtr refDeclPos;
                IntPtr refValPos;                
                hRes = AdaptGetSymbolDeclaration(moduleClient,symbolUrl, 
                    out refDeclPos, 
                    out refValPos);
                if(Adapt.Succeeded(hRes))
                {
                    // Both outputs get default TextPos objects first, so success with either
                    // pointer missing returns two defaults rather than null.
                    declarationPos=new TextPos();
                    valuePos=new TextPos();

                    // Both pointers must be non-zero before either is read. If only one record
                    // came back, neither position is filled, though the record that did come back
                    // is still freed below.
                    if(refDeclPos != IntPtr.Zero && refValPos != IntPtr.Zero)
                    {
                        PositionObject declPosObj= (PositionObject)
                            Marshal.PtrToStructure(refDeclPos, 
                            typeof(PositionObject));
                        PositionObject valPosObj= (PositionObject)
                            Marshal.PtrToStructure(refValPos, 
                            typeof(PositionObject));
                        //Copy the struct to managed interface


                        declarationPos = new TextPos(moduleInfo, 
                            declPosObj.startLine, declPosObj.startCol, 
                            declPosObj.endLine, declPosObj.endCol);
                        valuePos = new TextPos(moduleInfo, 
                            valPosObj.startLine, valPosObj.startCol,
                            valPosObj.endLine,valPosObj.endCol);

                    }
                    // Each struct that came back is released, after its fields have been copied
                    // into managed TextPos objects.
                    if(refDeclPos != IntPtr.Zero) AdaptFreePositionArray(refDeclPos, 0);
                    if(refValPos != IntPtr.Zero) AdaptFreePositionArray(refValPos, 0);
                    // Success leaves through this return; the error block that follows runs only
                    // for a failed call or after the catch block.
                    return;
                }

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetSymbolDeclaration", ex);
            }
            ReturnCodeRobAPI[] allowed ={
                                            unchecked((ReturnCodeRobAPI)
                ( 0xC004FFFE)),/* Module error */
                                            unchecked((ReturnCodeRobAPI)0xC0049000)};
            ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                "GetSymbolDeclaration",(ReturnCodeRobAPI) hRes, 
                allowed, GetLastError(moduleClient, hRes)); 
            throw new InternalException("Dcl.rapid/AdaptModule::GetSymbolDeclaration shouldn't be here", "GetSymbolDeclaration", "Dcl.Rapid/AdaptModule.cs");

        }
        #endregion GetSymbol Declaration

        #region GetObjectChildren
        /// <summary>
        /// Fills refChildren in place with up to ten child positions of the object at pos and
        /// reports the object's type. It returns the native result code on success.
        /// </summary>
        internal static uint GetObjectChildren(int moduleClient,
            TextPos pos, out ObjectType type, 
            ref RobObjectChildren refChildren)
        {
            //Init all values
            uint hRes =0;
            // type defaults to NoObject. It is overwritten only on success, and success is also
            // the only normal return path.
            type = ObjectType.NoObject;
            try
            {
                int objectType=0;
                // refChildren is passed straight through by ref, so whatever the caller put in it
                // is what the library sees before it writes the child positions.
                hRes=AdaptGetObjectChildren( moduleClient,
                    pos.StartRow, pos.StartColumn, pos.EndRow,
                    pos.EndColumn,
                    ref objectType,
                    ref refChildren);
                if(Adapt.Succeeded(hRes) )
                {
                    type = (ObjectType)objectType;
                    // The raw success code is returned, so callers can tell apart different
                    // success codes from the library.
                    return hRes;
                }


            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(
                    "Dcl.Rapid/AdaptModule", 
                    "GetObjectChildren", ex);
            }
            ReturnCodeRobAPI[] allowed ={
                                            unchecked((ReturnCodeRobAPI)
                ( 0xC004FFFE)),/* Module error */
                                            unchecked((ReturnCodeRobAPI)0xC0049000)};
            ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                "GetObjectChildren",(ReturnCodeRobAPI) hRes, 
                allowed, GetLastError(moduleClient, hRes)); 
            // Reached only if GenerateException returns after a failed call; the method has no
            // result to hand back in that case.
            throw new InternalException("Dcl.Rapid/AdaptModule::GetObjectChildren shouldn't be here", "GetObjectChildren", "Dcl.Rapid/AdaptModule.cs");

        }

        #endregion GetObjectChildren

        #region ModuleGetRoutineParameters
        /// <summary>
        /// Lists the parameters of the routine named by symbolUrl as SymbolInfo records. The result
        /// is null on failure, empty for a routine with no parameters, and otherwise one entry per
        /// native record.
        /// </summary>
        internal static void ModuleGetRoutineParameters(int moduleClient, 
            string symbolUrl, out SymbolInfo[] collection)
        {
            uint hRes = 0;
            collection=null;
            IntPtr refSymbol;
            try 
            {
                int cnt = 0;
                int sz = 0;
                hRes = AdaptModuleGetRoutineParameters( moduleClient,symbolUrl,out refSymbol,
                    ref cnt, ref sz);
                if(Adapt.Succeeded(hRes))
                {
                    // The empty array is the result when the count is 0 or the pointer is zero;
                    // otherwise it is replaced by the marshaled records.
                    collection = new SymbolInfo[cnt];
                    if(cnt > 0 && refSymbol != IntPtr.Zero)
                    {
                        // Adapt.MarshalSymbols receives the base, count and stride. The native
                        // array is released only after it returns, because the SymbolInfo objects
                        // are built from that memory.
                        collection = 
                            Adapt.MarshalSymbols(refSymbol, cnt, sz);
                        AdaptModuleFreeSymbolObjects(refSymbol, cnt);
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "ModuleGetRoutineParameters", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)),/* Module error */
                                                unchecked((ReturnCodeRobAPI)0xC0049000)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "ModuleGetRoutineParameters",(ReturnCodeRobAPI) hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }

        }

        #endregion ModuleGetRoutineParameters

        #region ModuleGetRecordComponents
        /// <summary>
        /// Same contract as ModuleGetRoutineParameters, but it lists the components of the record
        /// type named by symbolUrl.
        /// </summary>
        internal static void ModuleGetRecordComponents(int moduleClient, 
            string symbolUrl, out SymbolInfo[] collection)
        {
            int cnt = 0;
            int sz = 0;
            uint hRes = 0;
            collection = null;
            try
            {
                IntPtr refSymbol;
                hRes = AdaptModuleGetRecordComponents( moduleClient, 
                    symbolUrl, 
                    out refSymbol,
                    ref cnt, ref sz);
                if(Adapt.Succeeded(hRes))
                {
                    collection = new SymbolInfo[cnt];
                    if(cnt > 0 && refSymbol != IntPtr.Zero)
                    {
                        collection = 
                            Adapt.MarshalSymbols(refSymbol, cnt, sz);
                        AdaptModuleFreeSymbolObjects(refSymbol, cnt);
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "ModuleGetRecordComponents", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)),/* Module error */
                                                unchecked((ReturnCodeRobAPI)0xC0049000)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "ModuleGetRecordComponents",(ReturnCodeRobAPI) hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }
        #endregion ModuleGetRecordComponents     

        #region GetSymbolProperties
        /// <summary>
        /// Reads the properties of the symbol named by symbolUrl into a SymbolData built by
        /// Adapt.MarshalSymbolProperties, and frees the native record afterwards.
        /// </summary>
        internal static void GetSymbolProperties( int moduleClient, 
            string symbolUrl, 
            out SymbolData symData)
        {
            uint hRes = 0;
            symData = null;

            try 
            {
                // An empty SymbolData is created before the call. A success with a zero pointer,
                // an exception, or an error that GenerateException lets through all return that
                // empty object instead of null.
                symData = new SymbolData();
                IntPtr refProps;
                hRes = AdaptModuleGetSymbolProperties( moduleClient, symbolUrl, out refProps);
                if(Adapt.Succeeded(hRes))
                {
                    if( refProps != IntPtr.Zero)
                    {
                        symData = Adapt.MarshalSymbolProperties(refProps);
                        // The release takes only the pointer, matching the single-record import,
                        // and runs after the marshaled copy exists.
                        AdaptModuleFreeSymbolProperties(refProps);
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetSymbolProperties", ex);
            }
            if(Adapt.IsError(hRes) )
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)),/* Module error */
                                                unchecked((ReturnCodeRobAPI)0xC0049000)};

                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetSymbolProperties",(ReturnCodeRobAPI) hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }

        #endregion GetSymbolProperties

        #region SearchSymbols

        #region SearchSymbolsByDataType
        /// <summary>
        /// Searches within blockUrl for symbols of dataType, filtered by the options in p. The
        /// result is null on failure, empty when nothing matches, and otherwise the marshaled
        /// SymbolInfo records.
        /// </summary>
        internal static void SearchSymbolsByDataType( int moduleClient, 
            SearchPropertiesLimited p,
            string blockUrl, string dataType, 
            out SymbolInfo[] collection)
        {
            int cnt = 0;
            int sz = 0;
            uint hRes = 0;
            collection = null;
            try 
            {
                IntPtr refSymbol;
                // p is this method's own parameter, passed to the import by ref, so any change the
                // library writes into it stays here.
                hRes = AdaptModuleSearchSymbolsByDataType( moduleClient,ref p,
                    blockUrl, dataType,
                    out refSymbol,                                                
                    ref cnt, ref sz);
                if(Adapt.Succeeded(hRes))
                {
                    collection = new SymbolInfo[cnt];
                    if(cnt > 0 && refSymbol != IntPtr.Zero)
                    {
                        collection =
                            Adapt.MarshalSymbols(refSymbol, cnt, sz);
                        AdaptModuleFreeSymbolObjects( refSymbol, cnt);
                    }
                }

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "SearchSymbolsByDataType", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)),/* Module error */
                                                unchecked((ReturnCodeRobAPI)0xC0049000)};
                // The error is tagged "ModuleSearchSymbolsByDataType" here, but
                // "SearchSymbolsByDataType" in the catch block.
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "ModuleSearchSymbolsByDataType",(ReturnCodeRobAPI) hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }

        #endregion SearchSymbolsByDataType

        #region SearchSymbolsBySymbolTypes
        /// <summary>
        /// Same result contract as SearchSymbolsByDataType, but it filters by symbol kind; the
        /// SymbolType enum is sent as its integer value.
        /// </summary>
        internal static void SearchSymbolsBySymbolTypes(int moduleClient,
            SearchPropertiesLimited p,
            string blockUrl, 
            SymbolType type, out SymbolInfo[] collection)
        {
            int cnt = 0;
            int sz = 0;
            uint hRes = 0; 
            collection = null;
            try 
            {
                IntPtr refSymbol;
                hRes = AdaptModuleSearchSymbolsBySymbolTypes(moduleClient,
                    ref p,
                    blockUrl, Convert.ToInt32(type), out refSymbol,
                    ref cnt, ref sz);
                if(Adapt.Succeeded(hRes))
                {
                    collection = new SymbolInfo[cnt];
                    if(cnt > 0 && refSymbol != IntPtr.Zero)
                    {
                        collection =
                            Adapt.MarshalSymbols(refSymbol, cnt, sz);
                        AdaptModuleFreeSymbolObjects( refSymbol, cnt);
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "SearchSymbolsBySymbolTypes", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)),/* Module error */
                                                unchecked((ReturnCodeRobAPI)0xC0049000)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "SearchSymbolsBySymbolTypes",(ReturnCodeRobAPI) hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }   
        #endregion SearchSymbolsBySymbolTypes             

        #region SearchSymbolsByRegularExpression
        /// <summary>
        /// Same result contract, filtering symbol names by the regular expression regExp, which is
        /// passed as a UTF-16 string and evaluated on the native side.
        /// </summary>
        internal static void SearchSymbolsByRegularExpression(int moduleClient, 
            SearchPropertiesLimited p, string blockUrl, string regExp, 
            out SymbolInfo[] collection)
        {
            int cnt = 0;
            int sz = 0;
            uint hRes = 0;
            collection = null;
            try 
            {
                IntPtr refSymbol;
                hRes = AdaptModuleSearchSymbolsByRegularExpression(moduleClient,
                    ref p, blockUrl, regExp, out refSymbol,                                                                                               
                    ref cnt,  ref sz);
                if(Adapt.Succeeded(hRes))
                {
                    collection = new SymbolInfo[cnt];
                    if(cnt > 0 && refSymbol != IntPtr.Zero)
                    {
                        collection =
                            Adapt.MarshalSymbols(refSymbol, cnt, sz);
                        AdaptModuleFreeSymbolObjects( refSymbol, cnt);
                    }
                }

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "SearchSymbolsByRegularExpression", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)),/* Module error */
                                                unchecked((ReturnCodeRobAPI)0xC0049000)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "SearchSymbolsByRegularExpression",(ReturnCodeRobAPI) hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }   
        #endregion SearchSymbolsByRegularExpression 

        #region SearchSymbolsByDataTypeAndRegExp
        /// <summary>
        /// Same result contract, applying both the dataType filter and the regExp filter in one
        /// native call.
        /// </summary>
        internal static void SearchSymbolsByDataTypeAndRegExp(int moduleClient,
            SearchPropertiesLimited p, 
            string blockUrl, string dataType, 
            string regExp, out SymbolInfo[] collection)
        {
            int cnt = 0;
            int sz = 0;
            collection = null;
            uint hRes = 0;
            try 
            {
                IntPtr refSymbol;
                hRes = AdaptModuleSearchSymbolsByDataTypeAndRegExp(moduleClient, 
                    ref p,
                    blockUrl, dataType, regExp,
                    out refSymbol,                                                                       
                    ref cnt, ref sz);
                if(Adapt.Succeeded(hRes))
                {
                    collection = new SymbolInfo[cnt];
                    if(cnt > 0 && refSymbol != IntPtr.Zero)
                    {
                        collection =
                            Adapt.MarshalSymbols(refSymbol, cnt, sz);
                        AdaptModuleFreeSymbolObjects( refSymbol, cnt);
                    }
                }            

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "SearchSymbolsByDataTypeAndRegExp", ex);
            }
            if( Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)),/* Module error */
                                                unchecked((ReturnCodeRobAPI)0xC0049000)};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "SearchSymbolsByDataTypeAndRegExp",(ReturnCodeRobAPI) hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }
        #endregion SearchSymbolsByDataTypeAndRegExp

        #endregion SearchSymbols

        #region GenerateInstructionTemplate
        /// <summary>
        /// Builds instruction templates for instruction at the start of textPos. Each template
        /// becomes a TextInfo in collection, and selected is set to the index the library reports.
        /// </summary>
        internal static void GenerateInstructionTemplate( int moduleClient, 
            string instruction, 
            int parameter, int alternative,
            TextPos textPos, out TextCollection collection, 
            out int selected)
        {
            int cnt = 0;
            int sz = 0;
            uint hRes = 0;
            collection = null;
            // selected is sent to the library as -1 through ref. If the call does not write it, -1
            // is what the caller sees.
            selected=-1;
            try
            {
                IntPtr refInstr;
                hRes = AdaptGenerateInstructionTemplate( moduleClient,
                    instruction, 
                    textPos.StartRow, textPos.StartColumn, 
                    parameter, alternative, 
                    out refInstr,
                    ref selected, 
                    ref cnt, ref sz);
                if(Adapt.Succeeded(hRes))
                {            
                    // The collection exists after any successful call, so callers get at least one
                    // entry from one of the two branches below.
                    collection = 
                        new TextCollection();
                    IntPtr arrayStart = refInstr;
                    if(cnt > 0 && refInstr != IntPtr.Zero)
                    {
                        // Capacity is raised once to the expected count so the Add calls in the
                        // loop do not need to grow the list step by step.
                        if (cnt > collection.Capacity)
                            collection.Capacity=cnt;
                        for(int i=0;i<cnt;i++)
                        {                        
                            // Each array element holds a pointer to a template string, so the code
                            // first reads that pointer and then the string it points to, stepping
                            // by sz between elements.
                            IntPtr templatePtr = Marshal.ReadIntPtr(refInstr);
                            string template = Marshal.PtrToStringUni(templatePtr);
                            // Every "<ARG>" marker becomes "<EXP>", so "Instr <ARG>, <ARG>" turns
                            // into "Instr <EXP>, <EXP>".
                            template = template.Replace("<ARG>", "<EXP>");
                            // Every template gets the position (0, 0, 0, -1) in the caller's
                            // module rather than a location taken from textPos.
                            collection.Add(new TextInfo(template, 
                                new TextPos(textPos.ModuleInfo, 
                                0, 0, 0, -1)));
                            //increase by the size
                            long address = refInstr.ToInt64();
                            address +=sz;
                            refInstr = new IntPtr(address);                                
                        }
                        // The array is released from its saved base after the loop. This free is
                        // not in a finally, so it runs only when every element was read without an
                        // exception.
                        AdaptFreeArray(arrayStart, cnt);
                    }
                    else if(Adapt.Succeeded(hRes) && cnt == 0)
                    {
                        // When the library succeeds with no templates, the instruction name plus a
                        // semicolon is used. So "Stop" yields the single template "Stop;".
                        collection.Add(new TextInfo(instruction+";", 
                            new TextPos(textPos.ModuleInfo, 
                            0, 0, 0, -1)));
                    }
                }

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GenerateInstructionTemplate", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE))/* Module error */};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GenerateInstructionTemplate",(ReturnCodeRobAPI) hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }
        #endregion GenerateInstructionTemplate

        #region GenerateDataTypeTemplate
        /// <summary>
        /// Generates a declaration template for datatype and returns it as a string, or
        /// string.Empty when the call does not succeed.
        /// </summary>
        internal static void GenerateDataTypeTemplate(int moduleClient, 
            string datatype, 
            TextPos textPos, 
            out string dataTypeDecl)
        {
            uint hRes = 0;
            dataTypeDecl = string.Empty;
            try
            {
                IntPtr refDatTypeDecl = IntPtr.Zero;
                // This call sends the end of textPos, while the other template and instruction
                // calls send the start.
                hRes = AdaptGenerateDataTypeTemplate(moduleClient, datatype, 
                    textPos.EndRow, textPos.EndColumn,
                    ref refDatTypeDecl);
                if(Adapt.Succeeded(hRes))
                {
                    dataTypeDecl=Marshal.PtrToStringUni(refDatTypeDecl);
                    Adapt.FreeString(refDatTypeDecl);
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GenerateDataTypeTemplate", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE))/* Module error */};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GenerateDataTypeTemplate",(ReturnCodeRobAPI) hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }         
        #endregion GenerateDataTypeTemplate

        #region GenerateInstruction
        /// <summary>
        /// Expands instruction with the given parameter and alternative into RapidRulesArgument
        /// entries. The result is null on failure and empty on success with no records.
        /// </summary>
        internal static void GenerateInstruction( int moduleClient, 
            string instruction, 
            int parameter, int alternative,
            TextPos textPos, out RapidRulesArgument[] collection)
        {   
            uint hRes = 0;
            collection=null;
            try
            {
                int cnt=0;
                int sz=0;
                IntPtr refInstr;
                hRes = AdaptGenerateInstruction( moduleClient, 
                    instruction, 
                    textPos.StartRow, textPos.StartColumn, 
                    parameter, alternative, 
                    out refInstr,
                    ref cnt, ref sz);
                if(Adapt.Succeeded(hRes))
                {
                    collection = new RapidRulesArgument[0];
                    if(cnt > 0 && refInstr != IntPtr.Zero)
                    {
                        collection = 
                            new RapidRulesArgument[cnt]; 
                        // A separate cursor walks the array, so refInstr still holds the base for
                        // AdaptFreeRulesArray after the loop.
                        IntPtr element = refInstr;
                        for(int i=0;i<cnt;i++)
                        {
                            // Each record is copied into RobRulesArg, whose field order must match
                            // the native layout for these reads to land on the right fields.
                            AdaptModule.RobRulesArg arg = (AdaptModule.RobRulesArg)
                                Marshal.PtrToStructure(element, 
                                typeof(AdaptModule.RobRulesArg));
                            // The five string pointers inside the record are copied into managed
                            // strings before the array is released, since the release covers the
                            // memory they point to.
                            string argName =
                                Marshal.PtrToStringUni(arg.argnamePtr);
                            string argSym =
                                Marshal.PtrToStringUni(arg.argsymPtr);
                            string objtype =
                                Marshal.PtrToStringUni(arg.objtypePtr);
                            string dattype =
                                Marshal.PtrToStringUni(arg.dattypePtr);
                            string datval =
                                Marshal.PtrToStringUni(arg.datvaluePtr);
                            // argNo is a uint in the native record and is passed on unchanged,
                            // while required and declare are passed as the ints read.
                            collection[i] = new RapidRulesArgument( arg.argNo,
                                arg.required, arg.declare, argName, argSym, 
                                objtype, dattype,
                                datval);

                            //increase by the size
                            long address = element.ToInt64();
                            address +=sz;
                            element = new IntPtr(address);                                
                        }
                        // The free is not in a finally, so it is reached only when every record
                        // marshaled without throwing.
                        AdaptFreeRulesArray(refInstr, cnt);
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GenerateInstruction", ex);
            }
            if(Adapt.IsError(hRes) )
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE))/* Module error */};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GenerateInstruction",(ReturnCodeRobAPI) hRes, 
                    allowed, GetLastError(moduleClient, hRes));
            }
        }   
        #endregion GenerateInstruction

        #region ValidateData
        /// <summary>
        /// Checks whether Value is acceptable for Type and maps the native result onto a
        /// ValidationStatus. For invalid data, the name of the failing component is returned
        /// through Component.
        /// </summary>
        internal static ValidationStatus ValidateData(int client, string Type, 
            string Value, ref string Component)
        {
            uint hRes =0;
            // Unknown is returned for any non-error code other than the two matched below.
            ValidationStatus status =ValidationStatus.Unknown;
            try{
                IntPtr refComp;
                // This binds to the imported ValidateData overload, whose last parameter is out
                // IntPtr.
                hRes = ValidateData(client, Type, Value, out refComp);

                if(hRes >= 0)
                {
                    // Exactly 0x00048000 maps to Valid and exactly 0x00048006 to Invalid; other
                    // success codes leave Unknown.
                    if( hRes == 0x00048000u)
                    {
                        status = ValidationStatus.Valid;
                    }
                    else if( hRes == 0x00048006u)
                    {
                        status = ValidationStatus.Invalid;
                        // Component is a ref parameter and is overwritten only in the Invalid case
                        // with a non-zero pointer, so otherwise the caller's original string is
                        // left untouched.
                        if(refComp != IntPtr.Zero)
                        {
                            Component = Marshal.PtrToStringUni(refComp);   
                            FreeString(refComp);
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "ValidateData", ex);
            }
            // Among error codes, only 0xC004900D is turned into a status; every other error goes
            // to GenerateException.
            if(Adapt.IsError(hRes))
            {
                //SYNT ERROR!
                if(hRes ==0xC004900Du)
                {
                    // No exception is raised for this code. The method returns SyntaxError, and
                    // Component stays as the caller passed it.
                    status = ValidationStatus.SyntaxError;
                }
                else
                {
                    ReturnCodeRobAPI[] allowed ={
                                                    unchecked((ReturnCodeRobAPI)
                        ( 0xC004FFFE))/* Module error */};
                    ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                        "ValidateData",(ReturnCodeRobAPI) hRes, 
                        allowed, GetLastError(client, hRes));
                }
            }
            return status;
        } 
        #endregion ValidateData

        #region GetPrefferableDataTypes
        /// <summary>
        /// Mirrors one native element of the preferable-data-types array: two UTF-16 string
        /// pointers, in this order.
        /// </summary>
        private struct PrefDataTypeObj
        {
            public IntPtr name;
            public IntPtr type;

            /// <summary>
            /// Constructor for PrefDataTypeObj
            /// </summary>
            /// <param name="dummy">
            /// Dummy parameter since C# doen't allow empty constructors. 
            /// </param>
            public PrefDataTypeObj(int dummy)
            {
                // The constructor zeroes both pointers; the wrappers never call it, since
                // PtrToStructure fills the fields directly.
                name=IntPtr.Zero;
                type =IntPtr.Zero;
            }
        }    

        /// <summary>
        /// Lists the preferable data types for a parameter of instruction, as name and type string
        /// pairs. It returns an empty array rather than null when the call does not succeed.
        /// </summary>
        internal static PreferableDataType[] GetPreferableDataTypes( int client, 
            string instruction, string parameter)
        {
            int cnt = 0;
            int sz = 0;
            IntPtr handle = IntPtr.Zero;
            // An empty array is the result on failure, and also on success with a count of 0,
            // since the loop then runs zero times.
            PreferableDataType[] dataTypes = new PreferableDataType[0];
            uint hRes = 0;

            try
            {
                hRes = AdaptGetPreferableDataTypes(client, instruction, 
                    parameter, out handle, 
                    ref cnt, ref sz);
                if(Adapt.Succeeded(hRes)) 
                {
                    //Copy the array to managed.
                    IntPtr element = handle;
                    // Unlike the other array readers, this one walks from handle without first
                    // checking for a positive count or a non-zero pointer.
                    dataTypes = new PreferableDataType[cnt];
                    for(int i=0;i<cnt;i++)
                    {
                        // Both string pointers in each record are copied into managed strings
                        // before the native array is released in finally.
                        PrefDataTypeObj data =(PrefDataTypeObj)
                            Marshal.PtrToStructure(element, 
                            typeof(PrefDataTypeObj));
                        string name = Marshal.PtrToStringUni(data.name);
                        string type = Marshal.PtrToStringUni(data.type);
                        dataTypes[i] = new PreferableDataType(name, type);
                        //increase by the size
                        long offset = element.ToInt64();
                        offset +=sz;
                        element = new IntPtr(offset);                    
                    }
                }

            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "GetPreferableDataTypes", ex);
            }
            finally
            {
                // The release runs on every exit after a successful call, including when
                // marshaling throws part way, and always uses the original handle with the
                // reported count.
                if(Adapt.Succeeded(hRes))
                {
                    AdaptFreePreferableDataTypesArray(handle, cnt);
                }
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed ={
                                                unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE))/* Module error */};
                ExceptionHelp.GenerateException("Dcl.rapid/AdaptModule", 
                    "GetPreferableDataTypes", (ReturnCodeRobAPI) hRes,
                    allowed, GetLastError(client, hRes));
            }
            return dataTypes;
        }
        #endregion GetPrefferableDataTypes


        #region CommitToCurrent
        /// <summary>
        /// Applies the current content of textRange as the new baseline through the native
        /// CommitToCurrent. The range is unpacked into four ints.
        /// </summary>
        internal static void  CommitToCurrent( int client, TextPos textRange)
        {
            uint hRes =0;
            try
            {
                // This resolves to the imported five-int overload, not back to this wrapper,
                // because the argument types differ.
                hRes = CommitToCurrent( client, 
                    textRange.StartRow, 
                    textRange.StartColumn, 
                    textRange.EndRow, 
                    textRange.EndColumn);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "CommitToCurrent", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                    unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)), /* Module error */
                                                    unchecked((ReturnCodeRobAPI)0xC0048407),
                                                    unchecked((ReturnCodeRobAPI)0xC004841C),
                                                    unchecked((ReturnCodeRobAPI)0xC004841D),
                                                    unchecked((ReturnCodeRobAPI)0xC0049007),
                                                    unchecked((ReturnCodeRobAPI)0xC004841E),
                                                    unchecked((ReturnCodeRobAPI)0xC0049011)}; 
                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "CommitToCurrent",(ReturnCodeRobAPI) hRes, 
                    allowed, GetLastError(client, hRes));
            }      
        }
        #endregion CommitToCurrent

        #region RestoreToOriginal
        /// <summary>
        /// Restores the original content of textRange. ChangeCount is passed by ref, so the
        /// caller's value goes to the library and the library's value comes back.
        /// </summary>
        internal static void RestoreToOriginal(int client, TextPos textRange, 
            ref int ChangeCount)
        {
            uint hRes =0;
            try
            {
                hRes = RestoreToOriginal(client, 
                    textRange.StartRow, 
                    textRange.StartColumn, 
                    textRange.EndRow, 
                    textRange.EndColumn,  
                    ref ChangeCount);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "RestoreToOriginal", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                    unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)), /* Module error */
                                                    unchecked((ReturnCodeRobAPI)0xC0048407),
                                                    unchecked((ReturnCodeRobAPI)0xC004841C),
                                                    unchecked((ReturnCodeRobAPI)0xC004841D),
                                                    unchecked((ReturnCodeRobAPI)0xC0049007),
                                                    unchecked((ReturnCodeRobAPI)0xC004841E),
                                                    unchecked((ReturnCodeRobAPI)0xC0049011)};
                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "RestoreToOriginal", (ReturnCodeRobAPI)hRes,
                    allowed, GetLastError(client, hRes));
            }      
        }

        #endregion RestoreToOriginal

        #region GetOriginalValue
        /// <summary>
        /// Reads the original content of textRange into Value and exchanges ChangeCount with the
        /// library through ref.
        /// </summary>
        internal static void GetOriginalValue(int client, TextPos textRange
            , ref string Value, ref int ChangeCount)
        {
            uint hRes =0;
            // Value is reset to empty first, so whatever the caller passed in is discarded even if
            // no string comes back.
            Value = string.Empty;
            try
            {
                IntPtr refValue;
                hRes = GetOriginalValue( client, 
                    textRange.StartRow, 
                    textRange.StartColumn, 
                    textRange.EndRow, 
                    textRange.EndColumn, 
                    out refValue, ref ChangeCount);
                // The string is read only when a non-zero pointer came back, and it is freed with
                // this class's FreeString import right after the copy.
                if(hRes >= 0 && refValue != IntPtr.Zero)
                {
                    Value = Marshal.PtrToStringUni(refValue);
                    FreeString(refValue);
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "GetOriginalValue", ex);
            }
            if(Adapt.IsError(hRes))
            {
                ReturnCodeRobAPI[] allowed = new ReturnCodeRobAPI[]{
                                                    unchecked((ReturnCodeRobAPI)
                    ( 0xC004FFFE)), /* Module error */
                                                    unchecked((ReturnCodeRobAPI)0xC0048407),
                                                    unchecked((ReturnCodeRobAPI)0xC004841C),
                                                    unchecked((ReturnCodeRobAPI)0xC004841D),
                                                    unchecked((ReturnCodeRobAPI)0xC0049007),
                                                    unchecked((ReturnCodeRobAPI)0xC004841E),
                                                    unchecked((ReturnCodeRobAPI)0xC0049011),
                                                    unchecked((ReturnCodeRobAPI)0xC0048405)}; 
                ExceptionHelp.GenerateException("Dcl.Rapid/AdaptModule", 
                    "GetOriginalValue",(ReturnCodeRobAPI)hRes,
                    allowed, GetLastError(client, hRes));
            }      
        }
        #endregion GetOriginalValue

        #region Error Logging
        /// <summary>
        /// Builds the message text for a failed call on a client. It prefers the library's last
        /// error description and falls back to the numeric code.
        /// </summary>
        internal static string GetLastError(int client,uint hRes)
        {
            // The fallback shows the code in decimal: 0xC004FFFE appears as "RobAPI return code:
            // 3221553150".
            string strerr= string.Format("RobAPI return code: {0}", 
                hRes.ToString());           
            try
            {
                IntPtr refName = IntPtr.Zero;
                // A non-negative result means refName now holds a description, which replaces the
                // fallback and is then freed. The catch below swallows any failure here, so
                // fetching the message never raises.
                if(GetLastErrorInfo(client, ref refName) >= 0)
                {
                    strerr = Marshal.PtrToStringUni(refName);
                    FreeString(refName);
                }

            }
            catch(Exception)
            {
            }            

            return strerr;
        }
        /// <summary>
        /// The client-free counterpart of GetLastError. Connect uses it because no valid handle may
        /// exist when that call fails.
        /// </summary>
        internal static string GetLastErrorGeneral(uint hRes)
        {
            string strerr= string.Format("RobAPI return code: {0}", 
                hRes.ToString());           
            try
            {
                IntPtr refName = IntPtr.Zero;
                if(GetLastErrorInfoGeneral(ref refName) >= 0)
                {
                    strerr = Marshal.PtrToStringUni(refName);
                    FreeString(refName);
                }
            }
            catch(Exception)
            {
                //Do nothing! 
            }            
            return strerr; 
        }        
        #endregion Error Logging 

        #region structs 

        /// <summary>
        /// Mirrors the native symbol-properties record: two string pointers followed by seven int
        /// fields. The declaration order is the marshaled layout, so fields must not be reordered.
        /// </summary>
        private struct SymbolProperties
        {
            public IntPtr dataTypePtr;
            public IntPtr dataTypeUrlPtr;
            public int symbolType;
            public int dimension;
            public int local;
            public int required;
            public int number;
            public int altnumber;
            public int mode;

            /// <summary>
            /// Constructor for SymbolProperties
            /// </summary>
            /// <param name="dummy">
            /// Dummy parameter since C# doen't allow empty constructors. 
            /// </param>
            public SymbolProperties(int dummy)
            {
                this.dataTypePtr = IntPtr.Zero;
                this.dataTypeUrlPtr = IntPtr.Zero;
                this.symbolType =0;
                this.dimension =0;
                this.local =0;
                this.required =0;
                this.number =0;
                this.altnumber =0;
                this.mode =0;
            }
        }

        /// <summary>
        /// Mirrors the native position record read throughout this class. Its four ints map
        /// one-to-one onto a TextPos's start and end row and column.
        /// </summary>
        internal struct PositionObject
        {
            public int startLine;
            public int startCol;
            public int endLine;
            public int endCol;

            /// <summary>
            /// Constructor for PositionObject
            /// </summary>
            /// <param name="dummy">
            /// Dummy parameter since C# doen't allow empty constructors. 
            /// </param>
            public PositionObject(int dummy)
            {
                this.startLine = 0;
                this.startCol =0;
                this.endLine =0;
                this.endCol =0;
            }
        }

        /// <summary>
        /// Children positions for an RAPID tree element.
        /// </summary>
        internal struct RobObjectChildren
        {
            /// <summary>
            /// Ten fixed slots, matching the native struct filled by GetObjectChildren. Adding or
            /// removing a slot changes the layout passed across the call.
            /// </summary>
            public PositionObject P1;
            public PositionObject P2;
            public PositionObject P3;
            public PositionObject P4;
            public PositionObject P5;
            public PositionObject P6;
            public PositionObject P7;
            public PositionObject P8;
            public PositionObject P9;
            public PositionObject P10;

            /// <summary>
            /// Copies one PositionObject into all ten slots, so a caller can preset every child
            /// position to the same value before the native call.
            /// </summary>
            public RobObjectChildren(PositionObject p)
            {P1 = P2 = P3 =P4 = P5 = P6 = P7 = P8 = P9 = P10 = p;}
        }

        /// <summary>
        /// Mirrors one element of the GetRoutineArguments array. The argument and alternative
        /// numbers come before the four position ints, and this order must match the native record.
        /// </summary>
        private struct ArgumentObject
        {
            public int argNo;
            public int altNo;
            public int startLine;
            public int startCol;
            public int endLine;
            public int endCol;

            /// <summary>
            /// Constructor for ArgumentObject
            /// </summary>
            /// <param name="dummy">
            /// Dummy parameter since C# doen't allow empty constructors. 
            /// </param>
            public ArgumentObject(int dummy)
            {
                this.argNo =0;
                this.altNo =0;
                this.startLine =0;
                this.startCol =0;
                this.endLine =0;
                this.endCol =0;
            }
        }

        /// <summary>
        /// Mirrors one element of the GenerateInstruction array. It mixes uint, int and pointer
        /// fields, and the marshaler aligns each pointer to pointer size, so on a 64-bit process
        /// four bytes of padding follow declare before objtypePtr.
        /// </summary>
        private struct RobRulesArg
        {
            public uint argNo;
            public int required;
            public IntPtr argnamePtr;
            public IntPtr argsymPtr;
            public int declare;	
            public IntPtr objtypePtr;
            public IntPtr dattypePtr;
            public IntPtr datvaluePtr;

            /// <summary>
            /// Copy constructor: it copies each field of arg, including the raw pointers. The copy
            /// refers to the same native strings and owns none of them.
            /// </summary>
            public RobRulesArg(AdaptModule.RobRulesArg arg)
            {
                this.argNo  = arg.argNo;
                this.required = arg.required;
                this.argnamePtr = arg.argnamePtr;
                this.argsymPtr = arg.argsymPtr;
                this.declare = arg.declare;
                this.objtypePtr = arg.objtypePtr;
                this.dattypePtr = arg.dattypePtr;
                this.datvaluePtr = arg.datvaluePtr;
            }
        }
        #endregion
    }
}
