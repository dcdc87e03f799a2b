/* kernel32 stand-in: the two Win32 profile calls that Evvanix.Common.EcIni makes, doing the
   INI file work on Linux. Built as libkernel32.so beside the assemblies, where Mono finds it. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
	char *e;
	while (*s == ' ' || *s == '\t')
		s++;
	e = s + strlen(s);
	while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r'))
		*--e = '\0';
	return s;
}

/* Reads the whole file; NULL when it can't be read. */
static char *read_all(const char *file)
{
	FILE *f = fopen(file, "rb");
	long n;
	char *text;
	if (!f)
		return NULL;
	fseek(f, 0, SEEK_END);
	n = ftell(f);
	fseek(f, 0, SEEK_SET);
	text = calloc(n + 1, 1);
	if (text && fread(text, 1, n, f) != (size_t)n)
		text[0] = '\0';
	fclose(f);
	return text;
}

/* Splits off the next line in place; *name is the section name on a header line, else the key
   on a key=value line (with *value set), else NULL. */
static char *next_line(char **cursor, char **name, char **value)
{
	char *line = *cursor, *nl, *s, *eq;
	if (!*line)
		return NULL;
	nl = strchr(line, '\n');
	if (!nl)
		nl = line + strlen(line);
	*cursor = *nl ? nl + 1 : nl;
	*nl = '\0';
	if (nl > line && nl[-1] == '\r')
		nl[-1] = '\0';
	*name = *value = NULL;
	s = line;
	while (*s == ' ' || *s == '\t')
		s++;
	if (*s == '[' && strchr(s, ']'))
	{
		*name = strdup(s + 1);
		*strchr(*name, ']') = '\0';
		return line;
	}
	eq = strchr(s, '=');
	if (eq && *s != ';')
	{
		*name = strndup(s, eq - s);
		*value = strdup(eq + 1);
	}
	return line;
}

static void put(FILE *out, const char *a, const char *b, const char *c)
{
	fprintf(out, "%s%s%s\r\n", a, b, c);
}

int WritePrivateProfileStringA(const char *section, const char *key, const char *value, const char *file)
{
	char *text, *cursor, *line, *name, *val, *tmp;
	int in_sec = 0, found = 0, done = 0, ok;
	FILE *out;
	if (!section || !file)
		return 0;
	text = read_all(file);
	if (!text)
		text = calloc(1, 1);
	tmp = malloc(strlen(file) + 5);
	sprintf(tmp, "%s.new", file);
	out = fopen(tmp, "wb");
	if (!out)
	{
		free(text);
		free(tmp);
		return 0;
	}
	cursor = text;
	while ((line = next_line(&cursor, &name, &val)) != NULL)
	{
		int drop = 0;
		if (name && !val)
		{
			if (in_sec && key && value && !done)
			{
				put(out, key, "=", value);
				done = 1;
			}
			in_sec = strcasecmp(trim(name), section) == 0;
			found |= in_sec;
			drop = in_sec && !key;
		}
		else if (in_sec)
		{
			drop = !key || (name && strcasecmp(trim(name), key) == 0);
			if (drop && key && value && !done)
			{
				put(out, key, "=", value);
				done = 1;
			}
		}
		if (!drop)
			put(out, line, "", "");
		free(name);
		free(val);
	}
	if (key && value && !done)
	{
		if (!found)
			put(out, "[", section, "]");
		put(out, key, "=", value);
	}
	ok = fclose(out) == 0 && rename(tmp, file) == 0;
	free(text);
	free(tmp);
	return ok;
}

int GetPrivateProfileStringA(const char *section, const char *key, const char *def, char *buffer, int size, const char *file)
{
	char *text = file ? read_all(file) : NULL, *cursor = text, *name, *val, *found = NULL;
	int in_sec = 0, n = 0;
	while (!found && text && section && key && next_line(&cursor, &name, &val))
	{
		if (name && !val)
			in_sec = strcasecmp(trim(name), section) == 0;
		else if (in_sec && name && strcasecmp(trim(name), key) == 0)
			found = strdup(trim(val));
		free(name);
		free(val);
	}
	if (size > 0)
	{
		const char *copy = found ? found : (def ? def : "");
		n = (int)strlen(copy);
		if (n > size - 1)
			n = size - 1;
		memcpy(buffer, copy, n);
		buffer[n] = '\0';
	}
	free(found);
	free(text);
	return n;
}
