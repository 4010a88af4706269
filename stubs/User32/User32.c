/* Stand-in for User32.dll's PeekMessage, which Linux lacks (NativeWrappers.PeekMessage imports it).
 * Mono raises Application.Idle again and again while its queue is empty, and DirectXEngine renders
 * while PeekMessage finds no message. This stand-in cannot see Mono's queue, so it answers
 * "no message" and "a message is waiting" in turn: each idle pass renders one frame and runs one
 * update, and Windows Forms handles input between the passes. The message is left as it was. */
int PeekMessage(void *msg, void *hWnd, unsigned int filterMin, unsigned int filterMax, unsigned int flags)
{
    static int waiting = 1;
    waiting = !waiting;
    return waiting;
}
