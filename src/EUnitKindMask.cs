/*
 * Unit kind bit flags combinable with OR; their bit order puts General before Skirmish, unlike
 * EUnitKind.
 */
using System;

[Flags]
public enum EUnitKindMask
{
    Infantry = 1,
    Cavalry = 2,
    Artillery = 4,
    General = 8,
    Skirmish = 16,
    Supply = 32
}
