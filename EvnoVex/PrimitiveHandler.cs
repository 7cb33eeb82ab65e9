using System;
using System.Globalization;
using System.Text;
using System.Data.SqlTypes;


namespace EvnoVex
{
	/// <summary>
	/// Turns primitive-like values into script literals, or declares and assigns a named variable
	/// when one is given.
	/// </summary>
	public class PrimitiveHandler : TypeHandler
	{
		public PrimitiveHandler(CodeGenMgr codeGenMgr) :base()
		{
			_codeGenMgr = codeGenMgr;
		}

		public override void Handle(ref ParamInfo paramInfo, CodeFragment code, object val, bool isBeforeMethodCall)
		{
			// handle modules into directive
			if (val != null)
			{
				Type t = val.GetType();
				// type objects are of a class derived from Type, through TypeInfo on this framework
				if (typeof(Type).IsAssignableFrom(t))
				{	// we can cast here validly as this the reflection only class
					_codeGenMgr.ResolveAssemblyRefsAndModules((Type)val);
				}
			}

			// paramInfo._name can be set when handling Type<JV> out parameters
			if (paramInfo._name != null) 
			{
				// for now used only by handling of system.type when
				// the provided type is by ref 
				if ((paramInfo._direction & PARAM_DIRECTION.OUT) == 0)
				{
					LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_WARNING,"PrimitiveHandler: paramInfo._name '{0}' != null while paramInfo._direction == PARAM_DIRECTION.IN\n",paramInfo._name);
				}
				// if not declared - declare the var
				if (!paramInfo._alreadyDeclared) 
				{
					CodeGenMgr.DeclareNewVar(code, paramInfo._name, paramInfo._paramType);
					paramInfo._alreadyDeclared = true;
				}
				// Before the call the value is assigned; after the call it is only written as a
				// comment line, since the script must not overwrite the result.
				if (isBeforeMethodCall) 
				{
					code._paramInit.AppendFormat("{0} = {1}\n", paramInfo._name, GetPrimitiveTypeValue(val, paramInfo._paramType, isBeforeMethodCall));
				} 
				else 
				{
					code._paramRetValComments.AppendFormat("' {0} = {1}\n", paramInfo._name, GetPrimitiveTypeValue(val, paramInfo._paramType, isBeforeMethodCall));
				}
			} 
			else 
			{
				// input parameters
				paramInfo._name = GetPrimitiveTypeValue(val,paramInfo._paramType,isBeforeMethodCall);
			}
		}

		public static bool IsPrimitiveType(Type t)
		{
			if (t.IsPrimitive ||
				(t == typeof(string)) ||
				(t.IsEnum) ||
				(t == typeof(decimal)) ||
				(t == typeof(DBNull)) ||
				(t == typeof(Type)) ||
				(t == typeof(Guid)) ||
				(t == typeof(DateTime)) ||
				(t == typeof(TimeSpan)) ||
				IsSqlPrimitiveType(t) ||
				// handling "reflection only" Type
				// type objects are of a class derived from Type, through TypeInfo on this framework
				typeof(Type).IsAssignableFrom(t))
			{	
				return true;
			}
			return false;
		}
        
		private static bool IsSqlPrimitiveType(System.Type t)
		{
			if (t.Namespace == "System.Data.SqlTypes")
			{
				if (t == typeof(System.Data.SqlTypes.SqlBinary) ||
					t == typeof(System.Data.SqlTypes.SqlBoolean) ||
					t == typeof(System.Data.SqlTypes.SqlInt64) ||
					t == typeof(System.Data.SqlTypes.SqlString) ||
					t == typeof(System.Data.SqlTypes.SqlDateTime) ||
					t == typeof(System.Data.SqlTypes.SqlDecimal) ||
					t == typeof(System.Data.SqlTypes.SqlDouble) ||
					t == typeof(System.Data.SqlTypes.SqlInt32) ||
					t == typeof(System.Data.SqlTypes.SqlMoney) ||
					t == typeof(System.Data.SqlTypes.SqlSingle) ||
					t == typeof(System.Data.SqlTypes.SqlInt16) ||
					t == typeof(System.Data.SqlTypes.SqlByte) ||
					t == typeof(System.Data.SqlTypes.SqlGuid))
				{
					return true;
				}
			}
			return false;
		}
        
		public static string GetPrimitiveTypeValue(object obj)
		{
			return GetPrimitiveTypeValue(obj, obj.GetType(), true);
		}

