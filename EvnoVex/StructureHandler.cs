/*
 * Writes script code for structure values by expanding each instance field as a nested parameter.
 * Handle declares the variable if needed and emits a null assignment for a null value; otherwise
 * it expands fields only when the declaration step asks for it. HandleStructureFields targets each
 * field as "name.field", has the CodeGenMgr handle its type, and writes an assignment before the
 * call or a commented value after it.
 */
using System;
using System.Reflection;

namespace EvnoVex
{
	public class StructureHandler : TypeHandler
	{
		public StructureHandler(CodeGenMgr codeGenMgr) :base()
		{
			_codeGenMgr = codeGenMgr;
		}


		public override void Handle(ref ParamInfo paramInfo, CodeFragment code, object val, bool isBeforeMethodCall)
		{
			// declare the variable if needed, and create the Type for the val object
			bool needToExpand = CodeGenMgr.DeclareNewVarIfNeeded(code, ref paramInfo, val);

			if (val == null) 
			{
				CodeGenMgr.SerializeNullValueParameter(code, paramInfo._name, isBeforeMethodCall);
				return;
			}

			if (needToExpand)
			{
				// handle Structure Fields
				HandleStructureFields(ref paramInfo, code, val, isBeforeMethodCall, _codeGenMgr);
			}
		}
	
		public static void HandleStructureFields(ref ParamInfo paramInfo, CodeFragment code, object val, bool isBeforeMethodCall, CodeGenMgr codeGenMgr)
		{
			Type objType = val.GetType();

			// Public and non-public instance fields are both read, so private fields appear too.
			FieldInfo[] members = objType.GetFields(
				BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

			foreach (FieldInfo member in members) 
			{
				// ignore static fields
				if (member.IsStatic)
				{
					continue;
				}
				object fieldVal = member.GetValue(val);
				Type fieldType = member.FieldType;
				bool isPublic = member.IsPublic;

				string tmpVarName = paramInfo._name + "." + member.Name;
				ParamInfo fieldParamInfo = codeGenMgr.CreateParamInfoForNestedType(tmpVarName, 
					fieldType, fieldVal, isBeforeMethodCall, false, false);

				codeGenMgr.HandleType(ref fieldParamInfo, fieldVal, isBeforeMethodCall);

				// A line is written only when handling the field changed its name from
				// "name.field".
				if (tmpVarName != fieldParamInfo._name)
				{
					if (isBeforeMethodCall)
					{
						// Non-public fields are emitted as a commented line ending in "- private
						// member".
						if (isPublic == false)
						{
							code._paramInit.Append("' ");
						}
						code._paramInit.AppendFormat("{0} = {1}", tmpVarName, fieldParamInfo._name);
						if (isPublic == false)
						{
							code._paramInit.Append(" - private member");
						}
						code._paramInit.Append("\n");
					}
					else
					{
						code._paramRetValComments.AppendFormat("' {0} = {1}\n", tmpVarName, fieldParamInfo._name);
					}
				}
			}
		}
	}
}
