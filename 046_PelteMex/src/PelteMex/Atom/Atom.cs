using System.Collections.Generic;
using System.Drawing;
using PelteMex.AppManager;
using PelteMex.Rubicon.AppManager;

namespace PelteMex.Atom
{
    /// <summary>
    /// An element of a main window's tree: windows, pages, buttons and the like. Every atom
    /// belongs to one main window and covers its bounding box, which is relative to its parent.
    /// </summary>
    public abstract class Atom
    {
        private readonly MainWindow _mainWindow;

        protected Atom(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        /// <summary>
        /// A main window is its own main window.
        /// </summary>
        public MainWindow MainWindow => _mainWindow ?? this as MainWindow;

        public IAppMngr AppMngr => MainWindow?.AppMngr;

        public MainWindowHostBase MainWindowHost => MainWindow?.MainWindowHost;

        /// <summary>
        /// The atom that holds this one; null for a main window and for atoms not yet added.
        /// </summary>
        public AtomOpen Parent { get; internal set; }

        public string Name { get; set; }

        /// <summary>
        /// Identifies the atom to the renderers and the script side.
        /// </summary>
        public string UniqueId { get; set; }

        /// <summary>
        /// Relative to the parent's top-left corner.
        /// </summary>
        public Rectangle BoundingBox { get; set; }

        public Size Size => BoundingBox.Size;

        /// <summary>
        /// The bounding box in window coordinates: offset by every parent up to the main window.
        /// </summary>
        public Rectangle ScreenRect
        {
            get
            {
                var rect = BoundingBox;
                if (Parent != null)
                    rect.Offset(Parent.ScreenRect.Location);
                return rect;
            }
        }

        public Capability Capabilities { get; set; }

        public DragType DragType { get; set; }

        public GroupScanType GroupScanType { get; set; }

        /// <summary>
        /// The place in a custom scan order; -1 when the atom has none.
        /// </summary>
        public int ScanOrder { get; set; } = -1;

        /// <summary>
        /// Spoken when the atom is highlighted and the settings ask for audio cues.
        /// </summary>
        public string AudioCue { get; set; }

        public virtual bool HasChildren => false;

        /// <summary>
        /// True when the atom has every capability asked for (so always for NoCapabilities).
        /// </summary>
        public bool HasCapability(Capability capability)
        {
            return (Capabilities & capability) == capability;
        }

        public virtual bool ContainsScreenPoint(Point pt)
        {
            return ScreenRect.Contains(pt);
        }

        /// <summary>
        /// The page the atom is on (the atom itself when it is a page); null when it is on none.
        /// </summary>
        public Page PageOf()
        {
            Atom atom = this;
            while (atom != null && !(atom is Page))
                atom = atom.Parent;
            return atom as Page;
        }

        /// <summary>
        /// Called by the input methods when a screen model item for this atom gains or loses its
        /// highlight. A primary (not buddy) highlight speaks the atom's audio cue when the
        /// settings ask for cues.
        /// </summary>
        public virtual void OnHighlight(bool highlight, bool isBuddy, IScreenModelItem item)
        {
            if (highlight && !isBuddy && !string.IsNullOrEmpty(AudioCue) && AppMngr?.SettingsCache?.SpeakAudioCue == true)
                AppMngr.SpeakAudioCue(AudioCue);

            Invalidate();
        }

        /// <summary>
        /// Adds the atom to a screen model when it serves what the flags ask for: a selectable
        /// atom when Selectable is asked, a droppable atom other than the dragged one (marked
        /// IsTarget) when DragTarget is asked. The atom must also have every capability asked
        /// for; HitTestAllowLocked asks for none.
        /// </summary>
        public virtual void AddToScreenModel(Atom target, List<IScreenModelItem> screenModel, List<Atom> selectAll, Capability capabilities,
            ScreenModelFlags flags, Atom dragAtom)
        {
            var itemFlags = ScreenModelItemFlags.None;
            bool add = (flags & ScreenModelFlags.Selectable) != ScreenModelFlags.None && HasCapability(Capability.Selectable);

            if ((flags & ScreenModelFlags.DragTarget) != ScreenModelFlags.None && dragAtom != null && dragAtom != this && HasCapability(Capability.Droppable))
            {
                add = true;
                itemFlags |= ScreenModelItemFlags.IsTarget;
            }

            if (add && HasCapability(capabilities & ~Capability.HitTestAllowLocked))
                screenModel.Add(new AtomScreenModelItem(this, itemFlags));
        }

        /// <summary>
        /// Marks the atom's screen area for redrawing.
        /// </summary>
        public void Invalidate()
        {
            MainWindow?.Invalidate(ScreenRect);
        }
    }
}