		public static string GetPrimitiveTypeValue(object obj, Type paramType, bool isBeforeMethodCall)
		{
			// Null becomes the script keyword "nothing".
			if (obj == null)
				return "nothing";

			//  Primitives Types are : 
			//  Boolean, Byte, ShortD, Int, Long, Single, Double, Decimal, Char, Date,
			//  Enums, String, DBNull, Type System.Data.SqlTypes

			StringBuilder sb = new StringBuilder();
			Type objType = obj.GetType();

			if (objType.IsPrimitive)
			{
				if (objType == typeof(char))
				{
					char chVal = (char)obj;

                    // specially handled chars
					switch(chVal)
					{
						case '\0' :
							sb.AppendFormat("Char.MinValue");
							break;
						case '\uFFFF' :
							sb.AppendFormat("Char.MaxValue");
							break;
						default:
							string valEscaped;
							StringHelper.CharType charType = StringHelper.EscapeChar(chVal, out valEscaped);
							// printable - mark as VB String Literal "c"
							if (charType == StringHelper.CharType.PRINTABLE) 
							{
								// Printable chars become a char literal, e.g. 'a' gives "a"C;
								// special and non-printable chars keep their vbCr or ChrW(...)
								// form.
								valEscaped = "\"" + valEscaped + "\"" + "C";
							}

							// need to add Char.Parse function if is obj
							if (paramType == typeof(object) || paramType.FullName == "System.Object&")
							{
								sb.AppendFormat("Char.Parse({0})", valEscaped);
							}
							else
							{
								sb.AppendFormat("{0}", valEscaped);
							}
							break;
					}
				} 
				else if (objType == typeof(System.Byte))
				{
					// need to add Byte.Parse function obj
					if (paramType == typeof(object) || paramType.FullName == "System.Object&")
					{
						sb.AppendFormat("Byte.Parse(\"{0}\")", obj);
					}
					else
					{
						sb.AppendFormat("{0}", obj);
					}
				}
				else if (objType == typeof(System.SByte))
				{
					// Types without a script literal suffix are built from their decimal text,
					// e.g. SByte.Parse("-5").
					sb.AppendFormat("SByte.Parse(\"{0}\")", obj);
				}
				else if (objType == typeof(System.Int16))
				{
					short val = (short)obj;
					switch(val)
					{
						case Int16.MinValue:
							sb.AppendFormat("Int16.MinValue");
							break;
						case Int16.MaxValue:
							sb.AppendFormat("Int16.MaxValue");
							break;
						default:
							// Suffixes S, I, L, F, R, D give the literal the exact width, e.g. 5
							// as Int16 becomes 5S.
							sb.AppendFormat("{0}S", obj);
							break;
					}
				}
				else if (objType == typeof(System.Int32))
				{
					int val = (int)obj;
					switch(val)
					{
						case Int32.MinValue:
							sb.AppendFormat("Int32.MinValue");
							break;
						case Int32.MaxValue:
							sb.AppendFormat("Int32.MaxValue");
							break;
						default:
							sb.AppendFormat("{0}I", obj);
							break;
					}
				}
				else if (objType == typeof(System.Int64))
				{
					long val = (long)obj;
					if (val == Int64.MaxValue)
					{
						sb.AppendFormat("Int64.MaxValue");
					}
					else if (val == Int64.MinValue)
					{
						sb.AppendFormat("Int64.MinValue");
					}
					else
					{
						sb.AppendFormat("{0}L", obj);
					}
				}
				else if (objType == typeof(System.UInt16))
				{
					sb.AppendFormat("UInt16.Parse(\"{0}\")", obj);
				}
				else if (objType == typeof(System.UInt32))
				{
					sb.AppendFormat("UInt32.Parse(\"{0}\")", obj);
				}
				else if (objType == typeof(System.UInt64))
				{
					sb.AppendFormat("UInt64.Parse(\"{0}\")", obj);
				}
				else if (objType == typeof(System.Single))
				{
					float val = (float)obj;
					if (val == float.MaxValue)
					{
						sb.AppendFormat("Single.MaxValue");
					}
					else if (val == float.MinValue)
					{
						sb.AppendFormat("Single.MinValue");
					}
					// float.NaN is issing in our executing .Net Framerwork (for taget platform CE 1)
					// as a workaround we are comparing agains the string value
					else if (val == float.NaN || val.ToString(CultureInfo.InvariantCulture) == "NaN")
					{
						sb.AppendFormat("Single.NaN");
					}
					else if (val == float.NegativeInfinity)
					{
						sb.AppendFormat("Single.NegativeInfinity");
					}
					else if (val == float.PositiveInfinity)
					{
						sb.AppendFormat("Single.PositiveInfinity");
					}
					else
					{
						// Written in the invariant culture, so the literal has a decimal point on
						// every machine.
						sb.AppendFormat(CultureInfo.InvariantCulture, "{0}F", obj);
					}
				}
				else if (objType == typeof(System.Double))
				{
					double val = (double)obj;
					if (val == double.MaxValue)
					{
						sb.AppendFormat("Double.MaxValue");
					}
					else if (val == double.MinValue)
					{
						sb.AppendFormat("Double.MinValue");
					}
					// double.NaN is issing in our executing .Net Framerwork (for taget platform CE 1)
					// as a workaround we are comparing agains the string value
					else if (val == double.NaN || val.ToString(CultureInfo.InvariantCulture) == "NaN")
					{
						sb.AppendFormat("Double.NaN");
					}
					else if (val == double.NegativeInfinity)
					{
						sb.AppendFormat("Double.NegativeInfinity");
					}
					else if (val == double.PositiveInfinity)
					{
						sb.AppendFormat("Double.PositiveInfinity");
					}
					else
					{
						sb.AppendFormat(CultureInfo.InvariantCulture, "{0}R", obj);
					}
				}
				else if (objType == typeof(System.IntPtr))
				{
					System.IntPtr val = (System.IntPtr)obj;

					if (val == System.IntPtr.Zero)
					{
						sb.AppendFormat("IntPtr.Zero");
					}
					else
					{
						// IntPtr has both a constructor and extension methods in VBScript
						sb.AppendFormat("New IntPtr({0})", val.ToInt64());
					}
				}
				else if (objType == typeof(System.UIntPtr))
				{
					System.UIntPtr val = (System.UIntPtr)obj;

					if (val == System.UIntPtr.Zero)
					{
						sb.AppendFormat("UIntPtr.Zero");
					}
					else
					{
						// to avoid mixing signed vs. unsigned values use uintVal.ToUInt64() and hardcode UInt64.Parse
						sb.AppendFormat("New UIntPtr(UInt64.Parse(\"{0}\"))", val.ToUInt64());
					}
                
				}
				else
				{
					sb.AppendFormat("{0}", obj);
				}
			} 
			else if (objType == typeof(System.Decimal))
			{
				decimal val = (decimal)obj;
				if (val == Decimal.MaxValue)
				{
					sb.AppendFormat("Decimal.MaxValue");
				}
				else if (val == Decimal.MinValue)
				{
					sb.AppendFormat("Decimal.MinValue");
				}
				else
				{
					sb.AppendFormat(CultureInfo.InvariantCulture, "{0}D", obj);
				}
			}
			else if (objType.IsEnum)
			{
				// GH-86 converting enum declared type (Type[]) to VB Type
				string strVal = Enum.Format(objType, obj, "G");
				// Flag combinations format as "A, B", which is not a single member, so they are
				// rebuilt with Enum.Parse.
				if (strVal.IndexOf(',') == -1)
				{
					sb.AppendFormat("{0}.{1}", CodeGenMgr.GetDeclerationTypeName(objType), strVal);
				}
				else
				{
					sb.AppendFormat("System.Enum.Parse(GetType({0}), \"{1}\")", CodeGenMgr.GetDeclerationTypeName(objType), strVal);
				}
			}
			else if (objType == typeof(System.String))
			{
				string strVal = obj.ToString();

				// After the call the string goes into a comment, so wrapped lines must also start
				// with a quote mark.
				bool isComment = !isBeforeMethodCall;

				// espace all special cahracters that otherwise cannot
				// be part of a literal string in VB - need to
				// return addition comment beofe the string instruction
				// that will concatenate the string constant
				sb.Append(StringHelper.EscapeString(strVal, isComment));
			}
			else if (objType == typeof(System.DBNull))
			{
				sb.AppendFormat("System.DBNull.Value");
			}
				// handling "reflection only" Type
				// type objects are of a class derived from Type, through TypeInfo on this framework
			else if (typeof(Type).IsAssignableFrom(objType))
			{
				string typeRewritten = obj.ToString();
				// convert name to dotted by C# casting convention from VB6
				// VB6 : []
				// C#  : ()
				typeRewritten = typeRewritten.Replace('[','(');
				typeRewritten = typeRewritten.Replace(']',')');

			    // remove marking of ByRef type for handling Type<JV,byRef> out parameters
			    if (typeRewritten.EndsWith("&")) 
				{
					typeRewritten = typeRewritten.Substring(0, typeRewritten.Length - 1);
				}

				sb.AppendFormat("GetType({0})", typeRewritten);
			}
			else if (objType == typeof(System.Guid))
			{
				Guid val = (Guid)obj;
				if (val == Guid.Empty)
				{
					sb.AppendFormat("Guid.Empty");
				}
				else
				{
					sb.AppendFormat("New Guid(\"{0}\")", val.ToString());
				}
			}
			else if (objType == typeof(System.DateTime))
			{
				DateTime val = (DateTime)obj;
				// userful to ignore REreferences Messages about Time translation and yield consistent
				// culture settings
				// 0.3842074421296296 : on GUI Machine
				// 0.3843194212962963 : on any Machine
				sb.AppendFormat("DateTime.Parse(\"{0}\")", val.ToString("s"));
			}
			else if (objType == typeof(System.TimeSpan))
			{
				sb.AppendFormat("TimeSpan.Parse(\"{0}\")", obj);
			}
			else if (objType.Namespace == "System.Data.SqlTypes")
			{
				GetSqlPrimitiveTypeValue(obj, isBeforeMethodCall, ref sb);
			}
			else
			{
				sb.AppendFormat("UNKNOWN Primitive type {0} ", objType.ToString());
			}
	
			return sb.ToString();
		}

