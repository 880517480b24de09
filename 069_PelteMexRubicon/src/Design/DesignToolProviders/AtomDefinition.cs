using System;
using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Design.DesignToolProviders
{
    /// <summary>
    /// What a placing design tool creates: the atom class (built with its MainWindow constructor),
    /// its size in page units, its capabilities and the resource key of the text it starts with
    /// (null for none). What a definition holds is shown nowhere; this is the plainest form the
    /// tool provider needs.
    /// </summary>
    public class AtomDefinition
    {
        public AtomDefinition(Type atomType, Size size, Capability capabilities, string textKey)
        {
            AtomType = atomType;
            Size = size;
            Capabilities = capabilities;
            TextKey = textKey;
        }

        public Type AtomType { get; }

        public Size Size { get; }

        public Capability Capabilities { get; }

        public string TextKey { get; }
    }
}
