using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace TELVATIX.Tests
{
    /// <summary>The board link through Module1, against the board stand-in over UDP.</summary>
    public unsafe class BoardLinkTests : IDisposable
    {
        /// <summary>
        /// Static, so the one handle made by Module1.CreateMutexA on the first Start is reused by
        /// every later test instance.
        /// </summary>
        private static void* mutex;

        /// <summary>
        /// Null if Start never assigned it, or after a test disposes and clears it itself, which is
        /// why Dispose uses ?.
        /// </summary>
        private BoardProcess board;

        /// <summary>Fresh blocks and flags, a board started with the arguments, the link opened to it.</summary>
        private void Start(string arguments = "")
        {
            Blocks.Reset();
            if (mutex == null)
            {
                mutex = Module1.CreateMutexA(null, 0, null);
            }
            Module1.write_mutex = mutex;
            // Module1's statics keep their values between tests, so each test starts with these
            // all false.
            Module1.ParamLoad = Module1.Stop = Module1.Probe = Module1.ProbeEnd = false;
            Module1.HomeRun = Module1.ProbeJB = Module1.SPon = Module1.ETHBusy = false;
            Module1.SpindleDir = 0;
            Module1.GetDro = null;
            Module1.SetDro = null;
            board = new BoardProcess(arguments);
            Module1.BoardAddress = "127.0.0.1";
            Module1.BoardPort = board.Port;
            Module1.ETHConnect();
        }

        public void Dispose()
        {
            board?.Dispose();
            // Start clears them too; clearing here keeps callbacks that capture one test's
            // dictionary from outliving that test.
            Module1.GetDro = null;
            Module1.SetDro = null;
        }

        /// <summary>Runs piUpdate until the condition holds, for at most the given time.</summary>
        private static bool Until(Func<bool> condition, int milliseconds = 3000)
        {
            // The condition is checked after each piUpdate, so even a zero limit gives one round.
            // A timeout returns false rather than throwing, so a test can assert that something
            // stayed unchanged.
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
            while (clock.ElapsedMilliseconds < milliseconds);
            return false;
        }

        private static int Position(int axis) => *(int*)(Blocks.Engine + 163920 + 96 * axis);

        /// <summary>Asks the board what it holds (command 7): status, parameter table at 68, offsets after it.</summary>
        private byte[] Report()
        {
            using (var udp = new UdpClient())
            {
                // Without an answer within 1000 ms, Receive throws instead of hanging the test.
                udp.Client.ReceiveTimeout = 1000;
                udp.Connect(IPAddress.Loopback, board.Port);
                byte[] packet = Module1.ETHPacket(7, 1, new byte[0]);
                udp.Send(packet, packet.Length);
                IPEndPoint remote = null;
                byte[] reply = udp.Receive(ref remote);
                fixed (byte* data = reply)
                {
                    Assert.True(Module1.CodeKi(data, reply.Length));
                }
                return reply;
            }
        }

        [Fact]
        public void PiUpdateBringsInputsOutputsAndAnalogsFromTheBoard()
        {
            // Input word 3 has bits 0 and 1 set, so the test expects port 1 pin 1 high and pin 3
            // low; after the board is told 4 (bit 2 only), the reverse.
            Start("--type 0 --inputs 3,0,0,0");
            Blocks.Input(2, 1, 1);
            Blocks.Input(3, 1, 3);
            Blocks.Output(8, 1, 15);
            Module1.UserDROAnOut1 = 1100;
            Module1.UserDROAnIn1 = 1200;
            var dros = new Dictionary<short, double>();
            Module1.GetDro = dro => dro == 1100 ? 2000 : 0;
            Module1.SetDro = (dro, value) => dros[dro] = value;
            // Spindle on: the board's relay (output word 1, bit 0) is port 1 pin 15's output.
            Module1.piNotify(3);
            Module1.piUpdate();
            Assert.Equal(1, Blocks.Engine[164592 + 2 * 16 + 4]);
            Assert.Equal(0, Blocks.Engine[164592 + 3 * 16 + 4]);
            Assert.Equal(1, Blocks.Engine[165440 + 8 * 5 + 4]);
            Assert.True(Module1.SPon);
            Assert.Equal(1995, dros[1200]);
            board.Type("inputs 4 0 0 0");
            Assert.True(Until(() => Blocks.Engine[164592 + 3 * 16 + 4] == 1));
            Assert.Equal(0, Blocks.Engine[164592 + 2 * 16 + 4]);
        }

        [Fact]
        public void PiUpdateReadsTheMk44PortFourPinsAboveFifteen()
        {
            // 4096 is bit 12 of the first input word and 128 is bit 7 of the third; with board
            // type 4 the test expects them on port 4 pins 16 and 25.
            Start("--type 4 --inputs 4096,0,128,0");
            Blocks.Input(2, 4, 16);
            Blocks.Input(3, 4, 25);
            Assert.True(Until(() => Blocks.Engine[164592 + 2 * 16 + 4] == 1 && Blocks.Engine[164592 + 3 * 16 + 4] == 1));
        }

        [Fact]
        public void TheParameterLoadSendsTheMappedPinsAndRefusedOnesAsUnmapped()
        {
            Start("--type 10");
            Assert.True(Until(() => Module1.MBNUM == 10));
            Blocks.Axis(0, 2, 5, 2, 12);
            Blocks.Input(1, 1, 15);
            Blocks.Input(4, 2, 5);
            Blocks.Output(7, 2, 1);
            Module1.MaxStepRate = 2;
            Module1.IndexPrescale = 300;
            Module1.CheckNegate(3);
            Module1.piUpdate();
            byte[] table = Report();
            // Axis 0's step pin, port 2 pin 5, goes out in KonvOut form at 68. Its dir pin, port 2
            // pin 12, and input slot 4, port 2 pin 5, are expected as 0.
            Assert.Equal(Module1.KonvOut(5, 2), table[68]);
            Assert.NotEqual(0, table[68]);
            Assert.Equal(0, table[69]);
            Assert.Equal(Module1.KonvInp(15, 1), table[68 + 12 + 1]);
            Assert.Equal(0, table[68 + 12 + 4]);
            Assert.Equal(10, table[68 + 64 + 7]);
            Assert.Equal(2, table[68 + 94]);
            // High byte first: 300 is 0x012C, so byte 95 holds 1 and byte 96 holds 44.
            Assert.Equal(300, table[68 + 95] << 8 | table[68 + 96]);
            Assert.Equal(1, table[68 + 101 + 3]);
            // This second call comes after the table was read, so none of the checks above see it.
            Module1.CheckNegate(3);
        }

        [Fact]
        public void PiJogOnMovesTheAxisAndPiJogOffStopsIt()
        {
            Start();
            Module1.piJogOn(1, 0, 5.0);
            Assert.Equal(1, Blocks.Engine[96 + 163956]);
            Assert.True(Module1.injog);
            Assert.True(Until(() => Position(1) > 0 && Module1.HRUN));
            Module1.piJogOff(1);
            Assert.Equal(0, Blocks.Engine[96 + 163956]);
            Assert.False(Module1.injog);
            Module1.piUpdate();
            // Two readings 50 ms apart, each after a piUpdate, must match, which shows that the
            // axis stopped and not just that the jog byte was cleared.
            int stopped = Position(1);
            Thread.Sleep(50);
            Module1.piUpdate();
            Assert.Equal(stopped, Position(1));
            Assert.False(Module1.HRUN);
        }

        [Fact]
        public void PiHomeEndsWithTheAxisAndItsSlaveHomedAtZero()
        {
            Start();
            *(int*)(Blocks.Engine + 163920) = 500;
            Module1.piPurge(1);
            Blocks.Engine[164297] = 1;
            *(int*)(Blocks.Engine + 164300) = 0;
            // Byte 166553 + 3 is axis 3's homed flag as show prints it. The test expects piHome(0)
            // to clear it at once and to set it again, with axis 0's, when homing ends.
            Blocks.Engine[166556] = 1;
            Module1.piHome(0);
            Assert.True(Module1.HomeRun);
            Assert.Equal(0, Blocks.Engine[166556]);
            Module1.piUpdate();
            Assert.Equal(500, Position(0));
            Assert.True(Until(() => !Module1.HomeRun));
            Assert.Equal(0, Position(0));
            Assert.Equal(1, Blocks.Engine[166553]);
            Assert.Equal(1, Blocks.Engine[166556]);
            Assert.Equal(0, Blocks.Engine[163964]);
            Assert.Equal(0, Blocks.Engine[166784]);
        }

        [Fact]
        public void PiPurgeSendsThePositionsAndOffsets()
        {
            Start();
            // With byte 166633 set, the test expects axis 0's value sent by piPurge to come from
            // the int at 167096 (1234), not from its position field.
            Blocks.Engine[166633] = 1;
            *(int*)(Blocks.Engine + 167096) = 1234;
            *(int*)(Blocks.Engine + 164016) = 77;
            Module1.piPurge(3);
            Assert.Equal(1234, Module1.Xp16);
            *(int*)(Blocks.Engine + 163920) = 0;
            *(int*)(Blocks.Engine + 164016) = 0;
            // Both positions were zeroed just above, so reading 1234 and 77 afterwards shows the
            // values came back from the board.
            Module1.piUpdate();
            Assert.Equal(1234, Position(0));
            Assert.Equal(77, Position(1));
            byte[] report = Report();
            Assert.Equal(1234, Module1.Get32(report, 68 + 209));
            Assert.Equal(77, Module1.Get32(report, 68 + 209 + 4));
        }

        [Fact]
        public void PiProbeEndsOnTheBoardsReportOrOnAStop()
        {
            Start();
            Module1.piProbe();
            // The first probe is left to end on its own within Until's limit; the second is cut
            // short by piNotify(19).
            Module1.piUpdate();
            Assert.True(Module1.ProbeJB);
            Assert.True(Until(() => !Module1.ProbeJB));
            Module1.piProbe();
            Module1.piUpdate();
            Assert.True(Module1.ProbeJB);
            Module1.piNotify(19);
            Assert.True(Module1.ProbeEnd);
            Module1.piUpdate();
            Assert.False(Module1.ProbeJB);
            Assert.False(Module1.ProbeEnd);
            Assert.False(Module1.Stop);
        }

        [Fact]
        public void ADwellEndsOncePiUpdateSeesItsTimePassed()
        {
            Start();
            var clock = Stopwatch.StartNew();
            Module1.piDoDwell(0.45);
            Module1.piUpdate();
            // After one piUpdate, the int at 166476 (show's dwell) must read 250, and it must
            // reach 0 no sooner than 250 ms after the dwell began.
            Assert.Equal(250, *(int*)(Blocks.Engine + 166476));
            Assert.True(Until(() => *(int*)(Blocks.Engine + 166476) == 0));
            Assert.True(clock.ElapsedMilliseconds >= 250);
        }

        [Fact]
        public void PiResetStopsTheBoardAndReloadsItsParameters()
        {
            Start();
            Module1.piJogOn(2, 1, 5.0);
            Assert.True(Until(() => Module1.HRUN && Position(2) < 0));
            Module1.IndexPrescale = 9;
            Module1.piReset();
            Module1.piUpdate();
            Assert.False(Module1.ParamLoad);
            Assert.False(Module1.Stop);
            Module1.piUpdate();
            Assert.False(Module1.HRUN);
            int stopped = Position(2);
            Assert.True(stopped < 0);
            Thread.Sleep(30);
            Module1.piUpdate();
            Assert.Equal(stopped, Position(2));
            // Byte 96 is IndexPrescale's low byte, so reading 9 shows the reset sent the
            // parameters again with the new value.
            Assert.Equal(9, Report()[68 + 96]);
            // Set back because the value is a Module1 static that the following tests would
            // otherwise load.
            Module1.IndexPrescale = 1;
        }

        [Fact]
        public void AReplyWithABadChecksumLeavesTheFieldsAsTheyWere()
        {
            Start("--inputs 1,0,0,0");
            Assert.True(Until(() => Module1.INPA == 1));
            board.Type("badsum on");
            board.Type("inputs 2 0 0 0");
            // While the board's replies fail the check, INPA must stay 1 and USBconnect must stay
            // set for the full 300 ms.
            Assert.False(Until(() => Module1.INPA != 1 || !Module1.USBconnect, 300));
            board.Type("badsum off");
            Assert.True(Until(() => Module1.INPA == 2));
        }

        [Fact]
        public void ASilentBoardNeitherBlocksNorChangesTheFields()
        {
            Start("--type 4");
            Assert.True(Until(() => Module1.MBNUM == 4));
            board.Dispose();
            board = null;
            Module1.INPA = 5;
            *(int*)(Blocks.Engine + 163920) = 42;
            var clock = Stopwatch.StartNew();
            Module1.piUpdate();
            Module1.piJogOn(0, 0, 1.0);
            Module1.piUpdate();
            // With nothing answering, two piUpdate calls and a jog start must take under a second
            // together and leave MBNUM, INPA, USBconnect and axis 0's position as set.
            Assert.True(clock.ElapsedMilliseconds < 1000);
            Assert.Equal(4, Module1.MBNUM);
            Assert.Equal(5, Module1.INPA);
            Assert.True(Module1.USBconnect);
            Assert.Equal(42, Position(0));
        }
    }
}
