/*
 * Checks the trace files written when tracing is on. Each event type's line must parse back
 * through EventFactory into the same type and text. A traced call must appear in the flow file
 * with IDs that match the legend's class and method entries. Tracing off must add no lines.
 * TracerReader must return unknown events, throw on malformed lines and then return null.
 * ReadEvents, LineCount and Find collect the events a test added and pick the matching one.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using EvnoVex;
using Xunit;

namespace EvnoVex.Tests
{
	public class TraceTests
	{
		[Fact]
		public void EachEventReadsBackFromTheLineThatItWrites()
		{
			// There is one event of each kind. Some strings contain commas and semicolons, and one
			// value exceeds int range, to check that these survive a write and a read.
			ITrcEvent[] events = {
				new TrcEventInMtd(11, 2, 3),
				new TrcEventEnterMtd(12, 4, 5, 6),
				new TrcEventLeaveMtd(13, 7, 8, 9),
				new TrcEventMtdRecorded(14, 10, 11, 5000000000L),
				new TrcEventInstanceName(15, 12, 13, "Calc_1", 7),
				new TrcEventInstanceCtor(16, 14, 15, 8, "a,b;c"),
				new TrcEventException(17, 9, "INVOKE", "failed, at x; y"),
				new TrcEventClassInfo(18, 16, "Ns.Calc", 1048577),
				new TrcEventMtdInfo(19, 16, 17, "Add", 134, "Int32 Add(System.String, Int32, Double)")
			};
			foreach (ITrcEvent written in events)
			{
				string line = written.ToString();
				// The written line ends with a newline, and GetEvent is given the line without it,
				// as a reader passes one line.
				ITrcEvent read = EventFactory.GetEvent(line.TrimEnd('\n'));
				Assert.IsType(written.GetType(), read);
				Assert.Equal(line, read.ToString());
			}
		}

		/// <summary>
		/// The events that TracerReader reads from a trace file, from the given line on.
		/// </summary>
		private static ArrayList ReadEvents(string file, int fromLine)
		{
			ArrayList events = new ArrayList();
			TracerReader reader = new TracerReader(Recording.Folder + file);
			for (ITrcEvent trcEvent = reader.GetNextEvent(); trcEvent != null; trcEvent = reader.GetNextEvent())
			{
				// CurrentLineNum is compared with fromLine, so a caller passing LineCount from
				// before the test keeps only the events that the test appended.
				if (reader.CurrentLineNum > fromLine)
				{
					events.Add(trcEvent);
				}
			}
			return events;
		}

		private static int LineCount(string file)
		{
			return File.Exists(Recording.Folder + file) ? File.ReadAllLines(Recording.Folder + file).Length : 0;
		}

		/// <summary>
		/// The last of the events that match; another application domain may have written the
		/// same legend entries again.
		/// </summary>
		private static T Find<T>(ArrayList events, Predicate<T> match) where T : ITrcEvent
		{
			T found = null;
			foreach (object trcEvent in events)
			{
				if (trcEvent is T && match((T)trcEvent))
				{
					found = (T)trcEvent;
				}
			}
			Assert.NotNull(found);
			return found;
		}

		[Fact]
		public void TracedCallReadsBackLinkedToTheLegend()
		{
			Hooked hooked = new Hooked();
			RuntimeMethodHandle caller = MethodBase.GetCurrentMethod().MethodHandle;
			RuntimeMethodHandle called = typeof(Hooked).GetMethod("Describe").MethodHandle;
			// Only flow lines written after this count are examined. The legend is read whole
			// because its class and method entries may come from earlier tests.
			int flowStart = LineCount(TraceFileMgr.FLW_FILE);
			Recording.Script(() =>
			{
				// HookEnter and HookLeave around Describe produce the enter and leave events
				// linking this test method, as caller, to Describe.
				CTracerHook.HookEnter(this, caller, called);
				hooked.Describe("traced", 1);
				CTracerHook.HookLeave(this, caller, called);
				hooked.Take(new Simple());
				// Take is hooked with no value for its one parameter, which gives the
				// BEFORE_INVOKE exception event checked at the end.
				Recording.Hook(typeof(Hooked).GetMethod("Take"), hooked);
			});
			ArrayList legend = ReadEvents(TraceFileMgr.LGD_FILE, 0);
			ArrayList flow = ReadEvents(TraceFileMgr.FLW_FILE, flowStart);

			int classID = Find<TrcEventClassInfo>(legend, e => e._className == "EvnoVex.Tests.Hooked")._classID;
			TrcEventMtdInfo describe = Find<TrcEventMtdInfo>(legend, e => e._mtdName == "Describe" && e._classID == classID);
			Assert.EndsWith(" Describe(System.String, Int32)", describe._mtdSig);
			int callerID = Find<TrcEventMtdInfo>(legend, e => e._mtdName == "TracedCallReadsBackLinkedToTheLegend")._mtdID;

			// The instance name event ties the Hooked object's ID to its class, and the in-method
			// and recorded events must carry that same instance ID.
			int instanceID = Find<TrcEventInstanceName>(flow, e => e._classID == classID && e._classInstanceName.StartsWith("Hooked_"))._classInstanceID;
			Find<TrcEventInMtd>(flow, e => e._methodID == describe._mtdID && e._classInstanceID == instanceID);
			Find<TrcEventMtdRecorded>(flow, e => e._methodID == describe._mtdID && e._classInstanceID == instanceID);
			Find<TrcEventEnterMtd>(flow, e => e._calledMtdID == describe._mtdID && e._callerMtdID == callerID && e._callerClassInstanceID > 0);
			Find<TrcEventLeaveMtd>(flow, e => e._calledMtdID == describe._mtdID && e._callerMtdID == callerID);
			// The new Simple passed to Take gives a construction event of kind SIMPLE.
			Find<TrcEventInstanceCtor>(flow, e => e._construction == ((int)E_Construction.SIMPLE).ToString());
			Find<TrcEventException>(flow, e => e._where == EXCEPTION_HOOK_TYPE.BEFORE_INVOKE.ToString());
		}

		[Fact]
		public void WithTheTracingBitClearNothingIsTraced()
		{
			int legendLines = LineCount(TraceFileMgr.LGD_FILE);
			int flowLines = LineCount(TraceFileMgr.FLW_FILE);
			// LogLevel 1 in a separate application domain leaves tracing off. The call still
			// reaches CodeGeneration.log, but neither trace file grows.
			string codeGenerationLog = Recording.InDomain("LogLevel", "1", () =>
				AppDomain.CurrentDomain.SetData("result", Recording.Added("CodeGeneration.log", () => new Hooked().Describe("untraced", 1))));

			Recording.Expect(codeGenerationLog, "Event #, Method: EvnoVex.Tests.Hooked::Describe\n");
			Assert.Equal(legendLines, LineCount(TraceFileMgr.LGD_FILE));
			Assert.Equal(flowLines, LineCount(TraceFileMgr.FLW_FILE));
		}

		[Fact]
		public void ReaderGivesUnknownAndBadLinesThenNull()
		{
			string file = Path.GetTempFileName();
			// Three lines: one the reader parses as TrcEventInMtd, one with the unknown ID 999,
			// and the first form with x where a number belongs.
			File.WriteAllText(file, "7,100,1,2;\n7,999,1;\n7,100,x,2;\n");
			TracerReader reader = new TracerReader(file);

			Assert.IsType<TrcEventInMtd>(reader.GetNextEvent());
			Assert.Equal(999, Assert.IsType<TrcEventUnknown>(reader.GetNextEvent())._unknownEventId);
			Assert.Throws<InvalidEventFormat>(() => reader.GetNextEvent());
			Assert.Null(reader.GetNextEvent());
			File.Delete(file);
			// The constructor opens the path at once, so a deleted file throws
			// FileNotFoundException.
			Assert.Throws<FileNotFoundException>(() => new TracerReader(file));
		}
	}
}
