using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Snap.Core.Ioc;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Metadata that is written into a file that contains a grid page
    /// </summary>
    public class PageMetadata
    {
        public const string PreReleaseContentIdentifier = "__PreRelease__";
        /// <summary>
        /// A SHA256 instance must not hash on several threads at once, so each thread gets its own.
        /// SignatureHasher creates it on first use, since a thread-static field takes no per-thread
        /// initializer.
        /// </summary>
        [ThreadStatic]
        private static SHA256 _signatureHasher;
        private readonly string _payloadJson;
        private LazySignatureInfo _lazySignatureInfo;
        private string _signature;
        private bool? _signatureValid;

        private PageMetadata()
        {
            ContentIdentifier = null;
            _signature = null;
            _payloadJson = null;
            // Marks invalid metadata as failed up front, so IsSignatureValid never hashes the null
            // payload, which ComputeSignature would reject.
            _signatureValid = false;
        }

        private PageMetadata(string contentIdentifier, Guid pageId)
        {
            // A null identifier is stored as empty, so the JSON payload always carries the
            // property.
            ContentIdentifier = contentIdentifier ?? "";

            // Build the JSON text holding the content identifier; the signature is appended later.
            var jo = new JObject(
                new JProperty("ContentIdentifier", ContentIdentifier)
            );
            _payloadJson = jo.ToString();
            // No signature yet. Signature computes it from the payload and this page ID on first
            // read.
            _lazySignatureInfo = new LazySignatureInfo(pageId);
        }

        private PageMetadata(string data)
        {
            var argEx = new ArgumentException("Cannot deserialize PageMetadata. The format of " + data + " is corrupt.");

            // A SHA-256 hash is 32 bytes, which Base64 encodes as 44 characters, the length
            // ComputeSignature returns.
            const int signatureSize = 44;
            if (data == null || data.Length < signatureSize)
            {
                throw argEx;
            }

            // The signature is stored at the end of the data, after the JSON payload.
            var payloadJsonLength = data.Length - signatureSize;
            // Data of exactly the signature length has no payload and is rejected as well.
            if (payloadJsonLength <= 0)
            {
                throw argEx; // This is a corrupted file, log it and blow away the corrupted data
            }
            _payloadJson = data.Substring(0, payloadJsonLength);

            // Malformed JSON throws from Parse, and Factory turns that into invalid metadata.
            var payloadJsonObject = JObject.Parse(_payloadJson);
            if (payloadJsonObject == null)
            {
                throw argEx; // This is a corrupted file, log it and blow away the corrupted data
            }

            var contentIdJsonToken = payloadJsonObject["ContentIdentifier"];
            if (contentIdJsonToken == null)
            {
                throw argEx; // This is a corrupted file, log it and blow away the corrupted data
            }
            ContentIdentifier = contentIdJsonToken.ToString();

            // _lazySignatureInfo stays null, so Signature returns this stored value unchanged.
            _signature = data.Substring(data.Length - signatureSize, signatureSize);
        }

        private static SHA256 SignatureHasher
        {
            get { return _signatureHasher ?? (_signatureHasher = SHA256.Create()); }
        }

        public string ContentIdentifier { get; }

        /// <summary>
        /// Generate the signature base64 string if it's not yet been created. The lazy creation is because we might not have the page ID at object creation time.
        /// And because creating the signature is expensive, we don't want to do it more than once.
        /// </summary>
        public string Signature
        {
            get
            {
                if (_lazySignatureInfo != null)
                {
                    _signature = ComputeSignature(_payloadJson, _lazySignatureInfo.PageId);
                    _lazySignatureInfo = null;
                }
                return _signature;
            }
        }

        public static PageMetadata Factory(string data)
        {
            // Blank data gives invalid metadata without logging anything.
            if (string.IsNullOrWhiteSpace(data))
            {
                return FactoryInvalidMetadata();
            }

            // Resolved outside the try, so a resolution failure propagates instead of producing
            // invalid metadata.
            var logger = CoreIoc.Provider.Resolve<ILogger<PageMetadata>>();

            try
            {
                return new PageMetadata(data);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, @"Failed to create metadata");
                return FactoryInvalidMetadata();
            }
        }

        public static PageMetadata Factory(string contentIdentifier, Guid pageId)
        {
            return new PageMetadata(contentIdentifier, pageId);
        }

        public static PageMetadata FactoryInvalidMetadata()
        {
            return new PageMetadata();
        }

        public static PageMetadata FactoryPreReleaseMetadata(string contentIdentifier, Guid pageId)
        {
            return new PageMetadata(contentIdentifier + PreReleaseContentIdentifier, pageId);
        }

        public bool IsSignatureValid(Guid pageId)
        {
            // The first result is cached and returned by every later call, whatever pageId is
            // passed then.
            if (_signatureValid.HasValue)
            {
                return _signatureValid.Value;
            }

            var generatedSignature = ComputeSignature(_payloadJson, pageId);
            _signatureValid = string.Compare(generatedSignature, Signature, StringComparison.Ordinal) == 0;
            return _signatureValid.Value;
        }

        /// <summary>
        /// Are these Metadata designated a "pre release" version? i.e created by DevTools or in Designer without publishing.
        /// </summary>
        public bool IsPreReleaseMetadata()
        {
            // The marker matches anywhere in the identifier, not only as the suffix
            // FactoryPreReleaseMetadata appends.
            return !string.IsNullOrEmpty(ContentIdentifier) && ContentIdentifier.Contains(PreReleaseContentIdentifier);
        }

        public string Serialize()
        {
            return ToString();
        }

        public override string ToString()
        {
            if (_payloadJson == null) // invalid metadata. Ignore the data we have but keep the signature
            {
                return Signature;
            }

            return _payloadJson + Signature; // ! causes base64 signature generation
        }

        /// <summary>
        /// The pipeline is the payload followed by the page ID in "B" format (braced GUID), then
        /// scramble, SHA-256, scramble, SHA-256 and Base64. Changing any step makes every stored
        /// signature fail validation.
        /// </summary>
        private static string ComputeSignature(string metadata, Guid uniqueId)
        {
            if (string.IsNullOrWhiteSpace(metadata))
            {
                throw new ArgumentOutOfRangeException("metadata must be valid to compute a signature for the page.");
            }

            // Calculate signature

            // The data we use to check the signature is config plus page ID
            var signatureData = Scramble(Encoding.UTF8.GetBytes($@"{metadata}{uniqueId:B}"));
            if (signatureData == null || signatureData.Length == 0)
            {
                throw new InvalidOperationException(@"Unable to create signatureData");
            }

            // Hash once
            var signatureHash = SignatureHasher.ComputeHash(signatureData);
            if (signatureHash == null || signatureHash.Length == 0)
            {
                throw new InvalidOperationException(@"Unable to create signatureHash");
            }

            // scramble and hash a second time
            var reversed = Scramble(signatureHash);
            if (reversed == null || reversed.Length == 0)
            {
                throw new InvalidOperationException(@"Unable to create scrambledHashData");
            }
            var doubleHash = SignatureHasher.ComputeHash(reversed);
            if (doubleHash == null || doubleHash.Length == 0)
            {
                throw new InvalidOperationException(@"Unable to create hashedHash");
            }

            return Convert.ToBase64String(doubleHash);
        }

        /// <summary>
        /// XORs every byte with the same constant. The output has the input's length, and applying
        /// it twice restores the input.
        /// </summary>
        private static byte[] Scramble(byte[] bytesToScramble)
        {
            return bytesToScramble.Select(b => (byte) (b ^ 0x40))
                .ToArray();
        }

        private class LazySignatureInfo
        {
            public LazySignatureInfo(Guid pageId)
            {
                PageId = pageId;
            }

            public Guid PageId { get; }
        }
    }
}
