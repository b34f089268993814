/*
 * Stand-in for the native renderer library CoherentUI_Native. It renders nothing: it keeps each
 * view's state in a struct and answers from it, so that the managed View runs on this machine.
 * A page "loads" when its path names an existing file. Callbacks run at once, on the caller's
 * thread. A zero handle gets 0, false or null. Strings returned to .NET are malloc'd copies,
 * which its marshaller frees.
 */
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef void (*Callback)(int id);

typedef struct {
    int errorCode;
    char *error;
} ViewError;

typedef struct {
    int showImmediately, inputState, clickThrough, transparent, scaleToFit, webGL;
    unsigned width, height, x, y;
} ViewInfo;

typedef struct {
    char *name;
    Callback callback;
    int id, isEvent;
} Binding;

typedef struct {
    ViewInfo info;
    unsigned id;
    int intercept, loadedEverything;
    char *requested, *loaded, *failed;
    char **history;
    int historyCount, historyPos;
    Binding *bindings;
    int bindingCount;
    int binder;
} View;

static unsigned lastViewId;

static char *copy(const char *s) { return s ? strdup(s) : NULL; }

static void set(char **field, const char *s) {
    char *c = copy(s);
    free(*field);
    *field = c;
}

/* Records the request; the path loads when it names an existing file. */
static int load(View *v, const char *path) {
    int ok = path && access(path, F_OK) == 0;
    set(&v->requested, path);
    set(ok ? &v->loaded : &v->failed, path);
    v->loadedEverything = ok;
    return ok;
}

static void clear(View *v) {
    for (int i = 0; i < v->bindingCount; i++) free(v->bindings[i].name);
    free(v->bindings);
    v->bindings = NULL;
    v->bindingCount = 0;
    for (int i = 0; i < v->historyCount; i++) free(v->history[i]);
    free(v->history);
    v->history = NULL;
    v->historyCount = 0;
    v->historyPos = -1;
}

void View_Load(View *v, const char *path) {
    if (!v || !load(v, path)) return;
    for (int i = v->historyPos + 1; i < v->historyCount; i++) free(v->history[i]);
    v->historyCount = v->historyPos + 1;
    v->history = realloc(v->history, (v->historyCount + 1) * sizeof(char *));
    v->history[v->historyCount++] = copy(path);
    v->historyPos = v->historyCount - 1;
}

void *new_View(ViewInfo *info, const char *path) {
    View *v = calloc(1, sizeof(View));
    if (info) v->info = *info;
    v->id = ++lastViewId;
    v->historyPos = -1;
    View_Load(v, path);
    return v;
}

void View_Destroy(View *v) {
    if (!v) return;
    clear(v);
    v->info.showImmediately = 0;
}

void delete_View(View *v) {
    if (!v) return;
    clear(v);
    free(v->requested);
    free(v->loaded);
    free(v->failed);
    free(v);
}

unsigned View_GetWidth(View *v) { return v ? v->info.width : 0; }
unsigned View_GetHeight(View *v) { return v ? v->info.height : 0; }
void View_SetShow(View *v, int show) { if (v) v->info.showImmediately = show; }
int View_IsShowing(View *v) { return v ? v->info.showImmediately : 0; }
void View_Move(View *v, unsigned x, unsigned y) { if (v) { v->info.x = x; v->info.y = y; } }
void View_Resize(View *v, unsigned w, unsigned h) { if (v) { v->info.width = w; v->info.height = h; } }
int View_IsTransparent(View *v) { return v ? v->info.transparent : 0; }
int View_SupportsClickThrough(View *v) { return v ? v->info.clickThrough : 0; }
int View_HasLoadedEverything(View *v) { return v ? v->loadedEverything : 0; }
char *View_GetCurentViewPath(View *v) { return v && v->historyPos >= 0 ? copy(v->history[v->historyPos]) : NULL; }
char *View_GetLastRequestedPath(View *v) { return v ? copy(v->requested) : NULL; }
char *View_GetLastLoadedPath(View *v) { return v ? copy(v->loaded) : NULL; }
char *View_GetLastFailedPath(View *v) { return v ? copy(v->failed) : NULL; }
unsigned View_GetId(View *v) { return v ? v->id : 0; }
void View_InterceptURLRequests(View *v, int intercept) { if (v) v->intercept = intercept; }
void View_SetInputState(View *v, int state) { if (v) v->info.inputState = state; }
int View_GetInputState(View *v) { return v ? v->info.inputState : 0; }
void *View_GetBinder(View *v) { return v ? &v->binder : NULL; }
void View_DispatchKeyEventInternal(View *v, int state, int character) { }

