using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// A strongly typed collection containing target info.
	/// </summary>	
	/// <seealso cref="TargetInfo" />
    public class TargetCollection : List<TargetInfo>
    {
        /// <summary>
		/// Default constructor.
		/// </summary>
        public TargetCollection()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="capacity">The initial capacity of the collection.</param>
        /// <returns>Nothing.</returns>
        public TargetCollection(int capacity)
            : base(capacity)
        {
        }

		/// <summary>
		/// Indexer to strongly typed target info.
		/// </summary>
        /// <param name="index">The position of a certain target info instance in the target collection.</param>
		/// <returns>The target info instance at the position specified; otherwise null if index less than 0, or index greater than the number of targets to retrieve.</returns>
		/// <seealso cref="TargetInfo" />
        public new TargetInfo this[int index]
        {
            get
            {
                try
                {
                    // Out-of-range indexes throw inside; the helper wraps the error, and null is
                    // returned only if it does not throw.
                    return base[index];
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_TargetInfo", e);
                }      
                return null;
            }

            set
            {
                try
                {
                    // A bad index is reported through the helper rather than escaping as the raw
                    // list exception.
                    base[index] = value;
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "set_TargetInfo", e);
                }      
            }
        }
    }
}
