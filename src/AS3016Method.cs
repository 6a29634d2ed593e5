/*
 * Describes the writable parameter registers of one numbered method. Each AS3016Method holds 26
 * MethodByteSignal entries, and method 1 uses the addresses 201 to 226. The MethodByteSignal
 * constructor supplies shared defaults of 0 to 99, step 1, writable. Each entry's initializer then
 * overrides the default, the bounds, the unit or Coef where that parameter differs.
 */
using System.Collections.Generic;

namespace PelteTor.Modules
{
    public class MethodByteSignal : ByteSignal
    {
        public MethodByteSignal()
        {
            // These values are the fallback for every entry. The entry at offset 214 sets only
            // DefaultValue and MinValue 3, so it keeps this maximum of 99.
            MaxValue = 99;
            MinValue = 0;
            StepValue = 1;
            // Entries with another unit replace this text. For the choice registers, the Unit text
            // lists the allowed values and their labels, separated by '|'.
            Unit = "次";
            Write = true;
        }
    }
    public class AS3016Method
    {
        public List<MethodByteSignal> Method { get; set; }
        /// <summary>
        /// Each method's block is shifted by 26 addresses. For example, MethodID 3 gives 201+52=253
        /// up to 226+52=278. Nothing checks MethodID, so 0 yields 175 to 200 and negative values go
        /// lower still.
        /// </summary>
        public AS3016Method(int MethodID)
        {
            // Coef is 10 on the entries at offsets 212, 213 and 224 to 226; all others keep 1 from
            // ByteSignal. The four speed settings come in pairs: a selector from 0 to 2 followed
            // by a percentage from 1 to 100, whose Unit text ties it to option 2.
            Method = new List<MethodByteSignal>()
            {
                new MethodByteSignal(){address=201+26*(MethodID-1),            Description = "溶剂A进样前清洗次数",                     DefaultValue=6 },
                new MethodByteSignal(){address=202+26*(MethodID-1),            Description = "溶剂A进样后清洗次数",                     DefaultValue=3 },
                new MethodByteSignal(){address=203+26*(MethodID-1),            Description = "溶剂A使用量",                             DefaultValue=30, MaxValue=100,MinValue=30,Unit="% (针芯规格)"  },
                new MethodByteSignal(){address=204+26*(MethodID-1),            Description = "溶剂B进样前清洗次数",                     DefaultValue=2 },
                new MethodByteSignal(){address=205+26*(MethodID-1),            Description = "溶剂B进样后清洗次数",                     DefaultValue=2 },
                new MethodByteSignal(){address=206+26*(MethodID-1),            Description = "溶剂B使用量",                             DefaultValue=30, MaxValue=100,MinValue=30,Unit="% (针芯规格)"  },
                new MethodByteSignal(){address=207+26*(MethodID-1),            Description = "样品进样前清洗次数",                     DefaultValue=3 },
                new MethodByteSignal(){address=208+26*(MethodID-1),            Description = "样品清洗使用量",                         DefaultValue=30, MaxValue=100,MinValue=30,Unit="% (针芯规格)"  },
                new MethodByteSignal(){address=209+26*(MethodID-1),            Description = "溶剂节省模式选择",                       DefaultValue=0, MaxValue=1,MinValue=0,Unit="0 未选择|非0 选择"  },
                new MethodByteSignal(){address=210+26*(MethodID-1),            Description = "粘度延时",                           DefaultValue=1, MaxValue=60,MinValue=0,Unit="秒"  },
                new MethodByteSignal(){address=211+26*(MethodID-1),            Description = "泵样延时",                           DefaultValue=0, MaxValue=5000,MinValue=0,Unit="毫秒"  },
                new MethodByteSignal(){address=212+26*(MethodID-1),            Description = "进样前驻留",                           DefaultValue=0, MaxValue=1200,MinValue=0,Unit="秒",Coef=10  },
                new MethodByteSignal(){address=213+26*(MethodID-1),            Description = "进样后驻留",                           DefaultValue=0, MaxValue=1200,MinValue=0,Unit="秒",Coef=10  },
                new MethodByteSignal(){address=214+26*(MethodID-1),            Description = "泵样次数",                       DefaultValue=8, MinValue=3},
                new MethodByteSignal(){address=215+26*(MethodID-1),            Description = "进样模式",                       DefaultValue=0, MaxValue=3,MinValue=0,Unit="0 常规|1 连续|2 大体积进样|3 多层进样"},
                new MethodByteSignal(){address=216+26*(MethodID-1),            Description = "进针速度",                           DefaultValue=0, MaxValue=2,MinValue=0,Unit="0 快速|1 慢速|2 自定义"  },
                new MethodByteSignal(){address=217+26*(MethodID-1),            Description = "进针速度自定义值",                        DefaultValue=100,MaxValue=100,MinValue=1,Unit="% (选项2下有效)"  },
                new MethodByteSignal(){address=218+26*(MethodID-1),            Description = "取样速度",                           DefaultValue=1, MaxValue=2,MinValue=0,Unit="0 快速|1 慢速|2 自定义"  },
                new MethodByteSignal(){address=219+26*(MethodID-1),            Description = "取样速度定义值",                      DefaultValue=10,MaxValue=100,MinValue=1,Unit="% (选项2下有效)"  },
                new MethodByteSignal(){address=220+26*(MethodID-1),            Description = "进样速度",                           DefaultValue=0, MaxValue=2,MinValue=0,Unit="0 快速|1 慢速|2 自定义"  },
                new MethodByteSignal(){address=221+26*(MethodID-1),            Description = "进样速度定义值",                      DefaultValue=100,MaxValue=100,MinValue=1,Unit="% (选项2下有效)"  },
                new MethodByteSignal(){address=222+26*(MethodID-1),            Description = "泵样速度",                           DefaultValue=0, MaxValue=2,MinValue=0,Unit="0 快速|1 慢速|2 自定义"  },
                new MethodByteSignal(){address=223+26*(MethodID-1),            Description = "泵样速度定义值",                      DefaultValue=100,MaxValue=100,MinValue=1,Unit="% (选项2下有效)"  },
                new MethodByteSignal(){address=224+26*(MethodID-1),            Description = "气隙量",                             DefaultValue=0, MaxValue=2500,MinValue=0,Unit="微升",Coef=10  },
                new MethodByteSignal(){address=225+26*(MethodID-1),            Description = "L2进样量",                          DefaultValue=0, MaxValue=2500,MinValue=0,Unit="微升",Coef=10  },
                new MethodByteSignal(){address=226+26*(MethodID-1),            Description = "L3进样量",                             DefaultValue=0, MaxValue=2500,MinValue=0,Unit="微升",Coef=10  },
            };
        }
    }
}
