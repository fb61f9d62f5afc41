/*
 * Drives a small mobile app that signs a user in and shows lists fetched from a web service. On
 * startup and on resume, App checks local storage for a "userpass.txt" file and shows either
 * LoginPage or DisplayPage. LoginPage writes the user name and password to that file as
 * "user|pass". DisplayPage reads the same file, sends both values with device details in a GET
 * query, and builds its screen from the reply. The file is the only state the pages share, so the
 * "user|pass" layout must match in every reader and writer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using System.Net.Http;
using Plugin.DeviceInfo;
using PCLStorage;
using Newtonsoft.Json;

namespace PrivaTor
{
    /// <summary>
    /// Application root whose nested pages replace Application.Current.MainPage outright rather
    /// than pushing onto a navigation stack, so there is no back history between them.
    /// </summary>
    public class App : Application
    {

        public App()
        {
            // The root page of your application

            PlaceHolderPage cp = new PlaceHolderPage();
            // The placeholder is only visible until isnew's storage check finishes and swaps
            // MainPage.
            MainPage = new NavigationPage(cp);
            // Called without awaiting, so the constructor returns while the existence check is
            // still pending.
            isnew();
        }

        /// <summary>
        /// Chooses the first real page from whether the credentials file exists, not from its
        /// contents; an existing but empty file still leads to DisplayPage.
        /// </summary>
        private async void isnew()
        {
            var checkresult = await FileSystem.Current.LocalStorage.CheckExistsAsync("userpass.txt");
            // CheckExistsAsync returns an enum, and its name is compared as text; any result other
            // than NotFound counts as present.
            if (checkresult.ToString().Equals("NotFound"))
            {
                LoginPage loginpage = new LoginPage();
                Application.Current.MainPage = loginpage;
            }
            else
            {
                // Constructing DisplayPage starts its network fetch straight away.
                DisplayPage dispage = new DisplayPage();
                Application.Current.MainPage = dispage;
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        /// <summary>
        /// Re-running the check on resume builds a fresh page each time, so DisplayPage fetches the
        /// data again whenever the app returns to the foreground.
        /// </summary>
        protected override void OnResume()
        {
            // Handle when your app resumes
            isnew();
        }

        public class DisplayPage : ContentPage
        {
            /// <summary>
            /// Shape of one element in the JSON array returned by the server; property names must
            /// match the JSON keys for deserialization.
            /// </summary>
            public class WebData
            {
                /// <summary>
                /// Shown as the bold heading of each block.
                /// </summary>
                public string List { get; set; }
                /// <summary>
                /// Expected as eight characters in year-month-day order, for example "YYYYMMDD".
                /// </summary>
                public string Date { get; set; }
                /// <summary>
                /// May hold several lines separated by '|'.
                /// </summary>
                public string Comment { get; set; }
            }

            /// <summary>
            /// Reads the stored credentials, queries the server, and rebuilds Content in one of
            /// four ways depending on the reply text.
            /// </summary>
            private async Task getjson()
            {
                // OpenIfExists creates an empty file if none exists, which then falls to the
                // too-short branch at the bottom.
                IFile file = await FileSystem.Current.LocalStorage.CreateFileAsync("userpass.txt", CreationCollisionOption.OpenIfExists);
                string info = "";
                info = await file.ReadAllTextAsync();
                // Content of zero or one character is treated as missing credentials.
                if (info.Length > 1)
                {
                    // The first '|' separates the user name from the password, matching what
                    // subclicked writes.
                    string[] infoparts = info.Split('|');
                    string userid = infoparts[0];
                    string pass = tohexstr(infoparts[1]);
                    // Platform and device id are joined with '|' into the uid query value; unlike
                    // the user name and password they are not URI-escaped.
                    var hardwareid = CrossDeviceInfo.Current.Id;
                    var platform = CrossDeviceInfo.Current.Platform;
                    HttpClient hwc = new HttpClient();
                    string jsondata = "";
                    try
                    {
                        // Any failure of the request is swallowed and leaves jsondata empty, which
                        // the length test below reports as a connection problem.
                        jsondata = await hwc.GetStringAsync(String.Format("http://www.stockdesk.example/members/icapp.php?UserID={0}&Password={1}&app=icimsg&uid={2}|{3}", Uri.EscapeDataString(userid), Uri.EscapeDataString(pass), platform, hardwareid));
                    }
                    catch (Exception)
                    {
                    }
                    string response = jsondata;

                    // The server signals errors with plain-text bodies, matched exactly, before
                    // any attempt to parse JSON.
                    if (response == "Invalid User")
                    {
                        await DisplayAlert("Network Error", "Credentials Not Valid", "OK");
                        LoginPage loginpage = new LoginPage();
                        Application.Current.MainPage = loginpage;
                    }
                    else if (response == "User Expired")
                    {
                        // Replaces any earlier content with an empty layout, so an expired account
                        // sees only the background and the alert.
                        Content = new StackLayout
                        {
                            Padding = new Thickness(10, 10)
                        };
                        BackgroundImage = "stockgraph.jpg";
                        await DisplayAlert("Network Error", "Your Subscription Has Expired\nPlease Contact PrivaTor at\nsupport@stockdesk.example", "OK");
                    }
                    else if (response.Length < 20)
                    {
                        // Any reply shorter than 20 characters that is not a known message,
                        // including the empty string from a failed request, gets a title and a
                        // Refresh button.
                        Content = new StackLayout
                        {
                            Padding = new Thickness(10, 10)
                        };
                        var title = new Label
                        {
                            Text = "Hot Stocks",
                            BackgroundColor = Color.Black,
                            TextColor = Color.White,
                            FontSize = 30,
                            WidthRequest = 1000,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        };
                        var refresh = new Button
                        {
                            Text = "Refresh",
                            BorderWidth = 2,
                            BorderRadius = 2,
                            BorderColor = Color.Black,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.End,
                            BackgroundColor = Color.Silver,
                            TextColor = Color.Black
                        };
                        // Refresh runs getjson again, which rebuilds Content from scratch.
                        refresh.Clicked += refreshclicked;
                        ((StackLayout)Content).Children.Add(title);
                        ((StackLayout)Content).Children.Add(refresh);
                        BackgroundImage = "stockgraph.jpg";
                        await DisplayAlert("Network Error", "Unable To connect to Server", "OK");
                    }
                    else
                    {
                        // Every other reply is taken to be a JSON array of WebData.
                        List<WebData> lists = JsonConvert.DeserializeObject<List<WebData>>(response);
                        Content = new StackLayout
                        {
                            Padding = new Thickness(10, 10)
                        };
                        foreach (var wd in lists)
                        {
                            // Rearranges the date into day/month/year form; "12345678" becomes
                            // "78/56/1234".
                            String datetime = wd.Date.Substring(6, 2) + "/" + wd.Date.Substring(4, 2) + "/" + wd.Date.Substring(0, 4);
                            String comment = wd.Comment.Replace("|", "\n");
                            // Empty or single-character comments get placeholder text.
                            if (comment.Length < 2)
                                comment = "No Comments Today";
                            // Each entry adds three labels in order: heading, date, and a comment
                            // block fixed at 150 units high.
                            var list = new Label
                            {
                                Text = wd.List,
                                BackgroundColor = Color.Black,
                                TextColor = Color.White,
                                FontSize = 30,
                                WidthRequest = 1000,
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalOptions = LayoutOptions.Start,
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            };

                            var date = new Label
                            {
                                Text = datetime,
                                BackgroundColor = Color.White,
                                TextColor = Color.Black,
                                FontSize = 20,
                                WidthRequest = 1000,
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalOptions = LayoutOptions.Start,
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            };
                            var comments = new Label
                            {
                                Text = comment,
                                BackgroundColor = Color.White,
                                TextColor = Color.Black,
                                FontSize = 16,
                                WidthRequest = 1000,
                                HeightRequest = 150,
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalOptions = LayoutOptions.Start,
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            };

                            ((StackLayout)Content).Children.Add(list);
                            ((StackLayout)Content).Children.Add(date);
                            ((StackLayout)Content).Children.Add(comments);

                        }
                        // The Settings button appears only after a successful list load.
                        var settings = new Button
                        {
                            Text = "Settings",
                            BorderWidth = 2,
                            BorderRadius = 2,
                            BorderColor = Color.Black,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.End,
                            BackgroundColor = Color.Silver,
                            TextColor = Color.Black
                        };
                        // Settings opens LoginPage, whose fields are prefilled from the stored
                        // file.
                        settings.Clicked += setclicked;
                        ((StackLayout)Content).Children.Add(settings);
                        BackgroundImage = "stockgraph.jpg";
                    }


                }
                else
                {
                    // Reached when the credentials file is empty or has only one character.
                    await DisplayAlert("Network Error", "Credentials Not Valid", "OK");
                    LoginPage loginpage = new LoginPage();
                    Application.Current.MainPage = loginpage;
                }
            }

            /// <summary>
            /// Applied to the password before it is sent; it currently returns its input as is.
            /// </summary>
            public string tohexstr(string instr)
            {
                return instr;
            }

            private void refreshclicked(object sender, EventArgs args)
            {
                getjson();
            }

            private void setclicked(object sender, EventArgs args)
            {
                LoginPage loginpage = new LoginPage();
                Application.Current.MainPage = loginpage;
            }
            /// <summary>
            /// The fetch starts during construction, so the page is empty until the reply is
            /// handled.
            /// </summary>
            public DisplayPage()
            {
                getjson();
            }
        }

        /// <summary>
        /// Blank page with only the background image, used as the initial MainPage while App
        /// decides where to go.
        /// </summary>
        public class PlaceHolderPage : ContentPage
        {
            public PlaceHolderPage()
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10, 10)
                };
                BackgroundImage = "stockgraph.jpg";
            }
        }

        /// <summary>
        /// Collects a user name and password and saves them as "user|pass" in local storage.
        /// </summary>
        public class LoginPage : ContentPage
        {
            /// <summary>
            /// Kept as members so readlogin and subclicked can read and set their text after
            /// construction.
            /// </summary>
            private Entry userfield { get; set; }
            private Entry passfield { get; set; }
            public LoginPage()
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10, 10)
                };
                userfield = new Entry
                {
                    Placeholder = "IC UserName",
                    BackgroundColor = Color.White
                };
                passfield = new Entry
                {
                    Placeholder = "IC Password",
                    BackgroundColor = Color.White
                };
                var TitleLbl = new Label
                {
                    Text = "User Credentials",
                    BackgroundColor = Color.Black,
                    TextColor = Color.White,
                    FontSize = 30,
                    WidthRequest = 1000,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                var submit = new Button
                {
                    Text = "Submit",
                    BorderWidth = 2,
                    BorderRadius = 2,
                    BorderColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.Silver,
                    TextColor = Color.Black
                };
                var TextLbl = new Label
                {
                    Text = "Use your Tigers or IC Data User & Pass\r\nFile->Catchup Data - Download Setup Tab",
                    BackgroundColor = Color.White,
                    TextColor = Color.Black,
                    FontSize = 16,
                    WidthRequest = 1000,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                var BlankLbl1 = new Label
                {
                    Text = " ",
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.Black,
                    FontSize = 16,
                    WidthRequest = 1000,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                var BlankLbl2 = new Label
                {
                    Text = " ",
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.Black,
                    FontSize = 16,
                    WidthRequest = 1000,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The order of the Add calls sets the top-to-bottom layout: title, spacer, the two
                // fields, submit, spacer, help text.
                submit.Clicked += subclicked;
                ((StackLayout)Content).Children.Add(TitleLbl);
                ((StackLayout)Content).Children.Add(BlankLbl1);
                ((StackLayout)Content).Children.Add(userfield);
                ((StackLayout)Content).Children.Add(passfield);
                ((StackLayout)Content).Children.Add(submit);
                ((StackLayout)Content).Children.Add(BlankLbl2);
                ((StackLayout)Content).Children.Add(TextLbl);
                Title = "User Details";
                BackgroundImage = "stockgraph.jpg";
                // Prefill runs asynchronously after the page is built, so stored values appear
                // shortly after it is shown.
                readlogin();
            }

            /// <summary>
            /// Fills both fields from the stored file when it exists and has more than one
            /// character.
            /// </summary>
            private async void readlogin()
            {
                IFolder rootFolder = FileSystem.Current.LocalStorage;
                var checkresult = await rootFolder.CheckExistsAsync("userpass.txt");

                if (!checkresult.ToString().Equals("NotFound"))
                {
                    IFile file = await rootFolder.CreateFileAsync("userpass.txt", CreationCollisionOption.OpenIfExists);
                    string info = "";
                    info = await file.ReadAllTextAsync();
                    if (info.Length > 1)
                    {
                        // Same split rule as getjson: the part before the first '|' is the user
                        // name and the part after it is the password.
                        string[] infoparts = info.Split('|');
                        userfield.Text = infoparts[0];
                        passfield.Text = infoparts[1];
                    }
                }
            }

            private async void subclicked(object sender, EventArgs args)
            {
                // The file is replaced, and so emptied, before the input is checked, so a rejected
                // submit leaves an empty file behind, which getjson reports as invalid
                // credentials.
                IFile file = await FileSystem.Current.LocalStorage.CreateFileAsync("userpass.txt", CreationCollisionOption.ReplaceExisting);
                String username = userfield.Text;
                String pass = passfield.Text;
                // Both values must be non-null and at least five characters long; for example
                // "user1" passes, while "abcd" fails.
                if (username != null && pass != null && username.Length > 4 && pass.Length > 4)
                {
                    // The '|' separator is what readlogin and getjson split on.
                    String info = userfield.Text + "|" + passfield.Text;
                    await file.WriteAllTextAsync(info);
                    // A new DisplayPage fetches with the just-saved credentials as soon as it is
                    // built.
                    DisplayPage dispage = new DisplayPage();
                    Application.Current.MainPage = dispage;
                }
                else
                {
                    // On rejection both fields are cleared, and the page stays open.
                    userfield.Text = "";
                    passfield.Text = "";
                }
            }


        }
    }

}
