/*
 * Tests the message box wrapper and the exception text it shows. The box is modal and blocks the
 * test thread, so a WinForms timer running on the same message loop finds the open box by title,
 * reads its text through a private field and clicks a button. It also checks how exception
 * messages are joined and traced, and how custom controls are stored and disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Quarelix.Core.UI;
using Quarelix.Core.Utils;
using Xunit;

namespace Quarelix.Core.Tests
{
    public class MessageBox2Tests
    {
        /// <summary>
        /// Presses the button with the given caption in the open box with the given title, and
        /// keeps the text that Mono's box shows.
        /// </summary>
        class Presser
        {
            public string Text;

            public Presser(string title, string button)
            {
                // A WinForms timer ticks from the message loop that the modal box keeps running,
                // so it fires while Show blocks.
                var timer = new Timer { Interval = 100 };
                timer.Tick += delegate
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title);
                    Button b = box == null ? null : box.Controls.OfType<Button>().FirstOrDefault(c => c.Text == button);
                    // Until both the box and the button exist, the tick returns and retries 100 ms
                    // later.
                    if (b == null)
                        return;
                    // Disposing the timer before the click stops it firing again on a closed box.
                    timer.Dispose();
                    Text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    b.PerformClick();
                };
                timer.Start();
            }
        }

        [Fact]
        public void ShowReturnsTheButtonThatWasPressed()
        {
            // The presser must exist before Show, because Show does not return until a button is
            // pressed.
            var presser = new Presser("Question", "No");
            Assert.Equal(DialogResult.No, MessageBox2.Show("Go on?", "Question", MessageBoxButtons.YesNo));
            Assert.Equal("Go on?", presser.Text);
            new Presser("Question", "Yes");
            Assert.Equal(DialogResult.Yes, MessageBox2.Show("Go on?", "Question", MessageBoxButtons.YesNo));
        }

        /// <summary>
        /// Throwing and catching gives the exception a stack trace that names this method, which a
        /// merely constructed exception lacks.
        /// </summary>
        static Exception Thrown(Func<Exception> make)
        {
            try
            {
                throw make();
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        [Fact]
        public void ShowErrorReportsAFaultWithTypesAndStackTrace()
        {
            Exception fault = Thrown(() => new InvalidOperationException("Broken.", new NullReferenceException("Missing.")));
            var presser = new Presser("Error", "OK");
            MessageBox2.ShowError(null, fault);
            // For this fault, each message is prefixed by its full type name, and a blank line
            // separates the messages from the trace. Newlines are normalised before comparing.
            Assert.StartsWith("System.InvalidOperationException: Broken.\r\nSystem.NullReferenceException: Missing.\r\n\r\n", presser.Text.Replace(Environment.NewLine, "\r\n"));
            Assert.Contains(nameof(Thrown), presser.Text);

            presser = new Presser("Error", "OK");
            MessageBox2.ShowError(null, Thrown(() => new ApplicationException("Disk full.", new IOException("Disk full."))));
            // The inner IOException gives only the message, and the repeated "Disk full." appears
            // once.
            Assert.Equal("Disk full.", presser.Text);
        }

        [Fact]
        public void GetAllMessagesFollowsItsOptions()
        {
            Assert.False(ExceptionEx.IsKnownException(new InvalidCastException()));
            // An inner exception of a known type makes the outer one known too.
            Assert.True(ExceptionEx.IsKnownException(new Exception("outer", new UnauthorizedAccessException())));
            Assert.True(ExceptionEx.IsKnownException(new FileNotFoundException()));

            var ex = new Exception("Same.", new Exception("Same.", new Exception("Other.")));
            string nl = Environment.NewLine;
            // The last argument set to true drops the repeated "Same.". Set to false, all three
            // messages are kept.
            Assert.Equal("Same." + nl + "Other.", ExceptionEx.GetAllMessages(ex, false, AppendStackTrace.No, true));
            Assert.Equal("Same." + nl + "Same." + nl + "Other.", ExceptionEx.GetAllMessages(ex, false, AppendStackTrace.No, false));

            Exception thrown = Thrown(() => new IOException("Locked."));
            // IOException counts as known, so YesIfUnknown adds no trace.
            Assert.Equal("Locked.", ExceptionEx.GetAllMessages(thrown, false, AppendStackTrace.YesIfUnknown, true));
            Assert.Contains(nameof(Thrown), ExceptionEx.GetAllMessages(thrown, false, AppendStackTrace.Yes, true));

            StackTrace calling = new StackTrace();
            string all = ExceptionEx.GetAllMessages(thrown, false, AppendStackTrace.Yes, true, calling);
            string fromOne = ExceptionEx.GetAllMessages(thrown, false, AppendStackTrace.Yes, true, calling, 1);
            // Frame 0 is this test method, so a skip count of 1 leaves it out but keeps frame 1.
            string method = calling.GetFrame(0).GetMethod().Name;
            Assert.Contains(method, all);
            Assert.DoesNotContain(method, fromOne);
            Assert.Contains(calling.GetFrame(1).GetMethod().Name, fromOne);
        }

        [Fact]
        public void CustomControlsAreKeptInOrderAndDisposedWithTheSet()
        {
            var first = new TextBox();
            var second = new CheckBox();
            var controls = new MessageBoxCustomControls();
            controls.Add(first);
            controls.Add(second, MBElement.MessageText, MBHAlign.Left, MBElement.Icon, MBVPlacement.Above);
            // A null control is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => controls.Add(null));

            Assert.Equal(2, controls.Count);
            Assert.Same(first, controls[0].Item);
            // The one-argument Add anchors to the rightmost button and places the control below.
            Assert.Equal(MBElement.RightmostButton, controls[0].HAnchor);
            Assert.Equal(MBVPlacement.Below, controls[0].VPlacement);
            Assert.Same(second, controls[1].Item);
            Assert.Equal(MBHAlign.Left, controls[1].HAlign);

            // Disposing the set disposes each control it holds.
            controls.Dispose();
            Assert.True(first.IsDisposed);
            Assert.True(second.IsDisposed);
        }
    }
}
