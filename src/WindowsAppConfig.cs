using System;

namespace MetroUniversalApp
{
    public static class WindowsAppConfig
    {
        /// <summary>
        /// The user who chats: the account that the app runs under.
        /// </summary>
        public static string UserId { get; } = Environment.UserName;
    }
}
