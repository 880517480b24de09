/*
 * Hosts a single atom in a main window that has no project context. The constructor creates the
 * drawing context and window and points input at the window, and SetHostedAtom attaches the atom
 * at the window's origin. Size changes then resize both the window and the atom. On idle, the host
 * either runs the project context's update loop in use mode or updates the window with the current
 * tick count.
 */
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;
using System;
using System.Drawing;

namespace PelteMex.Rubicon.AppManager
{
    public class AtomMainWindowHost : MainWindowHostBase
    {
        private Atom.Atom _atom;

        public AtomMainWindowHost(AppMngr appMngr, ITextMeasurementService textMeasurementService) : base(appMngr)
        {
            MainDC = new AtomDC(textMeasurementService);

            MainWindow = new MainWindow(_appMngr, null, this, MainDC);
            _inputHandler.SetTarget(MainWindow, MainWindow);
        }

        /// <summary>
        /// Accepts only the first non-null atom; later calls return false and change nothing.
        /// </summary>
        public bool SetHostedAtom(Atom.Atom atom)
        {
            if (atom == null || _atom != null)
                return false;

            var rect = atom.BoundingBox;
            // Moves the atom to the window's origin while keeping its size.
            rect.X = rect.Y = 0;
            atom.BoundingBox = rect;

            MainWindow.AddChild(atom);

            _atom = atom;

            return true;
        }

        public override void OnSizeChange(Size size)
        {
            var rcSize = new Rectangle(Point.Empty, size);
            Bounds = rcSize;

            // Only a real size change resizes the atom and invalidates the whole window.
            if (MainWindow.BoundingBox != rcSize)
            {
                MainWindow.BoundingBox = rcSize;

                _atom?.Resize(MainWindow.BoundingBox.Width, MainWindow.BoundingBox.Height);

                Invalidate(AtomDC.InvalidateAll);
            }
        }

        public override Drawing.PageLayout GetPageLayout(DesignManager designManager)
        {
            // Requires a hosted atom; before SetHostedAtom has succeeded, _atom is null here.
            return new PageLayout((AtomRect)_atom.BoundingBox, (AtomRect)_atom.ScreenRect);
        }

        public override bool OnIdle()
        {
            if (MainWindow == null)
                return false;

            var context = MainWindow.ProjectContext;
            if (Mode == ApplicationMode.Use && context.IsRunning)
            {
                AseCore.Engine.AseUpdateResult status;
                do
                {
                    // Update is called repeatedly until it stops returning Continue, and the
                    // method then returns true to signal that work was done.
                    status = context.Update();
                } while (status == AseCore.Engine.AseUpdateResult.Continue);
                return true;
            }

            MainWindow?.Update(Environment.TickCount);
            return false;
        }
    }
}
