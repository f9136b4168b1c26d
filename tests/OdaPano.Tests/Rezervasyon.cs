/*
 * Tests the rules applied when a reservation is saved through app.Kaydet: minimum nights, closures
 * over existing stays, the discount limit by role, the deposit when the channel collects payment,
 * option expiry, and cancellation and no-show penalties. Rz and Oturum are internal static so
 * other test classes can reuse them. Tests that replace Saat.Kaynak depend on Dispose resetting
 * it.
 */
using CY.Veri;
using Xunit;
using static OdaPano.Tests.Ortak;

namespace OdaPano.Tests;

/// <summary>Rezervasyon kaydının kuralları (Op.RezOnce / RezSonra, app.Kaydet üzerinden).</summary>
public class Rezervasyon : IDisposable
{
    /// <summary>
    /// xUnit disposes the instance after each test, so a fixed clock does not leak into later
    /// tests.
    /// </summary>
    public void Dispose() => Saat.Kaynak = null;

    /// <summary>
    /// The defaults are the phone channel and status onayli. ek is merged over them, so it can
    /// override the defaults. A guest is created only if ek does not bring misafir_id. The single
    /// line item always has 2 adults.
    /// </summary>
    internal static long Rz(Uygulama app, long oda, string giris, string cikis, Kayit? ek = null)
    {
        var r = new Kayit { ["kanal_id"] = Kanal(app), ["durum"] = "onayli" };
        if (ek != null) r.Birlestir(ek);
        if (r.Bos("misafir_id"))
            r["misafir_id"] = app.Kaydet("misafir", new Kayit { ["ad"] = "Ali", ["soyad"] = "Yılmaz", ["kimlik_turu"] = "tc_kimlik", ["tckn"] = "10000000146" });
        return app.Kaydet("rezervasyon", r, null, new[] { new Kayit { ["oda_id"] = oda, ["giris"] = giris, ["cikis"] = cikis, ["yetiskin"] = 2 } });
    }

    /// <summary>
    /// Creates a user whose e-mail is derived from the role and opens a session for it directly.
    /// Calling it twice with the same role in one app hits the duplicate e-mail check.
    /// </summary>
    internal static long Oturum(Uygulama app, string rol)
    {
        long id = app.KullaniciOlustur("Test " + rol, rol + "@test.local", "Demo1234", rol);
        app.Kimlik.OturumAc(id);
        return id;
    }

    [Fact]
    public void MinimumGeceResepsiyondaReddedilirYoneticiUyariylaGecer()
    {
        using var app = Ortak.YeniUygulama();
        long oda = Oda(app, "M1", minGece: 2);
        Rz(app, oda, "2030-03-01", "2030-03-02"); // kimse girmemiş: uyarıyla geçer
        // Without a logged-in user, the short stay is saved and only a warning is added to
        // app.Bildirimler.
        Assert.Contains(app.Bildirimler, b => b.Tur == "uyari" && b.Mesaj.Contains("en az 2 gece"));
        Oturum(app, "resepsiyon");
        // Logged in as reception, a 1-night stay in a room with min_gece 2 is refused. The 2-night
        // stay on the next line is accepted.
        Assert.Contains("en az 2 gece", Assert.Throws<Hata>(() => Rz(app, oda, "2030-03-05", "2030-03-06")).Message);
        Rz(app, oda, "2030-03-05", "2030-03-07");
        // ilk gecenin fiyat dönemi daha uzun konaklama isteyebilir
        app.Kaydet("fiyat_donemi", new Kayit
        {
            ["oda_tipi_id"] = app.Bul("oda", oda).Tam("oda_tipi_id"), ["ad"] = "Bayram", ["baslangic"] = "2030-04-01", ["bitis"] = "2030-04-30",
            ["gecelik_fiyat"] = 1500, ["min_gece"] = 3, ["aktif"] = 1
        });
        Oturum(app, "yonetici");
        Rz(app, oda, "2030-04-10", "2030-04-12");
        // The April period asks for 3 nights, so the manager's 2-night stay gets a warning naming
        // 3 rather than the room type's 2.
        Assert.Contains(app.Bildirimler, b => b.Tur == "uyari" && b.Mesaj.Contains("en az 3 gece"));
    }

