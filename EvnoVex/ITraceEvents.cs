/*
 * Reads and writes the tracer's event lines, one event per line, using delimited fields in the
 * order tid, type code, then the fields of that event kind. Each event class has two constructors.
 * One is built from values, and the other parses a line, turning any parse failure into
 * InvalidEventFormat; ToString writes the event back in that shape, ending with ";\n".
 * EventFactory keeps one prototype per type code and uses the line's type field to choose which
 * class parses the line. TracerReader opens a trace file and passes it through the factory one
 * line at a time. TraceFileMgr opens the legend, flow and error log handles once, on the first
 * GetInstance call.
 */
using System;
using System.Collections;
using System.IO;

namespace EvnoVex
{
	/// <summary>
	/// Summary description for TrcEvents.
	/// -- all kind of tracer's events' class are here.
	/// -- also, the class used to create (event type <-> event class) object is also here
	/// -- mangement object for trace file
	/// -- reader for .tpt
	/// </summary>
	/// 
	// -- unknown event
	public class TrcEventUnknown : ITrcEvent
	{
		/// <summary>
		/// The type code read from a line whose type matched no factory entry; it is kept so the
		/// caller can see which kind was not recognised.
		/// </summary>
		public int _unknownEventId;
		public TrcEventUnknown( int tid, int UnknownEventId) : base(tid, E_TrcEvent.Unknown)
		{
			_unknownEventId = UnknownEventId;
		}
		/// <summary>
		/// Reads only the tid and the type code from the first two pieces. A null line leaves tid
		/// at -1 and the id at 0. A missing or non-numeric field is rethrown as InvalidEventFormat.
		/// </summary>
		public TrcEventUnknown(string line)
			: base(-1, E_TrcEvent.Unknown)
		{
			if (line != null)
			{
				try
				{
					int desiredNumber = 3;
					string[] itemArray = null;
					// The split limit of desiredNumber + 1 (4 here) puts everything after the
					// third delimiter into one last piece, which is never read.
					itemArray = line.Split(ITrcEvent.EVENT_DELIM.ToCharArray(), desiredNumber + 1);
					_tid = Convert.ToInt32(itemArray[0]);
					_unknownEventId = Convert.ToInt32(itemArray[1]);
				}
				catch (Exception)
				{
					throw new InvalidEventFormat();
				}
			}
		}
        
		//implement base classes
		public override ITrcEvent Create(string line)
		{
			return new TrcEventUnknown(line);
		}
		/// <summary>
		/// Returns null, so an unknown event cannot be written back; string concatenation turns it
		/// into empty text.
		/// </summary>
		public override string ToString()
		{
			return null;
		}
	}
	
	// -- method event
	// - method in
	public class TrcEventInMtd : ITrcEvent
	{
		/// <summary>
		/// Instance and method identifiers; nothing here ties them to the class and method info
		/// events.
		/// </summary>
		public int _classInstanceID;
		public int _methodID;
		public TrcEventInMtd( int tid, int classInstanceID, int methodID) : base(tid, E_TrcEvent.TracerInMethod)
		{
			_classInstanceID = classInstanceID;
			_methodID = methodID;
		}
		/// <summary>
		/// The factory calls this with a null line to build its prototype, which skips parsing and
		/// leaves tid at -1 and both ids at 0. The type piece is skipped because the class already
		/// fixes its own type.
		/// </summary>
		public TrcEventInMtd(string line)
			: base( -1, E_TrcEvent.TracerInMethod)
		{
			try
			{
				if ( line != null)
				{
					int desiredNumber = (int)E_InMtd.InMtd_MaxFld;
					string[] itemArray = null;
					// Splitting stops at InMtd_MaxFld + 1 pieces, so any text past the last used
					// field lands in one extra piece that is not read.
					itemArray = line.Split(ITrcEvent.EVENT_DELIM.ToCharArray(), desiredNumber + 1);
					_tid = Convert.ToInt32(itemArray[0]);
					_classInstanceID = Convert.ToInt32(itemArray[2]);
					_methodID = Convert.ToInt32(itemArray[3]);
				}
			}
			catch (Exception)
			{
				// A FormatException from a non-numeric field, an OverflowException, or an
				// IndexOutOfRangeException from too few pieces all become InvalidEventFormat, and
				// the original detail is lost.
				throw new InvalidEventFormat();
			}
		}
        
