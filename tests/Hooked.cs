/*
 * Holds the members that the tests record and the small types they pass as arguments. Each Hooked
 * member first checks CHook.IsEnabled. If it is on, the member hands its MethodBase, this and its
 * arguments to Recording.Hook and returns what comes back; otherwise it runs its plain body.
 * Several plain bodies bump Calls, so tests can count real runs. Members with out or ref
 * parameters pass an object array and read its slots back afterwards, because Recording.Hook
 * copies the call's final arguments into it.
 */
using System;
using System.Collections;
using System.Data;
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
		/// <summary>
		/// Counts runs of the plain bodies that increment it, so tests can check that hooked calls
		/// really executed.
		/// </summary>
		public int Calls;
		private string _name;
		private string[] _items = new string[2];

		/// <summary>
		/// This constructor has no prologue, so making a Hooked records nothing, yet the tests'
		/// scripts still declare it as Hooked_# when it is first a call target.
		/// </summary>
		public Hooked()
		{
		}

		public Hooked(string name, int calls)
		{
			if (CHook.IsEnabled())
			{
				Recording.Hook(MethodBase.GetCurrentMethod(), this, name, calls);
				return;
			}
			_name = name;
			Calls = calls;
		}

		public string Describe(string name, int count)
		{
			if (CHook.IsEnabled())
			{
				return (string)Recording.Hook(MethodBase.GetCurrentMethod(), this, name, count);
			}
			Calls++;
			return name + ":" + count;
		}

		public static int Twice(int n)
		{
			if (CHook.IsEnabled())
			{
				// A static method passes null as self.
				return (int)Recording.Hook(MethodBase.GetCurrentMethod(), null, n);
			}
			return 2 * n;
		}

		public string Name
		{
			get
			{
				if (CHook.IsEnabled())
				{
					return (string)Recording.Hook(MethodBase.GetCurrentMethod(), this);
				}
				return _name;
			}
			set
			{
				if (CHook.IsEnabled())
				{
					Recording.Hook(MethodBase.GetCurrentMethod(), this, value);
					return;
				}
				_name = value;
			}
		}

		public string this[int index]
		{
			set
			{
				if (CHook.IsEnabled())
				{
					Recording.Hook(MethodBase.GetCurrentMethod(), this, index, value);
					return;
				}
				_items[index] = value;
			}
		}

		public bool TryHalve(int n, out int half)
		{
			if (CHook.IsEnabled())
			{
				// The out slot starts as null, and after the hook it holds the produced value,
				// which is unboxed into half.
				object[] args = { n, null };
				bool ok = (bool)Recording.Hook(MethodBase.GetCurrentMethod(), this, args);
				half = (int)args[1];
				return ok;
			}
			half = n / 2;
			return n % 2 == 0;
		}

		public void Swap(ref int n, ref Simple simple)
		{
			if (CHook.IsEnabled())
			{
				// Both ref values go in, and the array comes back with their final values, which
				// may be a new Simple.
				object[] args = { n, simple };
				Recording.Hook(MethodBase.GetCurrentMethod(), this, args);
				n = (int)args[0];
				simple = (Simple)args[1];
				return;
			}
			n = n + 1;
			simple = new Simple();
		}

		public object Take(object value)
		{
			if (CHook.IsEnabled())
			{
				return Recording.Hook(MethodBase.GetCurrentMethod(), this, value);
			}
			Calls++;
			return value;
		}

		public void Fill(ArrayList list)
		{
			if (CHook.IsEnabled())
			{
				Recording.Hook(MethodBase.GetCurrentMethod(), this, list);
				return;
			}
			list.Add("added");
		}

		public void AddRow(DataSet dataSet)
		{
			if (CHook.IsEnabled())
			{
				Recording.Hook(MethodBase.GetCurrentMethod(), this, dataSet);
				return;
			}
			// The new row's Id is the current row count plus one, so a table holding one row gets
			// Id 2.
			dataSet.Tables[0].Rows.Add(dataSet.Tables[0].Rows.Count + 1);
		}

		public void Fail(string reason)
		{
			if (CHook.IsEnabled())
			{
				Recording.Hook(MethodBase.GetCurrentMethod(), this, reason);
				return;
			}
			throw new InvalidOperationException(reason);
		}

		public int Excluded(int n)
		{
			if (CHook.IsEnabled())
			{
				return (int)Recording.Hook(MethodBase.GetCurrentMethod(), this, n);
			}
			Calls++;
			return n + 1;
		}

		public int StackFiltered(int n)
		{
			if (CHook.IsEnabled())
			{
				return (int)Recording.Hook(MethodBase.GetCurrentMethod(), this, n);
			}
			Calls++;
			return n - 1;
		}

		/// <summary>
		/// The custom add and remove accessors give the event its own hookable methods, which
		/// ExcludedCallsRunUnrecorded calls.
		/// </summary>
		private EventHandler _changed;
		public event EventHandler Changed
		{
			add
			{
				if (CHook.IsEnabled())
				{
					Recording.Hook(MethodBase.GetCurrentMethod(), this, value);
					return;
				}
				_changed += value;
				Calls++;
			}
			remove
			{
				if (CHook.IsEnabled())
				{
					Recording.Hook(MethodBase.GetCurrentMethod(), this, value);
					return;
				}
				_changed -= value;
				Calls++;
			}
		}
	}

	/// <summary>
	/// The types below each take a different path when written: a struct with a private field, a
	/// class with public fields, a self-referencing class, a [Serializable] class, and a class
	/// whose only field is private.
	/// </summary>
	public struct Point
	{
		public int X;
		private int _secret;

		public Point(int x, int secret)
		{
			X = x;
			_secret = secret;
		}
	}

	public class Simple
	{
		public string Text;
		public int Size;
	}

	public class Node
	{
		public Node Next;
	}

	[Serializable]
	public class Payload
	{
		public string Text;
		public int Number;
	}

	public class Opaque
	{
		private int _value;

		public Opaque(int value)
		{
			_value = value;
		}
	}
}
