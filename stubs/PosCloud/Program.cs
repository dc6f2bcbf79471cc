// Stand-in for the POS cloud server and the network receipt printer (neither reachable here):
// starts the printer stand-in on 127.0.0.1:<--printer-port> (default 9100), then the HTTP
// stand-in on --urls (default http://127.0.0.1:5080).
using PosCloud;

int printerPort = 9100;
int i = Array.IndexOf(args, "--printer-port");
if (i >= 0 && (i + 1 >= args.Length || !int.TryParse(args[i + 1], out printerPort)))
{
    Console.Error.WriteLine("Usage: --printer-port <port>");
    return 1;
}

var printer = new PrinterStandIn(printerPort);
printer.Start();
Console.WriteLine($"Receipt printer stand-in listening on 127.0.0.1:{printer.Port}");
try
{
    PosCloudServer.Build(args).Run();
}
finally
{
    printer.Stop();
}
return 0;
