/*
 * Holds a routine's name, url and service-routine flag, set only by the constructor and exposed
 * through read-only properties.
 */
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public struct ServiceRoutineInfo
    {
        private string _name;
        private string _url;
        private bool _serviceRoutine;

        /// <summary>
        /// A default-constructed value leaves Name and Url null and IsServiceRoutine false.
        /// </summary>
        public ServiceRoutineInfo( string name, string url, bool ServiceRoutine )
        {
            _name = name;
            _url = url;
            _serviceRoutine = ServiceRoutine;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string Url
        {
            get
            {
                return _url;
            }
        }

        public bool IsServiceRoutine
        {
            get
            {
                return _serviceRoutine;
            }
        }
    }
}
