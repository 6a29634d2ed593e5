/*
 * Holds configuration objects. AS3016SysCfgs groups shared injection names and a flag with a list
 * of per-device AS3016SysCfg entries. AS3016UsrCfgs lists each device's method items and view
 * state.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace PelteTor.Modules
{
    public class AS3016SysCfgs
    {
        public string InjectName { get; set; } = "双塔进样";
        public string AutoInjectName { get; set; } = "双塔自动进样";
        public string InjectIOName1 { get; set; } = "Out3_A";
        public string InjectIOName2 { get; set; } = "Out3_B";
        public bool IsRunWindows { get; set; } = false;
        public List<AS3016SysCfg> aS3016SysCfgList { get; set; } = new List<AS3016SysCfg>();
    }
    public class AS3016SysCfg
    {
        public bool Reconnection { get; set; }
        public bool IsBackSampler { get; set; }
        public bool Enable { get; set; } = true;
        public bool IsBottlePositionDetectionStatus { get; set; } = true;
        public string as3016name { get; set; } = "自动进样器1";
        public int as3016ID { get; set; } = 1;
        /// <summary>
        /// portName through stopBits are public fields rather than properties. serialPortInit
        /// copies all five into the SerialPort. parity is not initialized, so it is Parity.None,
        /// the enum's zero value.
        /// </summary>
        public string? portName = "/dev/serial0";
        public int baudRate = 38400;
        public Parity parity;
        public int dataBits = 8;
        public StopBits stopBits = StopBits.One;
        /// <summary>
        /// Sent as the first byte of each poll frame, so it has to fit in 0 to 255.
        /// </summary>
        public int ID { get; set; } = 1;
    }
    public class AS3016UsrCfgs
    {
        public List<AS3016UsrCfg> aS3016UsrCfgList { get; set; } = new List<AS3016UsrCfg>();
    }
    public class AS3016UsrCfg
    {
        public string as3016name { get; set; } = "自动进样器";
        public List<DataDef.MtdItem> MtdList = new List<DataDef.MtdItem>(); //进样器参数
        public DataDef.ViewState MtdView = new DataDef.ViewState();  //标准视图
    }
}
