/*
 * Pairs a source image with a color replacement table and exposes the image bytes with those
 * colors swapped in. The factory only constructs. The nested ColorizedImage computes its
 * identifier and its recolored bytes on first read and keeps them, and all instances share one
 * static replacer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Briteza.SymbolColoring.Emf;

namespace Snap.Core.Common
{
    public sealed class ColorizedImageFactory : IColorizedImageFactory
    {
        public IColorizedImage Create(IBritezaImage source, Services.IColorReplacementInfo colorInfo)
        {
            return new ColorizedImage(source, colorInfo);
        }

        internal sealed class ColorizedImage : IColorizedImage
        {
            private readonly Services.IColorReplacementInfo _colorInfo;
            private readonly IBritezaImage _source;
            private byte[] _colorizedData;
            private string _identifier;

            /// <summary>
            /// Shared by every instance of the class rather than created per image.
            /// </summary>
            private static readonly EmfWmfSymbolColorReplacer Replacer = new EmfWmfSymbolColorReplacer();

            public ColorizedImage(IBritezaImage source, Services.IColorReplacementInfo colorInfo)
            {
                _source = source ?? throw new ArgumentNullException(nameof(source));
                _colorInfo = colorInfo ?? throw new ArgumentNullException(nameof(colorInfo));
            }

            /// <summary>
            /// Both properties fill their backing field on first access, and later reads return
            /// that cached value. Anything that changes in the source or color info afterwards is
            /// not reflected.
            /// </summary>
            public string Identifier => _identifier ?? (_identifier = ComputeIdentifier());
            public byte[] Data => _colorizedData ?? (_colorizedData = ComputeColorizedData());
            public Services.IColorReplacementInfo ColorInfo => _colorInfo;
            public IBritezaImage Source => _source;

            public IBritezaData DeepCopy()
            {
                // The copy gets a deep copy of the source but the same color info object. Its
                // caches start empty and are rebuilt on demand.
                return new ColorizedImage((IBritezaImage)_source.DeepCopy(), _colorInfo);
            }

            /// <summary>
            /// Depends on the color info alone, not on the source bytes. It hashes the info's
            /// Identifier as UTF-8, followed by each key and value Rgb in the dictionary's
            /// enumeration order, with a "CLR" tag.
            /// </summary>
            private string ComputeIdentifier()
            {
                var identifierBytes = new List<byte>();
                identifierBytes.AddRange(Encoding.UTF8.GetBytes(_colorInfo.Identifier));
                foreach (var kv in _colorInfo.Colors)
                {
                    identifierBytes.AddRange(BitConverter.GetBytes(kv.Key.Rgb));
                    identifierBytes.AddRange(BitConverter.GetBytes(kv.Value.Rgb));
                }

                return BritezaData.ComputeHashIdentifier(identifierBytes.ToArray(), "CLR");
            }

            private byte[] ComputeColorizedData()
            {
                // Copying first hands the replacer an array separate from _source.Data, so the
                // source's own buffer is not passed in.
                var bytes = new byte[_source.Data.Length];
                Array.Copy(_source.Data, bytes, bytes.Length);
                return Replacer.ReplaceColors(bytes, _colorInfo.Colors);
            }
        }
    }
}
