/*
 * Turns intercepted .NET method calls into Visual Basic-style script text (`Dim` declarations,
 * assignments, `New`, `DirectCast`, `Try`/`Catch`) and hands it to `Logger`. `SerializeInParams`
 * runs before the call: it creates a fresh `CodeFragment` and fills in the call target, an
 * event-log line, variable declarations and input values. `SerializeOutParams` runs after the
 * call: it adds the return-value assignment, renames and serializes output and in-out arguments,
 * and closes the argument list. `FlushCode` then writes every section out and drops the fragment,
 * so the three must run in that order on one instance. The name manager, the resolved-type and
 * assembly tables, the event counter and the log handle are static and shared by all instances.
 */
using System;
using System.Runtime.Serialization.Formatters;
using System.Collections;
using System.Text;
using System.Runtime.Serialization.Formatters.Soap;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;

namespace EvnoVex
{
    /// <summary>
    /// Holds the code being built for one intercepted call (`_code`, `_paramsInfo`, `_paramCount`,
    /// `_instanceName`), so one instance serves one call at a time. Naming, type tables and event
    /// numbering are static and therefore persist across calls and threads.
    /// </summary>
    public class CodeGenMgr
    {
        /// <summary>
        /// Created by `SerializeInParams`, appended to by the naming and type-handling helpers, and
        /// set to null again by `FlushCode(int, int, Exception)`.
        /// </summary>
        private CodeFragment _code;
        /// <summary>
        /// A single name manager for the whole process, so an object seen in one call keeps the
        /// same variable name in later calls.
        /// </summary>
        static private ObjNamesMgr _nameMgr = new ObjNamesMgr();

        /// <summary>
        /// Types whose assemblies were already resolved; the key is the `Type`, the value is
        /// unused.
        /// </summary>
        static private Hashtable _typeHT = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Assembly locations already walked by `ResolveAssemblyRefsAndModules`, so each assembly
        /// and its references are scanned once.
        /// </summary>
        static private Hashtable _assemblyHT = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Assembly locations for which a reference event was already sent; this keeps one location
        /// from being reported twice.
        /// </summary>
        static private Hashtable _assemblyReferencedHT = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// One entry per parameter of the current method, filled in order by `FillArgumentInfo` and
        /// read again by `SerializeOutParams` with the same index.
        /// </summary>
        private ParamInfo[] _paramsInfo;
        /// <summary>
        /// Parameter count of the current method; it bounds every loop over `_paramsInfo`.
        /// </summary>
        private int _paramCount;
        /// <summary>
        /// Variable name of the call target (instance methods) or of the object being constructed;
        /// `SerializeOutParams` uses it to refresh value-type instances.
        /// </summary>
        private string _instanceName;
        /// <summary>
        /// Set only when a non-void return value gets a non-empty name; otherwise it keeps its
        /// previous value.
        /// </summary>
        public string _retValName = null;
        /// <summary>
        /// Starts at 1 and is shared by all instances; each event takes the pre-increment value, so
        /// the first event is numbered 1.
        /// </summary>
        static private long _eventIndex = 1;
        /// <summary>
        /// Stays 0 unless the static constructor opens the code-generation log.
        /// </summary>
        static private int _codeGenLogHndl = 0;

        [DllImport("api_trapper.dll", CharSet = CharSet.Ansi)]
        public static extern string GetScriptPath();

        /// <summary>
        /// Runs once, before first use of the class, and decides whether the code-generation log is
        /// opened at all.
        /// </summary>
        static CodeGenMgr()
        {
            // The option is read as text with default "1" and converted with `Convert.ToInt32`;
            // non-numeric text throws here, inside the static constructor.
            int iLogLevel = Convert.ToInt32(GeneralHelper.GetRecOption("LogLevel", "1"));
            // The default log level, or any level with the code-generation log bit set, opens the
            // code-generation log. Otherwise the handle stays 0.
            if (iLogLevel == GeneralHelper.REC_OPT_LOG_LEVEL_DEFAULT || ((iLogLevel & GeneralHelper.REC_OPT_ENABLE_CODEGEN_LOG_BIT) != 0))
            {
                _codeGenLogHndl = LogHelperWrap.Init("CodeGeneration.log", LogMode.LOG_MODE_ALL);
            }
        }

        /// <summary>
        /// All error messages below go to this handle, which is 0 when the log was not opened.
        /// </summary>
        public static int CodeGenLogHandler
        {
            get
            {
                return _codeGenLogHndl;
            }
        }

        /// <summary>
        /// Instance accessor for the shared static manager; every instance returns the same object.
        /// </summary>
        public ObjNamesMgr ObjNamesMgr
        {
            get
            {
                return _nameMgr;
            }
        }

        public ParamInfo[] ParamsInfo
        {
            get
            {
                return _paramsInfo;
            }
        }

        public string InstanceName
        {
            get
            {
                return _instanceName;
            }
        }

        /// <summary>
        /// The number the next event will get, because each use increments the counter and takes
        /// the value before the increment.
        /// </summary>
        public static long EventIndex
        {
            get
            {
                return _eventIndex;
            }
        }

        /// <summary>
        /// Turns a runtime type name into the form used in `Dim` and `DirectCast` text. Example: a
        /// by-ref `int[]` prints as "System.Int32[]&amp;"; dropping "&amp;" gives "System.Int32[]",
        /// cutting at "[" gives "System.Int32", and removing "System." gives "Int32". A nested
        /// "Ns.Outer+Inner" becomes "Ns.Outer.Inner". Because the cut is at the first "[", any text
        /// after a bracket, such as a generic argument list, is dropped as well.
        /// </summary>
        public static string GetDeclerationTypeName(Type type)
        {
            int ind;

            string declType = type.ToString();
            // By-ref type names always end in "&", so removing one character is enough.
            if (type.IsByRef == true)
            {
                /* remvoe the & in the end */
                declType = declType.Remove(declType.Length - 1, 1);
            }

            ind = declType.IndexOf("[");
            if (ind != -1)
            {
                /* remove the [] in the end */
                declType = declType.Substring(0, ind);
            }

            /* replace the + with . for nested types */
            declType = declType.Replace('+', '.');

            /* remvoe the System. */
            if (declType.StartsWith("System."))
            {
                // 7 is the length of "System.".
                declType = declType.Substring(7);
            }
            return declType;
        }
        /// <summary>
        /// Before the call, a null argument becomes an assignment to `Nothing` in the
        /// initialisation section; after the call, the same line is written with a leading
        /// apostrophe into the return-value comments section.
        /// </summary>
        static public void SerializeNullValueParameter(CodeFragment code, string varName, bool isBeforeMethodCall)
        {
            if (isBeforeMethodCall)
            {
                // Goes to the initialisation section so the variable is set before the generated
                // call.
                code._paramInit.AppendFormat("{0} = Nothing\n", varName);
            }
            else
            {
                // The leading apostrophe makes this a comment line in the generated script.
                code._paramRetValComments.AppendFormat("' {0} = Nothing\n", varName);
            }
        }

