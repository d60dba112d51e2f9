/* Stand-in for libobjc (the Objective-C runtime): classes, selectors, methods, associated objects
   and imp_implementationWithBlock, enough for the module's P/Invokes and the iOS stand-in. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

typedef intptr_t (*IMP)(intptr_t, intptr_t, intptr_t, intptr_t, intptr_t, intptr_t);
typedef struct method { const char *sel; IMP imp; struct method *next; } method;
typedef struct objc_class { const char *name; struct objc_class *super; method *methods; struct objc_class *next; } objc_class;
typedef struct assoc { intptr_t obj, key, value; struct assoc *next; } assoc;
typedef struct block { void *isa; int flags, reserved; void *invoke; void *descriptor; void *context; } block;
typedef struct sel_entry { char *name; struct sel_entry *next; } sel_entry;

static objc_class *classes;
static sel_entry *selectors;
static assoc *assocs;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

const char *sel_registerName(const char *name) {
    pthread_mutex_lock(&lock);
    sel_entry *s = selectors;
    while (s && strcmp(s->name, name)) s = s->next;
    if (!s) { s = calloc(1, sizeof *s); s->name = strdup(name); s->next = selectors; selectors = s; }
    pthread_mutex_unlock(&lock);
    return s->name;
}

objc_class *objc_getClass(const char *name) {
    for (objc_class *c = classes; c; c = c->next) if (!strcmp(c->name, name)) return c;
    return 0;
}
objc_class *objc_allocateClassPair(objc_class *super, const char *name, size_t extra) {
    (void)extra;
    if (objc_getClass(name)) return 0;
    objc_class *c = calloc(1, sizeof *c);
    c->name = strdup(name); c->super = super;
    return c;
}
void objc_registerClassPair(objc_class *c) { c->next = classes; classes = c; }

static method *own_method(objc_class *c, const char *sel) {
    for (method *m = c->methods; m; m = m->next) if (m->sel == sel) return m;
    return 0;
}
method *class_getInstanceMethod(objc_class *c, const char *sel) {
    for (; c; c = c->super) { method *m = own_method(c, sel); if (m) return m; }
    return 0;
}
int class_addMethod(objc_class *c, const char *sel, IMP imp, const char *types) {
    (void)types;
    if (!c || own_method(c, sel)) return 0;
    method *m = calloc(1, sizeof *m);
    m->sel = sel; m->imp = imp; m->next = c->methods; c->methods = m;
    return 1;
}
IMP method_getImplementation(method *m) { return m ? m->imp : 0; }
IMP method_setImplementation(method *m, IMP imp) { IMP old = m->imp; m->imp = imp; return old; }

void objc_setAssociatedObject(intptr_t obj, intptr_t key, intptr_t value, uintptr_t policy) {
    (void)policy;
    pthread_mutex_lock(&lock);
    assoc **p = &assocs;
    while (*p && ((*p)->obj != obj || (*p)->key != key)) p = &(*p)->next;
    if (*p && value) (*p)->value = value;
    else if (*p) { assoc *dead = *p; *p = dead->next; free(dead); }
    else if (value) {
        assoc *a = calloc(1, sizeof *a);
        a->obj = obj; a->key = key; a->value = value; a->next = assocs; assocs = a;
    }
    pthread_mutex_unlock(&lock);
}
intptr_t objc_getAssociatedObject(intptr_t obj, intptr_t key) {
    intptr_t value = 0;
    pthread_mutex_lock(&lock);
    for (assoc *a = assocs; a; a = a->next) if (a->obj == obj && a->key == key) { value = a->value; break; }
    pthread_mutex_unlock(&lock);
    return value;
}
void objc_removeAssociatedObjects(intptr_t obj) {
    pthread_mutex_lock(&lock);
    for (assoc **p = &assocs; *p;)
        if ((*p)->obj == obj) { assoc *dead = *p; *p = dead->next; free(dead); } else p = &(*p)->next;
    pthread_mutex_unlock(&lock);
}

/* imp_implementationWithBlock: a fixed pool of trampolines; each calls its block's invoke with the
   block and self, dropping _cmd as Objective-C does. */
typedef intptr_t (*INVOKE)(block *, intptr_t, intptr_t, intptr_t, intptr_t, intptr_t);
#define POOL 256
static block *pool[POOL];
static int used;
#define T(a, b, c, d) static intptr_t t##a##b##c##d(intptr_t self, intptr_t cmd, intptr_t x, intptr_t y, intptr_t z, intptr_t w) \
    { (void)cmd; block *bl = pool[a * 64 + b * 16 + c * 4 + d]; return ((INVOKE)bl->invoke)(bl, self, x, y, z, w); }
#define T4(a, b, c) T(a, b, c, 0) T(a, b, c, 1) T(a, b, c, 2) T(a, b, c, 3)
#define T16(a, b) T4(a, b, 0) T4(a, b, 1) T4(a, b, 2) T4(a, b, 3)
#define T64(a) T16(a, 0) T16(a, 1) T16(a, 2) T16(a, 3)
T64(0) T64(1) T64(2) T64(3)
#define A4(a, b, c) t##a##b##c##0, t##a##b##c##1, t##a##b##c##2, t##a##b##c##3
#define A16(a, b) A4(a, b, 0), A4(a, b, 1), A4(a, b, 2), A4(a, b, 3)
#define A64(a) A16(a, 0), A16(a, 1), A16(a, 2), A16(a, 3)
static IMP tramps[] = { A64(0), A64(1), A64(2), A64(3) };

IMP imp_implementationWithBlock(block *b) {
    IMP imp = 0;
    pthread_mutex_lock(&lock);
    if (used < (int)(sizeof tramps / sizeof *tramps)) {
        block *copy = malloc(sizeof *copy);
        memcpy(copy, b, sizeof *copy);
        pool[used] = copy;
        imp = tramps[used++];
    }
    pthread_mutex_unlock(&lock);
    return imp;
}
