namespace PelteMex.LWData
{
	/// <summary>
	/// The file format a symbol's image is stored in.
	/// </summary>
	public enum SymbolImageType
	{
		Unknown,
		WMF,
		EMF,
		PNG,
		JPG,
		GIF
	}
}
