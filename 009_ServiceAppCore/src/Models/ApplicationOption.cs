using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceApp.Core.Models
{
    /// <summary>
    /// Holds the internationalized value and label for an option from the server
    /// </summary>
    public class ApplicationOption : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the properties that raise change notifications.
        /// </summary>
        private IList<ApplicationOption> childrenForSelection;
        private int? selectedIndex;

        /// <summary>
        /// The value which is saved in the form data
        /// </summary>
        public int? Id { get; set; }
        /// <summary>
        /// The name in the current user language, which is shown in the user interface
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Contains the sub options, used by hierarchical configurations with fixed options, e.g. in proactive maintenance.
        /// </summary>
        public IList<ApplicationOption> Children { get; set; }

        /// <summary>
        /// Which children to display
        /// </summary>
        public IList<ApplicationOption> ChildrenForSelection
        {
            get => childrenForSelection;
            set => SetProperty(ref childrenForSelection, value);
        }

        /// <summary>
        /// each configuration has one selected option, this does not save the option, but the index of it in the options list
        /// the user can select the main option or a child, and only the one this refers to is actually saved
        /// </summary>
        public int? SelectedIndex
        {
            get => selectedIndex;
            set
            {
                // SetProperty returns false when the value is unchanged, so reselecting the same
                // index leaves the child list as it is.
                if (!SetProperty(ref selectedIndex, value))
                {
                    return;
                }

                // Clearing the selection also empties the child list.
                if (!selectedIndex.HasValue)
                {
                    ResetChildrenForSelection();

                    return;
                }
                // The index points into Children; ElementAtOrDefault returns null for an index out
                // of range, and the child list then stays as it was. Children must not be null
                // here, or this line throws.
                var selectedOption = Children.ElementAtOrDefault(selectedIndex.Value);
                if(selectedOption == null)
                {
                    return;
                }
                // Only options that have children of their own replace the child list; leaf
                // options clear it.
                if (selectedOption.Children?.Count > 0)
                {
                    ChildrenForSelection = selectedOption.Children;
                }
                else
                {
                    ResetChildrenForSelection();
                }
            }
        }


        public ApplicationOption(int? id, string name, IList<ApplicationOption> children)
        {
            Id = id;
            Name = name;
            Children = children;
        }

        private void ResetChildrenForSelection()
        {
            // An empty array rather than null, so bindings always get a list.
            ChildrenForSelection = Array.Empty<ApplicationOption>();
        }
    }
}
