using System;
using System.Collections;
using System.Reflection;

namespace EvnoVex
{
	/// <summary>
	/// Hands out unique script variable names per recorded object and remembers which object got
	/// which name, keyed by type so lookups only scan instances of one type.
	/// </summary>
	public class ObjNamesMgr
	{
	
		/// <summary>
		/// Counter value in _varNameCounter marking a name taken verbatim; as a base it still gives
		/// generated "name_N" names, counted from 1, which can't be the name itself.
		/// </summary>
		public const int RESERVED_NAME = -1;
		public const int NO_INST = 0;

		/// <summary>
		/// Type key (full type name, ByRef marker stripped) to ArrayList of InstInfo; both tables
		/// are synchronized, but multi-step reads and writes still lock SyncRoot.
		/// </summary>
		private Hashtable _type2InstInfo = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Base name to last suffix handed out, or RESERVED_NAME when the name was taken verbatim.
		/// </summary>
		private Hashtable _varNameCounter = Hashtable.Synchronized(new Hashtable());

		// notify CTracer
		// CodeGenMgr tracer should not be notified
		// because it maintains its own instance staff to
		// be coordinated with the executed script while the
		// CTracer is linked only to the .Net Application run

		private bool _bNotifyTracer = true;


		// necessary for 2 way binding
		public ObjNamesMgr()
		{ 
			_bNotifyTracer = true;
		}
        
		public ObjNamesMgr(bool  bNotifyTracer)
		{
			_bNotifyTracer = bNotifyTracer;
		}
        
		// input : obj. name proposal, out parameter instance number
		// return : generated unique name 
		// flow : convert the type into a name , check if exist
		// in the colleection of object names – if yes increment
		// num of instances of a given type
		// update instance
		// if not exist name – insert new name
		// return 
		//
		// note : do not clone the object because we use saveGUI for saving the 
		//        code generated in VBScript so we need to derive the obj from MICDBConn class
		//        in the dot.net or use the MICClass interface
		public string GenInstanceUniqueName(object obj, string offeredName, out int instance, Type declaredType)
		{
			// Stays 0 when the offered name is used as is, so 0 means "no generated suffix".
			instance = 0;
			ArrayList instances; // array of Info per unique name
	
			// convert type to a unique key that is based on type names only
			// strip parameter style Y (byRef) as it is put as a separate suffix
			string type = ConvertType2Key(obj.GetType());

			// find specific var names collection upon that type to check if object already created
			lock(_type2InstInfo.SyncRoot)
			{
				// Check and insert under one lock so two threads recording the same new type share
				// a single list.
				if (_type2InstInfo.Contains(type)) 
				{
					// get collection to count instances 
					instances = (ArrayList) _type2InstInfo[type];
				} 
				else 
				{
					instances = new ArrayList();
					_type2InstInfo.Add(type, instances);
				}
			}
	
			// check that offered name is not already taken
			bool nameTaken = true;
			string objName = offeredName;
			if (offeredName != null) 
			{
				nameTaken = !AddReserveVarName(offeredName);
				if (nameTaken) 
				{
					// Attempt to reuse same name!
					// send warning
					LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_WARNING, "GenInstanceUniqueName: offeredName '{0}' is already in use",offeredName);
				}
			}
	
			// A null offered name, or one already taken, falls back to "TypeName_N", e.g. a second
			// DataTable gets "DataTable_2".
			if (offeredName == null || nameTaken) 
			{
				//generate a new var name
				objName = GenUniqueVarNameFromObj(obj, out instance);
			}
	
			// clone obj so later instanceNum.Clear() won't clear it 
			// clone only for structures as they are value
			// for an object the clon will be non equal on Control CompareInstances
			object clone = obj;
			// A boxed struct is copied so later changes to the caller's box do not alter the
			// stored value; GetObjInstanceInfo matches structs by Equals on this copy.
			if (obj.GetType().IsValueType)
				clone = CloneObject(obj);

