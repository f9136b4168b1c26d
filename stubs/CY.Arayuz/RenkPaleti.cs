// Stand-in for the maker's CY framework (CY.Arayuz.RenkPaleti): the nine named colours and their resource keys.
using System.Windows;
using System.Windows.Media;

namespace CY.Arayuz;

/// <summary>Adlı renkler (ana, sari, mavi, yesil, gri, kirmizi, turuncu, mor, turkuaz). Ekranlar renkleri kaynak anahtarıyla
/// kullanır: "Renk.{renk}" (dolu renk), "Renk.{renk}.Zemin" (açık zemin), "Renk.{renk}.Metin" (zemin üstünde okunur metin).</summary>
public static class RenkPaleti
{
    public static IReadOnlyDictionary<string, string> Renkler { get; } = new Dictionary<string, string>
    {
        ["ana"] = "#2563EB", ["sari"] = "#D4A007", ["mavi"] = "#2F80ED", ["yesil"] = "#1F9D55", ["gri"] = "#6B7280",
        ["kirmizi"] = "#DC3545", ["turuncu"] = "#E8772E", ["mor"] = "#8B5CF6", ["turkuaz"] = "#0EA5A4",
    };

    /// <summary>Rengin kaynak anahtarı; tur null ise dolu renk, yoksa "Zemin" ya da "Metin" tonu.</summary>
    public static string Anahtar(string renk, string? tur = null) =>
        string.IsNullOrEmpty(tur) ? "Renk." + renk : "Renk." + renk + "." + tur;

    /// <summary>Her rengin üç tonunu (dolu, Zemin, Metin) anahtarlarıyla üretir. koyu: koyu temaya göre tonlar;
    /// anaRenk: markanın rengi "ana" yerine geçer (ör. "#0F766E").</summary>
    public static Dictionary<string, Brush> Tonlar(bool koyu = false, string? anaRenk = null)
    {
        var sonuc = new Dictionary<string, Brush>();
        foreach (var (ad, hex) in Renkler)
        {
            var r = Coz(ad == "ana" && !string.IsNullOrWhiteSpace(anaRenk) ? anaRenk! : hex);
            sonuc[Anahtar(ad)] = Firca(r);
            sonuc[Anahtar(ad, "Zemin")] = Firca(koyu ? Karistir(r, Color.FromRgb(0x1F, 0x23, 0x2B), 0.72) : Karistir(r, Colors.White, 0.86));
            sonuc[Anahtar(ad, "Metin")] = Firca(koyu ? Karistir(r, Colors.White, 0.45) : Karistir(r, Colors.Black, 0.38));
        }
        return sonuc;
    }

    /// <summary>Tonları verilen kaynak sözlüğüne yazar (kabuk uygulama kaynaklarına koyar).</summary>
    public static void Yukle(ResourceDictionary kaynaklar, bool koyu = false, string? anaRenk = null)
    {
        foreach (var (k, f) in Tonlar(koyu, anaRenk)) kaynaklar[k] = f;
    }

    public static Color Coz(string hex) => (Color)ColorConverter.ConvertFromString(hex);

    /// <summary>a rengini oran kadar b'ye yaklaştırır (0 = a, 1 = b).</summary>
    public static Color Karistir(Color a, Color b, double oran) => Color.FromRgb(
        (byte)Math.Round(a.R + (b.R - a.R) * oran), (byte)Math.Round(a.G + (b.G - a.G) * oran), (byte)Math.Round(a.B + (b.B - a.B) * oran));

    static SolidColorBrush Firca(Color c) { var f = new SolidColorBrush(c); f.Freeze(); return f; }
}
