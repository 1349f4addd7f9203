/* Stand-in for the Windows user32.dll (SetWindowText, GetForegroundWindow) that 010's WindowHelper calls: the program's window
   is the console, so a window title is written to standard output as a line "[Window] <title>". */
#include <stdio.h>

/* The one window there is. */
static int window;

void *GetForegroundWindow(void)
{
    return &window;
}

int SetWindowText(void *hwnd, const char *title)
{
    if (hwnd != &window)
        return 0;
    printf("[Window] %s\n", title ? title : "");
    fflush(stdout);
    return 1;
}
