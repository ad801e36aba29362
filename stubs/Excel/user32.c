/* Stand-in for the Windows user32 library under Mono: there is no Win32 window to find or
   to send messages to, so FindWindow finds none and SendMessage does nothing. */
void *FindWindow(const char *className, const char *windowName) { return 0; }
long SendMessage(void *hWnd, unsigned int msg, void *wParam, void *lParam) { return 0; }
