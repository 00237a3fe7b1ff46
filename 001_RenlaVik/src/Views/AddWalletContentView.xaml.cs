/*
 * A content view that creates its own wallet view model and reloads that model's contents whenever
 * the bindable ShouldReloadWallet integer changes, with the reload routed through layout
 * invalidation.
 */
using RenlaVik.Resx;
using RenlaVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddWalletContentView : BaseContentView
    {
        AddWalletViewModel _addWalletViewModel;
        /// <summary>
        /// Two-way int property that defaults to 0. A reload happens only when the value actually
        /// changes, so incrementing it forces one.
        /// </summary>
        public static readonly BindableProperty ShouldReloadWalletProperty =
             BindableProperty.Create(nameof(ShouldReloadWallet), typeof(int), typeof(AddWalletContentView), 0, BindingMode.TwoWay, propertyChanged: (bindable, oldvalue, newvalue) =>
             {
                 (bindable as AddWalletContentView).InvalidateLayout();

             });

        public int ShouldReloadWallet
        {
            get
            {
                return (int)GetValue(ShouldReloadWalletProperty);
            }
            set
            {
                SetValue(ShouldReloadWalletProperty, value);
            }
        }

        public AddWalletContentView()
        {
            InitializeComponent();
            _addWalletViewModel = new AddWalletViewModel();
            // The binding context is set on Content rather than on this view, so the inner layout
            // binds to the view model.
            Content.BindingContext = _addWalletViewModel;
        }

        private static void OnShouldReloadChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        protected override void InvalidateLayout()
        {
            base.InvalidateLayout();
            // Skips the reload if layout is invalidated before the constructor assigns the view
            // model.
            if (_addWalletViewModel != null)
            {
                _addWalletViewModel.ReloadContents();
            }
        }
    }
}
