namespace PelteMex.AppManager
{
    /// <summary>
    /// A design operation run by DesignMode. A plain op does its whole work in Execute; a UiOp
    /// also takes the design surface's input until it ends.
    /// </summary>
    public abstract class Op : IOp
    {
        protected Op(DesignMode designMode)
        {
            DesignMode = designMode;
        }

        protected DesignMode DesignMode { get; }

        public abstract string Name { get; }

        public abstract OpResult Execute();
    }
}
