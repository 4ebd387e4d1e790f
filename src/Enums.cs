/*
 * Declares the sequence-level enums: intensity functions and value kinds, network summary flags,
 * item sort categories, paste modes, timing-move results, thumbnail sources, preview loading and
 * change handling, and intensity data states.
 */
namespace ZenriVel.Sequence;

public enum IntensityFunction
{
    Replace,
    Offset,
    Cap,
    Floor,
    Scale,
}

public enum IntensityValues
{
    Normal,
    Argb,
    MaxOnly
}


/// <summary>
/// Each member is a distinct power of two, so members combine with bitwise OR, and undefined (0)
/// means no flag is set.
/// </summary>
[Flags]
public enum NetworkSummary
{
    undefined = 0,
    InPreview = 0x1,
    HasChannelEffects = 0x2,
    HasMotionEffects = 0x4,
}

/// <summary>
/// Numbering starts at 1, so a default-initialized value (0) matches no named category.
/// </summary>
public enum ItemSortCategory
{
    PreviewProps = 1,
    PreviewGroups = 2,
    GridViewGroups = 3,
    Subsequences = 4,
    RgbAggregates = 5,
    ArchivedProps = 6,
    Other = 7
}


public enum PasteMode
{
    Paste_By_Cell,
    Paste_By_Time,
    Stretch_To_Fit,
    Repeat_To_Fit
}

public enum MoveTimingMarkResult
{
    ok,
    UnableToMoveTiming,
    UnableToMoveEvent
}

public enum ThumbnailSourceEnum
{
    Sequence,
    Favorites
}

/// <summary>
/// Bit flags like NetworkSummary, where none means no bits are set; for example, update | add is
/// 0x3.
/// </summary>
[Flags]
public enum PreviewLoadPermission
{
    none = 0,
    update = 0x1,
    add = 0x2,
    alwaysUseFilePreview = 0x4,
    onlySameRevision = 0x8,
}

public enum PreviewChangeMatchMethod
{
    none,
    id,
    name,
    channel,
    user,
    tag
}

public enum PreviewChangeEntryType
{
    Prop,
    Group,
    Channel
}

public enum PreviewChangeDisposition
{
    archive,
    delete
}

public enum IntensityDataStateEnum
{
    unknown,
    calculating,
    ready,
    error,
    paused,
}
