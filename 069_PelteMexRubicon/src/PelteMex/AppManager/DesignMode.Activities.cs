namespace PelteMex.AppManager
{
	public partial class DesignMode
	{
		/// <summary>
		/// Selects the atom alone, as the activity selects a page it opens: the selection is
		/// replaced, the change is told and the selection is drawn.
		/// </summary>
		public DesignSelection SelectionAdd(Atom.Atom atom)
		{
			return SelectionAdd(atom, false, true);
		}
	}
}
