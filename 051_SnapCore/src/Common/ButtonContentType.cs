namespace Snap.Core.Common;

/// <summary>
/// The kind of content a button holds.
/// </summary>
public enum ButtonContentType
{
    None,
    Regular,
    Grammar,
    ImpliedSubject,
    Inflector,
    Keyboard,
    Predictor,
    Simple,
    Blank
}
