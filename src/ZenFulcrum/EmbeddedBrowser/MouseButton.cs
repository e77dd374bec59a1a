/*
 * Mouse button bit flags, so held buttons combine; for example, Left | Right is 5.
 */
using System;

namespace ZenFulcrum.EmbeddedBrowser
{
    [Flags]
    public enum MouseButton
    {
        Left = 1,
        Middle = 2,
        Right = 4,
    }
}
