using System;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// A class which provides some useful higher level functions for string operations
	/// </summary>
	/// <remarks>None</remarks>
	internal static class StringOperations
	{
		#region Constants, static and member variables
		private const string _FILE_NAME = "Common.cs";

		static private Regex _rgxIndent;

		static StringOperations()
		{
			// This matches the first non-whitespace character, and its index is the length of the
			// indent.
			_rgxIndent = new Regex(@"\S", RegexOptions.Compiled);

		}
		#endregion

		#region Public methods

		/// <summary>
		/// Gets the 'indent' part of a string. The indent is the white
		/// space characters before the first non-white space character in a string
		/// </summary>
		/// <param name="text">The string to get the the 'indent' from.</param>
		/// <returns>The 'indent' part of the string</returns>
		static public string GetIndent(this string text)
		{
			string indent = string.Empty;
			try
			{
				Match matchExp = _rgxIndent.Match(text);

				// When there is no non-whitespace character, the failed Match has Index 0, so an
				// all-blank line gives an empty indent rather than the whole line. For example,
				// "\t  MoveL p1;" gives "\t  ". A null text throws, and the exception is rethrown.
				indent = text.Substring(0, matchExp.Index);
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(_FILE_NAME, MethodInfo.GetCurrentMethod().Name, e);
			}
			return indent;
		}

		/// <summary>
		/// Gets the number of EOLs in a string
		/// </summary>
		/// <param name="text">String to get number of EOLs for.</param>
		/// <returns>The number of EOLs in the string</returns>
		static public int GetNoEOLs(this string text)
		{
			int noEOLs = 0;
			try
			{
				int eolIdx = -1;
				// Only '\n' is counted, so "\r\n" counts once and a lone '\r' is not counted. For
				// example, "a\nb\n" gives 2.
				while ((eolIdx = text.IndexOf('\n', eolIdx + 1)) != -1)
				{
					noEOLs++;
				}
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(_FILE_NAME, MethodInfo.GetCurrentMethod().Name, e);
			}
			return noEOLs;
		}

		/// <summary>
		/// Gets the negative no of chars after the last EOL.
		/// </summary>
		/// <param name="text">string to find nu of chars after last EOL in.</param>
		/// <returns>The negative no of chars after the last EOL.</returns>
		static public int NoOfCharsAfterLastEOL(string text)
		{
			int noCharsFromEnd = 0;
			try
			{
				int lastEOLIdx = text.LastIndexOf('\n');
				if (lastEOLIdx != -1)
				{
					// The result is zero or negative, the offset back from the end of the text.
					// For example, "ab\ncd" has its last EOL at 2, giving 2+1-5 = -2. With no '\n'
					// the result stays 0, not minus the length.
					noCharsFromEnd = lastEOLIdx + 1 - text.Length;
				}
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(_FILE_NAME, MethodInfo.GetCurrentMethod().Name, e);
			}
			return noCharsFromEnd;
		}
		#endregion
	}
}
