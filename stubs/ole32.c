/* Stand-in for ole32's CoCreateInstance, which only Windows has, on a machine where Word isn't
   registered. Mono aborts the process when a class fails to activate, so this hands out a bare
   object that answers to IUnknown alone: the program's cast of it to Word's Application then
   fails, as it would with no Word. Mono finds it through LD_LIBRARY_PATH (README). */
#include <stdint.h>
#include <string.h>

typedef struct Unknown { const struct Vtbl *vtbl; } Unknown;
struct Vtbl {
    int32_t (*QueryInterface)(Unknown *self, const void *iid, void **object);
    uint32_t (*AddRef)(Unknown *self);
    uint32_t (*Release)(Unknown *self);
};

static const unsigned char iidUnknown[16] = {0, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46};

static int32_t QueryInterface(Unknown *self, const void *iid, void **object)
{
    *object = memcmp(iid, iidUnknown, sizeof iidUnknown) == 0 ? self : NULL;
    return *object != NULL ? 0 : (int32_t)0x80004002; /* E_NOINTERFACE */
}

static uint32_t AddRef(Unknown *self) { return 1; }

static uint32_t Release(Unknown *self) { return 1; }

static const struct Vtbl vtbl = {QueryInterface, AddRef, Release};
static Unknown unknown = {&vtbl};

int32_t CoCreateInstance(const void *clsid, void *outer, uint32_t context, const void *iid, void **object)
{
    return QueryInterface(&unknown, iid, object);
}
