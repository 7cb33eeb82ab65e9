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

/* Appends the parts, in order, to the named file in the script folder, in one write. */
static int append_to_script_file(const char *name, const char *const *parts, int count)
{
	char *path = script_file_path(name);
	FILE *f = fopen(path, "a");
	int i;
	free(path);
	if (f == NULL)
		return 0;
	for (i = 0; i < count; i++)
		fputs(parts[i] != NULL ? parts[i] : "", f);
	fclose(f);
	return 1;
}
#endif
