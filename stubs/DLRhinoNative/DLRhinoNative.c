/*
 * DLRhinoNative.c - stand-in for the native Twinmotion Direct Link library.
 *
 * The real library (and Twinmotion, the renderer it talks to) is not rebuilt
 * here.  This stand-in exports every entry point DLNativeBridge.cs imports
 * and behaves like the link as the plug-in sees it: Initialize builds the
 * Direct Link menu from the plug-in's localized labels; a synchronizer keeps
 * what InitSyncData gives it; Synchronize drives the plug-in's callbacks
 * (collect objects, create geometry, create camera, progress), keeps one scene
 * per document guid (hierarchy nodes, objects and their meshes, materials,
 * views) and, instead of sending it to Twinmotion, writes that scene as a
 * tab-separated text file <plug-in data folder>/<document guid>.txt.
 *
 * Build: gcc -shared -fPIC -O1 -Wall -o libDLRhinoNative.so DLRhinoNative.c -lpthread
 */

#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define DL_EXPORT __attribute__((visibility("default")))
#define DL_STANDIN_VERSION 10008

/* Problem codes, as DLSyncException.EProblem */
enum { kNoProblem = 0, kBug = 1, kUserCancel = 2, kAppNotInstalled = 3, kAppNotReady = 6, kPortError = 7 };

/* The plug-in's delegates, as Mono passes them (cdecl; strings UTF-8 unless uint16_t) */
typedef void (*MenuCB)(int command);
typedef int (*LocalizeCB)(const char *label, void *outString);
typedef int (*ProgressCB)(const uint16_t *text);
typedef int (*CollectCB)(int syncMode);
typedef int (*GeometryCB)(const char *guid);
typedef int (*CameraCB)(int syncMode);
typedef void (*SubPhaseCB)(const char *label, int subPhase, int max, int current);
typedef int (*SubUpdateCB)(int subPhase, int value);

/* ---- small helpers ---- */

static char *copy(const char *s) {
    size_t n = s ? strlen(s) + 1 : 0;
    return s ? memcpy(malloc(n), s, n) : NULL;
}

static void set_str(char **dst, char *s) { free(*dst); *dst = s; }
static int empty(const char *s) { return !s || !*s; }

/* Absent guids (NULL, empty, Guid.Empty) are kept as NULL. */
static char *guid_copy(const char *g) {
    return empty(g) || strcmp(g, "00000000-0000-0000-0000-000000000000") == 0 ? NULL : copy(g);
}

static void *grow(void *p, int *cap, int need, size_t size) {
    if (need <= *cap) return p;
    while (*cap < need) *cap = *cap ? *cap * 2 : 64;
    return realloc(p, (size_t)*cap * size);
}

typedef struct { float *at; int n, cap; } Floats;  /* growable arrays */
typedef struct { int *at; int n, cap; } Ints;

static void floats_add(Floats *a, const float *p, int n) {
    if (n <= 0) return;
    a->at = grow(a->at, &a->cap, a->n + n, sizeof(float));
    memcpy(a->at + a->n, p, n * sizeof(float));
    a->n += n;
}

static void ints_add(Ints *a, const int *p, int n) {
    if (n <= 0) return;
    a->at = grow(a->at, &a->cap, a->n + n, sizeof(int));
    memcpy(a->at + a->n, p, n * sizeof(int));
    a->n += n;
}

typedef struct { void **at; int n, cap; } List;     /* ordered list of owned items */

static void list_add(List *l, void *p) {
    l->at = grow(l->at, &l->cap, l->n + 1, sizeof(void *));
    l->at[l->n++] = p;
}

static void list_drop(List *l, int i) {
    memmove(l->at + i, l->at + i + 1, (l->n - i - 1) * sizeof(void *));
    l->n--;
}

static void list_clear(List *l, void (*del)(void *)) {
    for (int i = 0; i < l->n; i++) del(l->at[i]);
    free(l->at);
    memset(l, 0, sizeof *l);
}

/* Items looked up by string all start with their "char *id". */
static int list_find(const List *l, const char *id) {
    for (int i = 0; id && i < l->n; i++)
        if (strcmp(*(char **)l->at[i], id) == 0) return i;
    return -1;
}

/* The item with this id, else a new zeroed one of the given size appended to the list. */
static void *list_entry(List *l, const char *id, size_t size, int *created) {
    int i = list_find(l, id);
    void *p;
    if (created) *created = i < 0;
    if (i >= 0) return l->at[i];
    p = calloc(1, size);
    *(char **)p = copy(id);
    list_add(l, p);
    return p;
}

