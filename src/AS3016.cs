/*
 * Drives a set of autosamplers as one module. Init reads the system XML config, builds one
 * AS3016Control for each listed sampler, numbered 1..N, and hands each the shared serial-port
 * list; Run then polls every control while IsRun is set. Commands arrive through SetMtdValue.
 * Names carrying a single digit in parentheses go to the matching connected control. The
 * configured inject names run and inject samplers with fixed sleeps, then pulse the inject IO
 * through SysCtrl. SetEnable, SetBackSampler and SetConfig rewrite the system XML file, and
 * leaving the RUNNING state stops every control.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PelteTor.Common;
using PelteTor.DataDef;
using PelteTor.Logger;
using System.IO.Ports;

namespace PelteTor.Modules
{
    public class AS3016 : IModule
    {
        #region 接口实现

        public event ModuleDef.DataChangedFunc DataChanged;
        public event ModuleDef.ModuleStateFunc StateChanged;

        public uint ModuleId { get; set; } = 151;
        public ISysCtrl SysCtrl { get; set; }
        public IModule Parent { get; set; }
        public string SN { get; set; }

        /// <summary>
        /// Filled by Init in config-list order. The entry at position n (counting from 1) gets ID
        /// n, and that ID is what the digit in incoming value names is matched against. GetMtdView
        /// uses the configured as3016ID instead.
        /// </summary>
        public List<AS3016Control> aS3016Controls { get; set; } = new List<AS3016Control>();

        /// <summary>
        /// Set by Init and null until Init has read a config. While it is null, SetEnable and
        /// SetBackSampler throw inside their try and return false; GetMtdItems and the inject-name
        /// branch of SetMtdValue check for null first.
        /// </summary>
        private AS3016SysCfgs _aS3016SysCfgs;

        /// <summary>
        /// 要连接的AS3016的串口控制类 每个串口下可能有多台AS3016
        /// </summary>
        private List<AS3016SerialPort> aS3016SerialPorts = new List<AS3016SerialPort>();

        /// <summary>
        /// 1.设备是否初始化 fasle 如果未完成初始化 debug录谱界面不刷新 set方法不返回状态 
        /// 2.debug窗口下录外部控制界面的值
        /// </summary>
        public bool IsRun { get; set; } = false;

    
        /// <summary>
        /// 接口：生成配置文件
        /// </summary>
        /// <returns></returns>
        public bool SetConfig(int Numbers)
        {
            try
            {
                // The existing file is reread so that every setting outside the sampler list
                // survives; only the list is rebuilt.
                var config = mConfig.XmlRead<AS3016SysCfgs>(_sysCfg);
                if (config == null)
                {
                    config = new AS3016SysCfgs();
                }
                else
                {
                    config.aS3016SysCfgList.Clear();
                }
                // Entry i gets the name 自动进样器i and both IDs set to i, so Numbers = 3 yields
                // entries 1, 2 and 3. A zero or negative count leaves the list empty.
                for (int i = 1; i <= Numbers; i++)
                {
                    config.aS3016SysCfgList.Add(new AS3016SysCfg()
                    {
                        as3016name = $"自动进样器{i}",
                        as3016ID = i,
                        ID = i,
                    });
                }

                // Only the file changes. _aS3016SysCfgs and the controls keep their current state,
                // and the new list is used when Init next reads the file.
                mConfig.XmlWrite(_sysCfg, config);
                // The user config file at _usrCfg is deleted whenever the system file is present
                // after the write.
                if (File.Exists(_sysCfg))
                {
                    File.Delete(_usrCfg);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message + ex.InnerException + ex.StackTrace);
            }
            return false;
        }
        public bool SetEnable(bool enable,string name)
        {
            try
            {
                // Only the first entry whose as3016name equals name is changed. With no match
                // nothing changes, yet the file is still rewritten and true is returned.
                foreach (var item in _aS3016SysCfgs.aS3016SysCfgList)
                {
                    if (item.as3016name == name)
                    {
                        item.Enable = enable;
                        break;
                    }
                }
                // Persists the whole in-memory config, so any earlier unsaved change to
                // _aS3016SysCfgs is written as well.
                mConfig.XmlWrite(_sysCfg, _aS3016SysCfgs);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return false;
        }
        public bool SetBackSampler(bool isbacksampler, string name)
        {
            try
            {
                // Same first-match rule as SetEnable, applied to IsBackSampler.
                foreach (var item in _aS3016SysCfgs.aS3016SysCfgList)
                {
                    if (item.as3016name == name)
                    {
                        item.IsBackSampler = isbacksampler;
                        break;
                    }
                }
                mConfig.XmlWrite(_sysCfg, _aS3016SysCfgs);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return false;
        }
        /// <summary>
        /// 获取模块错误配置
        /// </summary>
        /// <returns></returns>
        public List<ErrorCfg> GetErrorCfgs()
        {
            // A new list is built on each call. All four entries are warnings, keyed by this
            // module's ModuleId and the IDs 101 to 104.
            return  new List<ErrorCfg> {
                new ErrorCfg()
                {
                    ModuleId = ModuleId,
                    ErrorId = 101,
                    Type = ErrorType.WARNING,
                    Desc = "溶剂即将用完,请注意及时处理!"
                },
                new ErrorCfg()
                {
                    ModuleId = ModuleId,
                    ErrorId = 102,
                    Type = ErrorType.WARNING,
                    Desc = "废液即将用完,请注意及时处理!"
                },
                new ErrorCfg()
                {
                    ModuleId = ModuleId, 
                    ErrorId = 103,
                    Type = ErrorType.WARNING,
                    Desc = "检测到自动进样器和仪器断开连接,请检查设备是否正常!"
                },
                new ErrorCfg()
                {
                    ModuleId = ModuleId, 
                    ErrorId = 104,
                    Type = ErrorType.WARNING,
                    Desc = "正在尝试连接自动进样器,请耐心等待..."
                },
            };
        }

        /// <summary>
        /// 获取MTD文件需要记录的项目
        /// </summary>
        /// <returns></returns>
        public List<MtdItem> GetMtdItems()
        {
            List<MtdItem> items = new List<MtdItem>();
            foreach (var item in aS3016Controls)
            {
                items.AddRange(item.MtdItems);
            }        
            // The two inject names follow every control's items, and they are added only once the
            // system config has been loaded.
            if (_aS3016SysCfgs != null)
            {
                items.Add(new MtdItem() { Name = _aS3016SysCfgs.InjectName });
                items.Add(new MtdItem() { Name = _aS3016SysCfgs.AutoInjectName });
            }
            return items;
        }
        /// <summary>
        /// 获取方法参数相关视图
        /// </summary>
        /// <returns></returns>
        public ViewState GetMtdView()
        {
            ViewState config = new ViewState();
            foreach (var item in aS3016Controls)
            {
                // Uses the configured as3016ID, not the ID that Init assigned by position.
                int id = item.aS3016Configs.aS3016SysCfg.as3016ID;
                foreach (var viewItem in item.MtdView.BindList)
                {
                    // Each item goes through mConfig.Clone before it is renamed. A ctrlname of abc
                    // from sampler 2 becomes abc_2, so names from different samplers stay distinct
                    // in the merged view.
                    var clone = Common.mConfig.Clone<ViewItem>(viewItem);
                    clone.ctrlname = $"{clone.ctrlname}_{id}";
                    config.BindList.Add(clone);
                }
                foreach (var viewItem in item.MtdView.ViewList)
                {
                    var clone = Common.mConfig.Clone<ViewItem>(viewItem);
                    clone.ctrlname = $"{clone.ctrlname}_{id}";
                    config.ViewList.Add(clone);
                }
            }
            return config;
        }
        /// <summary>
        /// 获取模块名称
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            return "ALS/盘";
        }
        /// <summary>
        /// 获取模块状态
        /// </summary>
        /// <returns></returns>
        public ModuleState GetState()
        {
            // Returns READY whatever the controls report.
            return ModuleState.READY;
        }
        /// <summary>
        /// 版本号
        /// </summary>
        /// <returns></returns>
        public string GetVersion()
        {
            return "V220223001";
        }

        /// <summary>
        /// Wraps RuntimeInformation.IsOSPlatform; Init uses it to decide IsRun.
        /// </summary>
        private bool GetOSPlatform(System.Runtime.InteropServices.OSPlatform oSPlatform)
        {
            return System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(oSPlatform);
        }
        public string _sysCfg { get; set; } = string.Empty;
        public string _usrCfg { get; set; } = string.Empty;
        /// <summary>
        /// 系统启动后设备初始化方法
        /// </summary>
        /// <param name="sysCfg"></param>
        /// <param name="usrCfg"></param>
        /// <returns></returns>
        public bool Init(string sysCfg, string usrCfg)
        {
            try
            {
                // The paths are stored before the read, so they stay set even when the read below
                // fails.
                _sysCfg = sysCfg;
                _usrCfg = usrCfg;

                AS3016SysCfgs aS3016SysCfgs = mConfig.XmlRead<AS3016SysCfgs>(sysCfg);
                _aS3016SysCfgs = aS3016SysCfgs;
                // IDs come from list position: the third entry gets ID 3 regardless of its
                // as3016ID.
                var id = 1;
                foreach (var item in aS3016SysCfgs.aS3016SysCfgList)
                {
                    // Every control receives the same aS3016SerialPorts list instance held by this
                    // module.
                    AS3016Control control = new AS3016Control(aS3016SerialPorts);
                    control.init(sysCfg, usrCfg,id);
                    id++;
                    aS3016Controls.Add(control);
                }
                // IsRun turns on when IsRunWindows is set or the process is not on Windows. On
                // Windows with IsRunWindows false, Run skips the controls and SetMtdValue never
                // routes per-sampler names.
                if (aS3016SysCfgs.IsRunWindows || !GetOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                    IsRun = true;
                return true;
            }
            catch (Exception ex)
            {
                // A null config makes the foreach throw and lands here. The method then returns
                // false, with _aS3016SysCfgs left null.
                Log.Error(ex.Message + ex.InnerException + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// 初始化且系统运行后每200ms循环调用一次
        /// </summary>
        public void Run()
        {
            try 
            {
                // While IsRun is false, nothing is polled.
                if (IsRun)
                {
                    // One try covers all controls, so an exception in one control's run skips the
                    // remaining controls for this cycle.
                    foreach (var item in aS3016Controls)
                    {
                        item.run();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message + e.InnerException + e.StackTrace);
            }
        }

        /// <summary>
        /// 接口:方法管理-配置方法
        /// </summary>
        /// <param name="key"></param>
        /// <param name="Min"></param>
        /// <param name="Max"></param>
        /// <returns></returns>
        public bool SetDataRange(string key, double Min, double Max)
        {
            // Reports failure for every key; no range is applied.
            return false;
        }
        /// <summary>
        /// 接口无用
        /// </summary>
        /// <param name="modules"></param>
        public void SetModules(List<IModule> modules)
        {
        }


        /// <summary>
        /// 双塔模块 发送开始方法的IO信号
        /// </summary>
        /// <param name="value"></param>
        public void ResetIO(bool value)
        {
            try { 
            // The try wraps the whole loop, so an exception on one control stops the signal for
            // the controls after it.
            foreach (var item in aS3016Controls)
            {
                 
                    string  name = "";
                    // Only IDs 1 and 2 map to an inject IO name.
                    if (item.ID == 1)
                    {
                        name = _aS3016SysCfgs.InjectIOName1;
                    }
                    else if (item.ID == 2)
                    {
                        name = _aS3016SysCfgs.InjectIOName2;
                    }
                    else
                    {
                        Log.Error($"双塔进样未知IO!");
                    }
                        Log.Info($"{name} {value}");
                    SysCtrl.SetData(MtdInterface.GetInstance().CreateMtdValue(name, 0, value));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        /// <summary>
        /// Sends the IO for one sampler ID, with the same mapping as the loop version: 1 to
        /// InjectIOName1, 2 to InjectIOName2.
        /// </summary>
        public void ResetIO(bool value,int id)
        {
            try
            {
                string name = "";
                if (id == 1)
                {
                    name = _aS3016SysCfgs.InjectIOName1;
                }
                else if (id == 2)
                {
                    name = _aS3016SysCfgs.InjectIOName2;
                }
                else
                {
                    Log.Error($"双塔进样未知IO!");
                }
                Log.Info($"{name} {value}");
                SysCtrl.SetData(MtdInterface.GetInstance().CreateMtdValue(name, 0, value));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        /// <summary>
        /// 进样器双塔切换时参数设置方法
        /// </summary>
        /// <returns></returns>
        public bool MergeParameter(AS3016Control item, MtdValue _mtdValue)
        {
            // Blocks the calling thread for about 4.2 s. It sends the run command, waits 2 s,
            // sends the inject signal, waits 2 s, then sets the IO high for 200 ms. The Context
            // D150 equals the addressName of the command signal at address 150 in AS3016Command.
            // Returns true whatever the control's SetMtdValue calls return.
            MtdValue value = new MtdValue();
            value.Name = $"进样器运行({item.ID})";
            value.Context = $"D150";
            value.Time = _mtdValue.Time;
            item.SetMtdValue(value);
            Thread.Sleep(2000);
            MtdValue value2 = new MtdValue();
            value2.Name = $"自动进样信号({item.ID})";
            value2.Context = $"D2";
            value2.Time = _mtdValue.Time;
            item.SetMtdValue(value2);
            Thread.Sleep(2000);
            ResetIO(true, item.ID);
            Thread.Sleep(200);
            ResetIO(false, item.ID);
            return true;
        }
        /// <summary>
        /// Unlike the single-sampler overload, this sends no IO pulse and returns right after the
        /// inject signals; SetMtdValue adds the wait and the pulse.
        /// </summary>
        public void MergeParameter(MtdValue _mtdValue)
        {
            aS3016Controls.ForEach(item => {

                // Every sampler first gets the run command, then after one shared 2 s wait all get
                // the inject signal.
                MtdValue value = new MtdValue();
                value.Name = $"进样器运行({item.ID})";
                value.Context = $"D150";              
                value.Time = _mtdValue.Time;
                item.SetMtdValue(value);
            });
            Thread.Sleep(2000);

            aS3016Controls.ForEach(item => {

                MtdValue value2 = new MtdValue();
                value2.Name = $"自动进样信号({item.ID})";
                value2.Context = $"D2";           
                value2.Time = _mtdValue.Time;
                item.SetMtdValue(value2);
            });
        }
        /// <summary>
        /// 接口：系统控制器指令下发
        /// </summary>
        /// <param name="value"></param>
        public bool SetMtdValue(MtdValue value)
        {
            // Matches one digit from 1 to 9 in parentheses: 进样器运行(2) gives group 1 = 2, while (12)
            // does not match, so IDs above 9 never reach the per-sampler branch.
            var match = System.Text.RegularExpressions.Regex.Match(value.Name, @"\(([1-9])\)");
            // If the match succeeds but no connected control has that ID, the loop ends and the
            // method returns false without trying the inject names below.
            if (IsRun && match.Success && match.Groups.Count == 2)
            {
                foreach(var item in aS3016Controls)
                {
                    if (item.ID.ToString() ==match.Groups[1].Value && item.aS3016SerialPort.IsConnect)
                    {
                        // 自动进样(n) runs the full blocking run, inject and pulse sequence for that
                        // sampler instead of being passed on.
                        if (value.Name == $"自动进样({item.ID})")
                        {
                            return MergeParameter(item, value);
                        }
                        else
                        {
                            return item.SetMtdValue(value);
                        }

                    }
                }
            }
            else
            {
                // Reached when IsRun is false or the name has no single-digit suffix. InjectName
                // only sets every sampler's inject IO high for 200 ms.
                if (_aS3016SysCfgs != null && value.Name == _aS3016SysCfgs.InjectName)
                {
                    ResetIO(true);
                    Thread.Sleep(200);
                    ResetIO(false);
                    return true;
                }
                else if (_aS3016SysCfgs != null && value.Name == _aS3016SysCfgs.AutoInjectName)
                {
                    // AutoInjectName runs all samplers and waits for their injection, then 2 s
                    // later pulses the IO.
                    MergeParameter(value);
                    // Counting the 2 s inside MergeParameter, the caller is blocked for about 4.2
                    // s before true is returned.
                    Thread.Sleep(2000);
                    ResetIO(true);
                    Thread.Sleep(200);
                    ResetIO(false);
                    return true;
                }
            }

            
            return false;
        }


        /// <summary>
        /// Starts at STOP, so the first call can never count as leaving RUNNING.
        /// </summary>
        private RUNState _lastRunState = RUNState.STOP;
        /// <summary>
        /// 系统启停
        /// </summary>
        /// <param name="state"></param>
        public void SetRunState(RUNState state)
        {
            bool leavingRunning = false;
            // The lock covers only the read and update of _lastRunState, so two concurrent calls
            // cannot both act on the same RUNNING-to-other change. The controls are stopped
            // outside the lock.
            lock (this)
            {
                // Only a change away from RUNNING counts: RUNNING then STOP stops the controls,
                // while STOP then STOP does nothing.
                if(state != RUNState.RUNNING && _lastRunState == RUNState.RUNNING)
                {
                    leavingRunning = true;
                }
                _lastRunState = state;
            }
            if (leavingRunning)
            {
                foreach (var item in aS3016Controls)
                {
                    item.StopWait = true;
                    item.StopRun();
                }
            }
        }

        /// <summary>
        /// debug窗口 获取值 路径：1.设备内部全局变量 2.仪器全局变量
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public DataStruct GetData(string key)
        {
            return null;
        }
        /// <summary>
        /// 接口：获取该模块所有子模块
        /// </summary>
        /// <returns></returns>
        public List<IModule> GetChildren()
        {
            return null;
        }
        #endregion
    }
}
