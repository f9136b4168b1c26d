// Stand-in for the maker's CY framework (CY.Arayuz, UI-free part): the sector class, its brand, screen scenarios and page context.
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Ürünün kimliği: ad, renk, giriş ekranı maddeleri (<c>"ikon|metin"</c>).</summary>
public sealed class Marka
{
    public string Ad { get; set; } = string.Empty;
    public string AsciiAd { get; set; } = string.Empty;
    public string UrunKodu { get; set; } = string.Empty;
    public string Sektor { get; set; } = string.Empty;
    public string Slogan { get; set; } = string.Empty;
    public string Renk { get; set; } = "#2563eb";
    public string Ikon { get; set; } = string.Empty;
    public string Surum { get; set; } = string.Empty;
    public string[] GirisMaddeleri { get; set; } = Array.Empty<string>();
}

/// <summary>Bir sektör uygulaması: markası, kuralları (<see cref="Davranislar"/>) ve ekran senaryoları.</summary>
public abstract class ArayuzSektoru
{
    public abstract Marka Marka { get; }
    public virtual string GirisBasligi => Marka.Slogan;
    public virtual string FirmaEtiketi => "Firma";
    public virtual string FirmaOrnegi => string.Empty;
    public virtual string DemoFirmaAdi => "Demo";
    public virtual void Davranislar(Davranis d) { }
    public virtual IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app) => Array.Empty<EkranSenaryosu>();
}

/// <summary>Ekran görüntüsü alınacak bir durum; <c>Hedef</c> <c>"s:&lt;sayfa&gt;"</c> biçimindedir.</summary>
public sealed record EkranSenaryosu(string Ad, string Hedef, object? Parametreler);

/// <summary>Bir sayfanın parametreleri; aynı örnek <see cref="Yenile"/> boyunca yaşar.</summary>
public sealed class SayfaBaglami
{
    public SayfaBaglami(string ad, Dictionary<string, string>? parametreler = null)
    {
        Ad = ad;
        Parametreler = parametreler ?? new Dictionary<string, string>();
    }

    public string Ad { get; }
    public Dictionary<string, string> Parametreler { get; }

    /// <summary>Kabuğun verdiği yeniden çizim.</summary>
    public Action? Yenileyici { get; set; }

    public string? Al(string anahtar, string? varsayilan) =>
        Parametreler.TryGetValue(anahtar, out string? v) && v is not null ? v : varsayilan;

    public long? Id => Cevir.SayisalMi(Al("id", null)) ? Cevir.Tam(Al("id", null)) : null;

    public void Yenile() => Yenileyici?.Invoke();
}
