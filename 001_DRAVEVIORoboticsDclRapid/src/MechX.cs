/*
 * Defines an internal kind for a mechanical unit, and a struct that pairs a unit's name with that
 * kind.
 */
using System;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
#region MechX info

internal enum MechXType
{
	None = 0,
	TCPRobot,
	MultiAxes,
	Single
}

internal struct MechXInfo
{
	public string Name;
	public MechXType Type;

	/// <summary>
	/// Copies the name and kind from another instance.
	/// </summary>
	public MechXInfo(MechXInfo info)
	{
		Name = info.Name;
		Type = info.Type;
	}
}

#endregion

} // DRAVEVIO.Robotics.Dcl.Rapid namespace
