/*
 * Checks which actions the supported-action service accepts, and which refused actions show a
 * notification. Fakes record each notification as text, and the font fake supports only "Arial".
 */
using System.Collections.Generic;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Internal.DataModel;
using Xunit;

namespace Program.Tests.Atlas
{
    public class SupportedActionServiceTests
    {
        /// <summary>
        /// Records each notification as its key, a colon, then the format parameters joined by
        /// commas, for example "Atlas_actionNotSupportedFormat:Print".
        /// </summary>
        private class Notifications : IBritezaAtlasNotificationService
        {
            public List<string> Shown { get; } = new List<string>();

            public void ShowNotification(string notificationTextKey, params object[] formatParams)
            {
                Shown.Add(notificationTextKey + ":" + string.Join(",", formatParams));
            }
        }

        /// <summary>
        /// Only "Arial" counts as a supported family, and every font path is null.
        /// </summary>
        private class Fonts : IBritezaAtlasFontService
        {
            public bool IsFontFamilySupported(string familyName) => familyName == "Arial";

            public string GetFontFamilyPath(string familyName) => null;
        }

        [Theory]
        [InlineData("Print", null, false, "Atlas_actionNotSupportedFormat:Print")]
        [InlineData("SpellCheck", null, false, "Atlas_actionNotSupportedFormat:SpellCheck")]
        [InlineData("SymbolateText", null, false, null)]
        [InlineData("SetVoice", null, false, null)]
        [InlineData("Font", "Arial", true, null)]
        [InlineData("Font", "Wingdings", false, null)]
        [InlineData("FontFace", "Arial", true, null)]
        [InlineData("SpeakText", null, true, null)]
        public void ActionsThePlayerCannotRunAreRefused(string action, string data, bool supported, string notification)
        {
            var notifications = new Notifications();
            // The font service is set through a static SetInstance, so each case sets it again
            // before using the service.
            BritezaAtlasFontService.SetInstance(new Fonts());
            var service = new BritezaAtlasSupportedActionService(notifications);

            Assert.Equal(supported, service.IsActionSupported(action, data));
            // The expected list is empty when no notification is named, so each call may show at
            // most one notification. Print and SpellCheck show one. SymbolateText, SetVoice and
            // the font cases are refused or accepted without one.
            Assert.Equal(notification == null ? new string[0] : new[] { notification }, notifications.Shown);
        }
    }
}
