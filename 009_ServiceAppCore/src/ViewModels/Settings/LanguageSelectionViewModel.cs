/*
 * Offers the UI languages allowed for the user's country and applies the one the user picks. The
 * constructor builds Languages from the country settings and flags the entry that matches the
 * current UI language. Tapping a row goes through SelectedLanguage, which moves the IsSelected
 * flag and then clears itself, so the flags hold the choice and the property does not.
 * ChangeLanguageCommand reads the flagged entry, switches and stores the culture, resets the error
 * types repository and navigates to the root view.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels.Settings
{
    public class LanguageSelectionViewModel : MvxNavigationViewModel
    {
        private readonly ISessionService sessionService;
        private readonly ICultureHelper cultureHelper;
        private readonly ICountrySettingsService countrySettingsService;
        private readonly IErrorTypesRepository errorTypesRepository;
        /// <summary>
        /// Built on the first read of InternationalLanguages and kept for the life of this
        /// instance.
        /// </summary>
        private IList<LanguageSelection> internationalLanguages;
        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        private IMvxCommand changeLanguageCommand;
        private IList<LanguageSelection> languages;
        private LanguageSelection selectedLanguage;

        public LanguageSelectionViewModel(
            ILoggerFactory loggerFactory,
            IMvxNavigationService navigationService,
            ISessionService sessionService,
            ICultureHelper cultureHelper,
            ICountrySettingsService countrySettingsService,
            IErrorTypesRepository errorTypesRepository)
            : base(loggerFactory, navigationService)
        {
            this.sessionService = sessionService;
            this.cultureHelper = cultureHelper;
            this.countrySettingsService = countrySettingsService;
            this.errorTypesRepository = errorTypesRepository;

            // Order matters: InitSelectedLanguage searches the list that InitLanguages has just
            // set, so it must run second.
            InitLanguages();
            InitSelectedLanguage();
        }

        protected IList<LanguageSelection> InternationalLanguages
        {
            get {
                // Portuguese appears twice (Brazil and Portugal). A lookup by language name alone,
                // as GetLanguageByName does, therefore returns the Brazil entry for "pt".
                return internationalLanguages ?? (internationalLanguages = new LanguageSelection[]{
                    new LanguageSelection ("en", Country.US, Country.US, "English", "English"),
                    new LanguageSelection ("bg", Country.BG, Country.BG, "Bulgarian", "български"),
                    new LanguageSelection ("da", Country.DK, Country.DK, "Danish", "Dansk"),
                    new LanguageSelection ("id", Country.ID, Country.ID, "Indonesian", "Bahasa Indonesia"),
                    new LanguageSelection ("ja", Country.JP, Country.JP, "Japanese", "日本語"),
                    new LanguageSelection ("pt", Country.BR, Country.BR, "Portuguese (Brazil)", "Português (Brasil)"),
                    new LanguageSelection ("pt", Country.PT, Country.PT, "Portuguese", "Português"),
                    new LanguageSelection ("ro", Country.RO, Country.RO, "Romanian", "Romani"),
                    new LanguageSelection ("sk", Country.SK, Country.SK, "Slovakian", "Slovenský"),
                    new LanguageSelection ("es", Country.ES, Country.ES, "Spanish", "Español"),
                    new LanguageSelection ("zh", Country.TW, Country.TW, "Taiwanese", "台灣"),
                    new LanguageSelection ("th", Country.TH, Country.TH, "Thai", "ไทย"),
                    new LanguageSelection ("tr", Country.TR, Country.TR, "Turkish", "Türkçe"),
                    new LanguageSelection ("vi", Country.VN, Country.VN, "Vietnamese", "Tiếng Việt")
                });
            }
        }

        public IMvxCommand ChangeLanguageCommand =>
            changeLanguageCommand ?? (changeLanguageCommand = new MvxAsyncCommand(ChangeLanguage));

        public IList<LanguageSelection> Languages
        {
            get => languages;
            set => SetProperty(ref languages, value);
        }

        public LanguageSelection SelectedLanguage
        {
            get => selectedLanguage;

            set
            {
                // SetProperty returns false when the value is unchanged, so setting the same item
                // again does nothing.
                if (!SetProperty(ref selectedLanguage, value))
                {
                    return;
                }
                // Stops the reset below from recursing: clearing the property re-enters this
                // setter with null, which returns here.
                if (value == null)
                {
                    return;
                }
                // Example: German is flagged and the user taps French. German's IsSelected becomes
                // false, French's becomes true, and SelectedLanguage goes back to null.
                var languageByOldName = GetSelectedLanguage();
                if (languageByOldName != null)
                {
                    languageByOldName.IsSelected = false;
                }
                var languageByNewName = value;
                if (languageByNewName != null)
                {
                    languageByNewName.IsSelected = true;
                }
                // Resetting to null lets the same row be tapped again and raise a change. The
                // actual choice stays in the IsSelected flags.
                SelectedLanguage = null;
            }
        }

        private void InitLanguages()
        {
            var languages = new List<LanguageSelection>();

            // Switzerland and Liechtenstein share one list, Canada has its own, and every other
            // country goes to the default branch.
            switch (countrySettingsService.GetCountry())
            {
                case Country.CH:
                case Country.LI:
                    // All four entries keep CH as their first country, while the second country
                    // argument differs by language; for example, English pairs CH with US.
                    languages.Add(new LanguageSelection("de", Country.CH, Country.CH, "German", "Deutsch"));
                    languages.Add(new LanguageSelection("en", Country.CH, Country.US, "English", "English"));
                    languages.Add(new LanguageSelection("fr", Country.CH, Country.FR, "French", "Français"));
                    languages.Add(new LanguageSelection("it", Country.CH, Country.IT, "Italian", "Italiano"));
                    break;

                case Country.CA:
                    languages.Add(new LanguageSelection("en", Country.CA, Country.CA, "English", "English"));
                    languages.Add(new LanguageSelection("fr", Country.CA, Country.FR, "French", "Français"));
                    break;

                default:
                    // International sessions get the full international list. Otherwise, only
                    // countries with the language-change function get German and English, and all
                    // other countries get an empty list.
                    if (sessionService.IsMyValdanoInternational())
                    {
                        languages.AddRange(InternationalLanguages);
                    }
                    else if (countrySettingsService.HasFunction(CountryFunctions.AllowChangingLanguage))
                    {
                        languages.Add(new LanguageSelection("de", Country.DE, Country.DE, "German", "Deutsch"));
                        languages.Add(new LanguageSelection("en", Country.US, Country.US, "English", "English"));
                    }
                    break;
            }

            // Goes through the property setter so the bound view is notified.
            Languages = languages;
        }

        private void InitSelectedLanguage()
        {
            var currentCulture = cultureHelper.GetUICulture();
            // When no entry matches the UI language, for example with an empty list or a Japanese
            // UI in Switzerland, nothing is flagged and ChangeLanguage later returns without doing
            // anything.
            var selectedLanguage = GetLanguageByName(currentCulture.TwoLetterISOLanguageName);

            if (selectedLanguage != null)
            {
                selectedLanguage.IsSelected = true;
            }
        }

        private LanguageSelection GetSelectedLanguage()
        {
            // Returns the first flagged entry, or null. The constructor and the setter keep at
            // most one entry flagged at a time.
            return languages.FirstOrDefault(l => l.IsSelected);
        }

        private LanguageSelection GetLanguageByName(string languageName)
        {
            // Exact, case-sensitive match against the lowercase codes used in the lists.
            return languages.FirstOrDefault(l => l.Language == languageName);
        }

        private async Task ChangeLanguage()
        {
            var selectedLanguage = GetSelectedLanguage();
            if (selectedLanguage == null)
            {
                return;
            }

            // Builds the culture from the entry's language and country. It then stores the choice
            // as a custom selection together with the error-types country, and only after that
            // makes the new culture current.
            var newCulture = cultureHelper.CreateCulture(selectedLanguage.Language, selectedLanguage.Country);
            cultureHelper.UpdateCultureSettings(selectedLanguage.Language, selectedLanguage.Country, selectedLanguage.ErrorTypesCountry,
                                                isCustomSelection: true);
            cultureHelper.SetCulture(newCulture);
            // The reset runs after the culture switch and before navigation.
            errorTypesRepository.Reset();

            var parameter = new CustomerInfoParameter(parameters: null);
            // Navigates to the root view with a parameter built from null parameters. The
            // command's task completes only after this navigation.
            await NavigationService.Navigate<RootViewModel, CustomerInfoParameter>(parameter);
        }
    }
}
