/*
 * Stand-in for user32, the Windows desktop's window calls that NativeWindows imports. There is no
 * Windows desktop here, so no window is ever found and nothing is shown or sent.
 */
#include <stddef.h>

void *FindWindow(const char *className, const char *windowName)
{
    return NULL;
}

int ShowWindowAsync(void *hWnd, int nCmdShow)
{
    return 0;
}

int PostMessage(void *hWnd, unsigned int msg, size_t wParam, size_t lParam)
{
    return 0;
}
