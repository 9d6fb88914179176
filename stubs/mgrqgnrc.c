/*
 * Stand-in for the native requester library mgrqgnrc, which can't be had here. It does the
 * requester's own part: it keeps each built request with its arguments and variables, and
 * executes it by answering a message ID, or the reason code of what is missing. The broker and
 * the engine that would run the program are not rebuilt: each executed request is written as
 * one line to standard error, with what would have been sent.
 * Only the functions that Request calls are here. The build compiles it with gcc into
 * mgrqgnrc.dll.so, which the runtime finds for the DllImport of "mgrqgnrc.dll".
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <pthread.h>

/* the reason codes Request names */
#define REQUESTER_NOT_INITIALIZED	-99999
#define RQGNRC_ERR_APPNAME_REQUIRED	-113
#define RQGNRC_ERR_PRGNAME_REQUIRED	-114

/* EArgType */
enum { tWhatever, tAlpha, tUnicode, tInt32, tInt64, tDouble, tBoolean, tDate, tTime, tBLOB };
static const char *typeNames[] = { "tWhatever", "tAlpha", "tUnicode", "tInt32", "tInt64", "tDouble", "tBoolean", "tDate", "tTime", "tBLOB" };

/* Argument, as Request marshals it */
typedef struct {
	const char		*alphaValue;
	const uint16_t	*unicodeValue;
	int64_t			int64Value;
	int32_t			int32Value;
	double			doubleValue;
	int32_t			booleanValue;
	int64_t			dateValue;
	int32_t			timeValue;
	const unsigned char *byteArrayPtr;
	int32_t			nLength;
	int32_t			valueType;
} Argument;

typedef struct {
	char	*appName;
	char	*prgName;
	int		flags;
	char	*items;		/* the arguments and variables, as the log line shows them */
	int		executions;
} Request;

/* handle n is requests[n - 1]; an ended request leaves NULL, so no handle is given twice.
   The finalizer thread may end requests while another thread builds one. */
static Request **requests;
static int nRequests;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int addRequest(char *appName, char *prgName, int flags)
{
	Request *req = calloc(1, sizeof(Request));
	req->appName = appName;
	req->prgName = prgName;
	req->flags = flags;
	req->items = strdup("");
	pthread_mutex_lock(&lock);
	requests = realloc(requests, (nRequests + 1) * sizeof(Request *));
	requests[nRequests++] = req;
	int hReq = nRequests;
	pthread_mutex_unlock(&lock);
	return hReq;
}

static Request *findRequest(int hReq)
{
	pthread_mutex_lock(&lock);
	Request *req = hReq > 0 && hReq <= nRequests ? requests[hReq - 1] : NULL;
	pthread_mutex_unlock(&lock);
	return req;
}

int dotNetExp_MGReqBuildServiceRequest(signed char mdlwrCode, double ctxId, int nSessionCnt,
	const char *sAppname, const char *sPrgname, signed char sbPriority, int flags,
	const char *sUsername, const char *sPassword, const char *sResultFileName,
	int nBrokerTimeout, int nRequesterTimeout, const char *sClientHost)
{
	return addRequest(strdup(sAppname ? sAppname : ""), strdup(sPrgname ? sPrgname : ""), flags);
}

/* the value of the item NAME= that begins with one of the start delimiters and ends at one of
   the end delimiters or at the end of the string */
static char *item(const char *s, const char *name, const char *sDelimitStart, const char *sDelimitEnd)
{
	size_t len = strlen(name);
	for (const char *p = s; *p; p++)
		if (strchr(sDelimitStart, *p) && strncasecmp(p + 1, name, len) == 0)
			return strndup(p + 1 + len, strcspn(p + 1 + len, sDelimitEnd));
	return strdup("");
}

int dotNetExp_MGReqBuildRequestFromString(const char *sRequestString, const char *sDelimitStart, const char *sDelimitEnd)
{
	return addRequest(item(sRequestString, "APPNAME=", sDelimitStart, sDelimitEnd),
		item(sRequestString, "PRGNAME=", sDelimitStart, sDelimitEnd), 0);
}

/* adds " [type,length] value" (for a variable " NAME=[type,length] value") to the request;
   0 when the request is unknown or the value has no known type */
