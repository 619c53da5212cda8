/*
 * Reads navigation-stack attributes from the view model type of an MvvmCross navigation request.
 * It tells whether that type carries a ClearNavigationStackAttribute, counting inherited ones. It
 * also collects the RemoveFromNavigationStackAttribute instances on the type into an array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.ViewModels;
using ServiceApp.Core.Models.Attributes;

namespace ServiceApp.Core.Extensions
{
    public static class ViewModelExtensions
    {
        public static bool ShouldClearNavigationStack(this MvxViewModelRequest request)
        {
            return request.ViewModelType.GetTypeInfo()
                .GetCustomAttributes(typeof(ClearNavigationStackAttribute), true)
                .FirstOrDefault() != null;
        }

        public static ICollection<RemoveFromNavigationStackAttribute> GetAttributesToBeRemoved(this MvxViewModelRequest request)
        {
            return request.ViewModelType.GetTypeInfo()
                .GetCustomAttributes<RemoveFromNavigationStackAttribute>()
                .ToArray();
        }
    }
}
