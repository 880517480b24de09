namespace PelteMex.AppManager
{
    /// <summary>
    /// One design tool: which op it starts, and whether it is a default tool, one that finished
    /// ops may return to.
    /// </summary>
    public class DesignTool
    {
        public DesignTool(DesignToolType type, DesignOpType opType, bool isDefaultTool)
        {
            Type = type;
            OpType = opType;
            IsDefaultTool = isDefaultTool;
        }

        public DesignToolType Type { get; }

        public DesignOpType OpType { get; }

        public bool IsDefaultTool { get; }
    }
}
