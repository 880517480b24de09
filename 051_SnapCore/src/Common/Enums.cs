/*
 * Declares the shared enumerations of the core layer, along with a small class of whiteboard
 * reference-size constants and a delegate for reading an image's size. Most enums number their
 * members from 0 in declaration order. Some enums set explicit numbers, and some are bit flags
 * that combine. Several define alias names that share another member's value. Code that stores or
 * compares these values as numbers therefore depends on the declared order and values staying as
 * they are.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Snap.Core.Commands;
using Snap.Core.EntityModel;
using Snap.Core.Models;
using Briteza.DataStructures;
using Briteza.Sas;
using Briteza.Tts;

namespace Snap.Core.Common;

public enum VideoCompleteAction
{
    None,
    PlayNext,
    Close
}

public enum ResizeHandle
{
    None,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}

public enum ScanGroupVisualizationType
{
    None,

    Outline,

    Background,
    Indicator,
    Top,
}

public enum SelectionCorner
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}

[Flags]
public enum ToolbarLocation
{
    Off,
    Left,
    Right,
    Unknown,
}

public enum ImageTool
{
    EditImages,
    AddImage
}

/// <summary>
/// The whiteboard toolbar's tools. MoveCanvas, under which the canvas view takes two-finger
/// gestures, is the Image tool: the gestures move and scale the selected image.
/// </summary>
public enum WhiteboardTool
{
    Doodle,
    Image,
    /// <summary>
    /// Because MoveCanvas and Image both hold 1, a switch cannot list both as case labels, and the
    /// value prints as only one of the two names.
    /// </summary>
    MoveCanvas = Image,
}

public static class WhiteboardConstants
{
    /// <summary>
    /// The 1024 by 768 reference size has a 4:3 aspect ratio.
    /// </summary>
    public const float ReferenceWidth = 1024f;
    public const float ReferenceHeight = 768f;
}

public enum ValueConverterOption
{
    Name,
    Description
}

/// <summary>
/// Lets a caller supply the routine that turns encoded image bytes into a BritezaSize.
/// </summary>
public delegate BritezaSize NativeImageSize(byte[] imageData);

public enum ShareActions
{
    share_copy,
    share_sync,
    left_sync,
    stop_sync,
    none
}

/// <summary>
/// Each member is a single bit, so members combine: Pages | User is 1 + 4 = 5, and None (0) means
/// no bit is set.
/// </summary>
[Flags]
public enum ImportExportType
{
    None = 0,
    Pages = 1 << 0,
    PageSet = 1 << 1,
    User = 1 << 2
}

public enum PageSort
{
    All,
    RecentlyOpened
}

public enum LinkIndicatorStyle
{
    None,
    Icons,
    Folders,
    CornerTab
}

/// <summary>
/// The values are explicit, so they stay fixed even if members are reordered; 0 always means
/// Success.
/// </summary>
public enum NameValidationResult
{
    Success = 0,
    NullOrEmpty = 1,
    AlreadyExists = 2,
    InvalidCharacters = 3,
    MaxLengthExceeded = 4,
    SystemReserved = 5,
    Incomplete = 6
}

public enum NameValidationType
{
    Generic,
    User,
    Pageset,
    Page,
    QuadaDorPageSet,
    QuadaDorPageBundle,
    QuadaDorUserBackup
}

public enum OperationState
{
    Idle = 0,
    InProgress = 1,
    Done = 2
}

public enum UserSettingsCategory
{
    User,
    Preferences,
    AccessMethod,
    DataTracking
}

public enum SystemSettingsCategory
{
    Preferences,
    Device,
    Store,
    SymbolSets,
    HelpAndTutorials,
    About,
    PowerUser
}

public enum InputType
{
    Pressed,
    Moved,
    Released,
    Cancelled
}

public enum KeyType
{
    RegularKey,
    Backspace,
    Enter,
    Space,
    Shift,
    CapsLock,
    Modifier1,
    Modifier2
}

public enum UtteranceType
{
    SpeakMessageWindow,
    SpeakCurrentSentence,
    ShareMessageWindow,
    SpeakSentenceAutomatically
}

/// <summary>
/// Power-of-two values let styles combine: Bold | Underline is 1 + 4 = 5, and None (0) means plain
/// text.
/// </summary>
public enum BritezaFontStyle : uint
{
    None = 0,
    Bold = 1,
    Italic = 2,
    Underline = 4
}

public enum BritezaHorizontalAlignment
{
    Left,
    Center,
    Right
}

public enum BritezaVerticalAlignment
{
    Top,
    Center,
    Bottom
}

public enum UserInterfaceLayoutDirection
{
    LeftToRight,
    RightToLeft
}

public enum TextOrSoundMode
{
    NoSound = 0,
    NoSoundNoText = 1,
    Sound = 2,
    Playing = 3,
    Paused = 4,
    EditingDisabled = 5
}

public enum PageSetScanGroupType
{
    Page = 0,
    Toolbar = 1,
    MessageBar = 2
}

public enum TransformTarget
{
    Self,
    Parent,
    Child
}

public enum PageEditorCategory
{
    Page,
    GridSize,
    Style,
    Preferences,
    ImportExport,
    PrintPages,
    PowerUser
}

public enum PageSetSettingsCategory
{
    PageSet,
    GridSize,
    Style,
    Preferences,
    AdaptiveButtons,
    About
}

public enum PageDrmStatus
{
    ValidLicense,

    /// <summary>
    /// Digital Signature mismatch!!! BritezaKeyHash or Page Contents have been tampered
    /// </summary>
    Tampered,
    NotLicensed,
    PreRelease
}

/// <summary>
/// The WinUI print service begins a print as FilePrinting, while its pages are prepared, and ends
/// it as Completed, once the print task that Submitted sent has finished.
/// </summary>
public enum PrintingState
{
    None,
    PreparingPages,
    Previewing,
    Submitting,
    Submitted,
    Canceled,
    Failed,
    Completed,
    /// <summary>
    /// FilePrinting holds 1, the same as PreparingPages, so it compares equal to PreparingPages in
    /// every check.
    /// </summary>
    FilePrinting = PreparingPages,
}