        /// <summary>
        /// Returns true only the first time it is called for a given `paramInfo`, because it sets
        /// `_alreadyDeclared`. Nested members are marked declared without any `Dim` being written.
        /// For top-level values the declared type is the runtime type when it is usable and the
        /// parameter type otherwise. For example, an internal class passed as an `object` parameter
        /// is declared `As Object`.
        /// </summary>
        static public bool DeclareNewVarIfNeeded(CodeFragment code, ref ParamInfo paramInfo, object val)
        {
            if (paramInfo._alreadyDeclared == false)
            {
                if (paramInfo._nested == false)
                {
                    Type type;
                    if (val == null)
                    {
                        type = paramInfo._paramType;
                    }
                    else
                    {
                        Type realType = val.GetType();
                        // Falls back to the signature type when the runtime type is not public or
                        // comes from a module whose name ends in ".exe".
                        if (realType.IsPublic == false ||
                            realType.Module.Name.EndsWith(".exe") == true)
                        {
                            type = paramInfo._paramType;
                        }
                        else
                        {
                            type = realType;
                        }
                    }

                    DeclareNewVar(code, paramInfo._name, type);
                }
                // Set even for nested values, so a second call never declares them.
                paramInfo._alreadyDeclared = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Declarations collect in the globals section, separate from the call code, and are
        /// emitted in a separate argument to `Logger.WriteCall`.
        /// </summary>
        static public void DeclareNewVar(CodeFragment code, string varName, Type type)
        {
            /* find the reflected type and get it's decleration type name */
            string declCode = "Dim " + varName + " As " + GetDeclerationTypeName(type) + "\n";
            code._globals.Append(declCode);
        }

        /// <summary>
        /// Builds the description of a field, element or other nested value. After the call
        /// (`isBeforeMethodCall` false) the value counts as already declared unless the name
        /// manager reports otherwise. Primitives get no name. Objects get a unique instance name,
        /// and so do structures after the call when `isFirstLevelArray` is set. Other structures
        /// reuse any name already recorded for them. Any value still unnamed falls back to the
        /// supplied `name`.
        /// </summary>
        public ParamInfo CreateParamInfoForNestedType(string name, Type type, object obj, bool isBeforeMethodCall, bool isFirstLevelArray, bool saveType)
        {
            ParamInfo paramInfo = new ParamInfo();

            // Before the call a nested value still needs declaring; after the call it is assumed
            // to exist.
            paramInfo._alreadyDeclared = !isBeforeMethodCall;
            paramInfo._paramType = type;
            paramInfo._direction = isBeforeMethodCall ? (PARAM_DIRECTION.IN) : (PARAM_DIRECTION.OUT);
            paramInfo._type = GetParamType(type, obj);
            paramInfo._nested = true;

            // Primitive values get a null name.
            if (paramInfo._type == VALUE_TYPE.PRIMITIVE)
            {
                paramInfo._name = null;
            }
            else // an object, structure or array
            {
                if (obj != null)
                {
                    // Objects always, and structures only after the call at the first array level,
                    // get a fresh or existing unique instance name.
                    if ((paramInfo._type == VALUE_TYPE.OBJECT) ||
                        ((paramInfo._type == VALUE_TYPE.STRUCT) &&
                        (!isBeforeMethodCall && isFirstLevelArray != false)))
                    {
                        Type saveProxyType = null;
                        // With `saveType`, an object whose runtime type differs from the declared
                        // type is registered with the declared type as its proxy type.
                        // `SerializeInParams` later uses that type to decide on a `DirectCast`.
                        if (saveType == true &&
                            paramInfo._type == VALUE_TYPE.OBJECT &&
                            (obj.GetType() != type))
                        {
                            saveProxyType = type;
                        }
                        int iRef;
                        paramInfo._name = _nameMgr.GetInstanceUniqueName(obj, name, out paramInfo._alreadyDeclared, out iRef, false, ref saveProxyType);
                    }
                    else if (paramInfo._type == VALUE_TYPE.STRUCT)
                    {
                        /* look at the instance hash table to see if it's already
                         * declared and save it self name */
                        paramInfo._name = _nameMgr.FindObjectName(obj);
                        // A structure found in the name table is treated as declared; one not
                        // found gets the supplied name below.
                        paramInfo._alreadyDeclared = (paramInfo._name != null);
                    }
                }
                // Covers null objects and structures not yet named.
                if (paramInfo._name == null)
                {
                    paramInfo._name = name;
                }
            }
            return paramInfo;
        }
        /// <summary>
        /// Like `CreateParamInfoForNestedType`, but for collection values, which are never nested.
        /// Non-null objects and structures get their instance name. Arrays, unknown types and null
        /// values get a new name derived from the type. Primitives get none.
        /// </summary>
        public ParamInfo CreateParamInfoForCollectionType(Type type, object obj, bool isBeforeMethodCall)
        {
            ParamInfo paramInfo = new ParamInfo();

            paramInfo._alreadyDeclared = !isBeforeMethodCall;
            paramInfo._paramType = type;
            paramInfo._direction = isBeforeMethodCall ? (PARAM_DIRECTION.IN) : (PARAM_DIRECTION.OUT);
            paramInfo._type = GetParamType(type, obj);
            paramInfo._nested = false;

            // Primitive values get a null name.
            if (paramInfo._type == VALUE_TYPE.PRIMITIVE)
            {
                paramInfo._name = null;
            }
            else if (obj != null &&
                    (paramInfo._type == VALUE_TYPE.OBJECT ||
                    paramInfo._type == VALUE_TYPE.STRUCT))
            {
                // Non-null objects and structures take their instance name; `_alreadyDeclared` is
                // overwritten by what the name manager reports.
                paramInfo._name = _nameMgr.GetInstanceUniqueName(obj, out paramInfo._alreadyDeclared);
            }
            else
            {
                // Arrays, unknown types and null values get a new name derived from the type.
                paramInfo._name = _nameMgr.GenUniqueVarNameFromType(type);
            }

            return paramInfo;
        }

        /// <summary>
        /// First half of recording a call. It starts a new fragment and resolves the assemblies of
        /// the target type. It writes an event-log line and the call head: `Type.Method` for static
        /// methods, `target.Method` for instance methods, or `name = New Type` for constructors. It
        /// then describes every parameter and emits setup code for the input ones. The argument
        /// list itself is only written later by `SerializeOutParams`, which relies on
        /// `_paramsInfo`, `_paramCount` and `_instanceName` set here.
        /// </summary>
        public void SerializeInParams(MethodBase methodBase, CHookInfo info, PROPERTY_TYPE propertyType)
        {
            ParameterInfo[] parameters;
            MethodInfo methodInfo = null;
            // Replaces any earlier fragment; 512 is only the initial capacity of the builders.
            _code = new CodeFragment(512);

            // `methodInfo` stays null for constructors, so only the non-constructor paths below
            // may use it.
            if (!methodBase.IsConstructor)
            {
                methodInfo = (MethodInfo)methodBase;
            }

            // Check if it is a static
            if (methodBase.IsStatic)
            {
                // Get the reflected type
                Type reflType = methodBase.ReflectedType;

                // Resolve assembly info for the type
                ResolveAssemblyRefsAndModules(reflType);

                // Get the decleration type name
                string declTypeName = GetDeclerationTypeName(reflType);

                // _eventIndex is static and incremented atomically, so each event consumes one
                // number of its own.
                _code._functionCallLog.AppendFormat("lr.log (\"Event {0:######} : {1}.{2}\")\n",
                    Interlocked.Increment(ref _eventIndex) - 1, declTypeName, methodBase.Name);

                // Static calls are written against the declaring type name, with no instance
                // variable.
                _code._functionCall.AppendFormat("{0}.{1}", declTypeName, info.methodName);
                parameters = methodInfo.GetParameters();

            }
            else
            {
                // Uses the runtime type of the target, which may be more derived than the method's
                // declaring type.
                ResolveAssemblyRefsAndModules(info._this.GetType());

                Type realType = info._this.GetType();

                if (!methodBase.IsConstructor)
                {
                    ParamInfo paramInfo = new ParamInfo();
                    paramInfo._direction = PARAM_DIRECTION.IN;
                    paramInfo._type = GetParamType(realType, info._this);
                    paramInfo._paramType = realType;
                    paramInfo._argName = "";
                    paramInfo._nested = false;
                    int iRef;
                    Type saveProxyType = null;

                    // Gets or creates the target's variable name; `saveProxyType` comes back set
                    // when that name was stored with a proxy type.
                    paramInfo._name = _nameMgr.GetInstanceUniqueName(
                        info._this,
                        null,
                        out paramInfo._alreadyDeclared,
                        out iRef,
                        false,
                        ref saveProxyType);

                    // Emits declaration and initialisation code for the target itself before its
                    // method is called.
                    HandleType(ref paramInfo, info._this, true);
                    _instanceName = paramInfo._name;

                    // Declaring type of the method, compared against the proxy type to decide
                    // whether the generated call needs a cast.
                    Type realTypeOfIns = methodInfo.DeclaringType;
                    // utilize proxy type info if exist
                    string callTarget = _instanceName;

                    // The cast is emitted only when the name was saved with a proxy type that is
                    // not the method's declaring type nor derives from it. An interface proxy that
                    // exposes a method of the same name is called without a cast.
                    if (saveProxyType != null && !ReferenceEquals(saveProxyType, realTypeOfIns) && !(realTypeOfIns.IsAssignableFrom(saveProxyType)))
                    {
                        bool bDirectCast = true;
                        if (saveProxyType.IsInterface)
                        {

                            // `GetMethod` by name alone; for an interface proxy, any method of
                            // that name makes the cast unnecessary.
                            MethodInfo miInterfaceMethod = saveProxyType.GetMethod(info.methodName);
                            if (miInterfaceMethod != null)
                            {
                                bDirectCast = false;
                            }

                        }
                        if (bDirectCast)
                        {
                            callTarget = String.Format("DirectCast({0}, {1})", _instanceName, GetDeclerationTypeName(realTypeOfIns));
                        }
                    }

                    // Doubling quotes lets the name sit inside the quoted string of the generated
                    // log line; the call itself keeps the raw name.
                    string cleanInstanceName = _instanceName.Replace("\"", "\"\"");

                    _code._functionCallLog.AppendFormat("lr.log (\"Event {0:######} : {1}.{2}\")\n",
                        Interlocked.Increment(ref _eventIndex) - 1, cleanInstanceName, methodBase.Name);

                    _code._functionCall.AppendFormat("{0}.{1}", callTarget, info.methodName);
                    parameters = methodInfo.GetParameters();
                }
                else
                {
                    ConstructorInfo constMethodInfo = (ConstructorInfo)methodBase;
                    parameters = constMethodInfo.GetParameters();
                    

                    // Compared as strings with the object's runtime type to tell whether the
                    // constructor belongs to that exact type.
                    string thisObjFullName = methodBase.ReflectedType.ToString();

                    // If the constructor belongs to the object's own type, the object is named
                    // directly. Otherwise a name derived from the constructor's reflected type is
                    // proposed.
                    if (realType.ToString().Equals(thisObjFullName))
                    {
                        _instanceName = _nameMgr.GetInstanceUniqueName(info._this, true);
                    }
                    else
                    {
                        /* use the From argname */
                        bool tmpBool;
                        int iTmpRef;
                        Type tmpType = null;
                        // This overload receives a proposed name; the declared flag and reference
                        // count it returns are not used here.
                        _instanceName = _nameMgr.GetInstanceUniqueName(info._this, _nameMgr.GenUniqueVarNameFromType(methodBase.ReflectedType),  out tmpBool, out iTmpRef, true, ref tmpType);
                    }

                    /* create a variable */
                    string declTypeName = GetDeclerationTypeName(methodBase.ReflectedType);
                    // The variable is declared with the constructor's reflected type, not the
                    // runtime type.
                    _code._globals.AppendFormat("Dim {0} As {1}\n", _instanceName, declTypeName);

                    string cleanInstanceName = _instanceName.Replace("\"", "\"\"");

                    _code._functionCallLog.AppendFormat("lr.log (\"Event {0:######} : creation of {1}\")\n",
                        Interlocked.Increment(ref _eventIndex) - 1, cleanInstanceName);

                    // Only "name = New Type" is written here; the argument list is appended by
                    // `SerializeOutParams`.
                    _code._functionCall.AppendFormat("{0} = New {1}", _instanceName, declTypeName);
                }
            }

            // With zero parameters the array is not reallocated, and the loops that read it do not
            // run.
            _paramCount = parameters.Length;
            if (_paramCount > 0)
            {
                _paramsInfo = new ParamInfo[_paramCount];
            }

            /* fill _paramsInfo */
            for (int i = 0; i < _paramCount; i++)
            {
                // Assumes `info._args` has at least as many entries as the method has parameters.
                FillArgumentInfo(parameters[i], ref _paramsInfo[i], info._args[i]);
                // Only parameters with the IN flag get setup code before the call; pure OUT
                // parameters are handled after the call in `SerializeOutParams`.
                if ((_paramsInfo[i]._direction & PARAM_DIRECTION.IN) != 0)
                {
                    /* close code declerations */
                    HandleType(ref _paramsInfo[i], info._args[i], true);
                }
            }

            // Runs after every parameter is described, so it can read the completed `_paramsInfo`.
            ADOHelper.SerializeSpecialInParams(methodBase, info, propertyType, _paramsInfo);
        }
        /// <summary>
        /// Resolves the assembly of a type, then recurses into each of its interfaces and its base
        /// type. A null type ends the recursion; this is reached above `System.Object`. Each type
        /// is handled once per process. The lock is re-entrant, so the recursive calls on the same
        /// thread do not block.
        /// </summary>
        public void ResolveAssemblyRefsAndModules(Type type)
        {
            if (type == null)
            {
                return;
            }
            // make sure we weren't here BEFORE
            lock (_typeHT.SyncRoot)
            {
                // The `Contains` check and the `Add` below are under the same lock, so two threads
                // cannot both process one type.
                if (_typeHT.Contains(type) == false)
                {
                    Assembly assem = Assembly.GetAssembly(type);
                    ResolveAssemblyRefsAndModules(assem, true);

                    // Added before the interfaces and base type are visited, so the recursion
                    // below skips this type if it is reached again.
                    _typeHT.Add(type, null);
                    // make sure that all other types we return against are registered too

                    Type[] interfaces = type.GetInterfaces();
                    // Interfaces are resolved with reference events too, because they go through
                    // the same `Type` overload.
                    foreach (Type intrf in interfaces)
                    {
                        ResolveAssemblyRefsAndModules(intrf);
                    }

                    // The base type chain is walked one level per call.
                    ResolveAssemblyRefsAndModules(type.BaseType);
                }
            }
        }

        /// <summary>
        /// Walks an assembly and, transitively, its non-GAC references. It sends one reference
        /// event per assembly location when `bAddReference` is set, plus module events for
        /// assemblies chosen by `ShouldCopyRefModuleToSolution`. Assemblies whose location contains
        /// ".exe" are skipped entirely. A location already walked only gets its reference event,
        /// and only when one is requested and not yet sent.
        /// </summary>
        public void ResolveAssemblyRefsAndModules(Assembly assem, bool bAddReference)
        {
            // scipt library
            if (assem.Location.IndexOf(".exe") != -1)
            {
                // Nothing is recorded for such assemblies, so they are re-checked and skipped on
                // every call.
                return;
            }

            // Both tables are always locked in the same order, assembly table first; the recursion
            // re-enters both locks on the same thread.
            lock (_assemblyHT.SyncRoot)
            {
                lock (_assemblyReferencedHT.SyncRoot)
                {
                    // The location is the key, so two loads from one path count as one assembly.
                    if (_assemblyHT.Contains(assem.Location) == false)
                    {
                        _assemblyHT.Add(assem.Location, null);

                        // Assemblies that should be copied into the solution also report each of
                        // their modules (last event argument 1); other assemblies only get a
                        // reference event.
                        if (ShouldCopyRefModuleToSolution(assem))
                        {
                            // mscorlib gets neither a reference event nor module events on this
                            // path.
                            if (assem.Location.IndexOf("mscorlib.dll") == -1)
                            {
                                // avoid duplicate reference names !!!!!!!!
                                if (bAddReference && !_assemblyReferencedHT.Contains(assem.Location))
                                {
                                    Logger.SendRefrenceEvent("dotNet", assem.Location, 0, 0);
                                    // make sure we don't send the same assembly - just a safety measure
                                    _assemblyReferencedHT.Add(assem.Location, null);
                                }

                                // resolve modules
                                Module[] modules = assem.GetModules();
                                // One event per module, including the manifest module.
                                foreach (Module mod in modules)
                                {
                                    Logger.SendRefrenceEvent("dotNet", mod.FullyQualifiedName, 0, 1);
                                }
                            }
                        }
                        else
                        {
                            if (bAddReference && !_assemblyReferencedHT.Contains(assem.Location))
                            {
                                Logger.SendRefrenceEvent("dotNet", assem.Location, 0, 0);
                                // make sure we don't send the same assembly - just a safety measure
                                _assemblyReferencedHT.Add(assem.Location, null);
                            }
                        }

                        // resolve other assemblies
                        AssemblyName[] assems = assem.GetReferencedAssemblies();
                        // References are only reported with events when the caller asked for
                        // references. Recursion always passes false, so only the directly
                        // requested assembly's references produce events.
                        foreach (AssemblyName an in assems)
                        {
                            // ignore the imports 
                            if (an.Name == "EvnoVex")
                            {
                                continue;
                            }

                            Assembly assemref = null;
                            try
                            {
                                // Loading by name can throw; the exception is logged and the
                                // reference is treated as missing.
                                assemref = Assembly.Load(an);
                            }
                            catch (System.Exception ex)
                            {
                                string msg = String.Format("An exception of type {0} occurred while trying to load an assembly reference.\nStack: {1}\n",
                                    ex.GetType().ToString(), ex.StackTrace);
                                LogHelperWrap.SendMsg(CodeGenLogHandler, LogLevel.LOG_LEVEL_ERROR, msg);
                            }

                            // defensive programming
                            if (assemref == null)
                            {
                                // Also logs a load that failed with an exception, since `assemref`
                                // stays null in that case.
                                string msg = string.Format("ResolveAssemblyRefsAndModules: Failed to load assembly reference {0}, main assembly = {1}\n", an.FullName, assem.FullName);
                                LogHelperWrap.SendMsg(CodeGenLogHandler, LogLevel.LOG_LEVEL_ERROR, msg);
                            }
                            else
                            {
                                // Direct references of the requested assembly are reported, except
                                // mscorlib and locations already sent.
                                if (bAddReference && assemref.Location.IndexOf("mscorlib.dll") == -1 && !_assemblyReferencedHT.Contains(assemref.Location))
                                {
                                    Logger.SendRefrenceEvent("dotNet", assemref.Location, 0, 0);
                                    // make sure we don't send the same assembly - just a safety measure
                                    _assemblyReferencedHT.Add(assemref.Location, null);
                                }

                                // make sure we do not go into microsoft stuff, only if we dont have a global assembly cache, we
                                // can stop this if wehave a stored local cache
                                if (assemref.GlobalAssemblyCache == false)
                                {
                                    // Only non-GAC references are walked further, and without
                                    // reference events.
                                    ResolveAssemblyRefsAndModules(assemref, false);
                                }
                            }
                        }

                    }
                    else
                    {
                        // An assembly first seen as a dependency, without an event, still gets its
                        // reference event when it is later requested directly.
                        if (bAddReference && assem.Location.IndexOf("mscorlib.dll") == -1 && !_assemblyReferencedHT.Contains(assem.Location))
                        {
                            Logger.SendRefrenceEvent("dotNet", assem.Location, 0, 0);
                            // make sure we don't send the same assembly - just a safety measure
                            _assemblyReferencedHT.Add(assem.Location, null);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// True for every assembly outside the global assembly cache. Inside the GAC, true only
        /// when the lower-cased path contains "ibm.data.db2.dll".
        /// </summary>
        private bool ShouldCopyRefModuleToSolution(Assembly assem)
        {
            if (assem.GlobalAssemblyCache == false)
            {
                return true;
            }
            else
            {
                string strModuleName = assem.Location.ToLower();
                if (strModuleName.IndexOf("ibm.data.db2.dll") > -1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Dispatches on the value category to a new handler, passing this instance so the handler
        /// can call back into naming and declaration helpers. Category `UNKNOWN` produces no code.
        /// </summary>
        public void HandleType(ref ParamInfo paramInfo, object val, bool isBeforeMethodCall)
        {
            TypeHandler handler = null;

            switch (paramInfo._type)
            {
                case VALUE_TYPE.PRIMITIVE:
                    handler = new PrimitiveHandler(this);
                    break;
                case VALUE_TYPE.ARRAY:
                    handler = new ArrayHandler(this);
                    break;
                case VALUE_TYPE.STRUCT:
                    handler = new StructureHandler(this);
                    break;
                case VALUE_TYPE.OBJECT:
                    handler = new ObjectHandler(this);
                    break;
                default:
                    break;
            }
            // Reached for `UNKNOWN` and any other value without a handler.
            if (handler == null)
            {
                return;
            }

            // Handlers write into the current `_code`, so this must run between
            // `SerializeInParams` and `FlushCode`.
            handler.Handle(ref paramInfo, _code, val, isBeforeMethodCall);
        }

        /// <summary>
        /// Constructors and void methods produce no return assignment. Otherwise the return value
        /// is named, serialized as an output, and its name becomes the "name = " prefix placed
        /// before the call by `FlushCode`.
        /// </summary>
        private void SerializeReturnVal(MethodBase methodBase, object obj)
        {
            if (methodBase.IsConstructor)
            {
                return;
            }

            // The cast is valid here because constructors returned above.
            MethodInfo methodInfo = (MethodInfo)methodBase;
            Type retType = methodInfo.ReturnType;
            if (retType == typeof(void))
            {
                return;
            }
            // `_argName` is not set here, so while it is null a primitive, array or null return
            // value is named from its type.
            ParamInfo paramInfo = new ParamInfo();

            paramInfo._alreadyDeclared = false;
            // The `RETVAL` flag keeps `HandleReturnedOutParamInfo` from logging a missing argument
            // name for return values.
            paramInfo._direction = PARAM_DIRECTION.OUT | PARAM_DIRECTION.RETVAL;
            paramInfo._paramType = retType;

            // Naming must come before `HandleType`, which uses the name.
            HandleReturnedOutParamInfo(obj, ref paramInfo);

            HandleType(ref paramInfo, obj, false);

            // An empty name leaves the call without an assignment prefix.
            if (paramInfo._name.Length > 0)
            {
                _code._objectReturned = paramInfo._name + " = ";
                _retValName = paramInfo._name;
            }
        }

        /// <summary>
        /// True only for a non-null value whose runtime type is public and differs from the
        /// signature type. Null values and values of exactly the signature type give false.
        /// </summary>
        private bool ShouldUseConcreteType(object obj, Type sigType)
        {
            if (obj != null)
            {
                Type type = obj.GetType();
                if (type.IsPublic && type != sigType)
                {
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Names a pure output or return value after the call. Null values, primitives and arrays
        /// get a name made from the argument name, or from the type when there is none. Structures
        /// always get a fresh instance name and are marked undeclared. Objects get their instance
        /// name and declared state from the name manager. An `UNKNOWN` value keeps whatever name it
        /// had.
        /// </summary>
        private void HandleReturnedOutParamInfo(object obj, ref ParamInfo paramInfo)
        {
            paramInfo._type = GetParamType(paramInfo._paramType, obj);

            // Classification uses the returned value, so an `object` return holding an array is
            // named as an array.
            if (obj == null ||
                paramInfo._type == VALUE_TYPE.PRIMITIVE ||
                paramInfo._type == VALUE_TYPE.ARRAY)
            {
                if (paramInfo._argName != null)
                {
                    paramInfo._name = _nameMgr.GenUniqueVarNameFromName(paramInfo._argName);
                }
                else // it's either an opaque value or output
                {
                    // A missing argument name is expected for return values; for an OUT parameter
                    // it is logged as an error and the type is used instead.
                    bool isInOutReturned = ((paramInfo._direction & PARAM_DIRECTION.RETVAL) != 0);
                    if (isInOutReturned == false)
                    {
                        LogHelperWrap.SendMsg(CodeGenLogHandler, LogLevel.LOG_LEVEL_ERROR, "HandleReturnedOutParamInfo - failed to generate OUT parameter name\n paramInfo._argName == null for an OUT parameter\n");
                    }
                    // The declared type is used when the value is null, the runtime type
                    // otherwise.
                    paramInfo._name = _nameMgr.GenUniqueVarNameFromType(obj == null ? paramInfo._paramType : obj.GetType());
                }
            }
            else
            {
                Type actType = null;
                int iRef;
                // Structures are copied by value, so each returned structure gets its own fresh
                // name.
                if (paramInfo._type == VALUE_TYPE.STRUCT)
                {
                    /* look at the instance hash table to see if it's already
                    * declared and save it self name */
                    paramInfo._name = _nameMgr.GenInstanceUniqueName(obj, null, out iRef, null);
                    // Forces a new declaration for the fresh structure name.
                    paramInfo._alreadyDeclared = false;
                    return;
                }

                if (paramInfo._type == VALUE_TYPE.OBJECT)
                {
                    // The proxy-type argument starts null; `_alreadyDeclared` comes from the name
                    // manager, so an object seen before is not declared again.
                    paramInfo._name = _nameMgr.GetInstanceUniqueName(obj, null, out paramInfo._alreadyDeclared, out iRef, true, ref actType);
                }
            }

        }

        /// <summary>
        /// Decides naming for a by-ref or collection argument that is both input and output,
        /// comparing the value passed in with the value returned. It only acts when the declared
        /// type is an object or structure type. `newParamName`, when set, is the name to put in the
        /// argument list in place of `paramInfo._name`. For example, input object "a" and a new
        /// public-subtype object "b" returned: a copy "c" is made with "c = a", "c" is passed, and
        /// "b = c" follows the call.
        /// </summary>
        private void HandleReturnedInOutParamInfo(object obj, ref ParamInfo paramInfo, out string newParamName)
        {
            newParamName = null;

            // The category from before the call, which may have come from the runtime type of the
            // input value.
            VALUE_TYPE oldType = paramInfo._type;
            // The category of the declared type alone, ignoring any value.
            VALUE_TYPE oldObjType = GetParamType(paramInfo._paramType, null);

            // could be array is returned, struct, or object but null value in
            VALUE_TYPE newObjType = GetParamType(paramInfo._paramType, obj);
            paramInfo._type = newObjType;

            // Primitive, array and unknown declared types keep their original name and need no
            // extra code.
            if (oldObjType != VALUE_TYPE.OBJECT && oldObjType != VALUE_TYPE.STRUCT)
            {
                return;
            }

            bool isNewInName = true;
            bool isNewOutName = true;

            /* check if there is a need for a new variable name */
            if (oldType == VALUE_TYPE.PRIMITIVE || paramInfo._isInputNullVal)
            {
                // A primitive or null input has no instance name to preserve, so no separate input
                // variable is needed.
                isNewInName = false;
            }

            // A null or primitive result has no instance to name on output.
            if (newObjType == VALUE_TYPE.PRIMITIVE ||
                obj == null)
            {
                isNewOutName = false;
            }

            string newName = "";
            bool isAlreadyDeclared = false;
            // Structures always get a fresh instance name. A null input passes its current name as
            // the suggestion for that fresh name.
            if (obj != null && newObjType == VALUE_TYPE.STRUCT)
            {
                int iStructRef;
                if (paramInfo._isInputNullVal)
                {
                    newName = _nameMgr.GenInstanceUniqueName(obj, paramInfo._name, out iStructRef, null);
                }
                else
                {
                    newName = _nameMgr.GenInstanceUniqueName(obj, null, out iStructRef, null);
                }

                // If the structure's runtime type is the signature type or is not public, no
                // output assignment is written for it.
                if (ShouldUseConcreteType(obj, paramInfo._paramType) == false)
                {
                    isNewOutName = false;
                }
            }
            else if (obj != null && newObjType == VALUE_TYPE.OBJECT)
            {
                if (paramInfo._isInputNullVal)
                {
                    Type saveProxyType = null;
                    int iTmpRef;
                    newName = _nameMgr.GetInstanceUniqueName(obj, paramInfo._name, out isAlreadyDeclared, out iTmpRef, true, ref saveProxyType);
                }
                else
                {
                    newName = _nameMgr.GetInstanceUniqueName(obj, out isAlreadyDeclared);
                }

                // An object of the signature type that is new to the name manager is not assigned
                // separately after the call.
                if (ShouldUseConcreteType(obj, paramInfo._paramType) == false &&
                    isAlreadyDeclared == false)
                {
                    isNewOutName = false;
                }
            }
            else if (isNewInName == true || isNewOutName == true)
            {
                // Neither case matched but a new name is still needed: the runtime type of the
                // result names it, or else the argument name does.
                if (isNewOutName == true && obj != null)
                {
                    newName = _nameMgr.GenUniqueVarNameFromType(obj.GetType());
                }
                else
                {
                    newName = _nameMgr.GenUniqueVarNameFromName(paramInfo._argName);
                }
            }

            /* handles the following cases:
             * a. input var - name1, return val - null               [action - keep name1]
             *    the object will be gc instead of being destroed !!! (native object)
             * b. input var - name1, return val - returns name1      [action - keep name1]
             *    usual case for remote objects !!!! (proxy object)
             * c. input var - name1, return val - returns new name2  [action - output name2 = name1]
             * d. input var - null,  return val - returns name1      [action - create name1 = name2]
             * e. input var - nullm  return val - returns new name2  [action - swap name1 = name2]
             */
            if (newName != "" && newName != paramInfo._name)
            {
                // Both flags set means the input and output are different named instances, so a
                // copy of the input is passed and then assigned to the output name.
                if (isNewInName == true)
                {
                    if (isNewOutName == true)
                    {
                        // The copy gets its own declaration of the declared parameter type and is
                        // what appears in the argument list.
                        string newInName = _nameMgr.GenUniqueVarNameFromName(paramInfo._argName);
                        _code._paramInit.AppendFormat("{0} = {1}\n", newInName, paramInfo._name);
                        DeclareNewVar(_code, newInName, paramInfo._paramType);
                        newParamName = newInName;

                        paramInfo._name = newName;
                        paramInfo._alreadyDeclared = isAlreadyDeclared;
                        _code._paramRetVal.AppendFormat("{0} = {1}\n", newName, newInName);
                        return;
                    }
                }

                // Only the input needs a new name: the input is copied into it before the call and
                // the copy replaces the parameter's name.
                if (isNewInName == true)
                {
                    _code._paramInit.AppendFormat("{0} = {1}\n", newName, paramInfo._name);
                    DeclareNewVar(_code, newName, paramInfo._paramType);
                    /* override the old param name */
                    paramInfo._name = newName;
                    paramInfo._alreadyDeclared = true;
                    return;
                }

                // Only the output needs a new name: the argument list keeps the old name and the
                // result is assigned to the new one after the call.
                if (isNewOutName == true)
                {
                    _code._paramRetVal.AppendFormat("{0} = {1}\n", newName, paramInfo._name);
                    newParamName = paramInfo._name;

                    paramInfo._name = newName;
                    paramInfo._alreadyDeclared = isAlreadyDeclared;
                    return;
                }
                // Reached when a different name was found but neither flag was set; no code is
                // written for it.
                LogHelperWrap.SendMsg(CodeGenLogHandler, LogLevel.LOG_LEVEL_ERROR, "HandleReturnedInOutParamInfo: get new name for output argument but bothe isNewInName and isNewOutName are false !!\n");
            }
            return;
        }



        /// <summary>
        /// Second half of recording a call, run after the target returns. It names and serializes
        /// the return value, refreshes a value-type target in the name manager, and writes the
        /// argument list. It also handles every argument with the OUT flag after the call. Property
        /// setters are written as assignments instead of calls.
        /// </summary>
        public void SerializeOutParams(MethodBase methodBase,
            CHookInfo info,
            PROPERTY_TYPE propertyType,
            object retVal)
        {
            // Must run before the argument list is appended; it only sets `_code._objectReturned`,
            // which `FlushCode` places in front of the call text.
            SerializeReturnVal(methodBase, retVal);

            // A value-type target may have changed during the call, so the copy stored under its
            // name is refreshed.
            if(info._this != null && info._this.GetType().IsValueType)
            {
                bool bUpdated = _nameMgr.UpdateObjRefByName(_instanceName,info._this);
                if(!bUpdated)
                {
                    LogHelperWrap.SendMsg(CodeGenLogHandler, LogLevel.LOG_LEVEL_ERROR, "Failed to UpdateStructValueByName on a value type instance");

                }
            }

            /* output the not property method call */
            if (propertyType == PROPERTY_TYPE.SET)
            {
                // Indexed setter: all parameters but the last are the index list and the last is
                // the assigned value. Example with parameters `a`, `b`, `v`: " (a, b) = v". At
                // i=0, 0+2<3 adds ", "; at i=1, 1+2 is not below 3, so no comma. This path returns
                // without output-parameter handling.
                if (_paramCount >= 2)
                {
                    _code._functionCall.Append(" (");
                    // Index arguments are appended by name only.
                    for (int i = 0; i < (_paramCount - 1); i++)
                    {
                        _code._functionCall.Append(_paramsInfo[i]._name);
                        if ((i + 2) < _paramCount)
                        {
                            _code._functionCall.Append(", ");
                        }
                    }
                    _code._functionCall.Append(") = ");
                    _code._functionCall.Append(_paramsInfo[_paramCount - 1]._name);
                    _code._functionCall.Append("\n");
                    return;
                }
                else
                {
                    // A simple setter becomes "target.X = " followed by its single argument from
                    // the loop below, and no parentheses.
                    _code._functionCall.Append(" = ");
                }
            }
            else
            {
                // Every call other than a setter is written with its arguments in parentheses.
                _code._functionCall.Append(" (");
            }
            for (int i = 0; i < _paramCount; i++)
            {
                string inoutParamName = null;
                // Only OUT-flagged arguments are renamed and serialized here; pure IN arguments
                // keep the name set before the call.
                if ((_paramsInfo[i]._direction & PARAM_DIRECTION.OUT) != 0)
                {
                    if (_paramsInfo[i]._direction == PARAM_DIRECTION.OUT)
                    {
                        HandleReturnedOutParamInfo(info._args[i], ref _paramsInfo[i]);
                    }
                    else if (_paramsInfo[i]._direction == PARAM_DIRECTION.INOUT)
                    {
                        HandleReturnedInOutParamInfo(info._args[i], ref _paramsInfo[i], out inoutParamName);
                    }
                    HandleType(ref _paramsInfo[i], info._args[i], false);
                }
                // An in-out argument that got a substitute name is passed under that name, while
                // its result is assigned to the parameter's new name.
                _code._functionCall.Append(inoutParamName != null ? inoutParamName : _paramsInfo[i]._name);
                if ((i + 1) < _paramCount)
                {
                    _code._functionCall.Append(", ");
                }
            }

            /* output the not property method call */
            if (propertyType == PROPERTY_TYPE.SET)
            {
                // A setter line has no closing parenthesis.
                _code._functionCall.Append("\n");
            }
            else
            {
                _code._functionCall.Append(")\n");
            }
        }

        /// <summary>
        /// Assembles the final text: the return prefix, the call and the post-call assignments.
        /// When an exception is given, that text is wrapped in a `Try` block with a `Catch` for the
        /// exception type, minus any "System." prefix. Initialisation, the log line, return
        /// comments and globals are passed to `Logger.WriteCall` as separate pieces.
        /// </summary>
        public void FlushCode(int startTime, int endTime, Exception e)
        {
            StringBuilder codeBuffer = new StringBuilder();
            // The exception only changes the wrapping text, not the recorded call.
            if (e != null)
            {
                codeBuffer.Append("\nTry\n\t");
            }
            // `_objectReturned` is empty when there is no return assignment, so the call starts
            // the line.
            codeBuffer.Append(_code._objectReturned + _code._functionCall.ToString() + _code._paramRetVal.ToString());
            if (e != null)
            {
                // Same "System." stripping as `GetDeclerationTypeName`, applied to the exception's
                // type name.
                string exceptionName = e.GetType().ToString();
                if (exceptionName.StartsWith("System."))
                {
                    exceptionName = exceptionName.Substring(7);
                }
                codeBuffer.Append("Catch ex As " + exceptionName + "\n\t\'Do something with the exception or ignore it.\nEnd Try\n\n");
            }

            // The start and end times are passed through unchanged.
            Logger.WriteCall(
                _code._paramInit.ToString(),
                _code._functionCallLog.ToString(),
                codeBuffer.ToString(),
                _code._paramRetValComments.ToString(),
                _code._globals.ToString(),
                startTime,
                endTime);

            // A later call must start again with `SerializeInParams`; using `_code` before that
            // throws a null reference.
            _code = null;
        }

        /// <summary>
        /// Writes ready-made code with both time arguments set to the same tick count, so the
        /// recorded duration is zero.
        /// </summary>
        public void FlushCode(string codeStr)
        {
            // Tick count in milliseconds since system start.
            int iTime = Environment.TickCount;
            Logger.WriteCall(codeStr, "", iTime, iTime);
        }

        /// <summary>
        /// Forwards the method name to the logger under the ".Net Recorder" source.
        /// </summary>
        public static void SendRecLogMessage(string methodName)
        {
            // add a call to the log
            Logger.SendRecLogMessage(".Net Recorder", methodName);
        }

        /* Utils */
        public void FillArgumentInfo(ParameterInfo parameterInfo, ref ParamInfo paramInfo, object val)
        {
            /*resolve the type */
            if (parameterInfo.ParameterType.ToString().EndsWith("&") == true)
            {
                // By-ref parameter types print with a trailing "&", and the stored type is the
                // element type behind it.
                paramInfo._paramType = parameterInfo.ParameterType.GetElementType();
            }
            else
            {
                paramInfo._paramType = parameterInfo.ParameterType;
            }
            // Direction rules, with the later ones winning: IN by default; INOUT for any
            // `ICollection` type; OUT for by-ref out parameters; INOUT for other by-ref
            // parameters.
            paramInfo._direction = PARAM_DIRECTION.IN;
            paramInfo._type = GetParamType(parameterInfo.ParameterType, val);
            paramInfo._nested = false;

            // Collections are treated as in-out, so `SerializeOutParams` also serializes them
            // after the call.
            if (typeof(ICollection).IsAssignableFrom(paramInfo._paramType))
            {
                paramInfo._direction = PARAM_DIRECTION.INOUT;
            }
            // A by-ref parameter that is not marked out, such as a VB `ByRef`, counts as in-out.
            if (parameterInfo.ParameterType.IsByRef == true)
            {
                /* this is an output direction */
                if (parameterInfo.IsOut == true)
                {
                    paramInfo._direction = PARAM_DIRECTION.OUT;
                }
                else
                {
                    paramInfo._direction = PARAM_DIRECTION.INOUT;
                }
            }

            // Kept so names and copies can be derived from the parameter name later.
            paramInfo._argName = parameterInfo.Name;

            // Names are only chosen here for parameters that are read before the call; OUT-only
            // parameters are named in `HandleReturnedOutParamInfo`.
            if ((paramInfo._direction & PARAM_DIRECTION.IN) != 0)
            {
                if (val == null)
                {
                    paramInfo._isInputNullVal = true;
                }
                // A pure-input primitive gets a null name.
                if (paramInfo._type == VALUE_TYPE.PRIMITIVE &&
                    paramInfo._direction == PARAM_DIRECTION.IN)
                {
                    paramInfo._name = null;
                }
                else if (val == null ||
                    (paramInfo._type == VALUE_TYPE.PRIMITIVE && parameterInfo.ParameterType.IsByRef == true) ||
                    paramInfo._type == VALUE_TYPE.ARRAY)
                {
                    // Null values, by-ref primitives and arrays get a fresh variable named after
                    // the parameter.
                    paramInfo._name = _nameMgr.GenUniqueVarNameFromName(parameterInfo.Name);
                }
                else if (paramInfo._type == VALUE_TYPE.OBJECT ||
                    paramInfo._type == VALUE_TYPE.STRUCT)
                {
                    paramInfo._name = _nameMgr.GetInstanceUniqueName(val, out paramInfo._alreadyDeclared);
                }
            }
        }

        /// <summary>
        /// Classifies a type, with a value when known, as `ARRAY`, `PRIMITIVE`, `STRUCT`, `OBJECT`
        /// or `UNKNOWN`. For a class or interface type with a non-null value, the runtime type
        /// decides. For example, an `object` parameter holding an array is classified `ARRAY`, and
        /// a null one is `OBJECT`.
        /// </summary>
        public static VALUE_TYPE GetParamType(Type type, object val)
        {
            // By-ref types are unwrapped first, so a `ref int[]` still counts as an array.
            if (type.ToString().EndsWith("&") == true)
                type = type.GetElementType();

            // Arrays are checked first, so an array type never reaches the primitive or value-type
            // tests.
            if (type.IsArray)
            {
                return VALUE_TYPE.ARRAY;
            }

            // `PrimitiveHandler.IsPrimitiveType` decides what counts as primitive, and it takes
            // precedence over the value-type test.
            if (PrimitiveHandler.IsPrimitiveType(type) == true)
            {
                return VALUE_TYPE.PRIMITIVE;
            }
            else if (type.IsValueType == true)
            {
                return VALUE_TYPE.STRUCT;
            }
            else if (type.IsClass == true || type.IsInterface == true)
            {
                // The recursive call passes null, so it recurses at most one level.
                if (val != null)
                {
                    Type realType = val.GetType();
                    return (GetParamType(realType, null));
                }
                else
                {
                    return VALUE_TYPE.OBJECT;
                }
            }
            // Reached for types that are not arrays, primitives, value types, classes or
            // interfaces.
            return VALUE_TYPE.UNKNOWN;
        }

        /// <summary>
        /// Classifies a call as a property getter, a setter or neither from the "get_"/"set_"
        /// prefix of `info.methodName`. A matching property on the declaring type without the
        /// needed accessor turns it back into a plain call. If no property is found, or the lookup
        /// throws, the prefix alone decides.
        /// </summary>
        static public PROPERTY_TYPE ExaminePropertyType(CHookInfo info, MethodBase methodBase)
        {
            PROPERTY_TYPE propertyType = PROPERTY_TYPE.NOT_PROPERTY;

            /* a.b.c.NAME_set_(this,val) */
            /* a.b.c.NAME_get_(this)	 */
            if (info.methodName.StartsWith("get_") || info.methodName.StartsWith("set_"))
            {
                // Only the first letter distinguishes the two prefixes already checked.
                if (info.methodName[0] == 'g')
                {
                    propertyType = PROPERTY_TYPE.GET;
                }
                else
                {
                    propertyType = PROPERTY_TYPE.SET;
                }

                PropertyInfo property = null;
                // `GetProperty` by name throws when several properties share the name, as with
                // overloaded indexers; the exception is ignored and the prefix result kept.
                try
                {
                    property = methodBase.DeclaringType.GetProperty(info.methodName.Substring(4));
                }
                catch (Exception)
                {
                }
                // Substring(4) drops the four-character prefix, so "get_Count" looks up "Count".
                if (property != null)
                {
                    // A getter is kept only if the property can be read, and a setter only if it
                    // can be written. Example: "set_X" on a read-only X fails the `CanWrite` test
                    // and becomes `NOT_PROPERTY`.
                    if (property.CanRead == false || propertyType != PROPERTY_TYPE.GET)
                    {
                        if (property.CanWrite == false || propertyType != PROPERTY_TYPE.SET)
                        {
                            propertyType = PROPERTY_TYPE.NOT_PROPERTY;
                        }
                    }
                }
            }
            return propertyType;
        }
    }
}
