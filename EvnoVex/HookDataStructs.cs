using System;

namespace EvnoVex
{
	/// <summary>
	/// Identifies the value types that are recognized at runtime.
	/// </summary>
	public enum VALUE_TYPE
	{
		/// <summary>
		/// Not a recognized value.
		/// </summary>
		UNKNOWN = 0,
		/// <summary>
		/// Primitive type.
		/// </summary>
		PRIMITIVE = 1,
		/// <summary>
		/// Array.
		/// </summary>
		ARRAY = 2,
		/// <summary>
		/// Structure.
		/// </summary>
		STRUCT = 3,
		/// <summary>
		/// Object.
		/// </summary>
		OBJECT = 4
	};

	/// <summary>
	/// Array Dimensions structure. This is used to hold lower and upper bounds of an array's dimensions.
	/// </summary>
	public struct ArrayDimensions
	{
		/// <summary>
		/// Lower bound of an array dimension.
		/// </summary>
		public int lower;
		/// <summary>
		/// Upper bound of an array dimension.
		/// </summary>
		public int upper;
	};

	/// <summary>
	/// Flags for determining parameter direction.
	/// </summary>
	[Flags]
	public enum PARAM_DIRECTION
	{
		/// <summary>
		/// INOUT is the combination IN | OUT, so testing for either bit also matches INOUT.
		/// </summary>
		IN = 1,
		OUT = 2,
		RETVAL = 4,
		INOUT = 3
	};

	/// <summary>
	/// Used to keep track of various attributes of runtime parameters.
	/// </summary>
	public struct ParamInfo
	{
		public string _name;
		public string _argName;
		public VALUE_TYPE _type;
		public PARAM_DIRECTION _direction;
		public bool _alreadyDeclared;
		public bool _isInputNullVal;
		public System.Type _paramType;
		public bool _nested;
	};

	/// <summary>
	/// Holds information about a runtime parameter.
	/// </summary>
	public struct ObjectInfo
	{
		public object objRef;
		public string variableName;
	};

	/// <summary>
	/// Identifies the various types of class construction.
	/// </summary>
	public enum E_Construction
	{
		UNKNOWN = -1,
		SERIALIZED = 0,
		SIMPLE  = 1,
	};

	/// <summary>
	/// Identifies the various events that are recorded for tracing.
	/// </summary>
	public enum E_TrcEvent
	{
		Unknown = -1,
		/// <summary>
		/// Place of the thread id in every event's line; the event type follows it at 1.
		/// </summary>
		Tid = 0,
		
		TracerInMethod = 100,
		/// <summary>
		/// Enter and leave follow TracerInMethod at 101 and 102; moving the base moves them too.
		/// </summary>
		TracerEnterMethod = TracerInMethod + 1,
		TracerLeaveMethod = TracerInMethod + 2,
		
		TracerNotifyMethodRecorded = 203,
		TracerNotifyInstanceName = 204,
		TracerNotifyInstanceCtor = 205,
		TracerNotifyException = 206,

		// Trace Legend
		TracerClassInfo = 300,
		TracerMethodInfo = 301

	};

	/// <summary>
	/// Places of the fields in a trace event's line, in the order that its parsing constructor
	/// reads them; *_MaxFld is the field count.
	/// </summary>
	public enum E_InMtd
	{
		InMtd_EventType = 1,
		InMtd_classInstanceID,
		InMtd_methodID,
		InMtd_MaxFld
	};

	public enum E_EnterMtd
	{
		EnterMtd_EventType = 1,
		EnterMtd_calledMethodID,
		EnterMtd_callerMethodID,
		EnterMtd_callerClassInstanceID,
		EnterMtd_MaxFld
	};

	public enum E_MtdRecored
	{
		MtdRecored_EventType = 1,
		MtdRecored_classInstanceID,
		MtdRecored_methodID,
		MtdRecored_recordIdx,
		MtdRecored_MaxFld
	};

	public enum E_InstanceName
	{
		InstanceName_EventType = 1,
		InstanceName_classID,
		InstanceName_classInstanceID,
		InstanceName_string,
		InstanceName_recordIdx,
		InstanceName_MaxFld
	};

