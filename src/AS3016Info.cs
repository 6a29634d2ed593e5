/*
 * Defines the status and run-readout registers as a list of InfoByteSignal entries, each with an
 * address, a description and numeric bounds. The InfoByteSignal constructor runs first and sets
 * every entry to read-only, minimum 0, step 1 and default 0. Each entry's object initializer then
 * replaces whichever of these values it sets.
 */
using System.Collections.Generic;

namespace PelteTor.Modules
{
    public class AS3016Info
    {
        /// <summary>
        /// Addresses run 2 to 7, then 10 to 22, then 131 and 153, in ascending order.
        /// </summary>
        public List<InfoByteSignal> infoByteSignals { get; set; }
        public AS3016Info()
        {
            // Object initializers run after the InfoByteSignal constructor, so their values
            // replace its defaults. That is why the entry at 7 is the only writable one here, with
            // maximum and step both 32. The entry at 21 sets StepValue 0, while every other entry
            // keeps a step of 1. Entries 2 to 7 set no minimum and keep the constructor's 0.
            // Entries 11 to 18 raise the minimum to 1.
            infoByteSignals = new List<InfoByteSignal>()
            {
                new InfoByteSignal()                { address=2,    Description = "运行状态显示"        , MaxValue = 9},
                new InfoByteSignal()                { address=3,    Description = "错误状态显示"        , MaxValue = 1},
                new InfoByteSignal()                { address=4,    Description = "运行完成状态"        , MaxValue = 6},
                new InfoByteSignal()                { address=5,    Description = "模块运行状态"        , MaxValue = 5},
                new InfoByteSignal()                { address=6,    Description = "GC就绪状态"     ,     MaxValue = 1},
                new InfoByteSignal() { address = 7, Description = "错误状态",MaxValue = 32,StepValue=32,Write=true},
                new InfoByteSignal()                { address=10,   Description = "定位样品盘的瓶位检测状态",        MaxValue = 1,    MinValue = 0,DefaultValue=0,StepValue=1},
                new InfoByteSignal() { address = 11, Description = "运行序列号显示",     MaxValue = 150, MinValue = 1,DefaultValue=1,StepValue=1, },
                new InfoByteSignal() { address = 12, Description = "运行序列方法显示",     MaxValue = 20, MinValue = 1,DefaultValue=1,StepValue=1, },
                new InfoByteSignal() { address = 13, Description = "运行序列瓶次显示",     MaxValue = 99, MinValue = 1,DefaultValue=1,StepValue=1, },
                new InfoByteSignal() { address = 14, Description = "运行序列开始瓶位显示", MaxValue = 150, MinValue = 1,DefaultValue=1,StepValue=1, },
                new InfoByteSignal() { address = 15, Description = "运行序列结束瓶位显示", MaxValue = 150, MinValue = 1,DefaultValue=1,StepValue=1, },
                new InfoByteSignal() { address = 16, Description = "运行序列当前瓶位显示", MaxValue = 150, MinValue = 1,DefaultValue=1,StepValue=1,},
                new InfoByteSignal() { address = 17, Description = "运行序列当前瓶次显示", MaxValue = 150, MinValue = 1,DefaultValue=1,StepValue=1, },
                new InfoByteSignal() { address = 18, Description = "运行序列进样量显示", MaxValue = 2500, MinValue = 1,DefaultValue=10,StepValue=1,},
                new InfoByteSignal() { address = 19, Description = "运行序列分析时间显示", MaxValue = 9990, MinValue = 0,DefaultValue=100,StepValue=1 },
                new InfoByteSignal() { address = 20, Description = "运行序列剩余时间显示", MaxValue = 9990, MinValue = 0,DefaultValue=0 ,StepValue=1},
                new InfoByteSignal() { address = 21, Description = "进样针规格显示", MaxValue = 9990, MinValue = 0,DefaultValue=10,StepValue=0,},
                new InfoByteSignal() { address = 22, Description = "样品盘规格显示", MaxValue = 3, MinValue = 0,DefaultValue=0 ,StepValue=1,},
                new InfoByteSignal(){ address=131,  Description = "进样器输出信号"      ,    MaxValue = 3,    MinValue = 0,DefaultValue=0,StepValue=1},
                new InfoByteSignal() { address = 153, Description = "浮点转换基数", MaxValue = 1000, MinValue = 0,DefaultValue=10,StepValue=1},

            };
        }
    }
}
