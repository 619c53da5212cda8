/*
 * Holds one selectable language row for a list and stores both Country values as their enum names,
 * so Country.DE becomes "DE". Only IsSelected can change after construction, and it notifies
 * bindings through MvvmCross.
 */
using MvvmCross.ViewModels;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Models
{
    /// <summary>A language the user can choose, for a country, with the country whose error types go with it.</summary>
    public class LanguageSelection : MvxNotifyPropertyChanged
    {
        private bool isSelected;

        public LanguageSelection(string language, Country country, Country errorTypesCountry, string labelEnglish, string labelLocalized)
        {
            Language = language;
            Country = country.ToString();
            ErrorTypesCountry = errorTypesCountry.ToString();
            LabelEnglish = labelEnglish;
            LabelLocalized = labelLocalized;
        }

        public string Language { get; }
        public string Country { get; }
        public string ErrorTypesCountry { get; }
        public string LabelEnglish { get; }
        public string LabelLocalized { get; }

        public bool IsSelected
        {
            get => isSelected;
            // SetProperty raises PropertyChanged only when the value actually changes.
            set => SetProperty(ref isSelected, value);
        }
    }
}
