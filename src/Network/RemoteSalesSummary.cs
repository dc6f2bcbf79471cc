namespace ShopManager.Network;

public sealed record RemoteSalesSummary(int Transactions, decimal TotalSales, decimal VatTotal);
