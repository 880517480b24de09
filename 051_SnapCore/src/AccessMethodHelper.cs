/*
 * Works out which per-access-method settings apply to the user's current access method, then reads
 * or writes them by reflection. It does this by choosing a property name on UserSettings from
 * settings.AccessMethodType and passing it to GetSetting or SetSetting; each successful write is
 * followed by settings.Save(true). An access method with no matching case leaves the name null, so
 * reads return default(T) and writes do nothing. The class also builds switch hot-key lists
 * filtered by platform, chooses the navigation type, scales outline thickness and loads overlay
 * and thumbnail image pairs for each access method.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using System;
using System.Collections.Generic;
using System.Reflection;
using Briteza.Access;
using Briteza.Device;
using OS = Briteza.Device.OperatingSystem;

namespace Snap.Core
{
    public class AccessMethodHelper
    {
        /// <summary>
        /// Cached so the lookups by name go through a single Type; the names are string literals,
        /// so renaming a UserSettings property only fails at run time, when GetProperty returns
        /// null and the following GetValue or SetValue call throws.
        /// </summary>
        private static readonly Type _userSettingsType = typeof(UserSettings);

        /// <summary>
        /// Resolves the three highlight property names once, in the constructor; changing
        /// AccessMethodType afterwards does not retarget an existing instance.
        /// </summary>
        public class HighlightPropertyHelper
        {
            private readonly UserSettings _settings;

            public HighlightPropertyHelper(UserSettings settings)
            {
                _settings = settings;
                // Touch has no case here, so all three names stay null; the getters then return
                // default values and the setters neither write nor save.
                switch (settings.AccessMethodType)
                {
                    case AccessMethodType.TouchEnter:
                        HighlightTypeProperty = "TouchEnterHighlightType";
                        HighlightColorProperty = "TouchEnterHighlightColor";
                        HighlightThicknessProperty = "TouchEnterHighlightThickness";
                        break;
                    case AccessMethodType.TouchExit:
                        HighlightTypeProperty = "TouchExitHighlightType";
                        HighlightColorProperty = "TouchExitHighlightColor";
                        HighlightThicknessProperty = "TouchExitHighlightThickness";
                        break;
                    case AccessMethodType.AuditoryTouch:
                        HighlightTypeProperty = "AuditoryTouchHighlightType";
                        HighlightColorProperty = "AuditoryTouchHighlightColor";
                        HighlightThicknessProperty = "AuditoryTouchHighlightThickness";
                        break;
                    case AccessMethodType.MouseDwell:
                        HighlightTypeProperty = "MouseDwellHighlightType";
                        HighlightColorProperty = "MouseDwellHighlightColor";
                        HighlightThicknessProperty = "MouseDwellHighlightThickness";
                        break;
                    case AccessMethodType.Scanning:
                        HighlightTypeProperty = "ScanningHighlightType";
                        HighlightColorProperty = "ScanningHighlightColor";
                        HighlightThicknessProperty = "ScanningHighlightThickness";
                        break;
                    case AccessMethodType.GazeSelection:
                        HighlightTypeProperty = "GazeSelectionHighlightType";
                        // For gaze selection the colour comes from the GazeSelectionFeedbackColor
                        // setting, not from a HighlightColor-named one.
                        HighlightColorProperty = "GazeSelectionFeedbackColor";
                        HighlightThicknessProperty = "GazeSelectionHighlightThickness";
                        break;
                }
            }

            /// <summary>
            /// Exposed so callers can match the setting's name, for example against property-change
            /// notifications; it is null for unmapped methods.
            /// </summary>
            public string HighlightTypeProperty { get; }
            public AccessMethodHighlightType HighlightType
            {
                get => GetSetting<AccessMethodHighlightType>(_settings, HighlightTypeProperty);
                // Each assignment writes through reflection and saves the settings straight away.
                set => SetSetting(_settings, HighlightTypeProperty, value);
            }

            public string HighlightColorProperty { get; }
            public BritezaColor HighlightColor
            {
                get => GetSetting<BritezaColor>(_settings, HighlightColorProperty);
                set => SetSetting(_settings, HighlightColorProperty, value);
            }

            public string HighlightThicknessProperty { get; }
            public AccessMethodHighlightThickness HighlightThickness
            {
                get => GetSetting<AccessMethodHighlightThickness>(_settings, HighlightThicknessProperty);
                set => SetSetting(_settings, HighlightThicknessProperty, value);
            }
        }

        /// <summary>
        /// Mouse dwell and eye gaze both exclude the Screen switch; scanning, below, keeps it.
        /// </summary>
        public static IEnumerable<Enum> GetMouseDwellSwitchHotKeys() => GetPlatformSpecificSwitches(true);

        public static IEnumerable<Enum> GetEyeGazeSwitchHotKeys() => GetPlatformSpecificSwitches(true);

        public static IEnumerable<Enum> GetScanningSwitchHotKeys() => GetPlatformSpecificSwitches(false);

        /// <summary>
        /// The platform check runs eagerly when this is called, even though the returned sequence
        /// is filtered lazily.
        /// </summary>
        public static IEnumerable<Enum> GetPlatformSpecificSwitches(bool excludeScreen)
        {
            // The device is resolved from the container on every call; only iOS drops the two
            // mouse-button switches.
            bool excludeMouse = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem == OS.iOS;
            return GetFilteredSwitches(excludeScreen, excludeMouse);
        }

        public static IEnumerable<Enum> GetFilteredSwitches(bool excludeScreen, bool excludeMouse)
        {
            // Example: excludeScreen and excludeMouse both true yield every SwitchHotKey except
            // Screen, LeftMouseButton and RightMouseButton.
            return GetFilteredSwitches(switchHotKey =>
            {
                if (excludeScreen && switchHotKey == SwitchHotKey.Screen)
                {
                    return false;
                }
                if (excludeMouse)
                {
                    if (switchHotKey == SwitchHotKey.LeftMouseButton || switchHotKey == SwitchHotKey.RightMouseButton)
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// Values come back boxed as Enum in the order Enum.GetValues gives them; a null predicate
        /// keeps every value. Because this is an iterator, the predicate runs only as the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<Enum> GetFilteredSwitches(Func<SwitchHotKey, bool> predicate)
        {
            foreach (var switchHotKey in (SwitchHotKey[])Enum.GetValues(typeof(SwitchHotKey)))
            {
                if (predicate?.Invoke(switchHotKey) ?? true)
                {
                    yield return switchHotKey;
                }
            }
        }

        /// <summary>
        /// Reads both settings from the page set's user, so pageSet.User.Settings must be non-null.
        /// </summary>
        public static NavigationType GetActiveNavigationType(IPageSet pageSet)
        {
            return GetNavigationType(pageSet, pageSet.User.Settings.AccessMethodType, pageSet.User.Settings.TouchNavigationType);
        }

        /// <summary>
        /// Skips the page-set swipe check, so it can return a touch-only navigation type even where
        /// the other overload would force Both.
        /// </summary>
        public static NavigationType GetActiveNavigationType(UserSettings settings)
        {
            return GetNavigationType(settings.AccessMethodType, settings.TouchNavigationType);
        }

        public static NavigationType GetNavigationType(
            IPageSet pageSet,
            AccessMethodType accessMethodType,
            NavigationType touchNavigationType)
        {
            // A page set that cannot swipe always gets Both, whatever the access method.
            if (!pageSet.HasSwipeNavigationCapability)
            {
                return NavigationType.Both;
            }
            return GetNavigationType(accessMethodType, touchNavigationType);
        }

        /// <summary>
        /// Only plain Touch honours the chosen touch navigation type; for example, Scanning with
        /// Swipe stored returns Both.
        /// </summary>
        public static NavigationType GetNavigationType(AccessMethodType accessMethodType, NavigationType touchNavigationType)
        {
            if (accessMethodType == AccessMethodType.Touch)
            {
                return touchNavigationType;
            }
            return NavigationType.Both;
        }

        /// <summary>
        /// Auditory touch is the only method whose feedback voice cannot be switched off.
        /// </summary>
        public static bool IsFeedbackVoiceMandatory(UserSettings settings)
        {
            return settings.AccessMethodType == AccessMethodType.AuditoryTouch;
        }

        /// <summary>
        /// Touch, TouchEnter and AuditoryTouch have no case, so they read as false; AuditoryTouch
        /// is covered by IsFeedbackVoiceMandatory.
        /// </summary>
        public static bool GetActiveUseFeedbackVoice(UserSettings settings)
        {
            string propertyName = null;
            switch (settings.AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    propertyName = "TouchExitUseFeedbackVoice";
                    break;
                case AccessMethodType.MouseDwell:
                    propertyName = "MouseDwellUseFeedbackVoice";
                    break;
                case AccessMethodType.Scanning:
                    propertyName = "ScanningUseFeedbackVoice";
                    break;
                case AccessMethodType.GazeSelection:
                    propertyName = "GazeSelectionUseFeedbackVoice";
                    break;
            }
            return GetSetting<bool>(settings, propertyName);
        }

        /// <summary>
        /// Keep this mapping identical to the getter's; for unmapped methods the value is dropped
        /// and nothing is saved.
        /// </summary>
        public static void SetActiveUseFeedbackVoice(UserSettings settings, bool value)
        {
            string propertyName = null;
            switch (settings.AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    propertyName = "TouchExitUseFeedbackVoice";
                    break;
                case AccessMethodType.MouseDwell:
                    propertyName = "MouseDwellUseFeedbackVoice";
                    break;
                case AccessMethodType.Scanning:
                    propertyName = "ScanningUseFeedbackVoice";
                    break;
                case AccessMethodType.GazeSelection:
                    propertyName = "GazeSelectionUseFeedbackVoice";
                    break;
            }
            SetSetting(settings, propertyName, value);
        }

        /// <summary>
        /// Unlike the voice flag, AuditoryTouch has its own device id here; Touch and TouchEnter
        /// return null.
        /// </summary>
        public static string GetActiveFeedbackOutputDeviceId(UserSettings settings)
        {
            string propertyName = null;
            switch (settings.AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    propertyName = "TouchExitFeedbackOutputDeviceId";
                    break;
                case AccessMethodType.AuditoryTouch:
                    propertyName = "AuditoryTouchFeedbackOutputDeviceId";
                    break;
                case AccessMethodType.MouseDwell:
                    propertyName = "MouseDwellFeedbackOutputDeviceId";
                    break;
                case AccessMethodType.Scanning:
                    propertyName = "ScanningFeedbackOutputDeviceId";
                    break;
                case AccessMethodType.GazeSelection:
                    propertyName = "GazeSelectionFeedbackOutputDeviceId";
                    break;
            }
            return GetSetting<string>(settings, propertyName);
        }

        /// <summary>
        /// Mirrors the getter's mapping; for unmapped methods the call writes and saves nothing.
        /// </summary>
        public static void SetActiveFeedbackOutputDeviceId(UserSettings settings, string value)
        {
            string propertyName = null;
            switch (settings.AccessMethodType)
            {
                case AccessMethodType.TouchExit:
                    propertyName = "TouchExitFeedbackOutputDeviceId";
                    break;
                case AccessMethodType.AuditoryTouch:
                    propertyName = "AuditoryTouchFeedbackOutputDeviceId";
                    break;
                case AccessMethodType.MouseDwell:
                    propertyName = "MouseDwellFeedbackOutputDeviceId";
                    break;
                case AccessMethodType.Scanning:
                    propertyName = "ScanningFeedbackOutputDeviceId";
                    break;
                case AccessMethodType.GazeSelection:
                    propertyName = "GazeSelectionFeedbackOutputDeviceId";
                    break;
            }
            SetSetting(settings, propertyName, value);
        }

        /// <summary>
        /// Example with thickness 4: Thin gives 2, Medium gives 4 and Heavy gives 6; any other enum
        /// value returns 4 unchanged.
        /// </summary>
        public static float ScaleOutlineThickness(float thickness, AccessMethodHighlightThickness thicknessType)
        {
            switch (thicknessType)
            {
                case AccessMethodHighlightThickness.Thin:
                    return thickness * 0.50f;
                case AccessMethodHighlightThickness.Medium:
                    return thickness;
                case AccessMethodHighlightThickness.Heavy:
                    return thickness * 1.5f;
                default:
                    return thickness;
            }
        }

        /// <summary>
        /// A null name gives default(T), for example false or null. The cast unboxes, so for value
        /// types T must be the property's exact type or the cast throws.
        /// </summary>
        private static T GetSetting<T>(UserSettings settings, string propertyName)
        {
            if (propertyName == null)
            {
                return default;
            }
            return (T)_userSettingsType.GetProperty(propertyName).GetValue(settings);
        }

        /// <summary>
        /// Saving on every call means each setter persists on its own, with no batching.
        /// </summary>
        private static void SetSetting<T>(UserSettings settings, string propertyName, T value)
        {
            if (propertyName == null)
            {
                return;
            }
            _userSettingsType.GetProperty(propertyName).SetValue(settings, value);
            settings.Save(true);
        }
        /// <summary>
        /// Returns an (.emf overlay, .gif thumb) pair looked up by resource name; any access method
        /// not listed gives (null, null).
        /// </summary>
        public static (IBritezaImage overlay, IBritezaImage thumb) GetImages(AccessMethodType accessMethod)
        {
            var resources = CoreIoc.Provider.Resolve<IResourceService>();
            switch (accessMethod)
            {
                case AccessMethodType.Touch:
                    return (resources.GetImage("touch.emf"), resources.GetImage("touch.gif"));
                case AccessMethodType.TouchEnter:
                    return (resources.GetImage("touch_enter.emf"), resources.GetImage("touch_enter.gif"));
                case AccessMethodType.TouchExit:
                    return (resources.GetImage("touch_exit.emf"), resources.GetImage("touch_exit.gif"));
                case AccessMethodType.AuditoryTouch:
                    return (resources.GetImage("auditory_touch.emf"), resources.GetImage("auditory_touch.gif"));
                case AccessMethodType.MouseDwell:
                    return (resources.GetImage("mouse_dwell.emf"), resources.GetImage("mouse_dwell.gif"));
                case AccessMethodType.Scanning:
                    return (resources.GetImage("scanning.emf"), resources.GetImage("scanning.gif"));
                case AccessMethodType.GazeSelection:
                    return (resources.GetImage("eye_gaze.emf"), resources.GetImage("eye_gaze.gif"));
            }
            return (null, null);
        }

    }
}