/* UTF-16 (LPWStr) to a new UTF-8 string. */
static char *from16(const uint16_t *s) {
    size_t n = 0;
    char *out, *o;
    if (!s) return NULL;
    while (s[n]) n++;
    out = o = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD;
        if (c < 0x80) { *o++ = (char)c; continue; }
        int more = c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
        *o++ = (char)(((0xFF << (7 - more)) & 0xFF) | (c >> (6 * more)));
        while (more--) *o++ = (char)(0x80 | ((c >> (6 * more)) & 0x3F));
    }
    *o = 0;
    return out;
}

/* UTF-8 to a new UTF-16 string (for the progress callback). */
static uint16_t *to16(const char *s) {
    const unsigned char *p = (const unsigned char *)s;
    uint16_t *out = malloc((strlen(s) + 1) * sizeof(uint16_t)), *o = out;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0, bad = c >= 0x80 && c < 0xC0;
        if (more) c &= 0x3F >> more;
        for (; more && (*p & 0xC0) == 0x80; more--) c = c << 6 | (*p++ & 0x3F);
        if (bad || more || (c >= 0xD800 && c < 0xE000) || c > 0x10FFFF) c = 0xFFFD;
        if (c >= 0x10000) {
            *o++ = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
            c = 0xDC00 + ((c - 0x10000) & 0x3FF);
        }
        *o++ = (uint16_t)c;
    }
    *o = 0;
    return out;
}

static void set_matrix(float *dst, const float *m) {
    static const float identity[16] = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
    memcpy(dst, m ? m : identity, 16 * sizeof(float));
}

/* ---- what is kept ---- */

typedef struct { char *id; } Key;               /* a guid named by AddDeleted / AddModified */
typedef struct { char *id, *parent, *name, *mergekey; uint64_t mergevalue, stamp; } Node;
typedef struct { char *id, *parent, *definition; uint64_t stamp; int ignoreTime; } Decl;   /* declared this run */
typedef struct { char *id, *name; float m[16]; uint64_t stamp; } View;
typedef struct { char *name; int type, clampU, clampV, clampW, alpha; float m[16]; } Texture;

typedef struct {
    char *id, *layer, *definition, *name, *mergekey, *instanceOf;
    uint64_t mergevalue, stamp;
    int optimize, doubleSide, builds, built;
    float m[16];
    Floats v, uv, n;                            /* vertices xyz, uvs, normals xyz */
    Ints t;                                     /* triangles: v0 v1 v2 front back */
} Object;

typedef struct {
    int id, diffuse, ambient, specular, hasSubst, modulate, modulateColor;
    char *name, *guid, *subst;
    uint64_t stamp;
    double reflect, refract, transparency;
    List textures;
} Material;

typedef struct { char *guid; int runs; List nodes, objects, materials, views; } Scene;

typedef struct {
    ProgressCB progress; CollectCB collect; GeometryCB geometry; CameraCB camera;
    SubPhaseCB subPhase; SubUpdateCB subUpdate;
    char *path, *guid, *port;
    uint64_t stamp;
    int merge, floatUV, optimization;
    double scale;
    List scenes;                                /* one per document guid */
    Scene *cur;                                 /* the scene of the running Synchronize */
    List nodes, decls, modified, deleted;       /* what this run receives */
    pthread_mutex_t lock;
    int running, ready, doomed;
} Sync;

typedef struct {
    Sync *sync;
    char *guid;
    float m[16];
    Floats v, uv, n;
    Ints f;                                     /* faces: part v0 v1 v2 front back */
    Ints parts;                                 /* first vertex of each StartMesh part */
} Builder;

typedef struct { char *text; } DLString;        /* filled by DLRhinoNative_SetString */

static void key_free(void *p) { free(((Key *)p)->id); free(p); }
static void texture_free(void *p) { free(((Texture *)p)->name); free(p); }
static void view_free(void *p) { free(((View *)p)->id); free(((View *)p)->name); free(p); }
static void node_free(void *p) { Node *n = p; free(n->id); free(n->parent); free(n->name); free(n->mergekey); free(n); }
static void decl_free(void *p) { Decl *d = p; free(d->id); free(d->parent); free(d->definition); free(d); }

static void object_reset(Object *o) {
    free(o->v.at); free(o->uv.at); free(o->n.at); free(o->t.at); set_str(&o->instanceOf, NULL);
    memset(&o->v, 0, sizeof o->v); memset(&o->uv, 0, sizeof o->uv);
    memset(&o->n, 0, sizeof o->n); memset(&o->t, 0, sizeof o->t);
    o->doubleSide = 0;
    set_matrix(o->m, NULL);
}

static void object_free(void *p) {
    Object *o = p;
    object_reset(o);
    free(o->id); free(o->layer); free(o->definition); free(o->name); free(o->mergekey); free(o);
}

