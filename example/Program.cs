/*
 * Runs a small recorded session from start to finish. Main points REC_SCRIPT_PATH at the given
 * folder before the first hooked call. It then drives a Calculator construction, a call, a
 * property read and a call with a serializable argument, prints the Script.vb that the recorder
 * wrote, and lists the events from whichever trace files exist. Last, it copies the host's replay
 * step: it moves the saved objects under vuser/Data and loads back each object that a script line
 * names.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using EvnoVex;
using LoadRunner.DotNet;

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
			// With hooking on, the prologue returns right after GenericHook, so the assignment
			// below runs only on the unhooked path. A constructor has no result, so GenericHook's
			// return value is dropped.
			if (CHook.IsEnabled())
			{
				CHookInfo info = new CHookInfo();
				// The last Init argument is the argument count. Here it is 1, matching the single
				// AddArg into slot 0, just as Recording.Hook passes args.Length.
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
				// GenericHook returns object, so the result is unboxed to int, and the caller gets
				// that value without a + b being computed here.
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
					// A getter has no arguments, so Init gets a count of 0 and no AddArg follows.
					info.Init(MethodBase.GetCurrentMethod().MethodHandle, this, 0);
					return (string)CHook.GenericHook(info);
				}
				return _label;
			}
		}

		public void Remember(Note note)
		{
			CTracerHook.HookTrace(this, MethodBase.GetCurrentMethod().MethodHandle);
			if (CHook.IsEnabled())
			{
				CHookInfo info = new CHookInfo();
				info.Init(MethodBase.GetCurrentMethod().MethodHandle, this, 1);
				info.AddArg(note, 0);
				CHook.GenericHook(info);
				return;
			}
			_label = note.Text;
		}
	}

	/// <summary>
	/// Marked serializable, so a Note passed to a hooked call can be saved during recording and
	/// read back by Utils.GetSerializedObject in the replay step below.
	/// </summary>
	[Serializable]
	public class Note
	{
		public string Text;
		public int Count;

		public override string ToString()
		{
			return Text + " (" + Count + ")";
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
			// The trailing separator matters because every later path is built by plain
			// concatenation, such as scriptFolder + "Script.vb".
			string scriptFolder = Path.GetFullPath(args[0]) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(scriptFolder);
			// Set before the first hooked call, so the recorder writes its script and files into
			// this folder.
			Environment.SetEnvironmentVariable("REC_SCRIPT_PATH", scriptFolder);

			Calculator calculator = new Calculator("sum");
			int sum = calculator.Add(2, 3);
			Console.WriteLine("{0} = {1}", calculator.Label, sum);
			Note note = new Note();
			note.Text = "remembered";
			note.Count = sum;
			calculator.Remember(note);
			// File.ReadAllText throws FileNotFoundException if the hooked calls above left no
			// Script.vb.
			string script = File.ReadAllText(scriptFolder + "Script.vb");
			Console.WriteLine(script);

			// With tracing on (LogLevel bit 0x40), the trace files read back into events.
			foreach (string file in new string[] { TraceFileMgr.LGD_FILE, TraceFileMgr.FLW_FILE })
			{
				if (File.Exists(scriptFolder + file))
				{
					TracerReader reader = new TracerReader(scriptFolder + file);
					// GetNextEvent returns null at the end of the file, which ends the loop.
					for (ITrcEvent trcEvent = reader.GetNextEvent(); trcEvent != null; trcEvent = reader.GetNextEvent())
					{
						Console.WriteLine("{0}: {1}", file, trcEvent.GetType().Name);
					}
				}
			}

			// The host's replay step: the saved objects move into the vuser's Data folder, and the
			// script's line loads each back from there.
			string vuserFolder = scriptFolder + "vuser";
			string dataFolder = vuserFolder + "/Data/SerializedObjects";
			if (Directory.Exists(dataFolder))
			{
				// An earlier copy is removed first because Directory.Move fails when the
				// destination already exists.
				Directory.Delete(dataFolder, true);
			}
			Directory.CreateDirectory(vuserFolder + "/Data");
			// This throws if recording wrote no SerializedObjects folder.
			Directory.Move(scriptFolder + "SerializedObjects", dataFolder);
			// Loads resolve the file under the current directory, as ReplayTests.Replay also
			// shows, so the vuser folder must be current before the loop.
			Directory.SetCurrentDirectory(vuserFolder);
			// The group captures the quoted file name in each GetSerializedObject("...") line, so
			// a line naming Note_1.bin gives Groups[1] = Note_1.bin.
			foreach (Match load in Regex.Matches(script, @"Utils\.GetSerializedObject\(""([^""]+)""\)"))
			{
				Console.WriteLine("Loaded back from {0}: {1}", load.Groups[1].Value, Utils.GetSerializedObject(load.Groups[1].Value));
			}
			return 0;
		}
	}
}
