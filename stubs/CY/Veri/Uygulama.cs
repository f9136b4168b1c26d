// Stand-in for the maker's CY framework (CY.Veri.Uygulama): the application over one SQLite database — records with the
// sector's hooks, line rows, settings, notices, the operation log and users.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using CY.Arayuz;

namespace CY.Veri;

public sealed class Uygulama : IDisposable
{
    private const string CerceveTablolari = @"
CREATE TABLE IF NOT EXISTS `cy_ayarlar` (`anahtar` TEXT PRIMARY KEY, `deger` TEXT);
CREATE TABLE IF NOT EXISTS `cy_kullanici` (`id` INTEGER PRIMARY KEY, `ad_soyad` TEXT NOT NULL, `eposta` TEXT NOT NULL UNIQUE,
  `sifre_ozet` TEXT NOT NULL, `rol` TEXT NOT NULL, `aktif` INTEGER NOT NULL DEFAULT 1, `olusturma` TEXT DEFAULT (datetime('now','localtime')));
CREATE TABLE IF NOT EXISTS `cy_kayit` (`id` INTEGER PRIMARY KEY, `zaman` TEXT DEFAULT (datetime('now','localtime')), `kullanici_id` INTEGER,
  `islem` TEXT, `tablo` TEXT, `kayit_id` INTEGER, `aciklama` TEXT);";

    private int sessiz;

    /// <summary>Veritabanını açar (yoksa kurar), sektörün şemasını işler, kurallarını kaydeder ve başlangıç kancalarını çalıştırır.</summary>
    public Uygulama(ArayuzSektoru sektor, string veritabani, bool testKipi = false)
    {
        Sektor = sektor;
        TestKipi = testKipi;
        Db = new Db(veritabani);
        Db.Betik(CerceveTablolari);
        var asm = sektor.GetType().Assembly;
        string? kaynak = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".sema.sql", StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("Sektörün şema dosyası (*.sema.sql) bulunamadı.");
        using (var okuyucu = new StreamReader(asm.GetManifestResourceStream(kaynak)!)) Db.Betik(okuyucu.ReadToEnd());
        Sema = new Sema(Db);
        Kimlik = new Kimlik(this);
        sektor.Davranislar(Davranis);
        foreach (var b in Davranis.Baslangiclar) b(this);
    }

    public void Dispose() => Db.Dispose();

    public ArayuzSektoru Sektor { get; }
    public Marka Tanim => Sektor.Marka;
    public bool TestKipi { get; }
    public Db Db { get; }
    public Sema Sema { get; }
    public Kimlik Kimlik { get; }
    public Davranis Davranis { get; } = new();

    // ------------------------------------------------------------ bildirimler

    /// <summary>Kullanıcıya giden bildirim (tür: basari, uyari, hata, bilgi).</summary>
    public event Action<string, string>? Bildirim;
    public List<(string Tur, string Mesaj)> Bildirimler { get; } = new();

    public void Bildir(string tur, string mesaj)
    {
        if (sessiz > 0) return;
        Bildirimler.Add((tur, mesaj));
        Bildirim?.Invoke(tur, mesaj);
    }

    /// <summary>Yerleşik testlerin doğrulaması.</summary>
    public void Dogrula(bool kosul, string mesaj)
    {
        if (!kosul) throw new DogrulamaBasarisiz(mesaj);
    }

    // ------------------------------------------------------------ okuma

    private static string Ad(string tablo) => "`" + tablo.Replace("`", string.Empty) + "`";

    public Kayit? Bul(string tablo, long id) => Db.Satir("SELECT * FROM " + Ad(tablo) + " WHERE `id` = ?", id);

    public List<Kayit> Listele(string tablo, Kosul? kosul = null, string? siralama = null, int? limit = null)
    {
        var p = new List<object?>();
        string sql = "SELECT * FROM " + Ad(tablo) + " WHERE " + (kosul ?? new Kosul()).Sql(p)
                     + " ORDER BY " + (siralama ?? Sema.Tablo(tablo)?.Siralama ?? "`id` ASC");
        if (limit is > 0) sql += " LIMIT " + limit.Value.ToString(CultureInfo.InvariantCulture);
        return Db.Satirlar(sql, p.ToArray());
    }

    public int Say(string tablo, Kosul kosul)
    {
        var p = new List<object?>();
        return (int)Db.DegerTam("SELECT COUNT(*) FROM " + Ad(tablo) + " WHERE " + kosul.Sql(p), p.ToArray());
    }

