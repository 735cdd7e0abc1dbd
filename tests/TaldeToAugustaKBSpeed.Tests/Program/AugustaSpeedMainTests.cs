/*
 * Drives the AugustaSpeedMain window against the simulated AugustaReader. Each test calls PowerUp,
 * may change the stored speed or unplug the reader, then opens the window through OnFormThread.
 * Inside the window the test clicks buttons and checks the message label and which speed button
 * has the highlight colour. FormThread runs every test body on one background STA thread and
 * blocks the calling test until the body ends. It rethrows any failure so xUnit reports it. The
 * speed is stored as a single ASCII digit, and buttons btnAugustaSpeed1 to btnAugustaSpeed5 match
 * those digits.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using IDTechSDK;
using TaldeToAugustaKBSpeed;
using Xunit;

// The simulated reader is one per process and Windows Forms wants one thread: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaldeToAugustaKBSpeed.Tests.Program
{
    public class AugustaSpeedMainTests
    {
        /// <summary>
        /// Setting key passed to AugustaReader.SetSetting and GetSetting for the speed.
        /// </summary>
        const byte Speed = 0x12;

        // The shown window reads the reader's stored speed and highlights that button.
        [Fact]
        public void Start_HighlightsTheStoredSpeed()
        {
            AugustaReader.PowerUp();
            // The value is the character '4', not the number 4, and it maps to btnAugustaSpeed4.
            AugustaReader.SetSetting(Speed, (byte)'4');
            OnFormThread(form =>
            {
                AssertHighlighted(form, 4);
                // An empty message means the read at start succeeded.
                Assert.Equal("", Find<Label>(form, "lblMessage").Text);
                Assert.True(AugustaReader.IsOpen);
            });
        }

        // With no reader: the connect fails, nothing is highlighted, and a read (Reload) says it cannot.
        [Fact]
        public void Start_WithoutReader_CannotRetrieveTheSpeed()
        {
            AugustaReader.PowerUp();
            AugustaReader.Unplug();
            OnFormThread(form =>
            {
                // Zero matches no button, so AssertHighlighted checks that all five are plain.
                AssertHighlighted(form, 0);
                Find<Button>(form, "btnReload").PerformClick();
                Assert.Equal("Cannot retrieve the current speed of the Augusta", Find<Label>(form, "lblMessage").Text);
                AssertHighlighted(form, 0);
            });
        }

        // A speed button sets the reader's speed and highlights; a set the reader does not take says so.
        [Fact]
        public void SpeedButton_SetsTheReadersSpeed()
        {
            AugustaReader.PowerUp();
            OnFormThread(form =>
            {
                // Nothing has set the speed since PowerUp, so 3 is the speed the reader reports
                // right after PowerUp.
                AssertHighlighted(form, 3);
                Find<Button>(form, "btnAugustaSpeed5").PerformClick();
                Assert.Equal(new[] { (byte)'5' }, AugustaReader.GetSetting(Speed));
                AssertHighlighted(form, 5);

                // The reader is unplugged during the test so that the next set fails.
                AugustaReader.Unplug();
                Find<Button>(form, "btnAugustaSpeed1").PerformClick();
                Assert.Equal("Cannot set Augusta Speed", Find<Label>(form, "lblMessage").Text);
                // The failed set leaves the stored '5' and the highlight where they were.
                Assert.Equal(new[] { (byte)'5' }, AugustaReader.GetSetting(Speed));
                AssertHighlighted(form, 5);
            });
        }

        // Reload shows a speed changed on the reader since the start.
        [Fact]
        public void Reload_ShowsTheSpeedChangedOnTheReader()
        {
            AugustaReader.PowerUp();
            OnFormThread(form =>
            {
                AssertHighlighted(form, 3);
                // This changes the reader directly, without the window knowing, so only Reload can
                // bring the window's highlight to 2.
                AugustaReader.SetSetting(Speed, (byte)'2');
                Find<Button>(form, "btnReload").PerformClick();
                AssertHighlighted(form, 2);
            });
        }

        // The header drags the borderless window; Exit closes it, which disconnects the reader.
        [Fact]
        public void Header_DragsTheWindow_AndExitDisconnects()
        {
            AugustaReader.PowerUp();
            OnFormThread(form =>
            {
                Panel header = Find<Panel>(form, "pnlHeader");
                Point before = form.Location;
                // The protected On* handlers are called through reflection because there is no
                // real mouse input. The sequence is press at (10,10), move with the left button
                // held to (40,30), then release.
                Raise(header, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                Raise(header, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 40, 30, 0));
                Raise(header, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 40, 30, 0));
                // Only a change of position is checked, not the exact offset.
                Assert.NotEqual(before, form.Location);

                Assert.True(AugustaReader.IsOpen);
                // Exiting closes the window, and the assertion below shows that closing leaves the
                // reader disconnected.
                Find<Button>(form, "btnExit2").PerformClick();
                Assert.False(AugustaReader.IsOpen);
            });
        }

        static void AssertHighlighted(Form form, int speed)
        {
            for (int i = 1; i <= 5; i++)
            {
                Button button = Find<Button>(form, "btnAugustaSpeed" + i);
                // For each button, being highlighted must equal having logoBlue as BackColor. This
                // fails a missing highlight as well as a stray one, and the message names the
                // button and its colour.
                Assert.True((i == speed) == (button.BackColor == AugustaSpeedMain.logoBlue), button.Name + " highlighted: " + button.BackColor);
            }
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too and takes the first match. An unknown name gives an
            // empty array, and indexing it throws.
            return (T)form.Controls.Find(name, true)[0];
        }

        static void Raise(Control control, string method, EventArgs e)
        {
            // The method name must match a non-public instance method declared on Control exactly,
            // or GetMethod returns null.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        // Opens the window as Program does, waits until its Shown work is done, runs test, and closes it: all on
        // the one thread that owns the forms.
        static void OnFormThread(Action<AugustaSpeedMain> test)
        {
            FormThread.Run(() =>
            {
                AugustaSpeedMain form = new AugustaSpeedMain();
                bool shown = false;
                form.Shown += (s, e) => shown = true;
                try
                {
                    form.Show();
                    // No Application.Run pumps messages here, so DoEvents is polled for up to ten
                    // seconds to let Shown fire.
                    DateTime until = DateTime.Now.AddSeconds(10);
                    while (!shown && DateTime.Now < until)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    Assert.True(shown, "the window was not shown");
                    test(form);
                }
                finally
                {
                    // An Exit click inside the test may already have disposed the form, so Close
                    // is only called otherwise.
                    if (!form.IsDisposed)
                        form.Close();
                    form.Dispose();
                }
            });
        }

        static class FormThread
        {
            /// <summary>
            /// One queue for the whole process, drained by the single thread started below.
            /// </summary>
            static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

            static FormThread()
            {
                Thread thread = new Thread(() =>
                {
                    // Blocks while the queue is empty and runs queued actions one at a time, in
                    // the order they were added.
                    foreach (Action action in work.GetConsumingEnumerable())
                        action();
                });
                // A background thread does not keep the test process alive after the tests end.
                thread.IsBackground = true;
                // The apartment state must be set before Start, and Windows Forms needs STA.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }

            public static void Run(Action action)
            {
                // Written on the form thread and read only after done.Wait returns, so the caller
                // sees the value the form thread stored.
                Exception failure = null;
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    work.Add(() =>
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception e)
                        {
                            failure = e;
                        }
                        // Set runs after the catch, so the waiting caller is released even when
                        // the action throws.
                        done.Set();
                    });
                    done.Wait();
                }
                if (failure != null)
                    ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }
    }
}
