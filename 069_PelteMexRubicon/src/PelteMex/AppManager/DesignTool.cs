using PelteMex.Rubicon.Design.DesignToolProviders;

namespace PelteMex.AppManager
{
    /// <summary>
    /// One design tool: which op it starts, whether it is a default tool, one that finished
    /// ops may return to, and for a tool that places atoms the atom it places.
    /// </summary>
    public class DesignTool
    {
        public DesignTool(DesignToolType type, DesignOpType opType, bool isDefaultTool, AtomDefinition atomDefinition = null)
        {
            Type = type;
            OpType = opType;
            IsDefaultTool = isDefaultTool;
            AtomDefinition = atomDefinition;
        }

        public DesignToolType Type { get; }

        public DesignOpType OpType { get; }

        public bool IsDefaultTool { get; }

        /// <summary>
        /// The atom a placement or freeform tool creates; null for the other tools.
        /// </summary>
        public AtomDefinition AtomDefinition { get; }
    }
}
