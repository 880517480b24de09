using System;
using System.Diagnostics.CodeAnalysis;

namespace Briteza.Tts.TheVoiceKeeper
{
   /// <remarks>Note that voice metadata may not yield a voice that is of fidelity to allow it to become valid to add or list a voice to the pool.</remarks>
   public interface ITheVoiceKeeperMetadata
   {
      String Name { get; }
      String Age { get; }
      String Locale { get; }
      String Gender { get; }
   }

   /// <summary>
   /// A null result, or any exception, leaves the voice out of the engine's list.
   /// </summary>
   public interface ITheVoiceKeeperMetadataProvider
   {
      ITheVoiceKeeperMetadata GetMetadata(String jsonFile);
   }
}
