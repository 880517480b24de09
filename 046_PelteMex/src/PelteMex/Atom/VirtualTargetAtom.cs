/*
 * Creates a closed atom that stands in for a screen model item, keeping the item as its parent and
 * starting with the item's bounding box.
 */
using PelteMex.AtlasCore.Base;
using PelteMex.AtlasCore.Base.AtlasUI;
using PelteMex.AtlasCore.Base.Graphics;
using PelteMex.AtlasCore.Base.Input;

namespace PelteMex.Atom
{
	public class VirtualTargetAtom : AtomClosed
	{
		private IScreenModelItem ParentItem
		{
			get;
            set;
		}
        
		public VirtualTargetAtom(IScreenModelItem parent, MainWindow mainWindow) : base(mainWindow)
        {
			ParentItem = parent;
			BoundingBox = parent.BoundingBox;
		}
	}
}
