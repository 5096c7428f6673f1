using System;
using System.Collections;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
/// <summary>
/// Info about text, and the position of it.
/// </summary>
public class TextInfo
{
	public TextPos Position { get { return _pos; } set { _pos = value; } } //public TextPos Position

	public string Text { get { return _text; } set { _text = value; } } //public string Text

	/// <summary>
	/// Position is stored as given, not copied, so later changes to the TextPos object are seen
	/// here.
	/// </summary>
	public TextInfo(string text, TextPos position)
	{
		_pos = position;
		_text = text;
	} // TextInfo constructor

	//-----<< private/protected fields >>-----

	private TextPos _pos;
	private string _text;

} // class TextInfo

/// <summary>
/// A collection of TextInfo object.
/// </summary>
public class TextCollection : ArrayList
{
	/// <summary>
	/// Indexer property
	/// </summary>
	public new TextInfo this[int index]
	{
		get
		{
			try
			{
				// A non-TextInfo element or a bad index goes to the exception helper; null is
				// returned only if the helper returns.
				return((TextInfo)base[index]);
				}
			catch (Exception e)
			{ExceptionHelp.GenerateException(this, "get_TextInfo", e);}
			return null;
		}
		set
		{
			try
			{
				base[index] = value;
				}
			catch (Exception e)
			{ExceptionHelp.GenerateException(this, "set_TextInfo", e);}
		}
	} // public new TextInfo this

	/// <summary>
	/// Default constructor
	/// </summary>
	public TextCollection()
	{} // default TextCollection constructor

	/// <summary>
	/// This method adds a specified TextInfo object to the collection.
	/// </summary>
	/// <param name="textInfo">The specified TextInfo object.</param>
	/// <returns></returns>
	public int Add(TextInfo textInfo)
	{
		try
		{
			return(base.Add(textInfo));
			}
		catch (Exception e)
		{ExceptionHelp.GenerateException(this, "Add", e);}
		// -1 means the add failed.
		return -1;
	} // public int Add(TextInfo textInfo)
} // class TextCollection

/// <summary>
/// Holds url and location data for a given code element.
/// </summary>
public class TextPos
{
	private ModuleInfo _moduleInfo;
	private int _startRow;
	private int _startColumn;
	private int _endRow;
	private int _endColumn;
	public ModuleInfo ModuleInfo { get { return _moduleInfo; } }
	public int StartRow { get { return _startRow; } set { _startRow = value; } }
	public int StartColumn { get { return _startColumn; } set { _startColumn = value; } }
	public int EndRow { get { return _endRow; } set { _endRow = value; } }
	public int EndColumn { get { return _endColumn; } set { _endColumn = value; } }

	/// <summary>
	/// Every field stays zero and ModuleInfo stays null; this is the state of TextPos.Empty.
	/// </summary>
	public TextPos()
	{
	}//default constructor

	public TextPos(int StartRow, int StartColumn, int EndRow, int EndColumn)
	{
		try
		{
			Init(StartRow, StartColumn, EndRow, EndColumn);
			}
		catch( Exception e )
		{
			ExceptionHelp.GenerateException(this, "TextPos", e);
		}
	} // constructor - startRow, startco,endRow, endCol

	public TextPos(ModuleInfo moduleInfo, int StartRow, int StartColumn, int EndRow, int EndColumn)
	{
		try
		{
			// Keeps a copy of the module info, so later changes to the caller's object do not
			// affect this position.
			_moduleInfo = new ModuleInfo(moduleInfo);
			Init(StartRow, StartColumn, EndRow, EndColumn);
			}
		catch( Exception e )
		{
			ExceptionHelp.GenerateException(this, "TextPos", e);
		}
	}


	/// <summary>
	/// An end of -1 means open-ended and turns off the matching check. The +1 margin lets the end
	/// fall one before the start, so start 5 with end 4 is allowed, but start 6 with end 4 throws.
	/// Fields are assigned before the checks, so they hold the rejected values when an exception is
	/// thrown.
	/// </summary>
	public void Init(int StartRow, int StartColumn, int EndRow, int EndColumn)
	{
		_startRow = StartRow;
		_startColumn = StartColumn;
		_endRow = EndRow;
		_endColumn = EndColumn;

		if(_startRow > _endRow + 1 && _endRow != -1)
			throw(new ArgumentOutOfRangeException("EndRow cannot be less than StartRow"));

		if(_startRow == _endRow && _startColumn > _endColumn + 1 && _endColumn != -1)
			throw(new ArgumentOutOfRangeException("EndColumn cannot be less than StartColumn"));

	}

