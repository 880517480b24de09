namespace PelteMex.LWData
{
  /// <summary>
  /// The image cache; LWDataManager only closes it.
  /// </summary>
  public class ImageCacheManager
  {
    public void Close()
    {
    }
  }
}
