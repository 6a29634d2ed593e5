/*
 * Lists the writable settings registers 81 to 92, with 83 and 90 absent. Each is a
 * SeniorByteSignal that defaults to maximum 1, step 1, default 0 and writable unless the
 * initializer overrides it. A unit, where given, goes to the inherited Unit property.
 */
using System.Collections.Generic;

namespace PelteTor.Modules
{
    public class SeniorByteSignal : ByteSignal
    {
        /// <summary>
        /// These members have the same names as ByteSignal members and hide them. The values and
        /// defaults set here are seen only through a SeniorByteSignal reference. Code that reads an
        /// item as a ByteSignal gets the base MinValue, MaxValue, StepValue, DefaultValue and Write
        /// instead.
        /// </summary>
        public string addressName { get { return $"D{address}"; } }
        public int MinValue { get; set; }
        public object DefaultValue { get; set; } = 0;
        public int MaxValue { get; set; } = 1;
        public int StepValue { get; set; } = 1;
        public bool Write { get; set; } = true;
    }
    public class AS3016Senior
    {
        public List<SeniorByteSignal> seniorByteSignals { get;  set; }
        public AS3016Senior()
        {
            // Entries that set no MaxValue keep 1, so they are 0-or-1 settings. The height offsets
            // raise the maximum, for example to 260 or 320.
            seniorByteSignals = new List<SeniorByteSignal>()
            {
                new SeniorByteSignal(){address=81,               Description = "双塔进样选择地址"},
                new SeniorByteSignal(){address=82,               Description = "门状态检测选择地址",DefaultValue=1},
                new SeniorByteSignal(){address=84,               Description = "注射器选择地址",DefaultValue=3,MaxValue=8},
                new SeniorByteSignal(){address=85,               Description = "注射器启动模式",DefaultValue=1,MaxValue=1},
                new SeniorByteSignal(){address=86,               Description = "样品瓶高度偏移地址",DefaultValue=200, MaxValue=260,Unit="0.1mm"},
                new SeniorByteSignal(){address=87,               Description = "溶剂瓶高度偏移地址",DefaultValue=250, MaxValue=320,Unit="0.1mm"},
                new SeniorByteSignal(){address=88,               Description = "废液瓶高度偏移地址",DefaultValue=100, MaxValue=100,Unit="0.1mm"},
                new SeniorByteSignal(){address=89,               Description = "进样口高度偏移地址",DefaultValue=250, MaxValue=320,Unit="0.1mm"},
                new SeniorByteSignal(){address=91,               Description = "空瓶报警选择地址",DefaultValue=0, MaxValue=1},
                new SeniorByteSignal(){address=92,               Description = "条码扫描选择地址",DefaultValue=0,MaxValue=1},

            };
        }
    }
}
