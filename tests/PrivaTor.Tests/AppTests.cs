/*
 * Drives PrivaTor's App without the phone host: each test constructs App, waits for
 * Application.Current.MainPage to reach a page type, sets Entry texts, fires clicks and reads
 * labels back. Each test instance gets fresh temporary folders for the app's local storage and for
 * its own DeskServer's members.txt and lists.json. The server is reached through HttpClient's
 * default proxy, and alerts are read from captured console output. The app's effects arrive later,
 * so checks poll through WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using StockDesk;
using Xamarin.Forms;
using Xunit;

namespace PrivaTor.Tests
{
    // The tests of one class run one at a time: they share Application.Current and the storage folder.
    public class AppTests : IDisposable
    {
        private readonly string storage = Directory.CreateTempSubdirectory().FullName;
        private readonly string desk = Directory.CreateTempSubdirectory().FullName;
        private readonly StringWriter alerts = new StringWriter();
        private readonly DeskServer server;

        public AppTests()
        {
            // The PCLStorage stub resolves LocalApplicationData on every LocalStorage access, and
            // on Unix that follows XDG_DATA_HOME, so userpass.txt lands in this test's folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", storage);
            // Every Console write goes here, both DisplayAlert's lines and the server's log;
            // Synchronized guards writes and reads made from different threads.
            Console.SetOut(TextWriter.Synchronized(alerts));
            // Only alice with secret1 is a member: any other login gets Invalid User, and alice
            // gets User Expired until MarkPaid.
            File.WriteAllText(Path.Combine(desk, "members.txt"), "alice|secret1\n");
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server = new DeskServer(desk, port);
            // Not awaited: Serve starts the listener before its first await, so requests can
            // arrive once this returns, and it then loops until Dispose.
            server.Serve();
            // Requests that HttpClient sends through its default proxy go to this server, which
            // answers from the query string whatever host they name.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// Polls every 20 ms and fails through Assert.True once ten seconds pass without the
        /// condition holding.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(20);
            }
        }

        private static T WaitForPage<T>() where T : Page
        {
            WaitFor(() => Application.Current.MainPage is T);
            return (T)Application.Current.MainPage;
        }

        private static IList<View> Views(ContentPage page)
        {
            return ((StackLayout)page.Content).Children;
        }

        private static Entry[] Entries(ContentPage page)
        {
            return Views(page).OfType<Entry>().ToArray();
        }

        private static string[] Texts(ContentPage page)
        {
            return Views(page).OfType<Label>().Select(label => label.Text).ToArray();
        }

        // Waits until the page's last view is this button: each of the app's pages adds it last.
        private static void WaitForButton(ContentPage page, string text)
        {
            WaitFor(() => page.Content is StackLayout layout && layout.Children.Count > 0
                && layout.Children[layout.Children.Count - 1] is Button button && button.Text == text);
        }

        private static void Tap(ContentPage page, string text)
        {
            Views(page).OfType<Button>().Single(button => button.Text == text).SendClicked();
        }

        private void WriteLists(string json)
        {
            File.WriteAllText(Path.Combine(desk, "lists.json"), json);
        }

        private void SaveLogin(string login)
        {
            File.WriteAllText(Path.Combine(storage, "userpass.txt"), login);
        }

        [Fact]
        public void StartOpensLoginPageWithoutSavedLoginAndDisplayPageWithIt()
        {
            // Tests never call SendStart, so App's constructor alone leads to the first page.
            new App();
            var login = WaitForPage<App.LoginPage>();
            Assert.All(Entries(login), entry => Assert.Null(entry.Text));
            SaveLogin("alice|secret1");
            new App();
            WaitForPage<App.DisplayPage>();
        }

        [Fact]
        public void SubmitSavesLongEnoughLoginAndClearsAShortOne()
        {
            new App();
            var login = WaitForPage<App.LoginPage>();
            var fields = Entries(login);
            // A missing password at first, and next the four-character abcd, make Submit clear
            // both fields and keep this page.
            fields[0].Text = "alice";
            Tap(login, "Submit");
            WaitFor(() => fields[0].Text == "" && fields[1].Text == "");
            fields[0].Text = "alice";
            fields[1].Text = "abcd";
            Tap(login, "Submit");
            WaitFor(() => fields[0].Text == "" && fields[1].Text == "");
            Assert.Same(login, Application.Current.MainPage);
            fields[0].Text = "alice";
            // The seven-character secret1 is accepted: it is saved as alice|secret1 and
            // DisplayPage follows.
            fields[1].Text = "secret1";
            Tap(login, "Submit");
            WaitForPage<App.DisplayPage>();
            Assert.Equal("alice|secret1", File.ReadAllText(Path.Combine(storage, "userpass.txt")));
            // A new LoginPage fills its fields from the saved file; the name is checked only after
            // the password appears.
            var again = new App.LoginPage();
            WaitFor(() => Entries(again)[1].Text == "secret1");
            Assert.Equal("alice", Entries(again)[0].Text);
        }

        [Fact]
        public void DisplayPageShowsAPaidMembersListsAndSettingsOpensTheLogin()
        {
            server.MarkPaid("alice");
            // Each list becomes three labels: 20261211 shows as 11/12/2026, the | in a comment
            // becomes a line break, and an empty comment shows as No Comments Today.
            WriteLists("[{\"List\":\"Breakouts\",\"Date\":\"20261211\",\"Comment\":\"ACME up|WIDG high\"},"
                + "{\"List\":\"Quiet\",\"Date\":\"20261210\",\"Comment\":\"\"}]");
            SaveLogin("alice|secret1");
            new App();
            var display = WaitForPage<App.DisplayPage>();
            WaitForButton(display, "Settings");
            Assert.Equal(new[] { "Breakouts", "11/12/2026", "ACME up\nWIDG high", "Quiet", "10/12/2026", "No Comments Today" },
                Texts(display));
            Tap(display, "Settings");
            var login = WaitForPage<App.LoginPage>();
            WaitFor(() => Entries(login)[0].Text == "alice");
        }

        [Fact]
        public void RefusedLoginsShowTheirAlerts()
        {
            SaveLogin("mallory|secret1");
            new App();
            // mallory is not in members.txt, so the server answers Invalid User and the app shows
            // this alert.
            WaitFor(() => alerts.ToString().Contains("Network Error: Credentials Not Valid [OK]"));
            WaitForPage<App.LoginPage>();
            SaveLogin("alice|secret1");
            new App();
            WaitFor(() => alerts.ToString().Contains("Network Error: Your Subscription Has Expired"));
        }

        [Fact]
        public void RefreshAsksAgainAfterNoAnswerOrOneTooShortToUse()
        {
            server.MarkPaid("alice");
            SaveLogin("alice|secret1");
            var desk = HttpClient.DefaultProxy;
            // Port 1 on loopback is expected to refuse the connection, so the first request gets
            // no answer.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:1");
            new App();
            var display = WaitForPage<App.DisplayPage>();
            WaitForButton(display, "Refresh");
            Assert.Equal(new[] { "Hot Stocks" }, Texts(display));
            HttpClient.DefaultProxy = desk;
            Tap(display, "Refresh");
            // Three parts mean two alerts: one from the refused start, one from this Refresh,
            // where the server, lacking lists.json, sends [] as its whole answer.
            WaitFor(() => alerts.ToString().Split("Network Error: Unable To connect to Server [OK]").Length == 3);
            Assert.Equal(new[] { "Hot Stocks" }, Texts(display));
            WriteLists("[{\"List\":\"Breakouts\",\"Date\":\"20261211\",\"Comment\":\"ACME up\"}]");
            Tap(display, "Refresh");
            // With lists.json present the Refresh succeeds and the page ends with Settings instead
            // of Refresh.
            WaitForButton(display, "Settings");
            Assert.Equal(new[] { "Breakouts", "11/12/2026", "ACME up" }, Texts(display));
        }
    }
}