		//implement base classes
		public override ITrcEvent Create(string line)
		{
			return new TrcEventInMtd(line);
		}
		/// <summary>
		/// Fills an array sized by InMtd_MaxFld, using the enum positions as indexes, and feeds it
		/// to positional placeholders. For example, tid 7, instance 12 and method 3 produce
		/// "7,T,12,3;\n", where T is the numeric type code.
		/// </summary>
		public override string ToString()
		{
			string format = "{0},{1},{2},{3};\n";
			object[] para = new object[(int)E_InMtd.InMtd_MaxFld] ;
			// The tid slot always uses E_TrcEvent.Tid as its index, in every event class, so all
			// classes write tid at the same position.
			para[(int)E_TrcEvent.Tid] = _tid.ToString("d");
			// The type is written as its decimal number, the same text the factory uses as a key,
			// so the written line can be read back into the same class.
			para[(int)E_InMtd.InMtd_EventType] = ((int)_eventType).ToString("d");
			para[(int)E_InMtd.InMtd_classInstanceID] = _classInstanceID.ToString();
			para[(int)E_InMtd.InMtd_methodID] = _methodID.ToString();
			return string.Format(format, para);
		}
	};




	// - method Enter
	public class TrcEventEnterMtd : ITrcEvent
	{
		/// <summary>
		/// The called method, the caller method and the caller's instance, written in that order
		/// after the tid and type.
		/// </summary>
		public int _calledMtdID;
		public int _callerMtdID;
		public int _callerClassInstanceID;
		public TrcEventEnterMtd( int tid, int calledMtdID, int callerMtdID, int callerClassInstanceID) : base(tid, E_TrcEvent.TracerEnterMethod)
		{
			_calledMtdID = calledMtdID;
			_callerMtdID = callerMtdID;
			_callerClassInstanceID = callerClassInstanceID;
		}
		/// <summary>
		/// Reads pieces 2, 3 and 4 as called method, caller method and caller instance; piece 1,
		/// the type, is not checked against this class.
		/// </summary>
		public TrcEventEnterMtd(string line)
			: base( -1,E_TrcEvent.TracerEnterMethod)
		{
			try
			{
				if ( line != null)
				{
					int desiredNumber = (int)E_EnterMtd.EnterMtd_MaxFld;
					string[] itemArray = null;
					itemArray = line.Split(ITrcEvent.EVENT_DELIM.ToCharArray(), desiredNumber + 1);
					_tid = Convert.ToInt32(itemArray[0]);
					_calledMtdID = Convert.ToInt32(itemArray[2]);
					_callerMtdID = Convert.ToInt32(itemArray[3]);
					_callerClassInstanceID = Convert.ToInt32(itemArray[4]);
				}
			}
			catch (Exception)
			{
				throw new InvalidEventFormat();
			}
		}
        
		//implement base classes
		public override ITrcEvent Create(string line)
		{
			return new TrcEventEnterMtd(line);
		}
		/// <summary>
		/// Writes the five fields in the order the parser reads them, so parsing this output gives
		/// back the same values.
		/// </summary>
		public override string ToString()
		{
			string format = "{0},{1},{2},{3},{4};\n";
			object[] para = new object[(int)E_EnterMtd.EnterMtd_MaxFld] ;
			para[(int)E_TrcEvent.Tid] = _tid.ToString("d");
			para[(int)E_EnterMtd.EnterMtd_EventType] = ((int)_eventType).ToString("d");
			para[(int)E_EnterMtd.EnterMtd_calledMethodID] = _calledMtdID.ToString();
			para[(int)E_EnterMtd.EnterMtd_callerMethodID] = _callerMtdID.ToString();
			para[(int)E_EnterMtd.EnterMtd_callerClassInstanceID] = _callerClassInstanceID.ToString();
			return string.Format(format, para);
		}
	};
	