static void material_free(void *p) {
    Material *m = p;
    free(m->name); free(m->guid); free(m->subst); list_clear(&m->textures, texture_free); free(m);
}

static void scene_free(void *p) {
    Scene *s = p;
    list_clear(&s->nodes, node_free); list_clear(&s->objects, object_free);
    list_clear(&s->materials, material_free); list_clear(&s->views, view_free);
    free(s->guid); free(s);
}

static void run_clear(Sync *s) {
    list_clear(&s->nodes, node_free); list_clear(&s->decls, decl_free);
    list_clear(&s->modified, key_free); list_clear(&s->deleted, key_free);
}

static void sync_free(Sync *s) {
    run_clear(s);
    list_clear(&s->scenes, scene_free);
    free(s->path); free(s->guid); free(s->port);
    pthread_mutex_destroy(&s->lock);
    free(s);
}

/* The scene entry points write to: the running one, else the current document's. */
static Scene *scene_of(Sync *s) {
    int i;
    if (!s) return NULL;
    if (s->cur) return s->cur;
    i = list_find(&s->scenes, s->guid);
    return i >= 0 ? s->scenes.at[i] : NULL;
}

static Object *object_get(Scene *sc, const char *id) {
    int created;
    Object *o;
    if (!sc || empty(id)) return NULL;
    o = list_entry(&sc->objects, id, sizeof *o, &created);
    if (created) set_matrix(o->m, NULL);
    return o;
}

/* ---- plug-in level ---- */

static char *gPluginFolder, *gDataFolder;
static MenuCB gMenu;

static char *localized(LocalizeCB fn, const char *label) {
    DLString holder = { NULL };
    if (fn) fn(label, &holder);
    if (!empty(holder.text)) return holder.text;
    free(holder.text);
    return copy(label);
}

DL_EXPORT int DLRhinoNative_Initialize(const uint16_t *inPluginFolder, const uint16_t *inDataFolder,
                                       MenuCB inMenu, LocalizeCB inLocalize) {
    static const char *labels[5] = { "DLNativeMenuTitle", "DLNativeMenuSynchronize",
                                     "DLNativeMenuOptions", "DLNativeMenuHelp", "DLNativeMenuAbout" };
    char *text[5];
    set_str(&gPluginFolder, from16(inPluginFolder));
    set_str(&gDataFolder, from16(inDataFolder));
    gMenu = inMenu;
    for (int i = 0; i < 5; i++) text[i] = localized(inLocalize, labels[i]);
    printf("Direct Link menu \"%s\": 1 %s, 2 %s, 3 %s, 4 %s\n", text[0], text[1], text[2], text[3], text[4]);
    fflush(stdout);
    for (int i = 0; i < 5; i++) free(text[i]);
    return 0;                                   /* light mode */
}

/* Not in the real library: stands for the user picking a Direct Link menu item. */
DL_EXPORT void DLRhinoNative_ChooseMenuItem(int inItem) {
    if (gMenu) gMenu(inItem);
}

DL_EXPORT int DLRhinoNative_GetInfo(void) { return DL_STANDIN_VERSION; }

DL_EXPORT void DLRhinoNative_SetString(void *inStdString, const uint16_t *inString) {
    if (inStdString) set_str(&((DLString *)inStdString)->text, from16(inString));
}

/* ---- synchronizer ---- */

DL_EXPORT void *DLRhinoNative_CreateSynchronizer(ProgressCB inProgress) {
    Sync *s = calloc(1, sizeof *s);
    s->progress = inProgress;
    s->scale = 1.0;
    pthread_mutex_init(&s->lock, NULL);
    return s;
}

DL_EXPORT void DLRhinoNative_DeleteSynchronizer(void *inSync) {
    Sync *s = inSync;
    int running;
    if (!s) return;
    pthread_mutex_lock(&s->lock);
    running = s->running;
    s->doomed = 1;                              /* a running Synchronize frees it when done */
    pthread_mutex_unlock(&s->lock);
    if (!running) sync_free(s);
}

DL_EXPORT int DLRhinoNative_IsConnectionReady(void *inSync) {
    Sync *s = inSync;
    int ready;
    if (!s) return 0;
    pthread_mutex_lock(&s->lock);
    ready = s->ready;
    pthread_mutex_unlock(&s->lock);
    return ready;
}

DL_EXPORT void DLRhinoNative_SetUpCallback(void *inSync, CollectCB inCollect, GeometryCB inGeometry,
                                           CameraCB inCamera, SubPhaseCB inSubPhase, SubUpdateCB inSubUpdate) {
    Sync *s = inSync;
    if (!s) return;
    s->collect = inCollect; s->geometry = inGeometry; s->camera = inCamera;
    s->subPhase = inSubPhase; s->subUpdate = inSubUpdate;
}

