/*
 * Fills the about page with the version passed in and the wallet address, sets the main window
 * title when the page's grid loads, and copies the read-only address box to the clipboard on
 * click. Hyperlinks open through the shell's default handler instead of navigating inside the
 * page.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using libmpv.Extensions;
using Microsoft.Win32;
using BelreRen.Classes;
using BelreRen.Language;

namespace BelreRen.Pages.Other
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : Page
    {
        public AboutView(string currentVersion)
        {
            InitializeComponent();
            // The XAML text holds a {0} placeholder, and the passed version string fills it.
            NameBlock.Text = string.Format(NameBlock.Text, currentVersion);
            BitcoinWalletBox.Text = UpdateApplication.BitcoinWalletAddress;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
	        string mainTitle = LanguageManager.GetLanguageValue("AboutString");
	        MainWindow.SetPageCustomization(new PageCustomization
	        {
		        MainTitle = mainTitle
	        });
        }

        private void UIElement_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
	        TextBox field = (TextBox)sender;
	        // Selecting all the text shows the user what was copied, but the copy takes the whole
	        // Text, not the selection.
	        field.Select(0, field.Text.Length);
	        ClipboardEx.SetText(field.Text);
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marking the event handled stops the Hyperlink from also navigating the page's own
            // frame after the shell has opened the link.
            e.Handled = true;
        }
    }
}
