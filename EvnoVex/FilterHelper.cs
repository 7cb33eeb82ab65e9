/*
 * Decides per method, by its full name, whether a hooked call should be left out of recording. The
 * rules come from a native filter library, and each method's answer is cached. ShouldExcludeRecord
 * is the entry point. It takes the cached ExcludeInfo from GetExcludeInfo, which asks the native
 * side once per name. It then either excludes the call outright or checks the live stack trace
 * against the method's stack-include filters. The static constructor reads once whether
 * stack-include filtering is on and whether debug logging is enabled, so later changes to either
 * setting are not seen.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace EvnoVex
{
	public class FilterHelper
	{
        /// <summary>
        /// Maps a method full name to a boxed ExcludeInfo. Entries are never removed, so each name
        /// reaches the native library only once per process.
        /// </summary>
        static Hashtable _cacheExcludedHT = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// These native calls return 1 for true; any other value counts as false.
		/// </summary>
		[DllImport("AlreVioFilterHelper.dll", CharSet=CharSet.Auto)]
		private static extern int IsTotalyExcluded(String methodFullName);

        [DllImport("AlreVioFilterHelper.dll", CharSet = CharSet.Auto)]
        private static extern int IsStackIncludeFilterEnabled();

        [DllImport("AlreVioFilterHelper.dll", CharSet = CharSet.Auto)]
        public static extern string GetStackIncludeFilter(String methodFullName);

        static bool _stackIncludeFilterEnabled = false;
        static FilterHelper()
        {
            _stackIncludeFilterEnabled = IsStackIncludeFilterEnabled() == 1;
            _isDebugLevel = LogHelperWrap.IsEnabled((int)LogLevel.LOG_LEVEL_DEBUG);
        }
        /// <summary>
        /// Unboxing from the cache yields a copy, so changing a returned value does not alter the
        /// cached entry.
        /// </summary>
        private struct ExcludeInfo
        {
            public bool _isTotallyExclude;
            public bool _isStackInclude;
            public String[] _stackIncludeFilters;
        }
        // log level debug is used by log helper
        static bool _isDebugLevel = false;

        public static bool ShouldExcludeRecord(String methodFullName)
        {

            bool ShouldRecord = true;
            ExcludeInfo excludeInfo = GetExcludeInfo(methodFullName);

            if (excludeInfo._isTotallyExclude)
            {
                // exclude totally
                LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_DEBUG,
                    "Exclude recording of method: {0}, this method is marked as \"totally excluded\"\n", methodFullName);
                ShouldRecord = false;
            }
            else if(excludeInfo._isStackInclude)
            {
                // stack include
                ShouldRecord = false;

                // Environment.StackTrace lists every frame of the current thread, including this
                // helper's own and the hook's.
                String currentStackTrace = System.Environment.StackTrace;

                foreach (String stackInclude in excludeInfo._stackIncludeFilters)
                {
                    // This is a case-sensitive substring test, and one hit among the filters is
                    // enough to record the call.
                    if (currentStackTrace.IndexOf(stackInclude) > -1)
                    {
                        ShouldRecord = true;
                        break;
                    }
                }
                if (_isDebugLevel && !ShouldRecord)
                {
                    LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_DEBUG, "Exclude recording of method: {0}, by the \"StackInclude\" filter\n", methodFullName);
                    
                    LogHelperWrap.SendMsg(CodeGenMgr.CodeGenLogHandler, LogLevel.LOG_LEVEL_DEBUG, "StackTrace:{0}\n", currentStackTrace);
                }

            }
            
            return !ShouldRecord;
        }
        /// <summary>
        /// Synchronized locks on the type for the whole method. The Contains check and the Add
        /// below therefore happen together, and Add never meets a key added by a concurrent caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        static ExcludeInfo GetExcludeInfo(String methodFullName)
        {
            ExcludeInfo excludeInfo;
            if (_cacheExcludedHT.Contains(methodFullName))
            {
                excludeInfo = (ExcludeInfo)_cacheExcludedHT[methodFullName];

                // return from cache
                return excludeInfo;
            }

            excludeInfo = new ExcludeInfo();

            // not in cache
            if (IsTotalyExcluded(methodFullName) == 1)
            {
                // exclude totaly
                // save in cache
                excludeInfo._isTotallyExclude = true;

            }
            else if (_stackIncludeFilterEnabled)
            {
                // semicolon separated list of filters
                // null if no filters
                String filterList = GetStackIncludeFilter(methodFullName);
                if (filterList != null)
                {
                    // Split always returns at least one element, so any non-null list sets
                    // _isStackInclude. For example, "A;B" gives the filters "A" and "B".
                    excludeInfo._stackIncludeFilters = filterList.Split(';');
                    
                    if (excludeInfo._stackIncludeFilters.Length > 0)
                    {
                        excludeInfo._isStackInclude = true;
                    }
                }
            }

            // Methods with neither flag are cached too, so a name that needs no filtering is still
            // asked about only once.
            _cacheExcludedHT.Add(methodFullName, excludeInfo);

            return excludeInfo;
        }
	}
}
