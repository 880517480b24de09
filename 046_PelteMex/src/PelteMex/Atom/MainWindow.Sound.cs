using PelteMex.AseAtom;

namespace PelteMex.Atom
{
    public partial class MainWindow
    {
        /// <summary>
        /// The value of a script expression (the code a {codeembed} tag of spoken text holds), in
        /// the given script context or, when it is null, the window's. No script interpreter is
        /// part of this build (AseAtomEngine holds none), so nothing is evaluated and the value is
        /// null: the speaker then says nothing for the code.
        /// </summary>
        public object EvaluateExpression(string expression, AtomContext context)
        {
            return null;
        }
    }
}