/* Starts a sync: what a previous sync received and did not use is forgotten. */
DL_EXPORT void DLRhinoNative_InitSyncData(void *inSync, const uint16_t *inFilePath, const char *inGuid,
                                          uint64_t inLastWriteTimeStamp, int inMergeType, int inFloatUV,
                                          int inOptimization, double inScale, const char *inPort) {
    Sync *s = inSync;
    if (!s || s->running) return;
    set_str(&s->path, from16(inFilePath));
    set_str(&s->guid, copy(inGuid));
    set_str(&s->port, empty(inPort) ? NULL : copy(inPort));
    s->stamp = inLastWriteTimeStamp; s->merge = inMergeType; s->scale = inScale;
    s->floatUV = inFloatUV != 0; s->optimization = inOptimization != 0;
    run_clear(s);
}

DL_EXPORT int DLRhinoNative_QueryGuids(void *inSync) { (void)inSync; return 0; }

/* ---- hierarchy and data nodes ---- */

DL_EXPORT void *DLRhinoNative_CreateHierarchyNode(void *inSync, void *inParentNode, const char *inParentGuid,
                                                  const uint16_t *inName, const char *inGuid, uint64_t inTimeStamp,
                                                  const char *inCollapseKey, uint64_t inCollapseValue) {
    Sync *s = inSync;
    Node *n;
    if (!s || empty(inGuid)) return NULL;
    n = list_entry(&s->nodes, inGuid, sizeof *n, NULL);
    set_str(&n->parent, guid_copy(inParentGuid));
    for (int i = 0; !n->parent && inParentNode && i < s->nodes.n; i++)
        if (s->nodes.at[i] == inParentNode) n->parent = copy(((Node *)inParentNode)->id);
    set_str(&n->name, from16(inName));
    set_str(&n->mergekey, copy(inCollapseKey));
    n->mergevalue = inCollapseValue;
    n->stamp = inTimeStamp;
    return n;
}

DL_EXPORT void DLRhinoNative_CreateDataNode(void *inSync, const char *inObjectGuid, const char *inParentGuid,
                                            const char *inInstanceGuid, uint64_t inTimeStamp, int inIgnoreTime) {
    Sync *s = inSync;
    Decl *d;
    if (!s || empty(inObjectGuid)) return;
    d = list_entry(&s->decls, inObjectGuid, sizeof *d, NULL);
    set_str(&d->parent, guid_copy(inParentGuid));
    set_str(&d->definition, guid_copy(inInstanceGuid));
    d->stamp = inTimeStamp;
    d->ignoreTime = inIgnoreTime != 0;
}

DL_EXPORT void DLRhinoNative_SetDataNode(void *inSync, const char *inObjectGuid, const uint16_t *inName,
                                         int inOptimize, const uint16_t *inCollapseKey, uint64_t inCollapseValue) {
    Object *o = object_get(scene_of(inSync), inObjectGuid);
    if (!o) return;
    set_str(&o->name, from16(inName));
    set_str(&o->mergekey, from16(inCollapseKey));
    o->optimize = inOptimize != 0;
    o->mergevalue = inCollapseValue;
}

DL_EXPORT void DLRhinoNative_SetInstance(void *inSync, const char *inObjectGuid, const char *inInstanceGuid,
                                         const float *inMatrix) {
    Object *o = object_get(scene_of(inSync), inObjectGuid);
    if (!o) return;
    object_reset(o);
    o->instanceOf = guid_copy(inInstanceGuid);
    set_matrix(o->m, inMatrix);
}

static void add_key(void *inSync, int deleted, const char *guid) {
    Sync *s = inSync;
    if (s && !empty(guid)) list_entry(deleted ? &s->deleted : &s->modified, guid, sizeof(Key), NULL);
}

DL_EXPORT void DLRhinoNative_AddDeleted(void *inSync, const char *inObjectGuid) { add_key(inSync, 1, inObjectGuid); }
DL_EXPORT void DLRhinoNative_AddModified(void *inSync, const char *inObjectGuid) { add_key(inSync, 0, inObjectGuid); }

/* ---- views and materials ---- */

DL_EXPORT void DLRhinoNative_SetupView(void *inSync, const uint16_t *inName, const char *inId,
                                       const float *inMatrix, uint64_t inTimeStamp) {
    Scene *sc = scene_of(inSync);
    View *v;
    if (!sc || empty(inId)) return;
    v = list_entry(&sc->views, inId, sizeof *v, NULL);
    set_str(&v->name, from16(inName));
    set_matrix(v->m, inMatrix);
    v->stamp = inTimeStamp;
}

