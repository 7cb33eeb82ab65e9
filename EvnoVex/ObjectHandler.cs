/*
 * Writes VB script lines that rebuild an object-typed parameter of a recorded call. Handle tries,
 * in order: a null value, a collection, a serializable type, a "simple" class, and finally an
 * unknown object. Collections are rebuilt item by item through CodeGenMgr.HandleType. Serializable
 * objects are written to files that the script loads back. Simple classes get New plus their
 * fields, and unknown objects get an explanatory note. Most output depends on a new script
 * variable having been declared for the value, and creation lines are written only before the call
 * for IN parameters. After the call, collections are copied into Object arrays so their contents
 * can be recorded.
 */
using System;
using System.Reflection;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
namespace EvnoVex
{
	public class ObjectHandler : TypeHandler 
    {
        /// <summary>
        /// Read once per process. "XML", "Binary" or "Both" choose which files
        /// HandleSerializableType writes.
        /// </summary>
        static string SerializationFormat;
        static ObjectHandler()
        {
			SerializationFormat = GeneralHelper.GetRecOption("SerializationFormat", "Binary");			
        }

        public ObjectHandler (CodeGenMgr codeGenMgr) 
		{
			_codeGenMgr = codeGenMgr;
		}

        /// <summary>
        /// Returns true as soon as any public constructor takes no parameters, and false when every
        /// public constructor needs arguments.
        /// </summary>
        private bool HasDefaultConstructor(Type type)
        {
            ConstructorInfo[] ctorInfo = type.GetConstructors();
            if (ctorInfo == null || ctorInfo.Length == 0)
                return true; // value types don't have explicit ctors, so it's OK (in this case they get default one )
            foreach (ConstructorInfo cInfo in ctorInfo)
            {
                ParameterInfo[] paramsInfo = cInfo.GetParameters();
                if (paramsInfo == null || paramsInfo.Length == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A simple class is one the script can rebuild with New followed by assigning its public
        /// fields. Any non-public instance field rules that out. typesInCheck holds the classes
        /// already checked in this check, so a field of such a class, as in a linked node, is not
        /// checked again.
        /// </summary>
        public bool IsSimpleClass(Type type, ArrayList typesInCheck = null)
        {
            // The list is created on the first call and passed down through the recursion. A class
            // met again along a chain of fields, as in a self-referencing node, therefore ends the
            // descent.
            if (typesInCheck == null)
                typesInCheck = new ArrayList();
            // The type is added before any check, so it counts as seen even if it then fails.
            typesInCheck.Add(type);
            // Must be valid and without parameters
            if (!HasDefaultConstructor(type))
                return false;
            // shouldn't contain non-public fields
            FieldInfo[] fieldInfos = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            if (fieldInfos.Length > 0)
                return false;

            // All fields must be also simple
            fieldInfos = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
            // Only fields that GetParamType classes as OBJECT are checked further; fields of other
            // kinds are accepted as they are.
            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                // object fields have to be of a simple type
                if ( CodeGenMgr.GetParamType(fieldInfo.FieldType, null) == VALUE_TYPE.OBJECT && !typesInCheck.Contains(fieldInfo.FieldType) && !IsSimpleClass(fieldInfo.FieldType, typesInCheck) )
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Before the call, and for IN parameters only, writes val to files under the script's
        /// SerializedObjects folder and emits a line that loads it back, cast to the runtime type.
        /// For example, parameter obj1 of type NS.Item in Binary mode gives obj1 =
        /// DirectCast(Utils.GetSerializedObject("obj1.bin"), NS.Item). After the call it does
        /// nothing.
        /// </summary>
        private void HandleSerializableType(ref ParamInfo paramInfo, CodeFragment code, Object val, bool isBeforeMethodCall)
        {
            Type type;

            type = paramInfo._paramType;
            Type concreteType = val != null ? val.GetType() : type;

            if (isBeforeMethodCall && (paramInfo._direction & PARAM_DIRECTION.IN) != 0)
            {
                try 
                {
                    CTracerHook.NotifyInstanceCtor(val, CodeGenMgr.EventIndex, E_Construction.SERIALIZED);

                    String basePath = Logger.GetScriptPath();


                    // serializing the code
                    basePath = basePath + "SerializedObjects";		
                    if(!Directory.Exists(basePath)){
                        Directory.CreateDirectory(basePath);
                    }

                    Stream stream;
                    IFormatter formatter;

                    String fileName = paramInfo._name + ".bin";

                    if (SerializationFormat == "XML" || SerializationFormat == "Both")
                    {
                        fileName = paramInfo._name + ".xml";
                        // FileMode.Create replaces any file of the same name, so files are keyed
                        // by the parameter's name.
                        stream = new FileStream(basePath + "\\" + fileName, FileMode.Create, FileAccess.Write);

                        try
                        {
                            formatter = new SoapFormatter();
                            formatter.Serialize(stream, val);
                        }
                        finally
                        {
                            stream.Close();
                        }
                    }

                    // With "Both", this runs after the XML branch, so fileName ends up as the .bin
                    // name and the script loads the binary copy.
                    if (SerializationFormat == "Binary" || SerializationFormat == "Both")
                    {
                        fileName = paramInfo._name + ".bin";
                        stream = new FileStream(basePath + "\\" + fileName, FileMode.Create, FileAccess.Write);

                        try
                        {
                            formatter = new BinaryFormatter();
                            formatter.Serialize(stream, val);
                        }
                        finally
                        {
                            stream.Close();
                        }
                    }

                    // This line is appended only after every write succeeded. Any failure skips it
                    // and is logged as a warning.
                    code._paramInit.AppendFormat("{0} = DirectCast(Utils.GetSerializedObject(\"{1}\"), {2})\n", paramInfo._name, fileName, concreteType);
                } 
                catch (Exception e) 
                {
                    LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_WARNING, "Exception thrown while trying to serialize {0}, type = {1}.\nError message: {2}\n", paramInfo._name, concreteType, e);
                }
            }
        }

        //returns true if need to stop handling
        private bool HandleCollectionType(ref ParamInfo paramInfo, CodeFragment code, Object val, bool isBeforeMethodCall, Type concreteType, bool isNewObject)
        {
            // Before the call, only a newly declared variable is rebuilt. One that was already
            // declared ends handling with nothing emitted.
            if (isBeforeMethodCall)
            {
                if (!isNewObject)
                    return true;
                // Example: an ArrayList holding 5 and null emits a New line for the list, then
                // each element as its own variable followed by an Add line; the null element is
                // treated as Object.
                if (typeof(IList).IsAssignableFrom(concreteType) && this.HasDefaultConstructor(concreteType))
                {
                    code._paramInit.AppendFormat("{0} = New {1}()\n", paramInfo._name, CodeGenMgr.GetDeclerationTypeName(concreteType));

                    IList list = (IList)val;
                    int itemsCount = list.Count;
                    for (int i = 0; i < itemsCount; i++)
                    {
                        // CreateParamInfoForCollectionType handles null values
                        ParamInfo pInfo = _codeGenMgr.CreateParamInfoForCollectionType(list[i] == null ? typeof(Object) : list[i].GetType(), list[i], isBeforeMethodCall);
                        _codeGenMgr.HandleType(ref pInfo, list[i], isBeforeMethodCall);

                        code._paramInit.AppendFormat("{0}.Add({1})\n", paramInfo._name, pInfo._name);
                    }
                    return true;
                }
                // Dictionaries stop handling whether or not they can be rebuilt, and without a
                // public parameterless constructor nothing is emitted. A collection that is
                // neither a rebuildable IList nor a dictionary falls through and returns false.
                if (typeof(System.Collections.IDictionary).IsAssignableFrom(concreteType))
                {
                    if (this.HasDefaultConstructor(concreteType))
                    {
                        code._paramInit.AppendFormat("{0} = New {1}()\n", paramInfo._name, CodeGenMgr.GetDeclerationTypeName(concreteType));

                        IDictionary dic = (IDictionary)val;
                        IDictionaryEnumerator iter = dic.GetEnumerator();
                        while (iter.MoveNext())
                        {
                            DictionaryEntry entry = (DictionaryEntry)iter.Current;
                            // CreateParamInfoForCollectionType handles null values
                            ParamInfo pInfoKey = _codeGenMgr.CreateParamInfoForCollectionType(entry.Key == null ? typeof(Object) : entry.Key.GetType(), entry.Key, isBeforeMethodCall);
                            _codeGenMgr.HandleType(ref pInfoKey, entry.Key, isBeforeMethodCall);

                            // CreateParamInfoForCollectionType handles null values
                            ParamInfo pInfoValue = _codeGenMgr.CreateParamInfoForCollectionType(entry.Value == null ? typeof(Object) : entry.Value.GetType(), entry.Value, isBeforeMethodCall);
                            _codeGenMgr.HandleType(ref pInfoValue, entry.Value, isBeforeMethodCall);

                            // Each pair first emits its key and value variables, then a line such
                            // as "d.Add(k1,v1)".
                            code._paramInit.AppendFormat("{0}.Add({1},{2})\n", paramInfo._name, pInfoKey._name, pInfoValue._name);
                        }
                    }
                    return true;
                }
            }
            else
            {
                // After the call, every collection except special ADO ones is copied into an
                // Object array so its contents can be recorded. For example, a count of 3 emits
                // "ReDim arr(2)", the upper bound, which in VB gives 3 slots.
                if (ADOHelper.IsSpecialAdoCollection(val))
                    return true;
                // val is an ICollection here, because Handle calls this method only for such
                // values.
                ICollection col = (ICollection)val;
                int itemsCount = col.Count;
                Array array = Array.CreateInstance(typeof(Object), itemsCount);
                col.CopyTo(array, 0);
                ParamInfo arrayParam = new ParamInfo();
                arrayParam._alreadyDeclared = false;
                arrayParam._type = VALUE_TYPE.ARRAY;
                arrayParam._paramType = typeof(Object[]);
                arrayParam._direction = PARAM_DIRECTION.OUT;
                // The array becomes a new OUT variable, declared fresh and named from the Object[]
                // type.
                arrayParam._name = _codeGenMgr.ObjNamesMgr.GenUniqueVarNameFromType(array.GetType());
                code._paramRetVal.AppendFormat("ReDim {0}({1})\n", arrayParam._name, itemsCount - 1);
                code._paramRetVal.AppendFormat("{0}.CopyTo({1}, 0)\n", paramInfo._name, arrayParam._name);
                // Records each copied element as part of the array's contents.
                _codeGenMgr.HandleType(ref arrayParam, array, isBeforeMethodCall);
                return true;
            }
            return false;
        }
        public override void Handle(ref ParamInfo paramInfo, CodeFragment code, Object val, bool isBeforeMethodCall)
        {
            // Its result, passed on as isNewObject, gates most of the output below. Serializable
            // objects, simple classes and rebuilt collections are emitted only when it is true.
            bool shouldDeclare = CodeGenMgr.DeclareNewVarIfNeeded(code, ref paramInfo, val);

            // A null value gets a null assignment through SerializeNullValueParameter, whatever
            // the declared type.
            if (val == null)
            {
                CodeGenMgr.SerializeNullValueParameter(code, paramInfo._name, isBeforeMethodCall);
                return;
            }
            Type concreteType = val != null ? val.GetType() : paramInfo._paramType;
            // The collection test comes before the serializable one. A serializable list such as
            // ArrayList is therefore rebuilt item by item whenever HandleCollectionType stops
            // handling.
            if (val != null && typeof(ICollection).IsAssignableFrom(concreteType) && HandleCollectionType(ref paramInfo, code, val, isBeforeMethodCall, concreteType, shouldDeclare))
            {
                return;
            }
            // Serializable types end here even when no variable was declared, so they never reach
            // the simple-class or unknown branches.
            if (concreteType.IsSerializable)
            {
                if (shouldDeclare)
                {
                    HandleSerializableType(ref paramInfo, code, val, isBeforeMethodCall);
                }
                return;
            }
            if (IsSimpleClass(concreteType))
            {
				if (shouldDeclare)
				{
					if (isBeforeMethodCall && (paramInfo._direction & PARAM_DIRECTION.IN) != 0)
					{
						code._paramInit.AppendFormat("{0} = New {1}()\n", paramInfo._name, CodeGenMgr.GetDeclerationTypeName(concreteType));
                    }
					// Fields are then taken from the runtime type, not the declared one. Field
					// values are written in both phases, but the New line only before the call.
					paramInfo._paramType = concreteType;
					StructureHandler.HandleStructureFields(ref paramInfo, code, val, isBeforeMethodCall, _codeGenMgr);
					CTracerHook.NotifyInstanceCtor(val, CodeGenMgr.EventIndex, E_Construction.SIMPLE);
				}
				return;
            }

			// Anything else cannot be rebuilt. Before the call, the script gets a note where the
			// creation would be, and an error is logged.
			if (shouldDeclare)
			{
				if (isBeforeMethodCall && (paramInfo._direction & PARAM_DIRECTION.IN) != 0)
				{
					try 
					{
                        CTracerHook.NotifyInstanceCtor(val, CodeGenMgr.EventIndex, E_Construction.UNKNOWN);

						code._paramInit.AppendFormat("{0} creation was not recorded!!!\n", paramInfo._name);
						code._paramInit.AppendFormat("'Consider adding class {0} to the filter to record its constructor\n", concreteType);
						code._paramInit.AppendFormat("'or adding a filter to record the function which creates it,\n");
						code._paramInit.AppendFormat("'or manually creating and initializing it.\n");

                        LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_ERROR, "Unknown object {0}, type = {1}\n", paramInfo._name, concreteType);
					} 
					catch (Exception) 
					{
					}
				}
			}
        }

	}
}
