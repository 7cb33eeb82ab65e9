/*
 * Checks that objects saved while recording load back through Utils.GetSerializedObject the way a
 * replay would find them. Replay copies one saved file into a fresh
 * vuser-<guid>/Data/SerializedObjects folder and makes that folder current. It then loads by bare
 * file name and restores the previous current directory. The tests cover a binary object, an XML
 * object whose {Greeting} text is replaced from the environment, and a missing file.
 */
using System;
using System.IO;
using LoadRunner.DotNet;
using Xunit;

namespace EvnoVex.Tests
{
	public class ReplayTests
	{
		/// <summary>
		/// Does the host's replay step for one saved file, then loads it as the script's line does,
		/// from the vuser folder as the current directory.
		/// </summary>
		private static object Replay(string file)
		{
			string vuserFolder = Recording.Folder + "vuser-" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory(vuserFolder + "/Data/SerializedObjects");
			// A missing source is not copied, so the load fails and its null result can be tested.
			if (File.Exists(Recording.Folder + "SerializedObjects/" + file))
			{
				File.Copy(Recording.Folder + "SerializedObjects/" + file, vuserFolder + "/Data/SerializedObjects/" + file);
			}
			string current = Directory.GetCurrentDirectory();
			try
			{
				Directory.SetCurrentDirectory(vuserFolder);
				return Utils.GetSerializedObject(file);
			}
			finally
			{
				Directory.SetCurrentDirectory(current);
			}
		}

		[Fact]
		public void BinaryObjectLoadsBackEqual()
		{
			string script = Recording.Script(() => new Hooked().Take(new Payload { Text = "saved", Number = 9 }));

			Payload loaded = Assert.IsType<Payload>(Replay(HookTests.SavedFile(script)));
			Assert.Equal("saved", loaded.Text);
			Assert.Equal(9, loaded.Number);
		}

		[Fact]
		public void XmlObjectLoadsBackWithReplayParametersReplaced()
		{
			string script = Recording.InDomain("SerializationFormat", "XML", () =>
				AppDomain.CurrentDomain.SetData("result", Recording.Script(() => new Hooked().Take(new Payload { Text = "{Greeting}", Number = 4 }))));
			// Set only after recording, so the saved XML still holds {Greeting} and the
			// replacement happens at load time.
			Environment.SetEnvironmentVariable("Greeting", "hello");
			try
			{
				Payload loaded = Assert.IsType<Payload>(Replay(HookTests.SavedFile(script)));
				Assert.Equal("hello", loaded.Text);
				Assert.Equal(4, loaded.Number);
			}
			finally
			{
				Environment.SetEnvironmentVariable("Greeting", null);
			}
		}

		[Fact]
		public void MissingFileGivesNullAndItsMessage()
		{
			TextWriter error = Console.Error;
			StringWriter messages = new StringWriter();
			// Standard error is captured because the failed load reports its message there, and it
			// is restored before the message is checked.
			Console.SetError(messages);
			try
			{
				Assert.Null(Replay("Missing_1.bin"));
			}
			finally
			{
				Console.SetError(error);
			}
			Assert.Contains("Exception thrown while trying to deserialize from file Missing_1.bin", messages.ToString());
		}
	}
}