DL_EXPORT void *DLRhinoNative_Material_New(void *inSync, const uint16_t *inName, int inId,
                                           const char *inGuid, uint64_t inTimeStamp) {
    Scene *sc = scene_of(inSync);
    Material *m = NULL;
    if (!sc) return NULL;
    for (int i = 0; i < sc->materials.n && !m; i++)
        if (((Material *)sc->materials.at[i])->id == inId) m = sc->materials.at[i];
    if (m) {                                    /* the same id again replaces the material */
        list_clear(&m->textures, texture_free);
        set_str(&m->subst, NULL);
        m->hasSubst = m->diffuse = m->ambient = m->specular = 0;
        m->reflect = m->refract = m->transparency = 0;
    } else {
        m = calloc(1, sizeof *m);
        m->id = inId;
        list_add(&sc->materials, m);
    }
    set_str(&m->name, from16(inName));
    set_str(&m->guid, guid_copy(inGuid));
    m->stamp = inTimeStamp;
    return m;
}

DL_EXPORT void DLRhinoNative_Material_SetValues(void *inMaterial, int inDiffuse, int inAmbient, int inSpecular,
                                                double inReflexion, double inRefraction, double inTransparency) {
    Material *m = inMaterial;
    if (!m) return;
    m->diffuse = inDiffuse; m->ambient = inAmbient; m->specular = inSpecular;
    m->reflect = inReflexion; m->refract = inRefraction; m->transparency = inTransparency;
}

DL_EXPORT void DLRhinoNative_Material_SetTextures(void *inMaterial, const uint16_t *inTextureName, int inTextureType,
                                                  int inClampU, int inClampV, int inClampW, int inAlphaTransparency,
                                                  const float *inMatrix) {
    Material *m = inMaterial;
    Texture *t;
    if (!m) return;
    t = calloc(1, sizeof *t);
    t->name = inTextureName ? from16(inTextureName) : copy("");
    t->type = inTextureType; t->alpha = inAlphaTransparency != 0;
    t->clampU = inClampU != 0; t->clampV = inClampV != 0; t->clampW = inClampW != 0;
    set_matrix(t->m, inMatrix);
    list_add(&m->textures, t);
}

DL_EXPORT void DLRhinoNative_Material_SetSubstitution(void *inMaterial, const char *inGuid, int inModulate,
                                                      int inModulateColor) {
    Material *m = inMaterial;
    if (!m) return;
    m->hasSubst = 1;
    set_str(&m->subst, copy(inGuid));
    m->modulate = inModulate != 0;
    m->modulateColor = inModulateColor;
}

/* ---- object builder ---- */

DL_EXPORT void *DLRhinoNative_ObjectBuilder_New(void *inSync, const char *inGuid, const float *inMatrix) {
    static const int first = 0;
    Builder *b;
    if (!scene_of(inSync) || empty(inGuid)) return NULL;
    b = calloc(1, sizeof *b);
    b->sync = inSync;
    b->guid = copy(inGuid);
    set_matrix(b->m, inMatrix);
    ints_add(&b->parts, &first, 1);
    return b;
}

DL_EXPORT void DLRhinoNative_ObjectBuilder_Delete(void *inBuilder) {
    Builder *b = inBuilder;
    if (!b) return;
    free(b->guid); free(b->v.at); free(b->uv.at); free(b->n.at); free(b->f.at); free(b->parts.at); free(b);
}

/* Each StartMesh begins a part: the face indices that follow count from its first vertex. */
DL_EXPORT void DLRhinoNative_ObjectBuilder_StartMesh(void *inBuilder, int nbVertices, int nbFaces, int nbUVs, int nbNormals) {
    Builder *b = inBuilder;
    int first;
    if (!b) return;
    first = b->v.n / 3;
    if (b->v.n > 0 || b->f.n > 0) ints_add(&b->parts, &first, 1);
    if (nbVertices > 0) b->v.at = grow(b->v.at, &b->v.cap, b->v.n + nbVertices * 3, sizeof(float));
    if (nbFaces > 0) b->f.at = grow(b->f.at, &b->f.cap, b->f.n + nbFaces * 6, sizeof(int));
    if (nbUVs > 0) b->uv.at = grow(b->uv.at, &b->uv.cap, b->uv.n + nbUVs * 6, sizeof(float));
    if (nbNormals > 0) b->n.at = grow(b->n.at, &b->n.cap, b->n.n + nbNormals * 3, sizeof(float));
}

DL_EXPORT void DLRhinoNative_ObjectBuilder_AddVertice(void *inBuilder, float x, float y, float z) {
    float p[3] = { x, y, z };
    if (inBuilder) floats_add(&((Builder *)inBuilder)->v, p, 3);
}

