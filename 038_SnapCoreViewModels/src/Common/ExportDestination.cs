namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// Where an export (pages, a page set or a user backup) goes: a local file, the user's
    /// myTobiiPeltemex account, a shared copy, or a synced share. Not every destination is valid
    /// for every export type.
    /// </summary>
    public enum ExportDestination
    {
        Local,
        MyTobiiPeltemex,
        Share,
        ShareSync
    }
}
