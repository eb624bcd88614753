/* Stand-in for the CAD host's server loader (InventorServerLoader), off Windows, where there is no
   COM server to start: LoadInventorServerOutOfProc starts the stand-in server,
   Inventor.InMemory.InventorServerObject of the host API stand-in (stubs/Inventor, already loaded
   in this process), through the Mono runtime that runs the caller, and hands back its IUnknown.
   Returns E_FAIL when the stand-in is not there. */
typedef struct _MonoImage MonoImage;
typedef struct _MonoClass MonoClass;
typedef struct _MonoMethod MonoMethod;
typedef struct _MonoObject MonoObject;

extern MonoImage *mono_image_loaded(const char *name);
extern MonoClass *mono_class_from_name(MonoImage *image, const char *name_space, const char *name);
extern MonoMethod *mono_class_get_method_from_name(MonoClass *klass, const char *name, int param_count);
extern MonoObject *mono_runtime_invoke(MonoMethod *method, void *obj, void **params, MonoObject **exc);
extern void *mono_object_unbox(MonoObject *obj);

#define E_FAIL ((int)0x80004005)

int LoadInventorServerOutOfProc(void **pDispatch)
{
    MonoImage *image = mono_image_loaded("Inventor");
    MonoClass *server = image ? mono_class_from_name(image, "Inventor.InMemory", "InventorServerObject") : 0;
    MonoMethod *start = server ? mono_class_get_method_from_name(server, "StartOutOfProc", 0) : 0;
    MonoObject *exception = 0;
    MonoObject *unknown = start ? mono_runtime_invoke(start, 0, 0, &exception) : 0;
    if (unknown == 0 || exception != 0)
        return E_FAIL;
    *pDispatch = *(void **)mono_object_unbox(unknown);
    return 0;
}