    [Fact]
    public void KapatmaCikisGunuBaslayabilirKonaklamaIcindeResepsiyonKapatamaz()
    {
        using var app = Ortak.YeniUygulama();
        long oda = Oda(app, "K1");
        Rz(app, oda, "2030-05-01", "2030-05-04");
        Oturum(app, "resepsiyon");
        Kayit Kapatma(string bas, string bit) => new() { ["oda_id"] = oda, ["baslangic"] = bas, ["bitis"] = bit, ["kaynak"] = "manuel_kapatma" };
        // The stay 05-01..05-04 covers the nights of the 1st, 2nd and 3rd, so a closure starting
        // 05-03 overlaps it and is refused.
        Assert.Contains("rezervasyon var", Assert.Throws<Hata>(() => app.Kaydet("takvim_blok", Kapatma("2030-05-03", "2030-05-06"))).Message);
        // A closure starting on the check-out day 05-04 does not overlap and is saved.
        app.Kaydet("takvim_blok", Kapatma("2030-05-04", "2030-05-06"));
        Assert.Equal(1, app.Say("takvim_blok", new Kosul()));
    }

    [Fact]
    public void ResepsiyonIndirimSiniriniAsamaz()
    {
        using var app = Ortak.YeniUygulama();
        long oda = Oda(app, "I1"); // 2 gece 2.000
        long resepsiyon = Oturum(app, "resepsiyon");
        // The default limit is 10% of 2000, which is 200, so 201 is refused.
        Assert.Contains("indirim", Assert.Throws<Hata>(() => Rz(app, oda, "2030-03-01", "2030-03-03", new Kayit { ["indirim"] = 201 })).Message);
        long rz = Rz(app, oda, "2030-03-01", "2030-03-03", new Kayit { ["indirim"] = 200 }); // %10 sınırı dahil
        app.AyarYaz("sektor_max_indirim_orani", 20);
        // With the rate set to 20, the limit is 400: 400 passes and 401 fails.
        app.Kaydet("rezervasyon", new Kayit { ["indirim"] = 400 }, rz);
        Assert.Throws<Hata>(() => app.Kaydet("rezervasyon", new Kayit { ["indirim"] = 401 }, rz));
        Oturum(app, "yonetici");
        // A manager may give 1000, which is above the reception limit.
        app.Kaydet("rezervasyon", new Kayit { ["indirim"] = 1000 }, rz);
        // yöneticinin indirimi, resepsiyonun başka bir düzeltmesini engellemez
        app.Kimlik.OturumAc(resepsiyon);
        app.Kaydet("rezervasyon", new Kayit { ["ozel_istek"] = "Geç gelecek" }, rz);
    }

    [Fact]
    public void KanalTahsilEdiyorsaKaporaIstenmez()
    {
        using var app = Ortak.YeniUygulama();
        var rz = app.Bul("rezervasyon", Rz(app, Oda(app, "K1"), "2030-03-01", "2030-03-03", new Kayit { ["kanal_id"] = Kanal(app, "Airbnb") }));
        // With the Airbnb channel no deposit amount is set, there is no due date, and the deposit
        // is marked as received.
        Assert.Equal(0m, rz.Ondalik("kapora_tutari"));
        Assert.True(rz.Bos("kapora_vade"));
        Assert.Equal(1, rz.Tam("kapora_alindi"));
    }

