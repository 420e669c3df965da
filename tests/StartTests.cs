/*
 * Runs Blocks.Start against a profile file in the temp folder and checks three things: how the
 * saved settings reach Module1 and the windows, how Module1.piStopPlug writes them back, and how
 * piNotify handles the menu, a stop during a probe and a spindle start. Each test object gets its
 * own profile path from a new GUID. Start writes the XML file only when it is given keys, so null
 * runs the start with no file at all.
 */
using System.IO;
using System.Text;
using System.Xml;
using TELVATIX.Host;
using Xunit;

namespace TELVATIX.Tests
{
    public unsafe class StartTests
    {
        private readonly string profile = Path.Combine(Path.GetTempPath(), "telvatix-start-" + System.Guid.NewGuid().ToString("N"));

        /// <summary>The start as the host calls it, with the given profile keys (none: no file).</summary>
        private void Start(string keys)
        {
            if (keys != null)
            {
                // The keys go inside the element named by Module1.ProfileSection, under a profile
                // root; Saved reads back the same shape.
                File.WriteAllText(profile + ".xml", "<profile><" + Module1.ProfileSection + ">" + keys + "</" + Module1.ProfileSection + "></profile>");
            }
            // Blocks.Start receives the path without the .xml suffix; the suffix is added here and
            // in Saved.
            Blocks.Start(profile);
        }

        private string Saved(string key)
        {
            var document = new XmlDocument();
            document.Load(profile + ".xml");
            // A missing key yields null through the null-conditional, so tests can assert on
            // whether a key is present.
            return document.DocumentElement[Module1.ProfileSection][key]?.InnerText;
        }

        [Fact]
        public void TheStartRestoresTheSavedSettingsIntoModule1AndTheWindows()
        {
            // The profile has no FROIn key, so the later assertion shows FROIn is still true after
            // the start.
            Module1.FROIn = true;
            Start("<MaxStepRate>3</MaxStepRate><IndexPrescale>7</IndexPrescale><WindowsAlwaysOnTop>1</WindowsAlwaysOnTop><UnitAnIn2>1</UnitAnIn2><UserDROAnIn1>1500</UserDROAnIn1><UserDROAnOut2>2000</UserDROAnOut2><MotorAxis3>4</MotorAxis3>");
            // The saved 3 comes back as 2, and piStopPlug writes 1 back as "2". The file therefore
            // holds one more than the value, and the rate combo shows the value as its index.
            Assert.Equal(2, Module1.MaxStepRate);
            Assert.Equal(7, Module1.IndexPrescale);
            Assert.True(Module1.FROIn);
            Assert.True(MG.xyzDemoDialog.WindowsAlwaysOnTop.Checked);
            Assert.Equal(1, MG.xyzDemoDialog.comboBox3.SelectedIndex);
            Assert.Equal(2, MG.UC3005lpt.comboBox1.SelectedIndex);
            Assert.Equal("7", MG.MK44A.textBox1.Text);
            // One saved number can fill several windows: UserDROAnOut2 of 2000 appears in both the
            // demo dialog and MG.UC300stepperio.
            Assert.Equal("1500", MG.xyzDemoDialog.textBox2.Text);
            Assert.Equal("2000", MG.xyzDemoDialog.textBox7.Text);
            Assert.Equal("2000", MG.UC300stepperio.textBox5.Text);
            Assert.Equal(1500, Module1.UserDROAnIn1);
            Assert.Equal(4, MG.UC300stepperio.comboBox13.SelectedIndex);
            Assert.True(Module1.ParamLoad);
        }

        [Fact]
        public void PiStopPlugWritesEveryKeyAndSkipsADroNumberOfZero()
        {
            Start("<UserDROAnIn1>1234</UserDROAnIn1>");
            // UserDROAnIn1 is zeroed while the file holds 1234. The saved 1234 must survive,
            // because a DRO number of 0 is not written.
            Module1.MaxStepRate = 1;
            Module1.UserDROAnIn1 = 0;
            Module1.UserDROAnOut3 = 1111;
            // Index 1 of this combo is expected to be saved as MotorDirNegate1 of "1".
            MG.UC300stepperio.comboBox21.SelectedIndex = 1;
            Module1.piStopPlug();
            Assert.Equal("2", Saved("MaxStepRate"));
            Assert.Equal("1234", Saved("UserDROAnIn1"));
            Assert.Equal("1111", Saved("UserDROAnOut3"));
            Assert.Equal("1", Saved("MotorDirNegate1"));
            // These keys were never in the file, so each non-null result shows that piStopPlug
            // writes them fresh.
            foreach (string key in new[] { "IndexPrescale", "MotorResting4", "WindowsAlwaysOnTop", "SROIn", "FROIn", "SPindleAnalogOut", "UnitAnIn1", "UnitAnOut4" })
            {
                Assert.NotNull(Saved(key));
            }
        }

