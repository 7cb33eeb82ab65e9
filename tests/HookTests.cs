/*
 * Exercises the recorder through Hooked, whose members send each call into CHook.GenericHook by
 * way of Recording.Hook while hooking is on. Each test runs calls inside Recording.Script and
 * checks that the real member still ran and gave its value. It then matches the Script.vb text
 * those calls appended: declarations, lr.log event lines, call lines, and trailing comments that
 * show results and out values. Other tests cover literal formatting, arrays, structures and
 * unknown objects, naming under concurrent lookups, serialization formats, collections,
 * exceptions, exclusion filters and the log files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using EvnoVex;
using Xunit;

namespace EvnoVex.Tests
{
	public class HookTests
	{
		/// <summary>
		/// Calls equals 1, so the real body ran exactly once even though the call went through the
		/// hook, and the quote inside the string argument is written doubled.
		/// </summary>
		[Fact]
		public void HookedCallRunsOnceAndIsRecorded()
		{
			Hooked hooked = new Hooked();
			string result = null;
			string script = Recording.Script(() => result = hooked.Describe("a\"b", 7));

			Assert.Equal("a\"b:7", result);
			Assert.Equal(1, hooked.Calls);
			Recording.Expect(script,
				"Dim Hooked_# As EvnoVex.Tests.Hooked\n",
				"Dim String_# As String\n",
				"lr.log (\"Event # : Hooked_#.Describe\")\n",
				"String_# = Hooked_#.Describe (\"a\"\"b\", 7I)\n");
		}

		[Fact]
		public void ConstructorsStaticMethodsPropertiesAndIndexersAreRecorded()
		{
			Hooked hooked = null;
			int twice = 0;
			string name = null;
			string script = Recording.Script(() =>
			{
				hooked = new Hooked("first", 4);
				twice = Hooked.Twice(21);
				hooked.Name = "second";
				name = hooked.Name;
				hooked[1] = "item";
			});

			Assert.Equal(4, hooked.Calls);
			Assert.Equal(42, twice);
			Assert.Equal("second", name);
			// Static calls and getters get a trailing comment with the returned value, such as '
			// Int32_# = 42I for Twice(21). Setters and the indexer are written as assignments.
			Recording.Expect(script,
				"lr.log (\"Event # : creation of Hooked_#\")\nHooked_# = New EvnoVex.Tests.Hooked (\"first\", 4I)\n",
				"lr.log (\"Event # : EvnoVex.Tests.Hooked.Twice\")\nInt32_# = EvnoVex.Tests.Hooked.Twice (21I)\n' Int32_# = 42I\n",
				"Hooked_#.Name = \"second\"\n",
				"String_# = Hooked_#.Name ()\n' String_# = \"second\"\n",
				"Hooked_#.Item (1I) = \"item\"\n");
		}

		[Fact]
		public void OutAndRefArgumentsAreRecordedAfterTheCall()
		{
			Hooked hooked = new Hooked();
			int half = 0;
			bool even = false;
			int n = 1;
			// before keeps the original object, so the test can show that Swap replaced simple
			// with a new instance.
			Simple before = new Simple();
			Simple simple = before;
			string script = Recording.Script(() =>
			{
				even = hooked.TryHalve(8, out half);
				hooked.Swap(ref n, ref simple);
			});

			Assert.True(even);
			Assert.Equal(4, half);
			Assert.Equal(2, n);
			Assert.NotSame(before, simple);
			Recording.Expect(script, "Boolean_# = Hooked_#.TryHalve (8I, half_#)\n' Boolean_# = True\n' half_# = 4I\n");
			// the ref object comes back as another: its input is copied into the name that the call uses
			Assert.Matches(@"(Simple_\d+) = Simple_\d+\nlr\.log \(""Event \d+ : Hooked_\d+\.Swap""\)\nHooked_\d+\.Swap \(n_\d+, \1\)\n' n_\d+ = 2I\n", script);
		}

		[Fact]
		public void EachValueKindBecomesItsScriptLiteral()
		{
			// values and literals are parallel. Each value goes through Take and must appear as
			// literals[i], with enum flags as a comma list and decimal, single and double marked
			// D, F and R.
			object[] values = {
				"a\"b\tc\nd", 'x', DayOfWeek.Monday, FileAttributes.ReadOnly | FileAttributes.Hidden,
				new DateTime(2024, 1, 2, 3, 4, 5), new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), 1.5m,
				new SqlInt32(5), SqlString.Null, typeof(string), 1.5f, 1.5, new IntPtr(5000000000L)
			};
			string[] literals = {
				"\"a\"\"b\" & vbTab & \"c\" & vbLf & \"d\"", "Char.Parse(\"x\"C)", "DayOfWeek.Monday",
				"System.Enum.Parse(GetType(IO.FileAttributes), \"ReadOnly, Hidden\")",
				"DateTime.Parse(\"2024-01-02T03:04:05\")", "New Guid(\"0f8fad5b-d9cb-469f-a165-70867728950e\")", "1.5D",
				"System.Data.SqlTypes.SqlInt32.Parse(\"5\")", "System.Data.SqlTypes.SqlString.Null", "GetType(System.String)",
				"1.5F", "1.5R", "New IntPtr(5000000000)"
			};
			Hooked hooked = new Hooked();
			// the literals are the same on a machine whose culture writes a decimal comma
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				for (int i = 0; i < values.Length; i++)
				{
					object value = values[i];
					string script = Recording.Script(() => hooked.Take(value));
					// The first pattern checks the literal as the call's argument, and the second
					// checks the same literal assigned to a numbered variable.
					Recording.Expect(script, ".Take (" + literals[i] + ")\n' ", "_# = " + literals[i] + "\n");
				}
			}
			finally
			{
				// The culture is restored in finally, so later tests do not run under de-DE.
				Thread.CurrentThread.CurrentCulture = culture;
			}

			// a type's assembly is reported as a reference
			Type linq = Type.GetType("System.Xml.Linq.XElement, System.Xml.Linq, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
			Recording.Script(() => hooked.Take(linq));
			Assert.Contains(linq.Assembly.Location + ",0,0\n", File.ReadAllText(Recording.Folder + "References.txt"));

			string longScript = Recording.Script(() => hooked.Take(new string('x', 100)));
			// A 100-character string is split after 79 characters with a VB continuation ("..." &
			// _), with the other 21 characters on an indented line. The result comment repeats the
			// split, with each line starting with '.
			Recording.Expect(longScript,
				".Take (\"" + new string('x', 79) + "\" & _\n          \"" + new string('x', 21) + "\")\n",
				"' String_# = \"" + new string('x', 79) + "\" & _\n'          \"" + new string('x', 21) + "\"\n");

			string nullScript = Recording.Script(() => hooked.Take(null));
			// A null argument gets its own variable set to Nothing, and the call passes that
			// variable.
			Recording.Expect(nullScript, "value_# = Nothing\n", "Object_# = Hooked_#.Take (value_#)\n' Object_# = Nothing\n");
		}

		[Fact]
		public void ArraysAreWrittenInlineOrElementByElement()
		{
			Hooked hooked = new Hooked();
			string script = Recording.Script(() =>
			{
				// A one-dimensional Int32 array is written inline with New Int32() {...}. The 2x2
				// array and the string array are filled element by element after ReDim, whose
				// bounds are upper indexes, so 2x2 becomes ReDim value_#(1, 1).
				hooked.Take(new int[] { 1, 2, 3 });
				hooked.Take(new int[,] { { 1, 2 }, { 3, 4 } });
				hooked.Take(new string[] { "p", "q" });
			});

			Recording.Expect(script,
				"Dim value_#() As Int32\n", "value_# = New Int32() {1I, 2I, 3I}\n",
				"Dim value_#(,) As Int32\n",
				"ReDim value_#(1, 1)\nvalue_#(0, 0) = 1I\nvalue_#(0, 1) = 2I\nvalue_#(1, 0) = 3I\nvalue_#(1, 1) = 4I\n",
				"' Int32Arr_#(1, 0) = 3I\n",
				"ReDim value_#(1)\nvalue_#(0) = \"p\"\nvalue_#(1) = \"q\"\n");
		}

		[Fact]
		public void StructuresSimpleClassesAndUnknownObjectsAreWritten()
		{
			Hooked hooked = new Hooked();
			string script = Recording.Script(() =>
			{
				// Point's public field is assigned, while its private field appears only as a
				// comment. Simple gets New plus one assignment per field. Opaque, whose creation
				// was never recorded, gets a warning that suggests adding its class to the filter.
				hooked.Take(new Point(1, 2));
				hooked.Take(new Simple { Text = "t", Size = 2 });
				hooked.Take(new Opaque(3));
				// Node's nested object is written inline as Next = New Node(), and the List<int>
				// is named List_1Arr_# and filled with Add.
				hooked.Take(new Node { Next = new Node() });
				hooked.Take(new List<int> { 5 });
			});

			Recording.Expect(script,
				"Dim Point_# As EvnoVex.Tests.Point\n", "Point_#.X = 1I\n' Point_#._secret = 2I - private member\n",
				"Simple_# = New EvnoVex.Tests.Simple()\nSimple_#.Text = \"t\"\nSimple_#.Size = 2I\n",
				"Opaque_# creation was not recorded!!!\n'Consider adding class EvnoVex.Tests.Opaque to the filter",
				"Node_# = New EvnoVex.Tests.Node()\nNode_#.Next = New EvnoVex.Tests.Node()\n", ".Take (Node_#)\n",
				"List_1Arr_#.Add(5I)\n", ".Take (List_1Arr_#)\n");
		}

		[Fact]
		public void NamesAreGivenWhenTheTypeNameIsTakenAndWhileAnotherThreadLooksThemUp()
		{
			// The first Opaque takes the bare type name, and the next one gets a numbered suffix,
			// Opaque_1.
			ObjNamesMgr names = new ObjNamesMgr(false);
			bool declared;
			int instance;
			Type declaredType = null;
			Assert.Equal("Opaque", names.GetInstanceUniqueName(new Opaque(1), "Opaque", out declared, out instance, false, ref declaredType));
			Assert.Equal("Opaque_1", names.GetInstanceUniqueName(new Opaque(2)));

			// one thread registers objects of a type while another looks names up among them
			int done = 0;
			Exception failure = null;
			Thread lookups = new Thread(() =>
			{
				try
				{
					// Volatile.Read sees the writer's done = 1, so the loop ends and Join returns.
					while (Volatile.Read(ref done) == 0)
					{
						names.FindObjectName(new Opaque(0));
					}
				}
				catch (Exception e)
				{
					failure = e;
				}
			});
			lookups.Start();
			for (int i = 0; i < 2000; i++)
			{
				names.GenInstanceUniqueName(new Opaque(i), null, out instance, null);
			}
			Volatile.Write(ref done, 1);
			lookups.Join();
			Assert.Null(failure);
		}

		[Fact]
		public void SerializableArgumentsAreSavedAsTheOptionSays()
		{
			Hooked hooked = new Hooked();
			// With SerializationFormat unset, a [Serializable] argument is saved as a .bin file
			// under SerializedObjects, and the script loads it back by name.
			string script = Recording.Script(() => hooked.Take(new Payload { Text = "p", Number = 3 }));
			Recording.Expect(script, "Payload_# = DirectCast(Utils.GetSerializedObject(\"Payload_#.bin\"), EvnoVex.Tests.Payload)\n");
			Assert.True(File.Exists(Recording.Folder + "SerializedObjects/" + SavedFile(script)));

			foreach (string format in new string[] { "XML", "Both" })
			{
				// Each format runs in its own application domain, and the script text comes back
				// as that domain's result data.
				string result = Recording.InDomain("SerializationFormat", format, () =>
					AppDomain.CurrentDomain.SetData("result", Recording.Script(() => new Hooked().Take(new Payload()))));
				string file = SavedFile(result);
				// XML saves only a .xml file, which the script loads. Both saves .xml and .bin,
				// and the script loads the .bin.
				Assert.Equal(format == "XML" ? ".xml" : ".bin", Path.GetExtension(file));
				Assert.True(File.Exists(Recording.Folder + "SerializedObjects/" + Path.ChangeExtension(file, ".xml")));
				Assert.True(File.Exists(Recording.Folder + "SerializedObjects/" + file));
			}
		}

		/// <summary>
		/// The file that the script's load line names.
		/// </summary>
		public static string SavedFile(string script)
		{
			return Regex.Match(script, @"Utils\.GetSerializedObject\(""([^""]+)""\)").Groups[1].Value;
		}

		[Fact]
		public void CollectionsAreFilledBeforeAndCopiedAfterTheCall()
		{
			// ArrayList and Hashtable arguments are built in the script with New and one Add per
			// entry. After Fill, the list is copied into an object array whose elements are
			// written as comments, including the "added" element from the real call.
			Hooked hooked = new Hooked();
			Hashtable table = new Hashtable();
			table["k"] = 2;
			ArrayList filled = new ArrayList { "z" };
			string script = Recording.Script(() =>
			{
				hooked.Take(new ArrayList { 1, "a" });
				hooked.Take(table);
				hooked.Fill(filled);
			});

			Assert.Equal(2, filled.Count);
			Recording.Expect(script,
				"ArrayList_# = New Collections.ArrayList()\nArrayList_#.Add(1I)\nArrayList_#.Add(\"a\")\n",
				"Hashtable_# = New Collections.Hashtable()\nHashtable_#.Add(\"k\",2I)\n",
				"Hooked_#.Fill (ArrayList_#)\nReDim ObjectArr_#(1)\nArrayList_#.CopyTo(ObjectArr_#, 0)\n' ObjectArr_#(0) = \"z\"\n' ObjectArr_#(1) = \"added\"\n");
		}

		[Fact]
		public void ThrowingCallIsWrappedAndTheCallerGetsItsException()
		{
			Hooked hooked = new Hooked();
			InvalidOperationException thrown = null;
			// The real body's exception reaches the caller unchanged, and the recorded call is
			// wrapped in Try with a Catch for its type.
			string script = Recording.Script(() => thrown = Assert.Throws<InvalidOperationException>(() => hooked.Fail("boom")));

			Assert.Equal("boom", thrown.Message);
			Recording.Expect(script, "\nTry\n\tHooked_#.Fail (\"boom\")\nCatch ex As InvalidOperationException\n");
		}

		/// <summary>
		/// NoInlining keeps IncludingCaller as a separate stack frame, which REC_STACK_INCLUDE
		/// names as the caller that lets StackFiltered be recorded.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int IncludingCaller(Hooked hooked)
		{
			return hooked.StackFiltered(5);
		}

		[Fact]
		public void ExcludedCallsRunUnrecorded()
		{
			// Excluded is listed in REC_EXCLUDE, and the event accessors and the direct
			// StackFiltered call also write nothing. All four members still run, so Calls reaches
			// 4 from Excluded, add, remove and StackFiltered.
			Hooked hooked = new Hooked();
			EventHandler handler = delegate { };
			int excluded = 0;
			int filtered = 0;
			string script = Recording.Script(() =>
			{
				excluded = hooked.Excluded(1);
				hooked.Changed += handler;
				hooked.Changed -= handler;
				filtered = hooked.StackFiltered(5);
			});

			Assert.Equal("", script);
			Assert.Equal(2, excluded);
			Assert.Equal(4, filtered);
			Assert.Equal(4, hooked.Calls);

			string included = Recording.Script(() => filtered = IncludingCaller(hooked));
			Recording.Expect(included, "Int32_# = Hooked_#.StackFiltered (5I)\n");
		}

		[Fact]
		public void RecordedCallsReachTheReferencesAndLogs()
		{
			Hooked hooked = new Hooked();
			string recordingLog = null;
			string codeGenerationLog = Recording.Added("CodeGeneration.log", () =>
				recordingLog = Recording.Added("Recording.log", () => hooked.Describe("log", 1)));

			Assert.Contains(typeof(Hooked).Assembly.Location + ",0,0\n", File.ReadAllText(Recording.Folder + "References.txt"));
			Assert.Equal(".Net Recorder: EvnoVex.Tests.Hooked::Describe\n", recordingLog);
			Recording.Expect(codeGenerationLog, "[INFO] [#] Event #, Method: EvnoVex.Tests.Hooked::Describe\n");
		}
	}
}
