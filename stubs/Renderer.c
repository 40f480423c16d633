/*
 * Stand-in for the native renderer that Imports.cs calls (Galvavio.UltrascaleM.dll,
 * Galvavio.Ultrascale.WinCtrlM.dll and User32.dll, mapped here by
 * Galvavio.Ultrascale.Desktop.dll.config). It lays out nothing: render writes one header line
 * naming what it was asked, then the input bytes unchanged. It judges no licence key.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

/* A COM IStream as Mono hands over a .NET stream: IUnknown, then Read and Write. */
typedef struct IStream IStream;
struct IStream
{
	struct
	{
		int (*QueryInterface)(IStream *self, const void *iid, void **object);
		uint32_t (*AddRef)(IStream *self);
		uint32_t (*Release)(IStream *self);
		int (*Read)(IStream *self, void *buffer, uint32_t size, uint32_t *read);
		int (*Write)(IStream *self, const void *buffer, uint32_t size, uint32_t *written);
	} *vtbl;
};

/* Galvavio.Ultrascale.InprocRenderingParams, field for field. */
typedef struct
{
	int inputFormat;
	int outputFormat;
	const wchar16 *baseUrl;
	const wchar16 *licenseKey;
	int pdfFlags;
	int pdfPermissionFlags;
	int encryptionStrength;
	const wchar16 *pdfUserPassword;
	const wchar16 *pdfOwnerPassword;
	const wchar16 *printerName;
	const wchar16 *mergeContextID;
	int isLastDocumentInMergeContext;
	int preloadDocument;
	int imageErrorsHandlingMode;
} InprocRenderingParams;

static size_t wlen(const wchar16 *s)
{
	size_t n = 0;
	while (s && s[n])
		n++;
	return n;
}

/* A BSTR as Mono frees it: a malloc'd block whose first 4 bytes hold the length in bytes. */
static wchar16 *bstr(const wchar16 *s, size_t n)
{
	char *block = malloc(4 + n * 2 + 2);
	wchar16 *str = (wchar16 *)(block + 4);
	*(uint32_t *)block = (uint32_t)(n * 2);
	memcpy(str, s, n * 2);
	str[n] = 0;
	return str;
}

static wchar16 *bstr_ascii(const char *s)
{
	size_t n = strlen(s), i;
	wchar16 *w = malloc((n + 1) * 2), *result;
	for (i = 0; i < n; i++)
		w[i] = (unsigned char)s[i];
	result = bstr(w, n);
	free(w);
	return result;
}

/* UTF-16 to a malloc'd UTF-8 string; NULL gives "". */
static char *utf8(const wchar16 *s)
{
	size_t n = wlen(s), i, o = 0;
	char *out = malloc(n * 3 + 1);
	for (i = 0; i < n; i++)
	{
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80)
			out[o++] = (char)c;
		else if (c < 0x800)
		{
			out[o++] = (char)(0xC0 | (c >> 6));
			out[o++] = (char)(0x80 | (c & 0x3F));
		}
		else if (c < 0x10000)
		{
			out[o++] = (char)(0xE0 | (c >> 12));
			out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			out[o++] = (char)(0x80 | (c & 0x3F));
		}
		else
		{
			out[o++] = (char)(0xF0 | (c >> 18));
			out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
			out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			out[o++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[o] = 0;
	return out;
}

static const char HEADER[] =
	"RENDER input=%d output=%d pdfFlags=%d permissions=%d encryption=%d imageErrors=%d preload=%d merge=%s last=%d baseUrl=%s\n";

/* Returns 1 on success; 0 with errMsg set on failure. */
int render(IStream *input, IStream *output, const InprocRenderingParams *p, wchar16 **errMsg)
{
	size_t length = 0, capacity = 65536;
	char *data = malloc(capacity), *baseUrl, *mergeId, *header;
	uint32_t n;
	int headerLength;

	*errMsg = NULL;
	for (;;)
	{
		if (capacity - length < 65536)
			data = realloc(data, capacity *= 2);
		n = 0;
		if (input->vtbl->Read(input, data + length, 65536, &n) != 0 || n == 0)
			break;
		length += n;
	}
	if (p->outputFormat == 0)
	{
		free(data);
		*errMsg = bstr_ascii("No output format was given.");
		return 0;
	}

	baseUrl = utf8(p->baseUrl);
	mergeId = utf8(p->mergeContextID);
	headerLength = snprintf(NULL, 0,
		HEADER,
		p->inputFormat, p->outputFormat, p->pdfFlags, p->pdfPermissionFlags, p->encryptionStrength,
		p->imageErrorsHandlingMode, p->preloadDocument, mergeId, p->isLastDocumentInMergeContext, baseUrl);
	header = malloc(headerLength + 1);
	snprintf(header, headerLength + 1,
		HEADER,
		p->inputFormat, p->outputFormat, p->pdfFlags, p->pdfPermissionFlags, p->encryptionStrength,
		p->imageErrorsHandlingMode, p->preloadDocument, mergeId, p->isLastDocumentInMergeContext, baseUrl);

	if (wlen(p->printerName) > 0)
	{
		/* The printer's stand-in: a file named after the printer, in the working folder. */
		char *printer = utf8(p->printerName);
		char *fileName = malloc(strlen(printer) + 5);
		FILE *f;
		sprintf(fileName, "%s.prn", printer);
		f = fopen(fileName, *mergeId ? "ab" : "wb");
		if (f)
		{
			fwrite(header, 1, headerLength, f);
			fwrite(data, 1, length, f);
			fclose(f);
		}
		else
			*errMsg = bstr_ascii("Cannot open the printer.");
		free(fileName);
		free(printer);
	}
	else
	{
		output->vtbl->Write(output, header, headerLength, &n);
		output->vtbl->Write(output, data, (uint32_t)length, &n);
	}

	free(header);
	free(mergeId);
	free(baseUrl);
	free(data);
	return *errMsg ? 0 : 1;
}
