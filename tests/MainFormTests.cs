using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using SMSGateway;

namespace SMSGateway.Tests
{
    /// <summary>
    /// Drives MainForm as Program does: the form is constructed and shown, and its handlers are
    /// invoked directly (private ones by reflection, buttons by PerformClick).
    /// </summary>
    [TestFixture]
    public class MainFormTests
    {
        private MainForm form;

        private T Field<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private void Start()
        {
            form = new MainForm();
            form.Show();
        }

        [TearDown]
        public void StopGateway()
        {
            if (form == null) return;
            Field<Button>("cmdStop").PerformClick();
            form.Dispose();
            form = null;
        }

        [Test]
        public void StartOpensTheWindowAndStartsTheGateway()
        {
            Start();

            Assert.IsFalse(Field<Button>("cmdStart").Enabled);
            Assert.IsTrue(Field<Button>("cmdStop").Enabled);
            Assert.IsTrue(MainForm.GatewayEnabled);
            Assert.IsFalse(Field<PictureBox>("ErrorImage").Visible);
            Assert.IsFalse(MainForm.SilentMode);
            Assert.AreEqual(6, Field<TabControl>("tabControl1").TabPages.Count);
        }
    }
}
