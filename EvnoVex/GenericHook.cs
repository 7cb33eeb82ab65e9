/*
 * Records one hooked method call. GenericHook receives the target's method handle, instance and
 * arguments in a CHookInfo. It records the inputs, runs the original method by reflection, records
 * the outputs and timing, and hands back the result or rethrows the original's exception. Methods
 * excluded by the filters, and event add or remove accessors, are only run, not recorded.
 * Thread-static flags, set and cleared along this path, let other code ask through IsEnabled,
 * IsCallingOriginal and DidCallOriginal whether recording is active on the current thread and
 * whether the original ran. Errors in any phase go through HandleException, which logs them and
 * never throws.
 */
using System;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;


namespace EvnoVex 
{
	/// <summary>
	/// Bundles one hooked call: the method handle, the target instance, an argument array filled by
	/// index through AddArg, and the short method name set during the hook.
	/// </summary>
	public struct CHookInfo 
	{
		public RuntimeMethodHandle _methodHandle;
		public Object _this;
		public Object[] _args;
		public int _argsCount;

        public String methodName;

		/// <summary>
		/// Allocates a fresh argument array of numArgs slots and drops any previous one, so it must
		/// be called before AddArg.
		/// </summary>
		public void Init(RuntimeMethodHandle methodHandle, Object thisPtr, int numArgs)
		{
			_argsCount = 0;
			_args = null;

			_methodHandle = methodHandle;
			_this = thisPtr;
			_argsCount = numArgs;
			_args = new Object[numArgs];
		}

		public void AddArg(Object arg, int index)
		{
			_args[index] = arg;
		}

		/// <summary>
		/// Index -1 addresses the instance, so the instance and the arguments can be reached
		/// through one index scheme.
		/// </summary>
		public Object GetArgVal(int index)
		{
			if (index == -1) {
				return _this;
			}
			return _args[index];
		}

	}
	
	public class CHook {

        /// <summary>
        /// This flag is shared by every thread and set only by the static constructor, so a failed
        /// permission check turns recording off for the whole process.
        /// </summary>
        private static bool m_isFatalError = false;
        /// <summary>
        /// Thread-static fields start out false on every thread; the initializer runs on one thread
        /// only, but the values match.
        /// </summary>
        [ThreadStatic]
        private static bool m_bDisabled = false;
        [ThreadStatic]
        private static bool m_bCalledOriginal = false;
        [ThreadStatic]
        private static bool m_bCallingOriginal = false;

