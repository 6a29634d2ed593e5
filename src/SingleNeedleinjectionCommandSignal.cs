/*
 * Lists three writable registers, 120 to 122, all with step 1. The entries at 120 and 122 are
 * placed at MtdItemLoc.Main, while 121 keeps Detail from ByteSignal.
 */
using System.Collections.Generic;
using PelteTor.DataDef;

namespace PelteTor.Modules
{
    public class SingleNeedleinjectionByteSignal : ByteSignal
    {
        public SingleNeedleinjectionByteSignal()
        {
            StepValue = 1;
            Write = true;
        }
    }
    public class AS3016SingleNeedleinjection
    {
        public List<SingleNeedleinjectionByteSignal> singleNeedleinjectionByteSignals { get; set; }
        public AS3016SingleNeedleinjection()
        {
            // Only the entry at 122 sets Coef to 10; the others keep 1. Its range is 0 to 250,
            // while 120 and 121 start at 1.
            singleNeedleinjectionByteSignals = new List<SingleNeedleinjectionByteSignal>()
            {
                new SingleNeedleinjectionByteSignal(){address=120,               Description = "样品瓶",DefaultValue=1, MaxValue=150,MinValue=1, Unit="瓶号" ,Location = MtdItemLoc.Main},
                new SingleNeedleinjectionByteSignal(){address=121,               Description = "自动进样方法",DefaultValue=1, MaxValue=20,MinValue=1,Unit="编号"  },
                new SingleNeedleinjectionByteSignal(){address=122,               Description = "进样量",DefaultValue=1,MaxValue=250,MinValue=0, Unit="微升",Coef=10, Location = MtdItemLoc.Main },

            };
        }
    }
}
