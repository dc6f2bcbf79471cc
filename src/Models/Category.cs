/*
 * Plain category record with a code, a name and two timestamps; turning it into text yields only
 * its Name.
 */
namespace ShopManager.Models;

public class Category
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    public override string ToString() => Name;
}
