using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using EvnoVex;

namespace EvnoVex.Tests
{
	/// <summary>
	/// A recorded class: each member begins with the prologue that the host injects.
	/// </summary>
	public class Hooked
	{
		public int Calls;

		public string Describe(string name, int count)
		{
			if (CHook.IsEnabled())
			{
				return (string)Recording.Hook(MethodBase.GetCurrentMethod(), this, name, count);
			}
			Calls++;
			return name + ":" + count;
		}
	}
}
