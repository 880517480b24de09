/*
 * A page-set-scoped behavior-support command. It holds a title, a "first" and a "then" button-data
 * object, and a flag for speaking headers. Running it records the language model it was run with
 * and makes itself the active behavior support of its own page set, falling back to the current
 * user's page set. Each setter raises a property-change notification only on a real change, and
 * deep copies pass the destination command to the button-data copies. Save and deletion are
 * forwarded to both button-data objects.
 */
using System;
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.BehaviorSupports;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command("FirstThenCmdNameKey", "FirstThenCmdDescKey", CommandCategoryType.BehaviorSupports, false, CommandScope.PageSet)]
    public class FirstThen : CommandHandler<ILanguageModel>, IButtonAutoPopulator, IBehaviorSupport
    {
        private string _title;
        private BehaviorSupportButtonData _firstButtonData;
        private BehaviorSupportButtonData _thenButtonData;
        private bool _speakHeaders;
        
        private ILanguageModel _languageModel;

        public FirstThen()
        {
            // Both button-data objects start non-null and receive this command as their owner
            // argument, and headers are spoken by default.
            FirstButtonData = new BehaviorSupportButtonData(this);
            ThenButtonData = new BehaviorSupportButtonData(this);
            SpeakHeaders = true;
        }

        public override bool ParticipatesInVisitMode => false;

        public override bool ExtendsVisitMode => false;

        public string Title
        {
            get { return _title; }
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a new
                // title and raises a notification.
                if (String.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }
                _title = value;
                OnPropertyChanged(CommandHandlerPropertyChange.Title);
            }
        }

        public BehaviorSupportButtonData FirstButtonData
        {
            get { return _firstButtonData; }
            set
            {
                // This is the static object.Equals: a same-reference or null-to-null assignment is
                // ignored, and otherwise the button data's own Equals decides.
                if (Equals(_firstButtonData, value))
                {
                    return;
                }
                _firstButtonData = value;
                OnPropertyChanged(CommandHandlerPropertyChange.FirstButtonData);
            }
        }

        public BehaviorSupportButtonData ThenButtonData
        {
            get { return _thenButtonData; }
            set
            {
                if (Equals(_thenButtonData, value))
                {
                    return;
                }
                _thenButtonData = value;
                OnPropertyChanged(CommandHandlerPropertyChange.ThenButtonData);
            }
        }

        public bool SpeakHeaders
        {
            get { return _speakHeaders; }
            set
            {
                if (_speakHeaders == value)
                {
                    return;
                }
                _speakHeaders = value;
                OnPropertyChanged(CommandHandlerPropertyChange.SpeakHeaders);
            }
        }

        /// <summary>
        /// Excluded from JSON; it is set only when the command executes.
        /// </summary>
        [JsonIgnore]
        public ILanguageModel LanguageModel
        {
            get => _languageModel;
            private set
            {
                if (Equals(_languageModel, value))
                {
                    return;
                }
                _languageModel = value;
                OnPropertyChanged(CommandHandlerPropertyChange.LanguageModel);
            }
        }

        /// <summary>
        /// The label falls back in order: title, then the first button's label, then the then
        /// button's label. If all three are empty, the result is an empty string, not null.
        /// </summary>
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            var label = string.Empty;
            if (!string.IsNullOrEmpty(Title))
            {
                label = Title;
            }
            else if (!string.IsNullOrEmpty(FirstButtonData.Label))
            {
                label = FirstButtonData.Label;
            }
            else if (!string.IsNullOrEmpty(ThenButtonData.Label))
            {
                label = ThenButtonData.Label;
            }
            return label;
        }

        /// <summary>
        /// The image is the first button's image, else the then button's image, and null when
        /// neither has one; the title plays no part.
        /// </summary>
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            IBritezaImage image = null;
            if (FirstButtonData.Image != null)
            {
                image = FirstButtonData.Image;
            }
            else if (ThenButtonData.Image != null)
            {
                image = ThenButtonData.Image;
            }
            return image;
        }

        public override bool WillChangeScreen(Button button)
        {
            // Always true, whatever the button.
            return true;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            // Copying into a handler of any other type is silently skipped.
            if (!(dstCommandHandler is FirstThen dstCommand))
            {
                return;
            }

            dstCommand.Title = Title;
            // DeepCopy is given the destination command, the same kind of owner argument the
            // constructor passes.
            dstCommand.FirstButtonData = FirstButtonData.DeepCopy(dstCommand);
            dstCommand.ThenButtonData = ThenButtonData.DeepCopy(dstCommand);
            // LanguageModel is not copied, so a copy gets one only when it is executed.
            dstCommand.SpeakHeaders = SpeakHeaders;

        }

        public override bool IsValid(IPageSet pageSet)
        {
            // Valid when any one of the three parts has content; for example, a title with both
            // buttons empty still counts as valid.
            return !string.IsNullOrEmpty(Title) || !FirstButtonData.IsEmpty() || !ThenButtonData.IsEmpty();
        }

        public override void Execute(ILanguageModel languageModel)
        {
            // The handler's own page set comes first and the current user's page set is the
            // fallback. With neither, the command returns without even storing the language model.
            var selectedPageSet = PageSet ?? CoreIoc.Provider.Resolve<IUserService>().CurrentUser?.PageSet;
            if (selectedPageSet == null)
            {
                return;
            }
            // Assigned before activation, so the LanguageModel change notification fires before
            // the page set's active behavior support changes.
            LanguageModel = languageModel;

            selectedPageSet.ActiveBehaviorSupport = this;
        }

        public override bool Save()
        {
            // The null-conditional calls cover button data that was set to null through the public
            // setters; the result is true either way.
            FirstButtonData?.Save();
            ThenButtonData?.Save();
            return true;
        }

        public override void OnAboutToBeDeleted()
        {
            FirstButtonData?.OnAboutToBeDeleted();
            ThenButtonData?.OnAboutToBeDeleted();
        }

        /// <summary>
        /// Equality covers the title (ordinal), both button-data objects and SpeakHeaders; the
        /// run-time language model is ignored.
        /// </summary>
        public override bool Equals(CommandHandler other)
        {
            var targerAsFirstThen = other as FirstThen;
            if (targerAsFirstThen == null)
            {
                return false;
            }

            if (!String.Equals(Title, targerAsFirstThen.Title, StringComparison.Ordinal))
            {
                return false;
            }

            if (!Equals(FirstButtonData, targerAsFirstThen.FirstButtonData))
            {
                return false;
            }

            if (!Equals(ThenButtonData, targerAsFirstThen.ThenButtonData))
            {
                return false;
            }

            if (SpeakHeaders != targerAsFirstThen.SpeakHeaders)
            {
                return false;
            }
            return true;
        }
    }
}
