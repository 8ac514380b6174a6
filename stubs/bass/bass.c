/* bass.c - stand-in for the vendor's BASS, BASSMIDI and BASSenc (+ FLAC/MP3/Ogg/Opus add-on)
 * native libraries, which no package registry serves. MIDI files are rendered with FluidSynth;
 * every output device is a null device whose clock thread advances playing channels in real
 * time. WAV/AIFF files are written here; FLAC/MP3/Ogg/Opus are made by piping 16-bit PCM to
 * Debian's flac/lame/oggenc/opusenc. The other library names are symlinks to this one, so all
 * functions share one state, guarded by one mutex. */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <math.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>
#include <fluidsynth.h>

typedef uint32_t DWORD;
typedef uint64_t QWORD;
typedef int BOOL;
#define TRUE 1
#define FALSE 0

enum { E_OK = 0, E_MEM = 1, E_FILEOPEN = 2, E_HANDLE = 5, E_FORMAT = 6, E_POSITION = 7, E_INIT = 8,
       E_ALREADY = 14, E_ILLTYPE = 19, E_ILLPARAM = 20, E_DEVICE = 23, E_NOPLAY = 24, E_CREATE = 33,
       E_NOTAVAIL = 37, E_DECODE = 38, E_FILEFORM = 41, E_ENDED = 45, E_UNKNOWN = -1 };
enum { ST_STOPPED = 0, ST_PLAYING = 1, ST_PAUSED = 3 };
#define BASS_UNICODE 0x80000000u
#define SAMPLE_FLOAT 0x100
#define STREAM_DECODE 0x200000
#define MIDI_NOFX 0x2000
#define ATTRIB_VOL 2
#define ATTRIB_MIDI_SPEED 0x12008
#define ENC_PAUSE 32
#define ENC_PCM 64
#define ENC_AIFF 0x4000
#define VERSION 0x02041100
#define CHUNK 4096                     /* frames rendered per FluidSynth call */

typedef struct { const char *name, *driver; DWORD flags; } BASS_DEVICEINFO;
typedef struct { DWORD font; int preset; int bank; } BASS_MIDI_FONT;

typedef struct { double tick, sec, uspq; } Tempo;

typedef struct Stream {
    DWORD handle, flags, freq;
    int device, state, ended;
    double speed, pos, t_last;         /* pos: source frames; t_last: clock time accounted for */
    float vol;
    unsigned char *smf;                /* the SMF bytes, kept to rebuild the player on seeks */
    size_t smflen;
    Tempo *tempo;
    int ntempo;
    double tpq, fluid_mul, len_frames; /* ticks per quarter (per second if SMPTE); length */
    fluid_settings_t *settings;
    fluid_synth_t *synth;
    fluid_player_t *player;
    int *sfids, nsf;
    struct Stream *next;
} Stream;

typedef struct Enc {
    DWORD handle;
    Stream *s;
    int paused, dead, reaped, bits, isfloat, aiff, fd;
    FILE *f;                           /* WAV/AIFF file, or NULL for a pipe to a tool */
    pid_t pid;
    QWORD bytes;
    struct Enc *next;
} Enc;

typedef struct Font { DWORD handle; char *path; struct Font *next; } Font;

static __thread int err;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct { const char *name, *driver; DWORD flags; int init; } devs[3] = {
    { "No sound", NULL, 1, 0 }, { "Default", "null", 3, 0 }, { "Null output", "null", 1, 0 } };
static int cur_dev = -1, clock_started, clock_stop;
static pthread_t clock_thread;
static Stream *streams;
static Enc *encs;
static Font *fonts;
static DWORD n_streams, n_fonts, n_encs;
static float scratch[CHUNK * 2];
static unsigned char cbuf[CHUNK * 2 * 4];
extern char **environ;

#define LOCK() pthread_mutex_lock(&lock)
#define UNLOCK() pthread_mutex_unlock(&lock)
#define BAIL(code, ret) do { err = (code); UNLOCK(); return (ret); } while (0)
#define DONE(ret) do { err = E_OK; UNLOCK(); return (ret); } while (0)

__attribute__((constructor)) static void quiet_fluidsynth(void)
{
    for (int l = FLUID_ERR; l <= FLUID_DBG; l++) fluid_set_log_function(l, NULL, NULL);
}

