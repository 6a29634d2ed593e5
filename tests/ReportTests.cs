/*
 * Drives CPluginAS3016's report path from a hand-built ChromDataPackage. AfterUpdateData reads the
 * run method and the bound sequence values, and then the first generator's DataFunc yields one
 * AS3016SampleInfo row. The tests check that row, and that a package without the recording item
 * returns false yet leaves the earlier row in place. They also check that the field expressions in
 * the view template name fields and a data-set name that the data template and DataFunc actually
 * provide.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PelteTor.DataDef;
using PelteTor.Modules;
using Xunit;

namespace AS3016.Tests
{
    public class ReportTests
    {
        private readonly CPluginAS3016 plugin = new CPluginAS3016();

        /// <summary>
        /// Each given object is wrapped in order, so Params[i].Value is values[i].
        /// </summary>
        private static MtdValue Value(string name, params object[] values) =>
            new MtdValue { Name = name, Params = values.Select(v => new MtdValue.ParamValue { Value = v }).ToList() };

        /// <summary>
        /// The run method starts with the record item, with params true and 1, followed by run; the
        /// bound sequence item holds the bottle and an injection volume of 5.
        /// </summary>
        private static ChromDataPackage Package(string record, int bottle, params MtdValue[] run)
        {
            var data = new ChromDataPackage();
            data.RunMtd.List.Add(Value(record, true, 1));
            data.RunMtd.List.AddRange(run);
            data.ChromInfo.BindSeqItem.BindMtdValues.Add(Value("样品瓶(1)", bottle));
            data.ChromInfo.BindSeqItem.BindMtdValues.Add(Value("进样量(1)", 5));
            return data;
        }

        private CPluginAS3016.AS3016SampleInfo Row(ChromDataPackage data)
        {
            // Calls the first generator's DataFunc with empty lists and requires exactly one
            // result whose Value is a one-element list of sample rows.
            var rows = plugin.GetReportGenFuncs()[0].DataFunc(data, new List<ChromDataPackage>(), new List<ReportData>());
            return Assert.IsType<List<CPluginAS3016.AS3016SampleInfo>>(rows.Single().Value).Single();
        }

        [Fact]
        public void AfterUpdateDataFillsTheRowAndKeepsItWithoutRecordedData()
        {
            var data = Package("记录数据", 5, Value("自动进样(1)"));
            Assert.True(plugin.AfterUpdateData(data, 0).Result);
            var row = Row(data);
            Assert.Equal("5", row.Bottle1);
            Assert.Equal("5μL", row.Volumn1);
            Assert.True(row.HasChan1 && row.UseALS1 && !row.HasChan2 && !row.UseALS2);

            // The same plugin instance is reused, so the row from the earlier call survives: the
            // bottle stays 5 although this package names bottle 7.
            var other = Package("其他", 7, Value("自动进样(1)"));
            Assert.False(plugin.AfterUpdateData(other, 0).Result);
            Assert.Equal("5", Row(other).Bottle1);
        }

        [Fact]
        public void BlockHasOneLineOfFieldsPerRecordedChannelBoundToTheDataSet()
        {
            var data = Package("记录数据", 5, Value("自动进样(1)"));
            // With the record item's second param set to 0, the block holds the bottle and volume
            // labels plus one plain text line, as asserted below.
            data.RunMtd.List[0].Params[1].Value = 0;
            Assert.True(plugin.AfterUpdateData(data, 0).Result);
            var func = plugin.GetReportGenFuncs().Single();

            double top = 0;
            var block = func.ViewTemplateFunc(new ReportT(), ref top);
            var texts = block.OfType<RepTextbox>().ToList();
            Assert.Equal(new[] { "样品瓶(1):", "进样量(1):", "通道2手动进样" },
                texts.Where(x => !x.Value.StartsWith("=")).Select(x => x.Value));
            Assert.Single(block.OfType<RepLine>());
            // top advances by 0.82217 per block line, so three lines give 2.46651, compared to
            // five decimal places.
            Assert.Equal(3 * 0.82217, top, 5);

            var schema = func.DataTemplateFunc(new ReportT()).Single();
            // Takes the field name and the data-set name from each expression of the form
            // Fields!Name.Value, "Set"; only Bottle1 and Volumn1 match.
            var fields = texts.Select(x => Regex.Match(x.Value, @"Fields!(\w+)\.Value, ""(\w+)""")).Where(m => m.Success).ToList();
            Assert.Equal(new[] { "Bottle1", "Volumn1" }, fields.Select(m => m.Groups[1].Value));
            Assert.All(fields, m => Assert.Contains(schema.Fields, f => f.Name == m.Groups[1].Value));
            Assert.All(fields, m => Assert.Equal(schema.Name, m.Groups[2].Value));
            // DataFunc also accepts null lists here, and its result carries the same data-set name
            // as the schema.
            Assert.Equal(schema.Name, func.DataFunc(data, null, null).Single().Name);
        }
    }
}
