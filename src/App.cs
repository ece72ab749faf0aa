/*
 * Starts the app through the XAML framework's Start; on launch it makes a MainPage the window's
 * content, then activates the window.
 */
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;

namespace MetroUniversalApp
{
    public sealed class App : Application
    {
        // The entry point, which UWP's build would write.
        public static void Main()
        {
            Application.Start((p) => new App());
        }

        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            Window.Current.Content = new MainPage();
            Window.Current.Activate();
        }
    }
}
