/*
 * Collects autosampler sample details for a chromatography run and emits them as a block in the
 * report. The three data hooks all funnel into UpdateData, which reads the run method and the
 * bound sequence item into the single shared _info object. GetReportGenFuncs registers three
 * callbacks. The layout builder places text boxes whose expressions read fields of the
 * DataSetAS3016Sample data set, the data-type builder declares those fields, and the data builder
 * supplies _info as that set's only row. The report therefore shows whatever the most recent
 * UpdateData call wrote.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelteTor.Common;
using PelteTor.DataDef;
using PelteTor.Logger;

namespace PelteTor.Modules
{
    public class CPluginAS3016 : ChromPluginModel
    {
        /// <summary>
        /// Shared by every hook and report callback and updated in place, never replaced. Any field
        /// that a later update does not set keeps its earlier or default value; for example,
        /// Bottle2 stays "1" when no "样品瓶(2)" item is bound.
        /// </summary>
        private AS3016SampleInfo _info = new AS3016SampleInfo();
        /// <summary>
        /// Keyed by the class's full type name; it supplies the localized label texts used in the
        /// report block.
        /// </summary>
        private PelteTorLocalizer Localizer = new PelteTorLocalizer(typeof(CPluginAS3016).ToString(), PelteTorLocalizer.CurrentLanguage);
        public AS3016UsrCfg UsrCfg = new AS3016UsrCfg();

        public override string GetName()
        {
            return "AS3016报告插件";
        }

        public override void Init(ProChromSysCfg syscfg, ProChromUsrCfg usrcfg)
        {
            // Only clears the license requirement; syscfg and usrcfg are not read.
            _needLicense = false;
        }

        public override RespMsg ChangeData(ChromDataPackage data, int chan)
        {
            var ret = new RespMsg();
            // The base hook runs first, so UpdateData sees any changes it makes to data. An
            // exception from the base call is logged and returned in Info.
            try { base.ChangeData(data, chan);return UpdateData(data, chan); }
            catch (System.Exception e) { Log.Error(e); ret.Info = e.Message; }
            return ret;
        }

        public override RespMsg BeforeUpdateData(ChromDataPackage data, int chan)
        {
            var ret = new RespMsg();
            try { base.BeforeUpdateData(data, chan);return UpdateData(data, chan); }
            catch (System.Exception e) { Log.Error(e); ret.Info = e.Message; }
            return ret;
        }

        public override RespMsg AfterUpdateData(ChromDataPackage data, int chan)
        {
            // Unlike the two hooks above, this hook does not catch an exception thrown by the base
            // call.
            base.AfterUpdateData(data, chan);
            return UpdateData(data, chan);
        }

        public RespMsg UpdateData(ChromDataPackage data, int chan)
        {
            var ret = new RespMsg();
            try
            {
                MtdValues mtds = data.RunMtd;
                // Finds the first entry named "记录数据" whose first parameter converts to true. If
                // none matches, Find returns null and the next line throws, so the catch below
                // logs it and no _info field changes.
                var datamtd = mtds.List.Find(a => a.Name == "记录数据" && a.Params.Count > 0 && AConvert.ToBoolean(a.Params[0].Value));
                var cnt = 0;
                // The optional second parameter selects channels. 0 shows both, 1 shows only
                // channel 1 and 2 shows only channel 2. Any other value, such as 3, clears both
                // flags, so the block draws only its separator line.
                if (datamtd.Params.Count > 1)
                {
                    cnt = AConvert.ToInt32(datamtd.Params[1].Value);
                }
                _info.HasChan1 = cnt == 0 || cnt == 1;
                _info.HasChan2 = cnt == 0 || cnt == 2;
                // Because && binds tighter than ||, any name containing "双塔" enables both
                // channels. Otherwise the name must contain both "自动进样" and the channel tag "(1)"
                // or "(2)".
                _info.UseALS1 = mtds.List.Find(a => a.Name.Contains("自动进样") && a.Name.Contains("(1)") || a.Name.Contains("双塔")) != null;
                _info.UseALS2 = mtds.List.Find(a => a.Name.Contains("自动进样") && a.Name.Contains("(2)") || a.Name.Contains("双塔")) != null;
                // Bottle and volume come from the sequence item's bound method values, not from
                // the run method, and only Params[0] is read. A volume value of 5 is stored as
                // "5μL".
                foreach (var mtd in data.ChromInfo.BindSeqItem.BindMtdValues)
                {
                    if (mtd.Name == "样品瓶(1)")
                    {
                        _info.Bottle1 = mtd.Params[0].Value.ToString();
                    }
                    else if (mtd.Name == "样品瓶(2)")
                    {
                        _info.Bottle2 = mtd.Params[0].Value.ToString();
                    }
                    if (mtd.Name == "进样量(1)")
                    {
                        _info.Volumn1 = mtd.Params[0].Value.ToString() + "μL";
                    }
                    else if (mtd.Name == "进样量(2)")
                    {
                        _info.Volumn2 = mtd.Params[0].Value.ToString() + "μL";
                    }
                }
                // Result becomes true only when every step above completed; on an exception the
                // fields set before the failure keep their new values.
                ret.Result = true;
            }
            catch (Exception e)
            {
                Log.Error(e);
                ret.Info = e.Message;
            }
            return ret;
        }

        private DataStruct CreateData(string name, int index, double value, string comment, string unit)
        {
            return new DataStruct()
            {
                Name = name,
                Value = value,
                Comment = comment,
                Unit = unit
            };
        }

        #region ReportGenFunc

        public override List<ReportGenFunc> GetReportGenFuncs()
        {
            return new List<ReportGenFunc>()
            {
                new ReportGenFunc()
                {
                    // GenBlockAS3016Info takes top by ref, so it is wrapped in a FuncEx delegate
                    // rather than assigned directly.
                    Name = Localizer[ "自动进样信息" ],
                    ViewTemplateFunc = new FuncEx<ReportT, double, List<object>>(GenBlockAS3016Info),
                    DataTemplateFunc = GenReportDataTypeInfo,
                    DataFunc = GenReportDataAS3016Info
                }
            };
        }

        /// <summary>
        /// Lays out rows downward from top and advances top through the ref parameter, so the
        /// caller can place the next block below. Half a row of padding sits above and below, each
        /// shown channel adds h, and a gray line closes the block. For example, with both channels
        /// shown and top = 0, the rows sit at 0.411085 and 1.233255, and the line is drawn at the
        /// final top of 2.46651.
        /// </summary>
        private List<object> GenBlockAS3016Info(ReportT t, ref double top)
        {
            var marginLeft = 1.50;
            var MaxWidth = 19.50;
            var h = 0.82217;
            var firstLabelStartLeft = 1.77;
            var secondLabelStartLeft = 10.50;
            var contentWidth = 3.61662;

            var ret = new List<object>();

            var font = new ReportFont("微软雅黑", 10, ReportFontStyle.Regular);

            var text = new RepTextbox();

            top += h / 2;
            if (_info.HasChan1)
            {
                if (_info.UseALS1)
                {
                    ret.Add(ReportT.CreateText(Localizer["样品瓶(1)"] + ":", firstLabelStartLeft, top, 2.34125, 0.67938, font));
                    // The value is a report expression that takes the first Bottle1 of
                    // DataSetAS3016Sample. The data set name and the field name must match those
                    // declared in GenReportDataTypeInfo and the property names of
                    // AS3016SampleInfo.
                    text = ReportT.CreateText("=First(Fields!Bottle1.Value, \"DataSetAS3016Sample\")", 3.57412, top, contentWidth, 0.67938, font);
                    // A solid bottom border underlines the value box.
                    text.Style = new RepStyleType() { BottomBorder = new RepBorderType() { Style = "Solid" } };
                    ret.Add(text);
                    ret.Add(ReportT.CreateText(Localizer["进样量(1)"] + ":", secondLabelStartLeft, top, 2.34125, 0.67938, font));
                    text = ReportT.CreateText("=First(Fields!Volumn1.Value, \"DataSetAS3016Sample\")", 12.50, top, contentWidth, 0.67938, font);
                    text.Style = new RepStyleType() { BottomBorder = new RepBorderType() { Style = "Solid" } };
                    ret.Add(text);
                    top += h;
                }
                else
                {
                    // Without the autosampler, the row is a single wide text box stating manual
                    // injection for channel 1.
                    ret.Add(ReportT.CreateText(Localizer["通道1手动进样"], firstLabelStartLeft, top, 10, 0.67938, font));
                    top += h;
                }
            }
            // Channel 2 uses the same layout and is placed below channel 1 when both are shown.
            if (_info.HasChan2)
            {
                if (_info.UseALS2)
                {
                    ret.Add(ReportT.CreateText(Localizer["样品瓶(2)"] + ":", firstLabelStartLeft, top, 2.34125, 0.67938, font));
                    text = ReportT.CreateText("=First(Fields!Bottle2.Value, \"DataSetAS3016Sample\")", 3.57412, top, contentWidth, 0.67938, font);
                    text.Style = new RepStyleType() { BottomBorder = new RepBorderType() { Style = "Solid" } };
                    ret.Add(text);
                    ret.Add(ReportT.CreateText(Localizer["进样量(2)"] + ":", secondLabelStartLeft, top, 2.34125, 0.67938, font));
                    text = ReportT.CreateText("=First(Fields!Volumn2.Value, \"DataSetAS3016Sample\")", 12.50, top, contentWidth, 0.67938, font);
                    text.Style = new RepStyleType() { BottomBorder = new RepBorderType() { Style = "Solid" } };
                    ret.Add(text);
                    top += h;
                }
                else
                {
                    ret.Add(ReportT.CreateText(Localizer["通道2手动进样"], firstLabelStartLeft, top, 10, 0.67938, font));
                    top += h;
                }
            }
            top += h / 2;
            // Both ends share the same y, so the line is horizontal, spanning marginLeft to
            // MaxWidth.
            ret.Add(ReportT.CreateLine(marginLeft, top, MaxWidth, top, 1, Color.Gray, BorderLineStyle.Solid));
            return ret;
        }

        /// <summary>
        /// Declares the data set that the block's expressions read. Its name, DataSetAS3016Sample,
        /// must match the Name given in GenReportDataAS3016Info.
        /// </summary>
        public List<RepDataSetType> GenReportDataTypeInfo(ReportT rt)
        {
            var dataSet = new RepDataSetType()
            {
                Name = "DataSetAS3016Sample"
            };
            dataSet.Query.DataSourceName = "ReportViewerData";
            dataSet.DataSetInfo.DataSetName = "ReportViewerData";
            dataSet.DataSetInfo.TableName = "AS3016SampleInfo";
            dataSet.DataSetInfo.ObjectDataSourceType = "ReportViewerData.AS3016SampleInfo, ReportViewerTest, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
            // Each field name and DataField equals an AS3016SampleInfo property name, which is how
            // a row's values reach the report.
            dataSet.Fields.Add(new RepFieldType() { Name = "Bottle1", TypeName = "System.Int32", DataField = "Bottle1" });
            dataSet.Fields.Add(new RepFieldType() { Name = "Bottle2", TypeName = "System.Int32", DataField = "Bottle2" });
            dataSet.Fields.Add(new RepFieldType() { Name = "Volumn1", TypeName = "System.String", DataField = "Volumn1" });
            dataSet.Fields.Add(new RepFieldType() { Name = "Volumn2", TypeName = "System.String", DataField = "Volumn2" });
            return new List<RepDataSetType>() { { dataSet } };
        }

        private List<ReportData> GenReportDataAS3016Info(ChromDataPackage data, List<ChromDataPackage> others, List<ReportData> rdatas)
        {
            var ret = new List<ReportData>();
            // The row is the shared _info object itself, so the report shows the values left by
            // the last UpdateData call.
            var rows = new List<AS3016SampleInfo>() { _info };
            ret.Add(new ReportData() { Name = "DataSetAS3016Sample", Value = rows });
            return ret;
        }

        #endregion ReportGenFunc

        #region 数据类定义

        /// <summary>
        /// Until UpdateData changes them, the defaults show channel 1 only, with both channels
        /// marked as using the autosampler.
        /// </summary>
        public class AS3016SampleInfo
        {
            public string Bottle1 { get; set; } = "0";
            public string Bottle2 { get; set; } = "1";
            public string Volumn1 { get; set; } = "10.00μL";
            public string Volumn2 { get; set; } = "10.00μL";
            public bool HasChan1 { get; set; } = true;
            public bool HasChan2 { get; set; }
            public bool UseALS1 { get; set; } = true;
            public bool UseALS2 { get; set; } = true;
        }

        public class AS3016UsrCfg
        {
        }
        #endregion 数据类定义
    }
}
