/*
 * Emits VB code for an array parameter. Handle works out the real array type and declares it once
 * in the globals unless the array is nested. Before the call it writes either a one-line New ...
 * {...} initializer or a ReDim followed by one assignment per element. Each element is sent back
 * through CodeGenMgr.HandleType under a name like arr(1, 2), so elements of any type reuse the
 * other handlers. After the call, element assignments become comments.
 */
using System;
using System.Text;
using System.Collections;

namespace EvnoVex
{
	/// <summary>
	/// Generates the declaration and initialization code for array values.
	/// </summary>
	public class ArrayHandler:TypeHandler
	{
	    public ArrayHandler(CodeGenMgr codeGenMgr)
	    {
	    	_codeGenMgr = codeGenMgr;
	    }
	    
        public override void Handle(ref ParamInfo paramInfo, CodeFragment code, object val, bool isBeforeMethodCall)
        {
        	Array arrVal;
	    	Type arrayType = paramInfo._paramType;
	    	// A parameter declared as object takes the value's runtime type.
	    	if ((arrayType == typeof(object)) && (val != null)) 
	    	{
	    		arrayType = val.GetType();
	    	}
	    	if (arrayType.IsByRef)
	    	{
                arrayType = arrayType.GetElementType();
	    	}
	    	Type elemType = arrayType.GetElementType();
	    	ArrayDimensionHelper arrDimHelper = new ArrayDimensionHelper(arrayType,val);
	    	IEnumerator iter = null;
	    	if (val != null) 
	    	{
	    		arrVal = (Array)val;
	    		Type valType = val.GetType();
	    		// An array's enumerator yields elements with the last dimension fastest, the same
	    		// order ArrayDimensionHelper.MoveNext follows, which keeps the index text in step
	    		// with each element.
	    		System.Reflection.MethodInfo getEnumerator = valType.GetMethod("GetEnumerator");
	    		iter = (IEnumerator)getEnumerator.Invoke(val,null);
	    	}
	    	if (!paramInfo._alreadyDeclared)
	    	{
	    		if (!paramInfo._nested) 
	    		{
	    			code._globals.AppendFormat("Dim {0}{1} As {2}\n",paramInfo._name,arrDimHelper.GetDimensionsForDeclaration(),CodeGenMgr.GetDeclerationTypeName(arrayType));
	    		}
	    		paramInfo._alreadyDeclared = true;
	    		if (val != null) 
	    		{
	    			// Inlining happens only on the first declaration, before the call, and for a
	    			// non-null value.
	    			if (isBeforeMethodCall && CheckInline(elemType,arrDimHelper.DimensionCount)) 
	    			{
						arrVal = (Array)val;
						int lowerbound = arrVal.GetLowerBound(0);
						int upperbound = arrVal.GetUpperBound(0);
	    				string arrayInits = 
	    					HandleInlineArray(arrVal,lowerbound,upperbound);
	    				code._paramInit.AppendFormat("{0} = New {1}() {2}\n",paramInfo._name,CodeGenMgr.GetDeclerationTypeName(arrayType),arrayInits);
	    				// Returns so the ReDim and per-element code below is not emitted as well.
	    				return;
	    			}
	    		}
	    	}
	    	if (val == null)
	    	{
	    		CodeGenMgr.SerializeNullValueParameter(code,paramInfo._name,isBeforeMethodCall);
	    	}
	    	else 
	    	{
	    		if (isBeforeMethodCall) 
	    		{
	    			code._paramInit.AppendFormat("ReDim {0}({1})\n",paramInfo._name,arrDimHelper.GetDimensionsForRedimStatement());
	    		}
	    		HandleArrayElements(ref paramInfo,code,elemType,iter,isBeforeMethodCall,arrDimHelper);
	    	}
        }
        private void HandleArrayElements(ref ParamInfo paramInfo,CodeFragment code,Type elemType,IEnumerator iter,bool isBeforeMethodCall,ArrayDimensionHelper arrDimHelper) 
		{
			bool decl = !paramInfo._nested;
			while (iter.MoveNext())
			{
				arrDimHelper.MoveNext();
				object el = iter.Current;
				string elName = string.Format("{0}({1})",paramInfo._name,arrDimHelper.GetIndex());
				ParamInfo elParamInfo = _codeGenMgr.CreateParamInfoForNestedType(elName,elemType,el,isBeforeMethodCall,decl,true);
				_codeGenMgr.HandleType(ref elParamInfo,el,isBeforeMethodCall);
				// When the nested handler gave the element another name, an assignment links that
				// name to the array slot; after the call it is written only as a comment.
				if (elName != elParamInfo._name) 
				{
					if (isBeforeMethodCall) 
					{
						code._paramInit.AppendFormat("{0} = {1}\n",elName,elParamInfo._name);
					}
					else 
					{
						code._paramRetValComments.AppendFormat("' {0} = {1}\n",elName,elParamInfo._name);
					}
				}
			}
		}
		protected bool CheckInline(Type elemType,int dimension) 
		{
			// Strings are excluded; int[] is inlined, while int[,] or string[] are not.
			return ((elemType != typeof(string)) && (CodeGenMgr.GetParamType(elemType,null) == VALUE_TYPE.PRIMITIVE) && (dimension == 1));
		}
		/// <summary>
		/// Builds "{1, 2, 3}" from lowerbound to upperbound with values formatted by
		/// PrimitiveHandler; an empty array (0 to -1) gives "{}".
		/// </summary>
		protected string HandleInlineArray(Array arrVal,int lowerbound, int upperbound) 
		{
			StringBuilder ret = new StringBuilder();
			string elString = null;
			ret.Append("{");
			for (int i = lowerbound;i <= upperbound; i++) 
			{
				object el = arrVal.GetValue(i);
				if (el.GetType().IsArray) 
				{
					Array arr = (Array)el;
					int arrlowerbound = arr.GetLowerBound(0);
					int arrupperbound = arr.GetUpperBound(0);
					elString = HandleInlineArray(arr,arrlowerbound,arrupperbound);
				}
				else 
				{
					elString = PrimitiveHandler.GetPrimitiveTypeValue(el);
				}
				ret.Append(elString);
				if (i < upperbound) 
				{
					ret.Append(", ");
				}
			}
			ret.Append("}");
			return ret.ToString();
		}
	}
}
