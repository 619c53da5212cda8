/*
 * Bindable article entry with a material number, description and score, plus whether it fits the
 * current equipment.
 */
using MvvmCross.ViewModels;

namespace ServiceApp.Core.Models
{
    public class Infoformatnos: MvxNotifyPropertyChanged
    {
        private bool? isCurrentEquipmentMatching;

        public string MatNo { get; set; }

        public string Description { get; set; }

        public bool? IsCurrentEquipmentMatching
        {
            get => isCurrentEquipmentMatching;
            // SetProperty runs the callback only when the value changes, so the derived image
            // source is refreshed exactly then.
            set => SetProperty(ref isCurrentEquipmentMatching, value, a => RaisePropertyChanged(nameof(EquipmentMatchesImageSource)));
        }

        public float Score { get; set; }

        /// <summary>
        /// Only true gives "ComponentUsed"; both false and null, the unknown case, give
        /// "ComponentUnknown".
        /// </summary>
        public string EquipmentMatchesImageSource => IsCurrentEquipmentMatching == true ? "ComponentUsed" : "ComponentUnknown";
    }
}
