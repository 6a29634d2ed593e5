/*
 * Base description of one device register: its address and D-prefixed name, bounds, default, step,
 * unit, scale factor, location and current value. Subclasses set different defaults in their
 * constructors.
 */
using System;
using PelteTor.DataDef;

namespace PelteTor.Modules
{
    public class ByteSignal  
    {
        public string Name { get; set; }
        public string? Description { get; set; }
        public int address { get; set; }
        /// <summary>
        /// The setter drops the first character and parses the rest, so "D153" sets address 153. An
        /// empty string or a non-numeric remainder throws.
        /// </summary>
        public string addressName { get { return $"D{address}"; } set { string name=value;address=Convert.ToInt32(name.Substring(1, name.Length-1)); } }
        public MtdItemLoc Location { get; set; } = MtdItemLoc.Detail;
        public double Coef { get; set; } = 1;
        public bool Write { get; set; } = false;
        public object? Value { get; set; }
        public object DefaultValue { get; set; }
        public double MaxValue { get; set; }
        public double MinValue { get; set; }
        public int StepValue { get; set; }
        public string Unit { get; set; }
        public bool send()
        {
            return false;
        }
    }
}
