/*
 * Stand-in for the native passive licensing library PassiveFilechck, built with gcc by the build.
 * It always refuses: every call that would validate the library, grant or import a licence, or
 * report a feature, a field or free processes returns its documented failure code. Calls that only
 * report (error text, version, computer id, the folder named in the XML given at PSLLibOpen) do
 * that work. The returned strings are allocated with malloc; the .NET marshaller frees them.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define PSL_SUCCESS 0
#define PSL_UNINIT_ERROR 2016
#define PSL_INVALID_PARAMS 3000
#define PSL_LICENSE_ERROR 3011
#define PSL_FEATURE_UNAVAIL 3014
#define PSL_NO_UNACTIVATED_LICENSE_EXISTS 3020
#define PSL_NO_USABLE_LICENSE_CONTAINER 3037
#define PSL_GET_STATUS_ERROR 3084
#define PSL_NO_CONTAINER_YET 3322

static int opened;
static char work_dir[4096];

static const struct { int code; const char *text; } messages[] = {
	{ PSL_SUCCESS, "Success." },
	{ PSL_UNINIT_ERROR, "The library is not initialized, or a previous PSLLibOpen does not match this call." },
	{ PSL_INVALID_PARAMS, "There was an error with the input parameters." },
	{ 3003, "There was an error with memory allocation." },
	{ 3005, "There was an error with opening or reading a file." },
	{ PSL_LICENSE_ERROR, "No valid license was found." },
	{ 3012, "License has expired." },
	{ 3013, "The maximum number of users are being used." },
	{ PSL_FEATURE_UNAVAIL, "The selected feature is unavailable." },
	{ 3015, "The product is not available for use." },
	{ PSL_NO_UNACTIVATED_LICENSE_EXISTS, "There is no license activation code available." },
	{ 3032, "The license was already moved to another machine." },
	{ 3036, "There is no license container." },
	{ PSL_NO_USABLE_LICENSE_CONTAINER, "The license container does not contain usable licenses." },
	{ 3055, "Invalid on this server or ID on client." },
	{ 3057, "There is no entry for a license." },
	{ PSL_GET_STATUS_ERROR, "There was an error getting the license status." },
	{ PSL_NO_CONTAINER_YET, "A license container has not been defined yet." },
};

static char *copy(const char *text)
{
	char *result = malloc(strlen(text) + 1);
	strcpy(result, text);
	return result;
}

/* Copies the text of <tag>…</tag> from xml into out; the five XML entities are read back. */
static int read_element(const char *xml, const char *tag, char *out, size_t size)
{
	char open[256], close[256];
	snprintf(open, sizeof open, "<%s>", tag);
	snprintf(close, sizeof close, "</%s>", tag);
	const char *start = strstr(xml, open), *end;
	if (!start || !(end = strstr(start += strlen(open), close)))
		return 0;
	size_t n = 0;
	while (start < end && n + 1 < size) {
		static const char *entities[][2] = { { "&lt;", "<" }, { "&gt;", ">" }, { "&amp;", "&" }, { "&quot;", "\"" }, { "&apos;", "'" } };
		size_t i, k = sizeof entities / sizeof entities[0];
		for (i = 0; i < k && strncmp(start, entities[i][0], strlen(entities[i][0])); i++)
			;
		out[n++] = i < k ? entities[i][1][0] : *start;
		start += i < k ? strlen(entities[i][0]) : 1;
	}
	out[n] = 0;
	return 1;
}

int PSLLibOpen(const char *xml)
{
	if (!xml || !strstr(xml, "<PSLXMLParams>"))
		return PSL_INVALID_PARAMS;
	work_dir[0] = 0;
	read_element(xml, "WorkDir", work_dir, sizeof work_dir);
	opened = 1;
	return PSL_SUCCESS;
}

int PSLLibClose(void)
{
	opened = 0;
	return PSL_SUCCESS;
}

int PSLGetErrorMsg(int code, char **message)
{
	for (size_t i = 0; i < sizeof messages / sizeof messages[0]; i++) {
		if (messages[i].code == code) {
			*message = copy(messages[i].text);
			return PSL_SUCCESS;
		}
	}
	*message = copy("Unknown error.");
	return PSL_INVALID_PARAMS;
}

int PSLGetFilepath(const char *extension, char **path)
{
	*path = NULL;
	if (!opened)
		return PSL_UNINIT_ERROR;
	if (!extension || !*extension || !strcmp(extension, "lic"))
		return PSL_INVALID_PARAMS;
	*path = copy(work_dir);
	return PSL_SUCCESS;
}

int PSLValidateLibrary(int customer_id, int product_id)
{
	return opened ? PSL_LICENSE_ERROR : PSL_UNINIT_ERROR;
}

int PSLGetVersion(char **version)
{
	*version = copy("0.1 stand-in");
	return PSL_SUCCESS;
}

int PSLGetComputerID(char **computer_id)
{
	char id[128] = "";
	FILE *file = fopen("/etc/machine-id", "r");
	if (!file || !fgets(id, sizeof id, file))
		gethostname(id, sizeof id);
	if (file)
		fclose(file);
	id[strcspn(id, "\r\n")] = 0;
	*computer_id = copy(id);
	return PSL_SUCCESS;
}

int PSLGetLicenseStatus(int *status)
{
	*status = 0;
	return opened ? PSL_NO_USABLE_LICENSE_CONTAINER : PSL_GET_STATUS_ERROR;
}

int PSLGetLicenseCode(char **code)
{
	*code = NULL;
	return opened ? PSL_NO_UNACTIVATED_LICENSE_EXISTS : PSL_GET_STATUS_ERROR;
}

int PSLImportLicense(const char *code, int *status, const char *container)
{
	*status = 0;
	if (!code || !*code)
		return PSL_INVALID_PARAMS;
	return PSL_NO_CONTAINER_YET;
}

int PSLGetFeatureStatus(const char *feature, int *status)
{
	*status = 0;
	return PSL_FEATURE_UNAVAIL;
}

int PSLGetUDFValue(const char *name, char **value)
{
	*value = NULL;
	return PSL_LICENSE_ERROR;
}

int PSLGetNumbAvailProc(int *maximum, int *available)
{
	*maximum = *available = 0;
	return PSL_LICENSE_ERROR;
}

int PSLFree(void *memory)
{
	free(memory);
	return PSL_SUCCESS;
}
