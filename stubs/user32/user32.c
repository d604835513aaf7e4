/*
 * Stand-in for the one User32.dll call TiVo Reader makes (Global.Main, on a second start):
 * Mono has no User32.dll, and the dllmap in TiVoReader.exe.config points the call here.
 * There is no window manager call to hand on to, so it does nothing and reports the window
 * as not previously visible (0), as ShowWindowAsync does for a hidden window.
 */
int ShowWindowAsync(void *hWnd, int swCommand)
{
	return 0;
}
