// Stand-in for the serial devices: serves the AS3016 samplers and tray on a pseudo-terminal.
// Usage: AS3016Device <path> [id:address=value ...]
using System;
using System.Linq;
using System.Threading;

if (args.Length == 0)
{
    Console.WriteLine("usage: AS3016Device <path> [id:address=value ...]");
    return 2;
}
using var device = new AS3016Device.AS3016Device(args[0], args.Skip(1));
Console.WriteLine($"serving the samplers and the tray (id {AS3016Device.AS3016Device.TrayId}) on {device.Path}");
var ended = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; ended.Set(); };
ended.Wait();
return 0;