			//Construct object info & link to collection
			InstInfo info = new InstInfo(objName, clone, instance, declaredType);
			// Added under the lock that the lookups enumerate the lists under, as ArrayList.Add is
			// not synchronized.
			lock(_type2InstInfo.SyncRoot)
			{
				instances.Add(info);
			}
	
			// notify tracer to create an instance in .Net application
			// the instance will be compared alive when using internal Name() method
			if (_bNotifyTracer) 
			{
				// new : notify the actual name as it will be in the script
				CTracerHook.NotifyInstanceName(clone, objName, CodeGenMgr.EventIndex);
			}
			return objName;
		}
	
		// input : object
		// return : registered instance number  
		// flow : use the special 2 step compare for most object instances
		// and the Object.Equals method for parameters 
		// iterate object instances and compare either 
		// for object/struct compare by Object.Equals to compare types
		// for objects compare by ReferenceEquals as it will check only real pointers 
		//    and is not overridden by impl.
		// if found - return the name of object
		// if not found - return null
		public string FindObjectName(object obj)
		{
			int instance;
			Type declaredType;

			return FindObjectName(obj, out instance, out declaredType);
		}

		/// <summary>
		/// Returns null with instance 0 and declaredType null when obj is null or was never
		/// registered.
		/// </summary>
		public string FindObjectName(object obj, out int instance, out Type declaredType)
		{
			instance = 0;
			declaredType = null;

			// NULL object has no name
			if (obj == null)
			{
				return null;
			}

			// for object/struct compare by Object.Equals to compare types
			// for objects compare by ReferenceEquals as it will check only real pointers
			// and is not overridden by impl.
			InstInfo objInstInfo = GetObjInstanceInfo(obj);
			if (objInstInfo == null)
			{
				return null;
			}

			instance = objInstInfo.Num;
			declaredType = objInstInfo.DeclaredType;

			return objInstInfo.Name;

		}

		// input : obj and out parameter return if obj was alreay created in VB
		// output : object name - either new if first time , or existing name otherwise
		// flow :
		// search for existing instance 
		// if exist return its name in the isAlreadyDeclared out param
		// else gen new instance name
		public string GetInstanceUniqueName(object obj, string offeredName, out bool isAlreadyDeclared, out int instance,
			bool newObj, ref Type declaredType)
		{
			isAlreadyDeclared = false;
			instance = 0;

			if (obj == null)
			{
				LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_ERROR, "GetInstanceUniqueName was called with null object\n");
				isAlreadyDeclared = false;
				instance = 0;
				// The literal "NULL" is returned as a name, so callers get a printable placeholder
				// instead of null.
				return "NULL";
			}

			Type specialDeclaredType;

			// if it is not a new object method
			if (!newObj)
			{
				// first check if it is a special class
				// attempt to find it in a special Var set of ADO classes
				// before checking the generic inst. api
				string objName = ADOHelper.FindSpecialClassName(this, obj, out instance, out specialDeclaredType);

				// if found yield the special ADO class Var name
				if (objName != null)
				{
					// The ref parameter is only overwritten when a match is found; otherwise the
					// caller's declared type flows into the new registration.
					declaredType = specialDeclaredType;
					// notify tracer to create an instance in .Net application
					// the instance will be compared alive when using internal Name() method
					if (_bNotifyTracer) 
					{
						//new : notify the actual name as it will be in the script
						CTracerHook.NotifyInstanceName(obj, objName, CodeGenMgr.EventIndex);
					}

					isAlreadyDeclared = true;
					return objName;
				}
			}

			// if this is not a special class handle generic object
			// if not exist - gen new instance name
			// else return its name
			InstInfo objInstInfo = GetObjInstanceInfo(obj);
			if (objInstInfo != null) 
			{
				isAlreadyDeclared = true;
				instance = objInstInfo.Num;
				declaredType = objInstInfo.DeclaredType;
				return objInstInfo.Name;
			}
	
