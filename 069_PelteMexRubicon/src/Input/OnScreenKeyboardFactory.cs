namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Holds the on-screen keyboard the host installed; null while there is none.
    /// </summary>
    public static class OnScreenKeyboardFactory
    {
        public static IOnScreenKeyboardController Instance { get; set; }
    }
}
