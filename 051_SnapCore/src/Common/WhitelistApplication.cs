namespace Snap.Core.Common;

/// <summary>
/// The supported aac products of this app, which we want to refuse to let in
/// </summary>
public enum WhitelistApplication
{
    /// <summary>
    /// Member order sets each value's number, so append new applications to keep existing numbers
    /// stable.
    /// </summary>
    Communicator5,
    Grid3,
    StudentCenter,
    ScrCpy,
    EyeFx,
    ComputerControl,
    Boardmaker7StudentCenter,
    TDBrowse,
    TDPhone,
    TDSwitcher,
    SensoryEyeFx2,
    TDTalk,
    Shortcuts,
    Pictures,
    InternetExplorer,
    Music,
    Store,
    VideoCall,
    VideoPlayer,
    Videos,
    Weather,
    Calculator,
    CalendarCxe,
    Maps,
    Email,
    TDControl,
}