void View_Reload(View *v, int ignoreCache) {
    if (v && v->historyPos >= 0) load(v, v->history[v->historyPos]);
}

void View_GoBack(View *v) {
    if (v && v->historyPos > 0) load(v, v->history[--v->historyPos]);
}

void View_GoForward(View *v) {
    if (v && v->historyPos + 1 < v->historyCount) load(v, v->history[++v->historyPos]);
}

static void bind(View *v, const char *name, Callback callback, int id, int isEvent) {
    if (!v || !name) return;
    v->bindings = realloc(v->bindings, (v->bindingCount + 1) * sizeof(Binding));
    v->bindings[v->bindingCount++] = (Binding){ copy(name), callback, id, isEvent };
}

void View_BindCallInternal(View *v, const char *name, Callback callback, int id) { bind(v, name, callback, id, 0); }
void View_RegisterForEventInternal(View *v, const char *name, Callback callback, int id) { bind(v, name, callback, id, 1); }

/* Calls every callback bound under name, by index, as a callback may bind more. */
static void fire(View *v, const char *name, size_t length, int isEvent) {
    for (int i = 0; v && i < v->bindingCount; i++) {
        Binding b = v->bindings[i];
        if (b.isEvent == isEvent && strlen(b.name) == length && strncmp(b.name, name, length) == 0)
            b.callback(b.id);
    }
}

void View_TriggerEvent(View *v, const char *name) {
    if (name) fire(v, name, strlen(name), 1);
}

/* Runs only scripts of the form "name()", which call the call bound under name. */
void View_ExecuteScript(View *v, const char *script) {
    size_t n = script ? strlen(script) : 0;
    if (n > 2 && strcmp(script + n - 2, "()") == 0) fire(v, script, n - 2, 0);
}

void *new_ViewError(void) { return calloc(1, sizeof(ViewError)); }
void delete_ViewError(ViewError *e) { if (e) { free(e->error); free(e); } }
int ViewError_ErrorCode_get(ViewError *e) { return e ? e->errorCode : 0; }
void ViewError_ErrorCode_set(ViewError *e, int value) { if (e) e->errorCode = value; }
char *ViewError_Error_get(ViewError *e) { return e ? copy(e->error) : NULL; }
void ViewError_Error_set(ViewError *e, const char *value) { if (e) set(&e->error, value); }

void *new_ViewInfo(void) { return calloc(1, sizeof(ViewInfo)); }
void delete_ViewInfo(ViewInfo *i) { free(i); }

#define FIELD(type, name, field) \
    type ViewInfo_##name##_get(ViewInfo *i) { return i ? i->field : 0; } \
    void ViewInfo_##name##_set(ViewInfo *i, type value) { if (i) i->field = value; }
FIELD(int, ShowImmediately, showImmediately)
FIELD(int, InitialInputState, inputState)
FIELD(unsigned, Width, width)
FIELD(unsigned, Height, height)
FIELD(unsigned, X, x)
FIELD(unsigned, Y, y)
FIELD(int, SupportClickThrough, clickThrough)
FIELD(int, IsTransparent, transparent)
FIELD(int, ScaleToFit, scaleToFit)
FIELD(int, EnableWebGLSupport, webGL)
