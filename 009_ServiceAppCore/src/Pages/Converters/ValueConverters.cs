/*
 * Converters that XAML bindings use to turn model values into texts, picture names, colours,
 * opacities and local times. Most derive from OneWayConverter, which type-checks the bound value
 * before the typed Convert runs and refuses any write back. NegateBooleanConverter and
 * SalutationConverter implement IValueConverter directly because they also convert back.
 */
using System;
using System.Globalization;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using Xamarin.Forms;

namespace ServiceApp.Core.Converters
{
    /// <summary>Base of the one-way converters.</summary>
    public abstract class OneWayConverter<TSource> : IValueConverter
    {
        /// <summary>
        /// A null value or a value of another type gives null without reaching the typed override,
        /// so for a reference type such as string the override never receives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is TSource source ? Convert(source) : null;

        /// <summary>
        /// Virtual so a subclass can allow two-way binding; otherwise any write back throws
        /// NotSupportedException.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        protected abstract object Convert(TSource value);
    }

    public class NegateBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Anything that is not true, null included, becomes true, and ConvertBack applies the same
        /// rule, so a two-way binding flips the value both ways.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>A disabled control is shown half transparent.</summary>
    public class EnabledBooleanToOpacityConverter : OneWayConverter<bool>
    {
        /// <summary>
        /// A double, the type Opacity takes: true gives 1.0, false gives 0.5.
        /// </summary>
        protected override object Convert(bool enabled) => enabled ? 1.0 : 0.5;
    }

    public class CallStateFilterEnumToStringConverter : OneWayConverter<CallStateFilterEnum>
    {
        protected override object Convert(CallStateFilterEnum filter)
        {
            // The default covers every value not listed here, which is shown with the all-states
            // text.
            switch (filter)
            {
                case CallStateFilterEnum.Active: return AppResources.txt_state_active;
                case CallStateFilterEnum.Open: return AppResources.txt_state_open;
                case CallStateFilterEnum.Transmitting: return AppResources.txt_state_transmitting;
                case CallStateFilterEnum.InProcess: return AppResources.txt_state_in_process;
                case CallStateFilterEnum.WaitingForCustomer: return AppResources.txt_state_customer;
                case CallStateFilterEnum.CallClosed: return AppResources.txt_state_closed;
                case CallStateFilterEnum.Predictive: return AppResources.txt_state_predictive;
                default: return AppResources.txt_state_all;
            }
        }
    }

    public class AssignmentTypeFilterToStringConverter : OneWayConverter<AssignmentTypeFilter>
    {
        protected override object Convert(AssignmentTypeFilter filter)
        {
            // Any value other than RW, WA and RP falls to the default and shows the
            // all-assignments text.
            switch (filter)
            {
                case AssignmentTypeFilter.RW: return AppResources.txt_rw_assignments;
                case AssignmentTypeFilter.WA: return AppResources.txt_wa_assignments;
                case AssignmentTypeFilter.RP: return AppResources.txt_rp_assignments;
                default: return AppResources.txt_all_assignments;
            }
        }
    }

    public class LogbookEventTypeToTitleConverter : OneWayConverter<LogbookEventType>
    {
        protected override object Convert(LogbookEventType type)
        {
            // Any value not listed shows the please-select prompt text.
            switch (type)
            {
                case LogbookEventType.Event: return AppResources.label_logbook_type_event;
                case LogbookEventType.Info: return AppResources.label_logbook_type_info;
                case LogbookEventType.Order: return AppResources.label_logbook_type_order;
                case LogbookEventType.Other: return AppResources.label_logbook_type_other;
                default: return AppResources.picker_please_select;
            }
        }
    }

    public class SoftwareProblemClassificationToStringConverter : OneWayConverter<SoftwareProblemClassification>
    {
        protected override object Convert(SoftwareProblemClassification classification)
        {
            // GeneralInquiry has no case of its own; it and any value outside the enum take the
            // general inquiry label.
            switch (classification)
            {
                case SoftwareProblemClassification.Standstill: return AppResources.label_classification_standstill;
                case SoftwareProblemClassification.Fault: return AppResources.label_classification_fault;
                case SoftwareProblemClassification.SlightImpairment: return AppResources.label_classification_slight_impairment;
                default: return AppResources.label_classification_general_inquiry;
            }
        }
    }

    /// <summary>The icon of a logbook entry's type, e.g. "LogbookEvent".</summary>
    public class LogbookEventTypeToImageNameConverter : OneWayConverter<LogbookEventType>
    {
        /// <summary>
        /// Uses the enum member's name, so Order gives "LogbookOrder"; an undefined numeric value
        /// gives its digits instead.
        /// </summary>
        protected override object Convert(LogbookEventType type) => $"Logbook{type}";
    }

    /// <summary>The article picture of a material number (Constants.Urls.ArticleImageUrl).</summary>
    public class MatNoToImageUrlConverter : OneWayConverter<string>
    {
        /// <summary>
        /// EscapeDataString keeps the material number inside one URL segment, e.g. "A/B" becomes
        /// "A%2FB"; a null number never arrives here because the base returns null first.
        /// </summary>
        protected override object Convert(string matNo) =>
            ImageSource.FromUri(new Uri(Infrastructure.Constants.Urls.ArticleImageUrl + Uri.EscapeDataString(matNo) + Infrastructure.Constants.FileEnding.Image));
    }

    /// <summary>A contact's salutation code ("Mrs", "Mr") shown as its text, and back.</summary>
    public class SalutationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values other than the two codes, null included, are passed through unchanged.
            switch (value as string)
            {
                case "Mrs": return AppResources.txt_salutation_female;
                case "Mr": return AppResources.txt_salutation_male;
                default: return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            // Compares with the texts of the current language, so a salutation text from another
            // language is passed back as it is rather than as a code.
            return text == AppResources.txt_salutation_female ? "Mrs" : text == AppResources.txt_salutation_male ? "Mr" : text;
        }
    }

    /// <summary>A machine's tile colour: blue while it has active calls, grey otherwise.</summary>
    public class MachineProductToColorConverter : OneWayConverter<Product>
    {
        /// <summary>
        /// HasActiveCalls is true when ActiveCallCount, which is counted on the device, is above 0.
        /// </summary>
        protected override object Convert(Product product) => AppResourcesHelper.GetColor(product.HasActiveCalls ? "BlueColor" : "LightGrayColor");
    }

    /// <summary>The picture of a machine's technology, e.g. "TechnologyLaser".</summary>
    public class MachineProductToImageConverter : OneWayConverter<Product>
    {
        protected override object Convert(Product product) => $"Technology{product.Technology}";
    }

    public class DateTimeToLocalTimeConverter : OneWayConverter<DateTime>
    {
        /// <summary>
        /// ToLocalTime leaves a Local time as it is and treats an Unspecified time as UTC before
        /// converting it.
        /// </summary>
        protected override object Convert(DateTime value) => value.ToLocalTime();
    }
}
