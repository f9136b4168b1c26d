// Stand-in for the maker's CY framework (the application shell): navigation — pages, reports, lists, record forms, printing, notices.
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Gezinti: açık uygulamayı ve ana pencereyi tutar; sayfaları, raporları, listeleri ve kayıt formlarını açar.</summary>
public static class Gezgin
{
    static Uygulama? app;
    static bool bekliyor;

    internal static Uygulama App => app ?? throw new InvalidOperationException("Uygulama açılmadı.");
    internal static AnaPencere? Pencere { get; set; }
    internal static void Kur(Uygulama a) => app = a;

    /// <summary>Modal pencerelerin sahibi: etkin pencere, yoksa ana pencere.</summary>
    internal static Window? EtkinPencere() => Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Pencere;

    public static void Sayfa(string ad, object? parametreler = null) => Goster(ad, parametreler, App.Davranis.Sayfalar, "s:");

    public static void Rapor(string ad, object? parametreler = null) => Goster(ad, parametreler, App.Davranis.Raporlar, "r:");

    /// <summary>Kayıtlı gövdeyi yeni bir SayfaBaglami ile çizer; bağlamın Yenile'si aynı örnekle aynı sayfayı yeniden çizer.</summary>
    static void Goster(string ad, object? p, Dictionary<string, Func<Uygulama, SayfaBaglami, object?>> govdeler, string on)
    {
        if (!govdeler.TryGetValue(ad, out var govde)) { Bildir("hata", "Sayfa bulunamadı: " + ad); return; }
        KayitFormu.HepsiniKapat();
        var b = new SayfaBaglami(ad, Parametreler(p));
        b.Yenileyici = () => Pencere?.Yenile(b);
        Pencere?.Goster(on + ad, Baslik(ad), () => govde(App, b), b);
    }

    internal static string Baslik(string ad) => App.Sema.Sayfalar.FirstOrDefault(s => s.Ad == ad)?.Etiket ?? ad;

    internal static Dictionary<string, string> Parametreler(object? p) =>
        (MetinSozlugu(p) ?? new()).Where(kv => kv.Value is not null).ToDictionary(kv => kv.Key, kv => kv.Value!);

    public static void Ac(string tablo, long id)
    {
        if (Okuyabilir(tablo)) KayitFormu.Ac(App, tablo, id, null);
    }

    /// <summary>Yeni kayıt formu (modal); anonim nesnenin tablo alanı olan özellikleri ön değerdir. Kaydedilen id, vazgeçilirse null.</summary>
    public static long? YeniKayit(string tablo, object? varsayilanlar = null)
    {
        if (App.Kimlik.Izin(tablo, "yaz")) return KayitFormu.Ac(App, tablo, 0, MetinSozlugu(varsayilanlar));
        Bildir("hata", "Bu kayıt türünü ekleme yetkiniz yok.");
        return null;
    }

    /// <summary>Tablonun genel listesi; filtre nesnesinin özellikleri eşitlik koşuludur.</summary>
    public static void Liste(string tablo, object? filtre = null)
    {
        if (!Okuyabilir(tablo) || App.Sema.Tablo(tablo) is not { } t) return;
        KayitFormu.HepsiniKapat();
        var liste = new KayitListesi(App, tablo, MetinSozlugu(filtre));
        Pencere?.Goster("t:" + tablo, t.Etiket, liste.Ciz, liste, kaydir: false);
    }

    /// <summary>Kaydın belgesini HTML olarak geçici klasöre yazar ve varsayılan tarayıcıda açar (oradan yazdırılır).</summary>
    public static void Yazdir(string tablo, long id, string belge)
    {
        try
        {
            if (App.Sema.Belge(belge)?.Tablo != tablo) throw new Hata("Belge bu kayıt türüne ait değil: " + belge);
            string yol = Path.Combine(Path.GetTempPath(), $"{belge}-{id}-{DateTime.Now:yyyyMMdd-HHmmss}.html");
            File.WriteAllText(yol, BelgeServisi.Olustur(App, belge, id).Html(), new UTF8Encoding(true));
            Ileti.Ac(yol);
        }
        catch (Exception e) when (e is Hata or IOException or UnauthorizedAccessException) { Bildir("hata", e.Message); }
    }

    /// <summary>Ana pencerenin bildirim şeridinde gösterir (app.Bildirim ile aynı yol).</summary>
    public static void Bildir(string tur, string mesaj)
    {
        if (Pencere is { } p) p.Duyuru(tur, mesaj);
        else if (app?.TestKipi != true) MessageBox.Show(mesaj, app?.Tanim.Ad ?? "", MessageBoxButton.OK, tur == "hata" ? MessageBoxImage.Error : MessageBoxImage.Information);
    }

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

    static bool Okuyabilir(string tablo)
    {
        if (App.Kimlik.Izin(tablo, "oku")) return true;
        Bildir("hata", "Bu kayıtları görme yetkiniz yok.");
        return false;
    }

    /// <summary>Açık görünümleri (sayfa ya da liste ve açık kayıt formları) iş bitince bir kez yeniden çizer; arada
    /// görünüm zaten yeniden çizildiyse ana pencere atlanır.</summary>
    internal static void Duyur()
    {
        if (bekliyor || Application.Current is null) return;
        bekliyor = true;
        int sayac = Pencere?.Sayac ?? 0;
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            bekliyor = false;
            if (Pencere is { } p && p.Sayac == sayac) p.Yenile(null);
            KayitFormu.Yenile();
        });
    }
}