            // Only reached when obj has no name yet, so every object gets exactly one InstInfo for
            // its lifetime in this manager.
            return GenInstanceUniqueName(obj, offeredName, out instance, declaredType);
		}
	
		public string GetInstanceUniqueName(object obj, out bool isAlreadyDeclared)
		{
			int instance;
			Type declaredType = null;
	
			return GetInstanceUniqueName(obj, null, out isAlreadyDeclared, out instance, false, ref declaredType);
		}
	
		public string GetInstanceUniqueName(object obj, out int instance)
		{
			bool isAlreadyDeclared;
			Type declaredType = null;
	
			return GetInstanceUniqueName(obj, null, out isAlreadyDeclared, out instance, false, ref declaredType);
		}

        public string GetInstanceUniqueName(object obj)
		{
			bool isAlreadyDeclared;
			int instance;
			Type declaredType = null;
	
			return GetInstanceUniqueName(obj, null, out isAlreadyDeclared, out instance, false, ref declaredType);
		}
	
		public string GetInstanceUniqueName(object obj, bool newObj)
		{
			bool isAlreadyDeclared;
			int instance;
			Type declaredType = null;
	
			return GetInstanceUniqueName(obj, null, out isAlreadyDeclared, out instance, newObj, ref declaredType);
		}
	
		// returns null if name wasn't added!
		public string GenUniqueVarNameFromName(string name)
		{
			int suffix;
			return GenUniqueVarNameFromName(name, out suffix);
		}
	
		// returns null if name wasn't added!
		public string GenUniqueVarNameFromName(string name, out int suffix)
		{
			// First use of a base returns 1, so generated names start at "_1", also for a base
			// that was taken verbatim; a null base returns 0 and yields null.
			suffix = IncVarNameCount(name);
			if (suffix < 1 || suffix == ObjNamesMgr.RESERVED_NAME) 
			{
				// Attempt to generate from a null base name
				// send warning
				LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_WARNING,"GenUniqueVarNameFromName: base name '{0}' is used as a reserved name\n", name);
				return null;
			}
	
			// generate unique name and store in CodeGenMgr's the storage of used var names
			return name + "_" + suffix;
		}        

		public string GenUniqueVarNameFromType(Type type)
		{
			return GenUniqueVarNameFromName(ConvertType2Name(type));
		}  
	
		// ret true if the name was found and its reference replaced
		// or false - this name is not known BY cur name mgr
		public bool UpdateObjRefByName(string objName, object newObjRef)
		{
			bool ret = false;

			// Returns false, after logging, instead of throwing on null input.
			if (newObjRef == null || objName == null)
			{
				LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_ERROR,"UpdateObjRefByName: either objName or newObjRef is null\n");
				return false;
			}

			// convert type to a unique key that is based on type names only
			// strip parameter style Y (byRef) as it is put as a separate suffix
			string typeKey = ConvertType2Key(newObjRef.GetType());
			// Lookup is by the new object's type, so a name registered under a different type is
			// never found here.
			if (!_type2InstInfo.Contains(typeKey))
			{
				return false;
			}


			InstInfo newChkObjInstInfo = null;
			ArrayList refNames = null;
			// loop on current ref list to find one with a name objName
			lock(_type2InstInfo.SyncRoot)
			{
				refNames = (ArrayList) _type2InstInfo[typeKey];

				IEnumerator chkObjsEnum = refNames.GetEnumerator();
				// Stops after the first InstInfo with that name; names are unique per manager, so
				// at most one matches.
				while(chkObjsEnum.MoveNext() && !ret)
				{
					newChkObjInstInfo = (InstInfo)chkObjsEnum.Current;
					if (newChkObjInstInfo.Name == objName)
					{
						// replace the object reference with the current one
						newChkObjInstInfo.SetRef(newObjRef);
						ret = true;
					}                
				}
			}
			return ret;
		}
	
		// internal helpers
		// convert type to a name that can be used as a unique var name prefix
		public static string ConvertType2Name(Type type)
		{
			// removing 'Y' (ByRef suffix
			// adding + for nested types
			string name = type.ToString();

			// strip parameter style Y (byRef) as it is put as a separate suffix
			if (name.EndsWith("&"))
			{
				// A ByRef type prints as "X&"; its element type gives the plain name "X".
				name = type.GetElementType().ToString();
			}

			// strip prefix before the last '.' as very long name names
			// are against VB name convention and may incur the XX characters 
			// The dot is looked for before any '[', where a generic's arguments begin.
			int varArgsOpen = name.IndexOf("[");
			int lastDot = name.LastIndexOf(".", varArgsOpen > 0 ? varArgsOpen : name.Length - 1);
			// Keeps only the short name, e.g. "System.Data.DataTable" becomes "DataTable", and a
			// generic's arity mark becomes '_', so "List`1[System.Int32]" ends as "List_1Arr" below.
			name = name.Substring(lastDot > 0 ? lastDot+1 : 0).Replace('`', '_');

			// strip array [] as convention might have been violiated
			// as in some out/in parameters being handled as a 1 item array
			int varArrOpen = name.IndexOf("[");
			// Replaces the bracket part, e.g. "Int32[]" becomes "Int32Arr" and "Int32[,]" becomes
			// "Int32Arr", so the name stays a valid identifier.
			if (varArrOpen > 0)
			{
				int varArrClose = name.LastIndexOf("]");
				string arrSpec = name.Substring(varArrOpen,varArrClose - varArrOpen +1);
				name = name.Replace(arrSpec,"Arr");
			}

			// strip + as it replaces the var name prefix for nested classes
			// prefix with Inner as a nested class is an inner class usually defined specificaly as and inner class 
			int plus = name.LastIndexOf("+");
			// "Outer+Nested" becomes "Inner_Nested"; only the last nesting level is kept.
			if (plus > 0)
			{
				name = "Inner_" + name.Substring(plus + 1);
			}
			
			return name;
		}
		
        
		// convert type to a unique key that is based on type names only
		private static string ConvertType2Key(Type type)
		{
			// removing 'Y' (ByRef suffix
			// adding + for nested types
			string name = type.ToString();

			// strip parameter style Y (byRef) as it is put as a separate suffix
			if (name.EndsWith("&"))
			{
				name = type.GetElementType().ToString();
			}
			
			return name;
		}

		// returned suffix is syncronized
		// using SyncronizeVarNameInstCount(obj)
		private string GenUniqueVarNameFromObj(object obj, out int instance)
		{
			return GenUniqueVarNameFromName(ConvertType2Name(obj.GetType()), out instance);
		}
		   
		private int IncVarNameCount(string sVarName)
		{
			if (sVarName == null) 	
			{
				// 0 is treated by GenUniqueVarNameFromName as failure.
				return 0;
			}
			int instance = 0;
			// instance = 0, 1, 2, 3, 4 ...
			//            -----------^
			//               supports 2 Gibi Items per type   
			// instance = -1
			//            ---^
			//               reserved name
	
			lock(_varNameCounter.SyncRoot)
			{
				if (_varNameCounter.Contains(sVarName))
				{
					instance = (int)_varNameCounter[sVarName];
				}
                
				// if instance = RESERVED_NAME the name is taken verbatim: as a base name it
				// counts from the start, as "name_N" can't be the name itself
				if (instance == RESERVED_NAME) 
				{
					instance = 0;
				}
	
				// Suffixes grow by one per call and are never reused, even if an object is later
				// dropped.
				_varNameCounter[sVarName] = ++instance;
	
				return instance;
			}
		}
	
		private  bool AddReserveVarName(string sVarName)
		{
			if (sVarName == null) 	
			{
				return false;
			}
			
			lock(_varNameCounter.SyncRoot)
			{
				// Refuses any name already counted, including bases used for generated names, so a
				// verbatim name never collides with "name_N" generation of the same base.
				if (_varNameCounter.Contains(sVarName)) 
				{
					return false;
				}
				_varNameCounter[sVarName] = RESERVED_NAME;
				return true;
			}
		}
	    
		// input : obj
		// return : obj info
		// flow : handling of primitive types is done by comparing to the internal Object.Equals
		// that compares according to value and not to pointer
		// handling of nested objects - string in XML - needs also like wise handling
		// while handling of objects is done by to check only references
		// not doing so can cause an error that should not has occurred for exapmle for a Zero Len array
		// error might occur as an array is an object and such object cannot be compare for value
		private InstInfo GetObjInstanceInfo(object obj)
		{
			if (obj == null) 
			{	
				return null;
			}
	
			// convert type to a unique key that is based on type names only
			// strip parameter style Y (byRef) as it is put as a separate suffix
			string typeKey = ConvertType2Key(obj.GetType());
			if (!_type2InstInfo.Contains(typeKey))
			{
				return null;
			}
	
			InstInfo objInfo = null;

			ArrayList refNames = null;
			// loop on current ref list
			lock(_type2InstInfo.SyncRoot)
			{
				refNames = (ArrayList) _type2InstInfo[typeKey];

				IEnumerator typeInstInfoEnum = refNames.GetEnumerator();
				InstInfo chkObjInfo = null;

				while (typeInstInfoEnum.MoveNext())
				{
					chkObjInfo = (InstInfo)typeInstInfoEnum.Current;
					// Value types are matched by Equals because each struct is stored as its own
					// copy; reference types by identity so overridden Equals, such as on empty
					// arrays, cannot merge distinct objects.
					if (obj.GetType().IsValueType) 
					{
						if (!Object.Equals(obj, chkObjInfo.Ref )) 
						{
							continue;
						}
						else
						{
							// found it!
							objInfo = chkObjInfo;
							break;
						}
                    
					}
					else if (Object.ReferenceEquals(obj, chkObjInfo.Ref))
					{
						// found it!
						objInfo = chkObjInfo;
						break;
					}
				}
			}
			return objInfo;
		}

		// make a clone of the object instance by calling its clone method
		private static object CloneObject(object origObj)
		{ 
		
			Type objType = origObj.GetType();
			object theObject = null;
		  
			// Access MemberwiseClone via reflection
			// for compatibility with the .NET FCL for CLI,
			// two BindingFlags must be specified explicitly
			try
			{
				// MemberwiseClone is protected, so it is reached through reflection with NonPublic
				// and Instance flags.
				MethodInfo mi = objType.GetMethod("MemberwiseClone", BindingFlags.Instance| BindingFlags.NonPublic);
				theObject = mi.Invoke(origObj,null); 
			}
			catch(Exception e)  
			{ 
				// shouldn't catch bad data err/crash to let testing know if something goes wrong
				// scenario should be handled by a previous log message that the script action was invalid somehow
                theObject = origObj;
				string errorDescr = ("' EXCEPTION CATCHED - WARNING attempt to clone a structure " + objType.ToString() + " failed\n" + 
					"'\t with exception " + e.GetType() + "\n" +
					"'\t structure  may not be correlated properly\n");
				// log it using the logger as well - in case tracer stops before recgui log
				Logger.WriteCall( errorDescr, "", Environment.TickCount, Environment.TickCount );
				// sending exception to the external log.
				Logger.SendRecLogMessage(".Net Recorder", errorDescr + e.StackTrace);
				LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_INFO, "Attempt to clone a structure {0} failed with exception:\n{1}\n", objType, e);
			}

			return theObject; 
		}   

		// internal class
		private class InstInfo 
		{
			private string _instName;
			private object _instRef;
			private int _instNum;
			// this type the object was declared - the type the method input/output returned 
			// note it can be diffferent from the actual type 
			// e.g. DataTable (Object returned from method) Vs. DataTable (Later upcast to Object)
			private Type _declaredType;

			public InstInfo(string instName, object instRef, int instNum, Type declaredType) 
			{
				_instName = instName;
				_instRef = instRef;
				_instNum = instNum;
				_declaredType = declaredType;
			}
		
			public string Name { get { return _instName; }}
			public object Ref { get { return _instRef; }}
			public int Num { get { return _instNum; }}
			public Type DeclaredType { get { return _declaredType; }}

			public void SetRef(object newRef) 
			{
				_instRef = newRef;
			}
		}
	}
}
