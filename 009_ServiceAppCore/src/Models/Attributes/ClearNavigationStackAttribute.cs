using System;

namespace ServiceApp.Core.Models.Attributes
{
    /// <summary>
    /// Attribute to clear leftover ViewModel instances from the NavigationStack when
    /// the corresponding ViewModel is opened.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ClearNavigationStackAttribute : Attribute
    {
    }
}
