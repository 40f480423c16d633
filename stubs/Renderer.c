/*
 * Stand-in for the native renderer that Imports.cs calls (Galvavio.UltrascaleM.dll,
 * Galvavio.Ultrascale.WinCtrlM.dll and User32.dll, mapped here by
 * Galvavio.Ultrascale.Desktop.dll.config). It lays out nothing: render writes one header line
 * naming what it was asked, then the input bytes unchanged. The viewer and editor are a plain
 * record per control (document text, size, options, toolbar); no window is drawn. It judges no
 * licence key.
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
		if (input->vtbl->Read(input, data + length, 65536, &n) != 0)
			break;
		length += n;
		/* As IStream has it, fewer bytes than asked means the end of the stream. */
		if (n < 65536)
			break;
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

/* UTF-8 (a BOM skipped) to a malloc'd UTF-16 string. */
static wchar16 *utf16(const unsigned char *s, size_t n, size_t *length)
{
	wchar16 *out = malloc((n + 1) * 2);
	size_t i = 0, o = 0;
	if (n >= 3 && s[0] == 0xEF && s[1] == 0xBB && s[2] == 0xBF)
		i = 3;
	while (i < n)
	{
		uint32_t c = s[i++];
		int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (extra)
			c &= 0x3F >> extra;
		while (extra-- > 0 && i < n)
			c = (c << 6) | (s[i++] & 0x3F);
		if (c >= 0x10000)
		{
			c -= 0x10000;
			out[o++] = (wchar16)(0xD800 + (c >> 10));
			out[o++] = (wchar16)(0xDC00 + (c & 0x3FF));
		}
		else
			out[o++] = (wchar16)c;
	}
	out[o] = 0;
	*length = o;
	return out;
}

#define TOOLBAR_BUTTONS 16

/* What a viewer or editor holds. */
typedef struct
{
	int kind; /* 0 viewer, 1 XSL-FO editor, 2 form template editor */
	int width, height, options, idles;
	wchar16 *document;
	size_t length;
	int buttons;
	int enabled[TOOLBAR_BUTTONS], hidden[TOOLBAR_BUTTONS];
	int fontTypeEnabled, fontTypeHidden, fontSizeEnabled, fontSizeHidden;
} Control;

static wchar16 *autotext;
static size_t autotextLength;
static void *focus;

static Control *create(int kind, int options, wchar16 **errMsg)
{
	Control *c = calloc(1, sizeof(Control));
	int i;
	c->kind = kind;
	c->options = options;
	c->buttons = TOOLBAR_BUTTONS;
	for (i = 0; i < TOOLBAR_BUTTONS; i++)
		c->enabled[i] = 1;
	c->fontTypeEnabled = c->fontSizeEnabled = 1;
	*errMsg = NULL;
	return c;
}

void *XFCreateViewerCtrl(void *parent, const wchar16 *licenseKey, const wchar16 *language, int options, wchar16 **errMsg)
{
	return create(0, options, errMsg);
}

void *XFCreateFOEditorCtrl(void *parent, const wchar16 *licenseKey, const wchar16 *language, int options, wchar16 **errMsg)
{
	return create(1, options, errMsg);
}

void *XFCreateXFDEditorCtrl(void *parent, const wchar16 *licenseKey, const wchar16 *language, int options, wchar16 **errMsg)
{
	return create(2, options, errMsg);
}

void XFResizeCtrl(Control *c, int width, int height)
{
	c->width = width;
	c->height = height;
}

static void setDocument(Control *c, wchar16 *text, size_t length, int options)
{
	free(c->document);
	c->document = text;
	c->length = length;
	c->options = options;
}

/* Returns the control, or NULL with errMsg set when the file cannot be read. */
void *XFLoadFile(Control *c, const wchar16 *fileName, int options, wchar16 **errMsg)
{
	char *name = utf8(fileName);
	FILE *f = fopen(name, "rb");
	unsigned char *data;
	wchar16 *text;
	size_t n, length;

	free(name);
	*errMsg = NULL;
	if (!f)
	{
		*errMsg = bstr_ascii("The file cannot be read.");
		return NULL;
	}
	fseek(f, 0, SEEK_END);
	n = (size_t)ftell(f);
	fseek(f, 0, SEEK_SET);
	data = malloc(n + 1);
	n = fread(data, 1, n, f);
	fclose(f);
	text = utf16(data, n, &length);
	setDocument(c, text, length, options);
	free(data);
	return c;
}

