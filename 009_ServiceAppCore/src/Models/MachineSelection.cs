using MvvmCross.ViewModels;

namespace ServiceApp.Core.Models
{
    /// <summary>A machine in the machine filter, ticked or not.</summary>
    public class MachineSelection : MvxNotifyPropertyChanged
    {
        private bool isSelected;

        public Product Product { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }
    }
}