    /// <summary>Başlık kaydının satırları (rezervasyon → rezervasyon_oda, fatura → fatura_kalem).</summary>
    public List<Kayit> Kalemler(string tablo, long id)
    {
        var t = Sema.Tablo(tablo);
        if (t?.KalemTablosu is not { } kt || t.KalemBag is not { } bag) return new List<Kayit>();
        return Db.Satirlar("SELECT * FROM " + Ad(kt) + " WHERE " + Ad(bag) + " = ? ORDER BY `id`", id);
    }

    public string Goster(string tablo, string alan, object? deger) => Sema.Secenek(tablo, alan, deger)?.Etiket ?? Cevir.Metin(deger);

    public string GorunumAdi(string tablo, long id)
    {
        string ifade = Sema.Tablo(tablo)?.Gorunum ?? "`id`";
        return Db.DegerMetin("SELECT " + ifade + " FROM " + Ad(tablo) + " WHERE `id` = ?", id);
    }

    // ------------------------------------------------------------ yazma

    /// <summary>Kaydeder: varsayılanlar → zorunlu alanlar (DogrulamaHatasi) → KaydetOnce → tablo kolonları → satırlar → geri okuma → KaydetSonra → işlem günlüğü.
    /// Güncellemede kancalar saklı satırın üstüne verilen alanların yazıldığı kaydı alır. Kaydın id'sini döner.</summary>
    public long Kaydet(string tablo, Kayit kayit, long? id = null, IEnumerable<Kayit>? kalemler = null, KaydetSecenek? sessiz = null)
    {
        bool yeni = id is null or 0;
        long sonuc = 0;
        if (sessiz?.Sessiz == true) this.sessiz++;
        try
        {
            Db.Islem(() =>
            {
                Kayit? eski = yeni ? null : Bul(tablo, id!.Value) ?? throw new Hata("Kayıt bulunamadı (" + tablo + " #" + id + ").");
                Kayit k;
                if (eski is null)
                {
                    k = kayit.Kopya();
                    VarsayilanlariDoldur(tablo, k);
                }
                else { k = eski.Kopya(); k.Birlestir(kayit); UretilenleriHesapla(tablo, k, eski.Id); }
                var eksik = Sema.Alanlar(tablo).Where(a => a.Zorunlu && k.Bos(a.Alan)).ToDictionary(a => a.Alan, a => a.Etiket + " zorunludur.");
                if (eksik.Count > 0) throw new DogrulamaHatasi(eksik);
                List<Kayit>? satirlar = kalemler?.ToList();
                if (Davranis.KaydetOnceler.TryGetValue(tablo, out var onceler))
                    foreach (var f in onceler) k = f(k, eski, this, satirlar);
                sonuc = Yaz(tablo, k, eski?.Id);
                if (satirlar is not null) SatirlariYaz(tablo, sonuc, satirlar);
                Kayit son = Bul(tablo, sonuc)!;
                if (Davranis.KaydetSonralar.TryGetValue(tablo, out var sonralar))
                    foreach (var f in sonralar) f(son, eski, this, satirlar);
                if (sessiz?.Denetim != false) KayitEkle(yeni ? "ekle" : "guncelle", tablo, sonuc, GorunumAdi(tablo, sonuc));
            });
        }
        finally { if (sessiz?.Sessiz == true) this.sessiz--; }
        return sonuc;
    }

    private void VarsayilanlariDoldur(string tablo, Kayit k)
    {
        if (Davranis.Varsayilanlar.TryGetValue(tablo, out var v))
            foreach (var (alan, f) in v) if (k.Bos(alan)) k[alan] = f(this);
        foreach (var a in Sema.Alanlar(tablo))
            if (a.Tur == "kayit_eden" && k.Bos(a.Alan) && Kimlik.KullaniciId is { } kid) k[a.Alan] = kid;
    }

    private sealed class GeriAl : Exception { }

    /// <summary>Güncellenen kaydın üretilen kolonları (ör. folyo tutarı) yeni değerlerle: yazılıp okunur, sonra geri alınır.</summary>
    private void UretilenleriHesapla(string tablo, Kayit k, long id)
    {
        var uretilen = Db.Kolonlar(tablo).Where(c => c.Uretilen).Select(c => c.Ad).ToList();
        if (uretilen.Count == 0) return;
        Kayit? son = null;
        try { Db.Islem(() => { Yaz(tablo, k, id); son = Bul(tablo, id); throw new GeriAl(); }); }
        catch (GeriAl) { }
        foreach (string c in uretilen) k[c] = son![c];
    }

