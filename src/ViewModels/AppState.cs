/*
 * Holds two observable values, login status and current user id; each setter goes through
 * SetProperty, which stores the value and raises PropertyChanged only when it differs.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VALVODOR.App.ViewModels
{
    /// <summary>
    /// 앱 전역 상태 (로그인 여부, 현재 사용자)
    /// </summary>
    public class AppState : ObservableObject
    {
        private bool _isLogin;
        private string _currentUserId;

        public bool IsLogin
        {
            get => _isLogin;
            set => SetProperty(ref _isLogin, value);
        }

        public string CurrentUserId
        {
            get => _currentUserId;
            set => SetProperty(ref _currentUserId, value);
        }
    }
}
