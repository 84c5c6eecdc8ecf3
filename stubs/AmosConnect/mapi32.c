/* Stand-in for AmosConnect's Simple MAPI (MAPI32.DLL) so Jot Synchronizer can run off-Windows.
 * Not the real product: it only keeps a mailbox in a folder ($AMOSCONNECT_MAILBOX) with inbox/ and outbox/.
 * A message is a folder holding small text files subject, from, date ("YYYY/MM/DD HH:MM"), body,
 * to (sent messages), read (marker) and an attachments/ folder. Message id = folder name.
 * Build: gcc -shared -fPIC -O2 -o libmapi32.so mapi32.c */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef uint32_t ULONG;          /* Windows ULONG is 32 bits */
typedef uintptr_t LHANDLE;       /* ULONG_PTR */

typedef struct { ULONG ulReserved, ulRecipClass; char *lpszName, *lpszAddress; ULONG ulEIDSize; void *lpEntryID; } MapiRecipDesc;
typedef struct { ULONG ulReserved, flFlags, nPosition; char *lpszPathName, *lpszFileName; void *lpFileType; } MapiFileDesc;
typedef struct {
    ULONG ulReserved; char *lpszSubject, *lpszNoteText, *lpszMessageType, *lpszDateReceived, *lpszConversationID;
    ULONG flFlags; MapiRecipDesc *lpOriginator; ULONG nRecipCount; MapiRecipDesc *lpRecips; ULONG nFileCount; MapiFileDesc *lpFiles;
} MapiMessage;

enum { SUCCESS_SUCCESS = 0, MAPI_E_FAILURE = 2, MAPI_E_LOGIN_FAILURE = 3, MAPI_E_INSUFFICIENT_MEMORY = 5,
       MAPI_E_ATTACHMENT_NOT_FOUND = 11, MAPI_E_ATTACHMENT_OPEN_FAILURE = 12, MAPI_E_ATTACHMENT_WRITE_FAILURE = 13,
       MAPI_E_NO_MESSAGES = 16, MAPI_E_INVALID_MESSAGE = 17, MAPI_E_INVALID_SESSION = 19, MAPI_E_INVALID_RECIPS = 25 };
#define MAPI_UNREAD        0x1
#define MAPI_ORIG          0
#define MAPI_CC            2
#define MAPI_ENVELOPE_ONLY 0x40
#define MAPI_PEEK          0x80

typedef struct { char root[4096]; } Session;

/* ---------- small file helpers ---------- */
static char *slurp(const char *dir, const char *name)
{
    char p[4600]; snprintf(p, sizeof p, "%s/%s", dir, name);
    FILE *f = fopen(p, "rb"); if (!f) return NULL;
    fseek(f, 0, SEEK_END); long n = ftell(f); rewind(f);
    char *s = malloc(n + 1);
    if (s) { n = (long)fread(s, 1, n, f); s[n] = 0; }
    fclose(f);
    if (s && strcmp(name, "body") != 0) s[strcspn(s, "\r\n")] = 0;   /* one-line files */
    return s;
}

static int spit(const char *dir, const char *name, const char *text)
{
    char p[4600]; snprintf(p, sizeof p, "%s/%s", dir, name);
    FILE *f = fopen(p, "wb"); if (!f) return -1;
    if (text) fputs(text, f);
    return fclose(f);
}

static int copy_file(const char *from, const char *to, int fdto)
{
    FILE *in = fopen(from, "rb"); if (!in) return -1;
    FILE *out = fdto >= 0 ? fdopen(fdto, "wb") : fopen(to, "wb");
    if (!out) { fclose(in); return -2; }
    char buf[65536]; size_t n; int rc = 0;
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) if (fwrite(buf, 1, n, out) != n) { rc = -2; break; }
    fclose(in);
    if (fclose(out) != 0) rc = -2;
    return rc;
}

static void remove_tree(const char *path)
{
    DIR *d = opendir(path);
    if (d) {
        struct dirent *e; char p[4600];
        while ((e = readdir(d))) {
            if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
            snprintf(p, sizeof p, "%s/%s", path, e->d_name);
            remove_tree(p);
        }
        closedir(d);
        rmdir(path);
    } else unlink(path);
}

