/*
 * Exposes the parts of a test statement (case statement list, statements, tested expression and
 * end) as TextPos values. One ObjectChildrenManager is built in the constructor and each getter
 * forwards to it. GeneralException and other exceptions are sent to separate ExceptionHelp calls.
 */
using System;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	public class ObjectChildrenTestStatement : ObjectChildrenBase
	{
		ObjectChildrenManager _manager = null;

		public ObjectChildrenTestStatement(ObjectType type, ModuleInfo info, object children)
			: base(type, info)
		{
			try
			{
				// If this throws and the ExceptionHelp call returns, _manager stays null. The
				// later getter calls then fail into their general catch.
				_manager = new ObjectChildrenManager(type, children, info);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ObjectChildrenTestStatement", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ObjectChildrenTestStatement", e);
			}
		}

		public TextPos GetCaseStatementList()
		{
			try
			{
				return _manager.GetCaseStatementList();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetCaseStatementList", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetCaseStatementList", e);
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
			// Like every getter here, GetEnd returns TextPos.Empty only after a caught exception
			// that ExceptionHelp did not rethrow.
			return TextPos.Empty;
		}
	}
}
