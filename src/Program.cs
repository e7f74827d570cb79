using System;

using System.Windows.Forms;

namespace SMSGateway
{
    static class Program
    {
        /// <summary>
        /// Az alkalmazás fő belépési pontja.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // This blocks until MainForm closes, then the process ends.
            Application.Run(new MainForm());
        }
    }
}