	// - method leave
	public class TrcEventLeaveMtd : ITrcEvent
	{
		public int _calledMtdID;
		public int _callerMtdID;
		public int _callerClassInstanceID;
		public TrcEventLeaveMtd( int tid, int calledMtdID, int callerMtdID, int callerClassInstanceID) : base(tid, E_TrcEvent.TracerLeaveMethod)
		{
			_calledMtdID = calledMtdID;
			_callerMtdID = callerMtdID;
			_callerClassInstanceID = callerClassInstanceID;
		}
		/// <summary>
		/// Uses the E_EnterMtd field count and reads the same positions as the enter event, so
		/// enter and leave lines have the same shape apart from their type code.
		/// </summary>
		public TrcEventLeaveMtd(string line)
			: base( -1, E_TrcEvent.TracerLeaveMethod)
		{
			try
			{
				if ( line != null)
				{
					int desiredNumber = (int)E_EnterMtd.EnterMtd_MaxFld;
					string[] itemArray = null;
					itemArray = line.Split(ITrcEvent.EVENT_DELIM.ToCharArray(), desiredNumber + 1);
					_tid = Convert.ToInt32(itemArray[0]);
					_calledMtdID = Convert.ToInt32(itemArray[2]);
					_callerMtdID = Convert.ToInt32(itemArray[3]);
					_callerClassInstanceID = Convert.ToInt32(itemArray[4]);
				}
			}
			catch (Exception)
			{
				throw new InvalidEventFormat();
			}
		}
        
		//implement base classes
		public override ITrcEvent Create(string line)
		{
			return new TrcEventLeaveMtd(line);
		}
		public override string ToString()
		{
			string format = "{0},{1},{2},{3},{4};\n";
			// Sized and indexed with the E_EnterMtd positions, matching the parser above.
			object[] para = new object[(int)E_EnterMtd.EnterMtd_MaxFld] ;
			para[(int)E_TrcEvent.Tid] = _tid.ToString("d");
			para[(int)E_EnterMtd.EnterMtd_EventType] = ((int)_eventType).ToString("d");
			para[(int)E_EnterMtd.EnterMtd_calledMethodID] = _calledMtdID.ToString();
			para[(int)E_EnterMtd.EnterMtd_callerMethodID] = _callerMtdID.ToString();
			para[(int)E_EnterMtd.EnterMtd_callerClassInstanceID] = _callerClassInstanceID.ToString();
			return string.Format(format, para);
		}
	};

	// - method recorded
	public class TrcEventMtdRecorded : ITrcEvent
	{
		public int _classInstanceID;
		public int _methodID;
		/// <summary>
		/// A long, parsed with ToInt64, so values beyond the int range are accepted.
		/// </summary>
		public long _recordedEventIdx;
		public TrcEventMtdRecorded( int tid, int classInstanceID, int methodID, long recordedEventIdx) : base(tid, E_TrcEvent.TracerNotifyMethodRecorded)
		{
			_classInstanceID = classInstanceID;
			_methodID = methodID;
			_recordedEventIdx = recordedEventIdx;
		}
		public TrcEventMtdRecorded(string line)
			:base( -1, E_TrcEvent.TracerNotifyMethodRecorded)
		{
			try
			{
				if (line != null)
				{
					// Pieces 2 to 4 are class instance, method and record index.
					int desiredNumber = (int)E_MtdRecored.MtdRecored_MaxFld;
					string[] itemArray = null;
					itemArray = line.Split(ITrcEvent.EVENT_DELIM.ToCharArray(), desiredNumber + 1);
					_tid = Convert.ToInt32(itemArray[0]);
					_classInstanceID = Convert.ToInt32(itemArray[2]);
					_methodID = Convert.ToInt32(itemArray[3]);
					_recordedEventIdx = Convert.ToInt64(itemArray[4]);
				}
			}
			catch (Exception)
			{
				throw new InvalidEventFormat();
			}
		}
        
		//implement base classes
		public override ITrcEvent Create(string line)
		{
			return new TrcEventMtdRecorded(line);
		}
		public override string ToString()
		{
			string format = "{0},{1},{2},{3},{4};\n";
			object[] para = new object[(int)E_MtdRecored.MtdRecored_MaxFld] ;
			para[(int)E_TrcEvent.Tid] = _tid.ToString("d");
			para[(int)E_MtdRecored.MtdRecored_EventType] = ((int)_eventType).ToString("d");
			para[(int)E_MtdRecored.MtdRecored_classInstanceID] = _classInstanceID.ToString();
			para[(int)E_MtdRecored.MtdRecored_methodID] = _methodID.ToString();
			para[(int)E_MtdRecored.MtdRecored_recordIdx] = _recordedEventIdx.ToString();
			return string.Format(format, para);
		}
	};

