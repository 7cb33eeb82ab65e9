using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Reflection;

namespace EvnoVex
{
	/// <summary>
	/// '.Net Tracer' is alternative target for the Lib,
	/// that can notify of object interactions and their logical sequence,
	/// to all interested parties that run in their own process space.
	/// </summary>
	public class CTracerHook
	{
		/// <summary>
		/// The for the following case:
		///		'Type not supported with parameter binding API'
		/// </summary>
		private const uint EVENT_ARGS_AS_ARRAY = 0xff000000;
		/// <summary>
		/// Unique name generator
		/// </summary>
		static private ObjNamesMgr	_nameMgr = new ObjNamesMgr(false);
		/// <summary>
		/// Keeps track of already notified classes
		/// </summary>
		static private Hashtable _handledClassHT = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Keeps track of already notified methods
		/// </summary>
		static private Hashtable _handledMethodsHT = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// protocol the information to stout file handles
		/// </summary> 
		private const string        DOTNET_TRC_PROTOCOL_ID  = "NetTrace";
		/// <summary>
		/// Trace file handles
		/// </summary>
		static private int          _TrcLegendHndl = 0;
		static private int          _TrcFlowHndl = 0;
		static private int          _TrcErrHndl = 0;
		static private bool bUseTrcFiles = true;
		static private bool		_isEnabled = false;
		[ThreadStatic]			// per thread settings.
		static private bool     _isInTracer = false;
		/// <summary>
		/// Initialize tracing parameters.
		/// </summary>
		static CTracerHook()
		{
			try
			{
				// Tracing is on only when bit 0x40 is set in LogLevel; for example 0x41 enables it
				// and the default 1 does not. A non-numeric value makes Convert throw, which fails
				// the type initializer.
				int	logLevel = Convert.ToInt32(GeneralHelper.GetRecOption( "LogLevel", "1" ));
				if( 0 != ( logLevel & GeneralHelper.REC_OPT_ENABLE_TRACER_BIT ) )
				{
					_isEnabled = true;
					// The value is read but the files below are opened with the default mode
					// regardless of it.
					int logMode = Convert.ToInt32(GeneralHelper.GetRecOption( "TraceLogMode", "0" ));
					// The three handles stay 0 when tracing is disabled; every public entry point
					// checks the enabled flag first, so they are not used in that case.
					_TrcLegendHndl = LogHelperWrap.Init( TraceFileMgr.LGD_FILE, LogMode.LOG_MODE_DEFAULT );
					_TrcFlowHndl   = LogHelperWrap.Init( TraceFileMgr.FLW_FILE, LogMode.LOG_MODE_DEFAULT  );
					_TrcErrHndl   = LogHelperWrap.Init( TraceFileMgr.ERR_FILE, LogMode.LOG_MODE_DEFAULT  );
				}
				else
				{
					return;		// no need to intialize
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Hooks method invocation for tracing.
		/// </summary>
		/// <param name="thisPtr">'This' of a method</param>
		/// <param name="methodHandle">Method information</param>
		public static void HookTrace( object thisPtr, RuntimeMethodHandle methodHandle)
		{
			// The guard flag is per thread, so a method that is itself hooked and runs inside the
			// tracer on this thread returns here instead of recursing; other threads are
			// unaffected.
			if( _isInTracer )	
				return;		// in possible nested call to tracer

			if( _isEnabled == false )
				return;								// not active
			if( CHook.IsEnabled() == false && CHook.IsCallingOriginal() == false )
				return;								// not active

			// Set only after the enabled checks so a disabled tracer never touches the flag; the
			// finally below always clears it, even when a send throws.
			_isInTracer = true;
			try
			{
				// Get class/method info
				int		classID, methodID;
				string	className, methodName, methodSig;
				int		classAttr, methodAttr;
				GetInfoFromMethodHandle( methodHandle, out classID, out className, out classAttr, out methodID, out methodName, out methodAttr, out methodSig );
				// Check and add happen under one lock so two threads cannot both write the same
				// class to the legend.
				lock(_handledClassHT.SyncRoot)
				{
					// The class is marked as handled before the legend write, so a failed write is
					// logged once and never retried for this class.
					if( _handledClassHT.Contains( classID ) == false)
					{
						//add class to Trace legend as a class
						_handledClassHT.Add( classID, null );
						if( SendEventClassInfo( classID, className, classAttr ) == false )
						{
							string msg = string.Format("In HookTrace - Fail SendEventClassInfo({0},{1})\n", classID.ToString(), className );
							LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
						}
					}
				}
				lock(_handledMethodsHT.SyncRoot)
				{
					if( _handledMethodsHT.Contains( methodID ) == false)
					{
						//add method to Trace legend as a method
						_handledMethodsHT.Add( methodID, null );
						if( SendEventMethodInfo( classID, methodID, methodName, methodAttr, methodSig ) == false)
						{
							string msg = string.Format("In HookTrace - Fail SendEventMethodInfo({0},{1},{2})\n", classID.ToString(), methodID.ToString(), methodName );
							LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
						}
					}
				}
				// Get instance ID
				int instanceID = 0;
				// Static methods pass a null this and are traced with instance ID 0.
				if( thisPtr != null )
				{
					_nameMgr.GetInstanceUniqueName( thisPtr, out instanceID );
				}
				//add method to Trace flow as a call to a method
				if( SendEventInMethod( instanceID, methodID ) == false )
				{
					string msg = string.Format("In HookTrace - Fail SendEventInMethod({0},{1})\n", instanceID.ToString(), methodID.ToString() );
					LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
				}
			}
			catch( System.Exception exc)
			{
				string msg = string.Format("In HookTrace - Exception - {0}\n", exc.Message );
				LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
			}
			finally
			{
				_isInTracer = false;
			}
		}

		/// <summary>
		/// Hooks method intra invocations for tracing.
		/// </summary>
		/// <param name="callerThisPtr">'This' of caller method</param>
		/// <param name="callerMethodHandle">Caller method information</param>
		/// <param name="calledMethodHandle">Called method information</param>
		public static void HookEnter( object callerThisPtr, RuntimeMethodHandle callerMethodHandle, System.RuntimeMethodHandle calledMethodHandle )
		{
			if( _isInTracer )	
				return;		// in possible nested call to tracer

			if( _isEnabled == false )
				return;								// not active

			_isInTracer = true;
			try
			{
				HookEnterLeave( true, callerThisPtr, callerMethodHandle, calledMethodHandle );
			}
			catch( System.Exception exc)
			{
				string msg = string.Format("In HookEnter - Exception - {0}\n", exc.Message );
				LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
			}
			finally
			{
				_isInTracer = false;
			}
		}

		/// <summary>
		/// Hooks method intra invocations for tracing.
		/// </summary>
		/// <param name="callerThisPtr">'This' of caller method</param>
		/// <param name="callerMethodHandle">Caller method information</param>
		/// <param name="calledMethodHandle">Called method information</param>
		public static void HookLeave( object callerThisPtr, RuntimeMethodHandle callerMethodHandle, System.RuntimeMethodHandle calledMethodHandle )
		{
			if( _isInTracer )	
				return;		// in possible nested call to tracer

			if( _isEnabled == false )
				return;								// not active

			_isInTracer = true;
			try
			{
				HookEnterLeave( false, callerThisPtr, callerMethodHandle, calledMethodHandle );
			}
			catch( System.Exception exc)
			{
				string msg = string.Format("In HookLeave - Exception - {0}\n", exc.Message );
				LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
			}
			finally
			{
				_isInTracer = false;
			}
		}

		/// <summary>
		/// Notify instance name from target
		/// </summary>
		/// <param name="obj">The object to be named</param>
		/// <param name="objName">The name of the object to be linked to the object</param>
		/// <param name="recordedEventIdx">Index of the recorded event for which the name is given</param>
		public static bool NotifyInstanceName( object obj, string objName, long recordedEventIdx )
		{
			// When tracing is off this reports success, so callers cannot tell a disabled tracer
			// from a written event.
			if( _isEnabled == false )
				return true;								// not active
			try
			{
				if( obj == null || objName == null )
					return false;
				// The class ID is the hash code of the runtime type, matching the ID that
				// GetInfoFromMethodHandle writes to the legend for classes seen through their
				// reflected type.
				int     classID = obj.GetType().GetHashCode();
				int		instanceID;
				_nameMgr.GetInstanceUniqueName( obj, out instanceID );
				if( SendEventInstanceName( classID, instanceID, objName, recordedEventIdx ) == false )
				{
					string msg = string.Format("In NotifyInstanceName - Fail SendEventInstanceName({0},{1},{2},{3})\n",
						classID.ToString(), instanceID.ToString(), objName, recordedEventIdx.ToString() );
					LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
					return false;
				}
			}
			catch( System.Exception exc)
			{
				string msg = string.Format("In NotifyInstanceName - Exception - {0}\n", exc.Message );
				LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
				return false;
			}
			return true;
		}

		/// <summary>
		/// Notify current method parameteres
		/// </summary>
		/// <param name="info">The hooked method information</param>
		/// <param name="recordedEventIdx">index of the parameters to the global arguments to be recieved</param>
		public static bool NotifyMethodRecorded( CHookInfo info, long recordedEventIdx )
		{
			if( _isEnabled == false )
				return true;								// not active
			try
			{
				MethodBase method = MethodBase.GetMethodFromHandle( info._methodHandle );
				int     classID = method.ReflectedType.GetHashCode();
				// The method ID is the hash of the MethodBase, as the legend identifies the method.
				int		methodID = method.GetHashCode();
				int		instanceID = 0;
				if( info._this != null )
					_nameMgr.GetInstanceUniqueName( info._this, out instanceID );
				if( SendEventMethodRecorded( instanceID, methodID, recordedEventIdx ) == false )
				{
					string msg = string.Format("In NotifyMethodRecorded - Fail SendEventMethodRecorded({0},{1},{2})\n",
							instanceID.ToString(), methodID.ToString(), recordedEventIdx.ToString() );
					LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
					return false;
				}
			}
			catch( System.Exception exc)
			{
				string msg = string.Format("In NotifyMethodRecorded - Exception - {0}\n", exc.Message );
				LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Notify that a ctor of object has been recorded
		/// </summary>
		/// <param name="theInstance">The constructed object</param>
		/// <param name="recordedEventIdx">index of the parameters to the global arguments to be recieved</param>
		/// <param name="construction">The kind of construction</param>
		public static bool NotifyInstanceCtor( object theInstance, long recordedEventIdx, E_Construction construction )
		{
			if( _isEnabled == false )
				return true;								// not active
			try
			{
				if( theInstance == null )
					return false;
				int		instanceID;
				int		classID = theInstance.GetType().GetHashCode();
				_nameMgr.GetInstanceUniqueName( theInstance, out instanceID );
				if( SendEventInstanceCtor( classID, instanceID, recordedEventIdx, construction ) == false )
				{
					string msg = string.Format("In NotifyInstanceCtor - Fail SendEventInstanceCtor({0},{1},{2},{3})\n",
							classID.ToString(), instanceID.ToString(), recordedEventIdx.ToString(), ((int)construction).ToString("d") );
					LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
					return false;
				}
			}
			catch( System.Exception exc)
			{
				string msg = string.Format("In NotifyInstanceCtor - Exception - {0}\n", exc.Message );
				LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
				return false;
			}
			return true;
		}

		/// <summary>
		/// Notify Exception has occured
		/// </summary>
		/// <param name="recordedEventIdx">Index of the recorded event</param>
		/// <param name="where">Location</param>
		/// <param name="description">Description of the exception</param>
		public static bool NotifyException( long recordedEventIdx, string where, string description )
		{
			if( _isEnabled == false )
				return true;								// not active
			try
			{
				if( SendEventException( recordedEventIdx, where, description ) == false )
				{
					string msg = string.Format("In NotifyException - Fail SendEventException({0},{1},{2})\n",
							recordedEventIdx.ToString(), where, description );
					LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
					return false;
				}
			}
			catch( System.Exception exc)
			{
				string msg = string.Format("In NotifyException - Exception - {0}\n", exc.Message );
				LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
				return false;
			}
			return true;
		}

		static bool HookEnterLeave( bool isEnter, object callerThisPtr, RuntimeMethodHandle callerMethodHandle, System.RuntimeMethodHandle calledMethodHandle)
		{
			// Get class/method info
			int		calledClassID, calledMethodID, callerClassID, callerMethodID;
			string	calledClassName, calledMethodName, calledMethodSig, callerClassName, callerMethodName, callerMethodSig;
			int		calledClassAttr, calledMethodAttr, callerClassAttr, callerMethodAttr;
			// collect data about the attributs
			if( CHook.IsEnabled() == false && CHook.IsCallingOriginal() == false )
				return true;								// not active

			try
			{
				GetInfoFromMethodHandle( calledMethodHandle, out calledClassID, out calledClassName, out calledClassAttr, out calledMethodID, out calledMethodName, out calledMethodAttr, out calledMethodSig );
				GetInfoFromMethodHandle( callerMethodHandle, out callerClassID, out callerClassName, out callerClassAttr, out callerMethodID, out callerMethodName, out callerMethodAttr, out callerMethodSig );
				// write to Legend if necessary
				if( isEnter )
				{
					lock(_handledClassHT.SyncRoot)
					{
						if( _handledClassHT.Contains( calledClassID ) == false)
						{
							//add class to Trace legend as a class
							_handledClassHT.Add( calledClassID, null );
							if( SendEventClassInfo( calledClassID, calledClassName, calledClassAttr ) == false )
							{
								string msg = string.Format("In HookEnterLeave - Fail SendEventClassInfo({0},{1} for calledClass\n", calledClassID.ToString(), calledClassName );
								LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
							}
						}
					}
					lock(_handledMethodsHT.SyncRoot)
					{
						if( _handledMethodsHT.Contains( calledMethodID ) == false)
						{
							//add method to Trace legend as a method
							_handledMethodsHT.Add( calledMethodID, null );
							if( SendEventMethodInfo( calledClassID, calledMethodID, calledMethodName, calledMethodAttr, calledMethodSig ) == false)
							{
								string msg = string.Format("In HookTrace - Fail SendEventMethodInfo({0},{1},{2}) for calledMethod\n",
									calledClassID.ToString(), calledMethodID.ToString(), calledMethodName );
								LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
							}
						}
					}
					// The caller class is added in its own lock after the called method, so the
					// legend order for one call is called class, called method, caller class,
					// caller method.
					lock(_handledClassHT.SyncRoot)
					{
						if( _handledClassHT.Contains( callerClassID ) == false)
						{
							//add class to Trace legend as a class
							_handledClassHT.Add( callerClassID, null );
							if( SendEventClassInfo( callerClassID, callerClassName, callerClassAttr ) == false )
							{
								string msg = string.Format("In HookEnterLeave - Fail SendEventClassInfo({0},{1} for callerClass\n", callerClassID.ToString(), callerClassName );
								LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
							}
						}
					}
					lock(_handledMethodsHT.SyncRoot)
					{
						if( _handledMethodsHT.Contains( callerMethodID ) == false)
						{
							//add method to Trace legend as a method
							_handledMethodsHT.Add( callerMethodID, null );
							if( SendEventMethodInfo( callerClassID, callerMethodID, callerMethodName, callerMethodAttr, callerMethodSig ) == false)
							{
								string msg = string.Format("In HookTrace - Fail SendEventMethodInfo({0},{1},{2}) for callerMethod\n",
									callerClassID.ToString(), callerMethodID.ToString(), callerMethodName );
								LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
							}
						}
					}

				} // end if isEnter
				// About the flow.
				E_TrcEvent evtType = isEnter ? E_TrcEvent.TracerEnterMethod : E_TrcEvent.TracerLeaveMethod;
				// Get instance ID if present
				int callerClassInstanceID = 0;
				// A null caller this gives instance ID 0, as for static callers.
				if( callerThisPtr != null )
				{
					_nameMgr.GetInstanceUniqueName( callerThisPtr, out callerClassInstanceID );
				}
				if( isEnter )
				{
					if( SendEventEnterMethod( calledMethodID, callerMethodID, callerClassInstanceID ) == false )
					{
						string msg = string.Format("In HookEnterLeave - Fail SendEventEnterMethod({0},{1},{2},{3})\n",
							evtType.ToString(), calledMethodID.ToString(), callerMethodID.ToString(), 
							callerClassInstanceID.ToString() );
						LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
					}
				}
				else
				{
					if( SendEventLeaveMethod( calledMethodID, callerMethodID, callerClassInstanceID ) == false )
					{
						string msg = string.Format("In HookEnterLeave - Fail SendEventLeaveMethod({0},{1},{2},{3})\n",
							evtType.ToString(), calledMethodID.ToString(), callerMethodID.ToString(), 
							callerClassInstanceID.ToString() );
						LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
					}
				} // end informtaion for enter/leave
			}
			catch( System.Exception exc)
			{
				string msg = string.Format( "In HookEnterLeave - Exception - {0}\n", exc.Message );
				LogHelperWrap.SendMsg(_TrcErrHndl, LogLevel.LOG_LEVEL_NONE, msg );
				return false;
			}
			return true;
		}
		
		static void GetInfoFromMethodHandle( RuntimeMethodHandle rmh, out int classID, out string className, out int classAttr, out int methodID, out string methodName, out int methodAttr, out string methodSig )
		{
			MethodBase method = MethodBase.GetMethodFromHandle( rmh );
			// Hash codes serve as IDs, so two distinct types or methods with equal hashes would
			// share one legend entry and the later one would never be written.
			classID = method.ReflectedType.GetHashCode();
			className = method.ReflectedType.ToString();
			classAttr = ((int)(method.ReflectedType.Attributes));
			methodID = method.GetHashCode();
			methodName = method.Name;
			methodAttr = ((int)(method.Attributes));
			methodSig = method.ToString();
			return;
		}

		static bool SendEventClassInfo( int classID,
										string className,
										int attribute )
		{
			if (bUseTrcFiles) 
			{
				// Every event carries the calling thread's ID so flows from concurrent threads can
				// be separated in the flow file.
				int threadID = AppDomain.GetCurrentThreadId();
				// Format TrcLegend
				TrcEventClassInfo evt = new TrcEventClassInfo( threadID, classID, className, attribute );
				// Send to TrcFile
				return ( LogHelperWrap.SendMsg( _TrcLegendHndl, LogLevel.LOG_LEVEL_NONE, evt.ToString() ) );
			}
			return true;
		}

		static bool SendEventInMethod(
									int classInstanceID,
									int methodID )
		{
			if (bUseTrcFiles) 
			{
				int threadID = AppDomain.GetCurrentThreadId();
				// Format TrcFlw
				TrcEventInMtd evt = new TrcEventInMtd( threadID, classInstanceID, methodID );
				// Send to TrcFile
				return ( LogHelperWrap.SendMsg( _TrcFlowHndl, LogLevel.LOG_LEVEL_NONE, evt.ToString() ) );
			}
			return true;
		}
		
		static bool SendEventMethodInfo( int classID,
										int methodID,
										string methodName,
										int attribute,
										string signature )
		{
			if (bUseTrcFiles) 
			{
				int threadID = AppDomain.GetCurrentThreadId();
				// Format TrcLegend
				TrcEventMtdInfo evt = new TrcEventMtdInfo( threadID, classID, methodID, methodName, attribute, signature );
				// Send to TrcFile
				return ( LogHelperWrap.SendMsg( _TrcLegendHndl, LogLevel.LOG_LEVEL_NONE, evt.ToString() ) );
			}
			return true;
		}


		static bool SendEventEnterMethod( int calledMethodID,
										int callerMethodID,
										int callerClassInstanceID )
		{
			if (bUseTrcFiles) 
			{
				int threadID = AppDomain.GetCurrentThreadId();
				// Format TrcFlw
				TrcEventEnterMtd evt = new TrcEventEnterMtd( threadID, calledMethodID, callerMethodID, callerClassInstanceID );
				// Send to TrcFile
				return ( LogHelperWrap.SendMsg( _TrcFlowHndl, LogLevel.LOG_LEVEL_NONE, evt.ToString() ) );
			}
			return true;
		}

		static bool SendEventLeaveMethod( int calledMethodID,
										int callerMethodID,
										int callerClassInstanceID )
		{
			// Unlike the other senders this one does not test bUseTrcFiles and always writes to
			// the flow file.
			int threadID = AppDomain.GetCurrentThreadId();
			// Format TrcFlw
			TrcEventLeaveMtd evt = new TrcEventLeaveMtd( threadID, calledMethodID, callerMethodID, callerClassInstanceID );
			// Send to TrcFile
			return ( LogHelperWrap.SendMsg( _TrcFlowHndl, LogLevel.LOG_LEVEL_NONE, evt.ToString() ) );
		}

		static bool SendEventMethodRecorded( int classInstanceID,
											int methodID,
											long recordedEventIdx )
		{
			if (bUseTrcFiles) 
			{
				int threadID = AppDomain.GetCurrentThreadId();
				// Format TrcFlw
				TrcEventMtdRecorded evt = new TrcEventMtdRecorded( threadID, classInstanceID, methodID, recordedEventIdx );
				// Send to TrcFile
				return ( LogHelperWrap.SendMsg( _TrcFlowHndl, LogLevel.LOG_LEVEL_NONE, evt.ToString() ) );
			}
			return true;
		}
		
		static bool SendEventInstanceName(	int classID,
											int classInstanceID,
											string classInstanceName,
											long eventIdx )
		{
			if (bUseTrcFiles) 
			{
				int threadID = AppDomain.GetCurrentThreadId();
				// Format TrcFlw in case some args referenced another method
				TrcEventInstanceName evt = new TrcEventInstanceName( threadID, classID, classInstanceID, classInstanceName, eventIdx );
				// Send to TrcFile
				return (LogHelperWrap.SendMsg( _TrcFlowHndl, LogLevel.LOG_LEVEL_NONE, evt.ToString() ));
			}
			return true;
		}
		
		static bool SendEventException( long recordedEventIdx, string where, string desc )
		{
			if (bUseTrcFiles) 
			{
				int threadID = AppDomain.GetCurrentThreadId();
				// Format TrcFlw in case some args referenced another method; the description's line
				// breaks become spaces, as the reader takes each line for one event
				TrcEventException evt = new TrcEventException( threadID, recordedEventIdx, where, desc.Replace('\n', ' '));
				// Send to TrcFile
				return (LogHelperWrap.SendMsg( _TrcFlowHndl, LogLevel.LOG_LEVEL_NONE, evt.ToString() ));
			}
			return true;
		}
		
		static bool SendEventInstanceCtor(	int classID,
											int classInstanceID,
											long recordedEventIdx,
											E_Construction ctor )
		{
			if (bUseTrcFiles) 
			{
				int threadID = AppDomain.GetCurrentThreadId();
				// Format TrcFlw in case some args referenced another method
				TrcEventInstanceCtor evt = new TrcEventInstanceCtor( threadID, classID, classInstanceID, recordedEventIdx, ((int)(ctor)).ToString("d") );
				// Send to TrcFile
				return (LogHelperWrap.SendMsg( _TrcFlowHndl, LogLevel.LOG_LEVEL_NONE, evt.ToString() ));
			}
			return true;
		}
	}
}
