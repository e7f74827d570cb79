// Stand-in for the web pages of gateway.example and timeserver.example: answers whatismyip.asp with
// the caller's address and GetDateTime.asp with this machine's time, on port 80.
using System;
using System.Globalization;
using System.Net;
using System.Text;

class WebServer
{
    static void Main()
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://gateway.example/");
        listener.Prefixes.Add("http://timeserver.example/");
        listener.Start();
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string answer = "Not found";
            switch (context.Request.Url.AbsolutePath.ToLowerInvariant())
            {
                case "/whatismyip.asp":
                    answer = context.Request.RemoteEndPoint.Address.ToString();
                    break;
                case "/getdatetime.asp":
                    // Lines of UTC time, time zone, UTC offset and local time, each time as yyyy.M.d H:m:s.
                    DateTime now = DateTime.Now;
                    answer = string.Join("\r\n", now.ToUniversalTime().ToString("yyyy.M.d H:m:s", CultureInfo.InvariantCulture),
                        TimeZoneInfo.Local.Id, TimeZoneInfo.Local.GetUtcOffset(now).ToString(),
                        now.ToString("yyyy.M.d H:m:s", CultureInfo.InvariantCulture));
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
