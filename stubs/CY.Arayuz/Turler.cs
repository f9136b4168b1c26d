// Stand-in for the maker's CY framework (CY.Arayuz): small types the screens use — options, table columns, form widths, page content, the spaced stack panel.
using System.Windows;
using System.Windows.Controls;

namespace CY.Arayuz;

/// <summary>Seçim listesinin bir seçeneği: saklanan değer ve görünen etiket.</summary>
public sealed record SecimOgesi(string Deger, string Etiket);

/// <summary>Tablo sütunu. Sag: sağa hizalı (sayısal). Genislik: "Auto", "*", "2*" ya da piksel ("34").</summary>
public sealed record TabloSutunu(string Baslik, bool Sag = false, string Genislik = "Auto");

/// <summary>12 sütunlu form ızgarasında alanın kapladığı sütun sayısı (iki adlandırma da geçerli).</summary>
public enum AlanGenisligi
{
    Ceyrek = 3, Dort = 4, UcteBir = 4, Sekiz = 8, Oniki = 12, Tam = 12,
}

/// <summary>Bir sayfanın çizim sonucu: gövde, başlık altı metni ve başlık çubuğundaki eylemler.</summary>
public sealed class SayfaIcerigi
{
    public SayfaIcerigi(UIElement govde, string? altBaslik = null) { Govde = govde; AltBaslik = altBaslik; }
    public UIElement Govde { get; }
    public string? AltBaslik { get; set; }
    public List<UIElement> Aksiyonlar { get; } = new();
}

/// <summary>Çocukları arasında sabit boşluk bırakan yığın; boşluk sonradan eklenen çocuklara da uygulanır
/// (çocukların Margin'ine dokunulmaz, boşluk yerleşimde hesaplanır). Gizli (Collapsed) çocuk boşluk almaz.</summary>
public class Yigin : StackPanel
{
    public Yigin(double aralik = 0, Orientation yon = Orientation.Vertical) { Aralik = aralik; Orientation = yon; }

    double aralik;
    public double Aralik { get => aralik; set { aralik = value; InvalidateMeasure(); } }

    bool Dikey => Orientation == Orientation.Vertical;

    protected override Size MeasureOverride(Size sinir)
    {
        var cocukSiniri = Dikey ? new Size(sinir.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, sinir.Height);
        double uzun = 0, en = 0; int n = 0;
        foreach (UIElement c in InternalChildren)
        {
            c.Measure(cocukSiniri);
            if (c.Visibility == Visibility.Collapsed) continue;
            var d = c.DesiredSize;
            uzun += (n++ > 0 ? Aralik : 0) + (Dikey ? d.Height : d.Width);
            en = Math.Max(en, Dikey ? d.Width : d.Height);
        }
        return Dikey ? new Size(en, uzun) : new Size(uzun, en);
    }

    protected override Size ArrangeOverride(Size boyut)
    {
        double konum = 0; int n = 0;
        foreach (UIElement c in InternalChildren)
        {
            if (c.Visibility == Visibility.Collapsed) { c.Arrange(new Rect()); continue; }
            if (n++ > 0) konum += Aralik;
            var d = c.DesiredSize;
            c.Arrange(Dikey ? new Rect(0, konum, boyut.Width, d.Height) : new Rect(konum, 0, d.Width, boyut.Height));
            konum += Dikey ? d.Height : d.Width;
        }
        return boyut;
    }
}
