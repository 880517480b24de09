using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.Logging;
using Briteza.DataStructures;
using Briteza.Sas;

namespace Snap.Core.EntityModel
{
    /// <summary>
    ///     Represents the layout of elements on the <see cref="PageSet.MaxScreens"/> screens of a page,
    ///     i.e. which <see cref="IElement"/>s (including a <see cref="GhostButton"/>) are placed where,
    ///     including grouped elements with scanning.
    ///     <para>
    ///         Intended to be used via interface <see cref="DataModel.IPersistable" />.
    ///     </para>
    /// </summary>
    public partial class PageLayout : DataModel.IPersistable, INotifyPropertyChanged
    {
        /// <summary>
        /// Puts visible placements before hidden ones. Among hidden placements, those whose element
        /// passes the validation function come first. All remaining ties go to the content
        /// comparer.
        /// </summary>
        public class __Util_AlphaVisibilityComparer : IComparer<ElementPlacement>
        {
            private readonly Func<ElementPlacement, ElementPlacement, int> _elementPlacementContentComparer;
            private readonly Func<IElement, bool> _validationFunc;

            public __Util_AlphaVisibilityComparer
            (
                Func<IElement, bool> validationFunc,
                Func<ElementPlacement, ElementPlacement, int> elementPlacementContentComparer
            )
            {
                _validationFunc = validationFunc;
                _elementPlacementContentComparer = elementPlacementContentComparer;
            }

            public int Compare(ElementPlacement ep1, ElementPlacement ep2)
            {
                if (ep1.Visible && !ep2.Visible) return -1;
                if (!ep1.Visible && ep2.Visible) return 1;

                // Validity ranks only hidden placements; two visible placements go straight to the
                // content comparer.
                if (!ep1.Visible && !ep2.Visible)
                {
                    // The validation function can run up to four times per comparison, so it
                    // should return the same result for the same element.
                    if (_validationFunc(ep1.Element) && !_validationFunc(ep2.Element)) return -1;
                    if (!_validationFunc(ep1.Element) && _validationFunc(ep2.Element)) return 1;
                }

                return _elementPlacementContentComparer(ep1, ep2);
            }
        }
    }
}
