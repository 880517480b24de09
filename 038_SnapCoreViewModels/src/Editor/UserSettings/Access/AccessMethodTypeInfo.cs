#nullable enable

using System;
using System.ComponentModel;
using PropertyChanged;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Converters;
using Briteza.Access;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access;

/// <summary>
/// Information about a <see cref="AccessMethodType"/>.
/// </summary>
public class AccessMethodTypeInfo : ILocalizable, INotifyPropertyChanged
{
    /// <summary>
    /// Kept as a key rather than text so Localize can redo the message in the current culture.
    /// </summary>
    private readonly string? _statusKey;

    public AccessMethodTypeInfo(AccessMethodType type, string? statusKey, bool isInstalled)
    {
        Type = type;
        _statusKey = statusKey;
        IsInstalled = isInstalled;

        // Text is filled in at construction, so a new item is usable without a separate Localize
        // call.
        Localize();
    }

    /// <summary>
    /// Gets the access method type represented by this instance.
    /// </summary>
    public AccessMethodType Type { get; }

    /// <summary>
    /// Gets the human-readable name for <see cref="Type"/>.
    /// </summary>
    public string? FriendlyName { get; private set; }

    /// <summary>
    /// Gets the human-readable description for <see cref="Type"/>.
    /// </summary>
    public string? Description { get; private set; }

    /// <summary>
    /// Gets the human-readable availability status for <see cref="Type"/>.
    /// </summary>
    public string? Status { get; private set; }

    /// <summary>
    /// Gets whether the <see cref="Type"/> is installed and available for the user.
    /// </summary>
    public bool IsInstalled { get; private set; }


    public void Localize()
    {
        var converter = new AccessMethodTypeValueConverter();

        // The converter returns object. The option argument selects the name or the description
        // text for the same type.
        FriendlyName = (string?)converter.Convert(Type, null, ValueConverterOption.Name, null);
        Description = (string?)converter.Convert(Type, null, ValueConverterOption.Description, null);

        // Without a status key, Status keeps its current value, which is null unless set earlier.
        if (!string.IsNullOrEmpty(_statusKey))
        {
            Status = Localizer.Instance.Localize(_statusKey!, Strings.Culture);
        }
    }

    /// <summary>
    /// Raised by the property setters that PropertyChanged.Fody weaves in, so re-localizing updates
    /// bound text.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;
}
