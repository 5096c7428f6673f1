using System;


namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// Pairs a copier's own ID with the time of its latest copy, so a later copy by the same copier
	/// makes an older CopyID stop matching.
	/// </summary>
	internal class CopyID
	{
		public object ID;
		public string LatestCopyTime = String.Empty;

		public CopyID(object id, string copyTime)
		{
			ID = id;
			LatestCopyTime = copyTime;
		}
	}

	/// <summary>
	/// Used to copy blocks of text from one module to another, and also
	/// within a module.
	/// </summary>
	public static class CopyPasteManager
	{
		private const string THIS = "Dcl.Rapid.CopyPasteManager";
		/// <summary>
		/// Only one copy is tracked at a time; any new Copy replaces it, and any failure in this
		/// class sets it back to null.
		/// </summary>
		private static CopyID _latestCopy;

		/// <summary>
		/// Copies a block of text from one module into the buffer.
		/// </summary>
		/// <param name="module">Contains the source code and is the text to be copied from.</param>
		/// <param name="range">Specifies the text to be copied.</param>
		/// <param name="copierID">ID of copier. Get this when copying and uste it when pasting.</param>
		/// <returns>CopyID to be used when pasting.</returns>
		static public object Copy(Module module, TextPos range, object copierID)
		{
			try 
			{
				if (copierID == null)
				{
					throw new ArgumentNullException(" copierID cannot be null! "); 
				}
				module.CopyToBuffer(range);
				// The timestamp is local time as round-trip text with fractions of a second, so two
				// copies by the same copier in the same second still produce different CopyIDs.
				_latestCopy = new CopyID(copierID, DateTime.Now.ToString("o"));
			}
			catch (GeneralException gex) 
			{
				ResetBuffer();
				ExceptionHelp.ReThrowException(THIS, "Copy", gex);
			}
			catch (Exception ex) 
			{
				ResetBuffer();
				ExceptionHelp.GenerateException(THIS, "Copy", ex);
			}
			// After a caught failure this returns null unless the exception helpers throw, so
			// callers must handle a null CopyID.
			return _latestCopy;
		}

		/// <summary>
		/// Paste the content of the buffer into a module.
		/// </summary>
		/// <param name="module">Where content will be pasted.</param>
		/// <param name="pastePos">Position to paste at.</param>
		/// <param name="replMode">Specify a replace mode.</param>
		/// <param name="queryMode">Specify a query mode.</param>
		/// <param name="ID">Sould be that one received when coping.</param>
		static public void Paste(Module module, TextPos pastePos, ReplaceMode replMode,	QueryMode queryMode, object ID) 
		{
			try 
			{
				if (_latestCopy == null)
				{
					throw new InvalidOperationException(" Nothing has been copied to the buffer! "); 
				}

				if (!IsMyCopyInTheBuffer(ID))
				{
					throw new InvalidOperationException(" Not ID's copy in the buffer! "); 
				}

				module.PasteFromBuffer(pastePos, replMode, queryMode);
			}
			catch (GeneralException gex) 
			{
				// These two HResults leave the buffer in place so the same copy can be pasted
				// again; every other failure clears it.
				if (gex.HResult != -1073442815 &&
					gex.HResult != -1073442805)
				{
					ResetBuffer();
				}
				ExceptionHelp.ReThrowException(THIS, "PasteFromBuffer", gex);
			}
			catch (Exception ex) 
			{
				ResetBuffer();
				ExceptionHelp.GenerateException(THIS, "PasteFromBuffer", ex);
			}
		}

		/// <summary>
		/// Determines if a copy is is in the buffer, and if it's ID's.
		/// </summary>
		/// <param name="ID">Should be that one received when coping.</param>
		/// <returns>True if the no other copy was made since the copy. False if not.</returns>
		static public bool IsMyCopyInTheBuffer(object ID)
		{
			try 
			{
				if (ID == null)
				{
					throw new ArgumentNullException(" Argument ID may not be null! ");
				}

				// Only the object returned by Copy is accepted here, not the raw copier ID passed
				// to Copy.
				if (!(ID is CopyID))
				{
					throw new ArgumentException(" Argument ID is of wrong type! ");
				}

				CopyID copyID = ID as CopyID;
				// Both the copier and the copy time must match, so an ID from an earlier copy is
				// rejected even for the same copier.
				return (_latestCopy != null && _latestCopy.ID.Equals(copyID.ID) && _latestCopy.LatestCopyTime == copyID.LatestCopyTime);
			}
			catch (GeneralException gex) 
			{
				ResetBuffer();
				ExceptionHelp.ReThrowException(THIS, "IsMyCopyInTheBuffer", gex);
			}
			catch (Exception ex) 
			{
				ResetBuffer();
				ExceptionHelp.GenerateException(THIS, "IsMyCopyInTheBuffer", ex);
			}
			// Reached only when an exception was handled; a bad ID also clears the buffer for
			// everyone.
			return false;
		}

		static private void ResetBuffer()
		{
			_latestCopy = null;
		}
	}
} //namespace DRAVEVIO.Robotics.Dcl.Rapid
