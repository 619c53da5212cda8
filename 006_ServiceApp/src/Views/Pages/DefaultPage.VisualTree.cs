using System.Windows;
using System.Windows.Media;

namespace ServiceApp.Views.Pages;

public partial class DefaultPage
{
    /// <summary>
    /// The first element of type T below parent, depth first; null when there is none.
    /// </summary>
    private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T found)
                return found;

            var descendant = FindVisualChild<T>(child);
            if (descendant != null)
                return descendant;
        }

        return null;
    }
}
