// Stand-in for the maker's CY framework (the application shell): --ekran — renders the dashboard and each screen scenario of a fresh demo database to PNG.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Ekran görüntüleri: bellekte test kipinde yeni veritabanı, örnek veri, sonra pano ve her "s:&lt;sayfa&gt;" senaryosu
/// ekran dışında sabit boyutta çizilip klasöre PNG olarak yazılır.</summary>
internal static class Ekran
{
    const int En = 1440, Boy = 900;

    internal static int Calistir(ArayuzSektoru sektor, string klasor)
    {
        Directory.CreateDirectory(klasor);
        using var app = new Uygulama(sektor, ":memory:", testKipi: true);
        Gezgin.Kur(app);
        app.Db.Islem(() => { foreach (var d in app.Davranis.Demolar) d(app); });
        Yaz("Pano", () => AnaPencere.Pano(app), Path.Combine(klasor, "pano.png"));
        foreach (var s in sektor.EkranSenaryolari(app))
        {
            string ad = s.Hedef.StartsWith("s:", StringComparison.Ordinal) ? s.Hedef[2..] : "";
            if (!app.Davranis.Sayfalar.TryGetValue(ad, out var govde)) { Console.Error.WriteLine("Senaryo atlandı (sayfa yok): " + s.Ad + " → " + s.Hedef); continue; }
            var b = new SayfaBaglami(ad, Gezgin.Parametreler(s.Parametreler));
            Yaz(Gezgin.Baslik(ad), () => govde(app, b), Path.Combine(klasor, s.Ad + ".png"));
        }
        return 0;
    }

    /// <summary>Görünümü sayfa çerçevesiyle En × Boy boyutunda ölçer, yerleştirir ve PNG'ye çizer.</summary>
    static void Yaz(string baslik, Func<object?> ciz, string yol)
    {
        var kok = new Border { Width = En, Height = Boy, Child = AnaPencere.Cerceve(baslik, AnaPencere.Dene(ciz), true, out _) };
        kok.SetResourceReference(Border.BackgroundProperty, "ZeminBrush");
        TextElement.SetFontFamily(kok, new FontFamily("Segoe UI"));
        kok.Measure(new Size(En, Boy));
        kok.Arrange(new Rect(0, 0, En, Boy));
        kok.UpdateLayout();
        var bmp = new RenderTargetBitmap(En, Boy, 96, 96, PixelFormats.Pbgra32);
        bmp.Render(kok);
        var png = new PngBitmapEncoder();
        png.Frames.Add(BitmapFrame.Create(bmp));
        using var dosya = File.Create(yol);
        png.Save(dosya);
    }
}
