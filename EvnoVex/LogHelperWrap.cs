/*
 * Wraps a native logging library that opens, flushes and closes log files and sends messages by
 * handle mask and level. Every wrapper except IsEnabled catches all exceptions, so a missing or
 * failing library silences logging instead of breaking the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace EvnoVex {
	public class LogHelperWrap {

        /// <summary>
        /// This import is not wrapped, so a load failure here reaches the caller.
        /// </summary>
        [DllImport("AlreVioLogHelper.dll", EntryPoint = "IsEnabledLogHelper", CharSet=CharSet.Ansi)]
        public static extern bool IsEnabled(int level);

        [DllImport("AlreVioLogHelper.dll", EntryPoint = "InitNewLogFile", CharSet=CharSet.Ansi)]
        private static extern int LogHelperInit([MarshalAs(UnmanagedType.LPStr)] string fileName, int modeMask);

		[DllImport("AlreVioLogHelper.dll", EntryPoint = "FlushLogFile", CharSet=CharSet.Ansi)]
		private static extern void LogHelperFlush(int logHandleMask);	

		[DllImport("AlreVioLogHelper.dll", EntryPoint = "CloseLogFile", CharSet=CharSet.Ansi)]
		private static extern void LogHelperClose(int logHandleMask);

		[DllImport("AlreVioLogHelper.dll", EntryPoint = "SendLogMessage", CharSet=CharSet.Ansi)]
        private static extern void LogHelperSendMsg(int logHandleMask, int level, [MarshalAs(UnmanagedType.LPStr)] string msg);

        /// <summary>
        /// The private constructor means the class is used only through its static members.
        /// </summary>
        private LogHelperWrap() {}

		public static int Init(string fileName, LogMode modeMask)
		{
			try{
				return LogHelperInit(fileName, (int)modeMask);
			}catch(Exception){}

			// -1 signals failure, for example when the library cannot be loaded.
			return -1;
		}

		public static void Flush(int logHandleMask)
		{
			try{
				LogHelperFlush(logHandleMask);
			}catch(Exception){}
		}

		public static void Close(int logHandleMask)
		{
			try{
				LogHelperClose(logHandleMask);
			}catch(Exception){}
		}

        /// <summary>
        /// A call that passes a lone message string picks this overload over the params one, so any
        /// braces in msg are sent as they are, without formatting.
        /// </summary>
        public static bool SendMsg(int logHandleMask, LogLevel level, string msg) 
        {
            try { 
                LogHelperSendMsg(logHandleMask, (int)level, msg);
                return true;
            } catch (Exception) { 
            }
            return false;
        }

        public static bool SendMsg(int logHandleMask, LogLevel level, string msgFormat, params object[] args)
        {
            try { 
                // A bad format string makes String.Format throw; that exception is caught, so the
                // message is dropped and false is returned.
                LogHelperSendMsg(logHandleMask, (int)level, String.Format(msgFormat, args)); 
                return true;
            } catch (Exception) { 
            }
            return false;
        }
	}
}
