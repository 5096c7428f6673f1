/*
 * Exposes the parts of a record declaration (component list, local marker, end and name) as
 * TextPos values. It builds one ObjectChildrenManager in the constructor and forwards each getter
 * to it. Errors pass to ExceptionHelp under the calling member's name.
 */
using System;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	public class ObjectChildrenRecordDecl : ObjectChildrenBase
	{
		ObjectChildrenManager _manager = null;

		public ObjectChildrenRecordDecl(ObjectType type, ModuleInfo info, object children)
			: base(type, info)
		{
			try
			{
				// This is the only place the manager is created. Construction errors are labelled
				// with the class name, and later getter errors with their own method names.
				_manager = new ObjectChildrenManager(type, children, info);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ObjectChildrenRecordDecl", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ObjectChildrenRecordDecl", e);
			}
		}

		public TextPos GetRecordComponentList()
		{
			try
			{
				return _manager.GetRecordComponentList();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetRecordComponentList", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetRecordComponentList", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetLocal()
		{
			try
			{
				return _manager.GetLocal();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetLocal", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetLocal", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetEnd()
		{
			try
			{
				return _manager.GetEnd();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetEnd", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetEnd", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetName()
		{
			try
			{
				return _manager.GetName();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetName", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetName", e);
			}
			// Reached only when neither ExceptionHelp call throws. GetName then yields
			// TextPos.Empty.
			return TextPos.Empty;
		}
	}
}
