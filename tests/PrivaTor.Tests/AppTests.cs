using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace PrivaTor.Tests
{
    // The tests of one class run one at a time: they share Application.Current and the storage folder.
    public class AppTests
    {
        private readonly string storage = Directory.CreateTempSubdirectory().FullName;

        public AppTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", storage);
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
        }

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

        private static Entry[] Entries(ContentPage page)
        {
            return ((StackLayout)page.Content).Children.OfType<Entry>().ToArray();
        }

        private static void Tap(ContentPage page, string text)
        {
            ((StackLayout)page.Content).Children.OfType<Button>().Single(button => button.Text == text).SendClicked();
        }

        private void SaveLogin(string login)
        {
            File.WriteAllText(Path.Combine(storage, "userpass.txt"), login);
        }

        [Fact]
        public void StartOpensLoginPageWithoutSavedLoginAndDisplayPageWithIt()
        {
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
            fields[0].Text = "alice";
            Tap(login, "Submit");
            WaitFor(() => fields[0].Text == "" && fields[1].Text == "");
            fields[0].Text = "alice";
            fields[1].Text = "abcd";
            Tap(login, "Submit");
            WaitFor(() => fields[0].Text == "" && fields[1].Text == "");
            Assert.Same(login, Application.Current.MainPage);
            fields[0].Text = "alice";
            fields[1].Text = "secret1";
            Tap(login, "Submit");
            WaitForPage<App.DisplayPage>();
            Assert.Equal("alice|secret1", File.ReadAllText(Path.Combine(storage, "userpass.txt")));
            var again = new App.LoginPage();
            WaitFor(() => Entries(again)[1].Text == "secret1");
            Assert.Equal("alice", Entries(again)[0].Text);
        }
    }
}
