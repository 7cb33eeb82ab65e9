/* Shared by the stand-ins for the recorder host's native libraries: the folder of the script
   being recorded comes from the REC_SCRIPT_PATH setting (an environment variable). */
#ifndef SCRIPT_FOLDER_H
#define SCRIPT_FOLDER_H
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Returns a malloc'd path: the script folder, ending in a separator, followed by name. */
static char *script_file_path(const char *name)
{
	const char *folder = getenv("REC_SCRIPT_PATH");
	size_t len;
	char *path;
	if (folder == NULL)
		folder = "";
	len = strlen(folder);
	path = malloc(len + strlen(name) + 2);
	strcpy(path, folder);
	if (len > 0 && folder[len - 1] != '/')
		strcat(path, "/");
	strcat(path, name);
	return path;
}

/* Appends text to the named file in the script folder. */
static int append_to_script_file(const char *name, const char *text)
{
	char *path = script_file_path(name);
	FILE *f = fopen(path, "a");
	free(path);
	if (f == NULL)
		return 0;
	fputs(text != NULL ? text : "", f);
	fclose(f);
	return 1;
}
#endif