	// - instance name
	public class TrcEventInstanceName : ITrcEvent
	{
		public int _classID;
		public int _classInstanceID;
		public string _classInstanceName;
		/// <summary>
		/// Record index parsed from the last field with ToInt64.
		/// </summary>
		public long _eventIdx;

		public TrcEventInstanceName( int tid, int classID, int classInstanceID, string classInstanceName, long eventIdx) : base (tid, E_TrcEvent.TracerNotifyInstanceName)
		{
			_classID = classID;
            _classInstanceID = classInstanceID;
			_classInstanceName = classInstanceName;
			_eventIdx = eventIdx;
		}

		/// <summary>
		/// The name is read as a plain string between two delimiters.
		/// </summary>
		public TrcEventInstanceName(string line)
			:base( -1, E_TrcEvent.TracerNotifyInstanceName)
		{
			try
			{
				if ( line != null)
				{
					int desiredNumber = (int)E_InstanceName.InstanceName_MaxFld;
					string[] itemArray = null;
					itemArray = line.Split(ITrcEvent.EVENT_DELIM.ToCharArray(), desiredNumber + 1);
					_tid = Convert.ToInt32(itemArray[0]);
					_classID = Convert.ToInt32(itemArray[2]);
					_classInstanceID = Convert.ToInt32(itemArray[3]);
					// The name is taken as the text between delimiters, so a delimiter inside it
					// moves the record index to the wrong piece, and the conversion below then
					// fails or reads the wrong text.
					_classInstanceName = itemArray[4];
					_eventIdx = Convert.ToInt64(itemArray[5]);
				}
			}
			catch (Exception)
			{
				throw new InvalidEventFormat();
			}
		}

		//implement base classes
		public override ITrcEvent Create(string line)
		{
			return new TrcEventInstanceName(line);
		}

		public override string ToString()
		{
			string format = "{0},{1},{2},{3},{4},{5};\n";
			object[] para = new object[(int)E_InstanceName.InstanceName_MaxFld] ;
			para[(int)E_TrcEvent.Tid] = _tid.ToString("d");
			para[(int)E_InstanceName.InstanceName_EventType] = ((int)_eventType).ToString("d");
			para[(int)E_InstanceName.InstanceName_classID] = _classID.ToString();
			para[(int)E_InstanceName.InstanceName_classInstanceID] = _classInstanceID.ToString();
			para[(int)E_InstanceName.InstanceName_string] = _classInstanceName;
			para[(int)E_InstanceName.InstanceName_recordIdx] = _eventIdx.ToString();
			return string.Format(format, para);
		}
	};

	// - instance ctor
	public class TrcEventInstanceCtor : ITrcEvent
	{
		public int _classID;
		public int _classInstanceID;
		public long _recordedEventIdx;
		public string _construction;
		public TrcEventInstanceCtor(int tid, int classID, int classInstanceID, long recordedEventIdx, string construction): base( tid, E_TrcEvent.TracerNotifyInstanceCtor)
		{
			_classID = classID;
            _classInstanceID = classInstanceID;
			_recordedEventIdx = recordedEventIdx;
			_construction = construction;
		}
		/// <summary>
		/// Values are read in the order class, instance and record index, with the free text last.
		/// </summary>
		public TrcEventInstanceCtor(string line)
			:base( -1, E_TrcEvent.TracerNotifyInstanceCtor)
		{
			try
			{
				if ( line != null)
				{
					int desiredNumber = (int)E_InstanceCtor.InstanceCtor_MaxFld;
					string[] itemArray = null;
					// The layout is tid, type, class, instance, index, construction. The
					// construction is the last piece, and the split limit keeps any delimiters
					// inside it; the line's closing ';' is cut from it.
					itemArray = line.Split(ITrcEvent.EVENT_DELIM.ToCharArray(), desiredNumber);
					_tid = Convert.ToInt32(itemArray[0]);
					_classID = Convert.ToInt32(itemArray[2]);
					_classInstanceID = Convert.ToInt32(itemArray[3]);
					_recordedEventIdx = Convert.ToInt64(itemArray[4]);
					// LastIndexOf finds the final ';', so "new Foo(a;b);" keeps "new Foo(a;b)". If
					// no ';' is found, the -1 makes Substring throw, and that becomes
					// InvalidEventFormat.
					_construction = itemArray[5].Substring(0, itemArray[5].LastIndexOf(';'));
				}
			}
			catch (Exception)
			{
				throw new InvalidEventFormat();
			}
		}