	/// <summary>
	/// Shared and mutable instance; it is compared by Equals in PrecedingExtension, so its setters
	/// must never be used.
	/// </summary>
	public static TextPos Empty = new TextPos();

	/// <summary>
	/// Two positions with no module info are equal whatever their rows and columns. When both have
	/// module info, the module URL and all four coordinates must match.
	/// </summary>
	public override bool Equals(object obj) {
	  TextPos other=obj as TextPos;
	  if (other == null)
		return false;

	  return
		(
		  ((other.ModuleInfo==null) && (this.ModuleInfo==null)) ||
		  (
		       (other.ModuleInfo!=null)
			&& (this.ModuleInfo!=null)
			&& ( other.ModuleInfo.Url == this.ModuleInfo.Url )
			&& ( other.StartRow == StartRow )
			&& ( other.StartColumn == StartColumn )
			&& ( other.EndRow == EndRow )
			&& ( other.EndColumn == EndColumn )
		  )
		);
	}//Equals

	/// <summary>
	/// GetHashCode is the reference hash, so positions that are equal by Equals can still hash
	/// differently.
	/// </summary>
	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	/// <summary>
	/// True when this range lies inside tp on rows and, if bCheckColumns is set, also inside it on
	/// columns. The start and end columns are compared on their own, apart from rows.
	/// </summary>
	public bool IsInExtension(TextPos tp, bool bCheckColumns)
	{
		try
		{
			if (tp == null)
				throw(new ArgumentNullException(" tp is null! "));
		if( (StartRow >= tp.StartRow) &&
		    (EndRow <= tp.EndRow) )//if in range on rows
		{
		    if(bCheckColumns)
		    {
			if( (StartColumn >= tp.StartColumn) &&
			    (EndColumn <= tp.EndColumn) )//if also in range on columns
			    return(true);
			}
		    else
			return(true);
		}// if in range on rows
	    }
	    catch(Exception e)
	    {ExceptionHelp.ReThrowException(this, "IsInExtension", e);}
	    return(false);
	}

	public static TextPos PrecedingExtension(TextPos startExt, params TextPos[] extensions)
	{
		TextPos res = startExt;
		try
		{
			if (startExt == null)
				throw(new ArgumentNullException(" startExp is null! "));
			// == here is reference equality, so only the shared Empty instance itself is rejected.
			if (startExt == Empty)
				throw(new ArgumentException(" startExp may not be empty! "));
			if (extensions == null)
				return(res);
			if (extensions.Length < 1)
				return(res);
			foreach (TextPos tp in extensions)
			{
				// Keeps the extension that ends nearest before startExt begins. The second
				// condition lets the first candidate replace res while res still holds startExt.
				// If nothing ends before startExt, startExt is returned.
				if (tp != Empty)
				{
					if (tp.EndRow < startExt.StartRow)
					{
						if(tp.EndRow > res.EndRow || res.EndRow == startExt.EndRow)
							res = tp;
					}
				}
			}
		}
		catch (GeneralException ge)
		{ExceptionHelp.ReThrowException("TextPos", "PrecedingExtension", ge);}
		catch (Exception e)
		{ExceptionHelp.GenerateException("TextPos", "PrecedingExtension", e);}
		return(res);
	}
}// class TextPos


	/// <summary>
	/// Is a strong typed collection of TextPos objects.
	/// </summary>
	public class PositionCollection : System.Collections.Generic.List < TextPos >
	{
		/// <summary>
		/// Gets or sets the TextPos at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>
		/// The TextPos at the specified index.
		/// </returns>
		public new TextPos this[int index]
		{
			get
			{
				try
				{
					// A bad index goes to the exception helper; null is returned only if the
					// helper returns.
					return(base[index]);
					}
				catch (Exception e)
				{ExceptionHelp.GenerateException(this, "get_TextPos", e);}
				return null;
			}
			set
			{
				try
				{
					base[index] = value;
					}
				catch (Exception e)
				{ExceptionHelp.GenerateException(this, "set_TextPos", e);}
			}

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PositionCollection"/> class.
		/// </summary>
		public PositionCollection() 
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PositionCollection"/> class.
		/// </summary>
		/// <param name="capacity">The initial capacity.</param>
		public PositionCollection(int capacity) : base(capacity)
		{
		}
	}
}
