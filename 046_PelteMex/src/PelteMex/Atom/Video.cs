/*
 * Presents one video on a page as an atom that drives a media player, with a preview image,
 * on-screen player controls and XML persistence. The media player exists only once
 * CreateMediaPlayer has run, so every player command checks for it and most also need a loaded URI
 * before passing the call on. Play and Preload build a media-host URI from the resolved filename
 * and pass it to MaybeLoadFile. MaybeLoadFile either acts on the file already loaded or preloads a
 * different one. Mode changes, enable changes, activation and touch clicks stop, pause, resume or
 * toggle playback, and they show or hide the controls.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Xml.XPath;
using System.Collections.Generic;

using PelteMex.Core;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.LWData;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Atom.Render;

namespace PelteMex.Atom
{
    /// <summary>
    /// Video atom: it takes no children, it can be selected, edited, moved, sized and saved, and by
    /// default it responds to the Selected script event.
    /// </summary>
    public class Video : AtomOpen
    {
        /// <summary>
        /// Raised from _mediaPlayer_ItemCompleted with the player's own arguments, before the video
        /// is stopped for non-repeating playback.
        /// </summary>
        public event MediaPlayerEventHandler ItemCompleted;
        #region members

        /// <summary>
        /// Element name that Save writes and that XmlNode_ObjectProp reports for this atom type.
        /// </summary>
        public static string XmlNode_Object = "video";
        /// <summary>
        /// Written as the version attribute by Save; Load does not read it.
        /// </summary>
        private readonly string _currentVersion = "1.0";

        /// <summary>
        /// Built lazily by PreviewImage; disposed and cleared when PreviewFrameId changes and in
        /// Dispose.
        /// </summary>
        private AtomImage _previewImage;
        /// <summary>
        /// Null until CreateMediaPlayer runs and again after Dispose, which is why the commands
        /// below guard every access.
        /// </summary>
        private IVideoPlayerCommander _mediaPlayer;
        /// <summary>
        /// Created in the constructor and cleared in Dispose.
        /// </summary>
        private VideoPlayerControls _controls;

        /// <summary>
        /// Embedded media id; it is persisted as "fileName" and registered as a media reference.
        /// </summary>
        private string _fileId;
        private string _previewFrameId;
        /// <summary>
        /// Resolved from _fileId by the FileId setter, or set directly from a dropped file;
        /// MediaFileUri is built from it.
        /// </summary>
        private string _filename;
        private bool _touchControl;
        /// <summary>
        /// Records whether the video was running when it was disabled, so that enabling it again
        /// can resume playback.
        /// </summary>
        private bool _wasPlaying;
        /// <summary>
        /// Writing the field directly skips the player update done by the RepeatVideo setter.
        /// </summary>
        public bool _repeatVideo;
        /// <summary>
        /// Persisted ShowControls option; MaybeLoadFile also checks it before it notifies the
        /// controls of external play or stop.
        /// </summary>
        private bool _bShowControls;

        #endregion

        #region getters/setters (public)

        public IVideoPlayerCommander MediaPlayer
        {
            get { return _mediaPlayer; }
        }
        #endregion

        #region getters/setters (public)

        /// <summary>
        /// The setter looks up the embedded file name through the main window's media manager, so
        /// the filename always follows the id set here.
        /// </summary>
        public string FileId { 
            get { return _fileId; }
            set { 
                _fileId = value;
                _filename = _mainWindow.MediaManager.GetEmbeddedFileName(_fileId);;
            } 
        }

        /// <summary>
        /// The preview image serves as the atom's background, so the video draws its preview
        /// whenever the player is not drawing over it.
        /// </summary>
        public override AtomImage BackgroundAtomImage
        {
            get { return PreviewImage; }
        }

        /// <summary>
        /// Outside Use mode, or when no preview frame id is set, the image is the built-in
        /// "PreviewImage" resource. Otherwise the frame is loaded by id through the media manager.
        /// The result is cached until PreviewFrameId changes.
        /// </summary>
        public AtomImage PreviewImage
        {
            get
            {
                if (_previewImage == null)
                {
                    if (MainWindow.Mode != ApplicationMode.Use || string.IsNullOrWhiteSpace(_previewFrameId))
                    {
                        _previewImage = new AtomImage();
                        _previewImage.SetSymbolRef(AtomImageType.Normal, new SymbolReference(ImageFactory.LoadFromResource("PreviewImage")));
                    }
                    else
                    {
                        _previewImage = new AtomImage(PreviewFrameId, MainWindow.MediaManager);
                    }
                }

                return _previewImage;
            }
        }

        public string PreviewFrameId
        {
            get { return _previewFrameId; }
            set {
                // The cached image is disposed and cleared so that the next PreviewImage read
                // rebuilds it from the new id, and Invalidate repaints with it.
                _previewFrameId = value;
                _previewImage?.Dispose();
                _previewImage = null;
                this.Invalidate();
            }
        }

        public string Filename
        {
            get { return _filename; }
        }

        /// <summary>
        /// For example, the filename "my clip.mp4" gives MediaHostServiceURL +
        /// "mediaFile/my%20clip.mp4". An empty filename gives an empty string, which MaybeLoadFile
        /// treats as a request to unload.
        /// </summary>
        public string MediaFileUri
        {
            get { return string.IsNullOrEmpty(_filename)
                ? string.Empty 
                : AppMngr.MediaHostServiceURL + "mediaFile/" + Uri.EscapeUriString(_filename); }
        }

        public bool TouchVideo
        {
            get { return _touchControl; }
            set { _touchControl = value; }
        }

        /// <summary>
        /// Outside Use mode, or before the player exists, only the field changes; CreateMediaPlayer
        /// copies the value into the player when it is created.
        /// </summary>
        public bool RepeatVideo
        {
            get { return _repeatVideo; }
            set { 
                _repeatVideo = value;
                if (MainWindow.Mode == ApplicationMode.Use && _mediaPlayer != null)
                {
                    _mediaPlayer.Repeat = value; ;
                }
                Invalidate();
            }
        }
        public bool PlayOnLoad { get; set; }

        /// <summary>
        /// False when there is no player.
        /// </summary>
        public bool Muted
        {
            get
            {
                return _mediaPlayer != null && _mediaPlayer.Muted;
            }
        }

        /// <summary>
        /// URI currently loaded in the player, or null when there is no player.
        /// </summary>
        public string Current
        {
            get
            {
                return _mediaPlayer?.CurrentUri;
            }
        }

        public bool ShowControls
        {
            get { return _bShowControls; }
            set {
                // In Use mode ShowVideoControls shows the controls only if the new value is true
                // and hides them otherwise.
                _bShowControls = value;

                if (this.MainWindow.Mode == ApplicationMode.Use)
                {
                    // ShowControls get false for run mode, but to hide the
                    // controls for Use mode, caller should know the real state.
                    ShowVideoControls(true);
                }
                UpdateVideoPlayerControls();
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Yields the editable property definitions in sequence; Scannable and PreviewFrameId are
        /// offered only when LWDataManager.IsPowerUser is set.
        /// </summary>
        public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
            yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
            yield return new AtomPropertyDef("Selectable", AtomPropertyType.Selectable);
            if (LWDataManager.IsPowerUser)
            {
                yield return new AtomPropertyDef(XmlNode_Scannable, AtomPropertyType.Scannable);
            }
            yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);
            yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
            yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
            yield return new AtomPropertyDef("FileId", AtomPropertyType.Video);
            if (LWDataManager.IsPowerUser)
            {
                yield return new AtomPropertyDef("PreviewFrameId", AtomPropertyType.VideoPreview);
            }
            yield return new AtomPropertyDef("TouchVideo", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("RepeatVideo", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("ShowControls", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment);
            yield return new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment);
        }

        #endregion

        #region Construction/Destruction
        /// <summary>
        /// The controls are created here, but the media player is not; CreateMediaPlayer must be
        /// called before playback can do anything.
        /// </summary>
        public Video(MainWindow mainWindow) : base(mainWindow)
        {
            Capabilities = Capability.Selectable | Capability.Editable | Capability.Modifiable |
                       Capability.Movable | Capability.Saveable | Capability.Sizable;

            _controls = new VideoPlayerControls(this);
            PlayOnLoad = false;
        }

        /// <summary>
        /// Runs the basic constructor first, so capabilities and controls exist before Load applies
        /// the persisted values.
        /// </summary>
        public Video(MainWindow mainWindow, XPathNavigator node, bool bDisplay) : this(mainWindow)
        {
            Load(node, bDisplay);
        }
        #endregion


        #region Creation / removal
        /// <summary>
        /// Subscribes the load and completion handlers, which Dispose later removes, and copies the
        /// current repeat setting into the new player.
        /// </summary>
        public void CreateMediaPlayer()
        {
            _mediaPlayer = MediaPlayerFactory.Create(this.MainWindowHost, this);
            _mediaPlayer.ItemLoaded += new MediaPlayerEventHandler(_mediaPlayer_ItemLoaded);
            _mediaPlayer.ItemCompleted += new MediaPlayerEventHandler(_mediaPlayer_ItemCompleted);
            _mediaPlayer.Repeat =  RepeatVideo;
        }
        #endregion

        #region Player commands

        /// <summary>
        /// Returns whatever MaybeLoadFile returns for the current media URI with play requested.
        /// </summary>
        public bool Play()
        {
            if (MaybeLoadFile(MediaFileUri, true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// When the file is already loaded, this call stops playback instead of loading it again;
        /// see MaybeLoadFile.
        /// </summary>
        public bool Preload()
        {
            return MaybeLoadFile(MediaFileUri, false);
        }

        public bool Stop()
        {
            // Without a player or a loaded URI there is nothing to stop, and no control refresh
            // takes place.
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return false;

            if (_mediaPlayer.Stop())
            {
                // After a successful stop the position is rewound to 0, so the next Play starts
                // from the beginning; the controls are refreshed whether or not the stop
                // succeeded.
                _mediaPlayer.SetPosition(0);
                Invalidate();
                UpdateVideoPlayerControls();
                return true;
            }
            UpdateVideoPlayerControls();
            return false;
        }

        public bool Pause()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return false;

            if (_mediaPlayer.Pause())
            {
                Invalidate();
                UpdateVideoPlayerControls();
                return true;
            }
            UpdateVideoPlayerControls();
            return false;
        }

        /// <summary>
        /// Like the other transport commands, this returns false when nothing is loaded and
        /// otherwise returns the player's result.
        /// </summary>
        public bool JumpForward()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return false;

            if (_mediaPlayer.JumpForward())
            {
                return true;
            }
            return false;
        }

        public bool JumpReverse()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return false;

            if (_mediaPlayer.JumpReverse())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when nothing is loaded; otherwise the value comes from the player in the
        /// player's own units.
        /// </summary>
        public long GetPosition()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return 0;

            return _mediaPlayer.GetPosition();
        }

        public long GetDuration()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return 0;

            return _mediaPlayer.GetDuration();
        }

        public bool SetPosition(long pos)
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return false;

            return _mediaPlayer.SetPosition(pos);
        }

        /// <summary>
        /// The controls are refreshed before the restart is issued, not after it.
        /// </summary>
        public bool Restart()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return false;

            UpdateVideoPlayerControls();
            return _mediaPlayer.Restart();
        }

        /// <summary>
        /// Returns None when nothing is loaded. OnMouseUp treats that as not running, and OnEnabled
        /// pauses on it, which has no effect because Pause needs a loaded URI.
        /// </summary>
        public PlayerState GetState()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return PlayerState.None;

            return _mediaPlayer.GetState();
        }


        /// <summary>
        /// Checks only that a player exists, not that a URI is loaded; returns null otherwise.
        /// </summary>
        public IPlayerStatus GetPlayerStatus()
        {
            if (_mediaPlayer != null)
            {
                return _mediaPlayer.GetPlayerStatus();
            }

            return null;
        }

        /// <summary>
        /// The audio commands need only a player, not a loaded URI. They return false without one,
        /// and they refresh the controls in every case.
        /// </summary>
        public bool AudioMute(bool bMute)
        {
            bool bRet = _mediaPlayer == null ? false : _mediaPlayer.AudioMute(bMute);

            UpdateVideoPlayerControls();

            return bRet;
        }

        public bool GetAudioMute()
        {
            return _mediaPlayer != null && _mediaPlayer.Muted;
        }

        public bool VolumeUp()
        {
            bool bRet = _mediaPlayer == null ? false : _mediaPlayer.VolumeUp();

            UpdateVideoPlayerControls();

            return bRet;
        }

        public bool VolumeDown()
        {
            bool bRet = _mediaPlayer == null ? false : _mediaPlayer.VolumeDown();

            UpdateVideoPlayerControls();

            return bRet;
        }

        public bool AudioVol(int vol)
        {
            bool bRet = _mediaPlayer == null ? false : _mediaPlayer.AudioVol(vol);

            UpdateVideoPlayerControls();

            return bRet;
        }

        /// <summary>
        /// Returns 0 when there is no player.
        /// </summary>
        public int GetVolume()
        {
            if (_mediaPlayer != null)
            {
                return _mediaPlayer.GetVolume();
            }
            return 0;
        }


        #endregion

        #region private support

        /// <summary>
        /// Decides between unloading, acting on the loaded file and switching files. An empty URI
        /// unloads the player, or returns false if there is none. For the same URI with play=true,
        /// the controls get OnExternalPlay when ShowControls is set, and then the player plays;
        /// with play=false the player stops instead. A different URI requires a player: it is
        /// preloaded with the repeat flag and played only if requested.
        /// </summary>
        private bool MaybeLoadFile(string mediaFileId, bool play)
        {
            if (string.IsNullOrWhiteSpace(mediaFileId))
            {
                return _mediaPlayer == null ? false : _mediaPlayer.Unload(); 
            }

            // Uses string.Compare with no options, which is a culture-sensitive, case-sensitive
            // match.
            if (!string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri) && string.Compare(_mediaPlayer.CurrentUri, mediaFileId) == 0)
            {
                if (play)
                {
                    if ((_bShowControls) && (_controls != null)) // DD14
                    {
                        _controls.OnExternalPlay();
                    }
                    return _mediaPlayer.Play();
                }
                else
                {
                    if ((_bShowControls) && (_controls != null)) // DD14
                    {
                        _controls.OnExternalStop();
                    }
                    return _mediaPlayer.Stop();
                }
            }

            //we are trying to load a different file than is currently running in the player

            // Switching files within a video -- if not yet loaded player can be null
            if (_mediaPlayer == null)
            {
                return false;
            }

            if (!_mediaPlayer.Preload(mediaFileId, RepeatVideo))
            {
                return false;
            }

            return (play ? _mediaPlayer.Play() : true);
        }

        /// <summary>
        /// Refreshes the controls once the player reports that an item has loaded, so that duration
        /// and state show the new file.
        /// </summary>
        void _mediaPlayer_ItemLoaded(IVideoPlayerCommander player, string mediaFileId)
        {
            UpdateVideoPlayerControls();
        }

        /// <summary>
        /// Subscribers are told first. When the video does not repeat, Stop then rewinds it to
        /// position 0 and refreshes the controls.
        /// </summary>
        void _mediaPlayer_ItemCompleted(IVideoPlayerCommander player, string mediaFileId)
        {
            if (ItemCompleted != null)
            {
                ItemCompleted(player, mediaFileId);
            }
            if (!RepeatVideo)
            {
                Stop();
            }
        }

        #endregion

        #region getters/setters

        public override string FriendlyObjectName
        {
            get { return "Video"; }
        }

        public override string XmlNode_ObjectProp
        {
            get { return XmlNode_Object; }
        }

        #endregion

        #region programming

        /// <summary>
        /// Adds Selected to the event types that the base atom supports, and makes it the default
        /// event.
        /// </summary>
        public override ScriptEventType SupportedEventTypes
        {
            get
            {
                return (base.SupportedEventTypes | ScriptEventType.Selected);
            }
        }

        public override ScriptEventType DefaultEventType
        {
            get
            {
                return ScriptEventType.Selected;
            }
        }
        #endregion

        #region atom management

        /// <summary>
        /// Video atoms refuse all children, whatever the type.
        /// </summary>
        protected override bool CanAddChild(Atom child, Type type)
        {
            return false; // can't add anything
        }

        #region Selectable property

        /// <summary>
        /// Selectable is stored as a capability flag. NotifyScanChange runs after either change so
        /// that scanning picks up the new state.
        /// </summary>
        public override bool Selectable
        {
            get
            {
                return HasCapability(Capability.Selectable);
            }
            set
            {
                if (value)
                {
                    AddCapabilities(Capability.Selectable);
                }
                else
                {
                    RemoveCapabilities(Capability.Selectable);
                }

                NotifyScanChange();
            }
        }

        #endregion

        #region behavior

        public override void OnActivate(bool bActivate)
        {
            // Only activation in Use mode acts here, by showing the controls if ShowControls is
            // set; deactivation changes nothing.
            if (bActivate && MainWindow.Mode == ApplicationMode.Use)
            {
                ShowVideoControls(true); // Use mode videos all have controls...
            }
        }

        /// <summary>
        /// Only Use mode reacts. Disabling records whether the video was Running and pauses it in
        /// any state other than Stopped. Enabling again calls Play only if the video was running.
        /// For example: Running, then disabled, gives _wasPlaying = true and a pause; enabled
        /// again, it plays.
        /// </summary>
        protected override void OnEnabled(bool enabled)
        {
            if (MainWindow.Mode != ApplicationMode.Use)
                return;

            if (enabled)
            {
                if (_wasPlaying)
                {
                    Play();
                }
            }
            else
            {
                PlayerState state = GetState();

                if (state == PlayerState.Running)
                {
                    _wasPlaying = true;
                }
                else
                {
                    _wasPlaying = false;
                }

                if (state != PlayerState.Stopped)
                {
                    Pause();
                }
            }
        }

        /// <summary>
        /// Playback is stopped before the controls are shown or hidden, so that no video keeps
        /// running across a mode switch.
        /// </summary>
        public override void OnModeChanged(ApplicationMode oldMode, ApplicationMode newMode)
        {
            // Assume we've been playing this...
            Stop();

            // Show controls only for use mode
            ShowVideoControls(newMode == ApplicationMode.Use);
        }

        /// <summary>
        /// Shows the controls only when bShow and ShowControls are both true, and hides them in
        /// every other case. It expects _controls to exist, which holds from construction until
        /// Dispose.
        /// </summary>
        private void ShowVideoControls(bool bShow)
        {
            if (bShow && ShowControls)
            {
                _controls.ShowControls();
                return;
            }

            _controls.HideControls();
        }

        /// <summary>
        /// The null check covers calls made after Dispose has cleared _controls.
        /// </summary>
        private void UpdateVideoPlayerControls()
        {
            if (_controls != null)
            {
                _controls.UpdateUiStatus();
            }
        }

        public override void ClientCursor(Point p, bool bInDesignMode, ref PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.AtomCursor cursor, ref bool bInEditableArea)
        {
            // Outside design mode, a touch-enabled video shows the hand cursor; in every other
            // case the cursor is left as the caller set it.
            if (!bInDesignMode && _touchControl) // changes cursor for pausing video by hitting it
            {
                cursor = global::AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.Hand;
            }
        }
        #endregion

        #region persistence
        /// <summary>
        /// Registers the video file and the preview frame under this atom's reference path; empty
        /// ids are skipped.
        /// </summary>
        public override void IncrementReferences(ProjectSys.MpsContext context)
        {
            base.IncrementReferences(context);

            if (!string.IsNullOrEmpty(_fileId))
            {
                context.MediaManager.AddReference(_fileId, GetRefPath());
            }

            if (!string.IsNullOrEmpty(_previewFrameId))
            {
                context.MediaManager.AddReference(_previewFrameId, GetRefPath());
            }
        }

        /// <summary>
        /// Matches child element names case-insensitively and reads each value from the
        /// XmlAttr_Value attribute. The fileName, previewId, repeatVideo and selectable elements go
        /// through their setters, so the filename is resolved, the preview is reset and the player
        /// is updated. The touchControl and ShowControls elements are written straight to their
        /// fields and cause no UI change. XmlConvert.ToBoolean throws FormatException on text other
        /// than true, false, 1 or 0. Unrecognised elements are ignored.
        /// </summary>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);

            while (nodes.MoveNext())
            {
                if (string.Equals(nodes.Current.Name, "fileName", StringComparison.OrdinalIgnoreCase))
                 {
                        FileId = nodes.Current.GetAttribute(XmlAttr_Value, string.Empty);
                }
                 else if (string.Equals(nodes.Current.Name, "previewId", StringComparison.OrdinalIgnoreCase))
                 {
                     PreviewFrameId = nodes.Current.GetAttribute(XmlAttr_Value, string.Empty);
                 }
                 else if (string.Equals(nodes.Current.Name, "touchControl", StringComparison.OrdinalIgnoreCase))
                 {
                     _touchControl = XmlConvert.ToBoolean(nodes.Current.GetAttribute(XmlAttr_Value, string.Empty));
                 }
                 else if (string.Equals(nodes.Current.Name, "repeatVideo", StringComparison.OrdinalIgnoreCase))
                 {
                     RepeatVideo = XmlConvert.ToBoolean(nodes.Current.GetAttribute(XmlAttr_Value, string.Empty));
                 }
                 else if (string.Equals(nodes.Current.Name, "selectable", StringComparison.OrdinalIgnoreCase))
                 {
                     Selectable = XmlConvert.ToBoolean(nodes.Current.GetAttribute(XmlAttr_Value, string.Empty));
                 }
                else if (string.Equals(nodes.Current.Name, "ShowControls", StringComparison.OrdinalIgnoreCase))
                {
                    _bShowControls = XmlConvert.ToBoolean(nodes.Current.GetAttribute(XmlAttr_Value, string.Empty)); //DD14
                }
                else
                {
                    // A nested closed-atom element is converted through LoadAtomClosedToAtomOpen,
                    // and the base atom's own element is passed to base.Load.
                    if (string.Equals(nodes.Current.Name, AtomClosed.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
                    {
                        LoadAtomClosedToAtomOpen(nodes.Current, bDisplay);
                    }
                    else if (string.Equals(nodes.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
                    {
                        base.Load(nodes.Current, bDisplay);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the element names that Load expects, each as a value element inside this atom's
        /// element. The base content follows inside the same element, before it is closed.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);
            writer.WriteAttributeString("version", _currentVersion);

            writer.WriteAttributeString(XmlNode_Name, Name);

            WriteXmlValue(writer, "fileName", _fileId);

            WriteXmlValue(writer, "previewId", _previewFrameId);

            WriteXmlValue(writer, "touchControl", XmlConvert.ToString(_touchControl));

            WriteXmlValue(writer, "repeatVideo", XmlConvert.ToString(RepeatVideo));

            WriteXmlValue(writer, "selectable", XmlConvert.ToString(Selectable));
            //DD14
            WriteXmlValue(writer, "ShowControls", XmlConvert.ToString(ShowControls));

            base.Save(writer);

            writer.WriteEndElement();
        }
        #endregion

        #region events

        /// <summary>
        /// With touch control on, a click pauses a running video and calls Play in any other state,
        /// including None, Paused and Stopped.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs e)
        {
            // assume if they set the touch control option, they know what they are doing
            if (!_touchControl)
            {
                return;
            }

            if (GetState() != PlayerState.Running)
            {
                Play();
            }
            else
            {
                Pause();
            }
        }

        /// <summary>
        /// Offers a copy only when the dragged data carries a video.
        /// </summary>
        public override void OnDragEnter(DragEventArgs e)
        {
            if (e.Data.HasVideo())
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Returns before OnPrePageEdit when the atom is on no page, so the pre-edit and post-edit
        /// calls always come in pairs with the same label.
        /// </summary>
        public override void OnDragDrop(DragEventArgs e)
        {
            Page page = this.PageOf();
            if (page == null)
            {
                return;
            }

            MainWindowHost.OnPrePageEdit(page, "Drag & Drop");

            IDataObjectHelper dataObject = e.Data;

            if (dataObject.HasVideo())
            {
                string videoFile = dataObject.GetVideo();

                if (!string.IsNullOrEmpty(videoFile))
                {
                    // Sets the fields directly rather than through FileId: the filename is the
                    // dropped file and the id comes from the new embedded link, with no
                    // invalidate.
                    _filename = videoFile;
                    _fileId = MainWindow.MediaManager.CreateEmbeddedLink(videoFile, null, ProjectSys.EmbeddingLinkCreateOptions.None);
                }
            }

            MainWindowHost.OnPostPageEdit(page, "Drag & Drop");
        }

        #endregion

        #region copy/dispose

        /// <summary>
        /// Copies only from another Video and ignores any other source. RepeatVideo goes through
        /// its setter, so the player is updated in Use mode.
        /// </summary>
        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            Video source = sourceAtom as Video;
            if (source == null)
            {
                return;
            }

            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
            _fileId = source._fileId;
            _filename = source._filename;
            _touchControl = source._touchControl;
            RepeatVideo = source.RepeatVideo;
        }

        /// <summary>
        /// Set once cleanup has run, so repeated Dispose calls skip it.
        /// </summary>
        private bool _disposed = false;

        public bool IsDisposed
        {
            get
            {
                return _disposed;
            }
        }

        /// <summary>
        /// The base disposes first. The controls and player are released only when disposing is
        /// true, with the handlers unsubscribed before the player is disposed. The preview image is
        /// released on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);  //make sure the base class knows we're disposing

            if (!_disposed)
            {
                if (disposing)
                {
                    //  Get rid of the controls in case the parent or we have a reference
                    //  keeping us around
                    if (_controls != null)
                    {
                        _controls.Dispose(disposing);
                        _controls = null;
                    }
                    if (_mediaPlayer != null)
                    {
                        _mediaPlayer.ItemLoaded -= new MediaPlayerEventHandler(_mediaPlayer_ItemLoaded);
                        _mediaPlayer.ItemCompleted -= new MediaPlayerEventHandler(_mediaPlayer_ItemCompleted);

                        (_mediaPlayer as IDisposable)?.Dispose();
                        _mediaPlayer = null;
                    }
                }

                if (_previewImage != null)
                {
                    _previewImage.Dispose();
                    _previewImage = null;
                }
                _disposed = true;
            }
        }

        private static Color LetterBoxColor = Color.Black;

        #endregion
        #endregion
    }
}
