/*
 * Device-side helpers for the gateway. They call native coredll functions to launch files, set the
 * clock, move or restyle windows and change the power state, and they use HttpWebRequest for text
 * and binary PUT and GET transfers. SaveError appends failures to errors.txt next to the
 * executable. SynchroniseClock chains these helpers: it fetches a page with GETWebPage, parses a
 * timestamp from it, converts it to UTC and passes it to SetSystemTime, then ends the application.
 * The power methods read the POWER_ instance fields, so changing those fields changes the state
 * they request.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Net;
using System.IO;

namespace SMSGateway
{

    /// <summary>
    /// Sequential layout makes the fields map one-to-one onto the native structure, and because
    /// this is a class, passing it by value to ShellExecuteEx marshals a pointer to those fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    class SHELLEXECUTEEX
    {
        public uint cbSize;  // DWORD
        public uint fMask;  // ULONG
        public IntPtr hwnd;  // HWND
        public IntPtr lpVerb;  // LPCTSTR
        public IntPtr lpFile;  // LPCTSTR
        public IntPtr lpParameters;  // LPCTSTR
        public IntPtr lpDirectory;  // LPCTSTR
        public int nShow;  // int
        public IntPtr hInstApp;  // HINSTANCE
        public IntPtr lpIDList;  // LPVOID
        public IntPtr lpClass;  // LPCTSTR
        public IntPtr hkeyClass;  // HKEY
        public uint dwHotKey;  // DWORD
        public IntPtr hIcon;  // HANDLE
        public IntPtr hProcess;  // HANDLE
    };

    public class Utils
    {

        /// <summary>
        /// Index and style values for GetWindowLong and SetWindowLong; a style read with GWL_STYLE
        /// can be masked with WS_CAPTION or WS_BORDER before it is written back.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;
        public const int GWL_USERDATA = -21;
        public const int GWL_ID = (-12);
        public const int WS_BORDER = 0x00800000;    // Window has a thin-line border
        public const int WS_CAPTION = 0x00C00000;    // Window has a title bar（includes the WS_BORDER style）
       

        public struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        
            public void FromDateTime(DateTime time)
            {
                wYear = (ushort)time.Year;
                wMonth = (ushort)time.Month;
                // The cast maps DayOfWeek to 0 for Sunday through 6 for Saturday.
                wDayOfWeek = (ushort)time.DayOfWeek;
                wDay = (ushort)time.Day;
                wHour = (ushort)time.Hour;
                wMinute = (ushort)time.Minute;
                wSecond = (ushort)time.Second; 
                wMilliseconds = (ushort)time.Millisecond;
            }

            public DateTime ToDateTime ()
            {
                // wDayOfWeek is ignored here, and out-of-range fields make the DateTime
                // constructor throw.
                return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds);
            }
            public static DateTime ToDateTime(SYSTEMTIME time)
            { 
                return time.ToDateTime();
            }
        }
                                             
        /// <summary>
        /// SetSystemTime takes UTC, which is why SynchroniseClock converts local time first.
        /// </summary>
        [DllImport("coredll")]
        private static extern bool SetSystemTime(ref SYSTEMTIME time);

        [DllImport("coredll")]
        private static extern int ShellExecuteEx(SHELLEXECUTEEX ex);

        [DllImport("coredll")]
        private static extern IntPtr LocalAlloc(int flags, int size);

        [DllImport("coredll")]
        private static extern void LocalFree(IntPtr ptr);

        [DllImport("coredll")]
        public static extern IntPtr GetCapture();
      
        [DllImport("coredll")]
        public static extern IntPtr MoveWindow(IntPtr hWnd, int X, int Y, int Width, int Height, bool Repaint);

        [DllImport("coredll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nItem);

        [DllImport("coredll")]
        public static extern void SetWindowLong(IntPtr hWnd, int nItem, int nValue);


        [DllImport("coredll", SetLastError = true)]
        private static extern int SetSystemPowerState(string psState, int StateFlags,int Options);
      
        public void ShellExecute(string filename)
        {
            // The buffer holds two bytes per UTF-16 character plus a two-byte terminator. For
            // "a.exe" it is 5*2+2 = 12 bytes, and only 10 are copied, so the last two stay zero
            // from the zero-initialised allocation.
            int fstrlen = (filename.Length * 2) + /*sizeof(wchar)*/ 2;
            IntPtr pfile = LocalAlloc(/*LMEM_ZEROINIT*/0x0040, fstrlen);
            System.Runtime.InteropServices.Marshal.Copy(Encoding.Unicode.GetBytes(filename),
                0, pfile, fstrlen - 2);
            SHELLEXECUTEEX ex = new SHELLEXECUTEEX();
            // 60 bytes is the fifteen four-byte fields of SHELLEXECUTEEX on a device with 4-byte
            // pointers.
            ex.cbSize = /*sizeof(SHELLEXECUTEINFO)*/ 60;
            ex.dwHotKey = 0;
            ex.fMask = 0;	// ignored
            ex.hIcon = IntPtr.Zero;	// ignored
            ex.hInstApp = IntPtr.Zero;	// ignored
            ex.hProcess = IntPtr.Zero;	// ignored
            ex.lpClass = IntPtr.Zero;	// ignored
            ex.lpDirectory = IntPtr.Zero;	// ignored
            ex.lpIDList = IntPtr.Zero;	// ignored
            ex.lpParameters = IntPtr.Zero;	// ignored
            ex.lpVerb = IntPtr.Zero;	// Not used here because RUNPROCESS is handled
            // differently by ShellExecuteEx
            ex.nShow = 1;// = SW_SHOWNORMAL;
            ex.lpFile = pfile;

            ShellExecuteEx(ex);

            // The buffer is released as soon as ShellExecuteEx returns, and its result is not
            // inspected.
            LocalFree(pfile);
        }

        /// <summary>
        /// Appends the message and then the stack trace to errors.txt, creating the file if needed.
        /// Every exception is swallowed, so it can be called from catch blocks without throwing
        /// again.
        /// </summary>
        public void SaveError(string Message, string StackTrace)
        {
            try
            {
                string filename =  Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "errors.txt");
                using (TextWriter writer = new StreamWriter(filename,true))
                {
                    writer.WriteLine(Message);
                    writer.WriteLine(StackTrace);
                    writer.Close();
                }
            }
            catch { }

        }

        /// <summary>
        /// Passes a null state name so the flags alone select the state. Returns the native result,
        /// or 0 when the call throws.
        /// </summary>
        public int ForcePower()
        {
            try
            {
                return SetSystemPowerState(null, POWER_STATE_ON, POWER_FORCE);
            }
            catch
            {
                return 0;
            }

        }


        public int ForcePowerOff()
        {
            try
            {
                return SetSystemPowerState(null, POWER_STATE_OFF, POWER_FORCE);
            }
            catch 
            {
                return 0;
            }
        
        }

        public void SoftReset()
        {
            try
            {
                SetSystemPowerState(null, POWER_STATE_RESET, POWER_FORCE);
            }
            catch { }

        }

     
     

        /// <summary>
        /// Flag values for SetSystemPowerState, each combined with POWER_FORCE by the methods
        /// above.
        /// </summary>
        public int POWER_NAME = 0x00000001;
        public int POWER_STATE_ON = 0x00010000;
        public int POWER_STATE_OFF = 0x00020000;
        public int POWER_STATE_SUSPEND = 0x00200000;
        public int POWER_FORCE = 0x00001000;
        public int POWER_STATE_RESET = 0x00800000;


        public bool DeleteFile(string filename)
        {
            try
            {
                // Returns true both after a delete and when the file was already absent, and false
                // only when an exception occurs.
                if (System.IO.File.Exists(filename)) System.IO.File.Delete(filename);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the file as text, one line at a time. WriteLine rewrites each line ending and adds
        /// a final newline, so the bytes uploaded can differ from the file on disk. Returns "" on
        /// success and an exception message otherwise.
        /// </summary>
        public string PUTFile(string localFile, string uploadUrl)
        {
            try
            {

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uploadUrl);
                httpRequest.Method = "PUT";
                httpRequest.AllowWriteStreamBuffering = true;


                Stream httpWriteStream = httpRequest.GetRequestStream();
                StreamWriter streamWriter = new StreamWriter(httpWriteStream);

                StreamReader reader = new StreamReader(localFile);
                try
                {
                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        streamWriter.WriteLine(line);
                        line = reader.ReadLine();
                    }
                }
                finally
                {
                    reader.Close();
                    // Closing the writer also closes the request stream, which has to finish
                    // before GetResponse sends the request.
                    streamWriter.Close();
                }

                // The response is only fetched to complete the request. An error status surfaces
                // as an exception whose message is returned.
                httpRequest.GetResponse().Close();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "";
        }

        /// <summary>
        /// Byte-for-byte version of PUTFile, with the same "" or error-message result.
        /// </summary>
        public string PUTFileBinary(string localFile, string uploadUrl)
        {
            try
            {

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uploadUrl);
                httpRequest.Method = "PUT";
                httpRequest.AllowWriteStreamBuffering = true;


                Stream httpWriteStream = httpRequest.GetRequestStream();


                FileStream filestream  = new FileStream(localFile, FileMode.Open);
                try
                {
                    // Transmit the file in blocks.
                    byte[] RawBuffer = new byte[4096];
                    // Copies until Read returns 0. A 10000-byte file goes out as 4096, 4096 and
                    // 1808 bytes.
                    int Bytes_Read = filestream.Read(RawBuffer, 0, RawBuffer.Length);
                    while (Bytes_Read > 0)
                    {
                        httpWriteStream.Write(RawBuffer, 0, Bytes_Read);
                        // Fill the buffer again.
                        Bytes_Read = filestream.Read(RawBuffer, 0, RawBuffer.Length);
                    }
                }
                finally
                {
                    filestream.Close();
                    httpWriteStream.Close();
                }
                httpRequest.GetResponse().Close();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "";
        }

        /// <summary>
        /// Has no catch, so network and file errors reach the caller. The local file is
        /// overwritten, and its line endings are rewritten by WriteLine.
        /// </summary>
        public void GETFile(string localFile, string downloadUrl)
        {
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(downloadUrl);
            httpRequest.Method = "GET";

            HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
            Stream httpReadStream = httpResponse.GetResponseStream();
            StreamReader streamReader = new StreamReader(httpReadStream);
            StreamWriter streamWriter = new StreamWriter(localFile);
            try
            {
                string line = streamReader.ReadLine();
                while (line != null)
                {
                    streamWriter.WriteLine(line);
                    line = streamReader.ReadLine();
                }
            }
            finally
            {
                streamReader.Close();
                streamWriter.Close();
            }
        }

        /// <summary>
        /// FileMode.Create replaces any existing file, and the response bytes are stored unchanged.
        /// </summary>
        public void GETFileBinary(string localFile, string downloadUrl)
        {
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(downloadUrl);
            httpRequest.Method = "GET";

            HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
            Stream httpReadStream = httpResponse.GetResponseStream();
            FileStream  filestream = new FileStream(localFile, FileMode.Create);
            try
            {
                // Transmit the file in blocks.
                byte[] RawBuffer = new byte[4096];
                int Bytes_Read = httpReadStream.Read(RawBuffer, 0, RawBuffer.Length);

                while (Bytes_Read > 0)
                {
                    filestream.Write(RawBuffer, 0, Bytes_Read);
                    // Fill the buffer again.
                    Bytes_Read = httpReadStream.Read(RawBuffer, 0, RawBuffer.Length);
                }
            }
            finally
            {
                httpReadStream.Close();
                filestream.Close();
            }
           
        }

        /// <summary>
        /// Never throws; on failure the exception message is appended to whatever text was read
        /// before.
        /// </summary>
        public string GETWebPage(string url)
        {
            StringBuilder sbHTML = new StringBuilder();
            try
            {
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.Method = "GET";

                HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                Stream httpReadStream = httpResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(httpReadStream);

                string line = streamReader.ReadLine();
                while (line != null)
                {
                    sbHTML.Append(line);
                    line = streamReader.ReadLine();
                    // Separators go only between lines, so "a\nb\n" becomes "a\r\nb" with no
                    // trailing newline.
                    if (line != null) sbHTML.Append("\r\n");
                }

                streamReader.Close();

            }
            catch (Exception ex)
            {
                sbHTML.Append(ex.Message);
            }


            return sbHTML.ToString();
        }

        public string SynchroniseClock()
        {
            try
            {
                TimeZone timeZone = TimeZone.CurrentTimeZone;

                // Each line becomes one item. When the fetch fails, the single error message
                // yields one item, so the check below returns "HIBA!".
                string st = GETWebPage("http://timeserver.example/GetDateTime.asp").Replace("\r\n", "|");
                string[] items = st.Split('|');
              
                if (items.Length >= 4)
                {
                    // The fourth line is expected to hold a date part split by '.' and a time part
                    // split by ':', separated by a space. A different shape throws, and the catch
                    // below handles it.
                    string[] dateAndTime = items[3].Split(' ');
                    string[] datestring = dateAndTime[0].Split('.');
                    string[] timestring = dateAndTime[1].Split(':');
                    // Single-digit parts are padded to two digits so the exact pattern matches;
                    // month 3 becomes "03" and minute 4 becomes "04".
                    for (int i = 0; i <= 2; i++)
                    {
                        if (datestring[i].Length == 1) datestring[i] = "0" + datestring[i];
                    }
                    for (int i = 0; i <= 2; i++)
                    {
                        if (timestring[i].Length == 1) timestring[i] = "0" + timestring[i];
                    }

                    string s = datestring[0] + "." + datestring[1] + "." + datestring[2] + " " + timestring[0] + ":" + timestring[1] + ":" + timestring[2];
                    if (s != string.Empty)
                    {
                        DateTime t = DateTime.ParseExact(s, "yyyy.MM.dd HH:mm:ss", null);
                        // The server time is treated as local and converted to UTC for
                        // SetSystemTime.
                        DateTime res = timeZone.ToUniversalTime(t);
                        SYSTEMTIME syst = new SYSTEMTIME();
                        syst.FromDateTime(res);
                        SetSystemTime(ref syst);

                        Application.DoEvents();

                        MessageBox.Show("Az időszinkronizálás sikeresen befejeződött. Indítsd újra a programot!", "OK",
                                                     MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                        // Exit only posts the shutdown, so execution continues and still returns
                        // the parsed line.
                        Application.Exit();

                    }
                    return items[3];
                }
                else
                {
                    return "HIBA!";
                }
            }
            catch (Exception ex)
            {
                // Parse or index failures are logged, and their message is returned in place of
                // the timestamp.
                SaveError(ex.Message, ex.StackTrace);
                return ex.Message;
            }
        }
    }
}
