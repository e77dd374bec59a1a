/*
 * Button bit flags combinable with OR; for example, Ok | Cancel gives 3.
 */
using System;

namespace UI
{
    [Flags]
    public enum EButton
    {
        Ok = 1,
        Cancel = 2,
        Yes = 4,
        No = 8,
        Close = 16,
    }
}
