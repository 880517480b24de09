namespace PelteMex.Atom
{
    /// <summary>
    /// Adds and removes the tabs of a tab control.
    /// </summary>
    public class TabPageCollection
    {
        private readonly TabControl _owner;

        public TabPageCollection(TabControl owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Adds a tab named by the text, after the others, sized to the control's client area.
        /// </summary>
        public Tab Add(string text)
        {
            var tab = new Tab(_owner.MainWindow) { BoundingBox = _owner.ClientRect, Name = text };
            tab.AddChild(new SmartSym(_owner.MainWindow) { Text = text });
            _owner.AddChild(tab);
            return tab;
        }

        public void Remove(Tab tab)
        {
            _owner.RemoveChild(tab);
            _owner.Invalidate();
        }
    }
}
