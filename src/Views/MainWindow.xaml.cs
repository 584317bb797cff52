using System.ComponentModel;
using System.Windows;

namespace VALVODOR.App.Views
{
    /// <summary>
    /// 로그인 후 여는 메인 윈도우
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        // 종료가 아니면 닫지 않고 숨겨서 트레이에서 다시 열 수 있게 한다.
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!((App)Application.Current)._isExit)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
