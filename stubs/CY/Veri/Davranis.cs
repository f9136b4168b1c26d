// Stand-in for the maker's CY framework (CY.Veri.Davranis): the sector's registrations, kept for the stand-in, the shell and the tests.
using CY.Arayuz;
using CY.Belge;

namespace CY.Veri;

/// <summary>Sektörün kaydettiği kurallar, kancalar, sayfalar, belgeler ve testler. Temsilciler yalnız CY türleri ve
/// <c>object</c> alır: kurallar WPF olmayan ortamda da kaydedilebilir.</summary>
public sealed class Davranis
{
    public Dictionary<string, Dictionary<string, Func<Kayit, Uygulama, object?>>> Sanallar { get; } = new();
    public Dictionary<string, List<Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit>>> KaydetOnceler { get; } = new();
    public Dictionary<string, List<Action<Kayit, Kayit?, Uygulama, List<Kayit>?>>> KaydetSonralar { get; } = new();
    public Dictionary<string, List<Action<Kayit, Uygulama>>> SilOnceler { get; } = new();
    public Dictionary<string, List<Action<Kayit, Uygulama>>> SilSonralar { get; } = new();
    public Dictionary<string, Dictionary<string, Func<Uygulama, object?>>> Varsayilanlar { get; } = new();
    public Dictionary<string, Func<Kayit, Uygulama, string?>> SatirRenkleri { get; } = new();
    public Dictionary<string, Func<Uygulama, Kosul?>> ListeKosullari { get; } = new();
    public Dictionary<(string Tablo, string Islem), Func<Kayit, Uygulama, bool>> IslemKosullari { get; } = new();
    public Dictionary<string, Func<Kayit, Uygulama, object>> DetayEkleri { get; } = new();
    public SortedDictionary<int, Func<Uygulama, object>> Panolar { get; } = new();
    public Dictionary<string, Func<Uygulama, SayfaBaglami, object?>> Raporlar { get; } = new();
    public Dictionary<string, Func<Uygulama, SayfaBaglami, object?>> Sayfalar { get; } = new();
    public Dictionary<string, Func<Kayit, Uygulama, bool>> BelgeKosullari { get; } = new();
    public Dictionary<string, Action<BelgeYazici, Kayit, Uygulama>> BelgeYazicilari { get; } = new();
    public Dictionary<string, string> IslemAdlari { get; } = new();
    public List<Action<Uygulama>> Baslangiclar { get; } = new();
    public List<Action<Uygulama>> Demolar { get; } = new();
    public List<(string Ad, Action<Uygulama> Govde)> Testler { get; } = new();

    private static List<T> Liste<T>(Dictionary<string, List<T>> d, string tablo) =>
        d.TryGetValue(tablo, out var l) ? l : d[tablo] = new List<T>();

    private static Dictionary<string, T> Sozluk<T>(Dictionary<string, Dictionary<string, T>> d, string tablo) =>
        d.TryGetValue(tablo, out var s) ? s : d[tablo] = new Dictionary<string, T>();

    public void Sanal(string tablo, string alan, Func<Kayit, Uygulama, object?> f) => Sozluk(Sanallar, tablo)[alan] = f;
    public void KaydetOnce(string tablo, Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit> f) => Liste(KaydetOnceler, tablo).Add(f);
    public void KaydetSonra(string tablo, Action<Kayit, Kayit?, Uygulama, List<Kayit>?> f) => Liste(KaydetSonralar, tablo).Add(f);
    public void SilOnce(string tablo, Action<Kayit, Uygulama> f) => Liste(SilOnceler, tablo).Add(f);
    public void SilSonra(string tablo, Action<Kayit, Uygulama> f) => Liste(SilSonralar, tablo).Add(f);
    public void Varsayilan(string tablo, string alan, Func<Uygulama, object?> f) => Sozluk(Varsayilanlar, tablo)[alan] = f;
    public void SatirRengi(string tablo, Func<Kayit, Uygulama, string?> f) => SatirRenkleri[tablo] = f;
    public void ListeKosul(string tablo, Func<Uygulama, Kosul?> f) => ListeKosullari[tablo] = f;
    public void IslemKosulu(string tablo, string islem, Func<Kayit, Uygulama, bool> kosul) => IslemKosullari[(tablo, islem)] = kosul;
    public void DetayEk(string tablo, Func<Kayit, Uygulama, object> f) => DetayEkleri[tablo] = f;
    public void PanoOzel(int sira, Func<Uygulama, object> f) => Panolar[sira] = f;
    public void Rapor(string ad, Func<Uygulama, SayfaBaglami, object?> f) => Raporlar[ad] = f;
    public void Sayfa(string ad, Func<Uygulama, SayfaBaglami, object?> f) => Sayfalar[ad] = f;
    public void BelgeKosulu(string belge, Func<Kayit, Uygulama, bool> f) => BelgeKosullari[belge] = f;
    public void BelgeYaz(string belge, Action<BelgeYazici, Kayit, Uygulama> f) => BelgeYazicilari[belge] = f;
    public void IslemAdi(string islem, string ad) => IslemAdlari[islem] = ad;
    public void Baslangic(Action<Uygulama> f) => Baslangiclar.Add(f);
    public void Demo(Action<Uygulama> f) => Demolar.Add(f);
    public void Test(string ad, Action<Uygulama> govde) => Testler.Add((ad, govde));
}
