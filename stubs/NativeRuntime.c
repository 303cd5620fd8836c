/*
 * Stand-in for the native engine N3 and its runtime, which are not part of this repository.
 * It draws nothing: it keeps the state that LightEditorCLR hands the engine, and prints one line
 * for each frame that it is asked to render. Built by NativeRuntime.targets into NativeRuntime.dll.
 *
 * LightEditorCLR keeps native pointers in 4-byte int fields, so every block of this heap lies
 * below 2 GB.
 */
#define _GNU_SOURCE
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>

/* ---- heap ---- */

enum { ARENA_SIZE = 64 << 20 };

typedef struct Block { size_t size; struct Block *next; } Block;

static char *arena, *arenaTop;
static Block *freeBlocks;

static void OpenArena(void)
{
    for (uintptr_t hint = 0x10000000u; hint + ARENA_SIZE <= 0x80000000u; hint += ARENA_SIZE) {
        void *p = mmap((void *)hint, ARENA_SIZE, PROT_READ | PROT_WRITE,
                       MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_FIXED_NOREPLACE, -1, 0);
        if (p == (void *)hint) {
            arena = arenaTop = p;
            return;
        }
        if (p != MAP_FAILED)
            munmap(p, ARENA_SIZE);
    }
    fprintf(stderr, "NativeRuntime: no free address range below 2 GB for the heap\n");
    abort();
}

/* A zeroed block; a freed block of at least the size is taken again first. */
void *AllocateHeapBlock(unsigned size)
{
    size = (size + 15u) & ~15u;
    for (Block **link = &freeBlocks; *link; link = &(*link)->next) {
        Block *b = *link;
        if (b->size >= size) {
            *link = b->next;
            memset(b + 1, 0, b->size);
            return b + 1;
        }
    }
    if (!arena)
        OpenArena();
    if (arenaTop + sizeof(Block) + size > arena + ARENA_SIZE) {
        fprintf(stderr, "NativeRuntime: no heap left below 2 GB\n");
        abort();
    }
    Block *b = (Block *)arenaTop;
    arenaTop += sizeof(Block) + size;
    b->size = size;
    return b + 1;
}

void delete(void *p)
{
    if (p) {
        Block *b = (Block *)p - 1;
        b->next = freeBlocks;
        freeBlocks = b;
    }
}

/* ---- engine ---- */

typedef struct Camera { float pitch, yaw, zoom, strafe; } Camera;
typedef struct RenderTargets { Camera *collectorCamera; } RenderTargets;
typedef struct Renderer {
    int frames;
    float elapsedTime;
    Camera *camera;
    RenderTargets targets;
    float ssao[4];
    float hdr[6];
} Renderer;

/* Module1.GetRenderer and Module1.GetLightMeshRenderTargetHelper */
enum { RENDERER_AT = 388, LIGHT_MESH_AT = 872 };
_Static_assert(sizeof(Renderer) <= LIGHT_MESH_AT, "the renderer ends before its light mesh flag");

static void *engine;

void *CreateEngine(void)
{
    engine = AllocateHeapBlock(RENDERER_AT + LIGHT_MESH_AT + 1);
    return engine;
}

void *CreateCameraInstance(void) { return AllocateHeapBlock(sizeof(Camera)); }

void SetRendererElapsedTime(Renderer *r, float ms) { r->elapsedTime = ms; }
void SetRendererCamera(Renderer *r, Camera *camera) { r->camera = camera; }
RenderTargets *GetRenderTargets(Renderer *r) { return &r->targets; }
void SetCollectorCamera(RenderTargets *t, Camera *camera) { t->collectorCamera = camera; }
int GetFrameCount(Renderer *r) { return r->frames; }

void SetCameraPitch(Camera *c, float v) { c->pitch = v; }
void SetCameraYaw(Camera *c, float v) { c->yaw = v; }
void SetCameraZoom(Camera *c, float v) { c->zoom = v; }
void SetCameraStrafe(Camera *c, float v) { c->strafe = v; }

void EnableLightMesh(unsigned char *flag, unsigned char on) { *flag = on; }

void SetSSAO(Renderer *r, float scale, float radius, float bias, float intensity)
{
    r->ssao[0] = scale; r->ssao[1] = radius; r->ssao[2] = bias; r->ssao[3] = intensity;
}

void SetHDRandBloom(Renderer *r, float exposure, float lumMin, float lumMax, float threshold,
                    float factor, float emissive)
{
    float *h = r->hdr;
    h[0] = exposure; h[1] = lumMin; h[2] = lumMax; h[3] = threshold; h[4] = factor; h[5] = emissive;
}

unsigned char IsFontSystemReady(void) { return engine != NULL; }

void ReleaseAllFonts(void)
{
    printf("fonts released\n");
    fflush(stdout);
}

void ResetRoom(void *room) { (void)room; }

/* ---- AI graph: a node's id at 0 and links at 12, an edge's two ends at 4 ---- */

void ResetNodeLinks(int *node) { node[3] = node[4] = -1; }
void ConnectNodeEdge(int *node, int *edge) { edge[2] = node[0]; }
void ClearEdgeLinks(int *edge) { edge[1] = edge[2] = -1; }

/* ---- frames ---- */

/* A list header: the element pointer (an int) at 0 and the count (a ushort) at 6. */
static int Count(const void *list) { return *(const unsigned short *)((const char *)list + 6); }
static char *Item(const void *list, int i, int size)
{
    return (char *)(intptr_t)*(const int *)list + (size_t)i * size;
}

void RenderFrame(Renderer *r, float seconds, void *points, void *spots, void *decals, void *nodes,
                 void *edges, unsigned char rooms)
{
    r->frames++;
    printf("frame %d (%.3f s): %d point lights, %d spot lights, %d decals [", r->frames, seconds,
           Count(points), Count(spots), Count(decals));
    for (int i = 0; i < Count(decals); i++) {
        const char *id = (const char *)(intptr_t)*(int *)(Item(decals, i, 88) + 52);
        printf("%s%s", i ? ", " : "", id ? id : "");
    }
    printf("], %d nodes, %d edges, rooms %s, light meshes %s, elapsed %.2f ms, ", Count(nodes),
           Count(edges), rooms ? "on" : "off", ((unsigned char *)r)[LIGHT_MESH_AT] ? "on" : "off",
           r->elapsedTime);
    if (r->camera)
        printf("camera pitch %.2f yaw %.2f zoom %.2f strafe %.2f, ", r->camera->pitch,
               r->camera->yaw, r->camera->zoom, r->camera->strafe);
    else
        printf("no camera, ");
    printf("ssao %.2f %.2f %.2f %.2f, hdr %.2f %.2f %.2f %.2f %.2f %.2f\n", r->ssao[0], r->ssao[1],
           r->ssao[2], r->ssao[3], r->hdr[0], r->hdr[1], r->hdr[2], r->hdr[3], r->hdr[4], r->hdr[5]);
    fflush(stdout);
}