static double now_sec(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

/* UTF-16LE (BASS_UNICODE) or UTF-8 string -> malloc'd UTF-8 */
static char *to_utf8(const void *str, int unicode)
{
    if (!str) return NULL;
    if (!unicode) return strdup(str);
    const uint16_t *w = str;
    size_t n = 0;
    while (w[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; out && i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    if (out) *p = 0;
    return out;
}

static Stream *find_stream(DWORD h)
{
    for (Stream *s = streams; s; s = s->next) if (s->handle == h) return s;
    return NULL;
}

static Enc *find_enc(DWORD h)
{
    for (Enc *e = encs; e; e = e->next) if (e->handle == h) return e;
    return NULL;
}

static Font *find_font(DWORD h)
{
    for (Font *f = fonts; f; f = f->next) if (f->handle == h) return f;
    return NULL;
}

/* ---- SMF parsing and tempo map ---- */

static uint32_t be(const unsigned char *p, int n)
{
    uint32_t v = 0;
    while (n--) v = v << 8 | *p++;
    return v;
}

static int vlq(const unsigned char **p, const unsigned char *end, uint32_t *v)
{
    *v = 0;
    for (int i = 0; i < 4 && *p < end; i++) {
        unsigned char c = *(*p)++;
        *v = *v << 7 | (c & 0x7F);
        if (!(c & 0x80)) return 0;
    }
    return -1;
}

typedef struct { uint32_t tick, seq, uspq; } TempoEv;

static int cmp_tempo(const void *a, const void *b)
{
    const TempoEv *x = a, *y = b;
    if (x->tick != y->tick) return x->tick < y->tick ? -1 : 1;
    return x->seq < y->seq ? -1 : x->seq > y->seq;
}

static double tick2sec(const Stream *s, double tick)
{
    int i = s->ntempo - 1;
    while (i > 0 && s->tempo[i].tick > tick) i--;
    return s->tempo[i].sec + (tick - s->tempo[i].tick) * s->tempo[i].uspq / 1e6 / s->tpq;
}

static double sec2tick(const Stream *s, double sec)
{
    int i = s->ntempo - 1;
    while (i > 0 && s->tempo[i].sec > sec) i--;
    return s->tempo[i].tick + (sec - s->tempo[i].sec) * 1e6 * s->tpq / s->tempo[i].uspq;
}

/* Walks every track (running status, meta, sysex) for the tempo map and the last event's time. */
static int parse_smf(Stream *s)
{
    const unsigned char *d = s->smf, *end = d + s->smflen, *p;
    if (s->smflen < 14 || memcmp(d, "MThd", 4)) return -1;
    uint32_t hlen = be(d + 4, 4), fmt = be(d + 8, 2), div = be(d + 12, 2), maxtick = 0, ntrk = 0, nev = 0, cap = 0;
    if (hlen < 6 || hlen > s->smflen - 8 || fmt > 2 || !div) return -1;
    TempoEv *ev = NULL;
    for (p = d + 8 + hlen; end - p >= 8;) {
        uint32_t clen = be(p + 4, 4), tick = 0, delta, l;
        const unsigned char *q = p + 8, *te = clen > (size_t)(end - q) ? end : q + clen;
        unsigned char run = 0, st;
        if (memcmp(p, "MTrk", 4)) q = te;
        else ntrk++;
        while (q < te && !vlq(&q, te, &delta) && q < te) {
            if (!(st = *q & 0x80 ? *q++ : run)) break;
            tick += delta;
            if (st == 0xFF) {
                unsigned char type = q < te ? *q++ : 0;
                if (vlq(&q, te, &l) || l > (size_t)(te - q)) break;
                if (type == 0x51 && l >= 3 && be(q, 3)) {
                    if (nev == cap && !(ev = realloc(ev, (cap = cap * 2 + 16) * sizeof *ev))) return -1;
                    ev[nev] = (TempoEv){ tick, nev, be(q, 3) };
                    nev++;
                }
                q += l, run = 0;
            } else if (st == 0xF0 || st == 0xF7) {
                if (vlq(&q, te, &l) || l > (size_t)(te - q)) break;
                q += l, run = 0;
            } else if (st < 0xF0) {
                int n = (st & 0xE0) == 0xC0 ? 1 : 2;
                if (n > te - q) break;
                q += n, run = st;
            } else break;
            if (tick > maxtick) maxtick = tick;
        }
        p = te;
    }
    s->tpq = div, s->fluid_mul = 1;
    if (div & 0x8000) {                /* SMPTE: ticks per second, tempo events ignored */
        int fps = -(int8_t)(div >> 8), ppq;
        s->tpq = (fps == 29 ? 29.97 : fps) * (div & 0xFF);
        nev = 0;
        /* FluidSynth lacks SMPTE timing: give it a PPQ division, corrected by its tempo multiplier */
        ppq = s->tpq >= 3 ? (int)(s->tpq / 2 + 0.5) : 1;
        s->smf[12] = ppq >> 8, s->smf[13] = ppq;
        s->fluid_mul = s->tpq / (2.0 * ppq);
    }
    if (!ntrk || s->tpq <= 0 || !(s->tempo = malloc((nev + 1) * sizeof *s->tempo))) { free(ev); return -1; }
    qsort(ev, nev, sizeof *ev, cmp_tempo);
    s->tempo[0] = (Tempo){ 0, 0, (div & 0x8000) ? 1e6 : 500000 };
    s->ntempo = 1;
    for (uint32_t i = 0; i < nev; i++) {
        Tempo *t = &s->tempo[s->ntempo - 1];
        if (ev[i].tick == t->tick) t->uspq = ev[i].uspq;
        else {
            double sec = tick2sec(s, ev[i].tick);
            s->tempo[s->ntempo++] = (Tempo){ ev[i].tick, sec, ev[i].uspq };
        }
    }
    free(ev);
    s->len_frames = floor(tick2sec(s, maxtick) * s->freq + 0.5);
    return 0;
}

/* ---- FluidSynth rendering ---- */

static void apply_fx(Stream *s)
{
    int on = !(s->flags & MIDI_NOFX);
    fluid_synth_reverb_on(s->synth, -1, on);
    fluid_synth_chorus_on(s->synth, -1, on);
}

/* A fresh player (FluidSynth's cannot be replayed once done), positioned at a tick. */
static int make_player(Stream *s, double tick)
{
    if (s->player) delete_fluid_player(s->player);
    if (!(s->player = new_fluid_player(s->synth)) || fluid_player_add_mem(s->player, s->smf, s->smflen) != FLUID_OK)
        return -1;
    if (s->speed * s->fluid_mul != 1)
        fluid_player_set_tempo(s->player, FLUID_PLAYER_TEMPO_INTERNAL, s->speed * s->fluid_mul);
    if (tick >= 0.5) fluid_player_seek(s->player, (int)(tick + 0.5));
    return fluid_player_play(s->player) == FLUID_OK ? 0 : -1;
}

static void seek_frames(Stream *s, double frames)
{
    fluid_synth_system_reset(s->synth);    /* replaying events up to the tick restores the state */
    apply_fx(s);
    make_player(s, sec2tick(s, frames / s->freq));
    s->pos = frames;
    s->ended = 0;
}

/* float sample -> bytes: 8/16/24/32-bit integer or 32-bit float, little or big endian */
static unsigned char *put(unsigned char *p, float x, int bits, int isfloat, int bigend)
{
    int n = bits / 8;
    uint32_t v;
    if (isfloat) memcpy(&v, &x, 4);
    else {
        double m = ldexp(1, bits - 1), d = (x > 1 ? 1 : x >= -1 ? x : -1) * m;
        v = (uint32_t)(int64_t)llrint(d > m - 1 ? m - 1 : d);
        if (n == 1 && !bigend) v += 128;   /* 8-bit WAV is unsigned */
    }
    for (int i = 0; i < n; i++) *p++ = v >> 8 * (bigend ? n - 1 - i : i);
    return p;
}

static int write_all(int fd, const unsigned char *b, size_t n)
{
    while (n) {
        ssize_t w = write(fd, b, n);
        if (w < 0 && errno == EINTR) continue;
        if (w <= 0) return -1;
        b += w, n -= w;
    }
    return 0;
}

static void feed_encoders(Stream *s, const float *buf, long frames)
{
    for (Enc *e = encs; e; e = e->next) {
        if (e->s != s || e->paused || e->dead) continue;
        unsigned char *p = cbuf;
        for (long i = 0; i < frames * 2; i++) p = put(p, buf[i], e->bits, e->isfloat, e->aiff);
        size_t n = p - cbuf;
        if (e->f ? fwrite(cbuf, 1, n, e->f) != n : write_all(e->fd, cbuf, n) < 0) e->dead = 1;
        else e->bytes += n;
    }
}

/* Renders up to n output frames (n <= CHUNK); source time advances by n * speed. */
static long render(Stream *s, float *buf, long n, int use_vol)
{
    double rem = s->len_frames - s->pos;
    if (s->ended || rem <= 0) { s->pos = s->len_frames; s->ended = 1; return 0; }
    if (n > ceil(rem / s->speed)) n = (long)ceil(rem / s->speed);
    fluid_synth_write_float(s->synth, (int)n, buf, 0, 2, buf, 1, 2);
    feed_encoders(s, buf, n);
    if (use_vol && s->vol != 1)
        for (long i = 0; i < n * 2; i++) buf[i] *= s->vol;
    s->pos += n * s->speed;
    if (s->pos >= s->len_frames || fluid_player_get_status(s->player) == FLUID_PLAYER_DONE) {
        s->pos = s->len_frames;
        s->ended = 1;
    }
    return n;
}

/* The null output: renders and discards what a playing stream would have output by now. */
static void advance(Stream *s, double now)
{
    long frames = (long)((now - s->t_last) * s->freq);
    if (frames <= 0) return;
    s->t_last += (double)frames / s->freq;
    while (frames > 0 && render(s, scratch, frames < CHUNK ? frames : CHUNK, 1) > 0) frames -= CHUNK;
    if (s->ended) s->state = ST_STOPPED;
}

static void *clock_main(void *arg)
{
    for (;;) {
        struct timespec ts = { 0, 10000000 };
        nanosleep(&ts, NULL);
        LOCK();
        if (clock_stop) { UNLOCK(); break; }
        double now = now_sec();
        for (Stream *s = streams; s; s = s->next)
            if (s->state == ST_PLAYING && !(s->flags & STREAM_DECODE)) advance(s, now);
        UNLOCK();
    }
    return arg;
}

/* The runtime unloads the library at exit: the clock must leave its code first. */
__attribute__((destructor)) static void stop_clock(void)
{
    if (!clock_started) return;
    LOCK();
    clock_stop = 1;
    UNLOCK();
    pthread_join(clock_thread, NULL);
}

/* ---- encoders ---- */

static unsigned char *tag(unsigned char *p, const char *t) { memcpy(p, t, 4); return p + 4; }

static unsigned char *u32(unsigned char *p, uint32_t v, int bigend)
{
    for (int i = 0; i < 4; i++) p[i] = v >> 8 * (bigend ? 3 - i : i);
    return p + 4;
}

static unsigned char *u16(unsigned char *p, unsigned v, int bigend)
{
    p[bigend] = v, p[!bigend] = v >> 8;
    return p + 2;
}

static unsigned char *ext80(unsigned char *p, double r)   /* AIFF's 80-bit extended float */
{
    int ex;
    double f = frexp(r, &ex);                 /* r = f * 2^ex, 0.5 <= f < 1 */
    uint64_t m = (uint64_t)ldexp(f, 64);
    p = u16(p, ex - 1 + 16383, 1);
    p = u32(p, m >> 32, 1);
    return u32(p, (uint32_t)m, 1);
}

static size_t make_header(const Enc *e, unsigned char *h)
{
    unsigned char *p = h;
    DWORD rate = e->s->freq, ba = e->bits / 4, data = e->bytes > 0xFFFFFF00u ? 0xFFFFFF00u : (DWORD)e->bytes;
    if (!e->aiff) {
        p = tag(tag(p, "RIFF") + 4, "WAVE");
        p = u32(tag(p, "fmt "), e->isfloat ? 18 : 16, 0);
        p = u16(u16(p, e->isfloat ? 3 : 1, 0), 2, 0);
        p = u16(u16(u32(u32(p, rate, 0), rate * ba, 0), ba, 0), e->bits, 0);
        if (e->isfloat) p = u32(u32(tag(u16(p, 0, 0), "fact"), 4, 0), data / ba, 0);
        p = u32(tag(p, "data"), data, 0);
    } else {
        p = tag(tag(p, "FORM") + 4, e->isfloat ? "AIFC" : "AIFF");
        if (e->isfloat) p = u32(u32(tag(p, "FVER"), 4, 1), 0xA2805140, 1);
        p = u32(tag(p, "COMM"), e->isfloat ? 36 : 18, 1);
        p = ext80(u16(u32(u16(p, 2, 1), data / ba, 1), e->bits, 1), rate);
        if (e->isfloat) { memcpy(p, "fl32\x0c" "32-bit float", 17); p[17] = 0; p += 18; }
        p = u32(u32(u32(tag(p, "SSND"), data + 8, 1), 0, 1), 0, 1);
    }
    u32(h + 4, (DWORD)(p - h) - 8 + data, e->aiff);
    return p - h;
}

static Enc *new_enc(Stream *s, DWORD flags)
{
    Enc *e = calloc(1, sizeof *e), **pp = &encs;
    if (!e) return NULL;
    e->handle = 0x30000 + ++n_encs;
    e->s = s;
    e->paused = !!(flags & ENC_PAUSE);
    e->bits = 16;
    e->fd = -1;
    while (*pp) pp = &(*pp)->next;
    return *pp = e;
}

static int enc_state(Enc *e)
{
    int st;
    if (!e->dead && e->pid > 0 && !e->reaped) {
        pid_t r = waitpid(e->pid, &st, WNOHANG);
        if (r == e->pid || (r < 0 && errno == ECHILD)) e->reaped = e->dead = 1;
    }
    return e->dead ? ST_STOPPED : e->paused ? ST_PAUSED : ST_PLAYING;
}

/* Finalises (header sizes, or EOF to the tool and wait for it), detaches and frees. */
static void enc_stop(Enc *e)
{
    Enc **pp = &encs;
    if (e->f) {
        unsigned char h[96];
        size_t n = make_header(e, h);
        if (fseek(e->f, 0, SEEK_SET) || fwrite(h, 1, n, e->f) != n) e->dead = 1;
        fclose(e->f);
    } else {
        int st;
        close(e->fd);
        while (!e->reaped && waitpid(e->pid, &st, 0) < 0 && errno == EINTR) {}
    }
    while (*pp != e) pp = &(*pp)->next;
    *pp = e->next;
    free(e);
}

static void free_stream(Stream *s)
{
    Stream **pp = &streams;
    for (Enc *e = encs, *n; e; e = n) { n = e->next; if (e->s == s) enc_stop(e); }
    while (*pp != s) pp = &(*pp)->next;
    *pp = s->next;
    if (s->player) delete_fluid_player(s->player);
    if (s->synth) delete_fluid_synth(s->synth);
    if (s->settings) delete_fluid_settings(s->settings);
    free(s->smf);
    free(s->tempo);
    free(s->sfids);
    free(s);
}

/* ---- bass ---- */

DWORD BASS_GetVersion(void) { return VERSION; }

int BASS_ErrorGetCode(void) { return err; }

BOOL BASS_Init(int device, DWORD freq, DWORD flags, void *win, void *clsid)
{
    LOCK();
    if (device == -1) device = 1;
    if (device < 0 || device > 2) BAIL(E_DEVICE, FALSE);
    if (devs[device].init) BAIL(E_ALREADY, FALSE);
    if (!clock_started) {              /* the null output's clock, runs until the library unloads */
        if (pthread_create(&clock_thread, NULL, clock_main, NULL)) BAIL(E_UNKNOWN, FALSE);
        clock_started = 1;
    }
    devs[device].init = 1;
    cur_dev = device;
    DONE(TRUE);
}

BOOL BASS_Free(void)
{
    LOCK();
    if (cur_dev < 0 || !devs[cur_dev].init) BAIL(E_INIT, FALSE);
    for (Stream *s = streams, *n; s; s = n) { n = s->next; if (s->device == cur_dev) free_stream(s); }
    devs[cur_dev].init = 0;
    cur_dev = -1;
    DONE(TRUE);
}

BOOL BASS_SetDevice(DWORD device)
{
    LOCK();
    if (device > 2) BAIL(E_DEVICE, FALSE);
    if (!devs[device].init) BAIL(E_INIT, FALSE);
    cur_dev = device;
    DONE(TRUE);
}

DWORD BASS_GetDevice(void)
{
    LOCK();
    if (cur_dev < 0) BAIL(E_INIT, (DWORD)-1);
    DONE((DWORD)cur_dev);
}

BOOL BASS_GetDeviceInfo(DWORD device, BASS_DEVICEINFO *info)
{
    LOCK();
    if (device > 2) BAIL(E_DEVICE, FALSE);
    if (!info) BAIL(E_ILLPARAM, FALSE);
    info->name = devs[device].name;
    info->driver = devs[device].driver;
    info->flags = devs[device].flags | (devs[device].init ? 4 : 0);
    DONE(TRUE);
}

#define GET_STREAM(h, ret) Stream *s; LOCK(); if (!(s = find_stream(h))) BAIL(E_HANDLE, ret)
#define FRAME_BYTES(s) ((s)->flags & SAMPLE_FLOAT ? 8 : 4)

BOOL BASS_ChannelPlay(DWORD handle, BOOL restart)
{
    GET_STREAM(handle, FALSE);
    if (s->flags & STREAM_DECODE) BAIL(E_DECODE, FALSE);
    if (restart) seek_frames(s, 0);
    if (s->ended) s->state = ST_STOPPED;   /* already at its end: ends again at once */
    else if (s->state != ST_PLAYING) { s->state = ST_PLAYING; s->t_last = now_sec(); }
    DONE(TRUE);
}

BOOL BASS_ChannelPause(DWORD handle)
{
    GET_STREAM(handle, FALSE);
    if (s->flags & STREAM_DECODE) BAIL(E_DECODE, FALSE);
    if (s->state != ST_PLAYING) BAIL(E_NOPLAY, FALSE);
    advance(s, now_sec());
    if (s->state == ST_PLAYING) s->state = ST_PAUSED;
    DONE(TRUE);
}

BOOL BASS_ChannelStop(DWORD handle)
{
    GET_STREAM(handle, FALSE);
    if (s->flags & STREAM_DECODE) s->ended = 1;
    else if (s->state == ST_PLAYING) advance(s, now_sec());
    s->state = ST_STOPPED;
    DONE(TRUE);
}

DWORD BASS_ChannelIsActive(DWORD handle)
{
    GET_STREAM(handle, ST_STOPPED);
    if (s->flags & STREAM_DECODE) DONE(s->ended ? ST_STOPPED : ST_PLAYING);
    DONE((DWORD)s->state);
}

QWORD BASS_ChannelGetLength(DWORD handle, DWORD mode)
{
    GET_STREAM(handle, (QWORD)-1);
    if (mode & 0xFF) BAIL(E_NOTAVAIL, (QWORD)-1);
    DONE((QWORD)s->len_frames * FRAME_BYTES(s));
}

QWORD BASS_ChannelGetPosition(DWORD handle, DWORD mode)
{
    GET_STREAM(handle, (QWORD)-1);
    if (mode & 0xFF) BAIL(E_NOTAVAIL, (QWORD)-1);
    DONE((QWORD)s->pos * FRAME_BYTES(s));
}

BOOL BASS_ChannelSetPosition(DWORD handle, QWORD pos, DWORD mode)
{
    GET_STREAM(handle, FALSE);
    if (mode & 0xFF) BAIL(E_NOTAVAIL, FALSE);
    QWORD frames = pos / FRAME_BYTES(s);
    if (frames > s->len_frames) BAIL(E_POSITION, FALSE);
    seek_frames(s, (double)frames);
    DONE(TRUE);
}

double BASS_ChannelBytes2Seconds(DWORD handle, QWORD pos)
{
    GET_STREAM(handle, -1);
    DONE((double)(pos / FRAME_BYTES(s)) / s->freq);
}

QWORD BASS_ChannelSeconds2Bytes(DWORD handle, double secs)
{
    GET_STREAM(handle, (QWORD)-1);
    if (!(secs >= 0)) BAIL(E_ILLPARAM, (QWORD)-1);
    DONE((QWORD)llround(secs * s->freq) * FRAME_BYTES(s));
}

BOOL BASS_ChannelSetAttribute(DWORD handle, DWORD attrib, float value)
{
    GET_STREAM(handle, FALSE);
    if (attrib == ATTRIB_VOL) s->vol = value > 0 ? value : 0;
    else if (attrib == ATTRIB_MIDI_SPEED) {
        if (!(value > 0) || value > 1000) BAIL(E_ILLPARAM, FALSE);
        s->speed = value;
        fluid_player_set_tempo(s->player, FLUID_PLAYER_TEMPO_INTERNAL, value * s->fluid_mul);
    } else BAIL(E_ILLTYPE, FALSE);
    DONE(TRUE);
}

DWORD BASS_ChannelFlags(DWORD handle, DWORD flags, DWORD mask)
{
    GET_STREAM(handle, (DWORD)-1);
    mask &= ~(DWORD)(STREAM_DECODE | SAMPLE_FLOAT);   /* fixed at creation */
    DWORD old = s->flags;
    s->flags = (old & ~mask) | (flags & mask);
    if ((old ^ s->flags) & MIDI_NOFX) apply_fx(s);
    DONE(s->flags);
}

BOOL BASS_ChannelSetDevice(DWORD handle, DWORD device)
{
    GET_STREAM(handle, FALSE);
    if (device > 2) BAIL(E_DEVICE, FALSE);
    if (!devs[device].init) BAIL(E_INIT, FALSE);
    s->device = device;
    DONE(TRUE);
}

DWORD BASS_ChannelGetData(DWORD handle, void *buffer, DWORD length)
{
    GET_STREAM(handle, (DWORD)-1);
    if (!(s->flags & STREAM_DECODE) || (length & 0x80000000u)) BAIL(E_NOTAVAIL, (DWORD)-1);
    int isfloat = !!(s->flags & SAMPLE_FLOAT);
    long want = (length & 0x0FFFFFFF) / (isfloat ? 8 : 4), done = 0, n;
    unsigned char *out = buffer;
    if (s->ended) BAIL(E_ENDED, (DWORD)-1);
    if (want && !buffer) BAIL(E_ILLPARAM, (DWORD)-1);
    while (done < want && (n = render(s, scratch, want - done < CHUNK ? want - done : CHUNK, 0)) > 0) {
        if (isfloat) memcpy(out, scratch, n * 8), out += n * 8;
        else for (long i = 0; i < n * 2; i++) out = put(out, scratch[i], 16, 0, 0);
        done += n;
    }
    if (!done && s->ended) BAIL(E_ENDED, (DWORD)-1);
    DONE((DWORD)(done * (isfloat ? 8 : 4)));
}

BOOL BASS_StreamFree(DWORD handle)
{
    GET_STREAM(handle, FALSE);
    free_stream(s);
    DONE(TRUE);
}

/* ---- bassmidi ---- */

static int read_file(const char *path, QWORD offset, QWORD length, unsigned char **buf, size_t *len)
{
    FILE *f = fopen(path, "rb");
    long size;
    if (!f || fseek(f, 0, SEEK_END) || (size = ftell(f)) < 0 || (QWORD)size < offset
        || fseek(f, (long)offset, SEEK_SET)) {
        if (f) fclose(f);
        return E_FILEOPEN;
    }
    *len = size - offset;
    if (length && length < *len) *len = length;
    if (!(*buf = malloc(*len + 1))) { fclose(f); return E_MEM; }
    size_t got = fread(*buf, 1, *len, f);
    fclose(f);
    if (got != *len) { free(*buf); return E_FILEOPEN; }
    return E_OK;
}

static size_t le32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (size_t)p[3] << 24; }

DWORD BASS_MIDI_StreamCreateFile(BOOL mem, const void *file, QWORD offset, QWORD length, DWORD flags, DWORD freq)
{
    unsigned char *data = NULL;
    size_t len = 0, off = 12, n;
    int e;
    Stream *s;
    LOCK();
    if (cur_dev < 0) BAIL(E_INIT, 0);
    if (mem) BAIL(E_NOTAVAIL, 0);      /* only files are opened */
    char *path = to_utf8(file, flags & BASS_UNICODE);
    e = path ? read_file(path, offset, length, &data, &len) : E_FILEOPEN;
    free(path);
    if (e) BAIL(e, 0);
    if (len >= 12 && !memcmp(data, "RIFF", 4) && !memcmp(data + 8, "RMID", 4)) {   /* SMF in "data" */
        while (off + 8 <= len && memcmp(data + off, "data", 4)) {
            n = le32(data + off + 4);
            off += 8 + n + (n & 1);
        }
        n = off + 8 <= len ? le32(data + off + 4) : 0;
        if (n > len - off - 8) n = len - off - 8;
        if (n) memmove(data, data + off + 8, n);
        len = n;
    }
    if (!(s = calloc(1, sizeof *s))) { free(data); BAIL(E_MEM, 0); }
    s->handle = 0x10000 + ++n_streams;
    s->smf = data, s->smflen = len;
    s->flags = flags & ~BASS_UNICODE;
    s->freq = freq ? freq : 44100;
    s->device = cur_dev;
    s->speed = s->vol = 1;
    s->next = streams;
    streams = s;
    if (parse_smf(s)) { free_stream(s); BAIL(E_FILEFORM, 0); }
    if (!(s->settings = new_fluid_settings())
        || fluid_settings_setnum(s->settings, "synth.sample-rate", s->freq) != FLUID_OK
        || fluid_settings_setnum(s->settings, "synth.gain", 0.5) != FLUID_OK) { free_stream(s); BAIL(E_FORMAT, 0); }
    if (!(s->synth = new_fluid_synth(s->settings)) || make_player(s, 0)) { free_stream(s); BAIL(E_MEM, 0); }
    apply_fx(s);
    DONE(s->handle);
}

DWORD BASS_MIDI_FontInit(const void *file, DWORD flags)
{
    char *path = to_utf8(file, flags & BASS_UNICODE);
    unsigned char hdr[12];
    FILE *f = path ? fopen(path, "rb") : NULL;
    int e = f ? E_OK : E_FILEOPEN;
    if (f && (fread(hdr, 1, 12, f) != 12 || memcmp(hdr, "RIFF", 4) || memcmp(hdr + 8, "sfbk", 4)
              || fseek(f, 0, SEEK_END) || (size_t)ftell(f) < le32(hdr + 4) + 8)) e = E_FILEFORM;   /* truncated */
    if (f) fclose(f);
    if (!e) {                          /* let FluidSynth parse it, without loading the samples */
        fluid_settings_t *st = new_fluid_settings();
        fluid_synth_t *sy = NULL;
        if (st && fluid_settings_setint(st, "synth.dynamic-sample-loading", 1) == FLUID_OK) sy = new_fluid_synth(st);
        if (!sy || fluid_synth_sfload(sy, path, 0) == FLUID_FAILED) e = E_FILEFORM;
        if (sy) delete_fluid_synth(sy);
        if (st) delete_fluid_settings(st);
    }
    Font *ft = e ? NULL : malloc(sizeof *ft);
    if (!e && !ft) e = E_MEM;
    if (e) { free(path); err = e; return 0; }
    LOCK();
    ft->handle = 0x20000 + ++n_fonts;
    ft->path = path;
    ft->next = fonts;
    fonts = ft;
    DONE(ft->handle);
}

BOOL BASS_MIDI_FontFree(DWORD handle)
{
    Font **pp = &fonts, *f;
    LOCK();
    while (*pp && (*pp)->handle != handle) pp = &(*pp)->next;
    if (!(f = *pp)) BAIL(E_HANDLE, FALSE);
    *pp = f->next;
    free(f->path);
    free(f);
    DONE(TRUE);
}

BOOL BASS_MIDI_StreamSetFonts(DWORD handle, const void *list, DWORD count)
{
    int *ids, e = E_OK;
#define FONT_AT(i) find_font(((const BASS_MIDI_FONT *)list)[i].font)
    GET_STREAM(handle, FALSE);
    if (count && !list) BAIL(E_ILLPARAM, FALSE);
    for (DWORD i = 0; i < count; i++) if (!FONT_AT(i)) BAIL(E_HANDLE, FALSE);
    if (!(ids = calloc(count + 1, sizeof *ids))) BAIL(E_MEM, FALSE);
    for (int i = 0; i < s->nsf; i++) fluid_synth_sfunload(s->synth, s->sfids[i], 0);
    free(s->sfids);
    s->sfids = ids, s->nsf = 0;
    for (DWORD i = count; i-- > 0;) {  /* the last loaded has priority, so fonts[0] goes last */
        int id = fluid_synth_sfload(s->synth, FONT_AT(i)->path, 0);
        if (id == FLUID_FAILED) e = E_FILEFORM;
        else ids[s->nsf++] = id;
    }
#undef FONT_AT
    fluid_synth_program_reset(s->synth);
    if (e) BAIL(e, FALSE);
    DONE(TRUE);
}

/* ---- bassenc ---- */

DWORD BASS_Encode_GetVersion(void) { return VERSION; }

DWORD BASS_Encode_Start(DWORD handle, const void *cmdline, DWORD flags, void *proc, void *user)
{
    static const int bits[8] = { 0, 8, 16, 24, 32, 0, 0, 0 };
    GET_STREAM(handle, 0);
    if (!(flags & ENC_PCM) || !cmdline) BAIL(E_NOTAVAIL, 0);
    char *path = to_utf8(cmdline, flags & BASS_UNICODE);
    FILE *f = path ? fopen(path, "wb") : NULL;
    Enc *e = f ? new_enc(s, flags) : NULL;
    free(path);
    if (!e) { if (f) fclose(f); BAIL(f ? E_MEM : E_CREATE, 0); }
    e->f = f;
    e->aiff = !!(flags & ENC_AIFF);
    if (!(e->bits = bits[(flags & 0xE) >> 1])) {   /* FP_AUTO: keep the channel's format */
        e->isfloat = !!(s->flags & SAMPLE_FLOAT);
        e->bits = e->isfloat ? 32 : 16;
    }
    unsigned char h[96];
    size_t n = make_header(e, h);
    if (fwrite(h, 1, n, f) != n) e->dead = 1;
    DONE(e->handle);
}

/* An encoder handle selects it; a channel handle selects all the channel's encoders. */
#define GET_ENCS(h, ret) Enc *e; Stream *s; LOCK(); \
    if (!(e = find_enc(h)) && !(s = find_stream(h))) BAIL(E_HANDLE, ret); \
    if (e) s = NULL
#define SELECTED(x) ((x) == e || (s && (x)->s == s))

BOOL BASS_Encode_SetPaused(DWORD handle, BOOL paused)
{
    GET_ENCS(handle, FALSE);
    for (Enc *x = encs; x; x = x->next) if (SELECTED(x)) x->paused = !!paused;
    DONE(TRUE);
}

DWORD BASS_Encode_IsActive(DWORD handle)
{
    DWORD st = ST_STOPPED;
    GET_ENCS(handle, ST_STOPPED);
    for (Enc *x = encs; x; x = x->next) {
        int v = SELECTED(x) ? enc_state(x) : ST_STOPPED;
        if (v == ST_PLAYING || (v == ST_PAUSED && st == ST_STOPPED)) st = v;
    }
    DONE(st);
}

BOOL BASS_Encode_Stop(DWORD handle)
{
    GET_ENCS(handle, FALSE);
    for (Enc *x = encs, *n; x; x = n) { n = x->next; if (SELECTED(x)) enc_stop(x); }
    DONE(TRUE);
}

/* Options: whitespace separates, double quotes group, \" is a literal quote (no shell). */
static int split_args(char *s, char **argv)
{
    int n = 0;
    char *out = s;
    while (s && *s) {
        if (isspace((unsigned char)*s)) { s++; continue; }
        argv[n++] = out;
        for (int q = 0; *s && (q || !isspace((unsigned char)*s));)
            if (*s == '\\' && s[1] == '"') *out++ = '"', s += 2;
            else if (*s == '"') q = !q, s++;
            else *out++ = *s++;
        if (*s) s++;
        *out++ = 0;
    }
    return n;
}

/* Spawns flac/lame/oggenc/opusenc reading raw 16-bit little-endian stereo PCM from a pipe. */
static DWORD start_tool(int kind, DWORD handle, const void *options, DWORD flags, const void *filename)
{
    static const char *const tmpl[4][17] = {
        { "flac", "$O", "--force-raw-format", "--endian=little", "--sign=signed", "--channels=2", "--bps=16",
          "$S", "-f", "-s", "-o", "$F", "-", NULL },
        { "lame", "-r", "-s", "$K", "--bitwidth", "16", "--signed", "--little-endian", "--quiet", "$O", "-", "$F", NULL },
        { "oggenc", "-Q", "-r", "-B", "16", "-C", "2", "-R", "$R", "--raw-endianness", "0", "$O", "-o", "$F", "-", NULL },
        { "opusenc", "--quiet", "--raw", "--raw-bits", "16", "--raw-rate", "$R", "--raw-chan", "2",
          "--raw-endianness", "0", "$O", "-", "$F", NULL } };
    static int sigpipe_ignored;
    char *opts = to_utf8(options, flags & BASS_UNICODE), *file = to_utf8(filename, flags & BASS_UNICODE);
    char **argv = malloc((strlen(opts ? opts : "") / 2 + 24) * sizeof *argv), rate[16], khz[16], srate[32];
    int argc = 0, fds[2];
    pid_t pid;
    Enc *e = NULL;
    LOCK();
    Stream *s = find_stream(handle);
    if (s && file && argv && pipe2(fds, O_CLOEXEC) == 0) {
        snprintf(rate, sizeof rate, "%u", s->freq);
        snprintf(khz, sizeof khz, "%g", s->freq / 1000.0);
        snprintf(srate, sizeof srate, "--sample-rate=%u", s->freq);
        for (const char *const *t = tmpl[kind]; *t; t++) {
            if (!strcmp(*t, "$O")) argc += split_args(opts, argv + argc);
            else argv[argc++] = !strcmp(*t, "$R") ? rate : !strcmp(*t, "$K") ? khz : !strcmp(*t, "$S") ? srate
                              : !strcmp(*t, "$F") ? file : (char *)*t;
        }
        argv[argc] = NULL;
        if (!sigpipe_ignored) { signal(SIGPIPE, SIG_IGN); sigpipe_ignored = 1; }
        posix_spawn_file_actions_t fa;
        posix_spawn_file_actions_init(&fa);
        posix_spawn_file_actions_adddup2(&fa, fds[0], 0);
        posix_spawn_file_actions_addopen(&fa, 1, "/dev/null", O_WRONLY, 0);
        int rc = posix_spawnp(&pid, argv[0], &fa, NULL, argv, environ);
        posix_spawn_file_actions_destroy(&fa);
        close(fds[0]);
        if (!rc && (e = new_enc(s, flags))) e->fd = fds[1], e->pid = pid;
        else close(fds[1]);
        if (!rc && !e) waitpid(pid, NULL, 0);
    }
    free(opts);
    free(file);
    free(argv);
    if (!e) BAIL(s ? E_CREATE : E_HANDLE, 0);
    DONE(e->handle);
}

DWORD BASS_Encode_FLAC_GetVersion(void) { return VERSION; }
DWORD BASS_Encode_MP3_GetVersion(void) { return VERSION; }
DWORD BASS_Encode_OGG_GetVersion(void) { return VERSION; }
DWORD BASS_Encode_OPUS_GetVersion(void) { return VERSION; }

DWORD BASS_Encode_FLAC_StartFile(DWORD h, const void *opts, DWORD flags, const void *file) { return start_tool(0, h, opts, flags, file); }
DWORD BASS_Encode_MP3_StartFile(DWORD h, const void *opts, DWORD flags, const void *file) { return start_tool(1, h, opts, flags, file); }
DWORD BASS_Encode_OGG_StartFile(DWORD h, const void *opts, DWORD flags, const void *file) { return start_tool(2, h, opts, flags, file); }
DWORD BASS_Encode_OPUS_StartFile(DWORD h, const void *opts, DWORD flags, const void *file) { return start_tool(3, h, opts, flags, file); }
