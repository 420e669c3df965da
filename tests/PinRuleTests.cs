/*
 * Checks Module1's pin rules, which are chosen by MBNUM: which ports and pins the step, direction,
 * output and input checks accept, how KonvInp, KonvOut and PPToL map a port and pin, and the
 * CommCheck and AnalKonv conversions. Blocks.Axis, Blocks.Output and Blocks.Input write the
 * records that the checks read.
 */
using Xunit;

namespace TELVATIX.Tests
{
    public unsafe class PinRuleTests
    {
        /// <summary>
        /// For MBNUM 10, port 1 pin 14 passes and pin 2 fails. For 4, port 1 pin 5 and port 5 pin
        /// 30 pass. For 0, port 1 passes up to pin 41 and port 2 fails.
        /// </summary>
        [Theory]
        [InlineData(10, 1, 14, true)]
        [InlineData(10, 1, 2, false)]
        [InlineData(10, 2, 5, true)]
        [InlineData(10, 6, 1, false)]
        [InlineData(4, 1, 5, true)]
        [InlineData(4, 2, 5, false)]
        [InlineData(4, 5, 30, true)]
        [InlineData(4, 5, 20, false)]
        [InlineData(0, 1, 41, true)]
        [InlineData(0, 1, 42, false)]
        [InlineData(0, 2, 3, false)]
        public void StepDirAndOutputPinsFollowTheBoardType(int board, int port, int pin, bool allowed)
        {
            Blocks.Reset();
            Module1.MBNUM = board;
            // One port and pin go to step, direction and output alike, so all three checks must
            // agree.
            Blocks.Axis(1, port, pin, port, pin);
            Blocks.Output(7, port, pin);
            Assert.Equal(allowed, Module1.StepCheck(1));
            Assert.Equal(allowed, Module1.DirCheck(1));
            Assert.Equal(allowed, Module1.OutCheck(7));
        }

        [Fact]
        public void DisabledRecordsAreRefused()
        {
            Blocks.Reset();
            Module1.MBNUM = 0;
            // With the Engine byte at 163955 cleared, axis 0 is refused even though the bytes
            // beside it are set.
            Blocks.Engine[163955] = 0;
            Blocks.Engine[163930] = 1;
            Blocks.Engine[163928] = 2;
            Assert.False(Module1.StepCheck(0));
            Assert.False(Module1.OutCheck(7));
            Blocks.Input(3, 1, 2);
            // Input records sit 16 bytes apart starting at 164592. Clearing the first byte of
            // input 3's record, which was written valid just above, makes the check refuse it.
            Blocks.Engine[164592 + 3 * 16] = 0;
            Assert.False(Module1.InpCheck(3));
        }

        [Theory]
        [InlineData(10, 1, 15, true)]
        [InlineData(10, 2, 5, false)]
        [InlineData(10, 3, 12, true)]
        [InlineData(4, 1, 5, false)]
        [InlineData(4, 4, 33, true)]
        [InlineData(0, 1, 54, true)]
        [InlineData(0, 1, 55, false)]
        [InlineData(0, 1, 0, false)]
        [InlineData(0, 0, 5, false)]
        public void InputPinsFollowTheBoardType(int board, int port, int pin, bool allowed)
        {
            Blocks.Reset();
            Module1.MBNUM = board;
            Blocks.Input(2, port, pin);
            Assert.Equal(allowed, Module1.InpCheck(2));
        }

        /// <summary>
        /// Each row gives the board, port and pin, then the expected KonvInp and KonvOut. A 0 is
        /// expected where the pin has no mapping that way; for example, board 10 port 2 pin 1 maps
        /// out to 10 but in to 0.
        /// </summary>
        [Theory]
        [InlineData(10, 2, 1, 0, 10)]
        [InlineData(10, 4, 13, 1, 0)]
        [InlineData(4, 3, 15, 1, 0)]
        [InlineData(4, 4, 33, 16, 0)]
        [InlineData(0, 1, 40, 40, 40)]
        [InlineData(0, 2, 40, 0, 0)]
        public void KonvInpAndKonvOutMapPortAndPin(int board, int port, int pin, int input, int output)
        {
            Module1.MBNUM = board;
            Assert.Equal(input, Module1.KonvInp(pin, port));
            Assert.Equal(output, Module1.KonvOut(pin, port));
        }

        [Fact]
        public void TheBoardHelpersAgreeWithTheGeneralTables()
        {
            Module1.MBNUM = 4;
            // For board 4 over pins 1 to 33, and for board 10 over pins 1 to 17, on ports 1 to 5,
            // the board helpers must return exactly the general results.
            for (int port = 1; port <= 5; port++)
            {
                for (int pin = 1; pin <= 33; pin++)
                {
                    Assert.Equal(Module1.KonvInp(pin, port), Module1.MK44KonvInp(pin, port));
                    Assert.Equal(Module1.KonvOut(pin, port), Module1.MK44KonvOut(pin, port));
                }
            }
            Module1.MBNUM = 10;
            for (int port = 1; port <= 5; port++)
            {
                for (int pin = 1; pin <= 17; pin++)
                {
                    Assert.Equal(Module1.KonvInp(pin, port), Module1.LPTKonvInp(pin, port));
                    Assert.Equal(Module1.KonvOut(pin, port), Module1.LPTKonvOut(pin, port));
                }
            }
        }

        /// <summary>
        /// Indices continue across ports. Port 1 pins 2 to 15 give 1 to 13, with pin 14 giving 0;
        /// port 2 pin 10 gives 14; port 5 pin 15 gives 49; port 0 gives 0.
        /// </summary>
        [Theory]
        [InlineData(1, 2, 1)]
        [InlineData(1, 15, 13)]
        [InlineData(2, 10, 14)]
        [InlineData(3, 15, 23)]
        [InlineData(4, 13, 35)]
        [InlineData(5, 15, 49)]
        [InlineData(1, 14, 0)]
        [InlineData(0, 2, 0)]
        public void PPToLRunsThePortsOneAfterAnother(int port, int pin, int index)
        {
            Assert.Equal(index, Module1.PPToL(pin, port));
        }

        /// <summary>
        /// An unlisted code such as 1841 maps to 0.
        /// </summary>
        [Theory]
        [InlineData(1839, 1)]
        [InlineData(3120, 12)]
        [InlineData(4143, 13)]
        [InlineData(7472, 40)]
        [InlineData(1841, 0)]
        public void CommCheckMapsTheAnswerCodes(int code, int number)
        {
            Assert.Equal(number, Module1.CommCheck(code));
        }

        /// <summary>
        /// Hi 15 with lo 255 gives the full 4095, hi 1 with lo 0 gives 246, and hi 0 with lo 5
        /// gives 0.
        /// </summary>
        [Theory]
        [InlineData(0, 5, 0)]
        [InlineData(1, 0, 246)]
        [InlineData(15, 255, 4095)]
        public void AnalKonvTakesTheOffsetAndScales(int hi, int lo, int value)
        {
            Assert.Equal(value, Module1.AnalKonv(hi, lo));
        }
    }
}
