using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using Common.Base.DataTypes;
using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Atom
{
    /// <summary>
    /// An element of a main window's tree: windows, pages, buttons and the like. Every atom
    /// belongs to one main window and covers its bounding box, which is relative to its parent.
    /// </summary>
    public abstract partial class Atom : IDisposable
    {
        public static string XmlNode_Name = "Name";
        public static string XmlNode_Scannable = "Scannable";
        public static string XmlNode_Locked = "Locked";
        public static string XmlAttr_Value = "value";
        private static string XmlNode_Atom = "atom";

        protected readonly MainWindow _mainWindow;

        /// <summary>
        /// Asked of each atom a search meets: true where the atom qualifies.
        /// </summary>
        public delegate bool AtomCallbackDelegate(Atom atom);

        protected Atom(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        /// <summary>
        /// A main window is its own main window.
        /// </summary>
        public MainWindow MainWindow => _mainWindow ?? this as MainWindow;

        public IAppMngr AppMngr => MainWindow?.AppMngr;

        public IMainWindowHost MainWindowHost => MainWindow?.MainWindowHost;

        private AtomOpen _parent;

        /// <summary>
        /// The atom that holds this one; null for a main window and for atoms not yet added.
        /// Setting it moves the atom into the new parent's children (on top), so null takes it
        /// off its page.
        /// </summary>
        public AtomOpen Parent
        {
            get => _parent;
            set
            {
                if (_parent == value)
                    return;

                _parent?.Children.Remove(this);
                _parent = value;
                if (value != null && !value.Children.Contains(this))
                    value.Children.Add(this);
            }
        }

        /// <summary>
        /// Set while the atom is in design mode's selection.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// A locked atom is not hit in design mode unless HitTestAllowLocked is asked for.
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// The area children and content are placed in, in the atom's own coordinates.
        /// </summary>
        public virtual Rectangle ClientRect => new Rectangle(Point.Empty, Size);

        public string Name { get; set; }

        /// <summary>
        /// Identifies the atom to the renderers and the script side.
        /// </summary>
        public string UniqueId { get; set; }

        /// <summary>
        /// Relative to the parent's top-left corner.
        /// </summary>
        public Rectangle BoundingBox { get; set; }

        public Size Size { get => BoundingBox.Size; set => BoundingBox = new Rectangle(BoundingBox.Location, value); }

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
        /// The topmost atom at the point, this one or one of its descendants, that has the
        /// capabilities; a locked atom only where HitTestAllowLocked is asked for. Null when none.
        /// </summary>
        public Atom HitTest(Point pt, Capability capabilities)
        {
            Point hitPoint = Point.Empty;
            return HitTest(pt, ref hitPoint, capabilities, 0, null);
        }

        /// <summary>
        /// As HitTest above, among the atoms the callback accepts (all where it is null), passing
        /// over the first skip of them from the top. hitPoint becomes the point in the found atom's
        /// own coordinates.
        /// </summary>
        public Atom HitTest(Point pt, ref Point hitPoint, Capability capabilities, int skip, AtomCallbackDelegate callback)
        {
            var hits = new List<Atom>();
            CollectHits(pt, capabilities, callback, hits);
            if (skip < 0 || skip >= hits.Count)
                return null;

            Atom hit = hits[skip];
            hitPoint = new Point(pt.X - hit.ScreenRect.X, pt.Y - hit.ScreenRect.Y);
            return hit;
        }

        private void CollectHits(Point pt, Capability capabilities, AtomCallbackDelegate callback, List<Atom> hits)
        {
            if (!ContainsScreenPoint(pt))
                return;

            if (this is AtomOpen open)
            {
                for (int i = open.Children.Count - 1; i >= 0; i--)
                    open.Children[i].CollectHits(pt, capabilities, callback, hits);
            }

            if (IsHitCandidate(capabilities) && (callback == null || callback(this)))
                hits.Add(this);
        }

        /// <summary>
        /// Hands each atom below this one that lies inside the rectangle (or only crosses it, when
        /// crossing is set) and has the capabilities to the callback, and counts those it accepts.
        /// The atoms inside an accepted one are not visited.
        /// </summary>
        public int HitTest(Rectangle rect, Capability capabilities, bool crossing, AtomCallbackDelegate callback)
        {
            int count = 0;
            if (this is AtomOpen open)
            {
                foreach (var child in open.Children.ToArray())
                {
                    Rectangle childRect = child.ScreenRect;
                    bool inside = crossing ? rect.IntersectsWith(childRect) : rect.Contains(childRect);
                    if (inside && child.IsHitCandidate(capabilities) && callback(child))
                        count++;
                    else
                        count += child.HitTest(rect, capabilities, crossing, callback);
                }
            }

            return count;
        }

        private bool IsHitCandidate(Capability capabilities)
        {
            if (Locked && (capabilities & Capability.HitTestAllowLocked) == Capability.NoCapabilities)
                return false;

            return HasCapability(capabilities & ~Capability.HitTestAllowLocked);
        }

        /// <summary>
        /// Maps a point from one atom's coordinates to another's (client coordinates where the
        /// flag says so); a null atom stands for window coordinates.
        /// </summary>
        public static void MapPoint(Atom from, bool fromClient, Atom to, bool toClient, ref Point pt)
        {
            if (from != null)
            {
                pt.Offset(from.ScreenRect.Location);
                if (fromClient)
                    pt.Offset(from.ClientRect.Location);
            }

            if (to != null)
            {
                pt.Offset(-to.ScreenRect.X, -to.ScreenRect.Y);
                if (toClient)
                    pt.Offset(-to.ClientRect.X, -to.ClientRect.Y);
            }
        }

        /// <summary>
        /// Moves the rectangle (given the size) into the bounds: its right and bottom edges are
        /// pulled in first, then its left and top ones, so a rectangle larger than the bounds
        /// keeps their top left corner.
        /// </summary>
        public static void ValidateBoundingBox(ref RectangleF rect, Rectangle bounds, Size size)
        {
            rect.Size = size;
            if (rect.Right > bounds.Right)
                rect.X = bounds.Right - rect.Width;
            if (rect.Bottom > bounds.Bottom)
                rect.Y = bounds.Bottom - rect.Height;
            if (rect.X < bounds.Left)
                rect.X = bounds.Left;
            if (rect.Y < bounds.Top)
                rect.Y = bounds.Top;
        }

        /// <summary>
        /// Gives the atom a name no other atom on its page has: its own name, or its
        /// FriendlyObjectName where it has none, numbered from 2 where that is taken.
        /// </summary>
        public void ValidateName()
        {
            Atom root = (Atom)PageOf() ?? Parent;
            string baseName = string.IsNullOrEmpty(Name) ? FriendlyObjectName : Name;
            string name = baseName;
            for (int n = 2; root != null && root.IsNameUsed(name, this); n++)
                name = baseName + " " + n;
            Name = name;
        }

        private bool IsNameUsed(string name, Atom except)
        {
            if (this != except && Name == name)
                return true;

            return this is AtomOpen open && open.Children.Any(child => child.IsNameUsed(name, except));
        }

        /// <summary>
        /// The font the atom's text is shown in; null for an atom without text.
        /// </summary>
        public virtual FontDescr GetTextFormattingStyle()
        {
            return null;
        }

        /// <summary>
        /// The style Paste Style hands to other atoms: the atom's text formatting.
        /// </summary>
        public FontDescr CopyStyle()
        {
            return GetTextFormattingStyle();
        }

        /// <summary>
        /// Takes over a copied style; an atom without text has none to take.
        /// </summary>
        public virtual void PasteStyle(FontDescr style)
        {
        }

        /// <summary>
        /// Whether the atom takes the child; only containers do.
        /// </summary>
        public virtual bool CanAddChild(Atom child)
        {
            return false;
        }

        /// <summary>
        /// Called before design mode deletes the atom.
        /// </summary>
        public virtual void BeforeDelete()
        {
        }

        /// <summary>
        /// Only a Button without text or symbol is blank.
        /// </summary>
        public virtual bool IsBlankButton()
        {
            return false;
        }

        public virtual void OnKeyDown(KeyEventArgs e)
        {
        }

        public virtual void OnKeyPress(KeyPressEventArgs e)
        {
        }

        public virtual void OnKeyUp(KeyEventArgs e)
        {
        }

        public virtual void OnSysButtonDown(SysButton eBtn)
        {
        }

        public virtual void OnSysButtonUp(SysButton eBtn)
        {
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
        /// atom when Selectable is asked or drag targets are not (the Atlas player resets with
        /// voice flags only), a droppable atom other than the dragged one (marked IsTarget) when
        /// DragTarget is asked. The atom must also have every capability asked for;
        /// HitTestAllowLocked asks for none.
        /// </summary>
        public virtual void AddToScreenModel(Atom target, List<IScreenModelItem> screenModel, List<Atom> selectAll, Capability capabilities,
            ScreenModelFlags flags, Atom dragAtom)
        {
            var itemFlags = ScreenModelItemFlags.None;
            bool add = ((flags & ScreenModelFlags.Selectable) != ScreenModelFlags.None || (flags & ScreenModelFlags.DragTarget) == ScreenModelFlags.None)
                && HasCapability(Capability.Selectable);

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

        public virtual string FriendlyObjectName => "Atom";

        /// <summary>
        /// The name of the element the atom's data is saved in.
        /// </summary>
        public virtual string XmlNode_ObjectProp => XmlNode_Atom;

        /// <summary>
        /// The image drawn behind the atom; null when it has none.
        /// </summary>
        public virtual AtomImage BackgroundAtomImage => null;

        /// <summary>
        /// The properties the editor offers for the atom.
        /// </summary>
        public virtual IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            yield break;
        }

        #region script events

        /// <summary>
        /// The handlers of the atom's script events, one per event.
        /// </summary>
        public Dictionary<ScriptEventType, Action<EventObjectSetting[]>> Events { get; } = new Dictionary<ScriptEventType, Action<EventObjectSetting[]>>();

        /// <summary>
        /// The events the atom raises; every atom raises HighlightStateChanged.
        /// </summary>
        public virtual ScriptEventType SupportedEventTypes => ScriptEventType.HighlightStateChanged;

        /// <summary>
        /// The event a new handler is meant for when the editor names none.
        /// </summary>
        public virtual ScriptEventType DefaultEventType => ScriptEventType.None;

        /// <summary>
        /// Runs the atom's handler for the event with the settings. An event the atom does not
        /// support, or has no handler for, does nothing.
        /// </summary>
        public void HandleEvent(ScriptEventType eventType, EventObjectSetting[] settings)
        {
            if ((SupportedEventTypes & eventType) != eventType)
                return;

            if (Events.TryGetValue(eventType, out var handler))
                handler(settings);
        }

        #endregion

        #region capabilities and behaviour

        public void AddCapabilities(Capability capabilities)
        {
            Capabilities |= capabilities;
        }

        public void RemoveCapabilities(Capability capabilities)
        {
            Capabilities &= ~capabilities;
        }

        public virtual bool Selectable
        {
            get => HasCapability(Capability.Selectable);
            set
            {
                if (value)
                    AddCapabilities(Capability.Selectable);
                else
                    RemoveCapabilities(Capability.Selectable);
            }
        }

        /// <summary>
        /// Tells the window's input method that the atoms it may scan have changed, so that it
        /// builds its screen model again.
        /// </summary>
        protected void NotifyScanChange()
        {
            MainWindowHost?.ResetInputMethod();
        }

        public virtual void OnActivate(bool bActivate)
        {
        }

        protected virtual void OnEnabled(bool enabled)
        {
        }

        /// <summary>
        /// Called when the window switches to another mode.
        /// </summary>
        public virtual void OnModeChanged(ApplicationMode oldMode, ApplicationMode newMode)
        {
        }

        /// <summary>
        /// Lets the atom choose the cursor shown over it, and say whether the point is in an area
        /// that can be edited.
        /// </summary>
        public virtual void ClientCursor(Point p, bool bInDesignMode, ref AtomCursor cursor, ref bool bInEditableArea)
        {
        }

        public virtual void OnMouseUp(MouseEventArgs e)
        {
        }

        public virtual void OnDragEnter(DragEventArgs e)
        {
        }

        public virtual void OnDragDrop(DragEventArgs e)
        {
        }

        #endregion

        #region persistence

        /// <summary>
        /// The atom's place in the project: the unique ids from the main window down to it.
        /// </summary>
        public string GetRefPath()
        {
            return Parent == null ? UniqueId : Parent.GetRefPath() + "/" + UniqueId;
        }

        /// <summary>
        /// Registers the project media the atom uses with the project's media manager.
        /// </summary>
        public virtual void IncrementReferences(ProjectSys.MpsContext context)
        {
        }

        /// <summary>
        /// Writes an element with the name given and the value in its value attribute.
        /// </summary>
        protected static void WriteXmlValue(XmlWriter writer, string name, string value)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString(XmlAttr_Value, value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the font, where there is one, as an element with the name given: its face name in
        /// the value attribute, its point size and style flags in the size and style attributes.
        /// </summary>
        protected static void WriteXmlFont(XmlWriter writer, string name, FontDescr font)
        {
            if (font == null)
                return;

            writer.WriteStartElement(name);
            writer.WriteAttributeString(XmlAttr_Value, font.Name);
            writer.WriteAttributeString("size", XmlConvert.ToString(font.PtSize));
            writer.WriteAttributeString("style", XmlConvert.ToString((int)font.Style));
            writer.WriteEndElement();
        }

        /// <summary>
        /// The font of an element WriteXmlFont wrote.
        /// </summary>
        protected static FontDescr ReadXmlFont(XPathNavigator node)
        {
            return new FontDescr(node.GetAttribute(XmlAttr_Value, string.Empty), XmlConvert.ToSingle(node.GetAttribute("size", string.Empty)),
                (AtomFontStyle)XmlConvert.ToInt32(node.GetAttribute("style", string.Empty)));
        }

        /// <summary>
        /// Reads what Save writes: the name attribute and the value elements of the atom element.
        /// </summary>
        public virtual bool Load(XPathNavigator node, bool bDisplay)
        {
            return LoadAtomData(node);
        }

        private bool LoadAtomData(XPathNavigator node)
        {
            Name = node.GetAttribute(XmlNode_Name, string.Empty);

            XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);
            while (nodes.MoveNext())
            {
                string value = nodes.Current.GetAttribute(XmlAttr_Value, string.Empty);
                switch (nodes.Current.Name)
                {
                    case "uniqueId":
                        UniqueId = value;
                        break;
                    case "bounds":
                        var parts = value.Split(',');
                        BoundingBox = new Rectangle(XmlConvert.ToInt32(parts[0]), XmlConvert.ToInt32(parts[1]), XmlConvert.ToInt32(parts[2]), XmlConvert.ToInt32(parts[3]));
                        break;
                    case "capabilities":
                        Capabilities = (Capability)XmlConvert.ToInt32(value);
                        break;
                    case "audioCue":
                        AudioCue = value;
                        break;
                    case "scanOrder":
                        ScanOrder = XmlConvert.ToInt32(value);
                        break;
                    case "bgColor":
                        BgColor = Color.FromArgb(XmlConvert.ToInt32(value));
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the atom's own data in an element named XmlNode_ObjectProp of this class.
        /// </summary>
        public virtual void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Atom);
            writer.WriteAttributeString(XmlNode_Name, Name);
            WriteXmlValue(writer, "uniqueId", UniqueId);
            WriteXmlValue(writer, "bounds", string.Join(",", XmlConvert.ToString(BoundingBox.X), XmlConvert.ToString(BoundingBox.Y),
                XmlConvert.ToString(BoundingBox.Width), XmlConvert.ToString(BoundingBox.Height)));
            WriteXmlValue(writer, "capabilities", XmlConvert.ToString((int)Capabilities));
            WriteXmlValue(writer, "audioCue", AudioCue);
            WriteXmlValue(writer, "scanOrder", XmlConvert.ToString(ScanOrder));
            if (BgColor != null && !BgColor.IsEmpty)
                WriteXmlValue(writer, "bgColor", XmlConvert.ToString(BgColor.CurVal.ToArgb()));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Loads the data of the base class from the element nested in node that Save wrote.
        /// </summary>
        protected bool LoadNestedAtom(XPathNavigator node, bool bDisplay)
        {
            XPathNodeIterator nodes = node.SelectChildren(XmlNode_Atom, string.Empty);
            return !nodes.MoveNext() || LoadAtomData(nodes.Current);
        }

        #endregion

        #region copy/dispose

        /// <summary>
        /// Takes over the source's data. A clone keeps the source's unique id; a copy is a new atom
        /// and keeps its own.
        /// </summary>
        protected virtual void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            Name = sourceAtom.Name;
            if (!isCopy)
                UniqueId = sourceAtom.UniqueId;
            BoundingBox = sourceAtom.BoundingBox;
            Capabilities = sourceAtom.Capabilities;
            DragType = sourceAtom.DragType;
            GroupScanType = sourceAtom.GroupScanType;
            ScanOrder = sourceAtom.ScanOrder;
            AudioCue = sourceAtom.AudioCue;
        }

        /// <summary>
        /// A new atom of the same type with the source's data and its unique id; the children of
        /// a container are cloned with it.
        /// </summary>
        public virtual object Clone()
        {
            var clone = (Atom)Activator.CreateInstance(GetType(), _mainWindow);
            clone.CopyOrClone(this, false, true);
            return clone;
        }

        /// <summary>
        /// Set once the atom is disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