		private static void GetSqlPrimitiveTypeValue(object obj, bool isBeforeMethodCall, ref StringBuilder sb)
		{
			System.Type objType = obj.GetType();

			// Every SqlTypes value tells whether it is null, which is used to emit TypeName.Null.
			if (((System.Data.SqlTypes.INullable)obj).IsNull)
			{
				sb.AppendFormat("{0}.Null", objType.FullName);
			}
			else if (objType == typeof(System.Data.SqlTypes.SqlByte) ||
				objType == typeof(System.Data.SqlTypes.SqlBoolean) ||
				objType == typeof(System.Data.SqlTypes.SqlInt16) ||
				objType == typeof(System.Data.SqlTypes.SqlInt32) ||
				objType == typeof(System.Data.SqlTypes.SqlInt64) ||
				objType == typeof(System.Data.SqlTypes.SqlDecimal) ||
				objType == typeof(System.Data.SqlTypes.SqlDouble) ||
				objType == typeof(System.Data.SqlTypes.SqlGuid) ||
				objType == typeof(System.Data.SqlTypes.SqlSingle) ||
				objType == typeof(System.Data.SqlTypes.SqlMoney))
			{
				sb.AppendFormat("{0}.Parse(\"{1}\")", objType.FullName, obj);
			}
			else if (objType == typeof(System.Data.SqlTypes.SqlDateTime))
			{
				DateTime val = (DateTime)((System.Data.SqlTypes.SqlDateTime)obj);
				sb.AppendFormat("{0}.Parse(\"{1}\")", objType.FullName, val.ToString("s"));
			}
			else if (objType == typeof(System.Data.SqlTypes.SqlString))
			{
				string strVal = obj.ToString();
				sb.AppendFormat("New {0}({1})", objType.FullName, StringHelper.EscapeString(strVal, !isBeforeMethodCall));
			}
			else if (objType == typeof(System.Data.SqlTypes.SqlBinary))
			{
				// FB 33445
				System.Data.SqlTypes.SqlBinary sqlBin = (System.Data.SqlTypes.SqlBinary)obj;
				string valuesStr = "";
				bool first = true;
				foreach(byte b in sqlBin.Value)
				{
					if (first) 
					{
						first = false;
					}
					else
					{
						valuesStr = valuesStr + ',';
					}
					valuesStr = valuesStr + b.ToString();
				}
				// Bytes are written as a decimal array literal, e.g. {1,2,255}; braces are doubled
				// to escape AppendFormat.
				sb.AppendFormat("New System.Data.SqlTypes.SqlBinary( New Byte() {{{0}}} )", valuesStr);
			}
			else
			{
				sb.AppendFormat("UNKNOWN Sql primitive type {0} ", objType);
			}
		}


	}
}
