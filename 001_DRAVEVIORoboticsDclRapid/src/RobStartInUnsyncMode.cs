/*
 * Declares an internal two-member enum whose members take the implicit values 0 and 1.
 */
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	internal enum RobStartInUnsyncMode
	{
		/// <summary>
		/// Value 0, so an unassigned field of this enum type holds this member.
		/// </summary>
		RobStartInUnsyncMode_Disabled,
		RobStartInUnsyncMode_Enabled
	}
}
