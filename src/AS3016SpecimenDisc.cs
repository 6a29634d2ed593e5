/*
 * Lists plain ByteSignal entries for status, axis-position and command registers. The status
 * registers 30 and 31 are read-only, while 51 to 56 and 70, 80 and 81 are writable. No entry sets
 * StepValue, so it stays 0 throughout.
 */
using System;
using System.Collections.Generic;

namespace PelteTor.Modules
{
    public class AS3016SpecimenDisc
    {
        public List<ByteSignal> SpecimenDisc { get; set; }
        public AS3016SpecimenDisc()
        {
            // The six axis positions accept the whole signed 16-bit range, -32768 to 32767. In
            // 0.01 mm units, the default -4000 is -40.00 mm and 4600 is 46.00 mm. Entries 31 and
            // 70 set no MinValue and keep 0.
            SpecimenDisc = new List<ByteSignal>()
            {
                new ByteSignal(){address=30,               Description = "仪器运行状态",Write=false,MaxValue=2,MinValue=0,DefaultValue=0},
                new ByteSignal(){address=31,               Description = "仪器报警信息",Write=false,MaxValue=11,DefaultValue=0},
                new ByteSignal(){address=51,               Description = "前进样器X轴位置",               Unit="0.01mm",Write=true,MaxValue=Int16.MaxValue,MinValue=Int16.MinValue, DefaultValue=-4000},
                new ByteSignal(){address=52,               Description = "前进样器Y轴位置",               Unit="0.01mm",Write=true,MaxValue=Int16.MaxValue,MinValue=Int16.MinValue, DefaultValue=-15050},
                new ByteSignal(){address=53,               Description = "前进样器Z轴位置",               Unit="0.01mm",Write=true,MaxValue=Int16.MaxValue,MinValue=Int16.MinValue, DefaultValue=4600},
                new ByteSignal(){address=54,               Description = "后进样器X轴位置",               Unit="0.01mm",Write=true,MaxValue=Int16.MaxValue,MinValue=Int16.MinValue, DefaultValue=-3400},
                new ByteSignal(){address=55,               Description = "后进样器Y轴位置",               Unit="0.01mm",Write=true,MaxValue=Int16.MaxValue,MinValue=Int16.MinValue, DefaultValue=1730},
                new ByteSignal(){address=56,               Description = "后进样器Z轴位置",               Unit="0.01mm",Write=true,MaxValue=Int16.MaxValue,MinValue=Int16.MinValue, DefaultValue=4600},
                new ByteSignal(){address=70,               Description = "执行命令",Write=true,MaxValue=4,DefaultValue=0},
                new ByteSignal(){address=80,               Description = "MV前参数",Write=true,MaxValue=162,MinValue=1,DefaultValue=0},
                new ByteSignal(){address=81,               Description = "MV后参数",Write=true,MaxValue=162,MinValue=1,DefaultValue=0},
            };
        }
    }
}
