// Stand-in for the maker's CY framework (the application shell): record-change announcements and guarded operations.
using CY.Veri;

namespace CY.Arayuz;

public static class KayitIslemleri
{
    /// <summary>Kayıtların değiştiğini duyurur: açık sayfa ya da liste ve açık kayıt formları yeniden çizilir
    /// (hangi tablo olursa olsun; birden çok duyuru tek çizimde birleşir).</summary>
    public static void Duyur(string tablo, long id = 0) => Gezgin.Duyur();

    /// <summary>İşlemi çalıştırır; Hata olursa iletisini kullanıcıya bildirir. Başarıyı döndürür.</summary>
    public static bool Dene(Uygulama app, Action islem)
    {
        try { islem(); return true; }
        catch (Hata h) { app.Bildir("hata", h.Message); return false; }
    }
}
