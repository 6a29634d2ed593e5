using System;
using System.IO;
using System.Linq;
using PelteTor.Common;
using PelteTor.Modules;
using Xunit;

namespace AS3016.Tests
{
    public class ConfigTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("as3016").FullName;
        private string Sys => Path.Combine(dir, "AS3016Sys.xml");
        private string Usr => Path.Combine(dir, "AS3016Usr.xml");

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void SetConfigWritesSamplersAndSettingsAreSaved()
        {
            var module = new PelteTor.Modules.AS3016 { _sysCfg = Sys, _usrCfg = Usr };
            Assert.True(module.SetConfig(3));
            File.WriteAllText(Usr, "old");
            Assert.True(module.SetConfig(2));

            Assert.False(File.Exists(Usr));
            var list = mConfig.XmlRead<AS3016SysCfgs>(Sys).aS3016SysCfgList;
            Assert.Equal(new[] { "自动进样器1", "自动进样器2" }, list.Select(x => x.as3016name));
            Assert.Equal(new[] { 1, 2 }, list.Select(x => x.ID));

            Assert.True(module.Init(Sys, Usr));
            Assert.True(module.SetEnable(false, "自动进样器2"));
            Assert.True(module.SetBackSampler(true, "自动进样器2"));
            var saved = mConfig.XmlRead<AS3016SysCfgs>(Sys).aS3016SysCfgList;
            Assert.Equal(new[] { true, false }, saved.Select(x => x.Enable));
            Assert.Equal(new[] { false, true }, saved.Select(x => x.IsBackSampler));
        }

        [Fact]
        public void InitBuildsSuffixedItemsAndViewAndReadsTheUserFileBack()
        {
            mConfig.XmlWrite(Sys, new AS3016SysCfgs { aS3016SysCfgList = { new AS3016SysCfg() } });
            var module = new PelteTor.Modules.AS3016();
            Assert.True(module.Init(Sys, Usr));

            var items = module.GetMtdItems();
            Assert.Contains(items, x => x.Name == "样品瓶(1)" && x.Context == "D120");
            Assert.Contains(items, x => x.Name == "进样量(方法)(1)" && x.Context == "INJ_VOL");
            Assert.Equal(new[] { "双塔进样", "双塔自动进样" }, items.TakeLast(2).Select(x => x.Name));
            Assert.All(items.SkipLast(2), x => Assert.EndsWith("(1)", x.Name));
            var view = module.GetMtdView();
            Assert.NotEmpty(view.BindList);
            Assert.All(view.BindList.Concat(view.ViewList), x => Assert.EndsWith("_1", x.ctrlname));
            Assert.Contains(view.BindList, x => x.ctrlname == "AS3016D212_1");

            var stored = mConfig.XmlRead<AS3016UsrCfgs>(Usr).aS3016UsrCfgList.Single();
            Assert.Equal("自动进样器1", stored.as3016name);
            Assert.Contains(stored.MtdList, x => x.Name == "样品瓶");
            stored.MtdList.RemoveAll(x => x.Name != "样品瓶");
            mConfig.XmlWrite(Usr, new AS3016UsrCfgs { aS3016UsrCfgList = { stored } });

            var again = new PelteTor.Modules.AS3016();
            Assert.True(again.Init(Sys, Usr));
            Assert.Equal(new[] { "样品瓶(1)", "双塔进样", "双塔自动进样" }, again.GetMtdItems().Select(x => x.Name));

            Assert.False(new PelteTor.Modules.AS3016().Init(Path.Combine(dir, "missing.xml"), Usr));
            // A sampler initialised on its own falls back to the default system entry.
            var control = new AS3016Control(new System.Collections.Generic.List<AS3016SerialPort>());
            Assert.True(control.init(Path.Combine(dir, "missing.xml"), Usr, 1));
            Assert.Contains(control.MtdItems, x => x.Name == "样品瓶(1)");
        }
    }
}
