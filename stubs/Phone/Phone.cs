// Stand-in for the phone and its Xamarin.Forms platform, which no registry here serves: it
// creates App, sends it start, runs the app's code on one UI thread, draws the page as text
// whenever that thread is idle and the page has changed, and takes the user's commands from
// standard input: type N TEXT, tap TEXT, sleep, resume, quit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace Phone
{
    public class UiThread : SynchronizationContext
    {
        public BlockingCollection<Action> Work { get; } = new BlockingCollection<Action>();

        public override void Post(SendOrPostCallback callback, object state)
        {
            Work.Add(() => callback(state));
        }
    }

    public static class Program
    {
        private static readonly UiThread ui = new UiThread();

        public static void Main()
        {
            SynchronizationContext.SetSynchronizationContext(ui);
            Application app = new PrivaTor.App();
            app.SendStart();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line != "quit")
                {
                    string command = line;
                    ui.Post(_ => Run(app, command), null);
                }
                ui.Post(_ => Environment.Exit(0), null);
            }) { IsBackground = true }.Start();
            string drawn = "";
            while (true)
            {
                if (!ui.Work.TryTake(out Action work))
                {
                    string page = Draw();
                    if (page != drawn)
                    {
                        Console.Write(drawn = page);
                    }
                    work = ui.Work.Take();
                }
                work();
            }
        }

        private static Page Shown()
        {
            Page page = Application.Current.MainPage;
            return page is NavigationPage navigation ? navigation.RootPage : page;
        }

        private static IList<View> Views()
        {
            return Shown() is ContentPage content && content.Content is StackLayout layout ? layout.Children : new List<View>();
        }

        private static string Draw()
        {
            Page page = Shown();
            string text = "== " + page.GetType().Name + ": " + page.Title + "\n";
            int entries = 0;
            foreach (View view in Views())
            {
                text += view is Label label ? label.Text + "\n"
                    : view is Entry entry ? "[" + ++entries + "] " + entry.Placeholder + ": " + entry.Text + "\n"
                    : view is Button button ? "<" + button.Text + ">\n" : "";
            }
            return text;
        }

        private static void Run(Application app, string command)
        {
            string[] words = command.Split(' ', 3);
            var entries = Views().OfType<Entry>().ToList();
            var button = Views().OfType<Button>().FirstOrDefault(b => "tap " + b.Text == command);
            if (words[0] == "type" && words.Length == 3 && int.TryParse(words[1], out int n) && n >= 1 && n <= entries.Count)
            {
                entries[n - 1].Text = words[2];
            }
            else if (button != null)
            {
                button.SendClicked();
            }
            else if (command == "sleep")
            {
                app.SendSleep();
            }
            else if (command == "resume")
            {
                app.SendResume();
            }
            else
            {
                Console.WriteLine("? " + command + ": no such command, entry or button here");
            }
        }
    }
}
