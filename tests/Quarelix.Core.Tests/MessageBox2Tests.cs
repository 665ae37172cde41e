using System.Linq;
using System.Windows.Forms;
using Quarelix.Core.UI;
using Xunit;

namespace Quarelix.Core.Tests
{
    public class MessageBox2Tests
    {
        /// <summary>Presses the button with the given caption in the open form with the given title.</summary>
        internal static Timer PressLater(string title, string button)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title);
                Button b = box == null ? null : box.Controls.OfType<Button>().FirstOrDefault(c => c.Text == button);
                if (b == null)
                    return;
                timer.Dispose();
                b.PerformClick();
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void ShowReturnsTheButtonThatWasPressed()
        {
            PressLater("Question", "No");
            Assert.Equal(DialogResult.No, MessageBox2.Show("Go on?", "Question", MessageBoxButtons.YesNo));
            PressLater("Question", "Yes");
            Assert.Equal(DialogResult.Yes, MessageBox2.Show("Go on?", "Question", MessageBoxButtons.YesNo));
        }
    }
}
