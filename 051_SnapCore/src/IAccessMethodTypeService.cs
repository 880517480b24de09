namespace Snap.Core
{
    /// <summary>
    /// Tells which access methods the device offers; the set changes with the eye tracker's
    /// connection.
    /// </summary>
    public interface IAccessMethodTypeService
    {
        event System.EventHandler OnAvailableAccessMethodsChanged;

        System.Collections.Generic.IEnumerable<Briteza.Access.AccessMethodType> GetAllAccessMethods();

        bool IsAccessMethodAvailable(Briteza.Access.AccessMethodType accessMethod);
    }
}
