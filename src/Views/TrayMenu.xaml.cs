/*
 * Menu window that hides itself whenever it loses focus or after a button click, and hands the
 * open and exit actions to the App.
 */
using System;
using System.Windows;

namespace VALVODOR.App.Views
{
    /// <summary>
    /// 트레이 아이콘 우클릭 메뉴
    /// </summary>
    public partial class TrayMenu : Window
    {
        public bool _isTrayMenuOpen = false;

        public TrayMenu()
        {
            InitializeComponent();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            HideMenu();
        }

        private void OpenMainButton_Click(object sender, RoutedEventArgs e)
        {
            HideMenu();
            ((App)Application.Current).ShowMainWindow();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            HideMenu();
            ((App)Application.Current).ExitApp();
        }

        private void HideMenu()
        {
            Hide();
            // Cleared on every hide so the flag shows that the menu is no longer on screen.
            _isTrayMenuOpen = false;
        }
    }
}