DL_EXPORT void DLRhinoNative_ObjectBuilder_AddFace(void *inBuilder, int v0, int v1, int v2, int inFrontMatId, int inBackMatId) {
    Builder *b = inBuilder;
    if (!b) return;
    int f[6] = { b->parts.n - 1, v0, v1, v2, inFrontMatId, inBackMatId };
    ints_add(&b->f, f, 6);
}

/* AddUV gives one uv coordinate, AddUVFace the three of a triangle. */
DL_EXPORT void DLRhinoNative_ObjectBuilder_AddUV(void *inBuilder, float u, float v) {
    float p[2] = { u, v };
    if (inBuilder) floats_add(&((Builder *)inBuilder)->uv, p, 2);
}

DL_EXPORT void DLRhinoNative_ObjectBuilder_AddUVFace(void *inBuilder, float u0, float v0, float u1, float v1, float u2, float v2) {
    float p[6] = { u0, v0, u1, v1, u2, v2 };
    if (inBuilder) floats_add(&((Builder *)inBuilder)->uv, p, 6);
}

DL_EXPORT void DLRhinoNative_ObjectBuilder_AddNormal(void *inBuilder, float x, float y, float z) {
    float p[3] = { x, y, z };
    if (inBuilder) floats_add(&((Builder *)inBuilder)->n, p, 3);
}

/* Checks the faces, then appends the mesh to the scene object (parts and builders add up). */
DL_EXPORT int DLRhinoNative_ObjectBuilder_Finish(void *inBuilder, int inDoubleSide) {
    Builder *b = inBuilder;
    Object *o;
    int nv, *parts;
    if (!b) return kBug;
    nv = b->v.n / 3;
    parts = b->parts.at;
    for (int i = 0; i < b->f.n; i += 6) {
        int *f = b->f.at + i, p = f[0];
        int count = (p + 1 < b->parts.n ? parts[p + 1] : nv) - parts[p];
        for (int k = 1; k <= 3; k++)
            if (f[k] < 0 || f[k] >= count) return kBug;
    }
    if (!(o = object_get(scene_of(b->sync), b->guid))) return kBug;
    if (o->instanceOf) object_reset(o);
    for (int i = 0; i < b->f.n; i += 6) {
        int *f = b->f.at + i, base = o->v.n / 3 + parts[f[0]];
        int t[5] = { base + f[1], base + f[2], base + f[3], f[4], f[5] };
        ints_add(&o->t, t, 5);
    }
    floats_add(&o->v, b->v.at, b->v.n);
    floats_add(&o->uv, b->uv.at, b->uv.n);
    floats_add(&o->n, b->n.at, b->n.n);
    o->doubleSide = inDoubleSide != 0;
    memcpy(o->m, b->m, sizeof o->m);
    b->v.n = b->uv.n = b->n.n = b->f.n = 0;     /* handed over: a second Finish adds nothing */
    b->parts.n = 1;
    return kNoProblem;
}

/* ---- the scene file ---- */

static void put_value(FILE *f, const char *s) {
    for (; s && *s; s++) fputc(*s == '\t' || *s == '\n' || *s == '\r' ? ' ' : *s, f);
}

static void put(FILE *f, const char *key, const char *value) {
    fprintf(f, "\t%s=", key);
    if (value) put_value(f, value);
    else fputc('-', f);
}

static void put_matrix(FILE *f, const char *key, const float *m) {
    fprintf(f, "\t%s=", key);
    for (int i = 0; i < 16; i++) fprintf(f, i ? ",%.7g" : "%.7g", m[i]);
}

static void put_color(FILE *f, const char *key, int argb) {
    fprintf(f, "\t%s=%06x", key, (unsigned)argb & 0xFFFFFFu);
}

static int cmp_int(const void *a, const void *b) {
    return (*(const int *)a > *(const int *)b) - (*(const int *)a < *(const int *)b);
}

/* The distinct front (column 3) or back (column 4) material ids of the triangles, ascending; negative = none. */
static void put_materials(FILE *f, const char *key, const Object *o, int column) {
    int *ids = malloc(((size_t)o->t.n / 5 + 1) * sizeof(int)), n = 0, shown = 0;
    for (int i = 0; i < o->t.n; i += 5)
        if (o->t.at[i + column] >= 0) ids[n++] = o->t.at[i + column];
    qsort(ids, n, sizeof(int), cmp_int);
    fprintf(f, "\t%s=", key);
    for (int i = 0; i < n; i++)
        if (i == 0 || ids[i] != ids[i - 1]) fprintf(f, shown++ ? ",%d" : "%d", ids[i]);
    if (n == 0) fputc('-', f);
    free(ids);
}

