using System;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// Converts a value handed over by a renderer into the given type.
    /// </summary>
    public interface IRendererValueConverter
    {
        object ConvertTo(object value, Type type);
    }
}
