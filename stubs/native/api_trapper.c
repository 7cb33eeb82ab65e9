/* Stand-in for the recorder host's api_trapper.dll: hands the recorded script, the recording
   log and the references to files in the script folder (REC_SCRIPT_PATH). */
#include "script_folder.h"

char *GetScriptPath(void)
{
	return script_file_path("");
}

int HookNotifyOnlineEvent(const char *protocol, const char *globals, const char *init,
	const char *callLog, const char *action, const char *retValComments, int startTime, int endTime)
{
	const char *sections[] = { globals, init, callLog, action, retValComments };
	return append_to_script_file("Script.vb", sections, 5);
}

int HookNotifyLogMessageEx(const char *recorder, const char *message)
{
	const char *parts[] = { recorder, ": ", message };
	return append_to_script_file("Recording.log", parts, 3);
}

int HookNotifyReferenceEvent(const char *protocol, const char *path, int level, int isCopyReference)
{
	char line[64];
	const char *parts[] = { path, line };
	snprintf(line, sizeof line, ",%d,%d\n", level, isCopyReference);
	return append_to_script_file("References.txt", parts, 2);
}
