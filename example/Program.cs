// The host's part, and no more: creates the AS3016 module and the report plug-in as the
// workstation does, calls Run() every 200 ms, and runs one command a line from standard input.
// Usage: Example <system config> <user config>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PelteTor.DataDef;
using PelteTor.Modules;

if (args.Length != 2)
{
    Console.WriteLine("usage: Example <system config> <user config>");
    return 2;
}
IModule module = new AS3016 { SysCtrl = new ConsoleSysCtrl() };
Console.WriteLine($"Init: {module.Init(args[0], args[1])}  {module.GetName()} {module.GetVersion()} {module.GetState()}");
using var timer = new Timer(_ => module.Run(), null, 0, 200);
var plugin = new CPluginAS3016();
plugin.Init(new ProChromSysCfg(), new ProChromUsrCfg());
var values = new List<MtdValue>();

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith('#'))
    {
        continue;
    }
    Console.WriteLine($"> {line}");
    switch (words[0])
    {
        case "SetConfig":
            Console.WriteLine(module.SetConfig(int.Parse(words[1])));
            break;
        case "SetEnable":
            Console.WriteLine(module.SetEnable(bool.Parse(words[2]), words[1]));
            break;
        case "SetBackSampler":
            Console.WriteLine(module.SetBackSampler(bool.Parse(words[2]), words[1]));
            break;
        case "Items":
            foreach (var item in module.GetMtdItems())
            {
                Console.WriteLine($"{item.Name} [{item.Context}] {string.Join(" ", item.Params.Select(p => $"{p.Defvalue}{p.Name} ({p.MinValue}..{p.MaxValue})"))}");
            }
            break;
        case "View":
            var view = module.GetMtdView();
            Console.WriteLine("bind: " + string.Join(" ", view.BindList.Select(x => $"{x.ctrlname}={x.name}")));
            Console.WriteLine("view: " + string.Join(" ", view.ViewList.Select(x => $"{x.ctrlname}.{x.element}")));
            break;
        case "Errors":
            module.GetErrorCfgs().ForEach(x => Console.WriteLine($"{x.ErrorId} {x.Type} {x.Desc}"));
            break;
        case "Set":
            var value = new MtdValue
            {
                Name = words[1],
                Time = double.Parse(words[2]),
                Params = words.Skip(3).Select(w => new MtdValue.ParamValue { Value = Parse(w) }).ToList(),
            };
            values.Add(value);
            Console.WriteLine(module.SetMtdValue(value));
            break;
        case "State":
            module.SetRunState(Enum.Parse<RUNState>(words[1]));
            break;
        case "Alarms":
            var cfgs = module.GetErrorCfgs();
            foreach (var status in ErrorHandler.GetInstance().Status)
            {
                Console.WriteLine($"alarm {status.Cfg.ErrorId} {cfgs.Find(x => x.ErrorId == status.Cfg.ErrorId)?.Desc}");
            }
            break;
        case "Report":
            var data = new ChromDataPackage();
            data.RunMtd.List.AddRange(values);
            data.ChromInfo.BindSeqItem.BindMtdValues.AddRange(values);
            Console.WriteLine($"AfterUpdateData: {plugin.AfterUpdateData(data, 0).Result}");
            foreach (var func in plugin.GetReportGenFuncs())
            {
                double top = 0;
                Console.WriteLine($"block {func.Name}: " + string.Join(" | ", func.ViewTemplateFunc(new ReportT(), ref top).OfType<RepTextbox>().Select(x => x.Value)));
                foreach (var set in func.DataTemplateFunc(new ReportT()))
                {
                    Console.WriteLine($"data set {set.Name}: " + string.Join(" ", set.Fields.Select(x => $"{x.Name}:{x.TypeName}")));
                }
                foreach (var rows in func.DataFunc(data, new List<ChromDataPackage>(), new List<ReportData>()))
                {
                    foreach (var row in (IEnumerable)rows.Value)
                    {
                        Console.WriteLine($"row {rows.Name}: " + string.Join(" ", row.GetType().GetProperties().Select(p => $"{p.Name}={p.GetValue(row)}")));
                    }
                }
            }
            break;
        case "Wait":
            Thread.Sleep(int.Parse(words[1]));
            break;
        default:
            Console.WriteLine("commands: SetConfig N | SetEnable NAME true|false | SetBackSampler NAME true|false | Items | View | Errors | Set NAME TIME [VALUE...] | State RUNNING|STOP | Alarms | Report | Wait MS");
            break;
    }
}
return 0;

static object Parse(string word) =>
    bool.TryParse(word, out var flag) ? flag : double.TryParse(word, out var number) ? number : word;

/// <summary>
/// The host's system controller: prints the IO values the module hands it.
/// </summary>
class ConsoleSysCtrl : ISysCtrl
{
    public void SetData(MtdValue value) => Console.WriteLine($"IO {value.Name} = {value.Params[0].Value}");
}
