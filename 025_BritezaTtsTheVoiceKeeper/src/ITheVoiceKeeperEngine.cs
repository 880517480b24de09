namespace Briteza.Tts.TheVoiceKeeper
{
   /// <summary>
   /// The TheVoiceKeeper engine, registered under its own type so it can be told from the other
   /// engines.
   /// </summary>
   public interface ITheVoiceKeeperEngine : ITtsEngine
   {
   }
}
