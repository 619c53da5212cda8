/*
 * A Xamarin.Forms view that hosts a supplied Picker next to a tappable filter icon. Its three
 * bindable properties each copy their new value onto an element named in XAML through a static
 * property-changed callback. Xamarin.Forms runs these callbacks only when a value changes, not for
 * the defaults, so until then those elements keep their XAML state.
 */
using System.Diagnostics.CodeAnalysis;
using MvvmCross.Commands;
using Xamarin.Forms;

namespace ServiceApp.Core.Pages.Components
{
    public partial class FilterIndicatorView : ContentView
    {
        public static readonly BindableProperty PickerProperty =
            BindableProperty.Create(nameof(Picker), typeof(Picker), typeof(FilterIndicatorView), default(Picker), BindingMode.OneWay, propertyChanged: PickerContentPropertyChanged);

        public static readonly BindableProperty IsActiveProperty =
            BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(bool), false, BindingMode.TwoWay, propertyChanged: IsActivePropertyChanged);

        public static readonly BindableProperty OnTapProperty =
            BindableProperty.Create(nameof(OnTap), typeof(MvxCommand), typeof(MvxCommand), new MvxCommand(() => { }), BindingMode.OneWay, propertyChanged: OnTapPropertyChanged);

        public Picker Picker
        {
            get => (Picker)GetValue(PickerProperty);
            set => SetValue(PickerProperty, value);
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public MvxCommand OnTap
        {
            get => (MvxCommand)GetValue(OnTapProperty);
            set => SetValue(OnTapProperty, value);
        }

        private static void PickerContentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (FilterIndicatorView) bindable;

            // The property is typed Picker, so the "as" cast only yields null when Picker is set
            // to null, which empties the slot.
            control.PickerContentView.Content = newValue as Picker;
        }

        private static void IsActivePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (FilterIndicatorView)bindable;
            var isActive = (bool) newValue;

            // The string converts to an image source: true selects "FilterFilled" and false
            // selects "Filter".
            control.Indicator.Source = isActive ? "FilterFilled" : "Filter";
        }

        private static void OnTapPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (FilterIndicatorView)bindable;
            var command = (MvxCommand)newValue;

            // Tapping the icon container then executes this command.
            control.IndicatorContainerTapGestureRecognizer.Command = command;
        }

        public FilterIndicatorView()
        {
            InitializeComponent();
        }

    }
}
