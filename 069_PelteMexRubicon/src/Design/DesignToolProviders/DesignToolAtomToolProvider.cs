using System;
using System.Collections.Generic;
using System.Drawing;
using Common.NetStandard.RubiconInterface;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Design.DesignToolProviders
{
    /// <summary>
    /// Makes the atoms a design tool places from the tool's atom definition: each call gives new
    /// atoms, sized and with the capabilities of the definition, a Button with its text translated.
    /// </summary>
    public class DesignToolAtomToolProvider
    {
        private readonly DesignTool _tool;
        private readonly ITranslationService _translationService;

        public DesignToolAtomToolProvider(DesignTool tool, ITranslationService translationService)
        {
            _tool = tool;
            _translationService = translationService;
        }

        /// <summary>
        /// One new atom for the tool's definition, of the window; none for a tool without one.
        /// </summary>
        public List<DesignToolAtom> GetToolAtoms(MainWindow mainWindow)
        {
            var toolAtoms = new List<DesignToolAtom>();
            var definition = _tool.AtomDefinition;
            if (definition == null)
                return toolAtoms;

            var atom = (Atom.Atom)Activator.CreateInstance(definition.AtomType, mainWindow);
            atom.BoundingBox = new Rectangle(Point.Empty, definition.Size);
            atom.Capabilities = definition.Capabilities;

            if (definition.TextKey != null && atom is Button button)
                button.Text = _translationService.Translate(new TranslatableString(definition.TextKey));

            toolAtoms.Add(new DesignToolAtom(atom));
            return toolAtoms;
        }
    }
}