    /// <summary>Kaydın tablo kolonlarını yazar (sanal alanlar, ara anahtarlar ve üretilen kolonlar yazılmaz).</summary>
    private long Yaz(string tablo, Kayit k, long? id)
    {
        var kolonlar = Db.Kolonlar(tablo).Where(c => !c.Uretilen && c.Ad != "id" && k.ContainsKey(c.Ad)).Select(c => c.Ad)
            .Where(c => id is not null || k[c] is not null).ToList();
        var p = kolonlar.Select(c => k[c]).ToList();
        if (id is { } mevcutId)
        {
            if (kolonlar.Count > 0) Db.Guncelle(tablo, new Kayit(kolonlar.ToDictionary(c => c, c => k[c])), mevcutId);
            return mevcutId;
        }
        Db.Sorgu(kolonlar.Count == 0
            ? "INSERT INTO " + Ad(tablo) + " DEFAULT VALUES"
            : "INSERT INTO " + Ad(tablo) + " (" + string.Join(", ", kolonlar.Select(Ad)) + ") VALUES (" + string.Join(", ", kolonlar.Select(_ => "?")) + ")", p.ToArray());
        return Db.DegerTam("SELECT last_insert_rowid()");
    }

    /// <summary>Satırlar başlığın id'siyle yazılır: id'li olan güncellenir, diğerleri eklenir, listede olmayanlar silinir.</summary>
    private void SatirlariYaz(string tablo, long id, List<Kayit> satirlar)
    {
        var t = Sema.Tablo(tablo);
        if (t?.KalemTablosu is not { } kt || t.KalemBag is not { } bag) throw new Hata(tablo + " tablosunun satır tablosu yok.");
        var mevcut = Db.KolonTam("SELECT `id` FROM " + Ad(kt) + " WHERE " + Ad(bag) + " = ?", id);
        var kalan = new List<long>();
        foreach (var s in satirlar)
        {
            var satir = s.Kopya();
            satir[bag] = id;
            long? sid = !satir.Bos("id") && mevcut.Contains(satir.Id) ? satir.Id : null;
            if (sid is null) { satir.Remove("id"); VarsayilanlariDoldur(kt, satir); }
            kalan.Add(Yaz(kt, satir, sid));
        }
        foreach (long eskiId in mevcut.Except(kalan)) Db.SilId(kt, eskiId);
    }

    /// <summary>Kabuğun silmesi: SilOnce (engelleyebilir) → satırlar ve kayıt → SilSonra.</summary>
    public void Sil(string tablo, long id)
    {
        Db.Islem(() =>
        {
            Kayit k = Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı.");
            string ad = GorunumAdi(tablo, id);
            if (Davranis.SilOnceler.TryGetValue(tablo, out var onceler)) foreach (var f in onceler) f(k, this);
            var t = Sema.Tablo(tablo);
            if (t?.KalemTablosu is { } kt && t.KalemBag is { } bag) Db.Sorgu("DELETE FROM " + Ad(kt) + " WHERE " + Ad(bag) + " = ?", id);
            Db.SilId(tablo, id);
            if (Davranis.SilSonralar.TryGetValue(tablo, out var sonralar)) foreach (var f in sonralar) f(k, this);
            KayitEkle("sil", tablo, id, ad);
        });
    }

    // ------------------------------------------------------------ ayarlar ve günlük

    public object? Ayar(string anahtar, object? varsayilan)
    {
        var s = Db.Satir("SELECT `deger` FROM `cy_ayarlar` WHERE `anahtar` = ?", anahtar);
        return s is null ? varsayilan : s["deger"];
    }

    public void AyarYaz(string anahtar, object? deger)
    {
        if (deger is null) Db.Sorgu("DELETE FROM `cy_ayarlar` WHERE `anahtar` = ?", anahtar);
        else Db.Sorgu("INSERT INTO `cy_ayarlar` (`anahtar`, `deger`) VALUES (?, ?) ON CONFLICT(`anahtar`) DO UPDATE SET `deger` = excluded.`deger`",
            anahtar, Cevir.Metin(deger));
    }

    /// <summary>Sektör ayarı: <c>"sektor_" + anahtar</c>.</summary>
    public object? SektorAyar(string anahtar, object? varsayilan) => Ayar("sektor_" + anahtar, varsayilan);

    public void KayitEkle(string islem, string tablo, long? kayitId, string aciklama) =>
        Db.Sorgu("INSERT INTO `cy_kayit` (`zaman`, `kullanici_id`, `islem`, `tablo`, `kayit_id`, `aciklama`) VALUES (?, ?, ?, ?, ?, ?)",
            Tr.Simdi(), Kimlik.KullaniciId, islem, tablo, kayitId, aciklama);