static int is_dir(const char *p) { struct stat st; return stat(p, &st) == 0 && S_ISDIR(st.st_mode); }
static int visible(const struct dirent *e) { return e->d_name[0] != '.'; }

/* inbox/<id> as a path; fails on ids that are not a plain folder name */
static int message_dir(LHANDLE s, const char *id, char *out, size_t n)
{
    if (!id || !*id || strchr(id, '/') || !strcmp(id, ".") || !strcmp(id, "..")) return MAPI_E_INVALID_MESSAGE;
    snprintf(out, n, "%s/inbox/%s", ((Session *)s)->root, id);
    return is_dir(out) ? SUCCESS_SUCCESS : MAPI_E_INVALID_MESSAGE;
}

/* ---------- Simple MAPI ---------- */
ULONG MAPILogon(LHANDLE ulUIParam, char *lpszProfileName, char *lpszPassword, ULONG flFlags, ULONG ulReserved, LHANDLE *lplhSession)
{
    const char *root = getenv("AMOSCONNECT_MAILBOX");
    char p[4200];
    if (!lplhSession) return MAPI_E_FAILURE;
    *lplhSession = 0;
    if (!root || !*root || strlen(root) >= sizeof(((Session *)0)->root) || !is_dir(root)) return MAPI_E_LOGIN_FAILURE;
    snprintf(p, sizeof p, "%s/inbox", root); mkdir(p, 0777);
    snprintf(p, sizeof p, "%s/outbox", root); mkdir(p, 0777);
    Session *s = calloc(1, sizeof *s);
    if (!s) return MAPI_E_INSUFFICIENT_MEMORY;
    strcpy(s->root, root);
    *lplhSession = (LHANDLE)s;
    return SUCCESS_SUCCESS;
}

ULONG MAPILogoff(LHANDLE lhSession, LHANDLE ulUIParam, ULONG flFlags, ULONG ulReserved)
{
    if (!lhSession) return MAPI_E_INVALID_SESSION;
    free((Session *)lhSession);
    return SUCCESS_SUCCESS;
}

ULONG MAPIFreeBuffer(void *pv) { free(pv); return SUCCESS_SUCCESS; }

/* Next message id in name order after the seed (seed NULL/empty = first). */
ULONG MAPIFindNext(LHANDLE lhSession, LHANDLE ulUIParam, char *lpszMessageType, char *lpszSeedMessageID,
                   ULONG flFlags, ULONG ulReserved, char *lpszMessageID)
{
    if (!lhSession) return MAPI_E_INVALID_SESSION;
    char p[4200]; struct dirent **list; int n, i, rc = MAPI_E_NO_MESSAGES;
    snprintf(p, sizeof p, "%s/inbox", ((Session *)lhSession)->root);
    if ((n = scandir(p, &list, visible, alphasort)) < 0) return MAPI_E_FAILURE;
    for (i = 0; i < n; i++) {
        char d[4600];
        snprintf(d, sizeof d, "%s/%s", p, list[i]->d_name);
        if (rc == MAPI_E_NO_MESSAGES && is_dir(d) && strlen(list[i]->d_name) < 512
            && (!lpszSeedMessageID || !*lpszSeedMessageID || strcmp(list[i]->d_name, lpszSeedMessageID) > 0)) {
            strcpy(lpszMessageID, list[i]->d_name);
            rc = SUCCESS_SUCCESS;
        }
        free(list[i]);
    }
    free(list);
    return rc;
}

