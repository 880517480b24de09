namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// Where a subclass stands in its theme class: its group, its index in the group and a sub
	/// index. Two ids are equal when all three are.
	/// </summary>
	public struct ThemeSubClassId
	{
		public ThemeSubClassId(ThemeSubClassGroup group, int index, int subIndex)
		{
			Group = group;
			Index = index;
			SubIndex = subIndex;
		}

		public ThemeSubClassGroup Group { get; }
		public int Index { get; }
		public int SubIndex { get; }
	}
}
