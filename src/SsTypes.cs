/*
 * Defines enumerations for animation data: blend operations, format versions, play direction,
 * interpolation, key casts, and part and source types, plus packed shader and sound flags. In the
 * enums that end in Num, that value equals the count of members before it; for example,
 * SsAlphaBlendOperation.Num is 5.
 */
using System;

public enum SsAlphaBlendOperation
{
    Non,
    Mix,
    Mul,
    Add,
    Sub,
    Num,
}

public enum SsAnimeFormatVersion
{
    /// <summary>
    /// The values rise in declaration order, so comparing them as ints ranks the versions in the
    /// same order as this list.
    /// </summary>
    V100 = 0x00010070,
    V199 = 0x00019900,
    V200 = 0x00020000,
    V300 = 0x00030000,
    V315 = 0x00031500,
    V320 = 0x00032000,
    V332 = 0x00033200,
    V400 = 0x00040000,
}

public enum SsAnimePlayDirection
{
    Forward,
    Reverse,
    RoundTrip,
    ReverseRoundTrip,
}

public interface SsAttrValue
{
    bool HasValue { get; }
    int RefKeyIndex { get; set; }
    void SetValue(object v);
}

public interface SsAttrValueInterface
{
    SsAttrValueInterface Clone();
}

public enum SsColorBlendOperation
{
    Non,
    Mix,
    Mul,
    Add,
    Sub,
    Num,
}

public enum SsColorBlendTarget
{
    None,
    Overall,
    Vertex,
    Num,
}

public enum SsInheritanceType
{
    Parent,
    Self,
    Num,
}

public enum SsInterpolationType
{
    None,
    Linear,
    Hermite,
    Bezier,
    Num,
}

public enum SsKeyCastType
{
    Int,
    Float,
    Bool,
    Hex,
    Degree,
    Other,
    Num,
}

public enum SsMaterialColorBlendOperation
{
    Non,
    Mul,
    Num,
}

public enum SsPartType
{
    Normal,
    Root,
    Null,
    Bound,
    Sound,
    Num,
}

public enum SsSceneFormatVersion
{
    V300 = 0x00030000,
    V315 = 0x00031500,
    V320 = 0x00032000,
    V332 = 0x00033200,
}

/// <summary>
/// Packs three fields into one int: the color operation in bits 0–3, the alpha operation in bits
/// 4–7 and material color in bit 8, all within Mask 0x1FF. For example, MulColor | AddAlpha is
/// 0x32, and masking with AlphaMask then shifting right by AlphaShift gives 3.
/// </summary>
[Flags]
public enum SsShaderType
{
    NonColor = 0,
    MixColor = 1,
    MulColor = 2,
    AddColor = 3,
    SubColor = 4,
    ColorMask = 0x0F,

    AlphaShift = 4,
    NonAlpha = 0,
    MixAlpha = 0x10,
    MulAlpha = 0x20,
    AddAlpha = 0x30,
    SubAlpha = 0x40,
    AlphaMask = 0xF0,

    MatColShift = 8,
    NonMatColor = 0,
    MulMatColor = 0x100,

    Mask = 0x1FF,
    Num = 50,
}

[Flags]
public enum SsSoundKeyFlags
{
    /// <summary>
    /// Each member is a single bit, so the flags combine; Note | Volume is 3.
    /// </summary>
    Note = 1,
    Volume = 2,
    UserData = 4,
}

public enum SsSourceObjectType
{
    Anim,
    Root,
    Null,
    Num,
}
