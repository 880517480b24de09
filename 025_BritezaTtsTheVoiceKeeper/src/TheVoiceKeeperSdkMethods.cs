using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Briteza.Tts.TheVoiceKeeper
{
   /// <summary>
   /// Helper interface to inject variants of underlying sdk methods, 
   /// as well as to make unit testing easier.
   /// Note that this may not expose every method in the SDK in the interest 
   /// of abstracting the layer from the NuGet package(s)
   /// </summary>
   /// <remarks>Note that "global initializing" is done via <see cref="Initialize(string, string, int, string)"/>. This is not performed 
   /// in the constructor in the interest of timing for loading of resources, consistent with all other TTS engines at the time of this comment.</remarks>
   public interface ITheVoiceKeeperSdkMethods : IDisposable
   {
      /// <summary>
      /// Gets the assembly (File) version of the SDK
      /// </summary>
      [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "System.Object", Justification = "normal usage")]
      String Version { get; }

      /// <summary>
      /// Initializes the SDK in preparation for model loading and synthesis
      /// </summary>
      void Initialize(String enginePath, String cachePath, Int32 maxCacheSize, String licenseKey);

      /// <summary>
      /// Loads a <c>TheVoiceKeeperSdkModel</c> into memory, based on a file given
      /// </summary>
      ITheVoiceKeeperSdkModel LoadModel(String modelPath);

      /// <summary>
      /// Synthesizes audio via the given model object, from text given
      /// </summary>
      Stream Synthesize(ITheVoiceKeeperSdkModel model, String text, Single speed, Single pitch);

      /// <summary>
      /// Halts all current synthesis activity
      /// </summary>
      void StopSynthesize();
   }

   /// <summary>
   /// Represents a model loaded via <c>ITheVoiceKeeperSdkMethods</c>
   /// </summary>
   public interface ITheVoiceKeeperSdkModel : ITtsAudioFormatProvider
   {
      /// <summary>
      /// Gets the file path that was last loaded into this model
      /// </summary>
      String ModelPath { get; }
   }
}
