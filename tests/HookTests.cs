using System;
using EvnoVex;
using Xunit;

namespace EvnoVex.Tests
{
	public class HookTests
	{
		[Fact]
		public void HookedCallRunsOnceAndIsRecorded()
		{
			Hooked hooked = new Hooked();
			string result = null;
			string script = Recording.Script(() => result = hooked.Describe("a\"b", 7));

			Assert.Equal("a\"b:7", result);
			Assert.Equal(1, hooked.Calls);
			Assert.Matches(@"Dim (Hooked_\d+) As EvnoVex\.Tests\.Hooked\n", script);
			Assert.Matches(@"Dim String_\d+ As String\n", script);
			Assert.Matches(@"lr\.log \(""Event \d+ : Hooked_\d+\.Describe""\)\n", script);
			Assert.Matches(@"String_\d+ = Hooked_\d+\.Describe \(""a""""b"", 7I\)\n", script);
		}
	}
}