static int addItem(int hReq, const char *varName, const Argument *arg)
{
	Request *req = findRequest(hReq);
	if (req == NULL || arg->valueType <= tWhatever || arg->valueType > tBLOB)
		return 0;

	char *items;
	size_t size;
	FILE *f = open_memstream(&items, &size);
	fprintf(f, "%s %s%s[%s,%d] ", req->items, varName ? varName : "", varName ? "=" : "", typeNames[arg->valueType], arg->nLength);
	switch (arg->valueType) {
	case tAlpha:	fprintf(f, "\"%s\"", arg->alphaValue); break;
	case tUnicode:	/* UTF-16 written as UTF-8 */
		fputc('"', f);
		for (const uint16_t *u = arg->unicodeValue; *u; u++) {
			uint32_t c = *u;
			if (c >= 0xD800 && c < 0xDC00 && u[1] >= 0xDC00 && u[1] < 0xE000)
				c = 0x10000 + ((c - 0xD800) << 10) + (*++u - 0xDC00);
			if (c < 0x80) fputc(c, f);
			else if (c < 0x800) fprintf(f, "%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
			else if (c < 0x10000) fprintf(f, "%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
			else fprintf(f, "%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 0x3F), 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
		}
		fputc('"', f);
		break;
	case tInt32:	fprintf(f, "%d", arg->int32Value); break;
	case tInt64:	fprintf(f, "%lld", (long long)arg->int64Value); break;
	case tDouble:	fprintf(f, "%g", arg->doubleValue); break;
	case tBoolean:	fprintf(f, "%d", arg->booleanValue); break;
	case tDate:		fprintf(f, "%lld", (long long)arg->dateValue); break;
	case tTime:		fprintf(f, "%d", arg->timeValue); break;
	case tBLOB:
		for (int i = 0; i < arg->nLength; i++)
			fprintf(f, "%02x", arg->byteArrayPtr[i]);
		break;
	}
	fclose(f);
	free(req->items);
	req->items = items;
	return 1;
}

int dotNetExp_MGReqAddArg(int hReq, const Argument *pArgItem)
{
	return addItem(hReq, NULL, pArgItem);
}

int dotNetExp_MGReqAddVar(int hReq, const char *varName, const Argument *argItem)
{
	return addItem(hReq, varName, argItem);
}

void dotNetExp_MGReqExecuteRequest(int hReq, const char *sMsgSrvr, const char *sUsername, const char *sPassword,
	const char *sAltMsgSrvr, const char *sAltUsername, const char *sAltPassword,
	int *nRC, int *nReasonCode, double *ctxId, int *nSessionCnt, char **ipMsgID,
	unsigned *unResultsCnt, int *nRuntimeRetCode, int *nDbmsRetCode, char **sDbmsText)
{
	Request *req = findRequest(hReq);
	*ctxId = -1;
	*nSessionCnt = 0;
	*unResultsCnt = 0;
	*nRuntimeRetCode = 0;
	*nDbmsRetCode = 0;
	*sDbmsText = NULL;
	*nReasonCode = req == NULL ? REQUESTER_NOT_INITIALIZED
		: *req->appName == '\0' ? RQGNRC_ERR_APPNAME_REQUIRED
		: *req->prgName == '\0' ? RQGNRC_ERR_PRGNAME_REQUIRED : 0;
	*nRC = *nReasonCode == 0 ? 0 : -1;
	if (*nRC != 0)
		return;

	/* the message ID is the handle and the number of this execution; Request's buffer holds 50 bytes */
	snprintf(*ipMsgID, 50, "%d.%d", hReq, ++req->executions);
	fprintf(stderr, "mgrqgnrc stand-in: message %s: application \"%s\", program \"%s\", flags 0x%x, sent:%s\n",
		*ipMsgID, req->appName, req->prgName, req->flags, req->items);
}

void dotNetExp_MGReqEndRequest(int hReq)
{
	Request *req = findRequest(hReq);
	if (req == NULL)
		return;
	pthread_mutex_lock(&lock);
	requests[hReq - 1] = NULL;
	pthread_mutex_unlock(&lock);
	free(req->appName);
	free(req->prgName);
	free(req->items);
	free(req);
}

void dotNetExp_MGReqGetErrorText(int nReasonCode, int bDetailed, char **sErrorTextPtr, unsigned unMaxLen)
{
	const char *text = nReasonCode == REQUESTER_NOT_INITIALIZED ? "The requester was not initialized for this request"
		: nReasonCode == RQGNRC_ERR_APPNAME_REQUIRED ? "An application name is required"
		: nReasonCode == RQGNRC_ERR_PRGNAME_REQUIRED ? "A program name is required"
		: "Unknown reason";
	snprintf(*sErrorTextPtr, unMaxLen, "%s", text);
}
