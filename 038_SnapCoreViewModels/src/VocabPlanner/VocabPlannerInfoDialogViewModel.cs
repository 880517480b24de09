/*
 * Backs a modal dialog that explains the vocabulary filter with an image, a title, a prompt and
 * two buttons. Both buttons close the modal: More info closes with ModalResult.Cancel and OK
 * closes with ModalResult.Ok. The constructor hands the base class a callback that forwards that
 * result to onDone. Labels are filled by Localize and can be refreshed through ILocalizable.
 */
namespace Snap.Core.ViewModels.VocabPlanner
{
    using System;
    using System.Windows.Input;
    using Snap.Core.Common;
    using Locale;
    using ViewModels.Common;

    public class VocabPlannerInfoDialogViewModel : ModalViewModel, ILocalizable
    {
        private string _titleText;
        private string _promptText;
        private string _moreInfoText;
        private string _closeText;
        private IBritezaImage _image;

        public VocabPlannerInfoDialogViewModel(Action<ModalResult> onDone)
            : base(result => onDone(result))
        {
            // The image is resolved from the resource service once, when the dialog is built. Its
            // setter is private and not called anywhere else, so the image never changes
            // afterwards.
            this.Image = Ioc.CoreIoc.Provider.Resolve<Services.IResourceService>().GetImage("vocab_planner.emf");

            this.Localize();
        }

        public string TitleText
        {
            get => this._titleText;
            private set
            {
                if (string.Equals(this._titleText, value))
                {
                    return;
                }

                this._titleText = value;
                this.RaisePropertyChanged(() => this.TitleText);
            }
        }

        public string PromptText
        {
            get => this._promptText;
            private set
            {
                if (string.Equals(this._promptText, value))
                {
                    return;
                }

                this._promptText = value;
                this.RaisePropertyChanged(() => this.PromptText);
            }
        }

        public string MoreInfoText
        {
            get => this._moreInfoText;
            private set
            {
                if (string.Equals(this._moreInfoText, value))
                {
                    return;
                }

                this._moreInfoText = value;
                this.RaisePropertyChanged(() => this.MoreInfoText);
            }
        }

        public string CloseText
        {
            get => this._closeText;
            private set
            {
                if (string.Equals(this._closeText, value))
                {
                    return;
                }

                this._closeText = value;
                this.RaisePropertyChanged(() => this.CloseText);
            }
        }

        public IBritezaImage Image
        {
            get => this._image;
            private set
            {
                if (Equals(this._image, value))
                {
                    return;
                }

                this._image = value;
                this.RaisePropertyChanged(() => this.Image);
            }
        }

        /// <summary>
        /// Closes with Cancel, so onDone can tell the two buttons apart only by Cancel versus Ok.
        /// </summary>
        public ICommand MoreInfoCommand => this.Commands.Get(() => this.Close(ModalResult.Cancel));

        public ICommand OkCommand => this.Commands.Get(() => this.Close(ModalResult.Ok));

        /// <summary>
        /// Called from the constructor after the image is set, and again through ILocalizable. Each
        /// setter raises a change only when the text differs.
        /// </summary>
        public void Localize()
        {
            this.TitleText = Strings.VocabularyFilter;
            this.PromptText = Strings.VocabFilterInfoDescription;
            this.MoreInfoText = Strings.MoreInfo;
            this.CloseText = Strings.GenericOK;
        }
    }
}
