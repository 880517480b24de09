/*
 * Replays a stored infrared signal through the resolved IR handler. LearnedData holds the signal
 * as a string. The command counts as valid only when that string is non-empty, and it is the only
 * parameter copied and compared. Execute starts the send without awaiting it and logs any failure.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Utilities;
using System;
using System.Threading;
using Briteza.IrAbstractionComponent.IrHandler;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.SendIrSignalCmdNameKey), nameof(Strings.SendIrSignalCmdDescKey), CommandCategoryType.EnvironmentalControl)]
    public class SendIrSignal : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        private const int RemoteSymbolId = 55166;
        /// <summary>
        /// Receives failures from the send that Execute does not await.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SendIrSignal>>();
        
        private string _learnedData;

        public override bool ParticipatesInVisitMode => false;

        public override bool ExtendsVisitMode => false;

        public string LearnedData
        {
            get => _learnedData;
            set
            {
                // Uses ordinal comparison, so a notification fires only when the characters
                // actually differ.
                if (string.Equals(_learnedData, value, StringComparison.Ordinal)) return;

                _learnedData = value;
                OnPropertyChanged(nameof(LearnedData));
            }
        }

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize(Strings.SendIrSignalCmdNameKey, languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // The remote symbol is taken from the page set's image lookup.
            return pageSet.GetImage(0, RemoteSymbolId);
        }

        public override void Execute(IPageSet pageSet)
        {
            var iIrHandler = CoreIoc.Provider.Resolve<IIrHandler>();
            // A default token means nothing here can cancel the send once it starts.
            iIrHandler.SendSignal(LearnedData, default(CancellationToken)).FireAndForget(_logger);
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (dstCommandHandler is SendIrSignal dst)
            {
                dst.LearnedData = LearnedData;
            }
        }

        public override bool IsValid(IPageSet pageSet)
        {
            // Null or empty data makes the command invalid.
            return !string.IsNullOrEmpty(LearnedData);
        }

        public override bool Equals(CommandHandler other)
        {
            if (!(other is SendIrSignal cmd))
            {
                return false;
            }

            // Two nulls count as equal. When this side is null and the other is not, the result is
            // false. Otherwise the strings are compared ordinally.
            return (LearnedData == null && cmd.LearnedData == null) ||
                   (LearnedData?.Equals(cmd.LearnedData) ?? false);
        }
    }
}