		/// <summary>
		/// Runs once before CHook is first used. When the permission check fails, the BreakHook
		/// step is skipped.
		/// </summary>
		static CHook() 
		{
			// Demand that this code have some high level permissions
			if(!TestSecurityPermission(System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode))
			{
				m_isFatalError = true;
                try
                {
                    MessageBox.Show("A Security Exception occurred while trying to call unmanaged code.\nConsider modifying your machine’s permissions using the .NET Configuration Tool.\nVuGen was unable to record any events.\nConsider modifying your machine’s permissions using the .NET Configuration tool and then try recording again.\nFor more information, refer to the troubleshooting section in the documentation.",
                        "Virtual User Generator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch
                {
                }
				return;
			}

			// Setting the BreakHook option to 1 launches a debugger when CHook is first used.
			int breakHook = Convert.ToInt32(GeneralHelper.GetRecOption("BreakHook","0"));

			if (breakHook == 1) 
			{
				System.Diagnostics.Debugger.Launch();
			}
        }
        
        private static bool TestSecurityPermission(System.Security.Permissions.SecurityPermissionFlag flag) 
        {
            try 
            {
                System.Security.Permissions.SecurityPermission secPermission;
                secPermission = new System.Security.Permissions.SecurityPermission(flag);
                secPermission.Demand();
                return true;
            } 
            catch (Exception) 
            {
                return false;
            }
        }

        /// <summary>
        /// info is a copy of the caller's struct, so the methodName set here is not seen by the
        /// caller. The _args array is shared, however, so values that Invoke writes into it are
        /// seen.
        /// </summary>
        public static Object GenericHook(CHookInfo info) 
        {
            Object retVal = null;
            MethodBase methodBase = null;

            // The flags are reset at entry so values left by an earlier call on this thread do not
            // carry over. m_bDisabled stays true until an exit path clears it, including while the
            // original runs, so IsEnabled reports false for hooked calls made from inside.
            m_bCalledOriginal = false;
            m_bCallingOriginal = false;
            m_bDisabled = true; // disable recursion

            Exception exception = null;
            CodeGenMgr codeGenMgr = null;
            String methodFullName = "";
            
            bool totalyExclude = false;

            PROPERTY_TYPE propType = PROPERTY_TYPE.NOT_PROPERTY;

            try 
            {
                codeGenMgr = new CodeGenMgr();

                methodBase = MethodBase.GetMethodFromHandle(info._methodHandle);

                info.methodName = methodBase.Name;

                // This gives, for example, "NS.Cls::Run". If the lookup fails first, the name
                // stays empty and HandleException reports a failed event instead of a named
                // method.
                methodFullName = methodBase.ReflectedType.ToString() + "::" + info.methodName;

                methodBase.ToString();
                totalyExclude = ShouldTotallyExclude(methodFullName, methodBase);
            } 
            catch (Exception e) 
            {
                // enable otherwise we'll never get original method called
                m_bDisabled = false;
                // we just handle the error
                HandleException(EXCEPTION_HOOK_TYPE.GET_METHOD_INFO, methodFullName, e);
                // This exit returns null without invoking the original method.
                return retVal;
            }

            if (totalyExclude) 
            {
                try
                {
                    // This is set before the call and reset below only when the invocation itself
                    // fails, not when the method throws.
                    m_bCalledOriginal = true;

                    m_bCallingOriginal = true;

                    retVal = InvokeOriginalMethod(info);
                }
                catch (TargetInvocationException e)
                {
                    m_bCallingOriginal = false;

                    m_bDisabled = false;

                    HandleException(EXCEPTION_HOOK_TYPE.INVOKE_EXCLUDED, methodFullName, e);
                    // The original's own exception reaches the caller, as it would without the
                    // hook.
                    throw e.InnerException;
                }
                catch (Exception e)
                {
                    m_bCallingOriginal = false;

                    // let the normal execustion continue

                    m_bCalledOriginal = false;

                    HandleException(EXCEPTION_HOOK_TYPE.INVOKE_EXCLUDED, methodFullName, e);
                }
                finally
                {
                    m_bCallingOriginal = false;

                    m_bDisabled = false;
                }

                return retVal;
            }
            try
            {
                // For a property accessor such as "get_Title", the name becomes "Title"; "set_" is
                // also four characters.
                propType = CodeGenMgr.ExaminePropertyType(info, methodBase);
                if (propType != PROPERTY_TYPE.NOT_PROPERTY)
                {
                    // remove first 4 letters that indicate that whis is a property, 
                    // this fixes an overload bug in VB generated code 
                    info.methodName = info.methodName.Substring(4);
                }

                if (CodeGenMgr.CodeGenLogHandler != 0) 
                {
                    LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_INFO, "Event {0}, Method: {1}\n", CodeGenMgr.EventIndex, methodFullName);
                   if (LogHelperWrap.IsEnabled((int)LogLevel.LOG_LEVEL_DEBUG))
                    {
                        LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_DEBUG, "Before pre-call analysis\n");

                        String stackTrace = Environment.StackTrace;
                        // Frames are listed innermost first, so cutting after this frame leaves
                        // only the hooked method's callers in the log.
                        int genHookIdx = stackTrace.IndexOf("GenericHook(CHookInfo info)");
                        if (genHookIdx > -1)
		                {
                            stackTrace = stackTrace.Substring(genHookIdx + 27); // 27 = length of search string
		                }
                        LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_DEBUG, "StackTrace:{0}\n", stackTrace);
                    }
                }

                codeGenMgr.SerializeInParams(methodBase, info, propType);

                CTracerHook.NotifyMethodRecorded(info, CodeGenMgr.EventIndex);
                
                // retVal is still null here. The matching call with false after the invocation
                // receives the result.
                ADOHelper.CreateGridsInfo(info._args, true, codeGenMgr, retVal);

                LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_DEBUG, "Before original function invocation\n");
            } 
            catch (Exception e) 
            {
                // enable otherwise we'll never get original method called
                m_bDisabled = false;
                // we just handle the error continue
                HandleException(EXCEPTION_HOOK_TYPE.BEFORE_INVOKE, methodFullName, e);
                // recording may fail, but the original function still should be called
                return retVal;
            }

