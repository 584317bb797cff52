/*
 * Starts the WPF tray application and keeps it to a single running copy through the named mutex
 * "VALVODOR". A launch with arguments only writes them to a file and exits. A second plain launch
 * posts a registered window message to the running copy's windows and exits. A copy without
 * administrator rights relaunches itself elevated and exits. The remaining copy creates the tray
 * icon, configures secure settings, allowed API hosts and the VPN connection, awaits an update
 * check, and shows the login window. StartWindow hooks HandleMessage so that later launches can
 * bring a window forward.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Eonevpn.Core.API;
using Eonevpn.Core.Security;
using Eonevpn.Core.Services;
using Eonevpn.Core.Utils;

using VALVODOR.App.Constants;
using VALVODOR.App.ViewModels;
using VALVODOR.App.Views;

using Newtonsoft.Json;

using PentaVPN.Helper;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;

using Button = System.Windows.Controls.Button;
using Cursors = System.Windows.Input.Cursors;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Drawing.Point;
using System.Windows.Forms;

namespace VALVODOR.App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private const string MAIN_VIEW_NAME = "MainWindow";

        /// <summary>
        /// RegisterWindowMessage returns the same id to every process that registers the same
        /// string, so ActivateExistingInstance in a second copy and HandleMessage in the first copy
        /// agree on this id.
        /// </summary>
        private static readonly int ShowAppMessage = RegisterWindowMessage("show_VALVODOR");

        /// <summary>
        /// Kept in a static field so the mutex stays referenced for as long as the process runs;
        /// only the non-administrator path releases it.
        /// </summary>
        private static Mutex _mutex;

        private LoginWindow _window;

        private NotifyIcon _notifyIcon;

        private TrayMenu _trayMenu;

        /// <summary>
        /// Set to true only by ExitApp, before the tray icon is hidden and the application shuts
        /// down.
        /// </summary>
        public bool _isExit = false;

        // Win32 API 선언
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// With a null class name, FindWindow matches top-level windows by exact title only.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Gets the AppState instance.
        /// </summary>
        public static AppState State { get; } = new AppState();

        public NotifyIcon TrayIcon => _notifyIcon;

        /// <summary>
        /// Stays null until the first right-click on the tray icon.
        /// </summary>
        public TrayMenu TrayMenu => _trayMenu;

        protected override async void OnStartup(StartupEventArgs e)
        {
            // Switches every window in the process to software rendering, and is set before any
            // window exists.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            base.OnStartup(e);

            // initiallyOwned is true, so when createdNew comes back true this thread owns the
            // mutex, which is what makes the later ReleaseMutex valid.
            _mutex = new Mutex(true, "VALVODOR", out bool createdNew);

            // Arguments are checked before the instance check, so a launch with arguments writes
            // them and exits without any UI, even while another copy is running.
            if (e.Args.Length > 0)
            {
                ProcessArguments(e.Args);
                Shutdown();
                return;
            }

            // createdNew is false when another process already owns the "VALVODOR" mutex. That
            // copy is asked to come forward and this one exits.
            if (!createdNew)
            {
                ActivateExistingInstance();
                Shutdown();
                return;
            }

            // 관리자 권한 확인
            if (!IsRunAsAdministrator())
            {
                // Startup arguments never reach this point, so the elevated copy is started
                // without any. The mutex is let go first so that the elevated copy starts as the
                // only one, and this copy ends whether or not the UAC prompt was accepted.
                _mutex.ReleaseMutex();
                _mutex.Dispose();
                RestartAsAdmin();
                Shutdown();
                return;
            }

            // If the icon cannot be built, for example when Assets\Icon.ico is missing,
            // _notifyIcon stays null and startup goes on without a tray icon.
            try
            {
                string basePath = AppDomain.CurrentDomain.BaseDirectory;

                _notifyIcon = new NotifyIcon
                {
                    Icon      = new System.Drawing.Icon(
                                System.IO.Path.Combine(basePath, "Assets", "Icon.ico")),
                    Visible   = true,
                    Text      = "renriza"
                };
                _notifyIcon.MouseDown   += NotifyIcon_MouseDown;
                _notifyIcon.DoubleClick += (s, args) => ShowMainWindow();
            }
            catch
            {
                _notifyIcon = null;
            }

            SecureSettings.Initialize(new SecureOptions
            {
                BrandName = "VALVODOR",
                HomeURL            = "https://valvodor.example",
                AdmURL             = "https://adm.valvodor.example",
                Entropy            = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER"),
                Scope              = DataProtectionScope.LocalMachine,
                DefaultConnectSelected     = "사용 안함",
                DefaultDisConnectSelected  = "사용 안함",
                AppVersion         = Assembly.GetExecutingAssembly().GetName().Version.ToString()
            });

            // API 오픈 신뢰 사이트 리스트 설정
            ApiClientOptions.AllowedHosts = new HashSet<string> {
                "https://adm.valvodor.example"
            };

            VpnConnection.Initialize("VALVODOR");

            SettingManager setting = new SettingManager("VALVODOR");
            // OnStartup is async void, so no window is shown while this awaits, and the login
            // window appears only after the check completes.
            await setting.CheckForUpdatesAsync("Updater", 1);
            // HandleMessage is hooked inside StartWindow, so activation messages that arrive
            // before this point are not handled.
            StartWindow();

            // 프로그램 시작 시, 이전 기록 초기화
            setting.DeleteFiles(Constants.AppConstants.InitSettings.DeleteFiles);
            setting.DeleteCurrentDirectoryFilesSafe("Keys", true);
        }
       
        /// <summary>
        /// A right-click toggles the menu: an open menu is hidden, otherwise the single TrayMenu
        /// instance is created once and then reused.
        /// </summary>
        private void NotifyIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // 메뉴 토글
                if (_trayMenu != null && _trayMenu._isTrayMenuOpen)
                {
                    _trayMenu.Hide();
                    _trayMenu._isTrayMenuOpen = false;
                    return;
                }

                if (_trayMenu == null)
                {
                    _trayMenu = new TrayMenu();
                }

                ShowTrayMenu();
                _trayMenu._isTrayMenuOpen = true;
            }
        }
        /// <summary>
        /// Puts the menu's right edge at the cursor and its bottom 10 units below it; a cursor at
        /// (1900, 1050) with a 200×300 menu gives Left 1700 and Top 760.
        /// </summary>
        private void ShowTrayMenu()
        {
            System.Drawing.Point mousePosition;

            ScaleParseHelper.getMouseCursorPosition(out mousePosition);

            _trayMenu.Left = mousePosition.X - _trayMenu.Width;
            _trayMenu.Top = (mousePosition.Y - _trayMenu.Height) + 10;

            _trayMenu.Topmost = true;
            _trayMenu.Show();
            _trayMenu.Activate();
            _trayMenu.Focusable = true;
            _trayMenu.Focus();
        }

        /// <summary>
        /// Does nothing while there is no MainWindow; otherwise it shows a hidden window, restores
        /// a minimized one, then activates it.
        /// </summary>
        internal void ShowMainWindow()
        {
            if (Current.MainWindow != null)
            {
                if (!Current.MainWindow.IsVisible)
                {
                     Current.MainWindow.Show();
                }

                if (Current.MainWindow.WindowState == WindowState.Minimized)
                {
                    Current.MainWindow.WindowState = WindowState.Normal;
                }

                Current.MainWindow.Activate();
            }
        }

        internal async void ExitApp()
        {
            // The VPN disconnect finishes before the exit flag is set and the application shuts
            // down.
            await VpnConnection.Instance?.DisconnectAsync();

            _isExit = true;
            _notifyIcon.Visible = false;
            Current.Shutdown();
        }

        /// <summary>
        /// Both the "Main" and "Login" windows are targeted, because either may be open.
        /// PostMessage returns without waiting, so the second copy can shut down at once.
        /// </summary>
        private static void ActivateExistingInstance()
        {
            // 메인 창 핸들 찾기
            IntPtr handle         = FindWindow(null, "Main");
            IntPtr handleLogin    = FindWindow(null, "Login");

            if (handle != IntPtr.Zero)
            {
                PostMessage(handle, (uint)ShowAppMessage, IntPtr.Zero, IntPtr.Zero);
            }

            if (handleLogin != IntPtr.Zero)
            {
                PostMessage(handleLogin, (uint)ShowAppMessage, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Under UAC, an administrator running with the filtered token fails this check, which
        /// triggers the elevated relaunch.
        /// </summary>
        private bool IsRunAsAdministrator()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The "runas" verb raises the UAC prompt and requires UseShellExecute. A declined prompt
        /// makes Process.Start throw, which yields false.
        /// </summary>
        private static bool RestartAsAdmin()
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName         = Process.GetCurrentProcess().MainModule.FileName,
                    UseShellExecute  = true,
                    Verb             = "runas"
                };
                Process.Start(psi);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
       
        /// <summary>
        /// Setting Topmost on and then off around Activate brings the login window in front without
        /// leaving it always on top.
        /// </summary>
        private void StartWindow()
        {
            _window                        = new LoginWindow();
            _window.Title                  = "Login";
            _window.WindowStartupLocation  = WindowStartupLocation.CenterScreen;

            _window.Show();
            _window.Topmost = true;
            _window.Activate();
            _window.Topmost = false;

            // The handler sees every message from this thread's message loop before it is
            // dispatched.
            ComponentDispatcher.ThreadPreprocessMessage += HandleMessage;
        }
        

        /// <summary>
        /// Each call overwrites Key\Command.txt under the base directory. The arguments are joined
        /// with single spaces, so quoting is lost: ["connect", "my server"] becomes "connect my
        /// server".
        /// </summary>
        private static void ProcessArguments(string[] args)
        {
            try
            {
                string commandLine = string.Join(" ", args);
                string filePath    = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Key", "Command.txt");

                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                // A failed write is logged before the process shuts down.
                File.WriteAllText(filePath, commandLine);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ProcessArguments Failed " + ex.Message);
            }
        }
        
        /// <summary>
        /// Sets handled only for the registered show message, so all other messages pass on
        /// unchanged.
        /// </summary>
        private void HandleMessage(ref MSG msg, ref bool handled)
        {
            if (msg.message != ShowAppMessage) return;

            // MainWindow is used (the main window after login), falling back to the first loaded
            // window. If neither exists, the message is left unhandled.
            Window window = Current.MainWindow
                               ?? Current.Windows.OfType<Window>()
                                  .FirstOrDefault(w => w.IsLoaded);
            if (window == null) return;

            if (window.Visibility != Visibility.Visible)
                window.Visibility = Visibility.Visible;

            if (window.WindowState != WindowState.Normal)
                window.WindowState = WindowState.Normal;

            // The window's Topmost setting is restored after activation, whatever it was before.
            bool originalTopmost = window.Topmost;
            window.Topmost       = true;
            window.Activate();
            window.Topmost       = originalTopmost;

            handled = true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The null check covers a tray icon that failed to be created at startup.
            _notifyIcon?.Dispose();
            base.OnExit(e);
        }
    }
}