static void write_lines(FILE *f, Sync *s, Scene *sc, int mode) {
    fputs("document", f);
    put(f, "id", sc->guid);
    put(f, "path", s->path);
    fprintf(f, "\tmerge=%d\tfloatuv=%d\toptimization=%d\tscale=%.15g", s->merge, s->floatUV, s->optimization, s->scale);
    put(f, "port", s->port);
    fprintf(f, "\tstamp=%llu\tmode=%d\truns=%d\n", (unsigned long long)s->stamp, mode, sc->runs);
    for (int i = 0; i < sc->nodes.n; i++) {
        Node *n = sc->nodes.at[i];
        fputs("node", f);
        put(f, "id", n->id); put(f, "parent", n->parent); put(f, "name", n->name); put(f, "mergekey", n->mergekey);
        fprintf(f, "\tmergevalue=%llu\n", (unsigned long long)n->mergevalue);
    }
    for (int i = 0; i < sc->objects.n; i++) {
        Object *o = sc->objects.at[i];
        fputs("object", f);
        put(f, "id", o->id); put(f, "layer", o->layer); put(f, "definition", o->definition);
        put(f, "name", o->name); put(f, "mergekey", o->mergekey);
        fprintf(f, "\tmergevalue=%llu\tbuilds=%d", (unsigned long long)o->mergevalue, o->builds);
        if (o->instanceOf) put(f, "instanceof", o->instanceOf);
        else {
            fprintf(f, "\tvertices=%d\ttriangles=%d\tuvs=%d\tnormals=%d", o->v.n / 3, o->t.n / 5, o->uv.n / 2, o->n.n / 3);
            put_materials(f, "materials", o, 3);
            put_materials(f, "backmaterials", o, 4);
            fprintf(f, "\tdoublesided=%d", o->doubleSide);
        }
        put_matrix(f, "transform", o->m);
        fputc('\n', f);
    }
    for (int i = 0; i < sc->materials.n; i++) {
        Material *m = sc->materials.at[i];
        fprintf(f, "material\tid=%d", m->id);
        put(f, "name", m->name); put(f, "guid", m->guid);
        put_color(f, "diffuse", m->diffuse); put_color(f, "ambient", m->ambient); put_color(f, "specular", m->specular);
        fprintf(f, "\treflectivity=%.15g\trefraction=%.15g\ttransparency=%.15g", m->reflect, m->refract, m->transparency);
        for (int k = 0; k < m->textures.n; k++) {
            fputs("\ttexture=", f);
            put_value(f, ((Texture *)m->textures.at[k])->name);
            fprintf(f, ":%d", ((Texture *)m->textures.at[k])->type);
        }
        if (m->hasSubst) {
            fputs("\tsubstitution=", f);
            put_value(f, m->subst ? m->subst : "-");
            fprintf(f, ":%d:%06x", m->modulate, (unsigned)m->modulateColor & 0xFFFFFFu);
        }
        fputc('\n', f);
    }
    for (int i = 0; i < sc->views.n; i++) {
        View *v = sc->views.at[i];
        fputs("view", f);
        put(f, "id", v->id); put(f, "name", v->name); put_matrix(f, "matrix", v->m);
        fputc('\n', f);
    }
}

/* Writes <data folder>/<guid>.txt through a temporary file; kAppNotInstalled when it cannot. */
static int write_scene(Sync *s, Scene *sc, int mode) {
    size_t len;
    char *file, *tmp;
    FILE *f;
    int rc = kAppNotInstalled;
    if (empty(gDataFolder)) return rc;
    len = strlen(gDataFolder) + strlen(sc->guid) + 16;
    file = malloc(len);
    tmp = malloc(len);
    snprintf(file, len, "%s/%s.txt", gDataFolder, sc->guid);
    snprintf(tmp, len, "%s.tmp", file);
    if ((f = fopen(tmp, "w"))) {
        write_lines(f, s, sc, mode);
        int failed = ferror(f);
        if (fclose(f) == 0 && !failed && rename(tmp, file) == 0) rc = kNoProblem;
        else remove(tmp);
    }
    free(file); free(tmp);
    return rc;
}

/* ---- Synchronize ---- */

static void notify(Sync *s, const char *fmt, ...) {
    char text[512];
    uint16_t *w;
    va_list ap;
    if (!s->progress) return;
    va_start(ap, fmt);
    vsnprintf(text, sizeof text, fmt, ap);
    va_end(ap);
    w = to16(text);
    s->progress(w);
    free(w);
}

static void phase(Sync *s, const char *label, int max) {
    if (s->subPhase) s->subPhase(label, 1, max, 0);
}

