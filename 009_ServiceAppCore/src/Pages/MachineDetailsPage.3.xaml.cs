/*
 * Builds the bindings of the machine details page in code after the XAML controls are loaded. It
 * first defines a thumbnail template whose taps open an attachment. It then binds the product text
 * fields, the command buttons, a loading indicator and the logbook list to the
 * MachineDetailsViewModel that is the page's BindingContext. Each TypedBinding takes a getter that
 * returns a value and a success flag, an optional setter, and a list of (part selector, property
 * name) pairs naming whose property changes make the binding read its value again.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

// ReSharper disable ArrangeMemberInitializer

namespace ServiceApp.Core.Pages
{
    public partial class MachineDetailsPage : MvxContentPage<MachineDetailsViewModel>
    {
        public MachineDetailsPage()
        {
            // This must run first because it creates the named controls used below; binding them
            // earlier would hit null fields.
            InitializeComponent();

            // Each templated item is a fixed 50x50 image, and tapping it runs the page's
            // attachment command with that item as the parameter.
            LayoutTemplate = new DataTemplate(() =>
            {
                // The string source is converted with ImageSourceConverter, the same conversion
                // XAML applies to a string Source attribute.
                Image layout = new Image
                {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    Margin = new Thickness(0),
                    Aspect = Aspect.AspectFit,
                    Source = (ImageSource) new ImageSourceConverter().ConvertFromInvariantString("ImageUploaded")
                };
                // A grow factor of 0.3 only matters inside a FlexLayout, where it sets this item's
                // share of spare space relative to its siblings' grow values.
                FlexLayout.SetGrow(layout, 0.3f);

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // The source is the page itself because the item's BindingContext is the
                // attachment, not the view model, so the path reaches the command through the
                // page's ViewModel property.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.OpenAttachmentCommand", source: this));
                // The getter returns the item's own BindingContext unchanged, so the command
                // receives the tapped Attachment; with no setter and no handlers this value is
                // read only and not tracked.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new TypedBinding<Models.Attachment, Models.Attachment>(attachment => (attachment, true), null, null));

                layout.GestureRecognizers.Add(tapGestureRecognizer);

                return layout;
            });

            // When the view model or its Product is null, the getter reports failure instead of a
            // value. The first handler watches the view model for a replaced Product, and the
            // second watches the current Product for Title changes, so the label follows both a
            // new product and an edited title.
            MachineDetailsProductTitleLabel.Label.SetBinding(Label.TextProperty, new TypedBinding<MachineDetailsViewModel, string>(vm => vm is {Product: {} product} ? (product.Title, true) : (null, false), (vm, value) =>
            {
                switch (vm)
                {
                    // A write that arrives while there is no product is dropped.
                    case {Product: {} product}:
                        product.Title = value;
                        break;
                }
            }, new[]
            {
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm, nameof(MachineDetailsViewModel.Product)),
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm.Product, nameof(Models.Product.Title))
            }));
            // Entry.Text binds two-way by default, so edits go through this setter into
            // product.Title, and the label above picks them up if the product raises a change
            // notification for Title.
            MachineDetailsProductTitleLabel.Entry.SetBinding(Entry.TextProperty, new TypedBinding<MachineDetailsViewModel, string>(vm => vm is {Product: {} product} ? (product.Title, true) : (null, false), (vm, value) =>
            {
                switch (vm)
                {
                    case {Product: {} product}:
                        product.Title = value;
                        break;
                }
            }, new[]
            {
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm, nameof(MachineDetailsViewModel.Product)),
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm.Product, nameof(Models.Product.Title))
            }));

            // Same product pattern as the title, here for ProductNumber.
            MachineDetailsProductNumberLabel.Label.SetBinding(Label.TextProperty, new TypedBinding<MachineDetailsViewModel, string>(vm => vm is {Product: {} product} ? (product.ProductNumber, true) : (null, false), (vm, value) =>
            {
                switch (vm)
                {
                    case {Product: {} product}:
                        product.ProductNumber = value;
                        break;
                }
            }, new[]
            {
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm, nameof(MachineDetailsViewModel.Product)),
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm.Product, nameof(Models.Product.ProductNumber))
            }));

            // Same product pattern, here for Location.
            MachineDetailsProductLocationLabel.Label.SetBinding(Label.TextProperty, new TypedBinding<MachineDetailsViewModel, string>(vm => vm is {Product: {} product} ? (product.Location, true) : (null, false), (vm, value) =>
            {
                switch (vm)
                {
                    case {Product: {} product}:
                        product.Location = value;
                        break;
                }
            }, new[]
            {
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm, nameof(MachineDetailsViewModel.Product)),
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm.Product, nameof(Models.Product.Location))
            }));

            // There is no setter, so the construction year is only read from the product.
            MachineDetailsConstructionYearLayout.Title.SetBinding(Label.TextProperty, new TypedBinding<MachineDetailsViewModel, string>(vm => vm is {Product: {} product} ? (product.ConstructionYear, true) : (null, false), null, new[]
            {
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm, nameof(MachineDetailsViewModel.Product)),
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm.Product, nameof(Models.Product.ConstructionYear))
            }));

            // Command bindings watch only the view model's command property, so the button gets a
            // new instance when the property is replaced and raises a change notification.
            MachineDetailsServiceReportsLayout.Button.SetBinding(Button.CommandProperty, new TypedBinding<MachineDetailsViewModel, IMvxCommand>(vm => vm != null ? (vm.OpenServiceReportsCommand, true) : (null, false), null, new[]
            {
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm, nameof(MachineDetailsViewModel.OpenServiceReportsCommand))
            }));

            MachineDetailsServiceCallsLayout.Button.SetBinding(Button.CommandProperty, new TypedBinding<MachineDetailsViewModel, IMvxCommand>(vm => vm != null ? (vm.OpenServiceCallsCommand, true) : (null, false), null, new[]
            {
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm, nameof(MachineDetailsViewModel.OpenServiceCallsCommand))
            }));

            MachineDetailsCreateCallLayout.Button.SetBinding(Button.CommandProperty, new TypedBinding<MachineDetailsViewModel, IMvxCommand>(vm => vm != null ? (vm.CreateCallCommand, true) : (null, false), null, new[]
            {
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm, nameof(MachineDetailsViewModel.CreateCallCommand))
            }));
            // IsEnabledProperty here is the VisualElement field the page inherits, which applies
            // to the Button as well; with no view model the getter reports false and failure.
            MachineDetailsCreateCallLayout.Button.SetBinding(IsEnabledProperty, new TypedBinding<MachineDetailsViewModel, bool>(vm => vm != null ? (vm.IsCreateCaseEnabled, true) : (false, false), (vm, value) =>
            {
                if (vm != null)
                    vm.IsCreateCaseEnabled = value;
            }, new[]
            {
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm, nameof(MachineDetailsViewModel.IsCreateCaseEnabled))
            }));

            MachineDetailsAddLogbookLayout.Button.SetBinding(Button.CommandProperty, new TypedBinding<MachineDetailsViewModel, IMvxCommand>(vm => vm != null ? (vm.AddLogbookCommand, true) : (null, false), null, new[]
            {
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm, nameof(MachineDetailsViewModel.AddLogbookCommand))
            }));

            // The loading indicator is visible only while IsLoading is true and is reported as
            // false when there is no view model.
            MachineDetailsLogbookItemsControlLoading.SetBinding(IsVisibleProperty, new TypedBinding<MachineDetailsViewModel, bool>(vm => vm != null ? (vm.IsLoading, true) : (false, false), (vm, value) =>
            {
                if (vm != null)
                    vm.IsLoading = value;
            }, new[]
            {
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm, nameof(MachineDetailsViewModel.IsLoading))
            }));

            // Only replacing the Logbooks list is tracked here; changes made inside the list reach
            // the layout only if the list itself raises collection change notifications.
            MachineDetailsLogbookItemsControl.SetBinding(BindableLayout.ItemsSourceProperty, new TypedBinding<MachineDetailsViewModel, System.Collections.Generic.IList<Models.Logbook>>(vm => vm != null ? (vm.Logbooks, true) : (null, false), (vm, value) =>
            {
                if (vm != null)
                    vm.Logbooks = value;
            }, new[]
            {
                new Tuple<Func<MachineDetailsViewModel, object>, string>(vm => vm, nameof(MachineDetailsViewModel.Logbooks))
            }));
        }
    }
}
