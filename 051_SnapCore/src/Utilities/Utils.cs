using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json.Linq;
using Snap.Core.Common;
using Snap.Core.Services;
using HtmlAgilityPack;

namespace Snap.Core.Utilities
{
	public static class Utils
	{
		//
		// Encrypt a sequence of bytes to obfuscate it. Returns null if bytesToScramble is null.
		//
        // Note:
		// At the end of the day, this encryption scheme is very simple. If someone really wants to decrypt the contents they can
		// decompile the source code.  Also, the string to encrypt is too small for this HUGE random key to make any
		// difference.  The only thing this is going to do in the scenario that something is encrypted and distributed to someone who
		// does not have the application is to obfuscate it for that person, who would have to go through the trouble of
		// decompiling this code to be able to decrypt it.
		//
		public static byte[] Scramble(byte[] bytesToScramble)
		{
			if(bytesToScramble == null)
			{
				return null;
			}

			//For some reason we can write an EMPTY FILE, but we cannot decrypt it, because UnScramble checks for less than 128 bytes
			//also - the export functions use this function to scramble, but decryption is only done from the JSON API. So it seems it's safe
			//to allow ourselves to export empty files.
			if(bytesToScramble.Length == 0)
			{
				return Array.Empty<byte>();
			}

			// Output is a 128-byte random header followed by one byte per input byte, so 10 input
			// bytes give 138 output bytes.
			Byte[] foo = new byte[128 + bytesToScramble.Length];
			Byte[] random = new byte[128];

			using(RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
			{
				rng.GetBytes(random);
			}

			for(int i = 0; i < 128; i++)
			{
				foo[i] = random[i];
			}

			foo[0] = 51; // 51 is an arbritrary decision that someday we may be using the 128 bit header for additional data or status or information

			// The rolling table is seeded from header bytes 115 to 127; UnScramble reads the same
			// range, so the header layout must not change.
			Byte[] scrambleTable = new Byte[13];
			for(int i = 0; i < 13; i++)
			{
				scrambleTable[i] = foo[128 - (13 - i)];  // start with a fraction of the random 128 byte header 	i=0 gets the 115th byte thru 127 (13 bytes)
			}

			// Header offsets plus counter ranges stay inside the header: A+f reaches 24, B+b 45,
			// C+c 69, D+d 94 and E+e 117, all below 128.
			int A = 0;		// starting position for copying random data 
			int B = 25;
			int C = 48;
			int D = 72;
			int E = 94;

			byte a = 0;
			byte b = 0;
			byte c = 0;
			byte d = 0;
			byte e = 0;
			byte f = 0;

			for(int i = 0; i < bytesToScramble.Length; i++)
			{
				foo[128 + i] = (Byte)((Byte)bytesToScramble[i] ^
									 foo[E + e] ^
									 foo[D + d] ^
									 foo[B + b] ^
									 foo[C + c] ^
									 foo[A + f] ^
									 scrambleTable[a]);

				// Feeding the output byte back into the table makes each byte depend on earlier
				// ones, so bytes must be processed strictly in order.
				scrambleTable[a] = foo[128 + i]; // use the previously scrambled byte as part of the random one time pad

				if(++a == 13)  // reset the scrambletable i back to the initial value
				{
					a = 0;
				}

				// The counters wrap at 13, 21, 22, 23, 24 and 25; UnScramble must use the
				// identical offsets and wrap points or output will not round-trip.
				if(++b == 21)
				{
					b = 0;
				}

				if(++c == 22)
				{
					c = 0;
				}

				if(++d == 23)
				{
					d = 0;
				}

				if(++e == 24)
				{
					e = 0;
				}

				if(++f == 25)
				{
					f = 0;
				}
			}

			return foo;
		}

		//This was UnScrabbleToFile in VS.
		public static byte[] UnScramble(byte[] bytesToUnScramble)
		{
			if(bytesToUnScramble == null)
			{
				return null;
			}

			// Anything not longer than the header holds no payload, which is why an empty file
			// scrambled to zero bytes also reads back as empty.
			if(bytesToUnScramble.Length <= 128)
			{
				return Array.Empty<byte>();
			}

			Byte[] foo = new byte[bytesToUnScramble.Length - 128];

			Byte[] scrambleTable = new Byte[13];
			for(int i = 0; i < 13; i++)
			{
				scrambleTable[i] = bytesToUnScramble[128 - (13 - i)];
			}

			int A = 0;		// starting position for copying random data 
			int B = 25;
			int C = 48;
			int D = 72;
			int E = 94;

			byte a = 0;
			byte b = 0;
			byte c = 0;
			byte d = 0;
			byte e = 0;
			byte f = 0;

			for(int i = 0; i < foo.Length; i++)
			{
				foo[i] = (Byte)((Byte)bytesToUnScramble[128 + i] ^ scrambleTable[a]);

				// Before the header XOR on the next line, the table entry XOR this value equals
				// the scrambled byte, the same update Scramble makes, so both sides stay in step.
				scrambleTable[a] ^= foo[i];  // use the raw un-keyed data as part of the key

				foo[i] ^= (Byte)((Byte)bytesToUnScramble[E + e] ^
								bytesToUnScramble[D + d] ^
								bytesToUnScramble[B + b] ^
								bytesToUnScramble[C + c] ^
								bytesToUnScramble[A + f]);

				if(++a == 13)
				{
					a = 0;
				}

				if(++b == 21)
				{
					b = 0;
				}

				if(++c == 22)
				{
					c = 0;
				}

				if(++d == 23)
				{
					d = 0;
				}

				if(++e == 24)
				{
					e = 0;
				}

				if(++f == 25)
				{
					f = 0;
				}
			}

			return foo;
		}

		public static void CopyStreamToStream(Stream readStream, Stream writeStream, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Length is read only when progress is wanted, since non-seekable streams throw on
			// Length.
			long totalLengthToCopy = 0;

			if(progressCallback != null)
			{
				// get the total length, but only calculate if its needed
				totalLengthToCopy = readStream.Length;
			}

			//the for progress, the frequencey in which the progressChanged event will be raised
			long progressTreshold = 0;
			// A ratio outside 0..1 leaves the threshold at 0, which reports after every buffer;
			// ratio 0.1 on 100,000 bytes reports after about every 10,000 bytes.
			if(progressCallback != null && progressCallback.ProgressFrequencyRatio >= 0f && progressCallback.ProgressFrequencyRatio <= 1f)
			{
				progressTreshold = (long)Math.Floor(progressCallback.ProgressFrequencyRatio * totalLengthToCopy);
			}

			cancellationToken.ThrowIfCancellationRequested();

			Byte[] buffer = new Byte[4096];
			long cumulativeRead = 0;

			int numRead = 0;
			long numReadNoCancel = 0;
			while((numRead = readStream.Read(buffer, 0, 4096)) > 0)
			{
				// Cancellation is checked around each write, so a cancelled copy can leave a
				// partly written destination.
				cancellationToken.ThrowIfCancellationRequested();
				writeStream.Write(buffer, 0, numRead);
				cancellationToken.ThrowIfCancellationRequested();
				numReadNoCancel += numRead;
				cumulativeRead += numRead;

				if(progressCallback != null && cumulativeRead >= progressTreshold)
				{
					progressCallback.OnProgressChanged(numReadNoCancel, totalLengthToCopy);
					cumulativeRead = 0;
				}
			}

			if(progressCallback != null) {
				// The final report always says complete, even when the last throttled report was
				// skipped.
				progressCallback.OnProgressChanged(totalLengthToCopy, totalLengthToCopy);
			}
		}
	}
}