    /// <summary>KVKK: maskeli alan, tabloya yazamayan kullanıcıya maskeli gösterilir.</summary>
    public string KvkkMetin(string tablo, string alan, string deger)
    {
        if (!Sema.Maskeli(tablo, alan) || Kimlik.Izin(tablo, "yaz") || deger.Length <= 4) return deger;
        return deger[..3] + new string('*', Math.Max(1, deger.Length - 5)) + deger[^2..];
    }

    // ------------------------------------------------------------ kullanıcılar

    public string KullaniciAdi(long? id) => id is null ? string.Empty : Db.DegerMetin("SELECT `ad_soyad` FROM `cy_kullanici` WHERE `id` = ?", id);

    public long KullaniciOlustur(string adSoyad, string eposta, string sifre, string rol)
    {
        if (string.IsNullOrWhiteSpace(adSoyad) || string.IsNullOrWhiteSpace(eposta) || sifre.Length < 6) throw new Hata("Ad, e-posta ve en az 6 karakterlik şifre girin.");
        if (Db.DegerTam("SELECT COUNT(*) FROM `cy_kullanici` WHERE `eposta` = ?", eposta.Trim()) > 0) throw new Hata("Bu e-posta ile bir kullanıcı zaten var.");
        Db.Sorgu("INSERT INTO `cy_kullanici` (`ad_soyad`, `eposta`, `sifre_ozet`, `rol`) VALUES (?, ?, ?, ?)", adSoyad.Trim(), eposta.Trim(), SifreOzet(sifre, RandomNumberGenerator.GetBytes(16)), rol);
        return Db.DegerTam("SELECT last_insert_rowid()");
    }

    /// <summary>Kullanıcıyı pasifleştirir ya da yeniden etkinleştirir; pasif kullanıcı oturum açamaz.</summary>
    public void KullaniciAktif(long id, bool aktif) => Db.Sorgu("UPDATE `cy_kullanici` SET `aktif` = ? WHERE `id` = ?", aktif ? 1 : 0, id);

    private const int Tur = 60000;

    internal static string SifreOzet(string sifre, byte[] tuz) =>
        Convert.ToBase64String(tuz) + "$" + Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(sifre, tuz, Tur, HashAlgorithmName.SHA256, 32));
}

/// <summary>Oturum açmış kullanıcı; <c>Kullanici == null</c> kimliksiz yerel kurulumdur.</summary>
public sealed class Kimlik
{
    private readonly Uygulama app;
    internal Kimlik(Uygulama app) => this.app = app;

    public Kayit? Kullanici { get; private set; }
    public long? KullaniciId => Kullanici?.Id;
    public string? Rol => Kullanici?.MetinVeyaNull("rol");
    public bool Yonetici => Rol == "yonetici";

    public void OturumAc(Kayit kullanici) => Kullanici = kullanici;

    public void OturumAc(long kullaniciId) =>
        Kullanici = app.Db.Satir("SELECT * FROM `cy_kullanici` WHERE `id` = ? AND `aktif` = 1", kullaniciId) ?? throw new Hata("Kullanıcı bulunamadı.");

    /// <summary>E-posta ve şifreyle giriş; başarılıysa oturum açılır.</summary>
    public bool Giris(string eposta, string sifre)
    {
        var k = app.Db.Satir("SELECT * FROM `cy_kullanici` WHERE `eposta` = ? AND `aktif` = 1", eposta.Trim());
        string saklanan = k?.Metin("sifre_ozet") ?? string.Empty;
        int tuzSonu = saklanan.IndexOf('$');
        if (k is null || tuzSonu < 0) return false;
        string ozet = Uygulama.SifreOzet(sifre, Convert.FromBase64String(saklanan[..tuzSonu]));
        if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(ozet), Encoding.ASCII.GetBytes(saklanan))) return false;
        Kullanici = k;
        return true;
    }

    public void Cikis() => Kullanici = null;

    /// <summary>Rol izin verir mi: kimliksiz kurulum ve yönetici her şeye yetkilidir.</summary>
    public bool RolIzinli(IEnumerable<string> roller) => Kullanici is null || Yonetici || roller.Contains(Rol ?? string.Empty);

    /// <summary>Tabloya "oku" ya da "yaz" izni; rol tablosu şemadadır, "yaz" okumayı da kapsar.</summary>
    public bool Izin(string tablo, string yetki) => Kullanici is null || Yonetici
        || app.Sema.Yetkiler.Any(y => y.Rol == Rol && (y.Tablo == tablo || y.Tablo == "*") && (y.Yetki == "yaz" || yetki == "oku"));
}
