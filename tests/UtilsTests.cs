using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Mono.Unix.Native;
using NUnit.Framework;
using SMSGateway;

namespace SMSGateway.Tests
{
    /// <summary>
    /// Utils' public calls: the clock sync against the web stand-in, file transfers to and from a
    /// small web server of the test's own, and the device calls that the coredll stand-in reports.
    /// </summary>
    [TestFixture]
    public class UtilsTests
    {
        private const string server = "http://127.0.0.1:8123";
        private Utils utils = new Utils();
        /// <summary>
        /// Shared by the listener thread and the test; paths are matched exactly, case included, so
        /// "/GetDateTime.asp" must be spelt as the request spells it.
        /// </summary>
        private Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private HttpListener listener;

        /// <summary>What the coredll stand-in reports on standard error while the action runs.</summary>
        public static string DeviceReport(Action action)
        {
            string file = Path.GetTempFileName();
            // Keeps a duplicate of the real standard error so that it can be restored afterwards.
            int saved = Syscall.dup(2);
            // GetTempFileName has already created the file, so opening it without O_CREAT is
            // enough.
            int fd = Syscall.open(file, OpenFlags.O_WRONLY);
            // The swap is made at descriptor level, so it catches anything written to descriptor 2
            // and not just what goes through Console.Error.
            Syscall.dup2(fd, 2);
            try
            {
                action();
            }
            finally
            {
                Syscall.dup2(saved, 2);
                Syscall.close(fd);
                Syscall.close(saved);
            }
            // The file is read only after standard error has been restored, so it holds the whole
            // report.
            return File.ReadAllText(file);
        }

        /// <summary>Runs the action, closing the message box it shows; returns the box's caption.</summary>
        public static string CloseMessageBox(Action action)
        {
            string caption = null;
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
            // A WinForms timer ticks only while a message loop runs; the modal loop of a shown
            // message box provides one, so the box is closed after roughly 200 ms.
            closer.Interval = 200;
            closer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                    if (!(open is MainForm)) { caption = open.Text; open.Close(); break; }
            };
            closer.Start();
            try
            {
                action();
            }
            finally
            {
                closer.Dispose();
            }
            return caption;
        }

        [SetUp]
        public void StartFileServer()
        {
            // Also answers for timeserver.example when it is used as the web proxy.
            listener = new HttpListener();
            listener.Prefixes.Add(server + "/");
            listener.Prefixes.Add("http://timeserver.example:8123/");
            listener.Start();
            new Thread(() =>
            {
                // GetContext throws once StopFileServer closes the listener, and the empty catch
                // then ends this thread.
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        string path = context.Request.Url.AbsolutePath;
                        if (context.Request.HttpMethod == "PUT")
                        {
                            MemoryStream body = new MemoryStream();
                            context.Request.InputStream.CopyTo(body);
                            files[path] = body.ToArray();
                        }
                        else
                            context.Response.OutputStream.Write(files[path], 0, files[path].Length);
                        context.Response.Close();
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();
        }

        [TearDown]
        public void StopFileServer()
        {
            listener.Close();
            WebRequest.DefaultWebProxy = null;
        }

        [Test]
        public void FilesTravelToAndFromAWebServer()
        {
            string local = Path.GetTempFileName(), copy = Path.GetTempFileName();
            byte[] binary = new byte[10000];
            // Casting i * 7 to a byte keeps the low 8 bits, so every byte value occurs; for
            // example, i = 37 gives 259, which is stored as 3.
            for (int i = 0; i < binary.Length; i++) binary[i] = (byte)(i * 7);
            File.WriteAllBytes(local, binary);

            // An empty string means the upload succeeded.
            Assert.AreEqual("", utils.PUTFileBinary(local, server + "/data.bin"));
            utils.GETFileBinary(copy, server + "/data.bin");
            CollectionAssert.AreEqual(binary, File.ReadAllBytes(copy));

            File.WriteAllText(local, "first line\nsecond line\n");
            Assert.AreEqual("", utils.PUTFile(local, server + "/text.txt"));
            utils.GETFile(copy, server + "/text.txt");
            Assert.AreEqual("first line\nsecond line\n", File.ReadAllText(copy));
            // GETWebPage returns the lines joined by \r\n, with no final line break.
            Assert.AreEqual("first line\r\nsecond line", utils.GETWebPage(server + "/text.txt"));

            Assert.IsTrue(utils.DeleteFile(copy));
            Assert.IsFalse(File.Exists(copy));
            // The copy has been deleted, so copy + "/missing.txt" cannot be read, and the returned
            // message must name the file.
            StringAssert.Contains("missing.txt", utils.PUTFile(copy + "/missing.txt", server + "/missing.txt"));
        }

        [Test]
        public void ClockSyncSetsTheTimeServersTime()
        {
            string result = null, caption = null;
            // The box is closed inside the capture, so one run yields both the standard error
            // report and the box's caption.
            string report = DeviceReport(() => caption = CloseMessageBox(() => result = utils.SynchroniseClock()));

            DateTime local = DateTime.ParseExact(result, "yyyy.M.d H:m:s", CultureInfo.InvariantCulture);
            // The result is a local time in the yyyy.M.d H:m:s form and must lie within 10 seconds
            // of this machine's clock.
            Assert.Less(Math.Abs((DateTime.Now - local).TotalSeconds), 10);
            // The system time is set in UTC, so the expected line converts the local result back.
            StringAssert.Contains("coredll: SetSystemTime " + local.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + " UTC", report);
            Assert.AreEqual("OK", caption);
        }

        [Test]
        public void ClockSyncRefusesAnAnswerWithoutFourFields()
        {
            // The answer "1|2" is one line rather than the four fields a time answer carries.
            files["/GetDateTime.asp"] = new byte[] { (byte)'1', (byte)'|', (byte)'2' };
            // Sending requests through the test's own server makes the clock sync receive this
            // answer and return its refusal string.
            WebRequest.DefaultWebProxy = new WebProxy(server);

            Assert.AreEqual("HIBA!", utils.SynchroniseClock());
        }

        [Test]
        public void DeviceCallsReachTheDevice()
        {
            string report = DeviceReport(() =>
            {
                utils.ShellExecute("\\Windows\\pword.exe");
                Assert.AreEqual(0, utils.ForcePower());
                Assert.AreEqual(0, utils.ForcePowerOff());
                utils.SoftReset();
            });

            StringAssert.Contains("coredll: ShellExecuteEx \\Windows\\pword.exe\n", report);
            // The three power-state lines must appear in the order of the calls: ForcePower,
            // ForcePowerOff, SoftReset.
            StringAssert.Contains("coredll: SetSystemPowerState (null) flags 0x10000 options 0x1000\n" +
                "coredll: SetSystemPowerState (null) flags 0x20000 options 0x1000\n" +
                "coredll: SetSystemPowerState (null) flags 0x800000 options 0x1000\n", report);
        }

        [Test]
        public void SaveErrorAppendsToErrorsTxtBesideTheProgram()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(Utils).Assembly.Location), "errors.txt");
            // Deleting the file first means it holds only this call's lines.
            File.Delete(file);

            utils.SaveError("Disk full", "at Somewhere()");

            // The message and the stack text are written as two separate lines.
            Assert.AreEqual(new[] { "Disk full", "at Somewhere()" }, File.ReadAllLines(file));
            File.Delete(file);
        }
    }
}
