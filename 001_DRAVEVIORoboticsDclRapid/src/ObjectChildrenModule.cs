/*
 * Exposes the parts of a module as TextPos values: end, routine, data and type-definition lists,
 * four attribute positions, and name. The constructor builds a single ObjectChildrenManager from
 * the type, children and module info, and every getter forwards one call to it. Each call is
 * wrapped in the same two-level catch, so failures reach ExceptionHelp labelled with the member
 * that raised them.
 */
using System;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	public class ObjectChildrenModule : ObjectChildrenBase
	{
		/// <summary>
		/// Shared by all nine getters. It is set only by the constructor, so a failed construction
		/// leaves every getter without a manager.
		/// </summary>
		ObjectChildrenManager _manager = null;

		public ObjectChildrenModule(ObjectType type, ModuleInfo info, object children)
			: base(type, info)
		{
			// Manager construction is the only work done here. Its errors are split between
			// ReThrowException for GeneralException and GenerateException for anything else, both
			// labelled with the class name.
			try
			{
				_manager = new ObjectChildrenManager(type, children, info);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ObjectChildrenModule", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ObjectChildrenModule", e);
			}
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
			// Only reached after a caught exception when the ExceptionHelp call returns normally.
			// The result is then TextPos.Empty rather than a real position.
			return TextPos.Empty;
		}

		public TextPos GetRoutineDeclarationList()
		{
			try
			{
				return _manager.GetRoutineDeclarationList();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetRoutineDeclarationList", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetRoutineDeclarationList", e);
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

		public TextPos GetTypeDefinitionList()
		{
			try
			{
				return _manager.GetTypeDefinitionList();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetTypeDefinitionList", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetTypeDefinitionList", e);
			}
			return TextPos.Empty;
		}

		/// <summary>
		/// The read-only, view-only, no-step-in and system-module getters each return the position
		/// the manager reports for that attribute. A result equal to TextPos.Empty can come from
		/// either the manager or the catch fallback, so that value alone doesn't show which one
		/// produced it.
		/// </summary>
		public TextPos GetReadOnlyAttribute()
		{
			try
			{
				return _manager.GetReadOnlyAttribute();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetReadOnlyAttribute", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetReadOnlyAttribute", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetViewOnlyAttribute()
		{
			try
			{
				return _manager.GetViewOnlyAttribute();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetViewOnlyAttribute", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetViewOnlyAttribute", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetNoStepInAttribute()
		{
			try
			{
				return _manager.GetNoStepInAttribute();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetNoStepInAttribute", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetNoStepInAttribute", e);
			}
			return TextPos.Empty;
		}

		public TextPos GetSystemModuleAttribute()
		{
			try
			{
				return _manager.GetSystemModuleAttribute();
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetSystemModuleAttribute", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetSystemModuleAttribute", e);
			}
			return TextPos.Empty;
		}

		/// <summary>
		/// GetName follows the same forwarding pattern. The label passed to ExceptionHelp matches
		/// the method name, so reports identify this accessor.
		/// </summary>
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
