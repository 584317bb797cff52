/*
 * Runs LoginViewModel.Login against a local sign-in server holding one account, user1 with pass1,
 * and checks the event it raises, the encrypted settings it saves and the startup cleanup. The
 * tests share static options, the settings file and a port, so parallel runs are turned off and
 * each test rebuilds the setup in its constructor.
 */
using Eonevpn.Core.API;
using Eonevpn.Core.Security;
using Eonevpn.Core.Services;
using Stubs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using VALVODOR.App.Constants;
using VALVODOR.App.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALVODOR.App.Tests
{
    public class AppJobTests : IDisposable
    {
        private readonly string _url;
        private readonly SignInServer _server;

        public AppJobTests()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so the server can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // As App.OnStartup sets them, pointed at the sign-in stand-in on this machine.
            _url = "http://127.0.0.1:" + port;
            SecureSettings.Initialize(new SecureOptions
            {
                BrandName = "VALVODOR",
                AdmURL = _url,
                Entropy = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER"),
                Scope = DataProtectionScope.LocalMachine
            });
            ApiClientOptions.AllowedHosts = new HashSet<string> { _url };
            _server = new SignInServer(port, new Dictionary<string, string> { ["user1"] = "pass1" });
        }

        public void Dispose() => _server.Dispose();

        private static async Task<LoginEvents> Login(string id, string pw, bool rememberId = false, bool autoLogin = false)
        {
            var viewModel = new LoginViewModel();
            var events = new List<LoginEvents>();
            viewModel.Ui += (sender, signal) => events.Add(signal.Event);
            await viewModel.Login(id, pw, rememberId, autoLogin);
            // Assert.Single fails unless Login raised exactly one Ui event, and returns that
            // event.
            return Assert.Single(events);
        }

        [Fact]
        public async Task LoginSavesTheSettingsThatTheLoginWindowLoads()
        {
            Assert.Equal(LoginEvents.LoginSucced, await Login("user1", "pass1", rememberId: true, autoLogin: true));
            SecureSettings settings = SecureSettings.Load();
            Assert.Equal("user1", settings.UserId);
            Assert.True(settings.IsRememberId);
            Assert.True(settings.IsAutoLogin);
            Assert.Equal("user1", settings.AutoLoginId);

            // Defaults of false for both flags must overwrite the saved values, leaving empty ids.
            Assert.Equal(LoginEvents.LoginSucced, await Login("user1", "pass1"));
            settings = SecureSettings.Load();
            Assert.Equal("", settings.UserId);
            Assert.False(settings.IsAutoLogin);
            Assert.Equal("", settings.AutoLoginId);
        }

        [Fact]
        public async Task LoginRefusesEmptyFieldsAndAWrongPassword()
        {
            Assert.Equal(LoginEvents.IdEmpty, await Login("", "pass1"));
            Assert.Equal(LoginEvents.PasswordEmpty, await Login("user1", ""));
            // The wrong password reaches the server, which answers 401.
            Assert.Equal(LoginEvents.Unauthorized, await Login("user1", "wrong"));
        }

        [Fact]
        public async Task LoginGivesExceptionForAHostNotAllowedOrNoServer()
        {
            // Only a host outside the set remains allowed, so the call throws before sending and
            // the view model turns that into Exception.
            ApiClientOptions.AllowedHosts = new HashSet<string> { "https://adm.valvodor.example" };
            Assert.Equal(LoginEvents.Exception, await Login("user1", "pass1"));

            ApiClientOptions.AllowedHosts = new HashSet<string> { _url };
            // With the listener closed the post can't connect, which also surfaces as Exception.
            _server.Dispose();
            Assert.Equal(LoginEvents.Exception, await Login("user1", "pass1"));
        }

        [Fact]
        public async Task StartClearsTheCommandFileAndKeepsTheSettings()
        {
            Assert.Equal(LoginEvents.LoginSucced, await Login("user1", "pass1", rememberId: true));
            string commandFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Key", "Command.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(commandFile));
            File.WriteAllText(commandFile, "a b");

            // As App.OnStartup clears the previous launch's files.
            var setting = new SettingManager("VALVODOR");
            setting.DeleteFiles(AppConstants.InitSettings.DeleteFiles);
            // The settings file sits in the program's folder itself, outside both lists, so the
            // remembered id survives.
            setting.DeleteCurrentDirectoryFilesSafe("Keys", true);

            Assert.False(File.Exists(commandFile));
            Assert.Equal("user1", SecureSettings.Load().UserId);
        }
    }
}
