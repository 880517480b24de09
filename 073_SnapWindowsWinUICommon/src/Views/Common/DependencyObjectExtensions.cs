/*
 * Walks the XAML visual tree through VisualTreeHelper, either downward through descendants or
 * upward through parents. The downward methods use recursive depth-first pre-order, so a Grid with
 * children A (which holds A1) and B is visited as A, A1, B. The GetChildren and GetTabStopControls
 * methods collect every match in that order, while the FindChild overloads return the first match.
 * The element passed in is never tested itself, only its descendants or ancestors. The upward
 * methods climb parent by parent and stop at the first parent that is not a FrameworkElement.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public static class DependencyObjectExtensions
    {
        public static List<FrameworkElement> GetChildren(this DependencyObject parent)
        {
            List<FrameworkElement> allChildren = [];
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement childFrameworkElement)
                {
                    allChildren.Add(childFrameworkElement);
                }
                allChildren.AddRange(GetChildren(child));
            }
            return allChildren;
        }

        public static List<T> GetChildren<T>(this DependencyObject parent) where T : class
        {
            List<T> allChildren = [];
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // T may be an interface as well as a class, since the only constraint is that T is
                // a reference type.
                if (child is T childAsT)
                {
                    allChildren.Add(childAsT);
                }
                allChildren.AddRange(GetChildren<T>(child));
            }
            return allChildren;
        }

        public static List<Control> GetTabStopControls(this DependencyObject parent)
        {
            List<Control> allChildren = [];
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child.IsTabStop())
                {
                    // IsTabStop returns true only for a Control, so this cast holds.
                    allChildren.Add((Control)child);
                }
                allChildren.AddRange(GetTabStopControls(child));
            }
            return allChildren;
        }

        public static bool IsTabStop(this DependencyObject obj)
        {
            return obj is Control control && control.IsTabStop;
        }

        public static FrameworkElement FindChild(this DependencyObject parent, string name)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Names are compared with an exact, case-sensitive string comparison.
                if (child is FrameworkElement { Name: var elementName } frameworkElement && elementName == name)
                {
                    return frameworkElement;
                }

                var foundChild = FindChild(child, name);
                if (foundChild != null)
                {
                    return foundChild;
                }
            }
            return null;
        }

        public static T FindChild<T>(this DependencyObject parent) where T : class
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T castChild)
                {
                    return castChild;
                }
                var foundChild = FindChild<T>(child);
                if (foundChild != null)
                {
                    return foundChild;
                }
            }
            // T is constrained to reference types, so this returns null when nothing matches.
            return default(T);
        }

        public static FrameworkElement FindChild(this DependencyObject parent, object dataContext)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var childFrameworkElement = child as FrameworkElement;

                // Children with a null DataContext are skipped. DataContext is inherited down the
                // tree, so the outermost element carrying the match is usually the one found, and
                // nested elements that inherit the same object are not reached.
                if (childFrameworkElement?.DataContext != null && childFrameworkElement.DataContext.Equals(dataContext))
                {
                    return childFrameworkElement;
                }

                var foundChild = FindChild(child, dataContext);
                if (foundChild != null)
                {
                    return foundChild;
                }
            }
            return null;
        }

        public static bool IsChildOf(this DependencyObject child, FrameworkElement ancestor)
        {
            // If the ancestor is null or has no name, the method answers false.
            if (string.IsNullOrEmpty(ancestor?.Name))
            {
                return false;
            }
            // The match is by name, not by identity, so any ancestor that shares the name counts.
            // For example, a child under a different element also named "Root" still returns true.
            return child.FindAncestor(ancestor.Name) != null;
        }

        public static FrameworkElement FindAncestor(this DependencyObject child, string name)
        {
            // Once a parent is not a FrameworkElement, the search ends there even if higher
            // ancestors would match.
            var parent = VisualTreeHelper.GetParent(child) as FrameworkElement;
            if (parent != null)
            {
                if (parent.Name == name)
                {
                    return parent;
                }
                return FindAncestor(parent, name);
            }
            return null;
        }

        public static T FindAncestor<T>(this DependencyObject child) where T : class
        {
            var parent = VisualTreeHelper.GetParent(child) as FrameworkElement;
            if (parent != null)
            {
                var castAncestor = parent as T;
                // Only FrameworkElement parents are tested, so a T reachable only through a
                // non-FrameworkElement parent is never found.
                if (castAncestor != null)
                {
                    return castAncestor;
                }
                return FindAncestor<T>(parent);
            }
            return default(T);
        }
    }
}
