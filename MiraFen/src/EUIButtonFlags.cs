/*
 * Bit flags for a UI button's text style, icons, press animation, extents and role, combined with
 * |. The Extend shorthands OR the direction bits, so ExtendUDLR = 64|128|256|512 = 960.
 */
using System;
namespace MiraFen
{
    [Flags]
    public enum EUIButtonFlags
    {
        SmallText = 1 << 0,
        YellowText = 1 << 1,
        GCIconLeft = 1 << 2,
        GCIconRight = 1 << 3,
        AcornIcon = 1 << 4,
        AnimBeforePress = 1 << 5,
        ExtendUp = 1 << 6,
        ExtendDown = 1 << 7,
        ExtendLeft = 1 << 8,
        ExtendRight = 1 << 9,
        ExtendUD = ExtendUp | ExtendDown,
        ExtendUDL = ExtendUD | ExtendLeft,
        ExtendUDR = ExtendUD | ExtendRight,
        ExtendUDLR = ExtendUD | ExtendLeft | ExtendRight,

        NavigateSFX = 1 << 10,
        BackButton = 1 << 11,
        DefaultButton = 1 << 12,
        BuyButton = 1 << 13,
        YesNoFont = 1 << 14,
    }
}
