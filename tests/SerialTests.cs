/*
 * Exercises the serial sampler module through DeviceBench, which exposes the writes made to each
 * device id and register, a settable register view, the module and the IO-line changes. The tests
 * set method items by name and check the results: scaled parameter values, D150 command codes,
 * tray moves on device 3 and pulses on the Out3 lines. They also check alarms 101 to 104 under
 * source 151 in the ErrorHandler singleton. Because those alarms are global, tests that read them
 * first put them in a known state, and Until polls for conditions that arrive later.
 */
using System.Linq;
using PelteTor.DataDef;
using Xunit;

namespace AS3016.Tests
{
    public class SerialTests
    {
        /// <summary>
        /// The values written to one register of one device id, in write order.
        /// </summary>
        private static int[] Values(DeviceBench bench, int id, int address) => bench.Writes(id, address).Select(x => x.Value).ToArray();

        [Fact]
        public void PollingConnectsAndClearsTheConnectionAlarms()
        {
            // Both connection alarms are raised first, so the test shows that polling clears them
            // rather than finding them already clear.
            ErrorHandler.GetInstance().UpdateError(151, 103, true);
            ErrorHandler.GetInstance().UpdateError(151, 104, true);
            using var bench = new DeviceBench();
            DeviceBench.Until(() => !DeviceBench.Raised(104), 5);
            Assert.False(DeviceBench.Raised(103));
        }

        [Fact]
        public void ParametersAreScaledAndWrittenOnce()
        {
            // The bottle 5 reaches register 120 unscaled, while the volume and dwell are written
            // times ten: 20.0 becomes 200 at 122 and 2.5 becomes 25 at 212.
            using var bench = new DeviceBench(1, "1:153=10");
            Assert.True(bench.Set("样品瓶(1)", 1, 5.0));
            Assert.True(bench.Set("进样量(1)", 1, 20.0));
            Assert.True(bench.Set("进样前驻留(1)", 1, 2.5));
            // A repeated, unchanged value is accepted but adds no second write, as the single 25
            // below shows.
            Assert.True(bench.Set("进样前驻留(1)", 1, 2.5));
            Assert.False(bench.Set("未知(1)", 1, 1.0));

            Assert.Equal(new[] { 5 }, Values(bench, 1, 120));
            Assert.Equal(new[] { 200 }, Values(bench, 1, 122));
            Assert.Equal(new[] { 25 }, Values(bench, 1, 212));
        }

        [Fact]
        public void EveryMethodVolumeIsWrittenAndTheItemKeepsItsName()
        {
            using var bench = new DeviceBench(1, "1:153=10");
            // Both method volumes go to the same register 122 as the plain volume, scaled to 50
            // and 100.
            Assert.True(bench.Set("进样量(方法)(1)", 1, 5.0));
            Assert.True(bench.Set("进样量(方法)(1)", 1, 10.0));
            Assert.Equal(new[] { 50, 100 }, Values(bench, 1, 122));
            var items = bench.Module.GetMtdItems();
            // The method item keeps its own name with context INJ_VOL, and no second plain volume
            // item is added.
            Assert.Contains(items, x => x.Name == "进样量(方法)(1)" && x.Context == "INJ_VOL");
            Assert.Single(items, x => x.Name == "进样量(1)");
        }

        [Fact]
        public void CommandsWriteD150AndRunNeedsTimeAndAnIdleSampler()
        {
            using var bench = new DeviceBench();
            // Reset, run and stop write 1, 2 and 3 to D150; a run is refused with argument 0,
            // while register 3 is 1, or right after an accepted run.
            Assert.True(bench.Set("进样器复位(1)", 1));
            Assert.False(bench.Set("进样器运行(1)", 0));
            bench.Device[1, 3] = 1;
            Assert.False(bench.Set("进样器运行(1)", 1));
            bench.Device[1, 3] = 0;
            Assert.True(bench.Set("进样器运行(1)", 1));
            Assert.False(bench.Set("进样器运行(1)", 1));
            Assert.True(bench.Set("进样器停止(1)", 1));

            Assert.Equal(new[] { 1, 2, 3 }, Values(bench, 1, 150));
        }

