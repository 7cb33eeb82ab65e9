using System;
using System.Text;
using System.Runtime.InteropServices;

namespace EvnoVex
{
	public class StringHelper
	{
		public enum CharType
		{
			PRINTABLE,
			SPECIAL,
			NON_PRINTABLE
		};

		[DllImport("general_utils_wrapper.dll", CharSet=CharSet.Unicode)]
		private static extern int is_printable_wchar(char wchar); 

		public static CharType EscapeChar(char ch, out string escaped)
		{
			// Return value tells EscapeString whether the piece goes inside quotes (PRINTABLE) or
			// is concatenated as an expression (SPECIAL, NON_PRINTABLE).
			CharType ret = CharType.PRINTABLE;
			escaped = "";

			switch (ch) 
			{
				case '\r': // printable.
					escaped = "vbCr";
					ret = CharType.SPECIAL;
					break;

				case '\n': // printable.
					escaped = "vbLf";
					ret = CharType.SPECIAL;
					break; 

				case '\t': // printable.
					escaped = "vbTab";
					ret = CharType.SPECIAL;
					break; 

				case '"':
					// A quote inside a string literal is escaped by doubling it.
					escaped = "\"\"";
					ret = CharType.PRINTABLE;
					break; 

				default:
				{
					// the ansi/unicode set of printable characters cannot be used 
					// as this interval include non-printable chars (delete etc)
					if (is_printable_wchar(ch) == 1)
					{
						escaped = string.Format("{0}", ch);
						ret = CharType.PRINTABLE;
					}
					else
					{
						// escaping a non printable character
						uint unicodeval = System.Convert.ToUInt32(ch);
						// printable chars are all unicode chars that are not in categ : other, not assigned
						// such chars are displayed in VB with the (?) char and in fpt file with the ('' - empty char (or 6 chars in the preceding ansi/unicode chars...)
						// see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/vbtxt98/html/vafctchrw.asp
						// .NET string based on error:
						// ab\u000Fx  - "ab" + ChrW(Convert.ToInt32("&H000F", 16)) & "x"
						// fpt file: ab\000x OR ab\x0000x
						escaped = "ChrW(&H" + unicodeval.ToString("X") + ")";
						ret = CharType.NON_PRINTABLE;
					}
				}
				break;
			}
			return ret;
		}

		public static string EscapeString(string str, bool isComment)
		{
			return EscapeString(str,10,80,isComment);
		}
		public static string EscapeString(string str, int indent, int placeToCut, bool isComment)
		{
			// Empty input yields an empty quoted literal; a null string throws in the loop below.
			if (str == "") 
			{
				return "\"\"";
			}
            
			StringBuilder sb = new StringBuilder(str.Length);

			// indicators
			// first time only
			bool bFirstChar = true;
			// add "
			bool addQuote = false;
			// need to closs string and reopen a new one on 
			// the next line break
			bool breakLine = false;
			// add &
			bool concat = false;
			bool prevCharWasPrintable = true;

			int tmpPlaceToCut = 0;
			string indentStr = "";
			if (indent > 0) 
			{
				string indentFormat = string.Format("{{0,{0}}}", indent);
				indentStr = string.Format(indentFormat, "");
			}

			foreach (char ch in str)
			{
				string escaped;
				CharType charType = EscapeChar(ch, out escaped);

				// handle escape with printable char
				// for example (printable) \' is excaped to ' by EscapeChar()
				// and we don't need separate "" and & for such case
				if (charType == CharType.PRINTABLE)
				{
					// Opening quote only before the very first printable char; after a
					// non-printable run the quote comes from breakLine instead.
					addQuote = bFirstChar;
					// new : do not close string if after line break
					if (prevCharWasPrintable)
					{
						concat = false;
						breakLine = false;
					}
					else
					{
						concat = true;
						breakLine = true;
					}
				}
				else
				{
					if (prevCharWasPrintable)
					{
						// Leaving a quoted run needs a closing quote, then " & " before the
						// expression.
						addQuote = !bFirstChar;
					}
					else
					{
						addQuote = false;
					}
					breakLine = false;
					concat = !bFirstChar;
				}
				if (addQuote)
				{
					sb.Append('\"');
				}
				if (concat) 
				{
					sb.Append(" & ");
				}
				// optimize : as we insert one char at a time this will allow us to break as late as possible
				// but not just as we reach the boundary
				if ((sb.Length - tmpPlaceToCut) >= placeToCut)
				{
					if (prevCharWasPrintable && charType == CharType.PRINTABLE)
					{
						// Inside a quoted run the literal is closed and reopened on the next line
						// by breakLine.
						sb.Append("\" & _\n");
						breakLine = true;
					}
					else
					{
						sb.Append("_\n");
					}
                    
					tmpPlaceToCut = sb.Length;

					if (isComment) 
					{
						// In comment mode each continued line must start with ' to remain a
						// comment.
						sb.Append('\'');
					}
					sb.Append(indentStr);
				}
				if (breakLine)
				{
					sb.Append('\"');
				}
				sb.Append(escaped);

				prevCharWasPrintable = (charType == CharType.PRINTABLE);
				if (bFirstChar) 
				{
					bFirstChar = false;
				}
			}

			//close string
			if (prevCharWasPrintable) 
			{
				sb.Append("\"");
			}
			return sb.ToString();
		}
	}
}
