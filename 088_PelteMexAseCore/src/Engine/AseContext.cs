namespace PelteMex.AseCore.Engine
{
    /// <summary>
    /// One script running on the engine, as a project's context lists it. The script interpreter
    /// makes these; none is part of this build, so there is no kind of context yet.
    /// </summary>
    public abstract class AseContext
    {
        /// <summary>
        /// What interrupted the script; None when nothing did.
        /// </summary>
        public abstract AseInterruptType InterruptType { get; }

        /// <summary>
        /// Whether the script is waiting for something or sleeping rather than running.
        /// </summary>
        public abstract bool IsWaitingOrSleeping { get; }
    }
}
