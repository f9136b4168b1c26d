// Stand-in for the maker's CY framework (CY.Arayuz shell): compile-only placeholders for Baslat, Gezgin, KayitIslemleri, Ileti and DisaAktar until the shell is written.
using System.Globalization;
using System.Reflection;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

public static class Baslat
{
    public static int Calistir(ArayuzSektoru sektor, string[] args) => throw new NotImplementedException();
}

public static class Gezgin
{
    public static void Sayfa(string ad, object? parametreler = null) => throw new NotImplementedException();
    public static void Ac(string tablo, long id) => throw new NotImplementedException();
    public static long? YeniKayit(string tablo, object? varsayilanlar = null) => throw new NotImplementedException();
    public static void Liste(string tablo, object? filtre = null) => throw new NotImplementedException();
    public static void Rapor(string ad, object? parametreler = null) => throw new NotImplementedException();
    public static void Yazdir(string tablo, long id, string belge) => throw new NotImplementedException();
    public static void Bildir(string tur, string mesaj) => throw new NotImplementedException();

    /// <summary>Anonim nesnenin ortak özelliklerini metin sözlüğüne çevirir (değişmez kültür; tarih ISO; null değer null kalır).</summary>
    public static Dictionary<string, string?>? MetinSozlugu(object? nesne)
    {
        if (nesne is null) return null;
        if (nesne is IEnumerable<KeyValuePair<string, string>> hazir) return hazir.ToDictionary(kv => kv.Key, kv => (string?)kv.Value);
        return nesne.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0)
            .ToDictionary(p => p.Name, p => p.GetValue(nesne) switch
            {
                null => null,
                DateTime t => t.ToString(t.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                bool b => b ? "1" : "0",
                var v => Convert.ToString(v, CultureInfo.InvariantCulture),
            });
    }
}

public static class KayitIslemleri
{
    public static void Duyur(string tablo, long id = 0) => throw new NotImplementedException();

    /// <summary>İşlemi çalıştırır; Hata olursa iletisini kullanıcıya bildirir. Başarıyı döndürür.</summary>
    public static bool Dene(Uygulama app, Action islem)
    {
        try { islem(); return true; }
        catch (Hata h) { app.Bildir("hata", h.Message); return false; }
    }
}

public static class Ileti
{
    public static void Baglanti(string url) => throw new NotImplementedException();
    public static string? DosyaKaydet(string filtre, string varsayilanAd) => throw new NotImplementedException();
}

public static class DisaAktar
{
    public static string? Tablo(Uygulama app, string dosyaAdi, string baslik, IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<object?>> satirlar) =>
        throw new NotImplementedException();

    public static string? Pdf(Uygulama app, BelgeYazici belge, string dosyaAdi) => throw new NotImplementedException();
}
