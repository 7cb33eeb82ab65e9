using System;
using EvnoVex;
using Xunit;

namespace EvnoVex.Tests
{
	public class TraceEventTests
	{
		[Fact]
		public void EachEventReadsBackFromTheLineThatItWrites()
		{
			ITrcEvent[] events = {
				new TrcEventInMtd(11, 2, 3),
				new TrcEventEnterMtd(12, 4, 5, 6),
				new TrcEventLeaveMtd(13, 7, 8, 9),
				new TrcEventMtdRecorded(14, 10, 11, 5000000000L),
				new TrcEventInstanceName(15, 12, 13, "Calc_1", 7),
				new TrcEventInstanceCtor(16, 14, 15, 8, "1"),
				new TrcEventException(17, 9, "INVOKE", "failed"),
				new TrcEventClassInfo(18, 16, "Ns.Calc", 1048577),
				new TrcEventMtdInfo(19, 16, 17, "Add", 134, "Int32 Add(Int32)")
			};
			foreach (ITrcEvent written in events)
			{
				string line = written.ToString();
				ITrcEvent read = EventFactory.GetEvent(line.TrimEnd('\n'));
				Assert.IsType(written.GetType(), read);
				Assert.Equal(line, read.ToString());
			}
		}
	}
}
