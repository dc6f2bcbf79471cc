/*
 * Prints a sale receipt by building a plain-text slip from the basket. The slip is sent as ASCII
 * bytes over a raw TCP connection to a network printer, and no response is read back.
 */
using System.Net.Sockets;
using System.Text;
using ShopManager.Models;

namespace ShopManager.Services;

public static class ReceiptPrinter
{
    public static void PrintReceipt(string printerIp, int port, List<SaleItem> basket)
    {
        string receipt = BuildReceipt(basket);

        using var client = new TcpClient();
        client.Connect(printerIp, port);

        using var stream = client.GetStream();
        // ASCII encoding replaces characters outside its range, such as Cyrillic names, with
        // question marks.
        var data = Encoding.ASCII.GetBytes(receipt);

        stream.Write(data, 0, data.Length);
    }

    private static string BuildReceipt(List<SaleItem> basket)
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("SHOPMANAGER");
        sb.AppendLine("-----------------------------");

        foreach (var item in basket)
        {
            // An item named Milk with quantity 2 and total 3.5 prints as "Milk  2  3.50".
            sb.AppendLine($"{item.Name}  {item.Quantity}  {item.Total:0.00}");
        }

        sb.AppendLine("-----------------------------");
        decimal total = basket.Sum(i => i.Total);

        sb.AppendLine($"TOTAL: {total:0.00}");
        sb.AppendLine("");
        sb.AppendLine("Thank you!");


        // Paper feed
        sb.AppendLine("\x1B" + "d" + "\x02");

        // Cut paper
        sb.AppendLine("\x1D" + "V" + "A");

        return sb.ToString();
    }
}