static int step(Sync *s, int value) {
    return s->subUpdate && s->subUpdate(1, value) != 0 ? kUserCancel : kNoProblem;
}

/* No port, or a decimal number from 1 to 65535. */
static int port_ok(const char *port) {
    long value = 0;
    if (!port) return 1;
    for (const char *p = port; *p; p++) {
        if (*p < '0' || *p > '9' || (value = value * 10 + (*p - '0')) > 65535) return 0;
    }
    return value >= 1;
}

/* Drops the objects named by AddDeleted and, if undeclared is set, those not declared this run. */
static void drop_objects(Sync *s, Scene *sc, int undeclared) {
    for (int i = sc->objects.n - 1; i >= 0; i--) {
        Object *o = sc->objects.at[i];
        if (list_find(&s->deleted, o->id) >= 0 || (undeclared && list_find(&s->decls, o->id) < 0)) {
            object_free(o);
            list_drop(&sc->objects, i);
        }
    }
}

static int run(Sync *s, Scene *sc, int mode) {
    Decl **build;
    int n = 0, rc;

    notify(s, "Synchronize %s mode %d", sc->guid, mode);
    phase(s, "DLNativeConnect", 1);
    if (!port_ok(s->port)) return kPortError;
    if ((rc = step(s, 1))) return rc;

    phase(s, "DLNativeSelect", 1);
    if (s->collect && (rc = s->collect(mode))) return rc;
    if ((rc = step(s, 1))) return rc;

    /* A declared object is (re)built when new, stamped differently, modified or time-ignoring. */
    drop_objects(s, sc, 1);
    build = malloc(((size_t)s->decls.n + 1) * sizeof *build);
    for (int i = 0; i < s->decls.n; i++) {
        Decl *d = s->decls.at[i];
        Object *o;
        if (list_find(&s->deleted, d->id) >= 0) continue;
        o = object_get(sc, d->id);
        set_str(&o->layer, copy(d->parent));
        set_str(&o->definition, copy(d->definition));
        if (!o->built || o->stamp != d->stamp || d->ignoreTime || list_find(&s->modified, d->id) >= 0)
            build[n++] = d;
    }
    phase(s, "DLNativeCreateGeometry", n);
    for (int i = 0; i < n && !rc; i++) {
        Object *o = object_get(sc, build[i]->id);
        object_reset(o);                        /* a rebuild replaces the previous mesh */
        o->built = 0;
        if (s->geometry && (rc = s->geometry(build[i]->id))) break;
        o = object_get(sc, build[i]->id);
        o->builds++;
        o->built = 1;
        o->stamp = build[i]->stamp;
        rc = step(s, i + 1);
    }
    free(build);
    if (rc) return rc;

    if (s->camera && (rc = s->camera(mode))) return rc;

    phase(s, "DLNativeSend", 1);
    if ((rc = step(s, 1))) return rc;
    drop_objects(s, sc, 0);                     /* AddDeleted received late */
    list_clear(&sc->nodes, node_free);          /* this run's hierarchy replaces the previous one */
    sc->nodes = s->nodes;
    memset(&s->nodes, 0, sizeof s->nodes);
    sc->runs++;
    if ((rc = write_scene(s, sc, mode))) return rc;
    notify(s, "Synchronize %s done: %d objects built", sc->guid, n);
    return kNoProblem;
}

DL_EXPORT int DLRhinoNative_Synchronize(void *inSync) {
    Sync *s = inSync;
    int rc, doomed;
    if (!s) return kBug;
    pthread_mutex_lock(&s->lock);
    rc = s->running ? kAppNotReady : kNoProblem;
    s->running = 1;
    pthread_mutex_unlock(&s->lock);
    if (rc) return rc;

    if (empty(s->guid) || strchr(s->guid, '/') || s->guid[0] == '.') rc = kBug;
    else {
        int i = list_find(&s->scenes, s->guid), mode = i < 0;   /* 1: full sync of a new scene */
        Scene *sc = i < 0 ? list_entry(&s->scenes, s->guid, sizeof(Scene), NULL) : s->scenes.at[i];
        s->cur = sc;
        rc = run(s, sc, mode);
        s->cur = NULL;
        if (rc && mode == 1) {                  /* a failed full sync leaves no scene: the retry is full */
            list_drop(&s->scenes, list_find(&s->scenes, sc->guid));
            scene_free(sc);
        }
    }
    run_clear(s);

    pthread_mutex_lock(&s->lock);
    s->running = 0;
    if (rc == kNoProblem) s->ready = 1;
    doomed = s->doomed;
    pthread_mutex_unlock(&s->lock);
    if (doomed) sync_free(s);
    return rc;
}
