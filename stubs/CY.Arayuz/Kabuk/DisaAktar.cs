// Stand-in for the maker's CY framework (the application shell): exports — tables as CSV that Excel opens, documents.
// Pdf is the plain stand-in for the maker's PDF renderer: it saves the document's HTML, which any browser prints or saves as PDF.
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

public static class DisaAktar
{
    static readonly CultureInfo TrKultur = CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>Tabloyu Excel'in açtığı CSV olarak kaydeder (UTF-8 BOM'lu, ";" ayraçlı, hücreler tırnaklı); günlüğe çağıran yazar.
    /// Kaydedilen yol ya da vazgeçilirse null.</summary>
    public static string? Tablo(Uygulama app, string dosyaAdi, string baslik, IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<object?>> satirlar)
    {
        string? yol = Ileti.DosyaKaydet("CSV dosyası — Excel (*.csv)|*.csv", Uzanti(dosyaAdi, ".csv"));
        if (yol is null) return null;
        var sb = new StringBuilder();
        void Satir(IEnumerable<object?> hucreler) =>
            sb.Append(string.Join(";", hucreler.Select(h => "\"" + Metin(h).Replace("\"", "\"\"") + "\""))).Append("\r\n");
        Satir(basliklar);
        foreach (var s in satirlar) Satir(s);
        if (!Yaz(yol, sb.ToString())) return null;
        Gezgin.Bildir("basari", baslik + " dışa aktarıldı: " + Path.GetFileName(yol));
        return yol;
    }

    /// <summary>Belgeyi HTML olarak kaydeder ve tarayıcıda açar (yazdırma ya da PDF olarak kaydetme oradan).</summary>
    public static string? Pdf(Uygulama app, BelgeYazici belge, string dosyaAdi)
    {
        string? yol = Ileti.DosyaKaydet("HTML belgesi — tarayıcıdan yazdırılır ya da PDF kaydedilir (*.html)|*.html", Uzanti(dosyaAdi, ".html"));
        if (yol is null || !Yaz(yol, belge.Html())) return null;
        Ileti.Ac(yol);
        return yol;
    }

    static string Uzanti(string ad, string uzanti) => ad.EndsWith(uzanti, StringComparison.OrdinalIgnoreCase) ? ad : ad + uzanti;

    static bool Yaz(string yol, string icerik)
    {
        try { File.WriteAllText(yol, icerik, new UTF8Encoding(true)); return true; }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { Gezgin.Bildir("hata", "Dosya yazılamadı: " + e.Message); return false; }
    }

    /// <summary>Hücrenin metni: TextBlock'un yazısı, başka öğe boş; sayılar Türkçe ondalıkla (Excel TR sayı olarak okur).</summary>
    static string Metin(object? h) => h switch
        {
            null => "",
            TextBlock t => t.Text,
            UIElement => "",
            string x => x,
            DateTime d => Cevir.Metin(d),
            IFormattable f and not Enum => f.ToString(null, TrKultur),
            _ => Cevir.Metin(h),
        };
}
