using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Alvotor.IRControl.MCERemote;
using Xunit;

namespace Alvotor.IRControl.Tests
{
    /// <summary>
    /// Attaches the WinForms MCE remote listener to a real window; without a display an Xvfb
    /// server is started.
    /// </summary>
    public class MCERemoteListenerTests
    {
        static MCERemoteListenerTests()
        {
            if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;
            int display = 90 + new Random().Next(200);
            Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + display + " -screen 0 1280x720x24 -nolisten tcp") { UseShellExecute = false });
            for (int i = 0; i < 50 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
                Thread.Sleep(100);
            Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { xvfb.Kill(); } catch { } };
        }

        [Fact]
        public void WinFormsListener_AttachesToTheWindowAndPassesOtherMessagesOn()
        {
            using (var form = new Form())
            {
                form.Show();
                MCERemoteListener_WinForms listener = MCERemoteListener_WinForms.GetInstance(form);
                try
                {
                    Assert.Same(listener, MCERemoteListener_WinForms.GetInstance(new Form()));
                    Assert.Equal(MCERemoteButtons.Unknown, listener.CurrentButton);

                    var message = Message.Create(form.Handle, 0x000F /* WM_PAINT */, IntPtr.Zero, IntPtr.Zero);
                    message.Result = new IntPtr(7);
                    listener.WndProc(ref message);
                    Assert.Equal(IntPtr.Zero, message.Result);
                    Assert.Equal(MCERemoteButtons.Unknown, listener.CurrentButton);
                }
                finally
                {
                    MCERemoteListener_WinForms.Shutdown();
                }
                Assert.Throws<ArgumentNullException>(() => MCERemoteListener_WinForms.GetInstance());
            }
        }
    }
}
