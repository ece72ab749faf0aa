/*
 * A chat client page that posts messages to a local web service and polls it for a chatroom's
 * message list. A timer started in the constructor fires every 500 ms, but each tick does nothing
 * until the connect button succeeds in posting a join message and sets the connected flag. Sends
 * from the send button or the Enter key go through SendDataAsync, and HTTP failures are shown in
 * the status list instead. Each poll replaces the whole display text on the UI thread, and
 * ResizeElements lays the controls out as fractions of the window size.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MetroUniversalApp
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// The single placeholder is the chatroom id.
        /// </summary>
        private const string GET_MESSAGE_URL = "http://localhost:26206/api/chat/getmessages?chatroomId={0}";
        /// <summary>
        /// Placeholders are chatroom id, escaped message text and user id, so the message travels
        /// in the query string rather than a request body.
        /// </summary>
        private const string POST_MESSAGE_URL = "http://localhost:26206/api/chat/PostMessage?chatroomId={0}&message={1}&user={2}";
        /// <summary>
        /// Timer period in milliseconds.
        /// </summary>
        private const int REFRESH_RATE_OF_MESSAGE_CHECK = 500;
        private int ChatroomId { get; set; }

        /// <summary>
        /// Gates the timer's polling; set only after the join message posts successfully.
        /// </summary>
        private bool IsConnectedToWebService { get; set; }
        private Timer TimerToRefreshForumMessages { get; set; }

        public MainPage()
        {
            this.InitializeComponent();
            this.IsConnectedToWebService = false;
            // Due time 0 starts ticking at once on a thread-pool thread, so early ticks see the
            // flag false and skip; holding the timer in a property keeps it referenced so it is
            // not collected.
            this.TimerToRefreshForumMessages = new Timer(this.GetDataEventAsync, null, 0, MainPage.REFRESH_RATE_OF_MESSAGE_CHECK);
            this.ChatroomId = 1;
            this.ResizeElements();
        }
        //
        // Event Handlers.
        //
        private async void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If this post fails, the flag and buttons stay unchanged, so the user can press
                // connect again.
                await this.SendDataAsync(String.Format("User {0} joined.", WindowsAppConfig.UserId));
            }
            catch (HttpRequestException ex)
            {
                UpdateStatus(ex.Message);
                return;
            }
            UpdateStatus("Connected");
            // From here on the timer callback starts polling.
            this.IsConnectedToWebService = true;
            this.btnSend.IsEnabled = true;
            this.btnConnect.IsEnabled = false;
            this.btnSend.Focus(FocusState.Programmatic);
            InputPane.GetForCurrentView().TryHide();
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "MetroUniversalApp.MainPage.UpdateStatus(System.String)")]
        private async void btnSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.SendDataAsync(this.txtMessageInput.Text);
            }
            catch (HttpRequestException ex)
            {
                UpdateStatus(ex.Message);
                return;
            }
            UpdateStatus("Message Sent");
            this.txtMessageInput.Text = string.Empty;
        }

        private async void txtMessageInput_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Only Enter sends; beyond the send button's steps, it also hides the on-screen
            // keyboard.
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                try
                {
                    await this.SendDataAsync(this.txtMessageInput.Text);
                }
                catch (HttpRequestException ex)
                {
                    UpdateStatus(ex.Message);
                    return;
                }
                UpdateStatus("Message Sent");
                this.txtMessageInput.Text = string.Empty;
                InputPane.GetForCurrentView().TryHide();
            }
        }

        /// <summary>
        /// Runs on every layout pass, so the layout follows window resizes.
        /// </summary>
        private void App_LayoutUpdated(object sender, object e)
        {
            this.ResizeElements();
        }

        /// <summary>
        /// Set the bounds of the controls within the window depending on how large or small the window is.
        /// </summary>
        private void ResizeElements()
        {
            var winWidth = Window.Current.Bounds.Width;
            var winHeight = Window.Current.Bounds.Height;
            // Example: a 1000 by 800 window gives a left margin of 20, a vertical gap of 8 and a
            // display of 960 by 344.
            var leftThickness = winWidth * .02;
            var topThickness = winHeight * .01;
            var marginThickness = new Thickness(leftThickness, topThickness, 0, 0);
            this.txtChatMainDisplay.Width = winWidth * .96;
            this.txtChatMainDisplay.Height = winHeight * .43;
            this.txtChatMainDisplay.Margin = marginThickness;

            // Thickness is a struct, so changing Top after assignment does not move the display;
            // in the example the input box starts at 8 + 344 + 8 = 360.
            marginThickness.Top += this.txtChatMainDisplay.Height + topThickness;
            this.txtMessageInput.Width = this.txtChatMainDisplay.Width;
            this.txtMessageInput.Height = winHeight * .13;
            this.txtMessageInput.Margin = marginThickness;

            marginThickness.Top += this.txtMessageInput.Height + topThickness;
            this.btnConnect.Width = winWidth * .4;
            this.btnConnect.Height = winHeight * .18;
            this.btnConnect.Margin = marginThickness;

            this.btnSend.Width = winWidth * .5;
            this.btnSend.Height = this.btnConnect.Height;
            // Places send beside connect on the same row: in the example, left = 400 + 20 * 3 =
            // 460, ending at 960.
            this.btnSend.Margin = new Thickness(this.btnConnect.Width + (leftThickness * 3), marginThickness.Top, 0, 0);

            marginThickness.Top += this.btnSend.Height + topThickness;
            this.txtStatusList.Width = this.txtChatMainDisplay.Width;
            this.txtStatusList.Height = winHeight * .23;
            this.txtStatusList.Margin = marginThickness;
        }

        //
        // Itemized logic methods.
        //
        async private Task SendDataAsync(string message)
        {
            // A null or empty message sends nothing and returns without error.
            if (!string.IsNullOrEmpty(message))
            {
                using (var client = new HttpClient())
                {
                    using (var httpRequestMessage = new HttpRequestMessage())
                    {
                        httpRequestMessage.Method = HttpMethod.Post;
                        // Escaping keeps characters such as & or spaces in the message from
                        // breaking the query; a non-success status then throws
                        // HttpRequestException, which the handlers catch.
                        httpRequestMessage.RequestUri = new Uri(string.Format(POST_MESSAGE_URL, this.ChatroomId, Uri.EscapeDataString(message), WindowsAppConfig.UserId));
                        (await client.SendAsync(httpRequestMessage)).EnsureSuccessStatusCode();
                    }
                }
            }
        }

        async private Task GetDataAsync()
        {
            using (var client = new HttpClient())
            {
                using (var getMsgRequest = new HttpRequestMessage())
                {
                    getMsgRequest.Method = HttpMethod.Get;
                    getMsgRequest.RequestUri = new Uri(string.Format(GET_MESSAGE_URL, this.ChatroomId));
                    var responseMsg = await client.SendAsync(getMsgRequest);
                    responseMsg.EnsureSuccessStatusCode();
                    var jsonOfMessage = await responseMsg.Content.ReadAsStringAsync();
                    // The response body is read as a JSON array of strings, one per chat line.
                    var messages = JsonConvert.DeserializeObject<List<string>>(jsonOfMessage);

                    // The timer callback runs off the UI thread, so the text box is only touched
                    // through the dispatcher; the display is rebuilt from the full list each poll.
                    await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        this.txtChatMainDisplay.Text = string.Empty;

                        foreach (var message in messages)
                        {
                            this.txtChatMainDisplay.Text += message + Environment.NewLine;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Timer callback; each tick starts independently of whether the previous poll has
        /// finished.
        /// </summary>
        async private void GetDataEventAsync(object stateInfo/*use for timer*/)
        {
            if (this.IsConnectedToWebService)
            {
                try
                {
                    await this.GetDataAsync();
                }
                catch (HttpRequestException)
                {
                    // The next tick polls again.
                }
            }
        }

        private void UpdateStatus(string message)
        {
            // Prepends, so the newest status is on top, led by the local timestamp with no
            // separator before the message.
            this.txtStatusList.Text = DateTime.Now + message + Environment.NewLine + this.txtStatusList.Text;
        }
    }
}
