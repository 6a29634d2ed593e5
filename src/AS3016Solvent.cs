/*
 * Lists the sixteen solvent and waste registers, 30 to 45. Each is a SolventByteSignal that
 * defaults to a range of 0 to 4000, step 1, writable, with the unit string 微升.
 */
using System.Collections.Generic;

namespace PelteTor.Modules
{
    public class SolventByteSignal : ByteSignal
    {
        /// <summary>
        /// Every member here, Unit included, hides the ByteSignal member of the same name. Through
        /// a ByteSignal reference, Unit is unset and MaxValue is the base value, not 4000.
        /// </summary>
        public string addressName { get { return $"D{address}"; } }
        public int MinValue { get; set; }
        public object DefaultValue { get; set; } = 4000;
        public int MaxValue { get; set; } = 4000;
        public int StepValue { get; set; } = 1;
        public string Unit { get; set; } = "微升";
        public bool Write { get; set; } = true;
    }
    public class AS3016Solvent
    {
        public List<SolventByteSignal> solventByteSignals { get; set; }
        public AS3016Solvent()
        {
            // Only the entries at 30 and 36 keep the class default of 4000. Every other entry sets
            // DefaultValue to 0, and all keep MaxValue 4000.
            solventByteSignals = new List<SolventByteSignal>()
            {
                new SolventByteSignal(){address=30,               Description = "溶剂A1设置/显示地址"},
                new SolventByteSignal(){address=31,               Description = "溶剂A2设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=32,               Description = "溶剂A3设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=33,               Description = "溶剂A4设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=34,               Description = "溶剂A5设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=35,               Description = "溶剂A6设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=36,               Description = "溶剂B1设置/显示地址"},
                new SolventByteSignal(){address=37,               Description = "溶剂B2设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=38,               Description = "溶剂B3设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=39,               Description = "溶剂B4设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=40,               Description = "溶剂B5设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=41,               Description = "废液A1设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=42,               Description = "废液A2设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=43,               Description = "废液A3设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=44,               Description = "废液B1设置/显示地址",DefaultValue=0},
                new SolventByteSignal(){address=45,               Description = "废液B2设置/显示地址",DefaultValue=0},

            };
        }
    }
}
