/*
 * Wraps an ObjectChildrenManager built from the given type, children and module info, and exposes
 * the step, to and for expressions, statements, end and name of a for statement as TextPos values.
 * The constructor must create the manager before any getter is useful. Each getter forwards one
 * call to the manager and passes failures to ExceptionHelp, tagged with the method name.
 */
using System;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	public class ObjectChildrenForStatement : ObjectChildrenBase
	{
		/// <summary>
		/// Stays null if building the manager fails and the ExceptionHelp call returns instead of
		/// throwing. A getter called after that fails on the null reference, and its general catch
		/// reports it.
		/// </summary>
		ObjectChildrenManager _manager = null;

		public ObjectChildrenForStatement(ObjectType type, ModuleInfo info, object children)
			: base(type, info)
		{
			// GeneralException is caught before Exception so these errors reach ReThrowException.
			// Any other exception goes to GenerateException, with the class name as context.
			try
			{
				_manager = new ObjectChildrenManager(type, children, info);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ObjectChildrenForStatement", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ObjectChildrenForStatement", e);
			}
		}

		public TextPos GetStepExpression()
		{
			try
			{
				return _manager.GetStepExpression();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetStepExpression", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetStepExpression", e);
			}
			// Reached only when the ExceptionHelp call in a catch returns without throwing. The
			// caller then gets TextPos.Empty instead of a position.
			return TextPos.Empty;
		}

		public TextPos GetToExpression()
		{
			try
			{
				return _manager.GetToExpression();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetToExpression", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetToExpression", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetForExpression()
		{
			try
			{
				return _manager.GetForExpression();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetForExpression", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetForExpression", e);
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
			return TextPos.Empty;
		}
	}
}
