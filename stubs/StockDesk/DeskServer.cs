// Stand-in for the stock desk's member server (members/icapp.php), which can't be had here:
// a small working replacement that reads its members from members.txt and its lists from
// lists.json in its folder. Every member's subscription is unpaid but those a test marks paid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace StockDesk
{
    public class DeskServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> paid = new HashSet<string>();
        private readonly string folder;

        public DeskServer(string folder, int port)
        {
            this.folder = folder;
            listener.Prefixes.Add("http://+:" + port + "/");
        }

        public static void Main(string[] args)
        {
            var server = new DeskServer(AppContext.BaseDirectory, args.Length > 0 ? int.Parse(args[0]) : 8085);
            server.Serve().Wait();
        }

        // Only tests call this: no argument, file, setting or date pays a subscription.
        public void MarkPaid(string user)
        {
            paid.Add(user);
        }

        public async Task Serve()
        {
            listener.Start();
            while (true)
            {
                var context = await listener.GetContextAsync();
                string user = context.Request.QueryString["UserID"];
                string answer = Answer(user, context.Request.QueryString["Password"]);
                Console.WriteLine(user + ": " + answer);
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer));
                context.Response.Close();
            }
        }

        public void Stop()
        {
            listener.Close();
        }

        private string Answer(string user, string pass)
        {
            if (!File.ReadLines(Path.Combine(folder, "members.txt")).Contains(user + "|" + pass))
            {
                return "Invalid User";
            }
            if (!paid.Contains(user))
            {
                return "User Expired";
            }
            string lists = Path.Combine(folder, "lists.json");
            return JsonConvert.SerializeObject(File.Exists(lists)
                ? JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(File.ReadAllText(lists))
                : new List<Dictionary<string, string>>());
        }
    }
}
