/*
 * Reads recording options by name from a native options library. It falls back to a caller-given
 * default when the option is not found or the native call throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EvnoVex {
	public class GeneralHelper {

        public const UInt32 REC_OPT_LOG_LEVEL_DEFAULT     = 0x00000001;
        public const UInt32 REC_OPT_ENABLE_CODEGEN_LOG_BIT  = 0x00000020;
        public const UInt32 REC_OPT_ENABLE_TRACER_BIT       = 0x00000040;

		[DllImport("DotNetRecOptions.dll", CharSet=CharSet.Ansi)]
        private static extern int GetRecOption([MarshalAs(UnmanagedType.LPStr)] string pcOption, [MarshalAs(UnmanagedType.LPStr)] StringBuilder valOption, int iValueSize);

		public static string GetRecOption(string option)
		{
			return GetRecOption(option, "");
		}

		public static string GetRecOption(string option, string defaultVal)
		{
			try{
				StringBuilder optionVal = new StringBuilder(256);
		
				// The native call returns 1 when the option is found and copies its value into a
				// 256-character buffer, whose capacity is passed as the size.
				if (GetRecOption(option, optionVal, optionVal.Capacity) == 1){
					return optionVal.ToString();
				}
			}catch(Exception){}

			return defaultVal;	
		}
	}
}
