/*
 * Exposes the parts of a procedure declaration as TextPos values: backward, undo and error
 * statement sections, main statements, parameter and data declaration lists, local marker, end and
 * name. The constructor builds one ObjectChildrenManager from its arguments, and all getters share
 * that instance. Each getter makes one call on the manager inside a try block. GeneralException is
 * passed to ReThrowException and other exceptions to GenerateException.
 */
using System;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	public class ObjectChildrenProcDecl : ObjectChildrenBase
	{
		/// <summary>
		/// Assigned only in the constructor. If construction fails without throwing, it stays null
		/// for the life of the object.
		/// </summary>
		ObjectChildrenManager _manager = null;

		public ObjectChildrenProcDecl(ObjectType type, ModuleInfo info, object children)
			: base(type, info)
		{
			// Any failure while building the manager is reported with the class name rather than a
			// method name. That way a bad children object is reported as coming from construction.
			try
			{
				_manager = new ObjectChildrenManager(type, children, info);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ObjectChildrenProcDecl", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ObjectChildrenProcDecl", e);
			}
		}

		/// <summary>
		/// The backward, undo and error statement getters each ask the manager for their own
		/// section. They read only _manager and change no field of this class.
		/// </summary>
		public TextPos GetBackwardStatements()
		{
			try
			{
				return _manager.GetBackwardStatements();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetBackwardStatements", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetBackwardStatements", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetUndoStatements()
		{
			try
			{
				return _manager.GetUndoStatements();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetUndoStatements", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetUndoStatements", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetErrorStatements()
		{
			try
			{
				return _manager.GetErrorStatements();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetErrorStatements", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetErrorStatements", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetStatements()
		{
			try
			{
				return _manager.GetStatements();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetStatements", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetStatements", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetParameterDeclarationList()
		{
			try
			{
				return _manager.GetParameterDeclarationList();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetParameterDeclarationList", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetParameterDeclarationList", e);
			}
			return TextPos.Empty;
		}

		/// <summary>
		/// GetLocal returns the position the manager gives for the local marker, using the same
		/// error routing as the other getters.
		/// </summary>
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

		public TextPos GetDataDeclarationList()
		{
			try
			{
				return _manager.GetDataDeclarationList();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetDataDeclarationList", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetDataDeclarationList", e);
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
			// The fallback result applies when ExceptionHelp returns from a catch. Callers then
			// receive TextPos.Empty.
			return TextPos.Empty;
		}
	}
}
