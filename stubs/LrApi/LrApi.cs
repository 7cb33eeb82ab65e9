// Stand-in for the replay host's COM API (LrApi/LrApiClass), which can't be had here.
// Only the two members that Utils calls: error_message writes to standard error, and
// eval_string replaces each {Name} whose value is set as an environment variable.
using System;
using System.Text.RegularExpressions;

namespace LoadRunner
{
	public interface LrApi
	{
		void error_message(string message);
		string eval_string(string text);
	}

	public class LrApiClass : LrApi
	{
		public void error_message(string message)
		{
			Console.Error.WriteLine(message);
		}

		public string eval_string(string text)
		{
			return Regex.Replace(text, @"\{(\w+)\}", delegate(Match m)
			{
				string value = Environment.GetEnvironmentVariable(m.Groups[1].Value);
				return value != null ? value : m.Value;
			});
		}
	}
}
