// Stand-in for the maker's CY framework (CY.Arayuz.Simgeler): line icons drawn from small 24×24 path strings.
using System.Windows;
using System.Windows.Media;

namespace CY.Arayuz;

public static class Simgeler
{
    /// <summary>24×24 ızgarada çizgi simgeleri (yuvarlak uçlu kalemle çizilir; "H9.01" biçimi nokta çizer).</summary>
    internal static readonly Dictionary<string, string> Yollar = new()
    {
        ["yatak"] = "M3 6V19 M3 15H21V19 M21 15V12A2 2 0 0 0 19 10H10V15 M5 12.5A1.5 1.5 0 1 0 8 12.5A1.5 1.5 0 1 0 5 12.5",
        ["takvim"] = "M4 6H20V20H4Z M4 10H20 M8 3V7 M16 3V7",
        ["kalkan"] = "M12 3L19 6V11C19 16 16 19 12 21C8 19 5 16 5 11V6Z",
        ["yenile"] = "M20 12A8 8 0 1 1 17.66 6.34 M20 3V7H16",
        ["hesap"] = "M6 3H18V21H6Z M9 7H15 M9 12H9.01 M12 12H12.01 M15 12H15.01 M9 16H9.01 M12 16H12.01 M15 16H15.01",
        ["para"] = "M3 7H21V17H3Z M12 9.5A2.5 2.5 0 1 0 12 14.5A2.5 2.5 0 1 0 12 9.5 M6 12H6.01 M18 12H18.01",
        ["cuzdan"] = "M4 7V19H20V9A2 2 0 0 0 18 7H4L15 4V7 M16 13.5H16.01",
        ["artis"] = "M3 17L9 11L13 15L21 7 M15 7H21V13",
        ["yemek"] = "M7 3V21 M4 3V8A3 3 0 0 0 10 8V3 M17 21V3C15 5 14 8 14 12H17",
        ["posta"] = "M3 6H21V18H3Z M3 7L12 13L21 7",
        ["mesaj"] = "M4 5H20V16H9L4 20Z",
        ["giris"] = "M14 4H19V20H14 M3 12H14 M10 8L14 12L10 16",
        ["cikis"] = "M10 4H5V20H10 M9 12H21 M17 8L21 12L17 16",
        ["onay"] = "M12 3A9 9 0 1 0 12 21A9 9 0 1 0 12 3 M8 12L11 15L16 9",
        ["ekle"] = "M12 5V19 M5 12H19",
        ["filtre"] = "M3 5H21L14 13V19L10 21V13Z",
        ["kaydet"] = "M4 3H16L20 7V21H4Z M7 3V8H15V3 M7 21V14H17V21",
        ["izgara"] = "M4 4H10V10H4Z M14 4H20V10H14Z M4 14H10V20H4Z M14 14H20V20H14Z",
        ["ara"] = "M10.5 4A6.5 6.5 0 1 0 10.5 17A6.5 6.5 0 1 0 10.5 4 M15.5 15.5L20 20",
        ["yazdir"] = "M7 9V3H17V9 M7 17H4V9H20V17H17 M7 14H17V21H7Z",
        ["indir"] = "M12 3V15 M7 10L12 15L17 10 M4 19H20",
        ["yukle"] = "M12 15V3 M7 8L12 3L17 8 M4 19H20",
        ["uyari"] = "M12 3L22 20H2Z M12 9V14 M12 17H12.01",
        ["fis"] = "M6 3H18V21L15 19L12 21L9 19L6 21Z M9 8H15 M9 12H15 M9 16H13",
        ["kapat"] = "M6 6L18 18 M18 6L6 18",
        ["saat"] = "M12 3A9 9 0 1 0 12 21A9 9 0 1 0 12 3 M12 7V12L15 14",
        ["tik"] = "M5 12L10 17L19 7",
        ["goz"] = "M2 12C5 6 19 6 22 12C19 18 5 18 2 12Z M12 9.5A2.5 2.5 0 1 0 12 14.5A2.5 2.5 0 1 0 12 9.5",
        ["kullanicilar"] = "M9 4A3.5 3.5 0 1 0 9 11A3.5 3.5 0 1 0 9 4 M2 20C2 16 5 14 9 14C13 14 16 16 16 20 M16 4.5A3 3 0 0 1 16 10.5 M18 14C20.5 14.5 22 16.5 22 20",
        ["kopyala"] = "M8 8H20V20H8Z M16 8V4H4V16H8",
        ["grafik"] = "M4 20H20 M7 16V10 M12 16V5 M17 16V12",
        ["yuzde"] = "M19 5L5 19 M7 5A2 2 0 1 0 7 9A2 2 0 1 0 7 5 M17 15A2 2 0 1 0 17 19A2 2 0 1 0 17 15",
    };

    const string Bilinmeyen = "M12 4A8 8 0 1 0 12 20A8 8 0 1 0 12 4";
    static readonly Dictionary<string, Geometry> Onbellek = new();

    internal static Geometry Geometri(string? ad)
    {
        ad ??= "";
        if (Onbellek.TryGetValue(ad, out var g)) return g;
        g = Geometry.Parse(Yollar.TryGetValue(ad, out var yol) ? yol : Bilinmeyen);
        g.Freeze();
        return Onbellek[ad] = g;
    }

    /// <summary>Adı verilen simgeyi boyut × boyut çizer; rengi Simge.RenkProperty (varsayılan TextBrush).</summary>
    public static Simge Olustur(string ad, double boyut) => new() { Ad = ad, Width = boyut, Height = boyut };
}

/// <summary>Bir çizgi simgesi. Rengi RenkProperty ile (kaynak anahtarı ya da bağlama) verilir.</summary>
public sealed class Simge : FrameworkElement
{
    public static readonly DependencyProperty RenkProperty = DependencyProperty.Register(nameof(Renk), typeof(Brush), typeof(Simge),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public Simge()
    {
        SetResourceReference(RenkProperty, "TextBrush");
        SnapsToDevicePixels = true;
    }

    public Brush? Renk { get => (Brush?)GetValue(RenkProperty); set => SetValue(RenkProperty, value); }

    string ad = "";
    public string Ad { get => ad; set { ad = value; InvalidateVisual(); } }

    protected override void OnRender(DrawingContext dc)
    {
        double boyut = Math.Min(ActualWidth, ActualHeight);
        if (boyut <= 0 || Renk is not { } renk) return;
        double olcek = boyut / 24;
        var kalem = new Pen(renk, 1.8) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
        dc.PushTransform(new TranslateTransform((ActualWidth - boyut) / 2, (ActualHeight - boyut) / 2));
        dc.PushTransform(new ScaleTransform(olcek, olcek));
        dc.DrawGeometry(null, kalem, Simgeler.Geometri(ad));
        dc.Pop(); dc.Pop();
    }
}
