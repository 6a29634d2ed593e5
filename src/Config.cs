/*
 * Defines XML-serialized settings for the autosamplers. AS3016Configs groups one sampler's
 * settings, including the AS3016SysCfg whose as3016ID AS3016 uses to suffix view names.
 * AS3016Command seeds a single writable command signal.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PelteTor.DataDef;

namespace PelteTor.Modules
{
    public class CommandByteSignal : ByteSignal
    {
		public CommandByteSignal()
        {
        }
        /// <summary>
        /// Computed from address and left out of the XML. Address 150 yields D150, the Context that
        /// AS3016 sends with the run command.
        /// </summary>
        [XmlIgnore]
        public string addressName { get { return $"D{address}"; } }
    }



    public class AS3016Command
    {
        public AS3016Command()
        {
            commandByteSignal = new List<CommandByteSignal>();
            // Each new instance starts with this one signal at address 150: writable, from 0 to 5
            // in steps of 1, with default 0.
            commandByteSignal.Add(new CommandByteSignal()
            {
                address = 150,
                MaxValue = 5,
                MinValue = 0,
                DefaultValue = 0,
                Description = "仪器操作命令控制",
                StepValue = 1,
                Write = true
            });
        }

        public List<CommandByteSignal> commandByteSignal { get; set; }       
    }
    /// <summary>
    /// 独立变量
    /// </summary>
    public class AS3016Configs
    {
        public AS3016Senior aS3016Senior { get; set; }
        public AS3016SingleNeedleinjection aS3016SingleNeedleinjection { get; set; }
        public AS3016Command aS3016Command { get; set; }
        public AS3016Info aS3016Info { get; set; }
        public AS3016SpecimenDisc aS3016SpecimenDisc { get; set; }
        public AS3016Method aS3016Method { get; set; }
        public AS3016Solvent aS3016Solvent { get; set; }
        public AS3016SysCfg aS3016SysCfg { get; set; }// 自动进样器参数
        public AS3016UsrCfg aS3016UsrCfg { get; set; }
    }
}