	public enum E_InstanceCtor
	{
		InstanceCtor_EventType = 1,
		InstanceCtor_classID,
		InstanceCtor_classInstanceID,
		InstanceCtor_recordIdx,
		InstanceCtor_string,
		InstanceCtor_MaxFld
	};

	public enum E_Exception
	{
		Exception_EventType = 1,
		Exception_recordIdx,
		Exception_where,
		Exception_desc,
		Exception_MaxFld
	};

	public enum E_ClassInfo
	{
		ClassInfo_EventType = 1,
		ClassInfo_classID,
		ClassInfo_classString,
		ClassInfo_classType,
		ClassInfo_MaxFld
	};

	public enum E_MtdInfo
	{
		MtdInfo_EventType = 1,
		MtdInfo_classID,
		MtdInfo_mtdID,
		MtdInfo_string,
		MtdInfo_attr,
		MtdInfo_sig,
		MtdInfo_MaxFld
	};

	/// <summary>
	/// Identifies log levels.
	/// </summary>
	public enum LogLevel
	{
		LOG_LEVEL_NONE = 0x00,
		LOG_LEVEL_CRITICAL = 0x01,
		LOG_LEVEL_ERROR = 0x04,
		/// <summary>
		/// 0x05 is CRITICAL (0x01) with ERROR (0x04) set.
		/// </summary>
		LOG_LEVEL_HIGH_LEVEL_INFO = 0x05,	// LOG_LEVEL_ERROR + LOG_LEVEL_CRITICAL;
		LOG_LEVEL_WARNING = 0x08,
		/// <summary>
		/// 0x0C is WARNING (0x08) with ERROR (0x04) set.
		/// </summary>
		LOG_LEVEL_INFO = 0x0C,				// LOG_LEVEL_WARNING + LOG_LEVEL_ERROR;
		LOG_LEVEL_DEBUG	= 0x10
	};

	/// <summary>
	/// Identifies log modes.
	/// </summary>
	public enum LogMode
	{
		/// <summary>
		/// Mode values are bit flags and may be combined, except FLUSH_ALWAYS with SEND_BUF.
		/// </summary>
		LOG_MODE_DEFAULT = 0x00,			// Write to file as soon as buffer is full until flushed
		LOG_MODE_COMPRESS = 0x01,			// Compress Repeated Messages
		LOG_MODE_SEND_BUF = 0x02,			// Send buffer only
		LOG_MODE_FLUSH_ALWAYS = 0x04,		// Flush file at every write.  DO NOT USE WITH LOG_MODE_SEND_BUF !!!
		LOG_MODE_PRINT_LEVEL_PREFIX = 0x08,	// Write log prefix which identify the log level
		LOG_MODE_PRINT_THREAD_ID = 0x10,	// Prefix which Thread ID (windows assign) of the code which send to the log.
		LOG_MODE_ALL = LOG_MODE_COMPRESS | LOG_MODE_FLUSH_ALWAYS | LOG_MODE_PRINT_LEVEL_PREFIX | LOG_MODE_PRINT_THREAD_ID,
	};

	/// <summary>
	/// Describes the various modes that a hook can exist in.
	/// </summary>
	public enum PROPERTY_TYPE
	{
		NOT_PROPERTY = 0,		// hooked call is not a property
		GET = 1,				// '.get'
		SET = 2					// '.set'
	};

	/// <summary>
	/// Wraps various exception hooked processes.
	/// </summary>
	public enum EXCEPTION_HOOK_TYPE
	{
		GET_METHOD_INFO = 0,
		INVOKE_EXCLUDED,
		BEFORE_INVOKE,
		INVOKE,
		AFTER_INVOKE
	};

	/// <summary>
	/// This enum describes excluded methods for hooking.
	/// </summary>
	public enum E_RecordedEventIndex : long
	{
		/// <summary>
		/// All values are negative so they can never collide with a real recorded event index,
		/// which starts from zero.
		/// </summary>
		TOTALY_EXLUDED = (-10),
		NOT_RECORDED = (-9),
		FAILED = (-8),
		EXCEPTION = (-7) // Keep synchronized with E_BPExceptionIndex (BPController).
	};
}
