/*
 * Code-behind for the login window: it wires input, button and key events to handlers, reads
 * stored settings once the window is idle, and passes credentials to a LoginViewModel. The view
 * model reports results through its Ui event, and UiHandler turns each event into navigation or
 * error display on the UI thread. Any edit to either input clears the error state. On unload every
 * handler attached in the constructor is detached and the view model is disposed if it supports
 * that.
 */
using Eonevpn.Core.UiActions;
using Eonevpn.Core.Security;
using Eonevpn.Core.Utils;
using VALVODOR.App.Navigation;
using VALVODOR.App.ViewModels;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VALVODOR.App.Views
{
    /// <summary>
    /// LoginWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    /// 
    /// <summary>
    /// 로그인 윈도우의 Code-behind 클래스
    /// </summary>
    /// <remarks>
    /// - ViewModel 패턴 적용
    /// - Secure 설정 사용
    /// - 리소스 해제 처리
    /// </remarks>
    public partial class LoginWindow : Window
    {
        #region Fields

        /// <summary>
        /// Created in the constructor and owned by this window; its Ui event is the only channel
        /// through which login results return here.
        /// </summary>
        private readonly LoginViewModel _loginViewModel;
        /// <summary>
        /// Nesting counter for ShowDim, so overlapping callers can each show and hide the dim layer
        /// independently.
        /// </summary>
        private int _dimCount;

        #endregion

        #region Constructor

        public LoginWindow()
        {
            InitializeComponent();
            _loginViewModel = new LoginViewModel();
            _loginViewModel.Ui += UiHandler;

            UserIdBox.TextChanged += Input_TextChanged;
            // Both inputs share one handler because any edit should clear the same error state.
            PasswordBox.PasswordChanged += Input_TextChanged;

            LoginButton.Click += LoginButton_Click;
            SignupLink.Click += SignupLink_Click;
            FindAccountLink.Click += FindAccountLink_Click;

            // Enter in either input box submits through LoginView_KeyDown.
            UserIdBox.KeyDown += LoginView_KeyDown;
            PasswordBox.KeyDown += LoginView_KeyDown;

            // 로드/언로드 이벤트 연결
            Loaded += LoginWindow_Loaded;
            Unloaded += LoginWindow_Unloaded;
        }

        #endregion

        #region Event Handlers

        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at ApplicationIdle priority, so LoadSettings runs after the dispatcher
            // finishes pending higher-priority work rather than inside the Loaded event itself.
            Dispatcher.BeginInvoke(new Action(LoadSettings), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Mirrors the constructor: each subscription made there is removed here, including Loaded
        /// and Unloaded themselves, so the window and view model stop referencing each other's
        /// handlers.
        /// </summary>
        private void LoginWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // 이벤트 핸들러 해제
            _loginViewModel.Ui -= UiHandler;
            UserIdBox.TextChanged -= Input_TextChanged;
            PasswordBox.PasswordChanged -= Input_TextChanged;
            LoginButton.Click -= LoginButton_Click;
            SignupLink.Click -= SignupLink_Click;
            FindAccountLink.Click -= FindAccountLink_Click;
            UserIdBox.KeyDown -= LoginView_KeyDown;
            PasswordBox.KeyDown -= LoginView_KeyDown;

            // 이벤트 핸들러 해제
            Loaded -= LoginWindow_Loaded;
            Unloaded -= LoginWindow_Unloaded;

            // ViewModel Dispose
            (_loginViewModel as IDisposable)?.Dispose();

            // DataContext 해제
            DataContext = null;
        }

        /// <summary>
        /// Fills the form from SecureSettings. When auto-login is enabled and AutoLoginId is not
        /// blank, it marks the app as logged in and opens the main window directly, without calling
        /// the view model's Login. Any exception in that branch is only logged.
        /// </summary>
        private void LoadSettings()
        {
            var settings = SecureSettings.Load();

            UserIdBox.Text = settings.UserId;
            RememberIdCheck.IsChecked = settings.IsRememberId;
            AutoLoginCheck.IsChecked = settings.IsAutoLogin;
            ApplicationVersion.Content = "ver. " + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            try
            {
                if (settings.IsAutoLogin)
                {
                    if (!string.IsNullOrWhiteSpace(settings.AutoLoginId))
                    {
                        AutoLoginCheck.IsChecked = settings.IsAutoLogin;
                        App.State.IsLogin = true;
                        App.State.CurrentUserId = settings.AutoLoginId;
                        PageFactory.CreateMainWindow();
                    }
                }

                // Reached only if nothing earlier in the try block threw.
                Focus();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AutoLogin Failed " + ex.Message);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the switch synchronously on the UI thread, because the view model
        /// may raise Ui from another thread.
        /// </summary>
        private void UiHandler(object sender, UiSignal<LoginEvents, object> s)
        {
            this.Dispatcher.Invoke(() =>
            {
                switch (s.Event)
                {
                    case LoginEvents.LoginSucced:
                        // Opens the main window only while the login window is still the
                        // application's MainWindow.
                        if (Application.Current.MainWindow is LoginWindow)
                        {
                            PageFactory.CreateMainWindow();
                        }
                        break;
                    case LoginEvents.IdEmpty:
                    case LoginEvents.PasswordEmpty:
                        // The password check runs before the ID check, so when both are empty the
                        // ID box receives focus last and keeps it.
                        if (PasswordBox.Password.Length == 0)
                        {
                            PasswordBorder.Tag = "Error";
                            PasswordBox.Focus();
                        }
                        if (UserIdBox.Text.Length == 0)
                        {
                            UserIdBorder.Tag = "Error";
                            UserIdBox.Focus();
                        }

                        ErrorMessageBlock.Text = "아이디 / 비밀번호가 일치하지 않습니다.";
                        ErrorPanel.Visibility = Visibility.Visible;
                        break;
                    case LoginEvents.Unauthorized:
                        // Only the password is cleared; the typed ID stays for the next attempt.
                        PasswordBox.Password = string.Empty;
                        PasswordBox.Focus();
                        ErrorMessageBlock.Text = "아이디 / 비밀번호가 일치하지 않습니다.";
                        ErrorPanel.Visibility = Visibility.Visible;
                        break;
                    case LoginEvents.Exception:
                        ErrorMessageBlock.Text = "네트워크 통신이 원활하지 않습니다.";
                        ErrorPanel.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            });
        }
        private void Input_TextChanged(object sender, RoutedEventArgs e)
        {
            // Equals is used because Tag is an object; ClearValue removes the local "Error" value
            // instead of assigning a new one.
            if (Equals(UserIdBorder.Tag, "Error")) UserIdBorder.ClearValue(TagProperty);
            if (Equals(PasswordBorder.Tag, "Error")) PasswordBorder.ClearValue(TagProperty);
            if (!string.IsNullOrWhiteSpace(ErrorMessageBlock.Text))
            {
                ErrorMessageBlock.Text = string.Empty;
                ErrorPanel.Visibility = Visibility.Hidden;
            }
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // The ID is trimmed, but the password is passed unchanged so leading or trailing
            // spaces remain part of it.
            string id = UserIdBox.Text.Trim();
            string pw = PasswordBox.Password ?? string.Empty;
            bool rememberId = RememberIdCheck.IsChecked ?? false;
            bool autoLogin = AutoLoginCheck.IsChecked ?? false;
            await _loginViewModel?.Login(id, pw, rememberId, autoLogin);
        }

        private void LoginView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising Click sends Enter through LoginButton_Click, the same path a mouse click
                // takes; marking it handled stops further processing of the key.
                LoginButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

        // Sign up
        private void SignupLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.vpnservice.example/signup");
        }

        // Find ID/Password
        private void FindAccountLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.vpnservice.example/find-user/id");
        }

        private void MiniMizeButton_Click(object sender, RoutedEventArgs e)
        {
            // This acts on Application.Current.MainWindow, which is not necessarily this window.
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow?.Hide();
        }

        /// <summary>
        /// For example, calls with true, true, false leave the count at 1 and the layer visible.
        /// Extra false calls are clamped at 0, so they cannot drive the count negative.
        /// </summary>
        public void ShowDim(bool show)
        {
            if (show) _dimCount++;
            else _dimCount = Math.Max(0, _dimCount - 1);
            DimLayer.Visibility = _dimCount > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void DragPoint(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                GetWindow(this)?.DragMove();
            }
        }

        private void FocusOut(object sender, MouseButtonEventArgs e)
        {
            // Clears the focused element in this window's focus scope and also clears keyboard
            // focus, so the inputs lose focus when the background is clicked.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
            Keyboard.ClearFocus();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unless the app's _isExit flag is set, closing is cancelled and the window is only
            // hidden.
            if (!((App)Application.Current)._isExit)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        #endregion
    }

}
