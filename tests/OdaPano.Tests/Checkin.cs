/*
 * Exercises front-desk check-in through Op.Checkin with the clock pinned to 2030-06-15 10:00. It
 * covers a booking that starts in the future, blacklisted guests under two roles, the passport
 * fields a foreign guest needs, and a returning guest matched by passport number. Each test builds
 * its own app through Ortak.YeniUygulama and books rooms with the Rz and Oda helpers. Refused
 * check-ins are expected to leave no konaklayan row behind.
 */
using CY.Veri;
using Xunit;
using static OdaPano.Tests.Ortak;
using static OdaPano.Tests.Rezervasyon;

namespace OdaPano.Tests;

/// <summary>Ön büro check-in'i (Op.Checkin, Op.KisiDogrula) ve rezervasyonun giriş geçişi.</summary>
public class Checkin : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the fixed clock is set before every test and
    /// cleared by Dispose after it; otherwise the static Saat.Kaynak would stay set for later test
    /// classes.
    /// </summary>
    public Checkin() => Saat.Kaynak = () => new DateTime(2030, 6, 15, 10, 0, 0);
    public void Dispose() => Saat.Kaynak = null;

    /// <summary>
    /// Builds a person with a Turkish ID for Op.Checkin; only the tckn changes between calls.
    /// </summary>
    private static Kayit Tc(string tckn) => new() { ["ad"] = "Ali", ["soyad"] = "Yılmaz", ["kimlik_turu"] = "tc_kimlik", ["tckn"] = tckn };

    [Fact]
    public void IleriTarihliRezervasyondaCheckinYapilamaz()
    {
        using var app = Ortak.YeniUygulama();
        // Arrival is on the 16th while the clock reads the 15th, so check-in is expected to be
        // refused with a message containing "ileri".
        long rz = Rz(app, Oda(app, "G1"), "2030-06-16", "2030-06-18");
        Assert.Contains("ileri", Assert.Throws<Hata>(() => Op.Checkin(app, rz, new[] { Tc("10000000146") })).Message);
        Assert.Equal(0, app.Say("konaklayan", new Kosul())); // yazılan kimlik geri alınır
    }

    [Fact]
    public void KaraListedekiMisafireYalnizYoneticiCheckinYapar()
    {
        using var app = Ortak.YeniUygulama();
        long kara = app.Kaydet("misafir", new Kayit { ["ad"] = "Veli", ["soyad"] = "Kara", ["kimlik_turu"] = "tc_kimlik", ["tckn"] = "10000000078", ["kara_liste"] = 1 });
        // rz1 is booked for the blacklisted guest; rz2 is not.
        long rz1 = Rz(app, Oda(app, "G2"), "2030-06-15", "2030-06-17", new Kayit { ["misafir_id"] = kara });
        long rz2 = Rz(app, Oda(app, "G3"), "2030-06-15", "2030-06-17");
        Oturum(app, "resepsiyon");
        Assert.Contains("Kara liste", Assert.Throws<Hata>(() => Op.Checkin(app, rz1, new[] { Tc("10000000078") })).Message);
        // rezervasyon sahibi temiz, yanındaki kişi kara listede
        Assert.Contains("Kara liste", Assert.Throws<Hata>(() => Op.Checkin(app, rz2, new[] { Tc("10000000146"), Tc("10000000078") })).Message);
        // Neither refused check-in may leave a konaklayan row.
        Assert.Equal(0, app.Say("konaklayan", new Kosul()));
        Oturum(app, "yonetici");
        // Under yonetici the same check-in goes through, but a warning mentioning the blacklist
        // must still reach Bildirimler.
        Op.Checkin(app, rz1, new[] { Tc("10000000078") });
        Assert.Equal("giris_yapti", app.Bul("rezervasyon", rz1).Metin("durum"));
        Assert.Contains(app.Bildirimler, b => b.Tur == "uyari" && b.Mesaj.Contains("Kara liste"));
    }

    [Fact]
    public void YabanciMisafirPasaportUyrukVeDogumTarihiIster()
    {
        using var app = Ortak.YeniUygulama();
        long rz = Rz(app, Oda(app, "G4"), "2030-06-14", "2030-06-16");
        var kisi = new Kayit { ["ad"] = "Anna", ["soyad"] = "Berg", ["kimlik_turu"] = "pasaport", ["uyruk"] = "tur" };
        string hata = Assert.Throws<Hata>(() => Op.Checkin(app, rz, new[] { kisi })).Message;
        // A single error message is expected to name every missing item at once: passport number,
        // nationality and birth date.
        Assert.All(new[] { "pasaport", "uyruk", "doğum" }, k => Assert.Contains(k, hata));
        Assert.Equal(0, app.Say("konaklayan", new Kosul()));
        // The number is given in lowercase with a space. The assertion below expects it stored as
        // X1234, and expects the corrected nationality on both the guest and the stay row.
        kisi["belge_no"] = "x 1234"; kisi["dogum_tarihi"] = "1980-01-02"; kisi["uyruk"] = "swe";
        Op.Checkin(app, rz, new[] { kisi });
        var k = Assert.Single(app.Listele("konaklayan"));
        var m = app.Bul("misafir", k.Tam("misafir_id"));
        Assert.Equal(("X1234", "swe", "1980-01-02", "swe"), (m.Metin("belge_no"), m.Metin("uyruk"), m.Metin("dogum_tarihi"), k.Metin("uyruk")));
        // A passport guest keeps an empty tckn.
        Assert.True(m.Bos("tckn"));
    }

    [Fact]
    public void DonenMisafirPasaportNumarasiylaBulunur()
    {
        using var app = Ortak.YeniUygulama();
        long oda = Oda(app, "G5");
        const string mrz = "P<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<\nL898902C36UTO7408122F1204159ZE184226B<<<<<10";
        var s = Op.MrzCoz(mrz)!;
        Kayit Kisi(string belge) => new() // ön büro kişiyi MRZ'den doldurur
        {
            ["ad"] = s.Ad, ["soyad"] = s.Soyad, ["kimlik_turu"] = "pasaport", ["belge_no"] = belge, ["uyruk"] = s.Uyruk,
            ["dogum_tarihi"] = s.DogumTarihi, ["cinsiyet"] = s.Cinsiyet, ["mrz_ham"] = mrz,
        };
        // Both stays use the same room. rz1 lies wholly before the pinned clock and is still
        // expected to check in, unlike the future booking tested above.
        long rz1 = Rz(app, oda, "2030-06-01", "2030-06-03"), rz2 = Rz(app, oda, "2030-06-14", "2030-06-16");
        Op.Checkin(app, rz1, new[] { Kisi(s.BelgeNo) });
        Op.Checkin(app, rz2, new[] { Kisi(" l898902c3 ") }); // ikinci gelişte elle yazıldı
        var k = app.Listele("konaklayan");
        // Both konaklayan rows must point at one guest, so the hand-typed number has to match the
        // record created on the first stay.
        Assert.Equal(2, k.Count(x => x.Tam("misafir_id") == k[0].Tam("misafir_id")));
        Assert.Equal(1, app.Say("misafir", new Kosul { ["belge_no"] = "L898902C3" }));
        // The guest's stay counter is expected to count both check-ins.
        Assert.Equal(2, app.Bul("misafir", k[0].Tam("misafir_id")).Tam("konaklama_sayisi"));
        // The raw MRZ text is expected on the stay row unchanged.
        Assert.Equal(mrz, k[0].Metin("mrz_ham"));
    }
}
