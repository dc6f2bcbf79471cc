// Stand-in for the network receipt printer (not reachable here): ReceiptPrinter opens one TCP
// connection per receipt and writes ASCII text; this reads each connection to its end, prints
// the text to the console and keeps it in Receipts.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace PosCloud;

public sealed class PrinterStandIn
{
    private readonly int _port;
    private readonly ConcurrentQueue<string> _receipts = new();
    private readonly object _consoleLock = new();
    private TcpListener? _listener;
    private CancellationTokenSource? _cts;

    public PrinterStandIn(int port) => _port = port;

    /// <summary>The bound port (the actual one when constructed with 0), valid after Start.</summary>
    public int Port => _listener is null ? _port : ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>Receipts received so far, oldest first, exactly as sent.</summary>
    public IReadOnlyList<string> Receipts => _receipts.ToArray();

    public void Start()
    {
        if (_listener is not null) return;
        _cts = new CancellationTokenSource();
        _listener = new TcpListener(IPAddress.Loopback, _port);
        _listener.Start();
        _ = AcceptLoopAsync(_listener, _cts.Token);
    }

    public void Stop()
    {
        _cts?.Cancel();
        _listener?.Stop();
        _listener = null;
    }

    private async Task AcceptLoopAsync(TcpListener listener, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(ct); }
            catch (Exception) { return; } // stopped
            _ = HandleAsync(client, ct);
        }
    }

    private async Task HandleAsync(TcpClient client, CancellationToken ct)
    {
        using (client)
        {
            try
            {
                using var buffer = new MemoryStream();
                await client.GetStream().CopyToAsync(buffer, ct);
                var text = Encoding.ASCII.GetString(buffer.ToArray());
                _receipts.Enqueue(text);

                // The printer acts on its control codes (ESC d n = feed, GS V m = cut); they are not shown.
                var printable = Regex.Replace(text, @"\x1Bd.|\x1DV.|[\p{Cc}-[\n\t]]", "", RegexOptions.Singleline);
                lock (_consoleLock)
                {
                    Console.WriteLine($"----- receipt printed {DateTime.Now:HH:mm:ss} -----");
                    Console.WriteLine(printable.TrimEnd('\n'));
                    Console.WriteLine("----- end of receipt -----");
                }
            }
            catch (Exception ex) when (ex is IOException or SocketException or OperationCanceledException)
            {
                // Connection dropped or printer stopped: nothing is printed.
            }
        }
    }
}
