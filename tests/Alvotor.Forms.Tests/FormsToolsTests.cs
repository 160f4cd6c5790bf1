using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Alvotor.Forms;
using Xunit;

namespace Alvotor.Forms.Tests
{
    /// <summary>
    /// Runs the tools on a real WinForms window (CI gives it an Xvfb display).
    /// </summary>
    public class FormsToolsTests : IDisposable
    {

        private readonly Form _form = new Form();

        public FormsToolsTests()
        {
            _form.StartPosition = FormStartPosition.Manual;
            _form.Bounds = new Rectangle(40, 30, 300, 200);
            _form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            _form.Close();
            _form.Dispose();
        }

        [Fact]
        public void Fullscreen_CoversTheScreenAndRestoresTheWindow()
        {
            var tool = new FullscreenTool(_form, true, false);
            Assert.False(tool.Fullscreen);

            tool.Fullscreen = true;
            Application.DoEvents();
            Assert.True(tool.Fullscreen);
            Assert.Equal(FormBorderStyle.None, _form.FormBorderStyle);
            Assert.True(_form.TopMost);
            Assert.Equal(Screen.PrimaryScreen.Bounds.Size, _form.Size);

            tool.Fullscreen = false;
            Application.DoEvents();
            Assert.False(tool.Fullscreen);
            Assert.Equal(FormBorderStyle.Sizable, _form.FormBorderStyle);
            Assert.False(_form.TopMost);
            Assert.Equal(new Rectangle(40, 30, 300, 200), _form.Bounds);
        }

        [Fact]
        public void FullscreenOnly_CoversTheScreenForGood()
        {
            var tool = new FullscreenTool(_form, false, true, new Size(100, 80), new Size(50, 40));
            Assert.Equal(Screen.PrimaryScreen.Bounds.Size, _form.Size);
            Assert.False(tool.Fullscreen);

            tool.Fullscreen = true;
            tool.Fullscreen = false;
            Assert.True(tool.Fullscreen);
            Assert.Equal(FormBorderStyle.None, _form.FormBorderStyle);
        }

        [Fact]
        public void MouseVisibility_HidesAfterTheDelayAndShowsOnMovement()
        {
            using (var tool = new MouseVisibilityTool())
            {
                tool.AddControl(_form);
                tool.Delay = TimeSpan.Zero;

                tool.TestMouseMovement();
                Assert.False(tool.MouseHidden); // no movement seen yet

                tool.RecordMouseMovement(new Point(100, 100));
                tool.RecordMouseMovement(new Point(110, 100));
                Thread.Sleep(20);
                tool.TestMouseMovement();
                Assert.True(tool.MouseHidden);

                tool.RecordMouseMovement(new Point(113, 97)); // jitter under 5 pixels
                Assert.True(tool.MouseHidden);
                tool.RecordMouseMovement(new Point(130, 97));
                Assert.False(tool.MouseHidden);

                tool.MouseHideable = false;
                tool.MouseHidden = true;
                Assert.False(tool.MouseHidden);
                tool.RemoveControl(_form);
            }
        }
    }
}
