using System;

namespace MetroUniversalApp
{
    public static class WindowsAppConfig
    {
        // The account that the app runs under.
        public static string UserId { get; } = Environment.UserName;
    }
}
