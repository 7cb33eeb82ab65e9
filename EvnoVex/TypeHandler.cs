namespace EvnoVex
{
	/// <summary>
	/// Base class of the handlers that generate code for a value of a given type.
	/// </summary>
	public abstract class TypeHandler
	{
		protected CodeGenMgr _codeGenMgr;
	    /// <summary>
	    /// Appends code for val into the sections of code and may update paramInfo, such as marking
	    /// it declared.
	    /// </summary>
	    public abstract void Handle(ref ParamInfo paramInfo,CodeFragment code,object val,bool isBeforeMethodCall);
	}
}
