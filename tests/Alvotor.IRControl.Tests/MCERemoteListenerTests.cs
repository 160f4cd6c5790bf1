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
    /// Attaches the WinForms MCE remote listener to a real window (CI gives it an Xvfb display).
    /// </summary>
    public class MCERemoteListenerTests
    {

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
