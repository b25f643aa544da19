/*
 * Stand-in for the three functions of Windows' User32 that ResultFailForm calls (GetSystemMenu,
 * GetMenuItemCount, RemoveMenu), so that the failure screen opens under Mono. There is no system
 * menu here: each function does nothing and reports that nothing was there.
 * Built by the main project into libUser32.so beside LpuEngine.exe, off Windows only.
 */
#include <stdint.h>

void *GetSystemMenu(void *hWnd, int bRevert)
{
    (void)hWnd;
    (void)bRevert;
    return 0;
}

int GetMenuItemCount(void *hMenu)
{
    (void)hMenu;
    return 0;
}

int RemoveMenu(void *hMenu, int nPosition, int wFlags)
{
    (void)hMenu;
    (void)nPosition;
    (void)wFlags;
    return 0;
}
