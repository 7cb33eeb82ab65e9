/*
 * Groups the StringBuilders into which handlers write the separate pieces of one recorded call's
 * generated code, so each piece can be built and emitted on its own. The pieces are global
 * declarations, parameter setup, the call and its log, and return values with their comments.
 */
using System.Text;

namespace EvnoVex
{
	/// <summary>
	/// A code fragment represents a unit of generated code
	/// </summary>
	public class CodeFragment
	{
		public StringBuilder _paramInit;
		public StringBuilder _paramRetVal;
		public StringBuilder _paramRetValComments;
		public StringBuilder _globals;
		public StringBuilder _functionCall;
		public StringBuilder _functionCallLog;
		public string _objectReturned;

		public CodeFragment()
		{
			this._paramInit = new StringBuilder(512);
			this._paramRetVal = new StringBuilder(512);
			this._paramRetValComments = new StringBuilder(512);
			this._globals = new StringBuilder(512);
			this._functionCall = new StringBuilder(512);
			this._functionCallLog  = new StringBuilder(512);
		}
		/// <summary>
		/// The size is the initial capacity of every builder, e.g. 1024 in CreateGridFiles;
		/// _objectReturned stays null in both constructors.
		/// </summary>
		public CodeFragment(int size)
		{
			this._paramInit = new StringBuilder(size);
			this._paramRetVal = new StringBuilder(size);
			this._paramRetValComments = new StringBuilder(size);
			this._globals = new StringBuilder(size);
			this._functionCall = new StringBuilder(size);
			this._functionCallLog  = new StringBuilder(size);
		}
	}
}