            // The millisecond tick counts bracket only the reflective call, and both are handed to
            // FlushCode.
            int start = System.Environment.TickCount;

            try 
            {
                m_bCallingOriginal = true;
                // MethodBase.Invoke wraps anything the original throws in a
                // TargetInvocationException. Any other exception means the call could not be made
                // at all, for example because the arguments did not match.
                retVal = InvokeOriginalMethod(info);
                
            } 
            catch (TargetInvocationException e) 
            {
                m_bCallingOriginal = false;
                // original method has thrown an exception. Lets record it too,
                // and than re-throw it
                exception = e.InnerException;
                // The method does not return here. It goes on to record the outputs and rethrows
                // the stored inner exception at the end.
                HandleException(EXCEPTION_HOOK_TYPE.INVOKE, methodFullName, e);
            } 
            catch (Exception e) 
            {
                m_bCallingOriginal = false;
                // driver has thrown an exception let the normal exection to continue
                m_bDisabled = false;
                HandleException(EXCEPTION_HOOK_TYPE.INVOKE, methodFullName, e);
                // The original did not complete, so m_bCalledOriginal stays false and nothing
                // after the call is recorded.
                return retVal;
            } 

            m_bCallingOriginal = false;
            // This is also reached when the original threw, since that exception was only stored.
            m_bCalledOriginal = true;

            int end = System.Environment.TickCount;

            try
            {
                LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_DEBUG, "Before post-call analysis\n");

                // info._args now holds the values that Invoke wrote back for ref and out
                // parameters.
                codeGenMgr.SerializeOutParams(methodBase, info, propType, retVal);

                CodeGenMgr.SendRecLogMessage(methodFullName);
                codeGenMgr.FlushCode(start, end, exception);

		        ADOHelper.CreateGridsInfo(info._args, false, codeGenMgr, retVal);	

                LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_DEBUG, "Leave Generic Hook\n");
            } 
            catch (Exception e) 
            {
                // we just handle the error continue
                HandleException(EXCEPTION_HOOK_TYPE.AFTER_INVOKE, methodFullName, e);
            }

            // enable otherwise we'll never get original method called
            m_bDisabled = false;

            // raether rethrow the orginal function exception
            if (exception != null) 
            {
                // This is thrown after m_bDisabled has been cleared, so the thread is enabled
                // again even though the caller receives the exception.
                throw exception;
            }

            return retVal;
        }

        /// <summary>
        /// Also excludes event subscriptions. For example, "add_Click" gives "Click", and if the
        /// reflected type has a public event of that name, the accessor is run without being
        /// recorded. A method named like "add_Total" with no matching event is recorded as usual.
        /// </summary>
        static bool ShouldTotallyExclude(String methodFullName, MethodBase methodBase) 
        {
            if (FilterHelper.ShouldExcludeRecord(methodFullName)) 
            {
                return true;
            }

            String methodName = methodBase.Name;

            if (methodName.StartsWith("add_") || methodName.StartsWith("remove_")) 
            {
                // get the name of the event
                String eventName = methodName.Substring( methodName.IndexOf('_') +1);

                Type type = methodBase.ReflectedType;

                // see if it is an event
                if (type.GetEvent(eventName) != null) 
                {
                    LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_DEBUG, "Exclude recording of event: {0}\n", methodFullName);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Any failure while reporting is swallowed, so calling this never adds a new exception to
        /// the hook's path.
        /// </summary>
        static void HandleException(EXCEPTION_HOOK_TYPE eType, String methodName, Exception e) 
        {
            try 
            {
                StringBuilder stringBuilder = new StringBuilder();

                // An exception thrown by the original method itself is logged at info level, and
                // the method returns without taking the error path below.
                if (e is TargetInvocationException) 
                {
                    if (eType == EXCEPTION_HOOK_TYPE.INVOKE_EXCLUDED) 
                    {
                        stringBuilder.Append("Excluded ");
                    } 
                    else if(eType == EXCEPTION_HOOK_TYPE.INVOKE)
                    {
                        stringBuilder.Append("Recorded ");
                    }

                    Type type = e.InnerException.GetType();
    
	                stringBuilder.AppendFormat("method {0} threw a TargetInvocation exception.\nInner exception:{1}\n", methodName, type.ToString());
                
                    if( LogHelperWrap.IsEnabled((int)LogLevel.LOG_LEVEL_DEBUG) )
		            {
			            stringBuilder.AppendFormat("{0}\n", e.InnerException.StackTrace);
		            }
                    LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_INFO, stringBuilder.ToString());
                    
                    return;
                }

                if (!methodName.Equals("")) 
                {
                    stringBuilder.AppendFormat("Error: Failed to record method \"{0}\".\n", methodName);
                } 
                else 
                {
                    stringBuilder.Append("Error: Failed to record an event.\n");
                }

                // Only the first line is passed here; the exception type and the phase text are
                // appended afterwards.
                Logger.WriteCall(stringBuilder.ToString(),"",0,0);

                if (e is System.Security.SecurityException) 
                {
                    stringBuilder.Append("A Security Exception occurred.\nConsider modifying your machine’s permissions using the .NET Configuration Tool.\nFor more information, refer to the documentation.\n");
                } 
                else 
                {
                    stringBuilder.AppendFormat("An exception of type {0} occurred.\n", e.GetType().ToString());
                }

                switch (eType) 
                {
                    case EXCEPTION_HOOK_TYPE.GET_METHOD_INFO:
                        stringBuilder.Append("Failed to do get method info.\n");
                        break;
                    case EXCEPTION_HOOK_TYPE.INVOKE_EXCLUDED:
                        stringBuilder.Append("Failed to invoke excluded method.\n");
                        break;
                    case EXCEPTION_HOOK_TYPE.BEFORE_INVOKE:
                        stringBuilder.Append("Unable to do pre-call analysis.\n");
                        break;
                    case EXCEPTION_HOOK_TYPE.INVOKE:
                        stringBuilder.Append("Failed to invoke method.\n");
                        break;
                    case EXCEPTION_HOOK_TYPE.AFTER_INVOKE:
                        stringBuilder.Append("Unable to do post-call analysis.\n");
                        break;
                }
    
                String exceptionTraceMsg = stringBuilder.ToString();

                CodeGenMgr.SendRecLogMessage(exceptionTraceMsg);
                
                LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_ERROR, "{0}{1}\n", exceptionTraceMsg, e.StackTrace);
                // The tracer receives the phase as the enum's text, for example "BEFORE_INVOKE".
                CTracerHook.NotifyException(CodeGenMgr.EventIndex, eType.ToString(), exceptionTraceMsg);
            }
            // suppress the recording exceptions
            catch (Exception) 
            {}
        }
        /// <summary>
        /// Returns false once the process-wide fatal flag is set, or while a hook is running on
        /// this thread.
        /// </summary>
        public static bool IsEnabled() 
        {
            return !m_isFatalError && !m_bDisabled;
        }

        /// <summary>
        /// Returns true only during the reflective call of the original from GenericHook.
        /// </summary>
        public static bool IsCallingOriginal() 
        {
            return m_bCallingOriginal;
        }

        public static bool DidCallOriginal() 
        {
            return m_bCalledOriginal;
        }

        /// <summary>
        /// Resolves the handle again. A static target is invoked with null, and an instance target
        /// on info._this. Invoke writes ref and out results back into info._args.
        /// </summary>
        static Object InvokeOriginalMethod(CHookInfo info) 
        {
            Object retVal;
            MethodBase methodBase = MethodBase.GetMethodFromHandle(info._methodHandle);

            if (methodBase.IsStatic) 
            {
                retVal = methodBase.Invoke(null, info._args);
            } 
            else 
            {
                retVal = methodBase.Invoke(info._this, info._args);
            }

            return retVal;
        }
	}
}