void *XFLoadBuffer(Control *c, const wchar16 *xml, const wchar16 *baseUrl, int options, wchar16 **errMsg)
{
	size_t n = wlen(xml);
	wchar16 *copy = malloc((n + 1) * 2);
	memcpy(copy, xml, n * 2);
	copy[n] = 0;
	setDocument(c, copy, n, options);
	*errMsg = NULL;
	return c;
}

/* Without a control there is no document: the buffer is empty. */
void XFSaveToBuffer(Control *c, wchar16 **buffer)
{
	*buffer = c && c->document ? bstr(c->document, c->length) : bstr_ascii("");
}

/* Puts the fragment before the closing tag of the document's root element. */
void XFInsertXml(Control *c, const wchar16 *xml, wchar16 **errMsg)
{
	size_t n = wlen(xml), at = c->length;
	wchar16 *text;

	*errMsg = NULL;
	while (at > 0 && !(c->document[at - 1] == '<' && c->document[at] == '/'))
		at--;
	if (at == 0)
	{
		*errMsg = bstr_ascii("The document has no closing tag to insert before.");
		return;
	}
	at--;
	text = malloc((c->length + n + 1) * 2);
	memcpy(text, c->document, at * 2);
	memcpy(text + at, xml, n * 2);
	memcpy(text + at + n, c->document + at, (c->length - at + 1) * 2);
	setDocument(c, text, c->length + n, c->options);
}

void XFOnIdle(Control *c)
{
	c->idles++;
}

static int button(Control *c, int index, wchar16 **errMsg)
{
	*errMsg = NULL;
	if (index >= 0 && index < c->buttons)
		return 1;
	*errMsg = bstr_ascii("The toolbar has no button at this index.");
	return 0;
}

int CtrlToolbarDeleteButton(Control *c, int index, wchar16 **errMsg)
{
	if (!button(c, index, errMsg))
		return 0;
	c->buttons--;
	memmove(c->enabled + index, c->enabled + index + 1, (c->buttons - index) * sizeof(int));
	memmove(c->hidden + index, c->hidden + index + 1, (c->buttons - index) * sizeof(int));
	return 1;
}

int CtrlToolbarEnableButton(Control *c, int index, int enable, wchar16 **errMsg)
{
	if (!button(c, index, errMsg))
		return 0;
	c->enabled[index] = enable;
	return 1;
}

int CtrlToolbarHideButton(Control *c, int index, int hide, wchar16 **errMsg)
{
	if (!button(c, index, errMsg))
		return 0;
	c->hidden[index] = hide;
	return 1;
}

int CtrlToolbarEnableFontType(Control *c, int enable, wchar16 **errMsg)
{
	*errMsg = NULL;
	c->fontTypeEnabled = enable;
	return 1;
}

int CtrlToolbarHideFontType(Control *c, int hide, wchar16 **errMsg)
{
	*errMsg = NULL;
	c->fontTypeHidden = hide;
	return 1;
}

int CtrlToolbarEnableFontSize(Control *c, int enable, wchar16 **errMsg)
{
	*errMsg = NULL;
	c->fontSizeEnabled = enable;
	return 1;
}

int CtrlToolbarHideFontSize(Control *c, int hide, wchar16 **errMsg)
{
	*errMsg = NULL;
	c->fontSizeHidden = hide;
	return 1;
}

/* The autotext entries belong to no control: one list for the process. */
void XFSetAutotextEntries(const wchar16 *entries)
{
	size_t n = wlen(entries);
	free(autotext);
	autotext = malloc((n + 1) * 2);
	memcpy(autotext, entries, n * 2);
	autotextLength = n;
}

void XFGetAutotextEntries(wchar16 **entries)
{
	*entries = autotext ? bstr(autotext, autotextLength) : bstr_ascii("");
}

/* User32's SetFocus: returns the window that had the focus before. */
void *SetFocus(void *window)
{
	void *previous = focus;
	focus = window;
	return previous;
}
