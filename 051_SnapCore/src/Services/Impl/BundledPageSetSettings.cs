/*
 * Each public method adjusts a UserSettings object for one bundled page set, and these methods
 * never read the passed IGlobalSettings. The Metacom variant builds a preferred symbol library
 * order only when both services resolve from the container and the product is enabled. The other
 * variants set fixed scanning or speech flags and leave every other setting untouched.
 */
using System;
using System.Collections.Generic;
using Snap.Core.EntityModel;
using Briteza.Access.BasicAccess;

namespace Snap.Core.Services.Impl
{
    public static class BundledPageSetSettings
    {
        public static void SetMetacomSettings(UserSettings userSettings, IGlobalSettings globalSettings)
        {
            // Fixed library id that must head the preferred order.
            var metacomGuid = Guid.Parse("6EFF97D5-232F-4723-BEE4-089BF12F12AB");
            // If either service cannot be resolved or the product is disabled,
            // PreferredLibraryOrder keeps whatever value it already had.
            if (Ioc.CoreIoc.Provider.TryResolve<ProductManagement.Snap.ISnapProductManager>(out var snapProductManager) && snapProductManager.IsProductEnabled(ProductManagement.Snap.SnapProduct.Metacom) &&
                Ioc.CoreIoc.Provider.TryResolve<ISymbolService>(out var symbolService))
            {
                var preferredGuidOrder = new List<Guid> { metacomGuid };

                // The fixed id is skipped here so it appears once, at the front, even when it is
                // installed. Other libraries follow in the order LibrariesInstalled yields them.
                foreach (var library in symbolService.LibrariesInstalled(null))
                {
                    if (!library.Guid.Equals(metacomGuid))
                    {
                        preferredGuidOrder.Add(library.Guid);
                    }
                }

                userSettings.PreferredLibraryOrder = preferredGuidOrder;
            }
        }

        public static void SetCoreFirstScanningAccessMethod(UserSettings userSettings, IGlobalSettings globalSettings)
        {
            userSettings.ScanningGroupScan = true;
            userSettings.ScanningScanPattern = ScanPattern.RowColumn;
            userSettings.ScanningScanBlankButtons = true;
        }

        public static void SetPoddSettings(UserSettings userSettings, IGlobalSettings globalSettings)
        {
            userSettings.SpeakOnInsertToMessageWindow = false;
            userSettings.SpeakCharacters = false;
        }

        public static void SetTextSettings(UserSettings userSettings, IGlobalSettings globalSettings)
        {
            userSettings.SpeakCharacters = false;
        }

        public static void SetMotorPlanningSettings(UserSettings userSettings, IGlobalSettings globalSettings)
        {
        }
    }
}
