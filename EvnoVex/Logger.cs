/*
 * Forwards generated code, log messages and reference events to functions exported by
 * api_trapper.dll through P/Invoke. Each function's first string names the source, and calls are
 * always tagged "dotNet". GetScriptPath returns the folder that ADOHelper writes dataset files
 * into.
 */
using System.Runtime.InteropServices;

namespace EvnoVex
{
	/// <summary>
	/// The Logger class passes generated code fragments,
	/// log messages and reference events to the native recorder
	/// </summary>
	public class Logger
	{
		/// <summary>
		/// Native order is globals, init, callLog, action, retValComments; WriteCall takes init
		/// first and reorders the arguments here.
		/// </summary>
		[DllImport("api_trapper.dll", EntryPoint = "HookNotifyOnlineEvent", CharSet=CharSet.Auto)]
		private static extern int HookNotifyOnlineEvent(
			[MarshalAs(UnmanagedType.LPTStr)] string protocolid,
			[MarshalAs(UnmanagedType.LPTStr)] string globals,
			[MarshalAs(UnmanagedType.LPTStr)] string init,
			[MarshalAs(UnmanagedType.LPTStr)] string callLog,
			[MarshalAs(UnmanagedType.LPTStr)] string action,
			[MarshalAs(UnmanagedType.LPTStr)] string retValComments,
			int startTime,
			int endTime);
		
		[DllImport("api_trapper.dll", EntryPoint = "HookNotifyLogMessageEx", CharSet=CharSet.Auto)]
		private static extern int HookNotifyLogMessageEx(
			[MarshalAs(UnmanagedType.LPTStr)] string protocolid,
			[MarshalAs(UnmanagedType.LPTStr)] string message);
		
		[DllImport("api_trapper.dll",EntryPoint = "HookNotifyReferenceEvent",CharSet = CharSet.Auto)]
		private static extern int HookNotifyReferenceEvent([MarshalAs(UnmanagedType.LPTStr)]string protocolid,
			[MarshalAs(UnmanagedType.LPTStr)] string dllname,int level,int isCopyReference);

		/// <summary>
		/// Declared Ansi, so the returned native string is read as ANSI text.
		/// </summary>
		[DllImport("api_trapper.dll",EntryPoint = "GetScriptPath",CharSet = CharSet.Ansi)]
		public static extern string GetScriptPath();

		public static void WriteCall(string init, string callLog, string funcCall, string retValComments, string globals, int startTime, int endTime)
		{
			HookNotifyOnlineEvent("dotNet",globals,init,callLog,funcCall,retValComments, startTime, endTime);
		}

		/// <summary>
		/// Short form that sends empty strings for init, call log and return comments.
		/// </summary>
		public static void WriteCall(string funcCall, string globals, int startTime, int endTime)
		{
			HookNotifyOnlineEvent("dotNet",globals,"","",funcCall,"", startTime, endTime);
		}

		/// <summary>
		/// A newline is appended to every message before it is sent.
		/// </summary>
		public static void SendRecLogMessage(string recorder,string message)
		{
			HookNotifyLogMessageEx(recorder, message + "\n");
		}

		public static void SendRefrenceEvent(string protocolid,string dllname,int level,int isCopyReference) 
		{
			HookNotifyReferenceEvent(protocolid,dllname,level,isCopyReference);
		}
	}
}
