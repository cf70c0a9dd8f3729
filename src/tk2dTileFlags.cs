/*
 * tk2d tile flags stored in bits 24 to 26 of a 32-bit value, which leaves the lower 24 bits clear.
 * For example, FlipX | Rot90 is 0x05000000.
 */
using System;

[Flags]
public enum tk2dTileFlags
{
    None =      0,
    FlipX =     0x01000000,
    FlipY =     0x02000000,
    Rot90 =     0x04000000
}
