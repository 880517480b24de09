using System;
using PelteMex.Atom.Render;

namespace PelteMex.LWData
{
  /// <summary>
  /// One symbol's images in a library: colour frames first, then the mono frames.
  /// </summary>
  public class SymbolDataRecord : DataManager.DataRecord
  {
    public SymbolDataRecord(string name) : base(name)
    {
    }

    public SymbolDataManager DataManager { get; set; }
    public SymbolImageType SymbolType { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int MonoFrameCount { get; set; }

    public bool HasMonoImage => MonoFrameCount > 0;

    /// <summary>
    /// The mono frames follow the colour frames.
    /// </summary>
    public int ColorFrameCount => AltStreamCount - MonoFrameCount;

    public int MonoFrameOffset => ColorFrameCount;

    public int FrameCount => AltStreamCount;

    /// <summary>
    /// The frame as an image of the registered image type.
    /// </summary>
    public IImage LoadImage(int index)
    {
      IImage image = ImageFactory.LoadFromFile(null);
      AltStreams[index].Load((reader, tag) => image.LoadFromReader(reader), null);
      return image;
    }

    public void SaveImage(IImage image, int index)
    {
      SymbolImageType? symbolType;
      if (image.SaveToDataManager(this, index, out symbolType) && symbolType.HasValue)
        SymbolType = symbolType.Value;
    }

    public void SaveImage(string fileName, int index)
    {
      byte[] data = System.IO.File.ReadAllBytes(fileName);
      SaveSpecificAltStream(index, (writer, tag) => { writer.Write(data); return true; }, null, global::DataManager.RecordCompressionEnum.None);
    }
  }
}
