/* Stand-in for Windows' user32.dll under Mono: the two calls MainForm makes to drag its
   frameless window. Here they do nothing and return 0. */
#include <stdint.h>

int ReleaseCapture(void)
{
    return 0;
}

intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    return 0;
}
