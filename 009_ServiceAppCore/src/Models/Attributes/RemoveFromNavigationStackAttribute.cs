using System;

namespace ServiceApp.Core.Models.Attributes
{
    /// <summary>
    /// Attribute to remove leftover ViewModel instances from the NavigationStack when
    /// the corresponding ViewModel is opened.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RemoveFromNavigationStackAttribute : Attribute
    {
        /// <summary>
        /// Attribute to remove leftover ViewModel instances from the NavigationStack when
        /// the corresponding ViewModel is opened.
        /// Recommendation: Use with false as parameter especially when it is known, that
        /// the removed ViewModel is the top item. E.g. at the end workflow when everything
        /// should be cleared and the final item is opened. This behaviour is the same as
        /// ClearNavigationStackAttribute with a bit more flexibility.
        /// </summary>
        /// <param name="viewModelType">The type of the ViewModel to remove</param>
        /// <param name="onlyRemoveWhenLast">If true, it will only be removed when the last
        /// item of the NavigationStack</param>
        public RemoveFromNavigationStackAttribute(Type viewModelType, bool onlyRemoveWhenLast)
        {
            // The attribute may be applied several times to remove several ViewModel types.
            ViewModelType = viewModelType;
            OnlyWhenLast = onlyRemoveWhenLast;
        }

        public Type ViewModelType { get; }
        public bool OnlyWhenLast { get; }
    }
}
