/* Stand-in for vox.dll, the ogg music player: no sound is output and volumes are only kept. Load
 * takes the file's length from libvorbisfile; while a sound plays its position follows real time,
 * wraps at the end while loops remain and is 0 again, stopped, when it is done. */
#include <time.h>
#include <vorbis/vorbisfile.h>

#define MAX_SOUNDS 256

typedef struct {
    int used;
    int playing;
    int forever;      /* SetLoop(0): loops for ever */
    int loopsLeft;    /* wraps still to come; none set: play once */
    int volume;
    long length;      /* ms */
    long position;    /* ms */
    long startedAt;   /* ms, when position was last brought up to date */
} Sound;

static Sound sounds[MAX_SOUNDS];

static long nowMs(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000L + t.tv_nsec / 1000000L;
}

static Sound *get(int id)
{
    return (id > 0 && id < MAX_SOUNDS && sounds[id].used) ? &sounds[id] : NULL;
}

static void update(Sound *s)
{
    long now = nowMs();
    if (!s->playing) return;
    s->position += now - s->startedAt;
    s->startedAt = now;
    while (s->playing && s->position >= s->length) {
        if (s->length > 0 && (s->forever || s->loopsLeft > 0)) {
            if (!s->forever) s->loopsLeft--;
            s->position -= s->length;
        } else {
            s->playing = 0;
            s->position = 0;
        }
    }
}

int VoxLoad(const char *fileName)
{
    OggVorbis_File vf;
    int id;
    for (id = 1; id < MAX_SOUNDS && sounds[id].used; id++) {}
    if (id == MAX_SOUNDS || ov_fopen(fileName, &vf) != 0) return -1;
    sounds[id] = (Sound){ .used = 1, .length = (long)(ov_time_total(&vf, -1) * 1000.0) };
    ov_clear(&vf);
    return id;
}

int VoxPlay(int id)
{
    Sound *s = get(id);
    if (!s) return 0;
    update(s);
    if (!s->playing) {
        s->playing = 1;
        s->startedAt = nowMs();
    }
    return 1;
}

int VoxPause(int id)
{
    Sound *s = get(id);
    if (!s) return 0;
    update(s);
    s->playing = 0;
    return 1;
}

int VoxRelease(int id)
{
    Sound *s = get(id);
    if (!s) return 0;
    s->used = 0;
    return 1;
}

int VoxDelete(int id)
{
    return VoxRelease(id);
}

int VoxSetLoop(int id, int count)
{
    Sound *s = get(id);
    if (!s) return 0;
    update(s);
    s->forever = count == 0;
    s->loopsLeft = count;
    return 1;
}

int VoxSetVolume(int id, int volume)
{
    Sound *s = get(id);
    if (!s) return 0;
    s->volume = volume;
    return 1;
}

int VoxGetVolume(int id)
{
    Sound *s = get(id);
    if (!s) return 0;
    return s->volume;
}

int VoxGetCurrentTime(int id)
{
    Sound *s = get(id);
    if (!s) return 0;
    update(s);
    return (int)s->position;
}

int VoxSeek(int id, int time)
{
    Sound *s = get(id);
    if (!s) return 0;
    update(s);
    s->position = time;
    s->startedAt = nowMs();
    return 1;
}
