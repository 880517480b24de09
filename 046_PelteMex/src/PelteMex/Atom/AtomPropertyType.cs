namespace PelteMex.Atom
{
    /// <summary>
    /// The kind of editor a property of an atom gets.
    /// </summary>
    public enum AtomPropertyType
    {
        Generic,
        Hidden,
        Disabled,
        Selectable,
        Scannable,
        Locked,
        ObjectName,
        Events,
        Video,
        VideoPreview,
        HorizontalAlignment,
        VerticalAlignment
    }
}
