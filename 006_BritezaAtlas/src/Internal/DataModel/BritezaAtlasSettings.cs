/*
 * Bridges an IBritezaAtlasSettings object to the host's IUserSettingsProvider and ISettingsCache
 * contracts, translating between host (BMS) setting names and Atlas property names. The nested
 * SettingsMap is filled once during construction and pairs each BMS name with an Atlas
 * PropertyInfo plus optional enum converters. SetSetting and TryGetSetting look properties up
 * there and convert string values through reflection, choosing the conversion by the property's
 * type. When the Atlas object raises PropertyChanged, the handler maps the name back, reads the
 * value as a string through TryGetSetting and publishes it on SettingChanged. Some provider
 * members read Atlas properties directly; the rest return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.LWData;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Types;

namespace Briteza.Atlas.Internal.DataModel
{
  /// <summary>
  /// Adapts an IBritezaAtlasSettings instance to the host's settings interfaces. The host reads and
  /// writes settings by its own (BMS) names, and Atlas property changes are published back under
  /// those names. Settings with no Atlas property return the fixed values below.
  /// </summary>
  internal sealed class BritezaAtlasSettings : IUserSettingsProvider, ISettingsCache, IDisposable
  {
    #region Atlas to BMS settings map helper class

    /// <summary>
    /// Two-way map between BMS setting names and IBritezaAtlasSettings properties. Both directions
    /// are keyed with the default (ordinal, case-sensitive) string comparer, so lookups must match
    /// the exact spelling used in BuildSettingsMap.
    /// </summary>
    private class SettingsMap
    {
      /// <summary>
      /// Keyed by BMS name; each value holds the Atlas property, the string-to-Atlas-enum converter
      /// and the Atlas-enum-to-string converter, in that order (Item1, Item2, Item3).
      /// </summary>
      private readonly Dictionary<string, Tuple<PropertyInfo, Func<string, Enum>, Func<Enum, string>>> _bmsToAtlas;
      /// <summary>
      /// Reverse index from Atlas property name to BMS name, used only when a PropertyChanged
      /// notification has to be reported under the host's name.
      /// </summary>
      private readonly Dictionary<string, string> _atlasToBms;

      public SettingsMap()
      {
        _bmsToAtlas = new Dictionary<string, Tuple<PropertyInfo, Func<string, Enum>, Func<Enum, string>>>();
        _atlasToBms = new Dictionary<string, string>();
      }

      /// <summary>
      /// Dictionary.Add throws ArgumentException on a repeated key, so each BMS name and each Atlas
      /// name may be registered only once, or construction of the outer class fails. If
      /// atlasSettingName matches no IBritezaAtlasSettings property, GetProperty stores null, and
      /// that BMS name then behaves as unmapped in SetSetting and TryGetSetting. The two converters
      /// are kept per entry, so one converter pair can serve several entries.
      /// </summary>
      public void Add(string bmsSettingName, string atlasSettingName, Func<string, Enum> bmsToAtlasEnumConverter = null, Func<Enum, string> atlasToBmsEnumConverter = null)
      {
        // Type.GetProperty here is case-sensitive and searches public instance and static members,
        // so the Atlas name must be spelled exactly as the interface declares it.
        _bmsToAtlas.Add(bmsSettingName, Tuple.Create(typeof(IBritezaAtlasSettings).GetProperty(atlasSettingName), bmsToAtlasEnumConverter, atlasToBmsEnumConverter));
        _atlasToBms.Add(atlasSettingName, bmsSettingName);
      }

      /// <summary>
      /// Returns null both for an unknown BMS name and for a known name whose Atlas property could
      /// not be resolved; callers treat both alike.
      /// </summary>
      public PropertyInfo GetProperty(string bmsSettingName)
      {
        if (!_bmsToAtlas.TryGetValue(bmsSettingName, out var value))
        {
          return null;
        }
        return value.Item1;
      }

      /// <summary>
      /// Returns null for Atlas properties with no BMS entry; OnPropertyChanged relies on this to
      /// skip and log those notifications.
      /// </summary>
      public string GetBmsSettingName(string atlasSettingName)
      {
        if (!_atlasToBms.TryGetValue(atlasSettingName, out var value))
        {
          return null;
        }
        return value;
      }

      /// <summary>
      /// Returns null when the name is unknown or no Atlas-to-BMS converter was registered for it,
      /// so TryGetSetting can yield a null value for such an entry.
      /// </summary>
      public string GetBmsEnumValue(string bmsSettingName, Enum atlasEnumValue)
      {
        if (!_bmsToAtlas.TryGetValue(bmsSettingName, out var value))
        {
          return null;
        }
        // The registered converter unboxes atlasEnumValue to its own Atlas enum type, so the value
        // must be of the enum type that converter expects.
        return value.Item3?.Invoke(atlasEnumValue);
      }

      /// <summary>
      /// Mirror of GetBmsEnumValue: null for an unknown name or a missing converter, otherwise the
      /// converter's result, which falls back to a default member on unparseable text.
      /// </summary>
      public Enum GetAtlasEnumValue(string bmsSettingName, string bmsEnumValue)
      {
        if (!_bmsToAtlas.TryGetValue(bmsSettingName, out var value))
        {
          return null;
        }
        return value.Item2?.Invoke(bmsEnumValue);
      }
    }

    #endregion

    #region Private members

    /// <summary>
    /// The adapted Atlas object; every read and write from the host goes to it, and its
    /// PropertyChanged event drives SettingChanged.
    /// </summary>
    private readonly IBritezaAtlasSettings _atlasSettings;
    /// <summary>
    /// Optional; every use goes through the null-conditional operator, so a null logger silently
    /// drops warnings.
    /// </summary>
    private readonly IBritezaAtlasLogger _logger;

    /// <summary>
    /// Built by the field initializer before the constructor body runs, so BuildSettingsMap can
    /// fill it before the handler is attached.
    /// </summary>
    private readonly SettingsMap _settingsMap = new SettingsMap();

    #endregion

    #region Construction

    /// <summary>
    /// settings is dereferenced when subscribing to PropertyChanged, so a null argument throws here
    /// rather than later.
    /// </summary>
    public BritezaAtlasSettings(IBritezaAtlasSettings settings, IBritezaAtlasLogger logger = null)
    {
      // Created before the PropertyChanged subscription because OnPropertyChanged publishes on it
      // as soon as the Atlas object reports a change.
      SettingChanged = new WeakMessageSource<UserSettingsChangedMessage>();

      // The map must be complete before the handler is attached; a notification arriving against a
      // half-built map would be logged as unmapped and not published.
      BuildSettingsMap();

      _atlasSettings = settings;
      _logger = logger;

      // From here on, every Atlas property change runs OnPropertyChanged until Dispose removes the
      // handler.
      _atlasSettings.PropertyChanged += OnPropertyChanged;
    }

    /// <summary>
    /// Detaches the handler so the Atlas object no longer calls into this instance; SettingChanged
    /// itself is left as it is.
    /// </summary>
    public void Dispose()
    {
      if (_atlasSettings != null)
      {
        _atlasSettings.PropertyChanged -= OnPropertyChanged;
      }
    }

    #endregion

    #region Public methods

    public void SaveSettings()
    {
    }

    public void LoadSettings()
    {
    }

    #endregion

    #region IUserSettingsProvider

    // The following settings are required implementations (aka not part of Atlas SDK) and just need to return default values
    public UnitType UnitType => UnitType.Pixels;
    public bool ShowPageTabControl => false;
    public bool ShowRulers => false;
    public string PageOrientationDefault => null;
    public bool FullScreenRunMode => false;
    public bool ScalePagesToFit => false;
    public bool ShowHoverState => false;
    public AppUIMode DefaultRunMode => AppUIMode.Design;
    public bool DisplayButtonUsage => false;
    public bool RecordButtonUsage => false;
    public bool DoSymbolAnimation => false;
    public bool MsgWndThickCursor => false;
    public int FreeformDropGridSize => 100;
    public bool StripSpeechStyles => true;

    /// <summary>
    /// Reads convert the Atlas enum through the matching AtlasToBms overload; assignments through
    /// this setter are discarded, so the host changes the value through SetSetting("InputMethod",
    /// ...).
    /// </summary>
    public InputMethodType InputMethodType { get => AtlasToBms(_atlasSettings.InputMethodType); set { } }

    /// <summary>
    /// Passed through unchanged; as with the neighbouring properties, the empty setter ignores
    /// assignments.
    /// </summary>
    public bool SpeakAudioCue { get => _atlasSettings.SpeakAudioCue; set { } }
    
    public TTSHighlightType TextHighlightType { get => AtlasToBms(_atlasSettings.TextHighlightType); set { } }
    public TTSRangeHighlightType TextHighlightStyle1 { get => AtlasToBms(_atlasSettings.TextHighlightStyle1); set { } }
    public TTSRangeHighlightType TextHighlightStyle2 { get => AtlasToBms(_atlasSettings.TextHighlightStyle2); set { } }
    /// <summary>
    /// Color.FromArgb(int) unpacks a single 32-bit ARGB value, so the ARGB member of the Atlas
    /// color is read as one packed integer here.
    /// </summary>
    public Color TextHighlightColor1 { get => Color.FromArgb(_atlasSettings.TextHighlightColor1.ARGB); set { } }
    public Color TextHighlightColor2 { get => Color.FromArgb(_atlasSettings.TextHighlightColor2.ARGB); set { } }

    /// <summary>
    /// These read-only members bypass the settings map and read the Atlas properties directly; the
    /// BMS names in the map use slightly different casing, for example MsgWndAutocapitalize against
    /// MsgWndAutoCapitalize.
    /// </summary>
    public bool MsgWndUseSymbols => _atlasSettings.MsgWndUseSymbols;
    public bool MsgWndAutocapitalize => _atlasSettings.MsgWndAutoCapitalize;
    public bool MsgWndAutospace => _atlasSettings.MsgWndAutoSpace;
    public bool MsgWndClearAfterSpeech => _atlasSettings.MsgWndClearAfterSpeech;
    public bool MsgWndSpeakOnEntry => _atlasSettings.MsgWndSpeakOnEntry;

    /// <summary>
    /// Receives one message per mapped Atlas property change, each holding a single BMS name and
    /// its string value.
    /// </summary>
    public WeakMessageSource<UserSettingsChangedMessage> SettingChanged { get; }

    #endregion

    #region ISettingsCache

    /// <summary>
    /// The BMS code can set/get settings by their BMS names.
    /// This methods calls into the ATLAS SettingsMap member object so the translation of the BMS value names 
    /// can be done as well get/set the the Atlas settings.
    /// </summary>
    public void SetSetting(string name, string value)
    {
      // Unknown names and entries whose Atlas property could not be resolved both end here with a
      // warning and no change.
      var property = _settingsMap.GetProperty(name);
      if (property == null)
      {
        _logger?.Warning($"Unable to set setting '{name}' with value '{value}'");
        return;
      }

      // Types are tested in the order int, string, bool, enum, BritezaAtlasColor; any other
      // property type is logged and left unchanged. For example, "42" sets an int property to 42,
      // while "4.2" fails int.TryParse and is only logged.
      if (property.PropertyType == typeof(int))
      {
        // int.TryParse uses the current culture; text out of the int range also fails and leaves
        // the property unchanged.
        if (!int.TryParse(value, out var i))
        {
          _logger?.Warning($"Unable to parse property '{name}' with value '{value}'");
          return;
        }
        property.SetValue(_atlasSettings, i);
      }
      else if (property.PropertyType == typeof(string))
      {
        property.SetValue(_atlasSettings, value);
      }
      else if (property.PropertyType == typeof(bool))
      {
        if (!bool.TryParse(value, out var b))
        {
          _logger?.Warning($"Unable to parse property '{name}' with value '{value}'");
          return;
        }
        // bool.TryParse accepts "True" or "false" in any casing, so the strings TryGetSetting
        // produces ("True"/"False") round-trip.
        property.SetValue(_atlasSettings, bool.Parse(value));
      }
      else if (property.PropertyType.BaseType == typeof(Enum))
      {
        // BaseType equals System.Enum for any enum type, so every enum-typed property takes this
        // branch and relies on the converter registered for the name; text that does not parse
        // becomes the converter's fallback member rather than an error.
        property.SetValue(_atlasSettings, _settingsMap.GetAtlasEnumValue(name, value));
      }
      else if (property.PropertyType == typeof(BritezaAtlasColor))
      {
        // Opaque black (alpha 255, all other components 0) is what is stored when the string
        // cannot be converted into a color.
        var color = new BritezaAtlasColor(255, 0, 0, 0);
        // FromColorString returns a nullable color; a null result keeps the opaque black fallback,
        // so a color setting is always written, even for unreadable text.
        var colorValue = Common.NetStandard.ColorConverter.FromColorString(value);
        if (colorValue != null)
        {
          // BritezaAtlasColor takes its components in A, R, G, B order.
          color = new BritezaAtlasColor(colorValue.Value.A, colorValue.Value.R, colorValue.Value.G, colorValue.Value.B);
        }
        property.SetValue(_atlasSettings, color);
      }
      else
      {
        // Reached for mapped properties of a type none of the branches handle, such as doubles or
        // nested types; nothing is written.
        _logger?.Warning($"Unable to find property to set setting '{name}' with value '{value}'");
      }
    }

    /// <summary>
    /// Returns true with a string form of the current Atlas value, or false with a null value when
    /// the name is unmapped or the property type is unsupported. OnPropertyChanged uses the same
    /// method, so both paths produce identical strings.
    /// </summary>
    public bool TryGetSetting(string name, out string value)
    {
      // Assigned first so every early return leaves the out parameter null.
      value = null;

      var property = _settingsMap.GetProperty(name);
      if (property == null)
      {
        _logger?.Warning($"Unable to find property to get setting '{name}'");
        return false;
      }

      // Branches match SetSetting's type order so that a value read here can be written back
      // through SetSetting.
      if (property.PropertyType == typeof(int))
      {
        // int.ToString uses the current culture, matching the culture int.TryParse uses in
        // SetSetting.
        var i = (int)property.GetValue(_atlasSettings);
        value = i.ToString();
      }
      else if (property.PropertyType == typeof(string))
      {
        value = (string)property.GetValue(_atlasSettings);
      }
      else if (property.PropertyType == typeof(bool))
      {
        var b = (bool)property.GetValue(_atlasSettings);
        value = b.ToString();
      }
      else if (property.PropertyType.BaseType == typeof(Enum))
      {
        // The boxed enum from GetValue goes to the registered Atlas-to-BMS converter, which
        // returns the host enum member's name, for example "TwoSwitch" for a two-switch scan type.
        value = _settingsMap.GetBmsEnumValue(name, (Enum)property.GetValue(_atlasSettings));
      }
      else if (property.PropertyType == typeof(BritezaAtlasColor))
      {
        var britezaAtlasColor = (BritezaAtlasColor)property.GetValue(_atlasSettings);
        // The Atlas color is rebuilt as a System.Drawing color component by component, then
        // ToColorString produces the text form that FromColorString reads back in SetSetting.
        var color = Color.FromArgb(britezaAtlasColor.A, britezaAtlasColor.R, britezaAtlasColor.G, britezaAtlasColor.B);
        value = Common.NetStandard.ColorConverter.ToColorString(color);
      }
      else
      {
        _logger?.Warning($"Unknown property type getting setting '{name};");
        return false;
      }
      // Reached after any supported branch, even when the value itself is null, such as a null
      // string property.
      return true;
    }

    #endregion

    #region Settings Helper Methods

    /// <summary>
    /// Runs for every PropertyChanged raised by the Atlas object, including properties the host
    /// never registered. For example, a change to PredictEnabled maps back to "Prediction",
    /// TryGetSetting reads the current value, and for a bool property the message carries
    /// {"Prediction": "True"}.
    /// </summary>
    private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // IsNullOrWhiteSpace covers the null that GetBmsSettingName returns for Atlas properties
      // absent from the map.
      var bmsSettingName = _settingsMap.GetBmsSettingName(e.PropertyName);
      if (string.IsNullOrWhiteSpace(bmsSettingName))
      {
        _logger?.Warning($"Unable to find BMS setting name for atlas setting '{e.PropertyName}'");
        return;
      }

      // TryGetSetting already logs its own warning on failure, so nothing further is logged here
      // and no message is published.
      if (!TryGetSetting(bmsSettingName, out var settingValue))
      {
        return;
      }

      // A fresh one-entry dictionary per change; the message type also accepts several settings,
      // but each Atlas notification reports only its own property.
      var sendSettings = new Dictionary<string, string>
      {
        { bmsSettingName, settingValue }
      };
      // Published synchronously on the thread that raised PropertyChanged on the Atlas object.
      SettingChanged.Publish(new UserSettingsChangedMessage(sendSettings));
    }

    /// <summary>
    /// Each entry is BMS name, then Atlas property name. The names often differ (for example
    /// "Prediction" and PredictEnabled), so the Atlas name must match the IBritezaAtlasSettings
    /// property exactly. Enum-typed properties also need both converters.
    /// </summary>
    private void BuildSettingsMap()
    {
      // Mappings excluded from mapping to Atlas settings (since they are required implementations, aka have not Atlas property)
      // Symbol Name/Command Display General Settings
      // UnitType Pixels, ShowRulers, ShowBorders, ShowPageTabs

      // Display Control Display General Settings
      _settingsMap.Add("LabelFontSize", "LabelFontSize");

      // Speech Control Speech General Settings
      _settingsMap.Add("SpeechVoice", "SpeechVoice");

      // Prediction General Settings
      _settingsMap.Add("Prediction", "PredictEnabled");
      // Entries whose two names are identical still need both arguments, since each direction is
      // indexed separately.
      _settingsMap.Add("PredictSymbols", "PredictSymbols");
      _settingsMap.Add("PredictOnlyOnce", "PredictOnlyOnce");

      // Message Window General Settings
      _settingsMap.Add("MsgWndUseSymbols", "MsgWndUseSymbols");
      _settingsMap.Add("MsgWndAutoExpandAbbrs", "MsgWndAutoExpandAbbrs");
      _settingsMap.Add("MsgWndCheckSpelling", "MsgWndCheckSpelling");
      _settingsMap.Add("MsgWndSuggestSpelling", "MsgWndSuggestSpelling");
      // The BMS and Atlas names differ only in letter case; because the dictionaries and
      // GetProperty are case-sensitive, both spellings must stay as written.
      _settingsMap.Add("MsgWndAutocapitalize", "MsgWndAutoCapitalize");
      _settingsMap.Add("MsgWndAutospace", "MsgWndAutoSpace");
      _settingsMap.Add("MsgWndClearAfterSpeech", "MsgWndClearAfterSpeech");
      _settingsMap.Add("MsgWndSpeakOnEntry", "MsgWndSpeakOnEntry");

      // Keyboard General Settings
      _settingsMap.Add("SystemKeyboard", "SystemKeyboardPageId");

      // Languages General Settings
      _settingsMap.Add("Line1Language", "Line1Language");
      _settingsMap.Add("Line2Language", "Line2Language");
      _settingsMap.Add("SearchLanguage", "SearchLanguage");

      // Heritage Filter General Settings
      _settingsMap.Add("DefaultHeritageSource", "DefaultHeritageSource");

      // PCS Ordering General Settings
      _settingsMap.Add("SymbolOrderFamilies", "SymbolOrderFamilies");
      _settingsMap.Add("SymbolOrderForm", "SymbolOrderForm");
      _settingsMap.Add("SymbolOrderGender", "SymbolOrderGender");
      _settingsMap.Add("SymbolOrderSkin", "SymbolOrderSkin");
      _settingsMap.Add("SymbolOrderAge", "SymbolOrderAge");

      // Library General Settings
      _settingsMap.Add("SymbolLibrarySettings", "SymbolLibrarySettings");

      // Symbol Display General Settings
      _settingsMap.Add("SymbolUseMono", "SymbolUseMono");

      // Miscellaneous General Settings
      _settingsMap.Add("SymbolMaturityFilter", "SymbolMaturityFilter", BmsToAtlasMaturityFilter, AtlasToBmsMaturityFilter);
      // Bool, int, string and color entries need no converters; SetSetting and TryGetSetting
      // handle those types from the property type alone.
      _settingsMap.Add("SymbolateSaveDefaultOnly", "SymbolateSaveDefaultOnly");
      _settingsMap.Add("SymbolateSupplementWithSearch", "SymbolateSupplementWithSearch");

      // Printing General Settings
      _settingsMap.Add("MsgWndPrintLandscape", "MsgWndPrintLandscape");
      _settingsMap.Add("MsgWndPrintMarginTop", "MsgWndPrintMarginTop");
      _settingsMap.Add("MsgWndPrintMarginLeft", "MsgWndPrintMarginLeft");
      _settingsMap.Add("MsgWndPrintMarginBottom", "MsgWndPrintMarginBottom");
      _settingsMap.Add("MsgWndPrintMarginRight", "MsgWndPrintMarginRight");

      // Highlight Text Access Settings
      _settingsMap.Add("TextHighlightType", "TextHighlightType", BmsToAtlasTextHighlightType, AtlasToBmsTextHighlightType);
      // Both highlight style entries share one converter pair; each converter works on a single
      // value, so sharing keeps the two entries independent.
      _settingsMap.Add("TextHighlightStyle1", "TextHighlightStyle1", BmsToAtlasTextHighlightStyle, AtlasToBmsTextHighlightStyle);
      _settingsMap.Add("TextHighlightStyle2", "TextHighlightStyle2", BmsToAtlasTextHighlightStyle, AtlasToBmsTextHighlightStyle);
      _settingsMap.Add("TextHighlightColor1", "TextHighlightColor1");
      _settingsMap.Add("TextHighlightColor2", "TextHighlightColor2");

      // Selection Method Access Settings
      _settingsMap.Add("InputMethod", "InputMethodType", BmsToAtlasInputMethod, AtlasToBmsInputMethod);

      // Activated Selection Style Access Settings
      _settingsMap.Add("HighlightColor", "AccessHighlightColor");
      // The BMS name "HighlightStyle" coincides with the host enum HighlightStyle that the
      // converter pair parses and produces.
      _settingsMap.Add("HighlightStyle", "AccessHighlightStyle", BmsToAtlasHighlightStyle, AtlasToBmsHighlightStyle);

      // External Selection Method Access Settings
      _settingsMap.Add("Switch1Key", "AccessSwitch1Key", BmsToAtlasSwitchKey, AtlasToBmsSwitchKey);
      // Both switch entries share the key converters, so both accept the same set of key names.
      _settingsMap.Add("Switch2Key", "AccessSwitch2Key", BmsToAtlasSwitchKey, AtlasToBmsSwitchKey);
      _settingsMap.Add("SpeakAudioCue", "SpeakAudioCue");

      // Touch Access Settings
      _settingsMap.Add("TouchEnterHoldTime", "TouchEnterHoldTime");
      _settingsMap.Add("TouchEnterReleaseTime", "TouchEnterReleaseTime");
      _settingsMap.Add("TouchExitHoldTime", "TouchExitHoldTime");
      _settingsMap.Add("TouchExitReleaseTime", "TouchExitReleaseTime");

      // Mouse Pause Access Settings
      _settingsMap.Add("MousePauseHoldTime", "MousePauseDwellTime");
      _settingsMap.Add("MousePauseSelectType", "MousePauseSelectionType", BmsToAtlasMousePauseSelectionType, AtlasToBmsMousePauseSelectionType);

      // Scanning Access Settings
      _settingsMap.Add("ScanningHoldTime", "ScanningHoldTime");
      _settingsMap.Add("ScanningReleaseTime", "ScanningReleaseTime");
      // The BMS name carries the milliseconds suffix while the Atlas name does not; the value
      // passes through without unit conversion, so the Atlas property is expected to hold the same
      // number.
      _settingsMap.Add("ScanningSpeedMSec", "ScanningAutoScanSpeed");
      _settingsMap.Add("ScanningNumPasses", "ScanningNumPasses");
      _settingsMap.Add("ScanningZoom", "ScanningZoom");
      // From here each scanning enum entry has its own converter pair translating between the
      // InputMethodScanning enums and the Atlas enums.
      _settingsMap.Add("ScanType", "ScanningScanType", BmsToAtlasScanType, AtlasToBmsScanType);
      _settingsMap.Add("ScanningPattern", "ScanningScanPattern", BmsToAtlasScanPattern, AtlasToBmsScanPattern);
      _settingsMap.Add("ScanningMenuLayout", "ScanningMenuLayout", BmsToAtlasScanningMenuLayout, AtlasToBmsScanningMenuLayout);
      _settingsMap.Add("ScanningPostPassAction", "ScanningPostPassAction", BmsToAtlasScanningPostPassAction, AtlasToBmsScanningPostPassAction);
    }

    #endregion

    #region Settings - BRITEZA Atlas to Legacy Enum Type Conversion Helper Methods

    // Input Method
    private static string AtlasToBmsInputMethod(Enum inputMethod)
    {
      // The unboxing cast throws InvalidCastException if the boxed value is not a
      // BritezaAtlasInputMethodType, so this converter must stay paired with the InputMethodType
      // entry.
      return AtlasToBms((BritezaAtlasInputMethodType)inputMethod).ToString();
    }

    /// <summary>
    /// Enum.TryParse with no ignoreCase argument is case-sensitive and also accepts numeric text.
    /// For example, "Scanning" yields Scanning, "scanning" fails and yields Null, and a number that
    /// parses but names no member falls into the default branch and also yields Null.
    /// </summary>
    private static Enum BmsToAtlasInputMethod(string inputMethod)
    {
      if (!Enum.TryParse(inputMethod, out InputMethodType bms))
      {
        return BritezaAtlasInputMethodType.Null;
      }
      switch (bms)
      {
        case InputMethodType.NULL:
          return BritezaAtlasInputMethodType.Null;
        case InputMethodType.TouchEnter:
          return BritezaAtlasInputMethodType.TouchEnter;
        case InputMethodType.TouchExit:
          return BritezaAtlasInputMethodType.TouchExit;
        case InputMethodType.Scanning:
          return BritezaAtlasInputMethodType.Scanning;
        case InputMethodType.MousePause:
          return BritezaAtlasInputMethodType.MousePause;
        case InputMethodType.GazeInteraction:
          return BritezaAtlasInputMethodType.GazeInteraction;
        default:
          return BritezaAtlasInputMethodType.Null;
      }
    }

    /// <summary>
    /// Overload chosen by the Atlas enum's static type; used both by the InputMethodType property
    /// and by the string converter above. Values outside the listed members map to NULL.
    /// </summary>
    private static InputMethodType AtlasToBms(BritezaAtlasInputMethodType type)
    {
      switch (type)
      {
        case BritezaAtlasInputMethodType.Null:
          return InputMethodType.NULL;
        case BritezaAtlasInputMethodType.TouchEnter:
          return InputMethodType.TouchEnter;
        case BritezaAtlasInputMethodType.TouchExit:
          return InputMethodType.TouchExit;
        case BritezaAtlasInputMethodType.Scanning:
          return InputMethodType.Scanning;
        case BritezaAtlasInputMethodType.MousePause:
          return InputMethodType.MousePause;
        case BritezaAtlasInputMethodType.GazeInteraction:
          return InputMethodType.GazeInteraction;
        default:
          return InputMethodType.NULL;
      }
    }

    // Text Highlight Style
    private static string AtlasToBmsTextHighlightStyle(Enum highlightStyle)
    {
      // Yields the host member name, such as "FillColor"; values not listed fall back to
      // TextColor.
      return AtlasToBms((BritezaAtlasTTSRangeHighlightType)highlightStyle).ToString();
    }

    /// <summary>
    /// Unparseable or unlisted input becomes TextColor, the same fallback the reverse direction
    /// uses, so both directions agree on the default.
    /// </summary>
    private static Enum BmsToAtlasTextHighlightStyle(string highlightStyle)
    {
      if (!Enum.TryParse(highlightStyle, out TTSRangeHighlightType bms))
      {
        return BritezaAtlasTTSRangeHighlightType.TextColor;
      }
      switch (bms)
      {
        case TTSRangeHighlightType.FillColor:
          return BritezaAtlasTTSRangeHighlightType.FillColor;
        case TTSRangeHighlightType.OutlineColor:
          return BritezaAtlasTTSRangeHighlightType.OutlineColor;
        case TTSRangeHighlightType.Invert:
          return BritezaAtlasTTSRangeHighlightType.Invert;
        case TTSRangeHighlightType.TextColor:
          return BritezaAtlasTTSRangeHighlightType.TextColor;
        default:
          return BritezaAtlasTTSRangeHighlightType.TextColor;
      }
    }

    /// <summary>
    /// Used by TextHighlightStyle1 and TextHighlightStyle2 and by the string converter; the mapping
    /// is one-to-one for the four listed members.
    /// </summary>
    private static TTSRangeHighlightType AtlasToBms(BritezaAtlasTTSRangeHighlightType type)
    {
      switch (type)
      {
        case BritezaAtlasTTSRangeHighlightType.FillColor:
          return TTSRangeHighlightType.FillColor;
        case BritezaAtlasTTSRangeHighlightType.OutlineColor:
          return TTSRangeHighlightType.OutlineColor;
        case BritezaAtlasTTSRangeHighlightType.Invert:
          return TTSRangeHighlightType.Invert;
        case BritezaAtlasTTSRangeHighlightType.TextColor:
          return TTSRangeHighlightType.TextColor;
        default:
          return TTSRangeHighlightType.TextColor;
      }
    }

    // Text Highlight Type
    private static string AtlasToBmsTextHighlightType(Enum highlightType)
    {
      // Goes through the overload that returns TTSHighlightType, so an unlisted Atlas value is
      // written as "HighlightWord".
      return AtlasToBms((BritezaAtlasTTSHighlightType)highlightType).ToString();
    }

    /// <summary>
    /// Note that parse failure yields HighlightWord, not None; only the exact text "None" (or a
    /// numeric string naming that member) selects None.
    /// </summary>
    private static Enum BmsToAtlasTextHighlightType(string highlightType)
    {
      if (!Enum.TryParse(highlightType, out TTSHighlightType bms))
      {
        return BritezaAtlasTTSHighlightType.HighlightWord;
      }
      switch (bms)
      {
        case TTSHighlightType.None:
          return BritezaAtlasTTSHighlightType.None;
        case TTSHighlightType.HighlightWord:
          return BritezaAtlasTTSHighlightType.HighlightWord;
        case TTSHighlightType.HighlightWordAndSymbol:
          return BritezaAtlasTTSHighlightType.HighlightWordAndSymbol;
        case TTSHighlightType.HighlightSentence:
          return BritezaAtlasTTSHighlightType.HighlightSentence;
        case TTSHighlightType.HighlightSentenceAndWord:
          return BritezaAtlasTTSHighlightType.HighlightSentenceAndWord;
        default:
          return BritezaAtlasTTSHighlightType.HighlightWord;
      }
    }

    /// <summary>
    /// One-to-one for the five listed members, with HighlightWord as the fallback in both
    /// directions.
    /// </summary>
    private static TTSHighlightType AtlasToBms(BritezaAtlasTTSHighlightType type)
    {
      switch (type)
      {
        case BritezaAtlasTTSHighlightType.None:
          return TTSHighlightType.None;
        case BritezaAtlasTTSHighlightType.HighlightWord:
          return TTSHighlightType.HighlightWord;
        case BritezaAtlasTTSHighlightType.HighlightWordAndSymbol:
          return TTSHighlightType.HighlightWordAndSymbol;
        case BritezaAtlasTTSHighlightType.HighlightSentence:
          return TTSHighlightType.HighlightSentence;
        case BritezaAtlasTTSHighlightType.HighlightSentenceAndWord:
          return TTSHighlightType.HighlightSentenceAndWord;
        default:
          return TTSHighlightType.HighlightWord;
      }
    }

    // Scan Type
    private static string AtlasToBmsScanType(Enum scanType)
    {
      // The local starts at Autoscan, so an Atlas value matching no case keeps that initial value,
      // which acts as the default branch.
      var bms = InputMethodScanning.ScanType.Autoscan;
      switch ((BritezaAtlasScanType)scanType)
      {
        case BritezaAtlasScanType.Autoscan:
          bms = InputMethodScanning.ScanType.Autoscan;
          break;
        case BritezaAtlasScanType.TwoSwitch:
          bms = InputMethodScanning.ScanType.TwoSwitch;
          break;
      }
      return bms.ToString();
    }

    /// <summary>
    /// For example "TwoSwitch" yields TwoSwitch, while "Twoswitch" fails the case-sensitive parse
    /// and yields Autoscan.
    /// </summary>
    private static Enum BmsToAtlasScanType(string scanType)
    {
      if (!Enum.TryParse(scanType, out InputMethodScanning.ScanType bms))
      {
        return BritezaAtlasScanType.Autoscan;
      }
      switch (bms)
      {
        case InputMethodScanning.ScanType.Autoscan:
          return BritezaAtlasScanType.Autoscan;
        case InputMethodScanning.ScanType.TwoSwitch:
          return BritezaAtlasScanType.TwoSwitch;
        default:
          return BritezaAtlasScanType.Autoscan;
      }
    }

    // Scan Pattern
    private static string AtlasToBmsScanPattern(Enum scanPattern)
    {
      // Unmatched Atlas values keep RowColumn, the same default BmsToAtlasScanPattern returns for
      // unreadable input.
      var bms = InputMethodScanning.ScanPattern.RowColumn;
      switch ((BritezaAtlasScanPattern)scanPattern)
      {
        case BritezaAtlasScanPattern.RowColumn:
          bms = InputMethodScanning.ScanPattern.RowColumn;
          break;
        case BritezaAtlasScanPattern.ColumnRow:
          bms = InputMethodScanning.ScanPattern.ColumnRow;
          break;
        case BritezaAtlasScanPattern.Linear:
          bms = InputMethodScanning.ScanPattern.Linear;
          break;
      }
      return bms.ToString();
    }

    /// <summary>
    /// Three patterns map one-to-one; anything else, including unparseable text, becomes RowColumn.
    /// </summary>
    private static Enum BmsToAtlasScanPattern(string scanPattern)
    {
      if (!Enum.TryParse(scanPattern, out InputMethodScanning.ScanPattern bms))
      {
        return BritezaAtlasScanPattern.RowColumn;
      }
      switch (bms)
      {
        case InputMethodScanning.ScanPattern.RowColumn:
          return BritezaAtlasScanPattern.RowColumn;
        case InputMethodScanning.ScanPattern.ColumnRow:
          return BritezaAtlasScanPattern.ColumnRow;
        case InputMethodScanning.ScanPattern.Linear:
          return BritezaAtlasScanPattern.Linear;
        default:
          return BritezaAtlasScanPattern.RowColumn;
      }
    }

    // Scanning : Menu Layout
    private static string AtlasToBmsScanningMenuLayout(Enum scanMenuLayout)
    {
      // Starts at Both, so Both is the fallback in this direction as in the reverse one below.
      var menuLayout = InputMethodScanning.ScanMenuLayout.Both;
      switch ((BritezaAtlasScanMenuLayout)scanMenuLayout)
      {
        case BritezaAtlasScanMenuLayout.None:
          menuLayout = InputMethodScanning.ScanMenuLayout.None;
          break;
        case BritezaAtlasScanMenuLayout.Both:
          menuLayout = InputMethodScanning.ScanMenuLayout.Both;
          break;
        case BritezaAtlasScanMenuLayout.Reset:
          menuLayout = InputMethodScanning.ScanMenuLayout.Reset;
          break;
        case BritezaAtlasScanMenuLayout.Up:
          menuLayout = InputMethodScanning.ScanMenuLayout.Up;
          break;
      }
      return menuLayout.ToString();
    }

    /// <summary>
    /// Case order differs from the forward converter, but each of the four members still maps to
    /// its namesake.
    /// </summary>
    private static Enum BmsToAtlasScanningMenuLayout(string scanMenuLayout)
    {
      if (!Enum.TryParse(scanMenuLayout, out InputMethodScanning.ScanMenuLayout bms))
      {
        return BritezaAtlasScanMenuLayout.Both;
      }
      switch (bms)
      {
        case InputMethodScanning.ScanMenuLayout.None:
          return BritezaAtlasScanMenuLayout.None;
        case InputMethodScanning.ScanMenuLayout.Both:
          return BritezaAtlasScanMenuLayout.Both;
        case InputMethodScanning.ScanMenuLayout.Up:
          return BritezaAtlasScanMenuLayout.Up;
        case InputMethodScanning.ScanMenuLayout.Reset:
          return BritezaAtlasScanMenuLayout.Reset;
        default:
          return BritezaAtlasScanMenuLayout.Both;
      }
    }

    // Scanning: Post-Pass Action
    private static string AtlasToBmsScanningPostPassAction(Enum postPassAction)
    {
      // Unmatched Atlas actions keep Reset, mirroring the fallback used by
      // BmsToAtlasScanningPostPassAction.
      var action = InputMethodScanning.ScanAction.Reset;
      switch ((BritezaAtlasScanAction)postPassAction)
      {
        case BritezaAtlasScanAction.Cancel:
          action = InputMethodScanning.ScanAction.Cancel;
          break;
        case BritezaAtlasScanAction.Reset:
          action = InputMethodScanning.ScanAction.Reset;
          break;
        case BritezaAtlasScanAction.Up:
          action = InputMethodScanning.ScanAction.Up;
          break;
      }
      return action.ToString();
    }

    /// <summary>
    /// Cancel, Reset and Up map to their namesakes; everything else becomes Reset.
    /// </summary>
    private static Enum BmsToAtlasScanningPostPassAction(string postPassAction)
    {
      if (!Enum.TryParse(postPassAction, out InputMethodScanning.ScanAction bms))
      {
        return BritezaAtlasScanAction.Reset;
      }
      switch (bms)
      {
        case InputMethodScanning.ScanAction.Cancel:
          return BritezaAtlasScanAction.Cancel;
        case InputMethodScanning.ScanAction.Reset:
          return BritezaAtlasScanAction.Reset;
        case InputMethodScanning.ScanAction.Up:
          return BritezaAtlasScanAction.Up;
        default:
          return BritezaAtlasScanAction.Reset;
      }
    }

    // Mouse Pause Limited : Selection Type
    private static string AtlasToBmsMousePauseSelectionType(Enum selectionType)
    {
      // Pause is both the initial value and the fallback for unmatched Atlas values.
      var type = MousePauseSelectType.Pause;
      switch ((BritezaAtlasMousePauseSelectType)selectionType)
      {
        case BritezaAtlasMousePauseSelectType.Pause:
          type = MousePauseSelectType.Pause;
          break;
        case BritezaAtlasMousePauseSelectType.ExternalSwitch:
          type = MousePauseSelectType.ExternalSwitch;
          break;
      }
      return type.ToString();
    }

    /// <summary>
    /// Only Pause and ExternalSwitch are recognised; other text or values become Pause.
    /// </summary>
    private static Enum BmsToAtlasMousePauseSelectionType(string selectionType)
    {
      if (!Enum.TryParse(selectionType, out MousePauseSelectType bms))
      {
        return BritezaAtlasMousePauseSelectType.Pause;
      }
      switch (bms)
      {
        case MousePauseSelectType.Pause:
          return BritezaAtlasMousePauseSelectType.Pause;
        case MousePauseSelectType.ExternalSwitch:
          return BritezaAtlasMousePauseSelectType.ExternalSwitch;
        default:
          return BritezaAtlasMousePauseSelectType.Pause;
      }
    }

    // Behavior: Highlight style
    private static string AtlasToBmsHighlightStyle(Enum highlightStyle)
    {
      // Five styles map to their namesakes; an unmatched Atlas value stays None.
      var style = HighlightStyle.None;
      switch ((BritezaAtlasHighlightStyle)highlightStyle)
      {
        case BritezaAtlasHighlightStyle.None:
          style = HighlightStyle.None;
          break;
        case BritezaAtlasHighlightStyle.Outline:
          style = HighlightStyle.Outline;
          break;
        case BritezaAtlasHighlightStyle.Invert:
          style = HighlightStyle.Invert;
          break;
        case BritezaAtlasHighlightStyle.Overlay:
          style = HighlightStyle.Overlay;
          break;
        case BritezaAtlasHighlightStyle.Zoom:
          style = HighlightStyle.Zoom;
          break;
      }
      return style.ToString();
    }

    /// <summary>
    /// Parse failure and unlisted values both yield None, so a misspelled style turns the highlight
    /// off rather than raising an error.
    /// </summary>
    private static Enum BmsToAtlasHighlightStyle(string highlightStyle)
    {
      if (!Enum.TryParse(highlightStyle, out HighlightStyle bms))
      {
        return BritezaAtlasHighlightStyle.None;
      }
      switch (bms)
      {
        case HighlightStyle.None:
          return BritezaAtlasHighlightStyle.None;
        case HighlightStyle.Outline:
          return BritezaAtlasHighlightStyle.Outline;
        case HighlightStyle.Invert:
          return BritezaAtlasHighlightStyle.Invert;
        case HighlightStyle.Overlay:
          return BritezaAtlasHighlightStyle.Overlay;
        case HighlightStyle.Zoom:
          return BritezaAtlasHighlightStyle.Zoom;
        default:
          return BritezaAtlasHighlightStyle.None;
      }
    }

    // Fields > Symbol Settings
    private static string AtlasToBmsMaturityFilter(Enum maturityFilter)
    {
      // The names do not line up here: the Atlas HideWords member corresponds to the host's
      // HideAll, so a stored HideWords is written as "HideAll".
      var filter = MaturityFilterEnum.AllowAll;
      switch ((BritezaAtlasSymbolMaturityFilter)maturityFilter)
      {
        case BritezaAtlasSymbolMaturityFilter.All:
          filter = MaturityFilterEnum.AllowAll;
          break;
        case BritezaAtlasSymbolMaturityFilter.HideExplicit:
          filter = MaturityFilterEnum.HideExplicit;
          break;
        case BritezaAtlasSymbolMaturityFilter.HideWords:
          filter = MaturityFilterEnum.HideAll;
          break;
      }
      return filter.ToString();
    }

    /// <summary>
    /// Reverse of the mapping above: "AllowAll" yields All and "HideAll" yields HideWords;
    /// unreadable text yields All.
    /// </summary>
    private static Enum BmsToAtlasMaturityFilter(string filter)
    {
      if (!Enum.TryParse(filter, out MaturityFilterEnum maturityFilter))
      {
        return BritezaAtlasSymbolMaturityFilter.All;
      }
      switch (maturityFilter)
      {
        case MaturityFilterEnum.AllowAll:
          return BritezaAtlasSymbolMaturityFilter.All;
        case MaturityFilterEnum.HideExplicit:
          return BritezaAtlasSymbolMaturityFilter.HideExplicit;
        case MaturityFilterEnum.HideAll:
          return BritezaAtlasSymbolMaturityFilter.HideWords;
        default:
          return BritezaAtlasSymbolMaturityFilter.All;
      }
    }
    
    // Scanning + Touch + External Selection
    private static string AtlasToBmsSwitchKey(Enum switchHotKey)
    {
      // Several Atlas values share one host key: Screen and Space both become Keys.Space, and an
      // unmatched value also stays Space. Enter becomes Keys.Return and the digit names become D0
      // to D9.
      var key = Keys.Space;
      switch ((BritezaAtlasSwitchHotKey)switchHotKey)
      {
        case BritezaAtlasSwitchHotKey.Screen:
          key = Keys.Space;
          break;
        case BritezaAtlasSwitchHotKey.DownArrow:
          key = Keys.Down;
          break;
        case BritezaAtlasSwitchHotKey.UpArrow:
          key = Keys.Up;
          break;
        case BritezaAtlasSwitchHotKey.LeftArrow:
          key = Keys.Left;
          break;
        case BritezaAtlasSwitchHotKey.RightArrow:
          key = Keys.Right;
          break;
        case BritezaAtlasSwitchHotKey.Tab:
          key = Keys.Tab;
          break;
        case BritezaAtlasSwitchHotKey.Space:
          key = Keys.Space;
          break;
        case BritezaAtlasSwitchHotKey.Enter:
          key = Keys.Return;
          break;
        case BritezaAtlasSwitchHotKey.Zero:
          key = Keys.D0;
          break;
        case BritezaAtlasSwitchHotKey.One:
          key = Keys.D1;
          break;
        case BritezaAtlasSwitchHotKey.Two:
          key = Keys.D2;
          break;
        case BritezaAtlasSwitchHotKey.Three:
          key = Keys.D3;
          break;
        case BritezaAtlasSwitchHotKey.Four:
          key = Keys.D4;
          break;
        case BritezaAtlasSwitchHotKey.Five:
          key = Keys.D5;
          break;
        case BritezaAtlasSwitchHotKey.Six:
          key = Keys.D6;
          break;
        case BritezaAtlasSwitchHotKey.Seven:
          key = Keys.D7;
          break;
        case BritezaAtlasSwitchHotKey.Eight:
          key = Keys.D8;
          break;
        case BritezaAtlasSwitchHotKey.Nine:
          key = Keys.D9;
          break;
        case BritezaAtlasSwitchHotKey.LeftMouseButton:
          key = Keys.LeftMouseButton;
          break;
        case BritezaAtlasSwitchHotKey.RightMouseButton:
          key = Keys.RightMouseButton;
          break;
      }
      return key.ToString();
    }

    /// <summary>
    /// Keys.Space always comes back as the Atlas Space member, so an Atlas value of Screen written
    /// out and read back returns as Space.
    /// </summary>
    private static Enum BmsToAtlasSwitchKey(string switchHotKey)
    {
      // Parse failure yields Space, the same value the forward converter uses as its fallback.
      if (!Enum.TryParse(switchHotKey, out Keys bms))
      {
        return BritezaAtlasSwitchHotKey.Space;
      }
      // Keys without a listed case, such as letter keys, fall to the default and become Space.
      switch (bms)
      {
        case Keys.Space:
          return BritezaAtlasSwitchHotKey.Space;
        case Keys.Down:
          return BritezaAtlasSwitchHotKey.DownArrow;
        case Keys.Up:
          return BritezaAtlasSwitchHotKey.UpArrow;
        case Keys.Left:
          return BritezaAtlasSwitchHotKey.LeftArrow;
        case Keys.Right:
          return BritezaAtlasSwitchHotKey.RightArrow;
        case Keys.Tab:
          return BritezaAtlasSwitchHotKey.Tab;
        case Keys.Return:
          return BritezaAtlasSwitchHotKey.Enter;
        case Keys.D0:
          return BritezaAtlasSwitchHotKey.Zero;
        case Keys.D1:
          return BritezaAtlasSwitchHotKey.One;
        case Keys.D2:
          return BritezaAtlasSwitchHotKey.Two;
        case Keys.D3:
          return BritezaAtlasSwitchHotKey.Three;
        case Keys.D4:
          return BritezaAtlasSwitchHotKey.Four;
        case Keys.D5:
          return BritezaAtlasSwitchHotKey.Five;
        case Keys.D6:
          return BritezaAtlasSwitchHotKey.Six;
        case Keys.D7:
          return BritezaAtlasSwitchHotKey.Seven;
        case Keys.D8:
          return BritezaAtlasSwitchHotKey.Eight;
        case Keys.D9:
          return BritezaAtlasSwitchHotKey.Nine;
        case Keys.LeftMouseButton:
          return BritezaAtlasSwitchHotKey.LeftMouseButton;
        case Keys.RightMouseButton:
          return BritezaAtlasSwitchHotKey.RightMouseButton;
        default:
          return BritezaAtlasSwitchHotKey.Space;
      }
    }

    #endregion
  }
}
