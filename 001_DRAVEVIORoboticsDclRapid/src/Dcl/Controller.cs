using System;
using System.Collections;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Controller-wide services: the operating mode and the controller's environment variables.
    /// </summary>
    public class Controller : DclBase
    {
        /// <summary>
        /// Operating mode of the controller, as the native int (0 = Auto, 1 = manual reduced speed,
        /// 2 = manual full speed).
        /// </summary>
        public enum OperatingModeType
        {
            Auto = 0,
        }

        public Controller()
        {
        }

        public OperatingModeType OperatingMode
        {
            get
            {
                int mode = 0;
                try
                {
                    if (IsDisposed)
                    {
                        ExceptionHelp.GenerateException(this, "get OperatingMode", "Object disposed");
                    }
                    mode = AdaptDcl.GetOperatingMode();
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "get OperatingMode", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get OperatingMode", e);
                }
                return (OperatingModeType)mode;
            }
        }

        /// <summary>
        /// Reads a controller environment variable, e.g. "INTERNAL".
        /// </summary>
        public void GetEnvVariable(string name, ref string value)
        {
            try
            {
                if (IsDisposed)
                {
                    ExceptionHelp.GenerateException(this, "GetEnvVariable", "Object disposed");
                }
                value = AdaptDcl.GetEnvVariable(name);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetEnvVariable", e, name);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetEnvVariable", e, name);
            }
        }
    }

    /// <summary>
    /// Lists the children of a controller object: the tasks under ".../RAPID", the modules under a
    /// task URL and the routines under a module URL.
    /// </summary>
    public class ObjectBrowser : IDisposable
    {
        private string _url;
        private bool _isDisposed;

        public ObjectBrowser()
        {
        }

        /// <summary>
        /// The URL of the object whose children GetChildren lists.
        /// </summary>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Replaces children with a new list of RobObjectInfo, one per child of Url.
        /// </summary>
        public void GetChildren(ref ArrayList children)
        {
            try
            {
                if (_isDisposed)
                {
                    ExceptionHelp.GenerateException(this, "GetChildren", "Object disposed");
                }
                children = AdaptDcl.GetChildren(_url);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetChildren", e, _url);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetChildren", e, _url);
            }
        }

        public void Dispose()
        {
            _isDisposed = true;
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
    /// <summary>
    /// Reads and writes the controller's configuration database; a URL names one attribute,
    /// ControllerUrl + "/CONFIG/&lt;domain&gt;/&lt;type&gt;/&lt;instance&gt;/&lt;attribute&gt;".
    /// </summary>
    public class Cfg : DclBase
    {
        public Cfg()
        {
        }

        public void ReadData(string url, ref string value)
        {
            try
            {
                if (IsDisposed)
                {
                    ExceptionHelp.GenerateException(this, "ReadData", "Object disposed");
                }
                value = AdaptDcl.CfgReadData(url);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "ReadData", e, url);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ReadData", e, url);
            }
        }

        public void WriteData(string url, string value)
        {
            try
            {
                if (IsDisposed)
                {
                    ExceptionHelp.GenerateException(this, "WriteData", "Object disposed");
                }
                AdaptDcl.CfgWriteData(url, value);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "WriteData", e, url);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "WriteData", e, url);
            }
        }
    }
}
