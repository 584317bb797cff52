/*
 * Checks the id and password, posts them as JSON to the admin URL's /api/login, turns the answer
 * into one LoginEvents value and raises Ui with it. A successful login also rewrites the saved
 * settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Eonevpn.Core.API;
using Eonevpn.Core.Security;
using Eonevpn.Core.UiActions;
using Eonevpn.Core.Utils;
using System;
using System.Net;
using System.Threading.Tasks;

namespace VALVODOR.App.ViewModels
{
    public enum LoginEvents
    {
        LoginSucced,
        IdEmpty,
        PasswordEmpty,
        Unauthorized,
        Exception
    }

    /// <summary>
    /// 로그인 윈도우의 ViewModel
    /// </summary>
    public class LoginViewModel : ObservableObject
    {
        public event EventHandler<UiSignal<LoginEvents, object>> Ui;

        /// <summary>
        /// Every path, including a failed save, ends at the single Ui raise, so a listener gets
        /// exactly one event per call; the id is checked before the password, so two empty fields
        /// give IdEmpty.
        /// </summary>
        public async Task Login(string id, string pw, bool rememberId, bool autoLogin)
        {
            LoginEvents result;
            if (string.IsNullOrEmpty(id))
            {
                result = LoginEvents.IdEmpty;
            }
            else if (string.IsNullOrEmpty(pw))
            {
                result = LoginEvents.PasswordEmpty;
            }
            else
            {
                try
                {
                    HttpStatusCode status = await ApiClient.PostJsonAsync(SecureSettings.Options.AdmURL + "/api/login", new { id, password = pw });
                    if (status == HttpStatusCode.Unauthorized)
                    {
                        result = LoginEvents.Unauthorized;
                    }
                    else if (status != HttpStatusCode.OK)
                    {
                        // Any status besides 200 and 401, such as 404 or 500, is thrown here so
                        // the catch below logs it and reports Exception.
                        throw new WebException("Login answered " + (int)status);
                    }
                    else
                    {
                        // 로그인 성공 시 설정 저장
                        var settings = SecureSettings.Load();
                        // The id is kept only when asked for; unticking the options stores empty
                        // strings, so an earlier remembered or auto-login id is cleared.
                        settings.UserId = rememberId ? id : string.Empty;
                        settings.IsRememberId = rememberId;
                        settings.IsAutoLogin = autoLogin;
                        settings.AutoLoginId = autoLogin ? id : string.Empty;
                        settings.Save();
                        result = LoginEvents.LoginSucced;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("Login Failed " + ex.Message);
                    result = LoginEvents.Exception;
                }
            }

            Ui?.Invoke(this, new UiSignal<LoginEvents, object>(result, null));
        }
    }
}
