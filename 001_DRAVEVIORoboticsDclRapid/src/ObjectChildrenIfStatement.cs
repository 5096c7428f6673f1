/*
 * Exposes the parts of an if statement (condition expression, then, else-if-then and else
 * branches, and end) as TextPos values. It builds one ObjectChildrenManager in the constructor and
 * forwards each getter to it, so the getters depend on construction having succeeded. Errors go to
 * ExceptionHelp, tagged with the calling method's name.
 */
using System;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	public class ObjectChildrenIfStatement : ObjectChildrenBase
	{
		/// <summary>
		/// Created once in the constructor and read by all five getters. No other member assigns
		/// it.
		/// </summary>
		ObjectChildrenManager _manager = null;

		public ObjectChildrenIfStatement(ObjectType type, ModuleInfo info, object children)
			: base(type, info)
		{
			try
			{
				_manager = new ObjectChildrenManager(type, children, info);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ObjectChildrenIfStatement", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ObjectChildrenIfStatement", e);
			}
		}

		/// <summary>
		/// Every getter in this class has this shape. GeneralException goes to ReThrowException,
		/// any other exception goes to GenerateException, and both are tagged with the method name.
		/// </summary>
		public TextPos GetElseStatement()
		{
			try
			{
				return _manager.GetElseStatement();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetElseStatement", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetElseStatement", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetElseIfThenStatement()
		{
			try
			{
				return _manager.GetElseIfThenStatement();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetElseIfThenStatement", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetElseIfThenStatement", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetThenStatement()
		{
			try
			{
				return _manager.GetThenStatement();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetThenStatement", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetThenStatement", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetExpression()
		{
			try
			{
				return _manager.GetExpression();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetExpression", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetExpression", e);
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
			// TextPos.Empty is the fallback whenever the ExceptionHelp call returns rather than
			// throws.
			return TextPos.Empty;
		}
	}
}
