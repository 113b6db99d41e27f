// The phone's camera: "scan FILE" holds a picture (a binary PGM or PPM file) up to the scanner view on the screen.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace ElraLor.Host
{
    public static class Camera
    {
        /// <summary>Hands the picture to the scanner view of the page on top as one camera frame; runs on the loop.</summary>
        public static void Show(string file)
        {
            var app = Application.Current;
            Page page = app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            var scanner = Find(page) ?? throw new PhoneException("no camera on the screen");
            var (pixels, width, height, format) = Read(file);
            scanner.ScanImage(pixels, width, height, format);
        }

        static ZXingScannerView Find(Element element) => element as ZXingScannerView
            ?? ((IElementController)element).LogicalChildren.Select(Find).FirstOrDefault(found => found != null);

        // A binary PGM (P5, grey) or PPM (P6, RGB) file with 8-bit samples.
        static (byte[], int, int, RGBLuminanceSource.BitmapFormat) Read(string file)
        {
            var bytes = File.ReadAllBytes(file);
            var at = 0;
            string Token()
            {
                // Whitespace and comments ("#" to the end of the line) separate the header's fields.
                for (var comment = false; at < bytes.Length && (comment || bytes[at] == '#' || char.IsWhiteSpace((char)bytes[at])); at++)
                {
                    comment = bytes[at] != '\n' && (comment || bytes[at] == '#');
                }
                var start = at;
                while (at < bytes.Length && !char.IsWhiteSpace((char)bytes[at]))
                {
                    at++;
                }
                return Encoding.ASCII.GetString(bytes, start, at - start);
            }
            var magic = Token();
            if (magic != "P5" && magic != "P6")
            {
                throw new PhoneException("scan: the picture must be a binary PGM (P5) or PPM (P6) file");
            }
            int width = int.Parse(Token()), height = int.Parse(Token()), max = int.Parse(Token());
            var size = width * height * (magic == "P5" ? 1 : 3);
            if (max > 255 || at + 1 + size > bytes.Length)
            {
                throw new PhoneException("scan: only complete pictures with 8-bit samples");
            }
            var pixels = new byte[size];
            Array.Copy(bytes, at + 1, pixels, 0, size);
            return (pixels, width, height, magic == "P5" ? RGBLuminanceSource.BitmapFormat.Gray8 : RGBLuminanceSource.BitmapFormat.RGB24);
        }
    }
}
