/* Stand-in for the recorder host's AlreVioFilterHelper.dll: recording filters from settings.
   REC_EXCLUDE: semicolon list of methods (Namespace.Type::Method) that are not recorded.
   REC_STACK_INCLUDE: entries separated by '|', each Namespace.Type::Method=fragment;fragment,
   a method recorded only when the stack holds one of its fragments. */
#include <stdlib.h>
#include <string.h>

int IsTotalyExcluded(const char *methodFullName)
{
	const char *list = getenv("REC_EXCLUDE");
	size_t len = strlen(methodFullName);
	const char *p;
	if (list == NULL || len == 0)
		return 0;
	for (p = list; (p = strstr(p, methodFullName)) != NULL; p += len)
	{
		if ((p == list || p[-1] == ';') && (p[len] == ';' || p[len] == '\0'))
			return 1;
	}
	return 0;
}

int IsStackIncludeFilterEnabled(void)
{
	const char *setting = getenv("REC_STACK_INCLUDE");
	return setting != NULL && setting[0] != '\0';
}

char *GetStackIncludeFilter(const char *methodFullName)
{
	const char *setting = getenv("REC_STACK_INCLUDE");
	size_t len = strlen(methodFullName);
	const char *p;
	if (setting == NULL || len == 0)
		return NULL;
	for (p = setting; (p = strstr(p, methodFullName)) != NULL; p += len)
	{
		if ((p == setting || p[-1] == '|') && p[len] == '=')
		{
			const char *start = p + len + 1;
			size_t n = strcspn(start, "|");
			char *filters = malloc(n + 1);
			memcpy(filters, start, n);
			filters[n] = '\0';
			return filters;
		}
	}
	return NULL;
}
