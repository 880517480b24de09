namespace PelteMex.Atom
{
    /// <summary>
    /// A set of tabs, its children, of which one (the active tab) is shown.
    /// </summary>
    public class TabControl : AtomOpen
    {
        private int _activeTab;

        public TabControl(MainWindow mainWindow) : base(mainWindow)
        {
            TabPageCollection = new TabPageCollection(this);
        }

        public TabPageCollection TabPageCollection { get; }

        public override string FriendlyObjectName => "Tab Control";

        /// <summary>
        /// The active tab; null when the control has no tabs.
        /// </summary>
        public Tab GetActiveTab()
        {
            var tabs = Children.FindAll(child => child is Tab);
            if (tabs.Count == 0)
                return null;

            return (Tab)tabs[System.Math.Min(_activeTab, tabs.Count - 1)];
        }

        /// <summary>
        /// Makes the tab at the index active; an index out of range changes nothing.
        /// </summary>
        public void SetActiveTab(int index)
        {
            if (index < 0 || index >= Children.FindAll(child => child is Tab).Count)
                return;

            _activeTab = index;
            Invalidate();
        }
    }
}
