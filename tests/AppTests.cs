/*
 * Drives the app through its console commands. The static constructor starts App with input that
 * never ends, records the launch layout, and clicks Connect while no chat service listens. It then
 * starts the service and waits for it. Tests send commands through Window.Input and match what
 * show prints, using Connect for a fresh connected page and Show to retry until asynchronous
 * updates match.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Xunit;

namespace MetroUniversalApp.Tests
{
    public class AppTests
    {
        private const string GET_MESSAGE_URL = "http://localhost:26206/api/chat/getmessages?chatroomId=1";
        private static readonly HttpClient Client = new HttpClient();
        private static readonly string Launched;
        private static readonly string Refused;

        /// <summary>
        /// Standard input must stay open, because the stub's reader thread calls Environment.Exit
        /// once ReadLine returns null, which would end the test run.
        /// </summary>
        static AppTests()
        {
            // Input that never ends.
            Console.SetIn(new StreamReader(new AnonymousPipeServerStream(PipeDirection.In)));
            new Thread(App.Main) { IsBackground = true }.Start();
            // The queued show runs only once the dispatcher loop starts, after OnLaunched has set
            // MainPage, so this holds the untouched launch layout.
            AppTests.Launched = Window.Input("show");
            // Connect before the service runs.
            Window.Input("click btnConnect");
            SpinWait.SpinUntil(() => Window.Input("show").Contains("refused"), 5000);
            AppTests.Refused = Window.Input("show");
            new Thread(() => ChatService.Program.Main(new string[0])) { IsBackground = true }.Start();
            // ContinueWith turns a refused request into false instead of an exception, so this
            // polls until the service answers or 5 seconds pass.
            SpinWait.SpinUntil(() => AppTests.Client.GetAsync(AppTests.GET_MESSAGE_URL).ContinueWith(get => get.IsCompletedSuccessfully).Result, 5000);
        }

        [Fact]
        public void TheWindowOpensOnMainPageBuiltFromItsXaml()
        {
            Assert.Equal(string.Join(Environment.NewLine, "txtChatMainDisplay 16,6 768x258: ", "txtMessageInput 16,270 768x78: ", "btnConnect 16,354 320x108: Connect, enabled", "btnSend 368,354 400x108: Send, not enabled", "txtStatusList 16,468 768x138: ", ""), AppTests.Launched);
        }

        [Fact]
        public void TheLayoutFollowsTheWindowOnEveryPass()
        {
            Window.Input("size 400 300");
            // Every value halves with the 800x600 window: margin 16,6 becomes 8,3 and 768x258
            // becomes 384x129. The window is shared, so other tests match geometry loosely with
            // [^:]+.
            AppTests.Show("(?s)txtChatMainDisplay 8,3 384x129: .*txtMessageInput 8,135 384x39: .*btnConnect 8,177 160x54: .*btnSend 184,177 200x54: .*txtStatusList 8,234 384x69: ");
        }

        [Fact]
        public void ConnectPostsTheJoinNoticeAndStartsPolling()
        {
            Assert.Matches(@"(?s)Connect, enabled.*Send, not enabled.*txtStatusList [^:]+: [^\n]*refused", AppTests.Refused);
            AppTests.Connect();
            AppTests.Show(@"(?s): User " + WindowsAppConfig.UserId + @" joined\..*Connect, not enabled.*Send, enabled.*txtStatusList [^:]+: [^\n]*Connected");
        }

        [Fact]
        public void SendPostsTheTextAndEmptiesTheBoxButPostsNoEmptyBox()
        {
            AppTests.Connect();
            // Input splits a line into at most three words, so the whole rest of the line, spaces
            // included, becomes the box's text.
            Window.Input("type txtMessageInput hello there & friends");
            Window.Input("click btnSend");
            AppTests.Show(@"(?s): hello there & friends\r?\n.*txtMessageInput [^:]+: \r?\n.*txtStatusList [^:]+: [^\n]*Message Sent");
            Window.Input("type txtMessageInput");
            Window.Input("click btnSend");
            Window.Input("type txtMessageInput after nothing");
            Window.Input("click btnSend");
            AppTests.Show(@"(?s): hello there & friends\r?\n[^\n]+: after nothing\r?\n.*txtStatusList [^:]+: ([^\n]*Message Sent\r?\n){3}[^\n]*Connected");
        }

        [Fact]
        public void EnterInTheBoxPostsTheText()
        {
            AppTests.Connect();
            Window.Input("type txtMessageInput second");
            Window.Input("key txtMessageInput Enter");
            AppTests.Show(@"(?s): second\r?\n.*txtMessageInput [^:]+: \r?\n.*txtStatusList [^:]+: [^\n]*Message Sent");
        }

        [Fact]
        public void EachPollRebuildsTheDisplayFromTheRoomsMessages()
        {
            AppTests.Connect();
            AppTests.Show(@"joined\.");
            AppTests.Client.PostAsync("http://localhost:26206/api/chat/PostMessage?chatroomId=1&message=from%20elsewhere&user=someone", null).Wait();
            var messages = JsonConvert.DeserializeObject<string[]>(AppTests.Client.GetStringAsync(AppTests.GET_MESSAGE_URL).Result);
            // The display must equal the room's messages joined by line breaks, ending in one, so
            // the join notice and the outside post both appear.
            AppTests.Show("txtChatMainDisplay [^:]+: " + Regex.Escape(string.Join(Environment.NewLine, messages)) + @"\r?\n\r?\ntxtMessageInput");
        }

        // A fresh page, as App makes it, connected.
        private static void Connect()
        {
            // Builds the page on the dispatcher thread, where every console command touches it,
            // and waits until it is the window's content.
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => Window.Current.Content = new MainPage()).Wait();
            Window.Input("click btnConnect");
            AppTests.Show("Connected");
        }

        private static void Show(string pattern)
        {
            // The app updates through polling and HTTP replies, so show is retried for up to 5
            // seconds; the final Assert then reports the last output.
            SpinWait.SpinUntil(() => Regex.IsMatch(Window.Input("show"), pattern), 5000);
            Assert.Matches(pattern, Window.Input("show"));
        }
    }
}
