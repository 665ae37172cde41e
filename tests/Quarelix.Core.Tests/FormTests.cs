/*
 * Checks the form extension helpers: showing and centring forms, sizing a form to its docked
 * controls, and showing a form from another thread. It also checks screen fitting and overlap
 * tests. Expected positions are worked out against the primary screen's working area. Results
 * therefore depend on the machine's display.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Quarelix.Core.UI;
using Xunit;

namespace Quarelix.Core.Tests
{
    public class FormTests
    {
        static Rectangle Work { get { return Screen.PrimaryScreen.WorkingArea; } }

        /// <summary>
        /// The centre uses integer division. For example, a 200 by 150 form in a 1920 by 1040 area
        /// at the origin goes to (860, 445).
        /// </summary>
        static Point Centre(Rectangle area, Size size)
        {
            return new Point(area.X + (area.Width - size.Width) / 2, area.Y + (area.Height - size.Height) / 2);
        }

        [Fact]
        public void Show2CentresANewFormAndBringsBackOneOffScreen()
        {
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Size = new Size(200, 150), Location = Point.Empty })
            {
                form.Show2();
                Assert.True(form.Visible);
                Assert.Equal(Centre(Work, form.Size), form.Location);

                form.Hide();
                form.Location = new Point(-5000, -5000);
                // After the form is moved far off every screen, Show2 must bring it back into
                // view.
                form.Show2();
                Assert.True(ScreenUtils.IsOnScreen(form.Bounds));
            }
        }

        [Fact]
        public void CenterOnAControlOrAScreen()
        {
            using (var host = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(10, 20), Size = new Size(400, 300) })
            using (var form = new Form { Size = new Size(200, 100) })
            {
                form.CenterOn(host);
                Assert.Equal(FormStartPosition.Manual, form.StartPosition);
                // Centring uses the host's outer bounds: 10 + (400 - 200) / 2 = 110 and 20 + (300
                // - 100) / 2 = 120.
                Assert.Equal(new Point(110, 120), form.Location);

                form.CenterOn(Screen.PrimaryScreen);
                Assert.Equal(Centre(Work, form.Size), form.Location);
            }
        }

        [Fact]
        public void PackSizesTheFormToItsDockedControls()
        {
            using (var form = new Form())
            {
                form.Controls.Add(new Panel { Dock = DockStyle.Fill, MinimumSize = new Size(300, 200) });
                form.Controls.Add(new Panel { Dock = DockStyle.Left, MinimumSize = new Size(100, 10) });
                form.Controls.Add(new Panel { Dock = DockStyle.Top, MinimumSize = new Size(10, 30) });
                // Widths add across the Left and Fill panels, 100 + 300 = 400, and heights add
                // across the Top and Fill panels, 30 + 200 = 230. The 10 pixel minimums on the
                // other axis do not count.
                Assert.Equal(new Size(400, 230), form.PackSize());
                // The two arguments are added to the packed client size, giving 405 by 236.
                form.Pack(5, 6);
                Assert.Equal(new Size(405, 236), form.ClientSize);

                // Never more than 90% of the screen.
                form.Controls.Add(new Panel { Dock = DockStyle.Bottom, MinimumSize = new Size(10, 5000) });
                // The 5000 pixel panel pushes the height past the cap. For a 1040 pixel working
                // area the height becomes 936.
                Assert.Equal((int)(Screen.FromControl(form).WorkingArea.Height * 0.9), form.PackSize().Height);
            }
        }

        [Fact]
        public void BringToFront2FromAnotherThreadShowsTheForm()
        {
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Size = new Size(200, 150), Location = new Point(5, 5) })
            {
                // Showing and then hiding creates the window handle before the form is used from
                // the worker thread.
                form.Show();
                form.Hide();
                var thread = new Thread(() => form.BringToFront2());
                thread.Start();
                thread.Join();
                // Pumps messages for up to 100 rounds of 10 ms, about one second, so that work
                // arriving from the other thread as a message can run.
                for (int i = 0; i < 100 && !form.Visible; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.True(form.Visible);
            }
        }

        [Fact]
        public void ScreenUtilsFitsAndFindsRectanglesOnTheScreen()
        {
            Rectangle work = Work;
            // FitOnScreen returns a shift, not a position. A rectangle filling the area needs
            // none. A 100 pixel box at Right - 70 overhangs by 30 and at Bottom - 80 by 20, hence
            // (-30, -20).
            Assert.Equal(Point.Empty, ScreenUtils.FitOnScreen(work.X, work.Y, work.Width, work.Height));
            // Sticking out right and below: moved back by the overhang.
            Assert.Equal(new Point(-30, -20), ScreenUtils.FitOnScreen(work.Right - 70, work.Bottom - 80, 100, 100));

            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            var half = new Rectangle(bounds.Right - 50, bounds.Y, 100, 100);
            // Half of this box lies past the right edge: too little for the default threshold but
            // enough for 0.5.
            Assert.False(ScreenUtils.IsOnScreen(half));
            Assert.True(ScreenUtils.IsOnScreen(half, 0.5));
            Assert.False(ScreenUtils.IsOnScreen(new Rectangle(bounds.Right + 10, 0, 100, 100)));

            // A rectangle that overlaps no screen still yields the primary screen.
            Assert.Equal(Screen.PrimaryScreen, ScreenUtils.MostOverlap(new Rectangle(-9000, -9000, 10, 10)));
            Assert.Equal(Screen.PrimaryScreen, ScreenUtils.MostOverlap(half));
        }
    }
}