		//implement base classes
		public override ITrcEvent Create(string line)
		{
			return new TrcEventInstanceCtor(line);
		}

		/// <summary>
		/// Writes the construction text last and adds ';' after it, which is exactly the character
		/// the parser removes.
		/// </summary>
		public override string ToString()
		{
			string format = "{0},{1},{2},{3},{4},{5};\n";
			object[] para = new object[(int)E_InstanceCtor.InstanceCtor_MaxFld] ;
			para[(int)E_TrcEvent.Tid] = _tid.ToString("d");
			para[(int)E_InstanceCtor.InstanceCtor_EventType] = ((int)_eventType).ToString("d");
			para[(int)E_InstanceCtor.InstanceCtor_classID] = _classID.ToString();
			para[(int)E_InstanceCtor.InstanceCtor_classInstanceID] = _classInstanceID.ToString();
			para[(int)E_InstanceCtor.InstanceCtor_recordIdx] = _recordedEventIdx.ToString();
			para[(int)E_InstanceCtor.InstanceCtor_string] = _construction;
			return string.Format(format, para);
		}
	};

	// - exception
	public class TrcEventException : ITrcEvent
	{
		/// <summary>
		/// Record index followed by two free-text fields, where and description.
		/// </summary>
		public long _recordedEventIdx;
		public string _where;
		public string _desc;
		public TrcEventException(int tid, long recordedEventIdx, string where, string desc): base(tid, E_TrcEvent.TracerNotifyException)
		{
			_recordedEventIdx = recordedEventIdx;
			_where = where;
			_desc = desc;
		}
		public TrcEventException(string line)
			:base( -1, E_TrcEvent.TracerNotifyException)
		{
			try
			{
				if ( line != null)
				{
					int desiredNumber = (int)E_Exception.Exception_MaxFld;
					string[] itemArray = null;
					// The layout is tid, type, record index, where, desc. Desc is the last piece
					// and may contain delimiters; the line's closing ';' is cut from it. A
					// delimiter inside where misaligns the fields that follow it.
					itemArray = line.Split(ITrcEvent.EVENT_DELIM.ToCharArray(), desiredNumber);
					_tid = Convert.ToInt32(itemArray[0]);
					_recordedEventIdx = Convert.ToInt64(itemArray[2]);
					_where = itemArray[3];
					// As with the ctor event, everything up to the last ';' is kept, so "bad;
					// input;" becomes "bad; input".
					_desc = itemArray[4].Substring(0, itemArray[4].LastIndexOf(';'));
				}
			}
			catch (Exception)
			{
				throw new InvalidEventFormat();
			}
		}

		//implement base classes
		public override ITrcEvent Create(string line)
		{
			return new TrcEventException(line);
		}

		/// <summary>
		/// The description is written last with ';' appended, matching what the parser cuts.
		/// </summary>
		public override string ToString()
		{
			string format = "{0},{1},{2},{3},{4};\n";
			object[] para = new object[(int)E_Exception.Exception_MaxFld] ;
			para[(int)E_TrcEvent.Tid] = _tid.ToString("d");
			para[(int)E_Exception.Exception_EventType] = ((int)_eventType).ToString("d");
			para[(int)E_Exception.Exception_recordIdx] = _recordedEventIdx.ToString();
			para[(int)E_Exception.Exception_where] = _where;
			para[(int)E_Exception.Exception_desc] = _desc;
			return string.Format(format, para);
		}

	}

