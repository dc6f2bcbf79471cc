using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using ZXing;
using ZXing.Common;

namespace ShopManager.Utils;

public static class BarcodeGenerator
{
    /// <summary>
    /// A Code 128 image of the text as PNG bytes.
    /// </summary>
    public static byte[] GenerateCode128Png(string text)
    {
        var writer = new BarcodeWriterPixelData
        {
            Format = BarcodeFormat.CODE_128,
            Options = new EncodingOptions { Width = 350, Height = 100, Margin = 5 }
        };
        var pixelData = writer.Write(text);

        // ZXing returns raw RGBA bytes, which are wrapped as Rgba32 and encoded as PNG.
        using var image = Image.LoadPixelData<Rgba32>(pixelData.Pixels, pixelData.Width, pixelData.Height);
        using var ms = new MemoryStream();
        image.Save(ms, new PngEncoder());
        return ms.ToArray();
    }
}
