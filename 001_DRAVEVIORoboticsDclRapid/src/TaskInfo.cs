using System;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
/// <summary>
/// A class containing the basic info for a RAPID Task.
/// </summary>
public class TaskInfo : RapidObjectInfoBase, IComparable
{
	/// <summary>
	/// A task built from a name alone gets the default controller ID, the "RAPID" domain path and
	/// the TaskObject type.
	/// </summary>
	public TaskInfo(string Name) : 
		base(RapidObjectInfoBase.DefaultControllerID, "RAPID", Name, RapidObjectType.TaskObject)
	{
	}

	/// <summary>
	/// Copies controller ID, domain path, name, object type and Type.
	/// </summary>
	public TaskInfo(TaskInfo taskInfo) :
		base(taskInfo.ControllerID, taskInfo.DomainPath, taskInfo.Name, taskInfo.ObjectType)
	{
		_taskType = taskInfo._taskType;
	}

	public TaskType Type { get { return _taskType; } set { _taskType = value; } }

	/// <summary>
	/// Takes the task name from a URL. For a level 4 URL ending "/T_ROB1/MainModule" the name is
	/// the segment before the last slash, "T_ROB1"; for a level 3 URL it is the last segment. Any
	/// other level is reported through the exception helper and null is returned.
	/// </summary>
	public static TaskInfo CreateFromUrl(string Url)
	{
		try
		{
			//first checks
			int i_module = -1;
			int i_task = -1;
			if (Rapid.CheckUrlLevel(Url, 4))
				i_module = Url.LastIndexOf('/'); //we got a task & module
			else if (Rapid.CheckUrlLevel(Url, 3))
				{} //we only got a task
			else
				throw new ArgumentOutOfRangeException("Specified Url is invalid"); 
		
			//then sort out the url parts
			if (i_module > -1)
			{
				// Searching from i_module - 1 skips the module slash itself, so the search finds
				// the slash in front of the task segment.
				i_task = Url.LastIndexOf('/', i_module - 1);
				return(new TaskInfo(Url.Substring(i_task + 1, i_module - i_task - 1)));
			}
			else
			{
				i_task = Url.LastIndexOf('/');
				return(new TaskInfo(Url.Substring(i_task + 1)));
			}
		}
		catch (Exception e)
		{
			ExceptionHelp.GenerateException("Dcl.rapid/Task.cs", "CreateFromUrl", e, "Url: ", Url);
		}
		return null;
	} // CreateFromUrl
	
	#region IComparable Members

	/// <summary>
	/// Sort order: Normal tasks come before Static and SemiStatic. Among Normal tasks, one with a
	/// TCP robot comes first. All remaining ties fall back to ordinal name order.
	/// </summary>
	int IComparable.CompareTo(object obj)
	{
		int result = 0;
		try
		{
			if (obj is TaskInfo)
			{
				TaskInfo targetTask = (TaskInfo)obj;
				if (Type == targetTask.Type)
				{
					// Le Motion task should be first
					if(Type == TaskType.Normal)
					{
						// Fetch task references
						Task ownTaskReference = Rapid.GetTaskReference(Name);
						Task targetTaskReference = Rapid.GetTaskReference(targetTask.Name);

						// If either task reference cannot be found, the TCP-robot rule is skipped
						// and only the name decides.
						if(ownTaskReference != null && targetTaskReference != null)
						{
							if (ownTaskReference.HasTCPRobot)
							{
								if(!targetTaskReference.HasTCPRobot)
									result = -1;
							}
							else if (targetTaskReference.HasTCPRobot)
								result = 1;
						}
						else
						{
							NetTrace.Write("[Dcl.Rapid] Rapid.GetTaskReference -> null [{0}]\n", Environment.TickCount);
						}
					}
				}
				else
				{
					if (Type == TaskType.Normal)
						result = -1;
					else if (targetTask.Type == TaskType.Normal)
						result = 1;
				}
				// Also reached when both types match but are not Normal, so those tasks are
				// ordered by name alone.
				if (result == 0)
					result = String.Compare(Name, targetTask.Name);
			}
			else
			{
				// A non-TaskInfo argument is traced, not thrown, and compares as equal (0).
				throw new ArgumentException();
			}
		}
		catch (Exception exc)
		{
			ExceptionHelp.TraceUnhandledSystemExceptions(this, "CompareTo", exc);
		}

		return result;
	}
	#endregion
	
	private TaskType _taskType;
} // class TaskInfo
} // namespace DRAVEVIO.Robotics.Dcl.Rapid
