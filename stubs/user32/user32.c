/*
 * Stand-in for the Windows low-level input hooks that Menu.GlobalHook calls: kernel32's
 * LoadLibrary and FreeLibrary (found by Mono through LD_PRELOAD) and USER32's SetWindowsHookEx,
 * UnhookWindowsHookEx and CallNextHookEx (found as libUSER32.so). While a hook is set, a thread
 * watches this X display a few times a second and calls the hook procedure: the keyboard one
 * (WH_KEYBOARD_LL) with (0, WM_KEYDOWN, 0) while a key is down, the mouse one (WH_MOUSE_LL) with
 * (0, WM_MOUSEMOVE, 0) when the pointer has moved.
 */
#define _GNU_SOURCE
#include <X11/Xlib.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>

#define WH_KEYBOARD_LL 13
#define WH_MOUSE_LL 14
#define WM_KEYDOWN 0x0100
#define WM_MOUSEMOVE 0x0200
#define INTERVALO_US 250000

typedef intptr_t (*HookProc)(int nCode, intptr_t wParam, intptr_t lParam);

typedef struct
{
    int tipo;
    HookProc proc;
    volatile int activo;
    pthread_t hilo;
} Hook;

typedef struct
{
    HookProc proc;
    intptr_t mensaje;
} Llamada;

static int modulo;

static void *Llamar(void *arg)
{
    Llamada *llamada = arg;
    llamada->proc(0, llamada->mensaje, 0);
    return NULL;
}

/* Mono attaches a thread that calls into managed code and waits for it when the program ends, and
   parks for good a thread that attaches while it shuts down. So each call runs on a short-lived
   thread of its own, the watching thread never enters, and no call starts once the runtime says
   it is shutting down. */
static void Avisar(Hook *hook, intptr_t mensaje)
{
    static int (*terminando)(void);
    Llamada llamada = { hook->proc, mensaje };
    pthread_t hilo;

    if (terminando == NULL)
        terminando = (int (*)(void))dlsym(RTLD_DEFAULT, "mono_runtime_is_shutting_down");
    if (terminando != NULL && terminando())
        return;
    if (pthread_create(&hilo, NULL, Llamar, &llamada) == 0)
        pthread_join(hilo, NULL);
}

static void *Vigilar(void *arg)
{
    Hook *hook = arg;
    Display *display = XOpenDisplay(NULL);
    int ultimoX = -1, ultimoY = -1;

    if (display == NULL)
        return NULL;

    while (hook->activo)
    {
        if (hook->tipo == WH_KEYBOARD_LL)
        {
            char teclas[32];
            int i;
            XQueryKeymap(display, teclas);
            for (i = 0; i < 32 && teclas[i] == 0; i++)
                ;
            if (i < 32)
                Avisar(hook, WM_KEYDOWN);
        }
        else
        {
            Window raiz, hijo;
            int x, y, xVentana, yVentana;
            unsigned int mascara;
            if (XQueryPointer(display, DefaultRootWindow(display), &raiz, &hijo, &x, &y, &xVentana, &yVentana, &mascara))
            {
                if (ultimoX != -1 && (x != ultimoX || y != ultimoY))
                    Avisar(hook, WM_MOUSEMOVE);
                ultimoX = x;
                ultimoY = y;
            }
        }
        usleep(INTERVALO_US);
    }

    XCloseDisplay(display);
    return NULL;
}

void *LoadLibrary(const char *nombre)
{
    (void)nombre;
    return &modulo;
}

int FreeLibrary(void *hModule)
{
    return hModule == &modulo;
}

void *SetWindowsHookEx(int idHook, HookProc lpfn, void *hMod, int dwThreadId)
{
    Hook *hook;
    (void)hMod;
    (void)dwThreadId;

    if ((idHook != WH_KEYBOARD_LL && idHook != WH_MOUSE_LL) || lpfn == NULL)
        return NULL;

    hook = calloc(1, sizeof *hook);
    hook->tipo = idHook;
    hook->proc = lpfn;
    hook->activo = 1;
    if (pthread_create(&hook->hilo, NULL, Vigilar, hook) != 0)
    {
        free(hook);
        return NULL;
    }
    return hook;
}

int UnhookWindowsHookEx(void *hHook)
{
    Hook *hook = hHook;
    if (hook == NULL)
        return 0;
    hook->activo = 0;
    pthread_join(hook->hilo, NULL);
    free(hook);
    return 1;
}

intptr_t CallNextHookEx(void *hHook, int nCode, intptr_t wParam, intptr_t lParam)
{
    (void)hHook;
    (void)nCode;
    (void)wParam;
    (void)lParam;
    return 0;
}