/* One malloc'd block per message: MapiMessage, originator, file descriptors, then the strings. */
ULONG MAPIReadMail(LHANDLE lhSession, LHANDLE ulUIParam, char *lpszMessageID, ULONG flFlags, ULONG ulReserved, MapiMessage **lppMessage)
{
    if (!lhSession) return MAPI_E_INVALID_SESSION;
    char dir[4200], adir[4300]; int rc, i, n = 0;
    if (!lppMessage) return MAPI_E_FAILURE;
    *lppMessage = NULL;
    if ((rc = message_dir(lhSession, lpszMessageID, dir, sizeof dir))) return rc;
    int envelope = (flFlags & MAPI_ENVELOPE_ONLY) != 0;

    char *subject = slurp(dir, "subject"), *from = slurp(dir, "from"), *date = slurp(dir, "date");
    char *body = envelope ? NULL : slurp(dir, "body");
    char *name = from ? from : "", *addr = name;              /* "from" is "Name <address>" or just an address */
    char *lt = from ? strchr(from, '<') : NULL;
    if (lt && strchr(lt, '>')) { *strchr(lt, '>') = 0; addr = lt + 1; while (lt > from && lt[-1] == ' ') lt--; *lt = 0; }

    struct dirent **files = NULL;
    snprintf(adir, sizeof adir, "%s/attachments", dir);
    if ((n = scandir(adir, &files, visible, alphasort)) < 0) n = 0;
    char (*tmp)[64] = calloc(n ? n : 1, 64);

    size_t size = sizeof(MapiMessage) + sizeof(MapiRecipDesc) + n * sizeof(MapiFileDesc)
                + strlen(subject ? subject : "") + strlen(date ? date : "") + strlen(body ? body : "")
                + strlen(name) + strlen(addr) + 5 + 64 * n;
    for (i = 0; i < n; i++) size += strlen(files[i]->d_name) + 1;
    char *block = tmp ? calloc(1, size) : NULL;
    rc = block ? SUCCESS_SUCCESS : MAPI_E_INSUFFICIENT_MEMORY;

    if (!rc) {
        MapiMessage *m = (MapiMessage *)block;
        MapiRecipDesc *orig = (MapiRecipDesc *)(m + 1);
        MapiFileDesc *fd = (MapiFileDesc *)(orig + 1);
        char *str = (char *)(fd + n);
#define PUT(dst, src) do { dst = str; strcpy(str, (src) ? (src) : ""); str += strlen(str) + 1; } while (0)
        PUT(m->lpszSubject, subject); PUT(m->lpszDateReceived, date);
        if (!envelope) PUT(m->lpszNoteText, body);
        orig->ulRecipClass = MAPI_ORIG; PUT(orig->lpszName, name); PUT(orig->lpszAddress, addr);
        m->lpOriginator = orig;
        m->nFileCount = n; m->lpFiles = n ? fd : NULL;
        char mark[4300]; snprintf(mark, sizeof mark, "%s/read", dir);
        if (access(mark, F_OK) != 0) m->flFlags |= MAPI_UNREAD;
        for (i = 0; i < n && !rc; i++) {
            fd[i].nPosition = (ULONG)-1;
            PUT(fd[i].lpszFileName, files[i]->d_name);
            if (envelope) continue;
            char src[4600]; const char *t = getenv("TMPDIR");
            snprintf(tmp[i], 64, "%s/mapiXXXXXX", t && *t && strlen(t) < 50 ? t : "/tmp");
            int fdno = mkstemp(tmp[i]);
            snprintf(src, sizeof src, "%s/%s", adir, files[i]->d_name);
            if (fdno < 0) rc = MAPI_E_ATTACHMENT_WRITE_FAILURE;
            else if ((rc = copy_file(src, NULL, fdno))) { unlink(tmp[i]); rc = rc == -1 ? MAPI_E_ATTACHMENT_OPEN_FAILURE : MAPI_E_ATTACHMENT_WRITE_FAILURE; }
            else PUT(fd[i].lpszPathName, tmp[i]);
        }
#undef PUT
        if (!rc && !envelope && !(flFlags & MAPI_PEEK)) spit(dir, "read", NULL);
        if (rc) { while (--i >= 0) if (tmp[i][0]) unlink(tmp[i]); free(block); }
        else *lppMessage = m;
    }
    for (i = 0; i < n; i++) free(files[i]);
    free(files); free(tmp); free(subject); free(from); free(date); free(body);
    return rc;
}

ULONG MAPIDeleteMail(LHANDLE lhSession, LHANDLE ulUIParam, char *lpszMessageID, ULONG flFlags, ULONG ulReserved)
{
    if (!lhSession) return MAPI_E_INVALID_SESSION;
    char dir[4200]; int rc;
    if ((rc = message_dir(lhSession, lpszMessageID, dir, sizeof dir))) return rc;
    remove_tree(dir);
    return is_dir(dir) ? MAPI_E_FAILURE : SUCCESS_SUCCESS;
}

