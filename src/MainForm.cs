/*
 * Polls a SQL Server table for pending SMS jobs, sends each one through Pocket Outlook, and logs
 * progress in four list views on a Windows Mobile form. The constructor picks a connection string
 * from the device's external IP as reported by a web page. It also restores a delivered-message
 * counter from stat.txt, powers the backlight, loads an alert sound and starts the gateway. Each
 * timer1 tick calls RefreshList to fill listView1 and set Count, then ProcessJobs to send rows 0
 * to Count-1 and mark each successful one, then saves the counter. The static GatewayEnabled flag,
 * Count and the single SqlServer connection are shared by all these steps, and timer2 soft-resets
 * the device once a day.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;

using Microsoft.WindowsMobile.PocketOutlook;

namespace SMSGateway
{
	/// <summary>
	/// Main window of the SMS gateway.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblIP;
		private System.Windows.Forms.Label lblSQL;
		private System.Windows.Forms.Button cmdStart;
		private System.Windows.Forms.Button cmdStop;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Label lblFreeMem;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader IdHeader;
		private System.Windows.Forms.ColumnHeader MobilHeader;
		private System.Windows.Forms.ColumnHeader TextHeader;
		private System.Windows.Forms.ListView listView2;
		private System.Windows.Forms.ColumnHeader MessageHeader;
		private System.Windows.Forms.PictureBox ErrorImage;
		private System.Windows.Forms.PictureBox SQLImage;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.ProgressBar pbMem;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TabPage tabPage4;
		private System.Windows.Forms.Button cmdExit;
		private System.Windows.Forms.Label lblSMS;
        private Button cmdReboot;
        private Button cmdClearError;
        private TabPage tabPage5;
        private ListView listView3;
        private ColumnHeader columnHeader1;
        private TabPage tabPage6;
        private ListView listView4;
        private ColumnHeader columnHeader2;
        private System.Windows.Forms.Timer timer2;
        private PictureBox SMSImage;
        private Button cmdTestSound;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Number of rows RefreshList loaded into listView1, which ProcessJobs uses as its loop
        /// bound. It is reset to 0 at the start of each refresh, so after a failed query it holds
        /// only the rows read before the failure.
        /// </summary>
        public static int Count=0;
		public static int MessageCount=0;
		public static int SMScount=0;
		/// <summary>
		/// Checked by timer1_Tick, RefreshList, MarkJobProcessed and ProcessJobs for each row, so
		/// clearing it stops sending after the current message.
		/// </summary>
		public static bool GatewayEnabled=false;

        public static Utils utils;
		public static string AppPath;
		public static string sVersion;
		public static string SqlConnectionString;
		/// <summary>
		/// One connection shared by every query; each method opens it, runs one command and closes
		/// it again, and calls never overlap because they run one after another on the UI thread.
		/// </summary>
		public static SqlConnection SqlServer;
		public static MemoryInfo.MEMORYSTATUS memoryStatus;
		public static MemoryInfo memoryInfo;
        public static Sound AlertSound;
        /// <summary>
        /// True when the alert sound failed to load; AlertSound is then null, so every Play call is
        /// guarded by this flag.
        /// </summary>
        public static bool SilentMode;


		//	Form constructor

		public MainForm()
		{
			InitializeComponent();

			utils=new Utils();

			AppPath=Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
			string whatismyip="http://gateway.example/whatismyip.asp";

            sVersion=Assembly.GetExecutingAssembly().GetName().Version.Major.ToString()+"."+Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString();

			try
			{

                string externalip = utils.GETWebPage(whatismyip);
                // The reply text decides the server: a reply starting with the fixed prefix gets
                // the numeric internal address and port, and any other reply gets the public host
                // name.
                if (externalip.StartsWith("203.0.113.10"))
                    SqlConnectionString = "Data Source=10.146.104.255,1555;Initial Catalog=Trans;User Id=<user>;Password=<password>;";
                else
                    SqlConnectionString = "Data Source=db.gateway.example,1444;Initial Catalog=Trans;User Id=<user>;Password=<password>;";
                
                lblIP.Text="IP Address: "+externalip;

                lblSQL.Text=SqlConnectionString;
				SqlServer = new SqlConnection(SqlConnectionString);

				memoryStatus = new MemoryInfo.MEMORYSTATUS();
				memoryInfo = new MemoryInfo();
	
				// stat.txt next to the executable holds one line with the delivered count. An
				// empty or non-numeric first line makes int.Parse throw, which lands in the catch
				// below.
				string path=Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),"stat.txt");
				if(File.Exists(path))
				{
					using (TextReader tr=new StreamReader(path))
					{
						MainForm.SMScount=int.Parse(tr.ReadLine());
						tr.Close();
						lblSMS.Text = "SMS delivered: " + MainForm.SMScount.ToString();
					}
				}


                // Only a clock reporting a year before 2011 is synchronised; otherwise the clock
                // is left as it is.
                if (DateTime.Now.Year < 2011)
                {
                    AddMessage("Időszinkronizálás: " + utils.SynchroniseClock());
                }
			}
			catch
			{
                // Any startup failure shows the error icon but construction continues, so
                // SqlServer or memoryInfo may be left null for later calls.
                MessageBox.Show("Error occured while starting the program!","Error");
				ErrorImage.Visible=true;	
			}
			// These run whether or not startup failed. Clearing the lists removes the sample rows
			// that InitializeComponent adds.
			RefreshFreeMem();
			listView1.Items.Clear();
			listView2.Items.Clear();
            listView3.Items.Clear();
            listView4.Items.Clear();


            try
            {
                // Puts the BKL1: device into D0, full power. Any failure here is ignored so
                // startup can continue.
                SetDevicePower("BKL1:", utils.POWER_NAME, DevicePowerState.D0);
                utils.ForcePower();
            }
            catch
            { }


            try
            {
                AlertSound = new Sound(Assembly.GetExecutingAssembly().GetManifestResourceStream("SMSGateway.redalert.wav"));
                SilentMode = false;
            }
            catch (Exception ex)
            {
                SilentMode = true;
                MessageBox.Show(ex.Message, "HIBA", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

            // Starts the gateway at once, but the first poll only comes when timer1 first fires,
            // 60000 ms (one minute) later.
            cmdStart_Click(null, null);
        }

		[DllImport("coredll", SetLastError=true)]
		public static extern int SetDevicePower(string pvDevice, int dwDeviceFlags, DevicePowerState DeviceState);
        
        /// <summary>
        /// D1 to D4 take the implicit values 1 to 4 after D0 = 0.
        /// </summary>
        public enum DevicePowerState
		{
			Unspecified = -1,
			D0 = 0, // Full On: full power, full functionality
			D1, // Low Power On: fully functional at low power/performance
			D2, // Standby: partially powered with automatic wake
			D3, // Sleep: partially powered with device initiated wake
			D4, // Off: unpowered
		}

        /// <summary>
        /// Shows total and available physical memory in KB, rounded; for example 65011712 bytes /
        /// 1024 gives a maximum of 63488. Any exception, such as a null memoryInfo after a failed
        /// startup, is swallowed.
        /// </summary>
        public void RefreshFreeMem()
		{
			try
			{
				if (memoryInfo.GetMemoryStatus(ref memoryStatus))
				{
					pbMem.Maximum=(int)Math.Round((decimal)memoryStatus.dwTotalPhys/1024);
					pbMem.Minimum=0;
					pbMem.Value=(int)Math.Round((decimal)memoryStatus.dwAvailPhys/1024);
			
					lblFreeMem.Text=Math.Round((decimal)memoryStatus.dwAvailPhys/1024).ToString()+" KB free memory";
				}
			}
			catch{}
		}

		/// <summary>
		/// Once the list holds more than 512 entries, the oldest is removed before adding, so it
		/// settles at 513. The index text given to the new item is replaced by the timestamped
		/// line. DoEvents repaints the list because all the work runs on the UI thread.
		/// </summary>
		private void AddMessage(string s)
		{
			try
			{
				if (listView2.Items.Count > 512) listView2.Items.RemoveAt(0);
				ListViewItem li = new ListViewItem(listView2.Items.Count.ToString());
				li.Text=DateTime.Now.ToShortDateString()+" "+DateTime.Now.ToLongTimeString()+" "+s;
				listView2.Items.Add(li);

				Application.DoEvents();
			}
			catch{}
		}

        /// <summary>
        /// Same capped, timestamped log as AddMessage, kept in listView3 for sent messages.
        /// </summary>
        private void AddSMSMessage(string s)
        {
            try
            {
                if (listView3.Items.Count > 512) listView3.Items.RemoveAt(0);
                ListViewItem li = new ListViewItem(listView3.Items.Count.ToString());
                li.Text = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " " + s;
                listView3.Items.Add(li);

                Application.DoEvents();
            }
            catch { }
        }

        /// <summary>
        /// Same capped log in listView4, and it also plays the alert. The Play call sits outside
        /// the try, so it runs even when adding the item failed.
        /// </summary>
        private void AddErrorMessage(string s)
        {
            try
            {
                if (listView4.Items.Count > 512) listView4.Items.RemoveAt(0);
                ListViewItem li = new ListViewItem(listView4.Items.Count.ToString());
                li.Text = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " " + s;
                listView4.Items.Add(li);

                Application.DoEvents();
            }
            catch { }
            if (!SilentMode) AlertSound.Play();
        }

		/// <summary>
		/// Reads every row of sms_notifications, expecting column 0 as an int id and columns 1 and
		/// 2 as strings (number and text). Only SqlException is handled here; any other exception
		/// goes up to timer1_Tick's catch. The finally block closes the connection if the query
		/// left it open.
		/// </summary>
		private void RefreshList()
		{
			if (!GatewayEnabled) return;
			SQLImage.Visible=true;
			Application.DoEvents();

			try
			{
				AddMessage("Downloading jobs...");
				Count = 0;
				listView1.Items.Clear();
				SqlServer.Open();
				SqlCommand sqlcommand = new SqlCommand("select * from sms_notifications", SqlServer);
				SqlDataReader sqldatareader = sqlcommand.ExecuteReader();
				while (sqldatareader.Read())
				{
					ListViewItem li = new ListViewItem(sqldatareader.GetInt32(0).ToString());
					li.SubItems.Add(sqldatareader.GetString(1));
					li.SubItems.Add(sqldatareader.GetString(2));
					listView1.Items.Add(li);
					Count++;
					Application.DoEvents();
				}
				sqldatareader.Close();
				SqlServer.Close();
				RefreshFreeMem();
				AddMessage("Number of jobs: " + Count.ToString());
			}
			catch (SqlException ex)
			{
				AddErrorMessage("Refresh error: " + ex.Message);
				ErrorImage.Visible = true;
			}
			finally
			{
				try
				{
					if (SqlServer.State == ConnectionState.Open) SqlServer.Close();
				}
				catch { }
			}

			SQLImage.Visible=false;
			Application.DoEvents();
		}

		/// <summary>
		/// Fetches a web page first and discards the reply, then sets processed = 1 for the parsed
		/// id. A FormatException from int.Parse is not a SqlException, so it reaches the per-row
		/// catch in ProcessJobs.
		/// </summary>
		private void MarkJobProcessed(string id)
		{
            if (!GatewayEnabled) return;
            SQLImage.Visible = true;
            Application.DoEvents();

            try
            {
                utils.GETWebPage("http://gateway.example/GetDateTime.asp");

                SqlServer.Open();
                SqlCommand sqlcommand = new SqlCommand("update notification_log set processed = 1 where id = @id", SqlServer);
                sqlcommand.Parameters.AddWithValue("@id", int.Parse(id));
                sqlcommand.ExecuteNonQuery();
                SqlServer.Close();
                RefreshFreeMem();
            }
            catch (SqlException ex)
            {
                AddErrorMessage("Mark job error: " + ex.Message);
                ErrorImage.Visible = true;
            }
            finally
            {
                if (SqlServer.State == ConnectionState.Open) SqlServer.Close();
            }
            SQLImage.Visible = false;
            Application.DoEvents();
		}


        /// <summary>
        /// Walks the rows RefreshList loaded, using SubItems[0] as the id, [1] as the number and
        /// [2] as the text. Each send has its own catch, so one failed message is logged and the
        /// loop moves on to the next. A successful row is checked in the list before it is marked
        /// in the database.
        /// </summary>
        private void ProcessJobs()
        {
            if (!GatewayEnabled) return;

            try
            {

                for (int i = 0; i < Count; i++)
                {
                    if (GatewayEnabled)
                    {
                        SMSImage.Visible = true;
                        Application.DoEvents();
                        try
                        {
                            SmsMessage sms = new SmsMessage(listView1.Items[i].SubItems[1].Text, listView1.Items[i].SubItems[2].Text);
                            sms.Send();
                            SMScount++;
                            lblSMS.Text = "SMS delivered: " + SMScount.ToString();

                            listView1.Items[i].Checked = true;
                            Application.DoEvents();
                            MarkJobProcessed(listView1.Items[i].SubItems[0].Text);
                            AddSMSMessage("Message sent to: " + listView1.Items[i].SubItems[1].Text + " " + listView1.Items[i].SubItems[2].Text);
                        }
                        catch
                        {
                            // Logs the number, text and text length, so a failing message can be
                            // matched against its size.
                            AddErrorMessage("Send error: " + listView1.Items[i].SubItems[1].Text + " " + listView1.Items[i].SubItems[2].Text + " " + listView1.Items[i].SubItems[2].Text.Length.ToString() + " (chars)");
                            ErrorImage.Visible = true;
                        }
                        SMSImage.Visible = false;
                        Application.DoEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorMessage("Send error: " + ex.Message);
                ErrorImage.Visible = true;
            }
        }

        /// <summary>
        /// Also called from the constructor with null arguments, so it must not use sender or e.
        /// </summary>
        private void cmdStart_Click(object sender, System.EventArgs e)
		{
			GatewayEnabled=true;
			timer1.Enabled=true;
			cmdStart.Enabled=false;
			cmdStop.Enabled=true;
		}

		private void cmdStop_Click(object sender, System.EventArgs e)
		{
			GatewayEnabled=false;
			timer1.Enabled=false;
			cmdStop.Enabled=false;
			cmdStart.Enabled=true;
		}

		/// <summary>
		/// Disabling the timer first stops a new tick from starting while DoEvents pumps messages
		/// during a long run. Because the timer is re-enabled at the end, the next poll comes one
		/// minute after this one finishes. An early return leaves the timer off, and only cmdStart
		/// turns it back on.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
            timer1.Enabled = false;

            if (!GatewayEnabled) return;

            try
            {
                utils.GETWebPage("http://gateway.example/GetDateTime.asp");
                RefreshList();
                if (Count > 0) ProcessJobs();

                try
                {
                    string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "stat.txt");
                    // Overwrites stat.txt with the current count on every tick, so the constructor
                    // can restore it after a restart.
                    using (TextWriter tw = new StreamWriter(path, false))
                    {
                        tw.WriteLine(MainForm.SMScount.ToString());
                        tw.Close();
                    }
                }
                catch { }
            }
            catch { }

            timer1.Enabled = true;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem();
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem();
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem();
            System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem();
            System.Windows.Forms.ListViewItem listViewItem5 = new System.Windows.Forms.ListViewItem();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.lblIP = new System.Windows.Forms.Label();
            this.lblSQL = new System.Windows.Forms.Label();
            this.cmdStart = new System.Windows.Forms.Button();
            this.cmdStop = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer();
            this.lblFreeMem = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.listView1 = new System.Windows.Forms.ListView();
            this.IdHeader = new System.Windows.Forms.ColumnHeader();
            this.MobilHeader = new System.Windows.Forms.ColumnHeader();
            this.TextHeader = new System.Windows.Forms.ColumnHeader();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.listView2 = new System.Windows.Forms.ListView();
            this.MessageHeader = new System.Windows.Forms.ColumnHeader();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.listView3 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.listView4 = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.lblSMS = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pbMem = new System.Windows.Forms.ProgressBar();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.cmdTestSound = new System.Windows.Forms.Button();
            this.cmdReboot = new System.Windows.Forms.Button();
            this.cmdClearError = new System.Windows.Forms.Button();
            this.cmdExit = new System.Windows.Forms.Button();
            this.ErrorImage = new System.Windows.Forms.PictureBox();
            this.SQLImage = new System.Windows.Forms.PictureBox();
            this.timer2 = new System.Windows.Forms.Timer();
            this.SMSImage = new System.Windows.Forms.PictureBox();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.tabPage6.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblIP
            // 
            this.lblIP.Location = new System.Drawing.Point(3, 70);
            this.lblIP.Name = "lblIP";
            this.lblIP.Size = new System.Drawing.Size(232, 16);
            this.lblIP.Text = "IP address:";
            // 
            // lblSQL
            // 
            this.lblSQL.Location = new System.Drawing.Point(3, 54);
            this.lblSQL.Name = "lblSQL";
            this.lblSQL.Size = new System.Drawing.Size(232, 16);
            this.lblSQL.Text = "SQL server:";
            // 
            // cmdStart
            // 
            this.cmdStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdStart.Location = new System.Drawing.Point(3, 251);
            this.cmdStart.Name = "cmdStart";
            this.cmdStart.Size = new System.Drawing.Size(89, 39);
            this.cmdStart.TabIndex = 4;
            this.cmdStart.Text = "Start service";
            this.cmdStart.Click += new System.EventHandler(this.cmdStart_Click);
            // 
            // cmdStop
            // 
            this.cmdStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdStop.Enabled = false;
            this.cmdStop.Location = new System.Drawing.Point(146, 251);
            this.cmdStop.Name = "cmdStop";
            this.cmdStop.Size = new System.Drawing.Size(89, 39);
            this.cmdStop.TabIndex = 7;
            this.cmdStop.Text = "Stop service";
            this.cmdStop.Click += new System.EventHandler(this.cmdStop_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 60000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // lblFreeMem
            // 
            this.lblFreeMem.Location = new System.Drawing.Point(3, 10);
            this.lblFreeMem.Name = "lblFreeMem";
            this.lblFreeMem.Size = new System.Drawing.Size(232, 16);
            this.lblFreeMem.Text = "Memory status";
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Controls.Add(this.tabPage6);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(238, 245);
            this.tabControl1.TabIndex = 10;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.listView1);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(230, 216);
            this.tabPage1.Text = "Jobs";
            // 
            // listView1
            // 
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.Add(this.IdHeader);
            this.listView1.Columns.Add(this.MobilHeader);
            this.listView1.Columns.Add(this.TextHeader);
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            listViewItem1.Text = "1";
            listViewItem1.SubItems.Add("+36300000001");
            listViewItem1.SubItems.Add("Hello");
            listViewItem2.Text = "2";
            listViewItem2.SubItems.Add("+36300000002");
            listViewItem2.SubItems.Add("World");
            this.listView1.Items.Add(listViewItem1);
            this.listView1.Items.Add(listViewItem2);
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(230, 216);
            this.listView1.TabIndex = 5;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // IdHeader
            // 
            this.IdHeader.Text = "ID";
            this.IdHeader.Width = 65;
            // 
            // MobilHeader
            // 
            this.MobilHeader.Text = "Mobil";
            this.MobilHeader.Width = 98;
            // 
            // TextHeader
            // 
            this.TextHeader.Text = "Message";
            this.TextHeader.Width = 65;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.listView2);
            this.tabPage2.Location = new System.Drawing.Point(4, 25);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(230, 216);
            this.tabPage2.Text = "Messages";
            // 
            // listView2
            // 
            this.listView2.Columns.Add(this.MessageHeader);
            this.listView2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView2.FullRowSelect = true;
            listViewItem3.Text = "message 1";
            this.listView2.Items.Add(listViewItem3);
            this.listView2.Location = new System.Drawing.Point(0, 0);
            this.listView2.Name = "listView2";
            this.listView2.Size = new System.Drawing.Size(230, 216);
            this.listView2.TabIndex = 0;
            this.listView2.View = System.Windows.Forms.View.Details;
            // 
            // MessageHeader
            // 
            this.MessageHeader.Text = "Messages";
            this.MessageHeader.Width = 227;
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.listView3);
            this.tabPage5.Location = new System.Drawing.Point(4, 25);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Size = new System.Drawing.Size(230, 216);
            this.tabPage5.Text = "Sent messages";
            // 
            // listView3
            // 
            this.listView3.Columns.Add(this.columnHeader1);
            this.listView3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView3.FullRowSelect = true;
            listViewItem4.Text = "message 1";
            this.listView3.Items.Add(listViewItem4);
            this.listView3.Location = new System.Drawing.Point(0, 0);
            this.listView3.Name = "listView3";
            this.listView3.Size = new System.Drawing.Size(230, 216);
            this.listView3.TabIndex = 1;
            this.listView3.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Messages";
            this.columnHeader1.Width = 227;
            // 
            // tabPage6
            // 
            this.tabPage6.Controls.Add(this.listView4);
            this.tabPage6.Location = new System.Drawing.Point(4, 25);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Size = new System.Drawing.Size(230, 216);
            this.tabPage6.Text = "Errors";
            // 
            // listView4
            // 
            this.listView4.Columns.Add(this.columnHeader2);
            this.listView4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView4.FullRowSelect = true;
            listViewItem5.Text = "message 1";
            this.listView4.Items.Add(listViewItem5);
            this.listView4.Location = new System.Drawing.Point(0, 0);
            this.listView4.Name = "listView4";
            this.listView4.Size = new System.Drawing.Size(230, 216);
            this.listView4.TabIndex = 2;
            this.listView4.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Messages";
            this.columnHeader2.Width = 227;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.lblSMS);
            this.tabPage3.Controls.Add(this.label1);
            this.tabPage3.Controls.Add(this.pbMem);
            this.tabPage3.Controls.Add(this.lblFreeMem);
            this.tabPage3.Controls.Add(this.lblIP);
            this.tabPage3.Controls.Add(this.lblSQL);
            this.tabPage3.Location = new System.Drawing.Point(4, 25);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(230, 216);
            this.tabPage3.Text = "Info";
            // 
            // lblSMS
            // 
            this.lblSMS.Location = new System.Drawing.Point(3, 86);
            this.lblSMS.Name = "lblSMS";
            this.lblSMS.Size = new System.Drawing.Size(232, 16);
            this.lblSMS.Text = "SMS delivered:";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 116);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(232, 16);
            this.label1.Text = "Copyright (C) 2012, gateway.example";
            // 
            // pbMem
            // 
            this.pbMem.Location = new System.Drawing.Point(3, 29);
            this.pbMem.Name = "pbMem";
            this.pbMem.Size = new System.Drawing.Size(164, 20);
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.cmdTestSound);
            this.tabPage4.Controls.Add(this.cmdReboot);
            this.tabPage4.Controls.Add(this.cmdClearError);
            this.tabPage4.Controls.Add(this.cmdExit);
            this.tabPage4.Location = new System.Drawing.Point(4, 25);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(230, 216);
            this.tabPage4.Text = "Exit";
            // 
            // cmdTestSound
            // 
            this.cmdTestSound.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmdTestSound.Location = new System.Drawing.Point(3, 74);
            this.cmdTestSound.Name = "cmdTestSound";
            this.cmdTestSound.Size = new System.Drawing.Size(102, 39);
            this.cmdTestSound.TabIndex = 11;
            this.cmdTestSound.Text = "Test sound";
            this.cmdTestSound.Click += new System.EventHandler(this.cmdTestSound_Click);
            // 
            // cmdReboot
            // 
            this.cmdReboot.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmdReboot.Location = new System.Drawing.Point(122, 119);
            this.cmdReboot.Name = "cmdReboot";
            this.cmdReboot.Size = new System.Drawing.Size(102, 39);
            this.cmdReboot.TabIndex = 10;
            this.cmdReboot.Text = "Reboot";
            this.cmdReboot.Click += new System.EventHandler(this.cmdReboot_Click);
            // 
            // cmdClearError
            // 
            this.cmdClearError.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmdClearError.Location = new System.Drawing.Point(3, 119);
            this.cmdClearError.Name = "cmdClearError";
            this.cmdClearError.Size = new System.Drawing.Size(102, 39);
            this.cmdClearError.TabIndex = 9;
            this.cmdClearError.Text = "Clear Error";
            this.cmdClearError.Click += new System.EventHandler(this.cmdClearError_Click);
            // 
            // cmdExit
            // 
            this.cmdExit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmdExit.Location = new System.Drawing.Point(122, 74);
            this.cmdExit.Name = "cmdExit";
            this.cmdExit.Size = new System.Drawing.Size(102, 39);
            this.cmdExit.TabIndex = 8;
            this.cmdExit.Text = "Exit";
            this.cmdExit.Click += new System.EventHandler(this.cmdExit_Click);
            // 
            // ErrorImage
            // 
            this.ErrorImage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ErrorImage.Image = ((System.Drawing.Image)(resources.GetObject("ErrorImage.Image")));
            this.ErrorImage.Location = new System.Drawing.Point(109, 270);
            this.ErrorImage.Name = "ErrorImage";
            this.ErrorImage.Size = new System.Drawing.Size(20, 21);
            this.ErrorImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.ErrorImage.Visible = false;
            // 
            // SQLImage
            // 
            this.SQLImage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.SQLImage.Image = ((System.Drawing.Image)(resources.GetObject("SQLImage.Image")));
            this.SQLImage.Location = new System.Drawing.Point(120, 251);
            this.SQLImage.Name = "SQLImage";
            this.SQLImage.Size = new System.Drawing.Size(20, 19);
            this.SQLImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.SQLImage.Visible = false;
            // 
            // timer2
            // 
            this.timer2.Enabled = true;
            this.timer2.Interval = 86400000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // SMSImage
            // 
            this.SMSImage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.SMSImage.Image = ((System.Drawing.Image)(resources.GetObject("SMSImage.Image")));
            this.SMSImage.Location = new System.Drawing.Point(99, 251);
            this.SMSImage.Name = "SMSImage";
            this.SMSImage.Size = new System.Drawing.Size(20, 19);
            this.SMSImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.SMSImage.Visible = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(238, 295);
            this.Controls.Add(this.SMSImage);
            this.Controls.Add(this.SQLImage);
            this.Controls.Add(this.ErrorImage);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.cmdStop);
            this.Controls.Add(this.cmdStart);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "SMS Gateway 1.2";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage5.ResumeLayout(false);
            this.tabPage6.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPage4.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Always cancels closing, so the window cannot be closed normally; the Exit button is the
		/// way out.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{			
			e.Cancel=true;
		}

		private void cmdExit_Click(object sender, EventArgs e)
		{
			GatewayEnabled=false;
			// Clears the flag first so no further jobs start, then ends the UI thread.
			Thread.CurrentThread.Abort();
		}

        private void cmdClearError_Click(object sender, EventArgs e)
        {
            ErrorImage.Visible = false;
        }

        private void cmdReboot_Click(object sender, EventArgs e)
        {
            utils.SoftReset();
        }

        /// <summary>
        /// timer2 runs from startup with an interval of 86400000 ms, which is 24 hours, so the
        /// device soft-resets once a day.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            utils.SoftReset();
        }

        private void cmdTestSound_Click(object sender, EventArgs e)
        {
            if (!SilentMode) AlertSound.Play();
        }
	}
}
