/*
 * Stand-in for the host's native callback library pbdotnet.dll, which can't be had here.
 * It exports TriggerPBEvent as src/DotNetObject/PBEventHandler.cs declares it (cdecl: a uint64
 * native object, three UTF-16 strings, a pointer to the reply). It prints one line naming the
 * native object, the registration ID, the event and its parameter, hands back the reply
 * "event(parameter)" as a UTF-8 string (what Marshal.PtrToStringAuto reads on Linux) and
 * returns 1. The reply stays valid until the next call.
 */
#include <stdint.h>
#include <stdio.h>

static char g_szReply[4096];

/* Converts a UTF-16 string to UTF-8 into psz of nSize bytes; a null string gives "". */
static void ToUtf8(const uint16_t *pwsz, char *psz, size_t nSize)
{
    size_t n = 0;
    while (pwsz != NULL && *pwsz != 0 && n + 4 < nSize)
    {
        uint32_t c = *pwsz++;
        if (c >= 0xD800 && c < 0xDC00 && *pwsz >= 0xDC00 && *pwsz < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*pwsz++ - 0xDC00);
        }
        if (c < 0x80)
        {
            psz[n++] = (char)c;
        }
        else if (c < 0x800)
        {
            psz[n++] = (char)(0xC0 | c >> 6);
            psz[n++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            psz[n++] = (char)(0xE0 | c >> 12);
            psz[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            psz[n++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            psz[n++] = (char)(0xF0 | c >> 18);
            psz[n++] = (char)(0x80 | (c >> 12 & 0x3F));
            psz[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            psz[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    psz[n] = 0;
}

int TriggerPBEvent(uint64_t nNativeObject, const uint16_t *pwszRegisterID, const uint16_t *pwszEventName, const uint16_t *pwszEventParam, char **ppReturn)
{
    char szRegisterID[1024], szEventName[1024], szEventParam[1024];
    ToUtf8(pwszRegisterID, szRegisterID, sizeof szRegisterID);
    ToUtf8(pwszEventName, szEventName, sizeof szEventName);
    ToUtf8(pwszEventParam, szEventParam, sizeof szEventParam);

    printf("pbdotnet stand-in: native object %llu, ID %s, event %s, parameter %s\n",
        (unsigned long long)nNativeObject, szRegisterID, szEventName, pwszEventParam != NULL ? szEventParam : "(null)");
    fflush(stdout);

    snprintf(g_szReply, sizeof g_szReply, "%s(%s)", szEventName, szEventParam);
    *ppReturn = g_szReply;
    return 1;
}
