/* Stand-in for the recorder host's AlreVioLogHelper.dll: log files in the script folder.
   A message is appended when it is sent, if its level is LOG_LEVEL_NONE or is enabled by the
   LOG_HELPER_LEVELS setting (a mask of levels, 0x0F by default: all but debug). */
#include <pthread.h>
#include "script_folder.h"

#define MAX_LOGS 64
#define MODE_PRINT_LEVEL_PREFIX 0x08
#define MODE_PRINT_THREAD_ID 0x10

static char *log_names[MAX_LOGS];
static int log_modes[MAX_LOGS];
static int log_count = 0;

int IsEnabledLogHelper(int level)
{
	const char *setting = getenv("LOG_HELPER_LEVELS");
	long mask = setting != NULL ? strtol(setting, NULL, 0) : 0x0F;
	return (level & mask) == level;
}

int InitNewLogFile(const char *name, int mode)
{
	if (log_count == MAX_LOGS || !append_to_script_file(name, NULL, 0))
		return -1;
	log_names[log_count] = strdup(name);
	log_modes[log_count] = mode;
	return ++log_count;
}

static const char *level_name(int level)
{
	switch (level)
	{
	case 0x00: return "NONE";
	case 0x01: return "CRITICAL";
	case 0x04: return "ERROR";
	case 0x05: return "HIGH_LEVEL_INFO";
	case 0x08: return "WARNING";
	case 0x0C: return "INFO";
	case 0x10: return "DEBUG";
	default: return "LEVEL";
	}
}

void SendLogMessage(int handle, int level, const char *message)
{
	char prefix[64] = "";
	const char *parts[] = { prefix, message };
	if (handle < 1 || handle > log_count || log_names[handle - 1] == NULL)
		return;
	if (level != 0 && !IsEnabledLogHelper(level))
		return;
	if (log_modes[handle - 1] & MODE_PRINT_LEVEL_PREFIX)
		snprintf(prefix, sizeof prefix, "[%s] ", level_name(level));
	if (log_modes[handle - 1] & MODE_PRINT_THREAD_ID)
		snprintf(prefix + strlen(prefix), sizeof prefix - strlen(prefix), "[%lu] ", (unsigned long)pthread_self());
	append_to_script_file(log_names[handle - 1], parts, 2);
}

void FlushLogFile(int handle)
{
	/* each message reaches its file when it is sent */
}

void CloseLogFile(int handle)
{
	if (handle >= 1 && handle <= log_count)
	{
		free(log_names[handle - 1]);
		log_names[handle - 1] = NULL;
	}
}
