/* Stand-in for the recorder host's general_utils_wrapper.dll: whether a UTF-16 char is
   printable, as the C library counts it in a UTF-8 locale. */
#include <locale.h>
#include <wctype.h>

int is_printable_wchar(unsigned short c)
{
	static locale_t utf8 = (locale_t)0;
	if (utf8 == (locale_t)0)
		utf8 = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0);
	return iswprint_l((wint_t)c, utf8) ? 1 : 0;
}
