using System;

namespace DRAVEVIO.Robotics
{
    /// <summary>
    /// The one exception family of the library. HResult carries the controller return code the
    /// exception was made with; Source names the class or file that raised it.
    /// </summary>
    public class GeneralException : Exception
    {
        private string _method;

        /// <summary>
        /// An exception for a controller return code or another HRESULT.
        /// </summary>
        public GeneralException(int hresult, string method, string source, string message)
            : base(message)
        {
            HResult = hresult;
            _method = method;
            Source = source;
        }

        /// <summary>
        /// An exception with a plain message and the default HRESULT.
        /// </summary>
        public GeneralException(string message, string method, string source)
            : this(message, method, source, null)
        {
        }

        /// <summary>
        /// An exception that wraps another one; it takes over the HResult of the inner exception.
        /// </summary>
        public GeneralException(string message, string method, string source, Exception innerException)
            : base(message, innerException)
        {
            if (innerException != null)
            {
                HResult = innerException.HResult;
            }
            _method = method;
            Source = source;
        }

        /// <summary>
        /// The method the exception was raised in.
        /// </summary>
        public string Method
        {
            get { return _method; }
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Raised where the code reaches a state it should never be in.
    /// </summary>
    public class InternalException : GeneralException
    {
        public InternalException(string message, string method, string file)
            : base(message, method, file)
        {
        }
    }
}
