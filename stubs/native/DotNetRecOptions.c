/* Stand-in for the recorder host's DotNetRecOptions.dll: a recording option's value is the
   environment variable of that name. */
#include <stdlib.h>
#include <string.h>

int GetRecOption(const char *name, char *buffer, int size)
{
	const char *value = getenv(name);
	if (value == NULL || size <= 0)
		return 0;
	strncpy(buffer, value, size - 1);
	buffer[size - 1] = '\0';
	return 1;
}
