using System.IO;

namespace VALVODOR.App.Constants
{
    public static class AppConstants
    {
        public static class InitSettings
        {
            /// <summary>
            /// 프로그램 시작 시 지우는 파일 (프로그램 폴더 기준): App.ProcessArguments가 남긴 명령 파일.
            /// 설정 파일은 지우지 않는다.
            /// </summary>
            public static readonly string[] DeleteFiles = { Path.Combine("Key", "Command.txt") };
        }
    }
}