	// - class info
	public class TrcEventClassInfo : ITrcEvent
	{
		/// <summary>
		/// Class id, name and attribute flags.
		/// </summary>
		public int _classID;
		public string _className;
		public int _classAttr;
		public TrcEventClassInfo(int tid, int classID, string className, int attribute)
			: base(tid, E_TrcEvent.TracerClassInfo)
		{
			_classID = classID;
			_className = className;
			_classAttr = attribute;
		}
		/// <summary>
		/// The null check here sits outside the try, but behaves the same as in the other classes:
		/// a null line skips parsing and leaves tid at -1.
		/// </summary>
		public TrcEventClassInfo(string line)
			: base(-1, E_TrcEvent.TracerClassInfo)
		{
			if (line != null)
			{
				try
				{
					int desiredNumber = (int)E_ClassInfo.ClassInfo_MaxFld;
					string[] itemArray = null;
					itemArray = line.Split(ITrcEvent.EVENT_DELIM.ToCharArray(), desiredNumber + 1);
					_tid = Convert.ToInt32(itemArray[0]);
					_classID = Convert.ToInt32(itemArray[2]);
					_className = itemArray[3];
					// The attribute is parsed as an int from the last used piece; any text after
					// it falls into the unread extra piece.
					_classAttr = Convert.ToInt32(itemArray[4]);
				}
				catch (Exception)
				{
					throw new InvalidEventFormat();
				}
			}
		}

		public override ITrcEvent Create(string line)
		{
			return new TrcEventClassInfo(line);
		}

		public override string ToString()
		{
			string format = "{0},{1},{2},{3},{4};\n";
			object[] para = new object[(int)E_ClassInfo.ClassInfo_MaxFld] ;
			para[(int)E_TrcEvent.Tid] = _tid.ToString("d");
			// Writes the fixed TracerClassInfo code rather than _eventType; both come from the
			// same constructor value.
			para[(int)E_ClassInfo.ClassInfo_EventType] = ((int)E_TrcEvent.TracerClassInfo).ToString("d");
			para[(int)E_ClassInfo.ClassInfo_classID] = _classID.ToString();
			para[(int)E_ClassInfo.ClassInfo_classString] = _className;
			para[(int)E_ClassInfo.ClassInfo_classType] = _classAttr.ToString();
			return string.Format(format, para);
		}
	};

	// - method info
	public class TrcEventMtdInfo : ITrcEvent
	{
		public string _mtdName;
		public string _mtdSig;
		public int _classID;
		public int _mtdID;
		public int _mtdAttr;
		/// <summary>
		/// Signature goes last because it is the one free-text field that may contain delimiters.
		/// </summary>
		public TrcEventMtdInfo(int tid, int classID, int mtdID, string mtdName, int mtdAttr, string mtdSig)
			: base(tid, E_TrcEvent.TracerMethodInfo)
		{
			_classID = classID;
			_mtdID = mtdID;
			_mtdName = mtdName;
			_mtdAttr = mtdAttr;
			_mtdSig = mtdSig;
		}
		public TrcEventMtdInfo(string line)
			: base(-1, E_TrcEvent.TracerMethodInfo)
		{
			try
			{
				if (line != null)
				{
					int desiredNumber = (int)E_MtdInfo.MtdInfo_MaxFld;
					string[] itemArray = null;
					// The layout is tid, type, class, method, name, attribute, signature. The
					// signature is the last piece and may contain delimiters; the line's closing
					// ';' is cut from it.
					itemArray = line.Split(ITrcEvent.EVENT_DELIM.ToCharArray(), desiredNumber);
					_tid = Convert.ToInt32(itemArray[0]);
					_classID = Convert.ToInt32(itemArray[2]);
					_mtdID = Convert.ToInt32(itemArray[3]);
					_mtdName = itemArray[4];
					_mtdAttr = Convert.ToInt32(itemArray[5]);
					// If the signature piece has no ';', Substring gets -1 and the constructor
					// throws InvalidEventFormat.
					_mtdSig = itemArray[6].Substring(0, itemArray[6].LastIndexOf(';'));
				}
			}
			catch (Exception)
			{
				throw new InvalidEventFormat();
			}
		}

		public override ITrcEvent Create(string line)
		{
			return new TrcEventMtdInfo(line);
		}

