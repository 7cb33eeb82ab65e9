using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using EvnoVex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvnoVex.Tests
{
	/// <summary>
	/// Sets the recorder's settings before its first use in this process, joins a hooked method
	/// to GenericHook as the host's prologue does, and reads what a call adds to a recorded file.
	/// </summary>
	public static class Recording
	{
		public static readonly string Folder;

		static Recording()
		{
			Folder = (string)AppDomain.CurrentDomain.GetData("REC_SCRIPT_PATH");
			if (Folder == null)
			{
				Folder = Path.Combine(Path.GetTempPath(), "evnovex-" + Guid.NewGuid().ToString("N")) + "/";
				Directory.CreateDirectory(Folder);
				Environment.SetEnvironmentVariable("REC_SCRIPT_PATH", Folder);
				Environment.SetEnvironmentVariable("LogLevel", "97");
				Environment.SetEnvironmentVariable("SerializationFormat", null);
				Environment.SetEnvironmentVariable("REC_EXCLUDE", "EvnoVex.Tests.Hooked::Excluded");
				Environment.SetEnvironmentVariable("REC_STACK_INCLUDE", "EvnoVex.Tests.Hooked::StackFiltered=IncludingCaller");
			}
		}

		/// <summary>
		/// The prologue that the host injects: the call's arguments go to GenericHook, and what the
		/// original wrote to its ref and out arguments is copied back into args.
		/// </summary>
		public static object Hook(MethodBase method, object self, params object[] args)
		{
			CTracerHook.HookTrace(self, method.MethodHandle);
			CHookInfo info = new CHookInfo();
			info.Init(method.MethodHandle, self, args.Length);
			for (int i = 0; i < args.Length; i++)
			{
				info.AddArg(args[i], i);
			}
			object retVal = CHook.GenericHook(info);
			Array.Copy(info._args, args, args.Length);
			return retVal;
		}

		/// <summary>
		/// What the action adds to a file in the script folder.
		/// </summary>
		public static string Added(string file, Action action)
		{
			string path = Folder + file;
			long before = File.Exists(path) ? new FileInfo(path).Length : 0;
			action();
			using (FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
			{
				stream.Seek(before, SeekOrigin.Begin);
				return new StreamReader(stream).ReadToEnd();
			}
		}

		public static string Script(Action action)
		{
			return Added("Script.vb", action);
		}

		/// <summary>
		/// Asserts that the text holds each pattern, where '#' stands for a number.
		/// </summary>
		public static void Expect(string text, params string[] patterns)
		{
			foreach (string pattern in patterns)
			{
				Assert.Matches(Regex.Escape(pattern).Replace("\\#", "\\d+"), text);
			}
		}

		/// <summary>
		/// Runs the action in a new application domain whose recorder reads one setting otherwise,
		/// in the same script folder, and gives what the action left as the domain's "result".
		/// </summary>
		public static string InDomain(string setting, string value, CrossAppDomainDelegate action)
		{
			string before = Environment.GetEnvironmentVariable(setting);
			AppDomain domain = AppDomain.CreateDomain(setting, null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				Environment.SetEnvironmentVariable(setting, value);
				domain.SetData("REC_SCRIPT_PATH", Folder);
				domain.DoCallBack(action);
				return (string)domain.GetData("result");
			}
			finally
			{
				Environment.SetEnvironmentVariable(setting, before);
				AppDomain.Unload(domain);
			}
		}
	}
}
