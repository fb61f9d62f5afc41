// Stand-in for Xamarin.Forms, the phone's UI framework, which no registry here serves.
// Nothing draws: the pages and views only hold their values. Beyond the members PrivaTor
// calls there are the host's calls (SendStart/SendSleep/SendResume, SendClicked), and
// DisplayAlert writes the alert to the console.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>
    /// Color is a plain enum of four names here, unlike Xamarin.Forms, where Color is a struct
    /// built from channel values.
    /// </summary>
    public enum Color { Transparent, Black, White, Silver }

    public enum FontAttributes { None, Bold }

    public enum TextAlignment { Start, Center }

    public enum LayoutOptions { Start, End, CenterAndExpand }

    public struct Thickness
    {
        public Thickness(double horizontal, double vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }

        public double Horizontal { get; }
        public double Vertical { get; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }
        public Page MainPage { get; set; }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        public void SendStart()
        {
            OnStart();
        }

        public void SendSleep()
        {
            OnSleep();
        }

        public void SendResume()
        {
            OnResume();
        }
    }

    public class Page
    {
        public string Title { get; set; }
        public string BackgroundImage { get; set; }

        /// <summary>
        /// Prints the alert as "title: message [cancel]" and completes at once, unlike
        /// Xamarin.Forms, which shows a dialog and completes only when the user dismisses it.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            Console.WriteLine(title + ": " + message + " [" + cancel + "]");
            return Task.CompletedTask;
        }
    }

    public class NavigationPage : Page
    {
        public NavigationPage(Page root)
        {
            RootPage = root;
        }

        public Page RootPage { get; }
    }

    public class ContentPage : Page
    {
        public View Content { get; set; }
    }

    public class View
    {
        public Color BackgroundColor { get; set; }
        public LayoutOptions HorizontalOptions { get; set; }
        public LayoutOptions VerticalOptions { get; set; }
        public double WidthRequest { get; set; }
        public double HeightRequest { get; set; }
    }

    public class StackLayout : View
    {
        public Thickness Padding { get; set; }
        public IList<View> Children { get; } = new List<View>();
    }

    public class Label : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
    }

    public class Entry : View
    {
        public string Placeholder { get; set; }
        public string Text { get; set; }
    }

    public class Button : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public int BorderRadius { get; set; }

        public event EventHandler Clicked;

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