		public override string ToString()
		{
			string format = "{0},{1},{2},{3},{4},{5},{6};\n";
			object[] para = new object[(int)E_MtdInfo.MtdInfo_MaxFld] ;
			para[(int)E_TrcEvent.Tid] = _tid.ToString("d");
			// Writes the fixed TracerMethodInfo code, as the class info event does.
			para[(int)E_MtdInfo.MtdInfo_EventType] = ((int)E_TrcEvent.TracerMethodInfo).ToString("d");
			para[(int)E_MtdInfo.MtdInfo_classID] = _classID.ToString();
			para[(int)E_MtdInfo.MtdInfo_mtdID] = _mtdID.ToString();
			para[(int)E_MtdInfo.MtdInfo_string] = _mtdName;
			para[(int)E_MtdInfo.MtdInfo_attr] = _mtdAttr.ToString();
			para[(int)E_MtdInfo.MtdInfo_sig] = _mtdSig;
			return string.Format(format, para);
		}
	};

    
    /////////////////////////////////////////////////////////////////////////////
	// Factory: event type -> event prototype
	public class EventFactory
	{
		/// <summary>
		/// Keys each entry by the decimal text of the type code and stores a prototype built with a
		/// null line, so no parsing runs here. Hashtable.Add throws on a duplicate key, so each
		/// type code can be registered only once.
		/// </summary>
		static private Hashtable Init()
		{
			Hashtable h = new Hashtable();

			// method call
			h.Add(((int)E_TrcEvent.TracerInMethod).ToString("d"), new TrcEventInMtd(null));
			h.Add(((int)E_TrcEvent.TracerEnterMethod).ToString("d"), new TrcEventEnterMtd(null));
			h.Add(((int)E_TrcEvent.TracerLeaveMethod).ToString("d"), new TrcEventLeaveMtd(null));

			// class object event
			h.Add(((int)E_TrcEvent.TracerNotifyMethodRecorded).ToString("d"), new TrcEventMtdRecorded(null));
			h.Add(((int)E_TrcEvent.TracerNotifyInstanceName).ToString("d"), new TrcEventInstanceName(null));
			h.Add(((int)E_TrcEvent.TracerNotifyInstanceCtor).ToString("d"), new TrcEventInstanceCtor(null));

			// exception event
			h.Add(((int)E_TrcEvent.TracerNotifyException).ToString("d"), new TrcEventException(null)); 

			// static data event
			h.Add(((int)E_TrcEvent.TracerClassInfo).ToString("d"), new TrcEventClassInfo(null));
			h.Add(((int)E_TrcEvent.TracerMethodInfo).ToString("d"), new TrcEventMtdInfo(null));

			// Wraps the table so that each access is serialized. After Init the table is only
			// read.
			h = Hashtable.Synchronized( h); // thread safe
			return h;
		}

		/// <summary>
		/// A null line throws NullReferenceException here, and a line with too few pieces to reach
		/// the type position throws IndexOutOfRangeException; neither is turned into
		/// InvalidEventFormat.
		/// </summary>
		static public ITrcEvent GetEvent(string line)
		{
			string[] items = null;
			// The limit of EVENT_TYPE_POS + 2 splits just far enough to isolate the type piece;
			// the rest of the line stays in one final piece.
			items = line.Split( ITrcEvent.EVENT_DELIM.ToCharArray(), ITrcEvent.EVENT_TYPE_POS + 2);
			string evt = items[ITrcEvent.EVENT_TYPE_POS];
			// Matching is on exact text, so a type piece such as " 3" or "03" misses the key "3"
			// and the line is treated as unknown.
			if ( !_type2Event.Contains( evt))
			{
				// The unknown event still parses the tid and the type code, and can itself throw
				// InvalidEventFormat.
				return new TrcEventUnknown(line);
			}
			// The prototype only serves for dispatch; its Create builds a new instance from the
			// whole line, so parsed data is never kept in the shared prototype.
			return ((ITrcEvent)_type2Event[evt]).Create( line);
		}

		private EventFactory()
		{
		}
		/// <summary>
		/// The static initializer runs Init once, before the class is first used, so GetEvent
		/// always sees a filled table.
		/// </summary>
		static Hashtable _type2Event = Init();
	}//end class


	/////////////////////////////////////////////////////////////////////////////
	// mangement object for trace file
	// used to write output
	// 3 output files
	public class TraceFileMgr
	{
		/// <summary>
		/// Public static fields, so the three file names can be reassigned before the first
		/// GetInstance call.
		/// </summary>
		public static string FLW_FILE = "TraceFlow.log";
		public static string ERR_FILE = "TraceErr.log";
		public static string LGD_FILE = "TraceLegend.log";

        
		// file handle
		int _TrcLgdFHndl;
		/// <summary>
		/// Handles returned by LogHelperWrap.Init, stored on the instance.
		/// </summary>
		int _TrcFlwFHndl;
		int _TrcErrFHndl;
        