        [Fact]
        public void PiStopPlugLeavesAMissingProfileAlone()
        {
            Start(null);
            Module1.piStopPlug();
            // With no profile file at the start, piStopPlug must not create one.
            Assert.False(File.Exists(profile + ".xml"));
        }

        [Fact]
        public void SetMachErrorSetsTheHostsErrorTextGrowingItWhenLonger()
        {
            Start(null);
            // The text is passed as a NUL-terminated ASCII string, pinned for the call.
            fixed (byte* text = Encoding.ASCII.GetBytes("Spindle fault\0"))
            {
                Module1.SetMachError((sbyte*)text);
            }
            Assert.Equal("Spindle fault", HostMemory.ErrorText());
            // The int at Planner 1161996 is read before the longer text is set; it must differ
            // after the 100-character text.
            int room = *(int*)(HostMemory.Planner + 1161996);
            string longer = new string('x', 100);
            fixed (byte* text = Encoding.ASCII.GetBytes(longer + "\0"))
            {
                Module1.SetMachError((sbyte*)text);
            }
            Assert.Equal(longer, HostMemory.ErrorText());
            Assert.NotEqual(room, *(int*)(HostMemory.Planner + 1161996));
            // An empty string is accepted and leaves the host's text empty.
            fixed (byte* text = Encoding.ASCII.GetBytes("\0"))
            {
                Module1.SetMachError((sbyte*)text);
            }
            Assert.Equal("", HostMemory.ErrorText());
        }

        [Theory]
        [InlineData(5)]
        [InlineData(10)]
        [InlineData(4)]
        [InlineData(1)]
        public void TheMenuOpensTheWindowOfTheBoardType(int board)
        {
            Start(null);
            Module1.MBNUM = board;
            Module1.piNotify(Module1.menuStart);
            System.Windows.Forms.Form[] windows = { MG.UC300stepperio, MG.UC3005lpt, MG.MK44A, MG.xyzDemoDialog };
            // MBNUM 5, 10 and 4 pick MG.UC300stepperio, MG.UC3005lpt and MG.MK44A in that order,
            // and 1 picks MG.xyzDemoDialog. Every other window must stay hidden.
            int shown = board == 5 ? 0 : board == 10 ? 1 : board == 4 ? 2 : 3;
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(i == shown, windows[i].Visible);
            }
            // The shown window must also have a title.
            Assert.NotEqual("", windows[shown].Text);
        }

        [Fact]
        public void AStopDuringAProbeEndsTheProbeInsteadOfStopping()
        {
            Start(null);
            Module1.Stop = false;
            Module1.ProbeJB = true;
            // With ProbeJB set, notification 19 ends the probe instead: ProbeEnd is set,
            // ProbeDecLoad becomes 1, and Stop stays false.
            Module1.piNotify(19);
            Assert.True(Module1.ProbeEnd);
            Assert.Equal(1, Module1.ProbeDecLoad);
            Assert.False(Module1.Stop);
            Module1.ProbeJB = false;
            *(int*)(HostMemory.Engine + 166492) = 1;
            // With no probe, notification -1 sets Stop and PRGRUN and clears the Engine int at
            // 166492 that was set to 1 above.
            Module1.piNotify(-1);
            Assert.True(Module1.Stop);
            Assert.True(Module1.PRGRUN);
            Assert.Equal(0, *(int*)(HostMemory.Engine + 166492));
        }

        [Fact]
        public void SpindleOnWithADirectionChangeInsertsTheDwell()
        {
            Start(null);
            Module1.SPon = true;
            Module1.SpindleDir = 0;
            *(int*)(HostMemory.Planner + 1176604) = 1;
            *(double*)(HostMemory.Planner + 1176952) = 2.0;
            // The 2.0 at Planner 1176952 is expected to come out as an engine dwell of 1800. That
            // is the same 200 taken off as when PiDoDwell turns 1.5 s into 1300.
            Module1.piNotify(3);
            Assert.True(Module1.SpindleOn);
            Assert.Equal(1800, *(int*)(HostMemory.Engine + 166476));
        }
    }
}
