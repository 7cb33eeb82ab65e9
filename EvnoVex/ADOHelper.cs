/*
 * Turns ADO.NET values seen in a recorded call into generated script text. For DataSet parameters
 * and return values, CreateGridsInfo goes through CreateGridsForParam to CreateGridFiles. That
 * method hashes each table's XML and compares it with a process-wide map from table to last hash.
 * It writes datasets with a changed table to numbered XML files under the script path's "datasets"
 * folder and appends one line per emitted grid to datasets.grd. It also flushes VB-style comments
 * and grid labels through CodeGenMgr. The static dataset and table counters are shared by every
 * call and advance only inside a lock on the CodeGenMgr passed in. FindSpecialClassName names
 * tables, columns, rows, relations, constraints, collections and parameters that have no
 * registered name of their own by building a path from a named owner.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.IO;

namespace EvnoVex
{
	/// <summary>
	/// Handles the serialization of specific ADO.NET objects.
	/// </summary>
	public class ADOHelper
	{
	
		/// <summary>
		/// Number used for the next dataset XML file name and written into each datasets.grd line;
		/// starts at 1 and grows by one per dataset that had a changed table.
		/// </summary>
		private static long datasetIndex = 1;
		/// <summary>
		/// Grid number shared across all datasets; starts at 0 and grows by one per DATASET_XML
		/// label emitted, so labels do not repeat while the process runs.
		/// </summary>
		private static long tableIndex = 0;
		/// <summary>
		/// Maps each DataTable object seen so far to the XML hash saved for it last; the
		/// synchronized wrapper makes single writes thread-safe across callers.
		/// </summary>
		private static Hashtable DataTableState = Hashtable.Synchronized(new Hashtable());

	    /// <summary>
	    /// Emitted followed by the grid number in parentheses, e.g. DATASET_XML(3).
	    /// </summary>
	    public const string GRID_LABEL = "DATASET_XML";
    
        /// <summary>
        /// Unwraps one level of by-ref ("&amp;" suffix) or array type, so DataSet, DataSet[], a
        /// ByRef DataSet and any subclass of DataSet return true; a DataSet[][] unwraps only to
        /// DataSet[] and returns false.
        /// </summary>
        public static bool IsDataSetType(Type type) 
		{
			bool ret = false;
			if ((type .ToString().EndsWith("&"))||(type.IsArray))
			{
				type = type.GetElementType();
			}
			if (type.IsSubclassOf(typeof(DataSet))) 
			{
				ret = true;
			}
			else if(type == typeof(DataSet))
			{
				ret = true;
			}
			return ret;
		}
	    
        /// <summary>
        /// The table is copied into a fresh DataSet because a table that already belongs to a
        /// DataSet cannot be added to another; the hash is taken from the XML text of that copy,
        /// and any exception gives 0.
        /// </summary>
        public static int GetDataTableHash(DataTable dt) 
		{
			try 
			{
				DataSet ds = new DataSet();
				ds.Tables.Add(dt.Copy());
				return ds.GetXml().GetHashCode();
			}
			catch (Exception) 
			{
				return 0;
			}
		}
	    
        /// <summary>
        /// True for a table never seen before or whose stored hash differs from the one given.
        /// </summary>
        private static bool HasDataTableHashChanged(DataTable t,int hash) 
		{
			if (DataTableState.ContainsKey(t) && ((int)DataTableState[t] == hash)) 
			{
				return false;
			}
			return true;
		}
	    
        private static void SaveDataTableHash(DataTable t, int hash) 
		{
			DataTableState[t] = hash;
		}
	    
        /// <summary>
        /// Works in two passes. The first marks a table for a grid only if its hash changed and it
        /// has rows. The second runs only if any table changed; it writes the dataset XML and gives
        /// each table one of three outcomes. Example: A is changed with 3 rows, B is unchanged with
        /// 5 rows, C is changed and empty. A gets a comment, DATASET_XML(n) and a grd line; B gets
        /// "has not been changed by function call"; C gets "is empty". Then datasetIndex advances.
        /// </summary>
        public static void CreateGridFiles(DataSet ds, string paramName, bool beforeFunction, CodeGenMgr codeGenMgr) 
		{
			// Serializes use of the static counters and of the manager's output for callers that
			// share this manager.
			lock (codeGenMgr) 
			{
				Hashtable nonEmptyTableHash = new Hashtable();
				bool bDatasetHasChanged = false;

				// check that datatable for the following
				//	-- datatable has rows
				//	-- data in the datatable has changed
				foreach (DataTable t in ds.Tables) 
				{
					int hashCode = GetDataTableHash(t);
					if (HasDataTableHashChanged(t,hashCode)) 
					{
						// Saving here means the next call, for example the one after the function
						// returns, compares against this snapshot, so a table is reported only
						// when it differs from the last time it was seen.
						SaveDataTableHash(t,hashCode);
						bDatasetHasChanged = true;
						if (t.Rows.Count > 0) 
						{
							nonEmptyTableHash[t] = true;
						}
						else 
						{
							// A changed but empty table still marks the dataset as changed, yet
							// gets no grid.
							nonEmptyTableHash[t] = false;
						}
					}
					else 
					{
						nonEmptyTableHash[t] = false;
					}
				}

				// flush comments according to result
				if (!bDatasetHasChanged) 
				{
					if (!beforeFunction) 
					{
						string comment; 
						if (ds.Tables.Count == 0) 
						{
							comment = "'" + paramName + " has no tables\n";
						}
						else 
						{
							comment = "'" + paramName + " has not been changed\n";
						}
						codeGenMgr.FlushCode(comment);
					}
				}
				else 
				{
					CodeFragment groupPars = new CodeFragment(1024);
					string scriptPath = CodeGenMgr.GetScriptPath();
					// The script path is concatenated directly, so it has to end with a path
					// separator.
					string datasetsPath = scriptPath+@"datasets\";
					if (!Directory.Exists(datasetsPath)) 
					{
						Directory.CreateDirectory(datasetsPath);
					}

					// The whole dataset is written, unchanged tables included, under the current
					// number, e.g. datasets\1.xml.
					ds.WriteXml(datasetsPath+datasetIndex+".xml");

					DataTableCollection tables = ds.Tables;
					int nonEmptyTables = 0;
					// Opened in append mode, so datasets.grd collects lines across all calls; the
					// finally block closes it even if flushing throws.
					StreamWriter gridParamWriter = new StreamWriter(scriptPath+"datasets.grd",true);
					try
					{
						foreach (DataTable dt in tables) 
						{
							if(dt.Rows.Count > 0) 
							{
								// Every table of ds got an entry in the first pass, so this lookup
								// finds a boxed bool.
								if ((bool)nonEmptyTableHash[dt])
								{
									string comment = "'"+paramName+".Tables(\""+dt.TableName+"\") : \n";
									codeGenMgr.FlushCode(comment);
									comment = GRID_LABEL + "(" + tableIndex + ")\n";
									codeGenMgr.FlushCode(comment);
									// Writes "grid:file,DataSetName TableName"; with tableIndex 4,
									// datasetIndex 2 and table "Order Items" this is
									// "4:2,NewDataSet Order_x0020_Items". Only the table name is
									// escaped.
									gridParamWriter.WriteLine("{0}:{1},{2} {3}",tableIndex,datasetIndex,ds.DataSetName,ReplaceSpecialXMLChars(dt.TableName));
									tableIndex++;
									nonEmptyTables++;
								}
								else 
								{
									string comment = "'"+paramName+".Tables(\""+dt.TableName+"\") has not been changed by function call\n";
									codeGenMgr.FlushCode(comment);
								}
							}
							else 
							{
								string comment = "'"+paramName+".Tables(\""+dt.TableName+"\") is empty\n";
								codeGenMgr.FlushCode(comment);
							}
						}
					}
					finally
					{
						gridParamWriter.Close();
					}

					// Advanced only after a dataset file was written, so file numbers run without
					// gaps.
					datasetIndex++;
				}
			}
		}
	    /// <summary>
	    /// create grid files for a dataset array
	    /// </summary>
	    /// <param name="dsArray"></param>
	    /// <param name="paramName"></param>
	    /// <param name="beforeFunction"></param>
	    /// <param name="codeGenMgr"></param>
	    public static void CreateGridFiles(DataSet[] dsArray,string paramName,bool beforeFunction,CodeGenMgr codeGenMgr) 
		{
			// Each element goes through the single-dataset overload under the name paramName(i),
			// e.g. ds(0), ds(1), and takes the lock separately.
			int len = dsArray.Length;
			for (int i = 0; i < len; i++) 
			{
				DataSet ds = dsArray[i];
				CreateGridFiles(ds,paramName + "(" + i + ")",beforeFunction,codeGenMgr);
			}
		}

		/// <summary>
		/// pars[i] is paired by position with codeGenMgr.ParamsInfo[i], so ParamsInfo needs at
		/// least as many entries as pars; a non-null return value is handled last under
		/// _retValName.
		/// </summary>
		public static void CreateGridsInfo(object[] pars,bool beforeFunction,CodeGenMgr codeGenMgr,object retVal) 
		{
			int len = pars.Length;
			for (int i = 0; i < len; i++) 
			{
				CreateGridsForParam(pars[i],codeGenMgr.ParamsInfo[i]._name,beforeFunction,codeGenMgr);
			}
			if (retVal != null)
			{
				CreateGridsForParam(retVal,codeGenMgr._retValName,beforeFunction,codeGenMgr);
			}
		}
	    
        /// <summary>
        /// Null values and types other than DataSet are ignored; an array of a DataSet subclass
        /// casts to DataSet[] through reference array covariance.
        /// </summary>
        public static void CreateGridsForParam(object param, string paramName, bool beforeFunction, CodeGenMgr codeGenMgr)
        {
            if (param == null) return;
			
            Type paramType = param.GetType();
            if ((IsDataSetType(paramType))) 
			{
				if (paramType.IsArray) 
				{
					CreateGridFiles((DataSet[])param,paramName,beforeFunction,codeGenMgr);
				}
				else 
				{
					CreateGridFiles((DataSet)param,paramName,beforeFunction,codeGenMgr);
				}
			}
        }
	    
        /// <summary>
        /// Applies only to an Add call on an IDataParameterCollection whose overload returns int
        /// and takes one object argument. For that call it rewrites the single recorded argument
        /// name, e.g. p1 becomes DirectCast(p1, Object); every other call is left unchanged.
        /// </summary>
        public static void SerializeSpecialInParams(System.Reflection.MethodBase methodBase, CHookInfo info, PROPERTY_TYPE propertyType, ParamInfo[] paramsInfo) 
		{
			// SqlParameterCollection.Add(Object value) needs an explicit cast to Object in the generated code
            if ((info._this is IDataParameterCollection) && (info.methodName == "Add")) 
			{
				// Only a MethodInfo carries a ReturnType; a constructor gives null here and is
				// skipped.
				MethodInfo mi = methodBase as MethodInfo;
                if ((mi != null) && (mi.ReturnType == typeof(int)))
                {
                    System.Reflection.ParameterInfo[] methodParamsInfo = mi.GetParameters();
                    if ((paramsInfo.Length == 1) && (methodParamsInfo.Length == 1) && (methodParamsInfo[0].ParameterType == typeof(object)))
                    {
                        paramsInfo[0]._name = string.Format("DirectCast({0}, Object)", paramsInfo[0]._name);
                    }
                }
			}			
		}

		/// <summary>
		/// True for framework collections such as Tables, Columns, Rows, Constraints and Relations,
		/// which derive from InternalDataCollectionBase, and for provider parameter collections.
		/// </summary>
		public static bool IsSpecialAdoCollection(object obj) 
		{
			if (obj is System.Data.InternalDataCollectionBase) 
			{
				return true;
			}
			if (obj is System.Data.IDataParameterCollection) 
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Tries each ADO type in turn and the first match wins. If obj or the manager is null, or
		/// nothing matches, it returns null with instance 0 and declaredType null.
		/// </summary>
		public static string FindSpecialClassName(ObjNamesMgr objNamesMgr,object obj,out int instance,out System.Type declaredType) 
		{
			declaredType = null;
			instance = 0;
			if ((obj == null) || (objNamesMgr == null)) 
			{
				return null;
			}
			DataTable dt = obj as DataTable;
			if (dt != null) 
			{
				return FindDataTableName(objNamesMgr,dt,out instance,out declaredType);
			}
			DataColumn dc = obj as DataColumn;
			if (dc != null) 
			{
				return FindDataColumnName(objNamesMgr,dc,out instance,out declaredType);
			}
			DataRow dr = obj as DataRow;
			if (dr != null) 
			{
				return FindDataRowName(objNamesMgr,dr,out instance,out declaredType);
			}
			DataRelation dRel = obj as DataRelation;
			if (dRel != null) 
			{
				return FindDataRelationName(objNamesMgr,dRel,out instance,out declaredType);
			}
			Constraint con = obj as Constraint;
			if (con != null) 
			{
				return FindConstraintName(objNamesMgr,con,out instance,out declaredType);
			}
			InternalDataCollectionBase col = obj as InternalDataCollectionBase;
			if (col != null) 
			{
				return FindDataCollectionName(objNamesMgr,col,out instance,out declaredType);
			}
			IDataParameterCollection paramsCol = obj as IDataParameterCollection;
			if (paramsCol != null) 
			{
				return FindDataParameterCollection(objNamesMgr,paramsCol,out instance,out declaredType);
			}
			IDbDataParameter param = obj as IDbDataParameter;
			if (param != null) 
			{
				return FindDataParameter(objNamesMgr,param,out instance,out declaredType);
			}
			return null;
		}
		/// <summary>
		/// Overload that discards instance and declared type, used when only the owner's name is
		/// needed to build a path.
		/// </summary>
		private static string FindDataTableName(ObjNamesMgr objNamesMgr,DataTable dt) 
		{
			int instance = 0;
			Type declaredType;
			return FindDataTableName(objNamesMgr,dt,out instance,out declaredType);
		}
		/// <summary>
		/// Asks the manager for a direct name first and only then falls back to the owning dataset,
		/// e.g. ds1.Tables("Orders").
		/// </summary>
		private static string FindDataTableName(ObjNamesMgr objNamesMgr,DataTable dt,out int instance,out System.Type declaredType) 
		{
			string className = null;
			declaredType = null;
			instance = 0;
			className = objNamesMgr.FindObjectName(dt,out instance,out declaredType);
			if (className == null) 
			{
				DataSet ds = dt.DataSet;
				string dsName = objNamesMgr.FindObjectName(ds);
				if (dsName != null) 
				{
					declaredType = typeof(DataTable);
					className = string.Format("{0}.Tables(\"{1}\")",dsName,dt.TableName);
				}
			}
			return className;
		}
		/// <summary>
		/// Builds on the table's name, which may itself be a path, e.g.
		/// ds1.Tables("Orders").Constraints("PK_Orders").
		/// </summary>
		private static string FindConstraintName(ObjNamesMgr objNamesMgr,Constraint con,out int instance,out System.Type declaredType) 
		{
			string className = null;
			declaredType = null;
			instance = 0;
			className = objNamesMgr.FindObjectName(con,out instance,out declaredType);
			if (className == null) 
			{
				DataTable dt = con.Table;
				string dtName = FindDataTableName(objNamesMgr,dt);
				if (dtName != null) 
				{
					declaredType = typeof(Constraint);
					className = string.Format("{0}.Constraints(\"{1}\")",dtName,con.ConstraintName);
				}
			}
			return className;
		}
		/// <summary>
		/// Same pattern as constraints, e.g. ds1.Tables("Orders").Columns("Id").
		/// </summary>
		private static string FindDataColumnName(ObjNamesMgr objNamesMgr,DataColumn dc,out int instance,out System.Type declaredType) 
		{
			string className = null;
			declaredType = null;
			instance = 0;
			className = objNamesMgr.FindObjectName(dc,out instance,out declaredType);
			if (className == null) 
			{
				DataTable dt = dc.Table;
				string dtName = FindDataTableName(objNamesMgr,dt);
				if (dtName != null) 
				{
					declaredType = typeof(DataColumn);
					className = string.Format("{0}.Columns(\"{1}\")",dtName,dc.ColumnName);
				}
			}
			return className;
		}
		/// <summary>
		/// A row without its own name becomes an index path, e.g. the third row of a named table
		/// dt1 gives dt1.Rows(2).
		/// </summary>
		private static string FindDataRowName(ObjNamesMgr objNamesMgr,DataRow dr,out int instance,out System.Type declaredType) 
		{
			string className = null;
			declaredType = null;
			instance = 0;
			className = objNamesMgr.FindObjectName(dr,out instance,out declaredType);
			if (className == null) 
			{
				DataTable dt = dr.Table;
				string dtName = FindDataTableName(objNamesMgr,dt);
				if (dtName != null) 
				{
					// The row's place in Rows is its Rows(i) index, deleted rows counted; a row that
					// is not in Rows is not given a name.
					int index = dt.Rows.IndexOf(dr);
					if (index != -1) 
					{
						declaredType = typeof(DataRow);
						className = string.Format("{0}.Rows({1})",dtName,index);
					}
				}
			}
			return className;
		}
		/// <summary>
		/// A relation without its own name is named through its DataSet by RelationName, e.g.
		/// ds1.Relations("OrderLines").
		/// </summary>
		private static string FindDataRelationName(ObjNamesMgr objNamesMgr,DataRelation dRel,out int instance,out System.Type declaredType) 
		{
			string className = null;
			declaredType = null;
			instance = 0;
			className = objNamesMgr.FindObjectName(dRel,out instance,out declaredType);
			if (className == null) 
			{
				DataSet ds = dRel.DataSet;
				string dsName = objNamesMgr.FindObjectName(ds);
				if (dsName != null) 
				{
					declaredType = typeof(DataRelation);
					className = string.Format("{0}.Relations(\"{1}\")",dsName,dRel.RelationName);
				}
			}
			return className;
		}
		/// <summary>
		/// Finds the collection's owner through a private field, then picks a suffix from the owner
		/// kind and collection type. For example, the Columns collection of a table named dt1 gives
		/// dt1.Columns. A collection type not matched below leaves the result null.
		/// </summary>
		private static string FindDataCollectionName(ObjNamesMgr objNamesMgr,InternalDataCollectionBase col,out int instance,out System.Type declaredType) 
		{
			string className = null;
			declaredType = null;
			instance = 0;
			className = objNamesMgr.FindObjectName(col,out instance,out declaredType);
			if (className == null) 
			{
				FieldInfo dataSetOrTableField = null;
				Type colType = col.GetType();
				// Reads the private field of the framework collection that holds its owner;
				// collections tied to a DataSet use "dataSet", those tied to a table use "table"
				// (with a leading underscore on this runtime).
				dataSetOrTableField = colType.GetField("dataSet",BindingFlags.Instance | BindingFlags.NonPublic) ?? colType.GetField("_dataSet",BindingFlags.Instance | BindingFlags.NonPublic);
				// Dataset fields are tried first; table fields are tried only if neither dataset
				// field exists.
				if (dataSetOrTableField == null) 
				{
					dataSetOrTableField = colType.GetField("table",BindingFlags.Instance | BindingFlags.NonPublic) ?? colType.GetField("_table",BindingFlags.Instance | BindingFlags.NonPublic);
				}
				if (dataSetOrTableField != null) 
				{
					object dataSetOrTable;
					try 
					{
						dataSetOrTable = dataSetOrTableField.GetValue(col);
					}
					catch (Exception ex) 
					{
						// The reflection failure is logged as a warning and not rethrown; the
						// caller just gets no name.
						LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_WARNING, "Exception thrown in FindDataCollectionName() while trying to get value of dataSet or table private filed of collection. Error message: {0}\n",ex);
						return null;
					}
					if (dataSetOrTable != null) 
					{
						if (dataSetOrTable is DataSet) 
						{
							string dsName = objNamesMgr.FindObjectName(dataSetOrTable);
							if (dsName != null) 
							{
								if (col is DataTableCollection) 
								{
									declaredType = typeof(DataTableCollection);
									className = string.Format("{0}.Tables",dsName);
								}
								else if (col is DataRelationCollection) 
								{
									declaredType = typeof(DataRelationCollection);
									className = string.Format("{0}.Relations",dsName);
								}
							}
						}
						else if (dataSetOrTable is DataTable) 
						{
							string dtName = FindDataTableName(objNamesMgr,(DataTable)dataSetOrTable);
							if (dtName != null) 
							{
								if (col is DataColumnCollection) 
								{
									declaredType = typeof(DataColumnCollection);
									className = string.Format("{0}.Columns",dtName);
								}
								else if (col is DataRowCollection) 
								{
									declaredType = typeof(DataRowCollection);
									className = string.Format("{0}.Rows",dtName);
								}
								else if (col is ConstraintCollection) 
								{
									declaredType = typeof(ConstraintCollection);
									className = string.Format("{0}.Constraints",dtName);
								}
								else if (col is DataRelationCollection) 
								{
									declaredType = typeof(DataRelationCollection);
									DataTable dt = (DataTable)dataSetOrTable;
									// ChildRelations and ParentRelations have the same type, so
									// reference identity decides which path is meant.
									if (object.ReferenceEquals(col,dt.ChildRelations)) 
									{
										className = string.Format("{0}.ChildRelations",dtName);
									}
									else if (object.ReferenceEquals(col,dt.ParentRelations)) 
									{
										className = string.Format("{0}.ParentRelations",dtName);
									}
								}
							}
						}
					}
				}
			}
			return className;
		}
		/// <summary>
		/// Names the collection after the command that owns it, e.g. cmd1.Parameters. Unlike the
		/// other lookups, declaredType is the concrete provider collection type.
		/// </summary>
		private static string FindDataParameterCollection(ObjNamesMgr objNamesMgr,IDataParameterCollection col,out int instance,out System.Type declaredType) 
		{
			string className = null;
			declaredType = null;
			instance = 0;
			className = objNamesMgr.FindObjectName(col,out instance,out declaredType);
			if (className == null) 
			{
				FieldInfo parentFieldInfo = null;
				Type colType = col.GetType();
				// Relies on a private "parent" (or "_parent") field of the provider's collection that
				// points to its command; when the field is absent no path name is built.
				parentFieldInfo = colType.GetField("parent",BindingFlags.Instance | BindingFlags.NonPublic) ?? colType.GetField("_parent",BindingFlags.Instance | BindingFlags.NonPublic);
				if (parentFieldInfo != null) 
				{
					IDbCommand parentCommand;
					try 
					{
						parentCommand = (IDbCommand)parentFieldInfo.GetValue(col);
					}
					catch (Exception ex) 
					{
						LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_WARNING, "Exception thrown in FindDataParameterCollection() while trying to get value of parent (command) private filed of parameter collection.\nError message: {0}\n",ex);
						return null;
					}
					if (parentCommand != null) 
					{
						string parentCommandName = objNamesMgr.FindObjectName(parentCommand);
						if (parentCommandName != null) 
						{
							declaredType = colType;
							className = string.Format("{0}.Parameters",parentCommandName);
						}
					}
				}
			}
			return className;
		}
		private static string FindDataParameter(ObjNamesMgr objNamesMgr,IDbDataParameter param,out int instance,out System.Type declaredType) 
		{
			string className = null;
			declaredType = null;
			instance = 0;
			className = objNamesMgr.FindObjectName(param,out instance,out declaredType);
			if (className == null) 
			{
				FieldInfo parentFieldInfo = null;
				Type paramType = param.GetType();
				parentFieldInfo = paramType.GetField("parent",BindingFlags.Instance | BindingFlags.NonPublic) ?? paramType.GetField("_parent",BindingFlags.Instance | BindingFlags.NonPublic);
				if (parentFieldInfo != null) 
				{
					IDataParameterCollection parentCol;
					try 
					{
						parentCol = (IDataParameterCollection)parentFieldInfo.GetValue(param);
					}
					catch (Exception ex)
					{
						LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_WARNING, "Exception thrown in FindDataParameter() while trying to get value of parent (collection) private filed of parameter.\nError message: {0}\n",ex);
						return null;
					}
					if (parentCol != null) 
					{
						int parentColInstance = 0;
						Type parentColType = null;
						string parentCollectionName = FindDataParameterCollection(objNamesMgr,parentCol,out parentColInstance,out parentColType);
						if (parentCollectionName != null) 
						{
							declaredType = typeof(IDbDataParameter);
							className = string.Format("{0}(\"{1}\")",parentCollectionName,param.ParameterName);
						}
					}
				}
			}
			return className;
		}
		/// <summary>
		/// Escapes only space, "[" and "]" into the _xHHHH_ hex form used for XML names, e.g.
		/// "Order Items" becomes "Order_x0020_Items"; other characters pass unchanged.
		/// </summary>
		private static string ReplaceSpecialXMLChars(string originStr)
		{
			originStr = originStr.Replace(" ","_x0020_");
			originStr = originStr.Replace("[","_x005B_");
			originStr = originStr.Replace("]","_x005D_");
			return originStr;

		}
	}
}
