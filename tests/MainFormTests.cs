/*
 * NUnit tests that build MainForm, show it, and then reach its private controls, timers and
 * handlers by reflection to check its screen state, its job queue and the device calls it makes.
 * Jobs are inserted into notification_log through the connection string the form itself uses, and
 * pending jobs are counted in the sms_notifications view. Device calls are captured with
 * UtilsTests.DeviceReport, which collects standard error while an action runs. TearDown stops the
 * service, disposes the form and deletes stat.txt, so each test starts with a new form and no
 * count file unless it writes one first.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using SMSGateway;

namespace SMSGateway.Tests
{
    /// <summary>
    /// Drives MainForm as Program does: the form is constructed and shown, and its handlers are
    /// invoked directly (private ones by reflection, buttons by PerformClick). The SQL Server and web
    /// stand-ins run beside the tests.
    /// </summary>
    [TestFixture]
    public class MainFormTests
    {
        private MainForm form;
        private static readonly string binPath = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
        private static readonly string statFile = Path.Combine(binPath, "stat.txt");

        /// <summary>
        /// Reads a private instance field of the form by name; a misspelt name makes GetField
        /// return null, and the call then fails with a NullReferenceException.
        /// </summary>
        private T Field<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private void Start()
        {
            form = new MainForm();
            form.Show();
        }

        private void Tick(string timer = "timer1")
        {
            // Calls the private handler named timer plus "_Tick" directly with a null sender, so a
            // run happens at once without waiting for the interval; Tick("timer2") calls
            // timer2_Tick.
            typeof(MainForm).GetMethod(timer + "_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        private string Log(string listView)
        {
            string text = "";
            foreach (ListViewItem item in Field<ListView>(listView).Items) text += item.Text + "\n";
            return text;
        }

        private void ClickOnExitTab(string button)
        {
            // The exit tab is selected first because PerformClick raises Click only when the
            // button can be selected, and a button on a hidden tab page is not visible.
            Field<TabControl>("tabControl1").SelectedTab = Field<TabPage>("tabPage4");
            Field<Button>(button).PerformClick();
        }

        private static object Sql(string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(MainForm.SqlConnectionString))
            {
                connection.Open();
                SqlCommand command = new SqlCommand(sql, connection);
                // Values bind in order to @p0, @p1 and so on; a null is sent as DBNull.Value
                // because SqlClient does not send a parameter whose value is null.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                // Returns the first column of the first row; count(*) arrives as a long, which is
                // why the tests compare counts with values such as 1L.
                return command.ExecuteScalar();
            }
        }

        private static void AddJob(int id, string mobile, string message)
        {
            Sql("insert into notification_log (id, mobile, message) values (@p0, @p1, @p2)", id, mobile, message);
        }

        [TearDown]
        public void StopGateway()
        {
            // A test that failed before Start leaves no form to stop.
            if (form == null) return;
            Field<Button>("cmdStop").PerformClick();
            form.Dispose();
            form = null;
            File.Delete(statFile);
        }

        [Test]
        public void StartShowsAddressConnectionAndDeliveredCount()
        {
            // The form takes its delivered count from stat.txt when it starts, so 41 written here
            // must appear as "SMS delivered: 41".
            File.WriteAllText(statFile, "41\n");
            string report = UtilsTests.DeviceReport(Start);

            Assert.IsFalse(Field<Button>("cmdStart").Enabled);
            Assert.IsTrue(Field<Button>("cmdStop").Enabled);
            Assert.IsFalse(Field<PictureBox>("ErrorImage").Visible);
            Assert.IsFalse(MainForm.SilentMode);
            Assert.AreEqual(6, Field<TabControl>("tabControl1").TabPages.Count);
            Assert.AreEqual("IP Address: 127.0.0.1", Field<Label>("lblIP").Text);
            StringAssert.StartsWith("Data Source=db.gateway.example,1444;", Field<Label>("lblSQL").Text);
            Assert.AreEqual("SMS delivered: 41", Field<Label>("lblSMS").Text);
            StringAssert.Contains("coredll: SetDevicePower BKL1: flags 0x1 state D0\n" +
                "coredll: SetSystemPowerState (null) flags 0x10000 options 0x1000\n", report);
        }

        [Test]
        public void InfoShowsFreeMemory()
        {
            Start();
            form.RefreshFreeMem();

            ProgressBar bar = Field<ProgressBar>("pbMem");
            StringAssert.IsMatch("^[0-9]+ KB free memory$", Field<Label>("lblFreeMem").Text);
            Assert.AreEqual(Field<Label>("lblFreeMem").Text, bar.Value + " KB free memory");
            Assert.Greater(bar.Value, 0);
            Assert.LessOrEqual(bar.Value, bar.Maximum);
        }

        [Test]
        public void ExitTabButtonsAndRefusedClose()
        {
            Start();
            ClickOnExitTab("cmdTestSound");
            StringAssert.Contains("coredll: SetSystemPowerState (null) flags 0x800000 options 0x1000\n",
                UtilsTests.DeviceReport(() => ClickOnExitTab("cmdReboot")));

            // Closing is refused, so the form is expected to stay visible.
            form.Close();
            Assert.IsTrue(form.Visible);

            try
            {
                ClickOnExitTab("cmdExit");
                Assert.Fail("Exit did not end the thread");
            }
            catch (ThreadAbortException)
            {
                // A ThreadAbortException is raised again at the end of its catch block unless
                // ResetAbort cancels it; this lets the test go on to check GatewayEnabled.
                Thread.ResetAbort();
            }
            Assert.IsFalse(MainForm.GatewayEnabled);
        }

        [Test]
        public void DailyTimerSoftResets()
        {
            Start();
            System.Windows.Forms.Timer timer2 = Field<System.Windows.Forms.Timer>("timer2");
            Assert.IsTrue(timer2.Enabled);
            // 86400000 ms is 24 hours.
            Assert.AreEqual(86400000, timer2.Interval);

            string report = UtilsTests.DeviceReport(() => Tick("timer2"));
            StringAssert.Contains("coredll: SetSystemPowerState (null) flags 0x800000 options 0x1000\n", report);
        }

        [Test]
        public void RunSendsJobsAndLeavesAFailedSendForTheNextRun()
        {
            Start();
            Sql("delete from notification_log");
            AddJob(1, "+36301111111", "Hello");
            AddJob(2, "+36302222222", "World");
            // SmsMessage.Send throws for an empty recipient, so job 3 fails and stays pending: the
            // view then holds only id 3, and the logged length 9 is that of "No number".
            AddJob(3, "", "No number");
            int delivered = MainForm.SMScount;

            Tick();

            StringAssert.Contains("Number of jobs: 3", Log("listView2"));
            StringAssert.Contains("Message sent to: +36301111111 Hello", Log("listView3"));
            StringAssert.Contains("Message sent to: +36302222222 World", Log("listView3"));
            StringAssert.Contains("Send error:  No number 9 (chars)", Log("listView4"));
            Assert.IsTrue(Field<PictureBox>("ErrorImage").Visible);
            Assert.AreEqual(3, Sql("select id from sms_notifications"));
            Assert.AreEqual(1L, Sql("select count(*) from sms_notifications"));
            // Two of the three jobs were sent, so the count rises by 2 in the field, the label and
            // the first line of stat.txt.
            Assert.AreEqual(delivered + 2, MainForm.SMScount);
            Assert.AreEqual("SMS delivered: " + (delivered + 2), Field<Label>("lblSMS").Text);
            Assert.AreEqual((delivered + 2).ToString(), File.ReadAllLines(statFile)[0]);
        }

        [Test]
        public void AFailedFetchOrMarkLeavesTheConnectionClosedForTheNextRun()
        {
            Start();
            Sql("delete from notification_log");
            AddJob(5, null, "No number");
            Tick();
            Sql("delete from notification_log");
            AddJob(6, "+36306666666", "Once");
            // The trigger aborts every update of notification_log with the message 'Timeout
            // expired', so marking job 6 fails; the finally block drops it so that later runs and
            // tests see a normal table.
            Sql("create trigger fail_once before update on notification_log begin select raise(abort, 'Timeout expired'); end");
            try
            {
                Tick();
            }
            finally
            {
                Sql("drop trigger fail_once");
            }
            StringAssert.Contains("Mark job error: ", Log("listView4"));

            // With the trigger gone, this run must leave no job pending.
            Tick();
            Assert.AreEqual(0L, Sql("select count(*) from sms_notifications"));
        }

        [Test]
        public void DatabaseErrorIsLoggedUntilClearError()
        {
            Start();
            // With the view dropped, the next run's fetch fails.
            Sql("drop view sms_notifications");
            try
            {
                Tick();
            }
            finally
            {
                // Recreates the view from the second piece of schema.sql when it is split at lines
                // starting with GO; this test takes that piece to be the view's create statement.
                Sql(Regex.Split(File.ReadAllText(Path.Combine(binPath, "schema.sql")), "^GO", RegexOptions.Multiline)[1]);
            }

            StringAssert.Contains("Refresh error: ", Log("listView4"));
            Assert.IsTrue(Field<PictureBox>("ErrorImage").Visible);
            // Clear Error must hide the error image that the failed run showed.
            ClickOnExitTab("cmdClearError");
            Assert.IsFalse(Field<PictureBox>("ErrorImage").Visible);
        }

        [Test]
        public void StopServiceHoldsTheJobsUntilStartService()
        {
            Start();
            Sql("delete from notification_log");
            AddJob(4, "+36304444444", "Later");

            // While the service is stopped, a run must list nothing and leave the job pending;
            // starting the service again lets the next run send it.
            Field<Button>("cmdStop").PerformClick();
            Tick();
            Assert.AreEqual(0, Field<ListView>("listView1").Items.Count);
            Assert.AreEqual(1L, Sql("select count(*) from sms_notifications"));
            Assert.IsTrue(Field<Button>("cmdStart").Enabled);

            Field<Button>("cmdStart").PerformClick();
            Tick();
            Assert.AreEqual(0L, Sql("select count(*) from sms_notifications"));
            Assert.IsFalse(Field<Button>("cmdStart").Enabled);
        }
    }
}
