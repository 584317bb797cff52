using System.Windows;
using VALVODOR.App.Views;

namespace VALVODOR.App.Navigation
{
    public static class PageFactory
    {
        /// <summary>
        /// 메인 윈도우를 열어 Application.Current.MainWindow로 두고, 로그인 윈도우는 숨긴다.
        /// </summary>
        public static void CreateMainWindow()
        {
            Window loginWindow = Application.Current.MainWindow;
            var mainWindow = new MainWindow();
            Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
            loginWindow?.Hide();
        }
    }
}
