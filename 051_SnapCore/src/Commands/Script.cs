/*
 * Defines a behavior-support command that holds an ordered list of script lines and an optional
 * title. Running it records the language model and sets the script as the page set's active
 * behavior support, which makes the page set responsible for running the lines. The script owns
 * its lines: assigning the collection sets each line's owner. Save, deletion, deep copy and
 * equality all walk the lines in order. Auto-populate prefers the title, then the first line
 * label, and uses the first line image.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.BehaviorSupports;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    /// <summary>
    /// This command executes a script composed of text-to-speech, audio, and other commands.
    /// </summary>
    [Command(
        "ScriptCmdNameKey",
        "ScriptCmdDescKey",
        CommandCategoryType.BehaviorSupports,
        false,
        CommandScope.PageSet)]
    public class Script : CommandHandler<ILanguageModel>, IButtonAutoPopulator, IBehaviorSupport
    {
        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode
        {
            get { return false; }
        }

        private string _title;

        /// <summary>
        /// Gets or sets the title of the script. Identifies the script in sets of scripts.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                OnPropertyChanged(ButtonDataproperty.Title);
            }
        }

        /// <summary>
        /// Backing field for ScriptLines. It may be null, and every reader here treats null as an
        /// empty list.
        /// </summary>
        private ObservableCollection<BehaviorSupportButtonData> _scriptLines;

        /// <summary>
        /// Gets or sets the script lines which should be executed sequentially.
        /// </summary>
        public ObservableCollection<BehaviorSupportButtonData> ScriptLines
        {
            get { return _scriptLines; }
            set
            {
                // The static Equals falls back to reference equality for collections, so assigning
                // the same instance does nothing, while a different collection with equal contents
                // is still stored.
                if (Equals(_scriptLines, value)) return;
                _scriptLines = value;
                OnPropertyChanged(ButtonDataproperty.ScriptLines);
                if (value != null)
                {
                    foreach (var line in _scriptLines)
                    {
                        // Owners are set only for the lines present when the collection is
                        // assigned; lines added to it later do not pass through this setter.
                        line.__InternalSetOwner(this);
                    }
                }
            }
        }

        /// <summary>
        /// This value is set by Execute, not persisted, and is left in place after the run.
        /// </summary>
        private ILanguageModel _languageModel;

        /// <summary>
        /// Could transiently be assigned a language model so as to run the behavior.
        /// </summary>
        [JsonIgnore]
        public ILanguageModel LanguageModel
        {
            get { return _languageModel; }
            // The private setter means only Execute can assign a language model from outside the
            // class's own logic.
            private set
            {
                if (Equals(_languageModel, value)) return;
                _languageModel = value;
                OnPropertyChanged(ButtonDataproperty.LanguageModel);
            }
        }

        #region IButtonAutoPopulator

        /// <inheritdoc />
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // The title wins when it is non-empty.
            if (!string.IsNullOrEmpty(Title))
                return Title;
            // If there is no title, the first line with a non-empty label is used. For example,
            // labels "" and "Hi" give "Hi". With no such line the result is an empty string.
            foreach (var line in ScriptLines ?? Enumerable.Empty<BehaviorSupportButtonData>())
            {
                if (!string.IsNullOrEmpty(line.Label))
                    return line.Label;
            }
            return string.Empty;
        }

        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // The first line with an image supplies the picture. If no line has one, or the list
            // is null, the result is null.
            foreach (var line in ScriptLines ?? Enumerable.Empty<BehaviorSupportButtonData>())
            {
                if (line.Image != null)
                    return line.Image;
            }
            return null;
        }

        #endregion

        /// <inheritdoc />
        public override bool WillChangeScreen(Button button)
        {
            return true;
        }

        /// <inheritdoc />
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (!(dstCommandHandler is Script cmd)) return;
            cmd.Title = Title;
            // A fresh collection is built so the copy never shares lines with the source. A null
            // source list yields an empty, non-null collection on the copy.
            var scriptLines = new ObservableCollection<BehaviorSupportButtonData>();
            foreach (var scriptLine in ScriptLines ?? Enumerable.Empty<BehaviorSupportButtonData>())
            {
                // Each line is copied with the destination script as its argument, and the setter
                // below also sets the destination as owner of every copied line.
                scriptLines.Add(scriptLine.DeepCopy(cmd));
            }
            cmd.ScriptLines = scriptLines;
        }

        /// <inheritdoc/>
        public override bool IsValid(IPageSet pageSet)
        {
            // The script is valid if it has a title or at least one non-empty line. A null list
            // makes the comparison null == true, which is false.
            return
                !string.IsNullOrEmpty(Title) || ScriptLines?.Any(line => !line.IsEmpty()) == true;
        }

        /// <inheritdoc/>
        public override void Execute(ILanguageModel languageModel)
        {
            // The PageSet property is preferred, with the current user's page set as the fallback.
            // If neither is available, the method returns before storing the language model.
            var pageSet = PageSet ?? CoreIoc.Provider.Resolve<IUserService>().CurrentUser?.PageSet;
            if (pageSet == null)
                return;
            // The language model is assigned first, so it is already set when the page set's
            // ActiveBehaviorSupport changes to this script.
            LanguageModel = languageModel;
            pageSet.ActiveBehaviorSupport = this;
        }

        /// <inheritdoc/>
        public override bool Save()
        {
            foreach (var line in ScriptLines ?? Enumerable.Empty<BehaviorSupportButtonData>())
            {
                // Null entries are skipped. Save returns true whatever the lines do.
                line?.Save();
            }
            return true;
        }

        /// <inheritdoc/>
        public override void OnAboutToBeDeleted()
        {
            // Each line is told before the script is deleted, in list order, and null entries are
            // skipped.
            foreach (var line in ScriptLines ?? Enumerable.Empty<BehaviorSupportButtonData>())
            {
                line?.OnAboutToBeDeleted();
            }
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            if (!(other is Script otherTyped)) return false;
            if (!string.Equals(Title, otherTyped.Title, StringComparison.Ordinal))
                return false;
            // These three checks settle the null cases: two null lists are equal when the titles
            // match, and one null list is never equal to a non-null one.
            if (ScriptLines == null && otherTyped.ScriptLines == null)
                return true;
            if (ScriptLines == null && otherTyped.ScriptLines != null)
                return false;
            if (ScriptLines != null && otherTyped.ScriptLines == null)
                return false;

            // ReSharper disable once PossibleNullReferenceException
            if (ScriptLines.Count != otherTyped.ScriptLines.Count)
                return false;

            // Lines are compared pairwise in order, so the same lines in a different order make
            // the scripts unequal.
            for (var i = 0; i < ScriptLines.Count; i++)
            {
                var thisEntry = ScriptLines[i];
                var scriptEntry = otherTyped.ScriptLines[i];
                if (!Equals(thisEntry, scriptEntry))
                    return false;
            }
            return true;
        }
    }
}
