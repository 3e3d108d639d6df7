/*
 * Stand-in for Windows' User32.dll, built as libUser32.so beside the exe (see the README).
 * Only the two members that Form1 calls: FindWindow looks for a top-level X window by its
 * title; SendMessage has no Windows message queue to deliver to, so it writes what it was
 * given to standard output.
 */
#include <stdio.h>
#include <string.h>
#include <X11/Xlib.h>

typedef struct
{
    void *dwData;
    int cbData;
    const char *lpData;
} COPYDATASTRUCT;

int FindWindow(const char *lpClassName, const char *lpWindowName)
{
    Display *display = XOpenDisplay(NULL);
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    char *name;
    if (display == NULL)
    {
        return 0;
    }
    if (XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count))
    {
        for (i = 0; i < count && found == 0; i++)
        {
            if (XFetchName(display, children[i], &name) && name != NULL)
            {
                if (strcmp(name, lpWindowName) == 0)
                {
                    found = children[i];
                }
                XFree(name);
            }
        }
        XFree(children);
    }
    XCloseDisplay(display);
    return (int)found;
}

int SendMessage(int hWnd, int Msg, int wParam, COPYDATASTRUCT *lParam)
{
    printf("SendMessage hWnd=%d Msg=%d wParam=%d dwData=%ld cbData=%d lpData=%s\n",
        hWnd, Msg, wParam, (long)lParam->dwData, lParam->cbData, lParam->lpData);
    fflush(stdout);
    return 0;
}
