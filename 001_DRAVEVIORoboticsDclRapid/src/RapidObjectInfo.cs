/*
 * Describes Rapid objects by URL and, for modules, answers questions about their task, kind and
 * attributes by asking the controller when needed. RapidObjectInfoBase keeps a controller ID, a
 * domain path and a name, and rebuilds the URL "controller/domain/name" whenever the name changes.
 * ModuleInfo adds the owning TaskInfo and a module type that is looked up through ObjectBrowser
 * while it is Unknown. It also adds a RobSymbolDynamic that the attribute properties fetch through
 * Rapid on first use and then share. ModuleAttributes reads single flags out of the
 * ModuleAttributeType bit set given to its constructor.
 */
using System;
using System.Collections;
using System.Reflection;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid {
    /// <summary>
    /// The RapidObjectInfo class is the base class for all Rapid related objects.
    /// </summary>
    public class RapidObjectInfoBase
    {
        private string _name;
        private string _domainPath;
        private string _controllerID;
        /// <summary>
        /// Always derived from the other three fields by BuildUrl. Only the constructors and the
        /// Name setter change it.
        /// </summary>
        private string _url;
        private RapidObjectType _type;

        /// <summary>
        /// Default constructor for RapidObjectInfoBase.
        /// </summary>
        public RapidObjectInfoBase(string ControllerID, string DomainPath, string Name, RapidObjectType Type)
        {
            _controllerID = ControllerID;
            _domainPath = DomainPath;
            _name = Name;
            _type = Type;
            _url = null;
            try {
                _url = this.BuildUrl();
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "RapidObjectInfoBase", error);
            }
        }

        /// <summary>
        /// RapidObjectInfoBase constructor based on relative Url.
        /// </summary>
        public RapidObjectInfoBase(string relUrl, RapidObjectType Type)
        {
            _type = Type;
            _controllerID = null;
            _domainPath = null;
            _name = null;
            _url = null;
            try {
                // For example, relUrl "d1/d2/m" gives domain path "d1/d2" and name "m", and any
                // parts after the third are ignored. With fewer than three parts, or a null
                // relUrl, an exception reaches the catch below, leaving the name and URL null.
                string[] strList = relUrl.Split(new char[] {'/'});
                // The controller part is read from DclBase.ControllerUrl at call time, not from
                // relUrl and not from DefaultControllerID.
                _controllerID = DclBase.ControllerUrl;
                _domainPath = string.Format("{0}/{1}", strList[0], strList[1]);
                _name = strList[2];
                _url = this.BuildUrl();
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "RapidObjectInfoBase", error);
            }
        }

        /// <summary>
        /// Object property ControllerID.
        /// </summary>
        public string ControllerID
        {
            get
            {
                return _controllerID;
            }
        }

        /// <summary>
        /// Object property DomainPath.
        /// </summary>
        public string DomainPath
        {
            get
            {
                return _domainPath;
            }
        }

        /// <summary>
        /// Public and writable. The static constructor fills it once from DclBase.ControllerUrl
        /// when the type is first used, and no code shown here reads it afterwards.
        /// </summary>
        public static string DefaultControllerID;
        static RapidObjectInfoBase()
        {
            DefaultControllerID = DclBase.ControllerUrl;
        }

        /// <summary>
        /// Object property Name.
        /// </summary>
        public virtual string Name
        {
            get
            {
                return _name;
            }
            // Rebuilding the URL keeps Url consistent with Name. ControllerID and DomainPath have
            // no setters, so the name is the only part that can change after construction.
            set
            {
                try {
                    _name = value;
                    _url = this.BuildUrl();
                } catch (Exception error) {
                    ExceptionHelp.GenerateException(this, "Name", error);
                }
            }
        }

        /// <summary>
        /// Object property Url.
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
        }

        /// <summary>
        /// Object property ObjectType.
        /// </summary>
        public RapidObjectType ObjectType
        {
            get
            {
                return _type;
            }
        }
        
        private string BuildUrl()
        {
            // For example, controller "c", domain path "d/t" and name "m" give "c/d/t/m". A null
            // field formats as an empty string. The empty initial value is returned only if Format
            // throws and the helper returns.
            string strUrl = String.Empty;
            try {
                strUrl = String.Format("{0}/{1}/{2}", _controllerID, _domainPath, _name);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "RapidObjectInfoBase", error);
            }
            return strUrl;
        }
    }

    /// <summary>
    /// The ModuleInfo class is an interface to Rapid module information.
    /// </summary>
    public class ModuleInfo : RapidObjectInfoBase
    {
        /// <summary>
        /// Most constructors build this from the given TaskInfo. The copy constructor instead
        /// shares the source's TaskInfo reference.
        /// </summary>
        private TaskInfo _taskInfo;
        /// <summary>
        /// Unknown means not yet resolved; the Type getter then asks the controller and stores the
        /// answer.
        /// </summary>
        private ModuleType _moduleType;
        /// <summary>
        /// Cache shared by the Is... properties. It is filled by the RobSymbolDynamic constructor
        /// or by the first of those properties to be read, and this class never refreshes it
        /// afterwards.
        /// </summary>
        private RobSymbolDynamic _robSymbol = null;

        /// <summary>
        /// Constructor based on RobSymbolDynamic
        /// </summary>
        public ModuleInfo(RobSymbolDynamic robsymbol) : 
            base(robsymbol.Url, RapidObjectType.ModuleObject) {
            // The base initializer has already parsed robsymbol.Url as a relative URL before this
            // type check runs. A null robsymbol therefore throws before this try block is entered.
            try {
                if (robsymbol.Type != SymbolType.Module) {
                    throw new ArgumentException("Object isn't of type Module");
                }
                // For example, URL "d/t/m" splits into d, t and m. The second part, t, names the
                // task, while the base class took "d/t" as the domain path and m as the name.
                string[] strList = robsymbol.Url.Split(new char[] { '/' });
                _taskInfo = new TaskInfo(strList[1]);
                // A nonzero Prop1 marks a system module and any other value a program module, so
                // this constructor yields neither Dynamic, DynamicSystem nor Unknown.
                if ((int)robsymbol.Prop1 != 0) {
                    _moduleType = ModuleType.System;
                } else {
                    _moduleType = ModuleType.Program;
                }
                // Keeping the symbol lets the Is... properties answer without a controller call.
                _robSymbol = robsymbol;
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "ModuleInfo", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "ModuleInfo", error);
            }
        }
        
        /// <summary>
        /// Default constructor 
        /// </summary>
        public ModuleInfo(string Name, TaskInfo TaskInfo, ModuleType type) : 
            base(TaskInfo.ControllerID, TaskInfo.DomainPath + "/" + TaskInfo.Name, Name, RapidObjectType.ModuleObject)
        {
            try {
                // The task is built through TaskInfo's copy constructor rather than by keeping the
                // caller's reference. The base initializer has already formed the URL as
                // controller/taskDomain/taskName/module, for example "c/d/t/m".
                _taskInfo = new TaskInfo(TaskInfo);
                _moduleType = type;
                _robSymbol = null;
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "ModuleInfo", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "ModuleInfo", error);
            }
        }

        /// <summary>
        /// Default constructor 
        /// </summary>
        public ModuleInfo(string Name, TaskInfo TaskInfo) : 
            base(TaskInfo.ControllerID, TaskInfo.DomainPath + "/" + TaskInfo.Name, Name, RapidObjectType.ModuleObject)
        {
            try {
                _taskInfo = new TaskInfo(TaskInfo);
                _robSymbol = null;
                // Left Unknown so that the first read of Type asks the controller.
                _moduleType = ModuleType.Unknown;
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "ModuleInfo", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "ModuleInfo", error);
            }
        }
        
        /// <summary>
        /// Copy constructor
        /// </summary>
        public ModuleInfo(ModuleInfo ModuleInfo) :
            base(ModuleInfo.ControllerID, ModuleInfo.DomainPath, ModuleInfo.Name, ModuleInfo.ObjectType)
        {
            try {
                // Shares the source's TaskInfo object, unlike the other constructors, which build
                // a new one.
                _taskInfo = ModuleInfo.TaskInfo;
                _moduleType = ModuleInfo._moduleType;
                // The cached symbol is not carried over, so attribute reads on the copy fetch it
                // again from the controller.
                _robSymbol = null;
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "ModuleInfo", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "ModuleInfo", error);
            }
        }

        /// <summary>
        /// Create ModuleInfo from Url.
        /// </summary>
        /// <param name="Url">Url</param>
        /// <returns>new ModuleInfo object</returns>
        public static ModuleInfo CreateFromUrl(string Url)
        {
            ModuleInfo modInfo = null;
            try {
                // The URL must pass Rapid.CheckUrlLevel with level 4 before it is sliced. A
                // failure is reported by the catch below together with the URL.
                if (!Rapid.CheckUrlLevel(Url, 4)) {
                    throw new ArgumentOutOfRangeException("Specified Url is invalid");
                }
                // For example, with "c/d/t/m" lastindex is 5 and index is 3. Substring(4, 1) gives
                // task "t" and Substring(6) gives module "m".
                int lastindex = Url.LastIndexOf('/');
                int index = Url.LastIndexOf('/', lastindex-1);
                TaskInfo taskInfo = new TaskInfo(Url.Substring(index+1, lastindex-index-1));
                modInfo = new ModuleInfo(Url.Substring(lastindex+1), taskInfo);
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException("ModuleInfo", "ModuleInfo", error, "Url: ", Url);
            } catch (Exception error) {
                ExceptionHelp.GenerateException("ModuleInfo", "ModuleInfo", error, "Url: ", Url);
            }
            // Stays null if construction failed and the helper returned instead of throwing.
            return modInfo;
        }

        /// <summary>
        /// Object property Type.
        /// </summary>
        /// <value>Return current module type.</value>
        public ModuleType Type
        {
            get
            {
                // Resolution runs only while the stored type is Unknown. A matched child of an
                // unrecognised kind, or no match at all, leaves it Unknown, so the next read
                // queries the controller again.
                if (_moduleType == ModuleType.Unknown)
                {
                    try
                    {
                        using (ObjectBrowser objBrowser = new ObjectBrowser())
                        {
                            // Modules are listed as children of the owning task's URL.
                            objBrowser.Url = this.TaskInfo.Url;
                            ArrayList children = null;
                            objBrowser.GetChildren(ref children);
                            for (int i = 0; i < children.Count; i++)
                            {
                                RobObjectInfo child = (RobObjectInfo)children[i];
                                // Both names are lowered with the invariant culture, so "Main"
                                // matches "MAIN".
                                if (child.Name.ToLowerInvariant() == this.Name.ToLowerInvariant())
                                {
                                    switch (child.Type)
                                    {
                                        case RobObjectInfoType.ModuleProgram:
                                            _moduleType = ModuleType.Program;
                                            break;
                                        case RobObjectInfoType.ModuleSystem:
                                            _moduleType = ModuleType.System;
                                            break;
                                        case RobObjectInfoType.ModuleDynProgram:
                                            _moduleType = ModuleType.Dynamic;
                                            break;
                                        case RobObjectInfoType.ModuleDynSystem:
                                            _moduleType = ModuleType.DynamicSystem;
                                            break;
                                        default:
                                            _moduleType = ModuleType.Unknown;
                                            break;
                                    }
                                    // Stops at the first child whose name matches.
                                    break;
                                }
                            }
                        }
                    }
                    catch (GeneralException error)
                    {
                        ExceptionHelp.ReThrowException(this, "Type", error);
                    }
                    catch (Exception error)
                    {
                        ExceptionHelp.GenerateException(this, "Type", error);
                    }
                }
                return _moduleType;
            }
            set
            {
                // Setting Unknown makes the next read resolve the type from the controller again.
                _moduleType = value;
            }
        }
        
        /// <summary>
        /// Object property TaskInfo.
        /// Task associated with module.
        /// </summary>
        public TaskInfo TaskInfo
        {
            get
            {
                return _taskInfo;
            }
        }

        /// <summary>
        /// Object property IsReadOnly
        /// </summary>
        /// <value>Is True if module is read only.</value>
        public bool IsReadOnly
        {
            get
            {
                bool bReadOnly = false;
                try
                {
                    // The first read of any Is... property fetches the symbol for DomainPath + "/"
                    // + Name, a path without the controller part, and caches it for the other
                    // properties.
                    if (_robSymbol == null) {
                        try {
                            using (Rapid rapid = new Rapid()) {
                                _robSymbol = rapid.GetRobSymbolDynamic(this.DomainPath + "/" + this.Name);
                            }
                        } catch (Exception error) {
                            // A failed fetch goes to HandleException, and the property then
                            // returns false. _robSymbol stays null, so the next read tries again.
                            ExceptionHelp.HandleException(this, "get IsReadOnly", error,
                                string.Format(" Could not get RobSymbolDynamic for module '{0}'", this.Name));
                        }
                    }
                    if (_robSymbol != null) {
                        // Each Is... property tests one field of the shared symbol: Prop6 here,
                        // Prop5 for view-only, Prop2 for encoded, Prop4 for no-step-in, Prop3 for
                        // no-view and Prop9 for changed.
                        bReadOnly = ((int)_robSymbol.Prop6 != 0);
                    } else {
                        bReadOnly = false;
                    }
                }
                catch (GeneralException error)
                {
                    ExceptionHelp.ReThrowException(this, "get_IsReadOnly", error);
                }
                catch (Exception error)
                {
                    ExceptionHelp.GenerateException(this, "get_IsReadOnly", error);
                }
                return bReadOnly;
            }
        }

        /// <summary>
        /// Object property IsViewOnly
        /// </summary>
        /// <value>Is True if module is viewonly.</value>
        public bool IsViewOnly
        {
            get
            {
                bool bViewOnly = false;
                try
                {
                    if (_robSymbol == null) {
                        try {
                            using (Rapid rapid = new Rapid()) {
                                _robSymbol = rapid.GetRobSymbolDynamic(this.DomainPath + "/" + this.Name);
                            }
                        } catch (Exception error) {
                            ExceptionHelp.HandleException(this, "get IsViewOnly", error,
                                string.Format(" Could not get RobSymbolDynamic for module '{0}'", this.Name));
                        }
                    }
                    if (_robSymbol != null) {
                        bViewOnly = ((int)_robSymbol.Prop5 != 0 );
                    } else {
                        bViewOnly = false;
                    }
                }
                catch (GeneralException error)
                {
                    ExceptionHelp.ReThrowException(this, "get_IsViewOnly", error);
                }
                catch (Exception error)
                {
                    ExceptionHelp.GenerateException(this, "get_IsViewOnly", error);
                }
                return bViewOnly;
            }
        }

        /// <summary>
        /// Object property IsEncoded
        /// </summary>
        /// <value>Is True if module is encoded.</value>
        public bool IsEncoded
        {
            get
            {
                bool bEncoded = false;
                try
                {
                    if (_robSymbol == null) {
                        try {
                            using (Rapid rapid = new Rapid()) {
                                _robSymbol = rapid.GetRobSymbolDynamic(this.DomainPath + "/" + this.Name);
                            }
                        } catch (Exception error) {
                            ExceptionHelp.HandleException(this, "get IsEncoded", error,
                                string.Format(" Could not get RobSymbolDynamic for module '{0}'", this.Name));
                        }
                    }
                    if (_robSymbol != null) {
                        // Nonzero means encoded; a null symbol gives false instead of an error.
                        bEncoded = ((int)_robSymbol.Prop2 != 0);
                    } else {
                        bEncoded = false;
                    }
                }
                catch (GeneralException error)
                {
                    ExceptionHelp.ReThrowException(this, "get_IsEncoded", error);
                }
                catch (Exception error)
                {
                    ExceptionHelp.GenerateException(this, "get_IsEncoded", error);
                }
                return bEncoded;
            }
        }

        /// <summary>
        /// Object property IsNoStepIn
        /// </summary>
        /// <value>Is True if module is notstepin.</value>
        public bool IsNoStepIn
        {
            get
            {
                bool bNoStepIn = false;
                try
                {
                    if (_robSymbol == null) {
                        try {
                            using (Rapid rapid = new Rapid()) {
                                _robSymbol = rapid.GetRobSymbolDynamic(this.DomainPath + "/" + this.Name);
                            }
                        } catch (Exception error) {
                            ExceptionHelp.HandleException(this, "get IsNoStepIn", error,
                                string.Format(" Could not get RobSymbolDynamic for module '{0}'", this.Name));
                        }
                    }
                    if (_robSymbol != null) {
                        bNoStepIn = ((int)_robSymbol.Prop4 != 0);
                    } else {
                        bNoStepIn = false;
                    }
                }
                catch (GeneralException error)
                {
                    ExceptionHelp.ReThrowException(this, "get_IsNoStepIn", error);
                }
                catch (Exception error)
                {
                    ExceptionHelp.GenerateException(this, "get_IsNoStepIn", error);
                }
                return bNoStepIn;
            }
        }

        /// <summary>
        /// Object property IsNoView
        /// </summary>
        /// <value>Is True if module is noview.</value>
        public bool IsNoView
        {
            get
            {
                bool bNoView = false;
                try
                {
                    if (_robSymbol == null) {
                        try {
                            using (Rapid rapid = new Rapid()) {
                                _robSymbol = rapid.GetRobSymbolDynamic(this.DomainPath + "/" + this.Name);
                            }
                        } catch (Exception error) {
                            ExceptionHelp.HandleException(this, "get IsNoView", error,
                                string.Format(" Could not get RobSymbolDynamic for module '{0}'", this.Name));
                        }
                    }
                    if (_robSymbol != null) {
                        bNoView = ((int)_robSymbol.Prop3 != 0);
                    } else {
                        bNoView = false;
                    }
                }
                catch (GeneralException error)
                {
                    ExceptionHelp.ReThrowException(this, "get_IsNoView", error);
                }
                catch (Exception error)
                {
                    ExceptionHelp.GenerateException(this, "get_IsNoView", error);
                }
                return bNoView;
            }
        }

        /// <summary>
        /// Object property IsChanged
        /// </summary>
        /// <value>Is True if module is changed.</value>
        public bool IsChanged
        {
            get
            {
                bool bChanged = false;
                try
                {
                    if (_robSymbol == null) {
                        try {
                            using (Rapid rapid = new Rapid()) {
                                _robSymbol = rapid.GetRobSymbolDynamic(this.DomainPath + "/" + this.Name);
                            }
                        } catch (Exception error) {
                            ExceptionHelp.HandleException(this, "get IsChanged", error,
                                string.Format(" Could not get RobSymbolDynamic for module '{0}'", this.Name));
                        }
                    }
                    if (_robSymbol != null) {
                        // Because the symbol is cached, this reports the state at the time it was
                        // fetched or passed in. A fresh value needs a new ModuleInfo, for example
                        // one from the copy constructor, which starts without the cache.
                        bChanged = (int)_robSymbol.Prop9 != 0;
                    } else {
                        bChanged = false;
                    }
                }
                catch (GeneralException error)
                {
                    ExceptionHelp.ReThrowException(this, "get_IsChanged", error);
                }
                catch (Exception error)
                {
                    ExceptionHelp.GenerateException(this, "get_IsChanged", error);
                }
                return bChanged;
            }
        }
    }

    /// <summary>
    /// Contains the ModuleAttribute properties. 
    /// </summary>
    public class ModuleAttributes
    {
        /// <summary>
        /// Bit set of module attributes. Each property tests one flag with a bitwise AND.
        /// </summary>
        private ModuleAttributeType _attribs;

        /// <summary>
        /// Object property SystemModule.
        /// Default value is false.
        /// </summary>
        public bool SystemModule
        {
            get
            {
                try
                {
                    // For example, if SystemModule and NoView are distinct bits and both are
                    // stored, the AND keeps only the SystemModule bit, so this returns true while
                    // Encoded returns false.
                    return Convert.ToBoolean(_attribs & ModuleAttributeType.SystemModule);
                }
                catch (Exception error)
                {
                    ExceptionHelp.GenerateException(this, "get_SystemModule", error);
                }
                // Reached only if the conversion throws and the helper returns.
                return false;
            }
        }

        //
        // Convert.ToBoolean
        // nonzero -> true, zero -> false.
        //
        /// <summary>
        /// Object property Encoded.
        /// Default value is false.
        /// </summary>
        public bool Encoded
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(_attribs & ModuleAttributeType.Encoded);
                }
                catch (Exception error)
                {
                    ExceptionHelp.GenerateException(this, "get_Encoded", error);
                }
                return false;
            }
        }

        /// <summary>
        /// Object property NoView.
        /// Default value is false.
        /// </summary>
        public bool NoView
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(_attribs & ModuleAttributeType.NoView);
                }
                catch (Exception error)
                {
                    ExceptionHelp.GenerateException(this, "get_NoView", error);
                }
                return false;
            }
        }

        /// <summary>
        /// Object property NoStepIn.
        /// Default value is false.
        /// </summary>
        public bool NoStepIn
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(_attribs & ModuleAttributeType.NoStepIn);
                }
                catch (Exception error)
                {
                    ExceptionHelp.GenerateException(this, "get_NoStepIn", error);
                }
                return false;
            }
        }

        /// <summary>
        /// Object property ViewOnly.
        /// Default value is false.
        /// </summary>
        public bool ViewOnly
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(_attribs & ModuleAttributeType.ViewOnly);
                }
                catch (Exception error)
                {
                    ExceptionHelp.GenerateException(this, "get_ViewOnly", error);
                }
                return false;
            }
        }

        /// <summary>
        /// Object property ReadOnly.
        /// Default value is false.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(_attribs & ModuleAttributeType.ReadOnly);
                }
                catch (Exception error)
                {
                    ExceptionHelp.GenerateException(this, "get_ReadOnly", error);
                }
                return false;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ModuleAttributes(ModuleAttributeType moduleAttributes)
        {
            // Stored as given and never changed afterwards, so every flag read reflects this
            // value.
            _attribs = moduleAttributes;
        }
    }
}
