using System;
using System.IO;
using System.Reflection;
using EvnoVex;

namespace Example
{
	/// <summary>
	/// A recorded class: each method begins with what the host's profiler injects, the trace call
	/// and the prologue that hands the call to GenericHook.
	/// </summary>
	public class Calculator
	{
		private string _label;

		public Calculator(string label)
		{
			CTracerHook.HookTrace(this, MethodBase.GetCurrentMethod().MethodHandle);
			if (CHook.IsEnabled())
			{
				CHookInfo info = new CHookInfo();
				info.Init(MethodBase.GetCurrentMethod().MethodHandle, this, 1);
				info.AddArg(label, 0);
				CHook.GenericHook(info);
				return;
			}
			_label = label;
		}

		public int Add(int a, int b)
		{
			CTracerHook.HookTrace(this, MethodBase.GetCurrentMethod().MethodHandle);
			if (CHook.IsEnabled())
			{
				CHookInfo info = new CHookInfo();
				info.Init(MethodBase.GetCurrentMethod().MethodHandle, this, 2);
				info.AddArg(a, 0);
				info.AddArg(b, 1);
				return (int)CHook.GenericHook(info);
			}
			return a + b;
		}

		public string Label
		{
			get
			{
				CTracerHook.HookTrace(this, MethodBase.GetCurrentMethod().MethodHandle);
				if (CHook.IsEnabled())
				{
					CHookInfo info = new CHookInfo();
					info.Init(MethodBase.GetCurrentMethod().MethodHandle, this, 0);
					return (string)CHook.GenericHook(info);
				}
				return _label;
			}
		}
	}

	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: mono Example.exe <script folder>");
				return 2;
			}
			string scriptFolder = Path.GetFullPath(args[0]) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(scriptFolder);
			Environment.SetEnvironmentVariable("REC_SCRIPT_PATH", scriptFolder);

			Calculator calculator = new Calculator("sum");
			int sum = calculator.Add(2, 3);
			Console.WriteLine("{0} = {1}", calculator.Label, sum);
			Console.WriteLine(File.ReadAllText(scriptFolder + "Script.vb"));
			return 0;
		}
	}
}
