/*
 * Lets the user build a list of error numbers for a service call. Text typed into ErrorNo is
 * trimmed, validated against the affected product, checked for duplicates and appended to
 * ErrorEntries, and entries can be removed again. Prepare must run first, because it stores the
 * call and creates the collection that IsVisible, Keyboard and the add and remove methods read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace ServiceApp.Core.ViewModels.Components
{
    public class ErrorNumberViewModel : MvxViewModel<ServiceCall>
    {
        /// <summary>
        /// IsVisible hides the component when the affected product's technology is in this list.
        /// </summary>
        private readonly IEnumerable<ProductTechnology> hideErrorNumbersForTechnologies = new[]
        {
            ProductTechnology.Electronics
        };

        /// <summary>
        /// Matched by integer value against the call's ErrorType.Id, so each enum value here has to
        /// equal the id of the error type it stands for.
        /// </summary>
        private readonly IEnumerable<ServiceCallType> hideErrorNumbersForTypes = new[]
        {
            ServiceCallType.Software,
            ServiceCallType.Request,
            ServiceCallType.Clarification,
            ServiceCallType.ClarificationAppointment,
            ServiceCallType.ClarificationEngineering,
            ServiceCallType.SoftwareIncident,
            ServiceCallType.Miscellaneous,
            ServiceCallType.Maintenance,
            ServiceCallType.Order
        };

        private readonly IErrorNumberService errorNumberService;
        private readonly IInputValidator inputValidator;
        private readonly IUserDialogs userDialogs;
        private string errorNo;

        private ObservableCollection<ErrorNumberEntry> errorEntries;
        private bool showErrorNumberIsInvalid;
        private ServiceCall serviceCall;

        public ErrorNumberViewModel(IUserDialogs userDialogs, IInputValidator inputValidator, IErrorNumberService errorNumberService)
        {
            this.userDialogs = userDialogs;
            this.inputValidator = inputValidator;
            this.errorNumberService = errorNumberService;
        }

        public IMvxCommand<VisualElement> AddErrorNoCommand =>
            new MvxCommand<VisualElement>(AddErrorNo);

        public IMvxCommand<ErrorNumberEntry> RemoveErrorNoCommand =>
            new MvxCommand<ErrorNumberEntry>(RemoveErrorNo);

        public string ErrorNo
        {
            get => errorNo;
            set => SetProperty(ref errorNo, value);
        }

        public ObservableCollection<ErrorNumberEntry> ErrorEntries
        {
            get => errorEntries;
            set => SetProperty(ref errorEntries, value);
        }

        /// <summary>
        /// Computed from the collection, so the add and remove methods raise its change
        /// notification themselves. A null collection gives false.
        /// </summary>
        public bool HasErrors => errorEntries?.Count > 0;

        public bool ShowErrorNumberIsInvalid
        {
            get => showErrorNumberIsInvalid;
            set => SetProperty(ref showErrorNumberIsInvalid, value);
        }

        public bool IsVisible
        {
            get
            {
                // A missing product or technology skips this check and does not hide the
                // component.
                if (serviceCall.AffectedProduct?.Technology is ProductTechnology productTechnology &&
                    hideErrorNumbersForTechnologies.Any(tech => productTechnology == tech))
                {
                    return false;
                }

                if (serviceCall.ErrorType?.Id is int errorTypeId &&
                    hideErrorNumbersForTypes.Any(id => (int) id == errorTypeId))
                {
                    return false;
                }

                return true;
            }
        }

        public Keyboard Keyboard
        {
            get
            {
                // Software calls always get a text keyboard. Other calls get the numeric one only
                // when the error number service reports numeric numbers for the product.
                if (serviceCall.IsSoftwareServiceCall || !errorNumberService.HasNumericErrorNumbers(serviceCall.AffectedProduct))
                {
                    return Keyboard.Text;
                }

                return Keyboard.Numeric;
            }
        }

        public override void Prepare(ServiceCall serviceCallParameter)
        {
            serviceCall = serviceCallParameter;
            // The numbers are copied into a new collection, so adding or removing entries changes
            // ErrorEntries and leaves the service call's own list as it was.
            ErrorEntries = serviceCall.ErrorNumbers != null
                               ? new ObservableCollection<ErrorNumberEntry>(serviceCall.ErrorNumbers)
                               : new ObservableCollection<ErrorNumberEntry>();
        }

        public void CheckCurrentInput()
        {
            // Flags the current text only when it is non-blank and fails validation; blank input
            // clears the flag.
            ShowErrorNumberIsInvalid = !string.IsNullOrWhiteSpace(errorNo) && !IsInputValid(errorNo);
        }

        public void ClearInvalidErrorNumber()
        {
            ShowErrorNumberIsInvalid = false;
        }

        public void AddErrorNo()
        {
            AddErrorNo(null);
        }

        private bool IsInputValid(string errorNumber)
        {
            return inputValidator.Validate(errorNumber, ValidationType.ErrorNumber, serviceCall.AffectedProduct);
        }

        public void AddErrorNo(VisualElement errorEntry)
        {
            // For example, "  E12 " is trimmed to "E12" before validation and the duplicate check.
            // Null or blank input returns without doing anything.
            var errorNumber = errorNo?.Trim();

            if (string.IsNullOrEmpty(errorNumber))
            {
                return;
            }

            if (!IsInputValid(errorNumber))
            {
                // Invalid input shows a toast and leaves ErrorNo as typed so the user can correct
                // it.
                userDialogs.Toast(AppResources.txt_validation_error_number);
                return;
            }

            if (!IsErrorNumberAlreadyEntered(errorNumber))
            {
                errorEntries.Add(new ErrorNumberEntry(errorNumber));
                RaisePropertyChanged(nameof(HasErrors));
            }

            // ErrorNo is cleared both when the number was added and when it was already present,
            // so a duplicate leaves the input without creating a second entry.
            ErrorNo = null;

            if (errorEntry != null)
            {
                // Focus is handed back to the entry field on the main thread, ready for the next
                // number.
                Device.BeginInvokeOnMainThread(() => errorEntry.Focus());
            }
        }

        public void RemoveErrorNo(ErrorNumberEntry errorNumberEntryNumber)
        {
            errorEntries.Remove(errorNumberEntryNumber);
            RaisePropertyChanged(nameof(HasErrors));
        }

        private bool IsErrorNumberAlreadyEntered(string errorNumber)
        {
            return ErrorEntries.Any(e => e.ErrorNumber == errorNumber);
        }
    }
}
