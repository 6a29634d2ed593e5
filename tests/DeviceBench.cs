using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PelteTor.Common;
using PelteTor.DataDef;
using PelteTor.Modules;
using Xunit;

// The benches share the host's alarm list and the module's static bottle lock.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AS3016.Tests
{
    /// <summary>
    /// The module as the host drives it (Init, Run every 200 ms), on the device stand-in.
    /// </summary>
    public sealed class DeviceBench : IDisposable, ISysCtrl
    {
        private readonly string dir = Directory.CreateTempSubdirectory("as3016").FullName;
        private readonly Timer timer;
        public readonly AS3016Device.AS3016Device Device;
        public readonly PelteTor.Modules.AS3016 Module = new PelteTor.Modules.AS3016();
        public readonly List<(string Name, object Value)> IO = new List<(string, object)>();

        // Each module's port loop keeps a pool thread asleep for good.
        static DeviceBench() => ThreadPool.SetMinThreads(32, 32);

        public DeviceBench(int samplers = 1, params string[] settings)
        {
            Device = new AS3016Device.AS3016Device(Path.Combine(dir, "tty"), settings);
            var sys = new AS3016SysCfgs();
            for (var id = 1; id <= samplers; id++)
            {
                sys.aS3016SysCfgList.Add(new AS3016SysCfg { as3016name = $"自动进样器{id}", as3016ID = id, ID = id, portName = Device.Path });
            }
            mConfig.XmlWrite(Path.Combine(dir, "sys.xml"), sys);
            Module.SysCtrl = this;
            Assert.True(Module.Init(Path.Combine(dir, "sys.xml"), Path.Combine(dir, "usr.xml")));
            timer = new Timer(_ => Module.Run(), null, 0, 200);
            Until(() => Module.aS3016Controls.All(x => x.aS3016SerialPort?.IsConnect == true), 10);
        }

        public void SetData(MtdValue value)
        {
            lock (IO) IO.Add((value.Name, value.Params[0].Value));
        }

        public bool Set(string name, double time, params object[] values) =>
            Module.SetMtdValue(new MtdValue { Name = name, Time = time, Params = values.Select(v => new MtdValue.ParamValue { Value = v }).ToList() });

        public List<(int Id, int Address, int Value)> Writes(int id, int address) =>
            Device.Writes.Where(x => x.Id == id && x.Address == address).ToList();

        public static bool Raised(uint id) => ErrorHandler.GetInstance().Status.Any(x => x.Cfg.ModuleId == 151 && x.Cfg.ErrorId == id);

        public static void Until(Func<bool> condition, int seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            timer.Dispose();
            Module.aS3016Controls.ForEach(x => x.StopWait = true);
            Device.Dispose();
            Directory.Delete(dir, true);
        }
    }
}
