#pragma warning disable CS1591

namespace RenleLor.App.Pages
{
    /// <summary>
    /// LoginPage.
    /// </summary>
    public sealed partial class LoginPage : 
        global::Microsoft.UI.Xaml.Controls.Page,
        global::AppHelpers.IAnimatedPage
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the view model is in place when
        /// InitializeComponent sets up the bindings.
        /// </summary>
        private readonly RenleLor.Core.ViewModels.LoginViewModel viewModel = App.GetShellViewModel().Login;

        public LoginPage()
        {
            this.InitializeComponent();
        }

        public RenleLor.Core.ViewModels.LoginViewModel ViewModel => viewModel;

        /// <summary>
        /// Gives IAnimatedPage callers the page's ContentHost element.
        /// </summary>
        public global::Microsoft.UI.Xaml.UIElement ContentBorder => ContentHost;

        public void ApplyColumnWidth(double width, bool isCollapsed)
        {
            global::AppHelpers.GridLayout.SetColumnWidth(LayoutGrid, ContentColumn, width, isCollapsed);
        }

        private void OnPrimaryLinkClick(global::Microsoft.UI.Xaml.Documents.Hyperlink sender, global::Microsoft.UI.Xaml.Documents.HyperlinkClickEventArgs args)
        {
            // Both links run their command with a null parameter.
            this.ViewModel.OpenSupportCommand().Execute(null);
        }

        private void OnSecondaryLinkClick(global::Microsoft.UI.Xaml.Documents.Hyperlink sender, global::Microsoft.UI.Xaml.Documents.HyperlinkClickEventArgs args)
        {
            this.ViewModel.OpenReportCommand().Execute(null);
        }
    }
}
#pragma warning restore CS1591