		// singleton
		static bool _initialized = false;
		/// <summary>
		/// _initialized is static while the handles are instance fields, so only the first call on
		/// any instance opens the three logs. They open in the order legend, flow, error, and later
		/// calls return this without opening again.
		/// </summary>
		public TraceFileMgr GetInstance()
		{
			if ( !_initialized)
			{
				
				_TrcLgdFHndl = LogHelperWrap.Init(LGD_FILE,LogMode.LOG_MODE_DEFAULT) ;
				_TrcFlwFHndl = LogHelperWrap.Init(FLW_FILE,LogMode.LOG_MODE_DEFAULT) ;
				_TrcErrFHndl = LogHelperWrap.Init(ERR_FILE,LogMode.LOG_MODE_DEFAULT);
				_initialized = true;
			}
			return this;
		}
		private TraceFileMgr()
		{
		}
	};


	/////////////////////////////////////////////////////////////////////////////
	// reader for .tpt
	public class TracerReader
	{
		/// <summary>
		/// Opens the file at once through Reload, so a missing file makes construction throw
		/// FileNotFoundException.
		/// </summary>
		public TracerReader( string trcFileName)
		{
			Reload( trcFileName);
		}

		/// <summary>
		/// Any stream already open is closed before the new file is checked, so a failed reload
		/// leaves the reader with no open file.
		/// </summary>
		public void Reload( string trcFileName)
		{
			//reset
			if ( _trcStream != null)
			{
				_trcStream.Close();
				_trcStream = null;
			}
			// The name is cleared before the existence check, so after a failed reload FileName
			// returns null rather than the old name.
			_trcFileName = null;
			if ( !File.Exists( trcFileName))
			{
				throw new FileNotFoundException();
			}
			_trcFileName = trcFileName;
			// File.OpenText reads the file as UTF-8 text.
			_trcStream = File.OpenText( _trcFileName);
			_currentLineNum = 0;
		}
        
        

		/// <summary>
		/// Closes the stream if the caller has not done so; after Close the field is null and
		/// nothing more is done here.
		/// </summary>
		~TracerReader()
		{
			if ( _trcStream != null)
			{
				_trcStream.Close();
				_trcStream = null;
			}
		}

		/// <summary>
		/// Closes the file, for a caller that stops reading before its end.
		/// </summary>
		public void Close()
		{
			// Setting the field to null after closing makes a second Close call do nothing.
			if ( _trcStream != null)
			{
				_trcStream.Close();
				_trcStream = null;
			}
		}

		// return 1 event, return null if there is no event to read
		public ITrcEvent GetNextEvent()
		{
			// The counter advances before the read, so after the first event CurrentLineNum is 1.
			// For a 10-line file, the call that finds the end leaves it at 11.
			_currentLineNum += 1;
			_currentLine = _trcStream.ReadLine();
			if ( _currentLine != null)
			{
				// InvalidEventFormat and the factory's exceptions pass up to the caller unchanged,
				// and the line count still points at the bad line.
				return ParseLine( _currentLine);
			}
			// At end of file the stream is closed but the field still refers to it; a later Close
			// or the finalizer closes it again.
			_trcStream.Close();
			return null;
		}

		// accessor
		public int CurrentLineNum { get { return _currentLineNum;}}
		/// <summary>
		/// Null after a failed Reload.
		/// </summary>
		public string FileName{ get {return _trcFileName;}}
        
        
		// private
		// -- data member
		private string _trcFileName;
		/// <summary>
		/// Opened by Reload; closed at end of file, by Close, or by the finalizer.
		/// </summary>
		private System.IO.StreamReader _trcStream;
		private int _currentLineNum;
		/// <summary>
		/// The last raw line read; it is null once the end has been reached.
		/// </summary>
		private string _currentLine;
        

		// -- methods
		// put 1 event(1 line) to Event_list then associate if possible
		private ITrcEvent ParseLine(string line)
		{
			// Passes the line straight to the factory, which chooses the event class from its type
			// field.
			return EventFactory.GetEvent( line);
		}
	};
};
