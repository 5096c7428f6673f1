using System;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// This class extend the partial robtargets in a module with functionallity to modify the
	/// any robot target.
	/// </summary>
	public class TargetData : DclBase, IDisposable
	{
		#region Variables
		TargetInfo _targetInfo;
		/// <summary>
		/// Client handle from Connect; -1 means not connected, and Dispose disconnects only
		/// otherwise.
		/// </summary>
		int _client;
		#endregion

		#region properties
		/// <summary>
		/// Retrieves the target info for the current target data instance.
		/// </summary>
		/// <returns>The target info for the current target data instance.</returns>
		public TargetInfo TargetInfo
		{
			get
			{
				return _targetInfo;
			}
			set
			{
				_targetInfo = value;
			}
		}
		#endregion
			
		#region Methods
		/// <summary>
        /// Recalculate position of the robot and the external axis.
		/// </summary>
		/// <param name="allowDeact">A boolean value, if true, external axes that are currently inactive (deactivated) will also be calculated, if false external axes that are currently inactive will not be calculated.</param>
		public void ModifyPosition( bool allowDeact )
		{
			try
			{				
                // This overload always passes OnlyIfActive; use the other overload to choose the
                // axis handling.
                AdaptModule.ModifyPosition(_client, _targetInfo.TextRange, ModPosExternalAxis.OnlyIfActive, allowDeact);
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "ModifyPosition", exc);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException( this, "ModifyPosition", e);
			}			
		}

        /// <summary>
        /// Recalculate position of the robot and the external axis.
        /// </summary>
        /// <param name="modPosExtAxis">The value determines how external axes that are  currently inactive (deactivated) should be treated. Since this is a bitmask, a value that combines multiple values of the enum type ModPosExternalAxis can be used. These are all the possible values and their meanings:.
        /// <list type="table">
        /// <listheader><term>Field</term><description>Description</description></listheader>
        /// <item><term>NoAxes</term><description>The external axes should not be calculated, even if they are active (the axes are registered as mechanical units and are not deactivated).
        /// </description></item>
        /// <item><term>OnlyIfActive</term><description>The external axes are calculated only if they are active. Deactivated axes are ocassed.</description></item>
        /// <item><term>WithDeactivatedAxes</term><description>Both active and deactivated axes are calculated.</description></item>
        /// </list>
        /// <example>
        /// A format to combine values: NoAxes | WithDeactivatedAxes.
        /// </example>
        /// </param>
        /// <param name="allowDeact">A boolean value, if true, external axes that are currently inactive (deactivated) will also be calculated, if false external axes that are currently inactive will not be calculated.</param>
        public void ModifyPosition(ModPosExternalAxis modPosExtAxis, bool allowDeact)
        {
            try
            {
                // Both the mask and allowDeact are passed through; how they combine is decided by
                // AdaptModule.
                AdaptModule.ModifyPosition(_client, _targetInfo.TextRange, modPosExtAxis, allowDeact);
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "ModifyPosition", exc);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ModifyPosition", e);
            }
        }

		/// <summary>
		/// Moves the RAPID target by the specified amount.
		/// </summary>
		/// <param name="dTrans">Relative movement in conventional coordinates.</param>
		/// <param name="dEulerRot">Relative movement in euler angles.</param>
		/// <param name="dJoint">Relative movement in extended joint positions.</param>
        /// <param name="coordsys">The coordinate system used.</param>
		public void OffsetRobTarget( Pos dTrans, Pos dEulerRot, ExtJoint dJoint, CoordinateSystemType coordsys )
		{
			try
			{
                // Works on the target's text range, so the range must still match the module text.
                AdaptModule.OffsetRobTarget( _client, _targetInfo.TextRange, dTrans, dEulerRot, dJoint, coordsys );
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "OffsetRobTarget", exc);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException( this, "OffsetRobTarget", e);
			}			
		}

		/// <summary>
		/// Saves a value to temporary memory instead of directly to the RAPid program.
		/// </summary>
		public void CommitToCurrent()
		{
			try
			{
                AdaptModule.CommitToCurrent( _client, _targetInfo.TextRange );
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "CommitToCurrent", exc);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException( this, "CommitToCurrent", e);
			}
		}

		/// <summary>
		/// Restores the value stored to file in memory to the original value.
		/// </summary>
		public void RestoreToOriginal()
		{
			// The error code returned by reference is not examined afterwards.
			int nErr = 0;
			try
			{
                AdaptModule.RestoreToOriginal( _client, _targetInfo.TextRange, ref nErr );
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "RestoreToOriginal", exc);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException( this, "RestoreToOriginal", e);
			}
		}

		/// <summary>
		/// Retrieves the original robot target.
		/// </summary>
		/// <param name="value">The original robot target, delivered as a reference parameter.</param>
		public void GetOriginalValue( ref string value )
		{
			int err = 0;
			try
			{
                // The value is filled in by reference; the returned error code is not examined.
                AdaptModule.GetOriginalValue(_client, _targetInfo.TextRange, ref value, ref err);
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "GetOriginalValue", exc);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException( this, "GetOriginalValue", e);
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// The default constructor for this class.
		/// </summary>
		/// <param name="targetInfo">The target info object associated to this target data instance.</param>
		public TargetData (TargetInfo targetInfo)
		{
			try
			{
				// Set before connecting so a failed Connect leaves the not-connected marker for
				// Dispose.
				_client = -1;
				_targetInfo = targetInfo;
				// Connects to the target's url at construction; one connection per TargetData
				// until disposal.
				AdaptModule.Connect( _targetInfo.Url, out _client, DclBase.ClientID );
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.GenerateException(this, "TargetData", exc);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException( this, "TargetData", e);
			}
		}
		#endregion

		#region Dispose pattern
		//The Following functions contain the Dispose Paradigm.
		/// <summary>
		/// Dispose.
		/// </summary>
		/// <param name="disposing">Specifies whether we are disposing the object.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if( !this.IsDisposed )
				{
					try
					{				
						// Releases the connection only when Connect succeeded.
						if( _client != -1 )
							AdaptModule.Disconnect( _client );
					}
					finally
					{
						base.Dispose(disposing);
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException( this, "Dispose", e);
			}
		}

		/// <summary>
		/// Dispose.
		/// </summary>
		void IDisposable.Dispose()
		{
			// Explicit interface implementation; routes to the base Dispose, which is expected to
			// call Dispose(bool).
			base.Dispose();
		}		
		#endregion
	}
}
