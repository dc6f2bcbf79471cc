using System.Globalization;
using Microsoft.Data.Sqlite;
using ShopManager.Models;

namespace ShopManager.Data;

/// <summary>
/// The shop's local SQLite database, in the same file that RemoteSyncService reads. Every value
/// goes into SQL as a parameter.
/// </summary>
public static class Database
{
    private static readonly string DbPath =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "ShopManager",
            "shop.db"
        );

    // Money is kept as TEXT, which holds a decimal exactly as it was given.
    private const string Schema = @"
        CREATE TABLE IF NOT EXISTS settings (key TEXT PRIMARY KEY, value TEXT);
        CREATE TABLE IF NOT EXISTS admin (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            email TEXT NOT NULL,
            password_hash TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS users (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            name TEXT NOT NULL,
            email TEXT NOT NULL,
            password_hash TEXT NOT NULL,
            role TEXT NOT NULL,
            is_active INTEGER NOT NULL DEFAULT 1,
            created_at TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS categories (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            code TEXT NOT NULL DEFAULT '',
            name TEXT NOT NULL UNIQUE COLLATE NOCASE,
            created_at TEXT NOT NULL,
            updated_at TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS suppliers (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            name TEXT NOT NULL,
            contact_name TEXT NOT NULL DEFAULT '',
            phone TEXT NOT NULL DEFAULT '',
            email TEXT NOT NULL DEFAULT '',
            address TEXT NOT NULL DEFAULT '');
        CREATE TABLE IF NOT EXISTS products (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            name TEXT NOT NULL,
            barcode TEXT NOT NULL UNIQUE,
            stock_quantity INTEGER NOT NULL DEFAULT 0,
            buy_price_ex_vat TEXT NOT NULL,
            sell_price_inc_vat TEXT NOT NULL,
            category_id INTEGER NOT NULL,
            supplier_id INTEGER,
            expiry_date TEXT,
            is_vat_exempt INTEGER NOT NULL DEFAULT 0,
            is_active INTEGER NOT NULL DEFAULT 1,
            created_at TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS stock_ins (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            product_id INTEGER NOT NULL,
            quantity INTEGER NOT NULL,
            stock_in_date TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS sales (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            product_id INTEGER NOT NULL,
            product_name TEXT NOT NULL,
            quantity INTEGER NOT NULL,
            unit_price TEXT NOT NULL,
            vat_amount TEXT NOT NULL,
            total_price TEXT NOT NULL,
            sold_at TEXT NOT NULL,
            local_sale_uid TEXT,
            synced INTEGER NOT NULL DEFAULT 0);";

    private static readonly string[] PreloadedCategories =
        { "General", "Food & Beverages", "Drinks", "Household", "Personal Care" };

    private const string ProductColumns =
        "id, name, barcode, stock_quantity, buy_price_ex_vat, sell_price_inc_vat, category_id, supplier_id, expiry_date, is_vat_exempt, is_active, created_at";

    private const string UserColumns = "id, name, email, password_hash, role, is_active, created_at";

    private const string SaleColumns = "product_name, quantity, unit_price, vat_amount, total_price, sold_at";

    private static string Now => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    public static void Initialize()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(DbPath)!);
        bool firstRun = !File.Exists(DbPath);

        Execute(Schema);

        // Categories are preloaded only when the database file is first made, so deleted ones
        // stay deleted.
        if (firstRun)
            foreach (var name in PreloadedCategories)
                AddCategory(name);
    }

    // ---------- settings ----------

    public static string? GetSetting(string key) =>
        Scalar("SELECT value FROM settings WHERE key = $key", ("$key", key)) as string;

    public static void SetSetting(string key, string value) =>
        Execute("INSERT OR REPLACE INTO settings (key, value) VALUES ($key, $value)", ("$key", key), ("$value", value));

    public static bool HasShopSetup() => !string.IsNullOrWhiteSpace(GetSetting("ShopName"));

    // ---------- administrator and users ----------

    public static bool AdminExists() => Number("SELECT COUNT(*) FROM admin") > 0;

    public static void CreateAdmin(string email, string hash) =>
        Execute("INSERT INTO admin (email, password_hash) VALUES ($email, $hash)", ("$email", email), ("$hash", hash));

    public static string? GetAdminPasswordHash() =>
        Scalar("SELECT password_hash FROM admin ORDER BY id DESC LIMIT 1") as string;

    public static void AddUser(User user) =>
        Execute(@"INSERT INTO users (name, email, password_hash, role, is_active, created_at)
                  VALUES ($name, $email, $hash, $role, $active, $created)",
            ("$name", user.Name), ("$email", user.Email), ("$hash", user.PasswordHash),
            ("$role", user.Role), ("$active", user.IsActive), ("$created", user.CreatedAt));

    public static List<User> GetUsers() =>
        Query($"SELECT {UserColumns} FROM users ORDER BY name", ReadUser);

    /// <summary>
    /// The active user with this email (case ignored), or null.
    /// </summary>
    public static User? GetActiveUserByEmail(string email) =>
        Query($@"SELECT {UserColumns} FROM users
                 WHERE email = $email COLLATE NOCASE AND is_active = 1 ORDER BY id LIMIT 1",
            ReadUser, ("$email", email)).FirstOrDefault();

    private static User ReadUser(SqliteDataReader r) => new()
    {
        Id = r.GetInt32(0),
        Name = r.GetString(1),
        Email = r.GetString(2),
        PasswordHash = r.GetString(3),
        Role = r.GetString(4),
        IsActive = r.GetBoolean(5),
        CreatedAt = r.GetString(6)
    };

    // ---------- categories ----------

    public static List<Category> GetCategories() =>
        Query("SELECT id, code, name, created_at, updated_at FROM categories ORDER BY name", r => new Category
        {
            Id = r.GetInt32(0),
            Code = r.GetString(1),
            Name = r.GetString(2),
            CreatedAt = DateTime.Parse(r.GetString(3), CultureInfo.InvariantCulture),
            UpdatedAt = DateTime.Parse(r.GetString(4), CultureInfo.InvariantCulture)
        });

    /// <summary>
    /// Throws with a message for the user when a category of that name (case ignored) exists.
    /// </summary>
    public static int AddCategory(string name)
    {
        if (Number("SELECT COUNT(*) FROM categories WHERE name = $name", ("$name", name)) > 0)
            throw new InvalidOperationException($"The category \"{name}\" already exists.");

        return (int)Execute(@"INSERT INTO categories (code, name, created_at, updated_at)
                               VALUES ($code, $name, $now, $now)",
            ("$code", name.ToUpperInvariant()), ("$name", name), ("$now", Now));
    }

    public static void DeleteCategory(int id) =>
        Execute("DELETE FROM categories WHERE id = $id", ("$id", id));

    /// <summary>
    /// Counts deactivated products too, since their history still names the category.
    /// </summary>
    public static bool CategoryHasProducts(int id) =>
        Number("SELECT COUNT(*) FROM products WHERE category_id = $id", ("$id", id)) > 0;

    public static string GetCategoryName(int id) =>
        Scalar("SELECT name FROM categories WHERE id = $id", ("$id", id)) as string ?? "-";

    public static int GetOrCreateCategory(string name)
    {
        var id = Scalar("SELECT id FROM categories WHERE name = $name", ("$name", name));
        return id == null ? AddCategory(name) : (int)(long)id;
    }

    // ---------- suppliers ----------

    public static List<Supplier> GetSuppliers() =>
        Query("SELECT id, name, contact_name, phone, email, address FROM suppliers ORDER BY name", r => new Supplier
        {
            Id = r.GetInt32(0),
            Name = r.GetString(1),
            ContactName = r.GetString(2),
            Phone = r.GetString(3),
            Email = r.GetString(4),
            Address = r.GetString(5)
        });

    public static int AddSupplier(string name, string contactName, string phone, string email, string address) =>
        (int)Execute(@"INSERT INTO suppliers (name, contact_name, phone, email, address)
                      VALUES ($name, $contact, $phone, $email, $address)",
            ("$name", name), ("$contact", contactName), ("$phone", phone), ("$email", email), ("$address", address));

    public static string GetSupplierName(int id) =>
        Scalar("SELECT name FROM suppliers WHERE id = $id", ("$id", id)) as string ?? "-";

    /// <summary>
    /// The CSV import names a supplier by a code, which is kept as the supplier's name.
    /// </summary>
    public static int GetOrCreateSupplier(string code)
    {
        var id = Scalar("SELECT id FROM suppliers WHERE name = $name COLLATE NOCASE", ("$name", code));
        return id == null ? AddSupplier(code, "", "", "", "") : (int)(long)id;
    }

    // ---------- products and stock ----------

    /// <summary>
    /// Active products only: a deleted product is deactivated and kept for its history.
    /// </summary>
    public static List<Product> GetProducts() =>
        Query($"SELECT {ProductColumns} FROM products WHERE is_active = 1 ORDER BY name", ReadProduct);

    public static Product? GetProductByBarcode(string barcode) =>
        Query($"SELECT {ProductColumns} FROM products WHERE barcode = $barcode AND is_active = 1",
            ReadProduct, ("$barcode", barcode)).FirstOrDefault();

    private static Product ReadProduct(SqliteDataReader r) => new()
    {
        Id = r.GetInt32(0),
        Name = r.GetString(1),
        Barcode = r.GetString(2),
        StockQuantity = r.GetInt32(3),
        BuyPriceExVat = r.GetDecimal(4),
        SellPriceIncVat = r.GetDecimal(5),
        CategoryId = r.GetInt32(6),
        SupplierId = r.IsDBNull(7) ? null : r.GetInt32(7),
        ExpiryDate = r.IsDBNull(8) ? null : r.GetString(8),
        IsVatExempt = r.GetBoolean(9),
        IsActive = r.GetBoolean(10),
        CreatedAt = r.GetString(11)
    };

    private static (string, object?)[] ProductParameters(Product p) => new (string, object?)[]
    {
        ("$id", p.Id), ("$name", p.Name), ("$barcode", p.Barcode), ("$stock", p.StockQuantity),
        ("$buy", p.BuyPriceExVat), ("$sell", p.SellPriceIncVat), ("$category", p.CategoryId),
        ("$supplier", p.SupplierId), ("$expiry", p.ExpiryDate), ("$exempt", p.IsVatExempt),
        ("$active", p.IsActive), ("$created", p.CreatedAt)
    };

    // Every column but the leading id.
    public static void AddProduct(Product product) =>
        Execute($@"INSERT INTO products ({ProductColumns.Substring("id, ".Length)})
                   VALUES ($name, $barcode, $stock, $buy, $sell, $category, $supplier, $expiry, $exempt, $active, $created)",
            ProductParameters(product));

    public static void UpdateProduct(Product product) =>
        Execute(@"UPDATE products SET name = $name, barcode = $barcode, stock_quantity = $stock,
                    buy_price_ex_vat = $buy, sell_price_inc_vat = $sell, category_id = $category,
                    supplier_id = $supplier, expiry_date = $expiry, is_vat_exempt = $exempt, is_active = $active
                  WHERE id = $id",
            ProductParameters(product));

    public static void DeactivateProduct(int id) =>
        Execute("UPDATE products SET is_active = 0 WHERE id = $id", ("$id", id));

    /// <summary>
    /// A barcode that no product, active or not, has yet.
    /// </summary>
    public static string GenerateNextBarcode()
    {
        long next = Number("SELECT COALESCE(MAX(id), 0) + 1 FROM products");
        while (Number("SELECT COUNT(*) FROM products WHERE barcode = $barcode", ("$barcode", $"SM{next:D8}")) > 0)
            next++;
        return $"SM{next:D8}";
    }

    /// <summary>
    /// Sets the product's stock to a new absolute total; a rise is kept as a stock-in of that
    /// quantity, dated now.
    /// </summary>
    public static void UpdateStock(int productId, int newTotal)
    {
        long current = Number("SELECT stock_quantity FROM products WHERE id = $id", ("$id", productId));
        Execute("UPDATE products SET stock_quantity = $total WHERE id = $id", ("$total", newTotal), ("$id", productId));
        if (newTotal > current)
            Execute("INSERT INTO stock_ins (product_id, quantity, stock_in_date) VALUES ($id, $quantity, $date)",
                ("$id", productId), ("$quantity", newTotal - current), ("$date", Now));
    }

    public static (int Quantity, string StockInDate)? GetLastStockIn(int productId)
    {
        var list = Query("SELECT quantity, stock_in_date FROM stock_ins WHERE product_id = $id ORDER BY id DESC LIMIT 1",
            r => (r.GetInt32(0), r.GetString(1)), ("$id", productId));
        return list.Count == 0 ? null : list[0];
    }

    // ---------- sales ----------

    /// <summary>
    /// Records one sale line, not yet synced, and takes its quantity off the product's stock.
    /// The VAT amount is the VAT inside the VAT-inclusive total at the given rate in percent.
    /// </summary>
    public static void AddSale(int productId, string productName, int quantity, decimal unitPrice, decimal vatRate)
    {
        decimal total = unitPrice * quantity;
        decimal vat = Math.Round(total - total / (1 + vatRate / 100), 2);

        Execute(@"INSERT INTO sales (product_id, product_name, quantity, unit_price, vat_amount, total_price, sold_at, local_sale_uid, synced)
                  VALUES ($id, $name, $quantity, $price, $vat, $total, $soldAt, $uid, 0);
                  UPDATE products SET stock_quantity = stock_quantity - $quantity WHERE id = $id;",
            ("$id", productId), ("$name", productName), ("$quantity", quantity), ("$price", unitPrice),
            ("$vat", vat), ("$total", total), ("$soldAt", Now), ("$uid", Guid.NewGuid().ToString()));
    }

    public static List<SaleRecord> GetSalesToday() => GetSalesBetween(DateTime.Today, DateTime.Today);

    public static List<SaleRecord> GetSalesYesterday() =>
        GetSalesBetween(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(-1));

    public static List<SaleRecord> GetSalesLast7Days() => GetSalesBetween(DateTime.Today.AddDays(-6), DateTime.Today);

    public static List<SaleRecord> GetSalesThisMonth()
    {
        var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        return GetSalesBetween(first, first.AddMonths(1).AddDays(-1));
    }

    /// <summary>
    /// Sales from the first day to the last, both days whole, newest first.
    /// </summary>
    public static List<SaleRecord> GetSalesBetween(DateTime from, DateTime to) =>
        Query($"SELECT {SaleColumns} FROM sales WHERE date(sold_at) BETWEEN $from AND $to ORDER BY sold_at DESC, id DESC",
            r => new SaleRecord
            {
                ProductName = r.GetString(0),
                Quantity = r.GetInt32(1),
                UnitPrice = r.GetDecimal(2),
                VatAmount = r.GetDecimal(3),
                TotalPrice = r.GetDecimal(4),
                SoldAt = r.GetString(5)
            },
            ("$from", from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
            ("$to", to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));

    // ---------- helpers ----------

    private static SqliteConnection Open()
    {
        var conn = new SqliteConnection($"Data Source={DbPath}");
        conn.Open();
        return conn;
    }

    private static SqliteCommand Command(SqliteConnection conn, string sql, (string Name, object? Value)[] parameters)
    {
        var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (name, value) in parameters)
            cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return cmd;
    }

    /// <summary>
    /// Runs the statements in one transaction and returns the id of the last row inserted.
    /// </summary>
    private static long Execute(string sql, params (string, object?)[] parameters)
    {
        using var conn = Open();
        using var tx = conn.BeginTransaction();
        using var cmd = Command(conn, sql, parameters);
        cmd.ExecuteNonQuery();
        cmd.CommandText = "SELECT last_insert_rowid()";
        long id = (long)cmd.ExecuteScalar()!;
        tx.Commit();
        return id;
    }

    private static object? Scalar(string sql, params (string, object?)[] parameters)
    {
        using var conn = Open();
        using var cmd = Command(conn, sql, parameters);
        var value = cmd.ExecuteScalar();
        return value is DBNull ? null : value;
    }

    private static long Number(string sql, params (string, object?)[] parameters) =>
        Convert.ToInt64(Scalar(sql, parameters) ?? 0L);

    private static List<T> Query<T>(string sql, Func<SqliteDataReader, T> read, params (string, object?)[] parameters)
    {
        using var conn = Open();
        using var cmd = Command(conn, sql, parameters);
        using var r = cmd.ExecuteReader();
        var list = new List<T>();
        while (r.Read())
            list.Add(read(r));
        return list;
    }
}