    [Fact]
    public void OpsiyonVarsayilanOlarakYirmiDortSaatSurer()
    {
        // Fixed clock: 2030-01-10 09:30.
        Saat.Kaynak = () => new DateTime(2030, 1, 10, 9, 30, 0);
        using var app = Ortak.YeniUygulama();
        long oda = Oda(app, "O1");
        // Books a 2-night stay from giris with the given extra fields and returns its
        // opsiyon_bitis.
        string Bitis(string giris, Kayit ek) => app.Bul("rezervasyon", Rz(app, oda, giris, Op.GunEkle(giris, 2), ek)).Metin("opsiyon_bitis");
        // The default is 24 hours: 2030-01-11 09:30.
        Assert.Equal("2030-01-11 09:30:00", Bitis("2030-03-01", new Kayit { ["durum"] = "opsiyon" }));
        app.AyarYaz("sektor_opsiyon_saat", 6);
        // After setting 6 hours: 09:30 + 6 hours = 15:30 the same day.
        Assert.Equal("2030-01-10 15:30:00", Bitis("2030-03-05", new Kayit { ["durum"] = "opsiyon" }));
        // An explicit opsiyon_bitis is kept as given.
        Assert.Equal("2030-02-01 12:00:00", Bitis("2030-03-10", new Kayit { ["durum"] = "opsiyon", ["opsiyon_bitis"] = "2030-02-01 12:00:00" }));
        // A reservation that is not an option gets no expiry.
        Assert.Equal("", Bitis("2030-03-15", new Kayit()));
    }

    [Fact]
    public void IptalCezasiUcretsizIptalSuresineGore()
    {
        Saat.Kaynak = () => new DateTime(2030, 3, 1, 10, 0, 0);
        using var app = Ortak.YeniUygulama();
        long oda = Oda(app, "C1"); // 2 gece 2.000, kapora 600
        // Books a 2-night stay, records a deposit payment of odenen, cancels the reservation, and
        // returns the stored penalty.
        decimal Iptal(string giris, decimal odenen)
        {
            long rz = Rz(app, oda, giris, Op.GunEkle(giris, 2));
            app.Kaydet("tahsilat", new Kayit { ["rezervasyon_id"] = rz, ["tur"] = "kapora", ["yontem"] = "nakit", ["tutar"] = odenen });
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, rz);
            return app.Bul("rezervasyon", rz).Ondalik("iptal_cezasi");
        }
        Assert.Equal(0m, Iptal("2030-03-08", 1000));   // 7 gün kala ücretsiz
        // Arrival 03-07 is 6 days away, inside the 7-day window. The penalty is min(1000 paid, 600
        // deposit) = 600.
        Assert.Equal(600m, Iptal("2030-03-07", 1000)); // içeride: ödenen ile kaporanın küçüğü
        // min(400, 600) = 400.
        Assert.Equal(400m, Iptal("2030-03-07", 400));
        app.AyarYaz("sektor_ucretsiz_iptal_gun", 14);
        // With a 14-day window, 03-12 is 11 days away, so the penalty is min(1000, 600) = 600.
        Assert.Equal(600m, Iptal("2030-03-12", 1000));
    }

    [Fact]
    public void NoShowCezasiAyaraGore()
    {
        using var app = Ortak.YeniUygulama();
        long a = Oda(app, "N1"), b = Oda(app, "N2");
        long m = app.Kaydet("misafir", new Kayit { ["ad"] = "Can", ["soyad"] = "Ak" });
        decimal NoShow()
        {
            // Two rooms on the same dates: room a fixed at 3000, and room b at the base price of 2
            // × 1000 = 2000, for a total of 5000.
            long rz = app.Kaydet("rezervasyon", new Kayit { ["misafir_id"] = m, ["kanal_id"] = Kanal(app) }, null, new[]
            {
                new Kayit { ["oda_id"] = a, ["giris"] = "2030-03-01", ["cikis"] = "2030-03-03", ["fiyat_elle"] = 1, ["tutar"] = 3000 },
                new Kayit { ["oda_id"] = b, ["giris"] = "2030-03-01", ["cikis"] = "2030-03-03" },
            });
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "no_show" }, rz);
            return app.Bul("rezervasyon", rz).Ondalik("iptal_cezasi");
        }
        // One night per room: 3000 / 2 = 1500, plus 1000.
        Assert.Equal(2500m, NoShow()); // ilk gece: odaların gecelik ortalaması 1.500 + 1.000
        app.AyarYaz("sektor_noshow_ceza", "kapora");
        // With sektor_noshow_ceza set to kapora, the penalty is 30% of 5000 = 1500.
        Assert.Equal(1500m, NoShow()); // kapora: 5.000'in %30'u
    }
}
