/*
 * Calls Module1's dwell and homing entry points on the blocks that Blocks.Reset clears, then reads
 * the results back as raw ints and bytes at fixed offsets of Blocks.Engine and Blocks.Planner.
 */
using Xunit;

namespace TELVATIX.Tests
{
    public unsafe class EngineTests
    {
        /// <summary>
        /// With the Planner byte at 1171517 at 0 the time is read as seconds, and at 1 as
        /// milliseconds. Both 1.5 s and 1500 ms give 1300, and 0.1 s gives 0.
        /// </summary>
        [Theory]
        [InlineData(0, 1.5, 1300)]
        [InlineData(1, 1500.0, 1300)]
        [InlineData(0, 0.1, 0)]
        public void PiDoDwellTakesSecondsOrMillisecondsLessTheLead(byte milliseconds, double time, int dwell)
        {
            Blocks.Reset();
            Blocks.Planner[1171517] = milliseconds;
            Module1.piDoDwell(time);
            Assert.Equal(dwell, Module1.DwellTime);
            Assert.Equal(dwell, *(int*)(Blocks.Engine + 166476));
        }

        [Fact]
        public void PiHomeIsRefusedDuringMotion()
        {
            Blocks.Reset();
            // HomeRun is cleared first, so the assertion shows that piHome left it off.
            Module1.HomeRun = false;
            *(int*)(Blocks.Engine + 163844) = 5;
            Module1.piHome(0);
            Assert.False(Module1.HomeRun);
            Assert.Equal(0, Blocks.Engine[163964]);
        }

        [Fact]
        public void PiHomeNoMoveModeMarksTheChosenAxesHomedAtHome()
        {
            Blocks.Reset();
            Module1.write_mutex = Module1.CreateMutexA(null, 0, null);
            Blocks.Planner[2745206] = 1;
            *(int*)(Blocks.Engine + 167096 + 4) = 1234;
            *(int*)(Blocks.Engine + 167096 + 8) = 99;
            Module1.piHome(2);
            Assert.Equal(1, Blocks.Engine[166554]);
            Assert.Equal(0, Blocks.Engine[166555]);
            Assert.Equal(1234, *(int*)(Blocks.Engine + 164016));
            Assert.Equal(0, *(int*)(Blocks.Engine + 164112));
        }
    }
}
