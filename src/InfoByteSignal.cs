/*
 * Sets read-only defaults of minimum 0, step 1 and default 0, which object initializers may
 * override.
 */
namespace PelteTor.Modules
{                       //类名    继承谁
    public class InfoByteSignal : ByteSignal
    {
        public InfoByteSignal()
        {
            MinValue = 0;
            StepValue = 1;
            Write = false;
            DefaultValue = 0;
        }
    }
}
