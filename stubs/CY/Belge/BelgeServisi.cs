// Stand-in for the maker's CY framework (CY.Belge): document types, markup escaping and the writer factory.
using System.Text;
using CY.Veri;

namespace CY.Belge;

public enum Hiza { Baslangic, Orta, Son }

/// <summary>İmza alanı: başlık, (varsa) imzalayanın adı, altında küçük yazı.</summary>
public record Imza(string Baslik, string? Ad, string? AltYazi);

/// <summary>Belge metinlerinin hafif işaretlemesi: <c>**kalın**</c>, satır sonu; <c>\</c> sonraki karakteri kaçışlar.</summary>
public static class BelgeBicim
{
    /// <summary>Kullanıcı metnini işaretleme olarak okunmayacak hale getirir (HTML'i yazıcı zaten kodlar).</summary>
    public static string Kacis(string? metin) => (metin ?? "").Replace("\\", "\\\\").Replace("*", "\\*");

    /// <summary>İşaretlemeyi HTML'e çözer.</summary>
    internal static string Coz(string? metin)
    {
        var b = new StringBuilder();
        bool kalin = false;
        string s = metin ?? "";
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '\\' && i + 1 < s.Length) c = s[++i];
            else if (c == '*' && i + 1 < s.Length && s[i + 1] == '*')
            {
                i++;
                b.Append((kalin = !kalin) ? "<b>" : "</b>");
                continue;
            }
            else if (c == '\r') continue;
            else if (c == '\n') { b.Append("<br>"); continue; }
            b.Append(c switch { '&' => "&amp;", '<' => "&lt;", '>' => "&gt;", '"' => "&quot;", _ => c.ToString() });
        }
        if (kalin) b.Append("</b>");
        return b.ToString();
    }
}

public static class BelgeServisi
{
    /// <summary>Üst bilgisi (firma adı, başlık, alt başlık, tarih) yazılmış yeni bir belge. <paramref name="ek"/> bu stand-in'de kullanılmaz (projede hep null).</summary>
    public static BelgeYazici Yazici(Uygulama app, string baslik, string? altBaslik, object? ek, DateTime? tarih) =>
        new(Cevir.Metin(app.Ayar("firma_adi", app.Tanim.Ad)), baslik, altBaslik, tarih);

    /// <summary>Kaydın belgesi (kabuğun yazdırması): şemadaki belge tanımı, sektörün kaydettiği belge gövdesiyle.</summary>
    public static BelgeYazici Olustur(Uygulama app, string belge, long id)
    {
        BelgeTanimi t = app.Sema.Belge(belge) ?? throw new Hata("Belge tanımlı değil: " + belge);
        Kayit k = app.Bul(t.Tablo, id) ?? throw new Hata("Kayıt bulunamadı.");
        BelgeYazici y = Yazici(app, t.Etiket, app.GorunumAdi(t.Tablo, id), null, Saat.Simdi);
        app.Davranis.BelgeYazicilari[belge](y, k, app);
        return y;
    }
}
