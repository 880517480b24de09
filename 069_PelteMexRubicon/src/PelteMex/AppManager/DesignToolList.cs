using System.Collections.Generic;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The design tools by type. A type with no tool gives null, which DesignMode.CreateToolOp
    /// turns into no op.
    /// </summary>
    public class DesignToolList
    {
        private readonly Dictionary<DesignToolType, DesignTool> _tools = new Dictionary<DesignToolType, DesignTool>();

        public DesignTool this[DesignToolType type]
        {
            get { return _tools.TryGetValue(type, out var tool) ? tool : null; }
        }

        public void Add(DesignTool tool)
        {
            _tools[tool.Type] = tool;
        }
    }
}
