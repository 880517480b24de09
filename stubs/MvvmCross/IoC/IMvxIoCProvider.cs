// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.IoC
{
    /// <summary>
    /// The framework's service container.
    /// </summary>
    public interface IMvxIoCProvider
    {
        /// <summary>
        /// Throws InvalidOperationException when nothing is registered for T. Of several
        /// registrations the last one is returned.
        /// </summary>
        T Resolve<T>() where T : class;

        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
    }
}
