// Stand-in for the maker's CY framework (CY.Veri.Sema): the sector schema's metadata (the cy_* tables of its schema file).
namespace CY.Veri;

public sealed record TabloTanimi(string Ad, string Etiket, string? Grup, string? Ikon, int Sira, string? Gorunum, string? Siralama, string? KalemTablosu, string? KalemBag);
public sealed record AlanTanimi(string Tablo, string Alan, string Etiket, string Tur, string? Referans, bool Zorunlu, bool SaltOkunur, bool Liste, int Sira);
public sealed record Secenek(string Deger, string Etiket, string? Renk);
public sealed record IslemTanimi(string Tablo, string Ad, string Etiket, string? Ikon, string Sayfa);
public sealed record BelgeTanimi(string Ad, string Tablo, string Etiket);
public sealed record SayfaTanimi(string Ad, string Tur, string Etiket, string? Ikon, string? Grup, int Sira);
public sealed record AyarTanimi(string Anahtar, string Etiket, string Tur, string? Varsayilan, int Sira);

/// <summary>Şemanın üstverisi: tablolar, alanlar, seçenekler, kayıt işlemleri, belgeler, sayfalar, ayarlar, maskeler.</summary>
public sealed class Sema
{
    private readonly List<AlanTanimi> alanlar;
    private readonly List<(string Tablo, string Alan, Secenek S)> secenekler;
    private readonly List<IslemTanimi> islemler;
    private readonly List<BelgeTanimi> belgeler;
    private readonly HashSet<(string, string)> maskeler;

    internal Sema(Db db)
    {
        static string? N(Kayit k, string a) => k.MetinVeyaNull(a);
        Tablolar = db.Satirlar("SELECT * FROM `cy_tablo` ORDER BY `sira`, `ad`").Select(k => new TabloTanimi(k.Metin("ad"), k.Metin("etiket"), N(k, "grup"), N(k, "ikon"), (int)k.Tam("sira"), N(k, "gorunum"), N(k, "siralama"), N(k, "kalem_tablosu"), N(k, "kalem_bag"))).ToList();
        alanlar = db.Satirlar("SELECT * FROM `cy_alan` ORDER BY `tablo`, `sira`").Select(k => new AlanTanimi(k.Metin("tablo"), k.Metin("alan"), k.Metin("etiket"), k.Metin("tur"), N(k, "referans"), k.Bool("zorunlu"), k.Bool("salt_okunur"), k.Bool("liste"), (int)k.Tam("sira"))).ToList();
        secenekler = db.Satirlar("SELECT * FROM `cy_secenek` ORDER BY `tablo`, `alan`, `sira`").Select(k => (k.Metin("tablo"), k.Metin("alan"), new Secenek(k.Metin("deger"), k.Metin("etiket"), N(k, "renk")))).ToList();
        islemler = db.Satirlar("SELECT * FROM `cy_islem` ORDER BY `sira`").Select(k => new IslemTanimi(k.Metin("tablo"), k.Metin("ad"), k.Metin("etiket"), N(k, "ikon"), k.Metin("sayfa"))).ToList();
        belgeler = db.Satirlar("SELECT * FROM `cy_belge` ORDER BY `sira`").Select(k => new BelgeTanimi(k.Metin("ad"), k.Metin("tablo"), k.Metin("etiket"))).ToList();
        Sayfalar = db.Satirlar("SELECT * FROM `cy_sayfa` ORDER BY `sira`").Select(k => new SayfaTanimi(k.Metin("ad"), k.Metin("tur"), k.Metin("etiket"), N(k, "ikon"), N(k, "grup"), (int)k.Tam("sira"))).ToList();
        Ayarlar = db.Satirlar("SELECT * FROM `cy_ayar` ORDER BY `sira`").Select(k => new AyarTanimi(k.Metin("anahtar"), k.Metin("etiket"), k.Metin("tur"), N(k, "varsayilan"), (int)k.Tam("sira"))).ToList();
        maskeler = db.Satirlar("SELECT * FROM `cy_maske`").Select(k => (k.Metin("tablo"), k.Metin("alan"))).ToHashSet();
        Yetkiler = db.Satirlar("SELECT * FROM `cy_yetki`").Select(k => (k.Metin("rol"), k.Metin("tablo"), k.Metin("yetki"))).ToList();
        Roller = db.Satirlar("SELECT * FROM `cy_rol`").ToDictionary(k => k.Metin("rol"), k => k.Metin("etiket"));
    }

    public List<TabloTanimi> Tablolar { get; }
    public List<SayfaTanimi> Sayfalar { get; }
    public List<AyarTanimi> Ayarlar { get; }
    public Dictionary<string, string> Roller { get; }
    public List<(string Rol, string Tablo, string Yetki)> Yetkiler { get; }

    public TabloTanimi? Tablo(string ad) => Tablolar.FirstOrDefault(t => t.Ad == ad);
    public List<AlanTanimi> Alanlar(string tablo) => alanlar.Where(a => a.Tablo == tablo).ToList();
    public List<Secenek> Secenekler(string tablo, string alan) => secenekler.Where(s => s.Tablo == tablo && s.Alan == alan).Select(s => s.S).ToList();
    public Secenek? Secenek(string tablo, string alan, object? deger)
    {
        string d = Cevir.Metin(deger);
        return secenekler.FirstOrDefault(s => s.Tablo == tablo && s.Alan == alan && s.S.Deger == d).S;
    }
    public List<IslemTanimi> Islemler(string tablo) => islemler.Where(i => i.Tablo == tablo).ToList();
    public List<BelgeTanimi> Belgeler(string tablo) => belgeler.Where(b => b.Tablo == tablo).ToList();
    public BelgeTanimi? Belge(string ad) => belgeler.FirstOrDefault(b => b.Ad == ad);
    public bool Maskeli(string tablo, string alan) => maskeler.Contains((tablo, alan));
}
