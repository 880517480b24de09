namespace Briteza.Tts.Welderia
{
    /// <summary>
    /// The Welderia engine for MOV voices, registered apart from IWelderiaEngine.
    /// </summary>
    public interface IWelderiaMovEngine : ITtsEngine
    {
    }
}
