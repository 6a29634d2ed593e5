// Stand-in for the host's SDK (PelteTor.DataDef): the module interface, method items and values,
// views and the host's alarm list, with only the members the AS3016 module calls.
using System.Collections.Generic;
using System.Linq;

namespace PelteTor.DataDef
{
    public enum ModuleState { READY }

    public enum RUNState { STOP, RUNNING }

    public enum ErrorType { WARNING }

    public enum MtdItemLoc { Main, Detail }

    public static class ModuleDef
    {
        public delegate void DataChangedFunc(IModule module, string key);

        public delegate void ModuleStateFunc(IModule module, ModuleState state);
    }

    /// <summary>
    /// A device module as the host loads it.
    /// </summary>
    public interface IModule
    {
        event ModuleDef.DataChangedFunc DataChanged;
        event ModuleDef.ModuleStateFunc StateChanged;
        uint ModuleId { get; set; }
        ISysCtrl SysCtrl { get; set; }
        IModule Parent { get; set; }
        string SN { get; set; }
        bool SetConfig(int Numbers);
        bool SetEnable(bool enable, string name);
        bool SetBackSampler(bool isbacksampler, string name);
        List<ErrorCfg> GetErrorCfgs();
        List<MtdItem> GetMtdItems();
        ViewState GetMtdView();
        string GetName();
        ModuleState GetState();
        string GetVersion();
        bool Init(string sysCfg, string usrCfg);
        void Run();
        bool SetDataRange(string key, double Min, double Max);
        void SetModules(List<IModule> modules);
        bool SetMtdValue(MtdValue value);
        void SetRunState(RUNState state);
        DataStruct GetData(string key);
        List<IModule> GetChildren();
    }

    /// <summary>
    /// The host's system controller; modules hand it values such as IO lines.
    /// </summary>
    public interface ISysCtrl
    {
        void SetData(MtdValue value);
    }

    public class ErrorCfg
    {
        public uint ModuleId { get; set; }
        public uint ErrorId { get; set; }
        public ErrorType Type { get; set; }
        public string Desc { get; set; }
    }

    public class ErrorStatus
    {
        public ErrorCfg Cfg { get; set; }
    }

    /// <summary>
    /// The host's list of raised alarms.
    /// </summary>
    public class ErrorHandler
    {
        private static readonly ErrorHandler instance = new ErrorHandler();
        private readonly List<ErrorStatus> raised = new List<ErrorStatus>();

        public static ErrorHandler GetInstance() => instance;

        /// <summary>
        /// A copy of the raised alarms.
        /// </summary>
        public List<ErrorStatus> Status
        {
            get { lock (raised) return raised.ToList(); }
        }

        public void UpdateError(uint moduleId, uint errorId, bool on)
        {
            lock (raised)
            {
                raised.RemoveAll(x => x.Cfg.ModuleId == moduleId && x.Cfg.ErrorId == errorId);
                if (on)
                {
                    raised.Add(new ErrorStatus { Cfg = new ErrorCfg { ModuleId = moduleId, ErrorId = errorId } });
                }
            }
        }
    }

    public class MtdItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Context { get; set; }
        public MtdItemLoc Location { get; set; }
        public List<ParamDef> Params { get; set; } = new List<ParamDef>();

        public class ParamDef
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public object Defvalue { get; set; }
            public double MaxValue { get; set; }
            public double MinValue { get; set; }
        }
    }

    public class MtdValue
    {
        public string Name { get; set; }
        public string Context { get; set; }
        public double Time { get; set; }
        public List<ParamValue> Params { get; set; } = new List<ParamValue>();

        public class ParamValue
        {
            public string Name { get; set; }
            public object Value { get; set; }
        }
    }

    public class MtdValues
    {
        public List<MtdValue> List { get; set; } = new List<MtdValue>();
    }

    public class MtdInterface
    {
        private static readonly MtdInterface instance = new MtdInterface();

        public static MtdInterface GetInstance() => instance;

        public MtdValue CreateMtdValue(string name, double time, object value)
        {
            return new MtdValue { Name = name, Time = time, Params = { new MtdValue.ParamValue { Value = value } } };
        }
    }

    public class ViewState
    {
        public List<ViewItem> BindList { get; set; } = new List<ViewItem>();
        public List<ViewItem> ViewList { get; set; } = new List<ViewItem>();
    }

    public class ViewItem
    {
        public string ctrlname { get; set; }
        public string element { get; set; }
        public string name { get; set; }
        public string mString { get; set; }
        public string subname { get; set; }
    }

    public class DataStruct
    {
        public string Name { get; set; }
        public double Value { get; set; }
        public string Comment { get; set; }
        public string Unit { get; set; }
    }
}
