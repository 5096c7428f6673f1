using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{

/// <summary>
/// Static class that is used to read the cfg for the 
/// property to open a choice dialog box at start.
/// </summary>
internal static class WarnAtStartProperties
{
	//-----<< constants >>-----

	private const string THIS = "Dcl.Rapid.WarnAtStartProperties";

	//-----<< static properties >>-----

	/// <summary>
	/// Returns true if warning at start is enabled.
	/// </summary>
	internal static bool WarnAtStart
	{
		// Reads the configuration once, on the first access to either property.
		get
		{
			try
			{
				// Not locked; two threads reading at the same time may both call ReadCfg.
				if (!_bCfgRead)
					ReadCfg();
				return(_bWarnAtStart);
				}
			catch (Exception e)
			{ExceptionHelp.TraceUnhandledSystemExceptions(THIS, "WarnAtStart", e, " false is returned by default! ");}
			return false;
		}
	} // internal static bool WarnAtStart

	/// <summary>
	/// Returns true if the cursor to program pointer difference warning is enabled.
	/// </summary>
	internal static bool ButtonCursorVisible
	{
		get
		{
			try
			{
				if (!_bCfgRead)
					ReadCfg();
				return(_bBtnCursorVisible);
				}
			catch (Exception e)
			{ExceptionHelp.TraceUnhandledSystemExceptions(THIS, "ButtonCursorVisible", e, " false is returned by default! ");}
			return false;
		}
	} //  internal static bool ButtonCursorVisible

	//-----<< private/static methods >>-----

	/// <summary>
	/// Reads the cfg.
	/// </summary>
	private static void ReadCfg()
	{
		try
		{
			using (DRAVEVIO.Robotics.Dcl.Cfg.Cfg cfgTemp = new DRAVEVIO.Robotics.Dcl.Cfg.Cfg())
			{
				// ReadData fills sRes by ref; only the exact string "1" turns a setting on.
				string sRes = string.Empty;
				cfgTemp.ReadData(
					string.Concat(DclBase.ControllerUrl, @"/CONFIG/MMC/WARN_AT_START/WarningAtStart/cursor_pp_diff_warning"),
					ref sRes);
				// The cursor_pp_diff_warning key sets WarnAtStart.
				if(sRes == "1")
					_bWarnAtStart = true;
				// The button key is read only when the warning is enabled, so ButtonCursorVisible
				// is never true without WarnAtStart.
				if (_bWarnAtStart)
				{
					sRes = string.Empty;
					cfgTemp.ReadData(
						string.Concat(DclBase.ControllerUrl, @"/CONFIG/MMC/WARN_AT_START/WarningAtStart/show_pp_to_cursor_button"),
						ref sRes);
					if(sRes == "1")
						_bBtnCursorVisible = true;
				}
			} // using
			}
		catch (GeneralException ge)
		{ExceptionHelp.ReThrowException(THIS, "ReadCfg", ge);}
		catch (Exception e)
		{ExceptionHelp.GenerateException(THIS, "ReadCfg", e);}
		finally
		{_bCfgRead = true;}
	} // private static void ReadCfg()

	//-----<< private/static fields >>-----

	private static bool _bWarnAtStart;
	private static bool _bBtnCursorVisible;
	private static bool _bCfgRead;
}

/// <summary>
/// Carries start readiness and the button setting; ReadyToExecute can be changed later, but the
/// button flag is fixed at construction.
/// </summary>
public class StartMessage
{
	public bool ReadyToExecute { get { return _bReadyToExecute; } set { _bReadyToExecute = value; } }

	public bool ButtonCursorVisible { get { return _bBtnCursorVisible; } }

	public StartMessage(bool bReadyToExecute, bool bBtnCursVisible)
	{
		_bReadyToExecute = bReadyToExecute;
		_bBtnCursorVisible = bBtnCursVisible;
	}

	//-----<< private/protected fields >>-----
	
	private bool _bBtnCursorVisible;
	private bool _bReadyToExecute;
}

}
