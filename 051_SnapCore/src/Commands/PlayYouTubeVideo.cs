/*
 * Defines a button command that plays a YouTube video, with a URL, start and end times, and an
 * action for when the video completes. The video id is parsed from the URL and the video details
 * are fetched through YouTubeHelper. Both results are cached lazily and dropped whenever the URL
 * changes, so the label and thumbnail used for auto-populate follow the current URL. Execution
 * passes the button to the page set's PlayYouTubeVideoCommand. The command marks the button's
 * properties as user owned.
 */
using System;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Briteza.LanguageModel.Core;
using Snap.Core.Utilities;

namespace Snap.Core.Commands
{
    /// <summary>
    /// Plays a youtube video
    /// </summary>
    [Command(
        "PlayYouTubeVideoCmdNameKey",
        "PlayYouTubeVideoCmdDescKey",
        CommandCategoryType.Media,
        false,
        CommandScope.System)]
    public class PlayYouTubeVideo : CommandHandler<Button>, IButtonAutoPopulator, IButtonPropertyOwnershipSource
    {
        /// <summary>
        /// The logger is resolved per instance and passed to YouTubeHelper when details are
        /// fetched.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PlayYouTubeVideo>>();

        /// <inheritdoc/>
        public override bool ExtendsVisitMode
        {
            get { return true; }
        }

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode
        {
            get { return true; }
        }

        #region Parameters

        private string _url;

        /// <summary>
        /// Gets or sets the url
        /// </summary>
        public string Url
        {
            get { return _url; }
            set
            {
                // The ordinal comparison means a URL differing only in letter case counts as a
                // change and clears the caches.
                if (string.Equals(_url, value, StringComparison.Ordinal))
                    return;

                _url = value;

                // Clearing both caches makes the next read of VideoId or VideoDetails reparse and
                // refetch for the new URL.
                _videoId = null;
                _videoDetails = null;

                // Change events are raised for the derived values as well as Url, because their
                // next values now differ.
                OnPropertyChanged(ButtonDataproperty.VideoId);
                OnPropertyChanged(ButtonDataproperty.VideoDetails);
                OnPropertyChanged(ButtonDataproperty.Url);
            }
        }

        private int _startTime;

        /// <summary>
        /// Gets or sets the start time for the video
        /// </summary>
        public int StartTime
        {
            get { return _startTime; }
            set
            {
                if (_startTime == value)
                    return;

                _startTime = value;

                OnPropertyChanged(ButtonDataproperty.StartTime);
            }
        }

        private int _endTime;

        /// <summary>
        /// Gets or sets the end time for the video
        /// </summary>
        public int EndTime
        {
            get { return _endTime; }
            set
            {
                if (_endTime == value)
                    return;

                _endTime = value;

                OnPropertyChanged(ButtonDataproperty.EndTime);
            }
        }
        private VideoCompleteAction _videoCompleteAction;

        /// <summary>
        /// Gets or sets the Complete Action for the video
        /// </summary>
        public VideoCompleteAction VideoCompleteAction
        {
            get { return _videoCompleteAction; }
            set
            {
                if (_videoCompleteAction == value)
                    return;

                _videoCompleteAction = value;

                OnPropertyChanged(ButtonDataproperty.VideoCompleteAction);
            }
        }

        #endregion

        #region Youtube Details

        /// <summary>
        /// This field caches the parsed id and is null until first read or after a URL change.
        /// </summary>
        private string _videoId;
        /// <summary>
        /// Gets the video id parsed from the url
        /// </summary>
        [JsonIgnore]
        public string VideoId
        {
            // If parsing yields null, the field stays null and the next read parses again.
            get
            {
                // Only parse url once since this will remain constant till url changes
                if (_videoId == null)
                    _videoId = YouTubeHelper.ParseVideoIdFromUrl(_url);

                return _videoId;
            }
        }

        /// <summary>
        /// A nullable struct, so HasValue tells whether details have been fetched since the last
        /// URL change.
        /// </summary>
        private YouTubeVideoDetails? _videoDetails;

        /// <summary>
        /// Gets the video details 
        /// </summary>
        [JsonIgnore]
        public YouTubeVideoDetails VideoDetails
        {
            get
            {
                // Only request details once since this will remain constant till url changes
                if (!_videoDetails.HasValue)
                {
                    // The details are fetched with the VideoId property, which may itself trigger
                    // a parse first.
                    _videoDetails = YouTubeHelper.GetVideoDetails(VideoId, _logger);
                }

                return _videoDetails.Value;
            }
        }

        #endregion

        /// <inheritdoc />
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // Uses the title in the language the video creator gave it
            return VideoDetails.VideoTitle;
        }

        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // Reading VideoDetails here may start a details request through YouTubeHelper if none
            // is cached.
            return VideoDetails.VideoThumbnail;
        }

        /// <inheritdoc />
        public ButtonPropertyOwnership PropertyOwnership => ButtonPropertyOwnership.User;

        /// <inheritdoc />
        public override bool WillChangeScreen(Button button)
        {
            // This always reports a screen change, whatever the current state.
            return true;
        }

        /// <inheritdoc/>
        public override bool IsValid(IPageSet pageSet)
        {
            // A URL that is null, empty or whitespace makes the command invalid. Times and the
            // complete action are not checked here.
            return !String.IsNullOrWhiteSpace(_url);
        }

        /// <inheritdoc />
        public override bool Equals(CommandHandler other)
        {
            if (!(other is PlayYouTubeVideo otherTyped))
                return false;

            // Only the four parameters are compared. The cached id and details do not affect
            // equality.
            return string.Equals(Url, otherTyped.Url) &&
                   StartTime == otherTyped.StartTime &&
                   EndTime == otherTyped.EndTime &&
                   VideoCompleteAction == otherTyped.VideoCompleteAction;
        }

        /// <inheritdoc/>
        public override void Execute(Button button)
        {
            // Playback is delegated to the page set owning the button's page, which receives the
            // button itself.
            button.Page.PageSet.PlayYouTubeVideoCommand.Execute(button);
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (!(dstCommandHandler is PlayYouTubeVideo cmd))
                return;

            cmd.Url = Url;
            cmd.StartTime = StartTime;
            cmd.EndTime = EndTime;
            cmd.VideoCompleteAction = VideoCompleteAction;

            // The caches are copied after the parameters because the Url setter on the copy clears
            // them. Copying afterwards lets the copy skip reparsing and refetching.
            cmd._videoDetails = _videoDetails;
            cmd._videoId = _videoId;
        }
    }
}