        [Fact]
        public void RunWithTheTrayFetchesTheBottleAndReturnsIt()
        {
            using var bench = new DeviceBench(1, "1:22=1");
            Assert.True(bench.Set("样品瓶(1)", 1, 5.0));
            Assert.True(bench.Set("进样器运行(1)", 1));

            // With register 22 at 1, the run writes 6, 6 and then 2 to D150, and device 3 gets
            // source 5, target 161 and command 2; device 1 register 10 is set to 1 meanwhile.
            Assert.Equal(new[] { 6, 6, 2 }, Values(bench, 1, 150));
            Assert.Equal(new[] { 5 }, Values(bench, 3, 80));
            Assert.Equal(new[] { 161 }, Values(bench, 3, 81));
            Assert.Equal(new[] { 2 }, Values(bench, 3, 70));
            Assert.Equal(1, bench.Device[1, 10]);

            // The return move swaps source and target, 161 back to 5, and register 10 goes back to
            // 0.
            DeviceBench.Until(() => Values(bench, 3, 70).Length == 2, 40);
            Assert.Equal(new[] { 5, 161 }, Values(bench, 3, 80));
            Assert.Equal(new[] { 161, 5 }, Values(bench, 3, 81));
            Assert.Equal(0, bench.Device[1, 10]);
        }

        [Fact]
        public void SignalWaitsForTheInjectionAndAutoInjectPulsesTheIOLine()
        {
            using var bench = new DeviceBench();
            // The signal item fails before a run; after a run it succeeds and leaves 6 in register
            // 2, which must clear before auto-inject.
            Assert.False(bench.Set("自动进样信号(1)", 0));
            Assert.True(bench.Set("进样器运行(1)", 1));
            Assert.True(bench.Set("自动进样信号(1)", 1));
            Assert.Equal(6, bench.Device[1, 2]);

            DeviceBench.Until(() => bench.Device[1, 2] == 0, 10);
            Assert.True(bench.Set("自动进样(1)", 1));
            // The run and the auto-inject each write 2, and auto-inject pulses Out3_A on and then
            // off.
            Assert.Equal(new[] { 2, 2 }, Values(bench, 1, 150));
            Assert.Equal(new (string, object)[] { ("Out3_A", true), ("Out3_A", false) }, bench.IO);
        }

        [Fact]
        public void InjectPulsesTheIOLinesOfAllSamplers()
        {
            using var bench = new DeviceBench(2);
            Assert.True(bench.Set("双塔进样", 1));
            // With two samplers, the A and B lines switch on together and then off together.
            Assert.Equal(new (string, object)[] { ("Out3_A", true), ("Out3_B", true), ("Out3_A", false), ("Out3_B", false) }, bench.IO);
        }

        [Fact]
        public void AutoInjectRunsAllSamplersAndPulsesTheirIOLines()
        {
            using var bench = new DeviceBench(2);
            Assert.True(bench.Set("双塔自动进样", 1));
            Assert.Equal(new[] { 2 }, Values(bench, 1, 150));
            Assert.Equal(new[] { 2 }, Values(bench, 2, 150));
            Assert.Equal(new (string, object)[] { ("Out3_A", true), ("Out3_B", true), ("Out3_A", false), ("Out3_B", false) }, bench.IO);
        }

        [Fact]
        public void LeavingRunningResetsEverySampler()
        {
            using var bench = new DeviceBench(2);
            // Only the change from RUNNING to STOP resets the samplers, so each one gets a single
            // 1 at D150.
            bench.Module.SetRunState(RUNState.STOP);
            bench.Module.SetRunState(RUNState.RUNNING);
            bench.Module.SetRunState(RUNState.STOP);
            bench.Module.SetRunState(RUNState.STOP);
            Assert.Equal(new[] { 1 }, Values(bench, 1, 150));
            Assert.Equal(new[] { 1 }, Values(bench, 2, 150));
        }

        [Fact]
        public void SolventAndWasteAlarmsFollowTheLevelsOnceACommandIsAccepted()
        {
            // Alarms 101 and 102 start cleared; with 1000 preset at register 30 and 3500 at 41,
            // both are raised once a command is accepted.
            ErrorHandler.GetInstance().UpdateError(151, 101, false);
            ErrorHandler.GetInstance().UpdateError(151, 102, false);
            using var bench = new DeviceBench(1, "1:30=1000", "1:41=3500");
            Assert.True(bench.Set("进样器复位(1)", 1));
            DeviceBench.Until(() => DeviceBench.Raised(101) && DeviceBench.Raised(102), 15);

            // Setting registers 30 to 40 to 2500 and register 41 to 2999 must clear both alarms.
            for (var address = 30; address <= 40; address++)
            {
                bench.Device[1, address] = 2500;
            }
            bench.Device[1, 41] = 2999;
            DeviceBench.Until(() => !DeviceBench.Raised(101) && !DeviceBench.Raised(102), 15);
        }
    }
}
