/*
 * Declares an internal input handler type whose constructor does nothing and which adds no members
 * beyond its base class.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Base.ProjectBase;
using PelteMex.Rubicon.Base.Utilities;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.UI.Pages;

namespace PelteMex.Rubicon.Input
{
    internal class AppModeInputHandler : InputHandler
    {
        public AppModeInputHandler()
        {
            
        }

        
    }
}