/* Writes outbox/<yyyyMMddHHmmss-n>/ with subject, body, date, to (and cc), attachments/. */
ULONG MAPISendMail(LHANDLE lhSession, LHANDLE ulUIParam, MapiMessage *lpMessage, ULONG flFlags, ULONG ulReserved)
{
    LHANDLE s = lhSession; ULONG i, rc = SUCCESS_SUCCESS;
    if (!lpMessage) return MAPI_E_FAILURE;
    if (!lpMessage->nRecipCount || !lpMessage->lpRecips) return MAPI_E_INVALID_RECIPS;
    for (i = 0; i < lpMessage->nFileCount; i++)
        if (!lpMessage->lpFiles[i].lpszPathName || access(lpMessage->lpFiles[i].lpszPathName, R_OK) != 0) return MAPI_E_ATTACHMENT_NOT_FOUND;
    if (!s && (rc = MAPILogon(ulUIParam, NULL, NULL, 0, 0, &s))) return rc;   /* implicit session */

    char dir[4300], stamp[32], date[32], p[4700];
    time_t now = time(NULL); struct tm tm; localtime_r(&now, &tm);
    strftime(stamp, sizeof stamp, "%Y%m%d%H%M%S", &tm);
    strftime(date, sizeof date, "%Y/%m/%d %H:%M", &tm);
    for (i = 1;; i++) {
        snprintf(dir, sizeof dir, "%s/outbox/%s-%u", ((Session *)s)->root, stamp, i);
        if (mkdir(dir, 0777) == 0) break;
        if (errno != EEXIST) { rc = MAPI_E_FAILURE; goto done; }
    }
    FILE *to = NULL, *cc = NULL;
    snprintf(p, sizeof p, "%s/to", dir); to = fopen(p, "w");
    for (i = 0; to && i < lpMessage->nRecipCount; i++) {
        MapiRecipDesc *r = &lpMessage->lpRecips[i];
        FILE **f = r->ulRecipClass == MAPI_CC ? &cc : &to;
        if (!*f) { snprintf(p, sizeof p, "%s/cc", dir); *f = fopen(p, "w"); if (!*f) break; }
        if (r->lpszName && r->lpszAddress) fprintf(*f, "%s <%s>\n", r->lpszName, r->lpszAddress);
        else fprintf(*f, "%s\n", r->lpszAddress ? r->lpszAddress : r->lpszName ? r->lpszName : "");
    }
    if (!to || i < lpMessage->nRecipCount) rc = MAPI_E_FAILURE;
    if (to && fclose(to)) rc = MAPI_E_FAILURE;
    if (cc && fclose(cc)) rc = MAPI_E_FAILURE;
    if (!rc && (spit(dir, "subject", lpMessage->lpszSubject) || spit(dir, "body", lpMessage->lpszNoteText) || spit(dir, "date", date)))
        rc = MAPI_E_FAILURE;
    snprintf(p, sizeof p, "%s/attachments", dir);
    if (!rc && lpMessage->nFileCount && mkdir(p, 0777) != 0) rc = MAPI_E_ATTACHMENT_WRITE_FAILURE;
    for (i = 0; !rc && i < lpMessage->nFileCount; i++) {
        MapiFileDesc *f = &lpMessage->lpFiles[i];
        const char *name = f->lpszFileName && *f->lpszFileName ? f->lpszFileName : f->lpszPathName;
        if (strrchr(name, '/')) name = strrchr(name, '/') + 1;
        snprintf(p, sizeof p, "%s/attachments/%s", dir, name);
        int c = copy_file(f->lpszPathName, p, -1);
        if (c) rc = c == -1 ? MAPI_E_ATTACHMENT_OPEN_FAILURE : MAPI_E_ATTACHMENT_WRITE_FAILURE;
    }
    if (rc) remove_tree(dir);
done:
    if (s != lhSession) MAPILogoff(s, 0, 0, 0);
    return rc;
}
