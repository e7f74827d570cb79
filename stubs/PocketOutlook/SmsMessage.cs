// Stand-in for Windows Mobile's SMS API (Microsoft.WindowsMobile.PocketOutlook): there is no phone
// here, so Send writes the message on standard output instead of handing it to the radio.
using System;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class SmsMessage
    {
        private string to;
        private string body;

        public SmsMessage(string to, string body)
        {
            this.to = to;
            this.body = body;
        }

        public void Send()
        {
            if (string.IsNullOrEmpty(to)) throw new InvalidOperationException("No recipient for the SMS.");
            Console.WriteLine("SMS to " + to + ": " + body);
        }
    }
}
