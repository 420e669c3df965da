/*
 * Works the windows that Blocks.Start creates through their controls and checks the Module1
 * values, the parameter table and the grids that follow. Setting Text, SelectedIndex or Checked
 * runs the handlers directly. Dismissing closes the message boxes a handler opens, and Raise calls
 * the grid's protected raisers by reflection. The monitor test connects to a BoardProcess and
 * keeps polling piUpdate through Until until the grid shows what the board sent.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TELVATIX.Host;
using Xunit;

namespace TELVATIX.Tests
{
    /// <summary>The windows as the start creates them, worked through their controls under Xvfb.</summary>
    public unsafe class WindowTests : IDisposable
    {
        private readonly string profile = Path.Combine(Path.GetTempPath(), "telvatix-window-" + Guid.NewGuid().ToString("N"));

        private BoardProcess board;

        public void Dispose()
        {
            board?.Dispose();
            foreach (Form window in new Form[] { MG.xyzDemoDialog, MG.UC3005lpt, MG.MK44A, MG.UC300stepperio })
            {
                // The null-conditional skips windows that were never created; Close only hides
                // them, as the first test checks.
                window?.Close();
            }
        }

        /// <summary>Runs the action, closing each message box it opens; returns how many it opened.</summary>
        private static int Dismissing(Action action)
        {
            int shown = 0;
            // The timer ticks through the message loop that a message box keeps running while it
            // is modal, so the box is found and closed while action is still blocked inside it.
            using (var timer = new System.Windows.Forms.Timer { Interval = 20 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToArray takes a copy first, because closing a form changes
                    // Application.OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        shown++;
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        /// <summary>A window with the controls every window has: step rate, prescaler, first analog-in DRO number.</summary>
        private static (Form window, ComboBox rate, TextBox prescaler, TextBox dro) Window(int board)
        {
            // Types 5, 10 and 4 have their own windows, and every other value falls to the demo
            // dialog.
            switch (board)
            {
                case 5: return (MG.UC300stepperio, MG.UC300stepperio.comboBox1, MG.UC300stepperio.textBox1, MG.UC300stepperio.textBox2);
                case 10: return (MG.UC3005lpt, MG.UC3005lpt.comboBox1, MG.UC3005lpt.textBox1, MG.UC3005lpt.textBox2);
                case 4: return (MG.MK44A, MG.MK44A.comboBox1, MG.MK44A.textBox1, MG.MK44A.textBox2);
                default: return (MG.xyzDemoDialog, MG.xyzDemoDialog.comboBox1, MG.xyzDemoDialog.textBox1, MG.xyzDemoDialog.textBox2);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(10)]
        [InlineData(4)]
        [InlineData(5)]
        public void EachWindowsPrescalerDroNumberStepRateAndCloseDoTheirJobs(int type)
        {
            Module1.MaxStepRate = 0;
            Module1.IndexPrescale = 1;
            Module1.UserDROAnIn1 = 0;
            Blocks.Start(profile);
            var (window, rate, prescaler, dro) = Window(type);
            prescaler.Text = "25";
            Assert.Equal(25, Module1.IndexPrescale);
            // Emptying the prescaler opens one message box and puts 1 back, both in the box and in
            // IndexPrescale.
            Assert.Equal(1, Dismissing(() => prescaler.Text = ""));
            Assert.Equal("1", prescaler.Text);
            Assert.Equal(1, Module1.IndexPrescale);
            dro.Text = "1500";
            Assert.Equal(1500, Module1.UserDROAnIn1);
            // 1500 is accepted with the normal background. 2256 is refused: UserDROAnIn1 falls to
            // 0 and the box turns red.
            Assert.Equal(SystemColors.Window, dro.BackColor);
            dro.Text = "2256";
            Assert.Equal(0, Module1.UserDROAnIn1);
            Assert.Equal(Color.Red, dro.BackColor);
            // The step rate changes only in the shown window, after its restart warning.
            Module1.ParamLoad = false;
            Module1.MBNUM = type;
            Module1.piNotify(Module1.menuStart);
            // Index 1 raises one restart warning, sets MaxStepRate to 1 and ParamLoad to true, and
            // writes 1 into the Engine byte at 166367.
            Assert.Equal(1, Dismissing(() => rate.SelectedIndex = 1));
            Assert.Equal(1, Module1.MaxStepRate);
            Assert.True(Module1.ParamLoad);
            Assert.Equal(1, Blocks.Engine[166367]);
            // Seven 8-byte doubles from Planner 2384280 must each read 50000.0 after the change.
            for (int i = 0; i < 7; i++)
            {
                Assert.Equal(50000.0, *(double*)(Blocks.Planner + 2384280 + i * 8));
            }
            window.Close();
            Assert.False(window.Visible);
            Assert.False(window.IsDisposed);
        }

        [Fact]
        public void TheDemoDialogsUnitsCheckBoxesAlwaysOnTopAndEncoderPinAreKept()
        {
            Blocks.Start(profile);
            XYZDemoDialog dialog = MG.xyzDemoDialog;
            // comboBox2 index 2 lands in UnitAnIn1, and comboBox9 index 1 lands in UnitAnOut4.
            dialog.comboBox2.SelectedIndex = 2;
            dialog.comboBox9.SelectedIndex = 1;
            Assert.Equal(2, Module1.UnitAnIn1);
            Assert.Equal(1, Module1.UnitAnOut4);
            CheckBox[] boxes = { dialog.checkBox1, dialog.checkBox2, dialog.checkBox3, dialog.checkBox4, dialog.checkBox5, dialog.checkBox7, dialog.WindowsAlwaysOnTop };
            foreach (CheckBox box in boxes)
            {
                // Each box is flipped from whatever the start loaded, so the check holds either
                // way.
                box.Checked = !box.Checked;
            }
            // The boxes pair in order with SROIn, FROIn, SpindleAnalogOut, IPFE,
            // DereferenceAxisOnEstop, THCDwellEnable and WinAlwOnTop.
            Assert.Equal(new[] { Module1.SROIn, Module1.FROIn, Module1.SpindleAnalogOut, Module1.IPFE, Module1.DereferenceAxisOnEstop, Module1.THCDwellEnable, Module1.WinAlwOnTop }, boxes.Select(b => b.Checked));
            Assert.Equal(dialog.WindowsAlwaysOnTop.Checked, dialog.TopMost);
            dialog.checkBox6.Checked = true;
            dialog.comboBox11.SelectedIndex = 2;
            dialog.comboBox12.SelectedIndex = 4;
            dialog.textBox10.Text = "13";
            Assert.True(Module1.EncEnable);
            Assert.Equal(new[] { 2, 4, 13 }, new[] { Module1.EncPortA, Module1.EncPortB, Module1.EncIndexPin });
            // ParamTable holds the encoder settings at bytes 97 to 100: enable 1, port A 2, port B
            // 4, then index pin 13.
            byte[] table = Module1.ParamTable();
            Assert.Equal(new byte[] { 1, 2, 4, 13 }, table.Skip(97).Take(4));
        }

        /// <summary>Raises one of the grid's events through the grid's own protected raiser.</summary>
        private static void Raise(DataGridView grid, string raiser, params object[] arguments)
        {
            // GetMethod returns null for a wrong name, and Invoke on null then throws, so a
            // misspelt raiser fails the test.
            typeof(DataGridView).GetMethod(raiser, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(grid, arguments);
        }

        [Fact]
        public void ThePinGridsNegateAndFunctionEditsAreWhatTheParameterLoadSends()
        {
            Blocks.Start(profile);
            DataGridView grid = MG.xyzDemoDialog.dataGridView1;
            // Row i is expected to edit PinNegate[i] and PinFunction[i].
            Assert.Equal(54, grid.Rows.Count);
            bool negated = Module1.PinNegate[6];
            grid.CurrentCell = grid[3, 6];
            // A left click in column 3 flips the negation and swaps the cell's value between
            // Bekapcs and Kikapcs.
            Raise(grid, "OnCellMouseClick", new DataGridViewCellMouseEventArgs(3, 6, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            Assert.Equal(!negated, Module1.PinNegate[6]);
            Assert.Same(negated ? MG.xyzDemoDialog.Kikapcs : MG.xyzDemoDialog.Bekapcs, grid[3, 6].Value);
            Module1.MBNUM = 1;
            Module1.piNotify(Module1.menuStart);
            grid.CurrentCell = grid[4, 9];
            Assert.True(grid.BeginEdit(false));
            ((ComboBox)grid.EditingControl).SelectedItem = "Home";
            grid.EndEdit();
            Assert.Equal(4, Module1.PinFunction[9]);
            byte[] table = Module1.ParamTable();
            // Negations start at table byte 101 and functions at 155, which is 101 plus the 54
            // rows.
            Assert.Equal(negated ? 0 : 1, table[101 + 6]);
            Assert.Equal(4, table[155 + 9]);
            // The grid's data error for a function it cannot show, raised as the grid raises it
            // when it formats the cell for display (Mono's combo cell does not check its value).
            grid[4, 12].Value = "Bogus";
            Raise(grid, "OnDataError", false, new DataGridViewDataErrorEventArgs(new ArgumentException(), 4, 12, DataGridViewDataErrorContexts.Formatting | DataGridViewDataErrorContexts.Display));
            // The grid's data-error handler puts "None" in place of a value the combo cannot show.
            Assert.Equal("None", grid[4, 12].Value);
        }

        [Fact]
        public void DisablingAndEnablingThePinGridGivesItsLooks()
        {
            Blocks.Start(profile);
            DataGridView grid = MG.xyzDemoDialog.dataGridView1;
            // Disabling greys the cells, turns off header visual styles and drops the current
            // cell; enabling restores the colours and the header styles.
            grid.Enabled = false;
            Assert.Equal(SystemColors.GrayText, grid.DefaultCellStyle.ForeColor);
            Assert.Equal(SystemColors.Control, grid.DefaultCellStyle.BackColor);
            Assert.False(grid.EnableHeadersVisualStyles);
            Assert.Null(grid.CurrentCell);
            grid.Enabled = true;
            Assert.Equal(SystemColors.ControlText, grid.DefaultCellStyle.ForeColor);
            Assert.Equal(SystemColors.Window, grid.DefaultCellStyle.BackColor);
            Assert.True(grid.EnableHeadersVisualStyles);
        }

        /// <summary>The board type, a pin of its window, and the input word and bit the pin reads.</summary>
        [Theory]
        [InlineData(1, 1, 13, 2, 0)]
        [InlineData(10, 4, 13, 0, 0)]
        [InlineData(4, 3, 12, 0, 3)]
        [InlineData(5, 1, 1, 1, 6)]
        public void EachMonitorRowFollowsItsInputWordAndIsIdleHighWhileDisconnected(int type, int port, int pin, int word, int bit)
        {
            Blocks.Start(profile);
            // With USBconnect false and no board connected, every row must show "1" in column 3.
            Module1.USBconnect = false;
            Module1.MBNUM = type;
            Module1.piUpdate();
            DataGridView grid = type == 5 ? MG.UC300stepperio.monitorGrid : type == 10 ? MG.UC3005lpt.monitorGrid : type == 4 ? MG.MK44A.monitorGrid : MG.xyzDemoDialog.monitorGrid;
            Assert.NotEmpty(grid.Rows);
            Assert.All(grid.Rows.Cast<DataGridViewRow>(), row => Assert.Equal("1", row.Cells[3].Value));
            // Rows are matched by port in column 0, pin in column 1 and "In" in column 2, and
            // exactly one must match.
            DataGridViewRow shown = grid.Rows.Cast<DataGridViewRow>().Single(r => (int)r.Cells[0].Value == port && (int)r.Cells[1].Value == pin && (string)r.Cells[2].Value == "In");
            board = new BoardProcess("--type " + type + " --inputs 0,0,0,0");
            Module1.BoardPort = board.Port;
            Module1.ETHConnect();
            // The board starts with all words at 0, so after ETHConnect the row must fall to "0"
            // once piUpdate has refreshed the grid.
            Assert.True(Until(() => "0".Equals(shown.Cells[3].Value)));
            int[] words = new int[4];
            // Only one bit of one word is set; for type 4, word 0 becomes 1 << 3 = 8 for port 3
            // pin 12. Only that In row may turn to "1".
            words[word] = 1 << bit;
            board.Type("inputs " + string.Join(" ", words));
            Assert.True(Until(() => "1".Equals(shown.Cells[3].Value)));
            Assert.All(grid.Rows.Cast<DataGridViewRow>().Where(r => r != shown && (string)r.Cells[2].Value == "In"), row => Assert.Equal("0", row.Cells[3].Value));
        }

        private static bool Until(Func<bool> condition)
        {
            // Polls for at most about 3 seconds, 10 ms apart, calling piUpdate before each check.
            // On time-out it returns false, so the caller's assertion fails.
            var clock = Stopwatch.StartNew();
            do
            {
                Module1.piUpdate();
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            while (clock.ElapsedMilliseconds < 3000);
            return false;
        }
    }
}
