/*
 * Drives check-out and housekeeping by saving rezervasyon and oda_gorev records and by calling
 * Op.Checkin and Op.KonaklamaIciGorevler, then reads back the room's temizlik_durumu and
 * satisa_acik. Each test gets a fresh app and a clock that reads the mutable simdi field, so a
 * test moves time by assigning simdi between steps. The private helpers create a room with its own
 * type, a booking over given rooms, a check-in, a task dated 2030-06-12, and a status change on an
 * existing task.
 */
using CY.Veri;
using OdaPano;
using Xunit;

namespace OdaPano.Tests;

/// <summary>Check-out ve kat hizmetleri: çıkış temizliği, kontrol adımı, arıza kapatması, konaklama içi görevler.</summary>
public class CikisVeKatHizmetleri : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts from its own database,
    /// which Dispose releases.
    /// </summary>
    private readonly Uygulama app = Ortak.YeniUygulama();
    private DateTime simdi = new(2030, 6, 10, 14, 0, 0);

    /// <summary>
    /// The lambda reads simdi on each call, so later assignments to the field move the clock
    /// without registering it again.
    /// </summary>
    public CikisVeKatHizmetleri() => Saat.Kaynak = () => simdi;

    public void Dispose() { Saat.Kaynak = null; app.Dispose(); }

    private long Oda(string no)
    {
        long tip = app.Kaydet("oda_tipi", new Kayit { ["ad"] = "Tip " + no, ["baz_fiyat"] = 1000 });
        // Each room gets its own type priced at 1000 and starts as kirli.
        return app.Kaydet("oda", new Kayit { ["oda_no"] = no, ["oda_tipi_id"] = tip, ["temizlik_durumu"] = "kirli" });
    }

    /// <summary>
    /// Adds one line per room, all with the same dates and one adult; a new guest is created for
    /// every booking.
    /// </summary>
    private long Rez(string giris, string cikis, params long[] odalar) => app.Kaydet("rezervasyon", new Kayit { ["misafir_id"] = Misafir(), ["durum"] = "onayli" }, null,
        odalar.Select(o => new Kayit { ["oda_id"] = o, ["giris"] = giris, ["cikis"] = cikis, ["yetiskin"] = 1 }).ToList());

    private long Misafir() => app.Kaydet("misafir", new Kayit { ["ad"] = "Ali", ["soyad"] = "Veli" });

    /// <summary>
    /// The person is placed in the given room through oda_id.
    /// </summary>
    private void Checkin(long rez, long oda) =>
        Op.Checkin(app, rez, new[] { new Kayit { ["ad"] = "Ali", ["soyad"] = "Veli", ["tckn"] = "10000000146", ["oda_id"] = oda } });

    private long Gorev(long oda, string tur, int kapali = 0) =>
        app.Kaydet("oda_gorev", new Kayit { ["oda_id"] = oda, ["tur"] = tur, ["tarih"] = "2030-06-12", ["oda_satisa_kapali"] = kapali });

    /// <summary>
    /// Passing the task id makes Kaydet update only durum on the stored task.
    /// </summary>
    private void Durum(long gorev, string durum) => app.Kaydet("oda_gorev", new Kayit { ["durum"] = durum }, gorev);

    /// <summary>
    /// Assert.Single fails unless the room has exactly one task.
    /// </summary>
    private Kayit OdaGorevi(long oda) => Assert.Single(app.Listele("oda_gorev", new Kosul { ["oda_id"] = oda }));
    private string Temizlik(long oda) => app.Bul("oda", oda).Metin("temizlik_durumu");
    private bool SatistaMi(long oda) => app.Bul("oda", oda).Bool("satisa_acik");

    [Fact]
    public void AyniGunGirisiOlanOdaninCikisTemizligiAcildir()
    {
        long o1 = Oda("101"), o2 = Oda("102");
        long rez = Rez("2030-06-10", "2030-06-12", o1, o2);
        Checkin(rez, o1);
        long yeni = Rez("2030-06-12", "2030-06-14", o1); // 101'e çıkış günü yeni giriş
        // Checking out the second booking, which was never checked in, is expected to fail with a
        // message about "içerideki".
        Assert.Contains("içerideki", Assert.Throws<Hata>(() => app.Kaydet("rezervasyon", new Kayit { ["durum"] = "cikis_yapti" }, yeni)).Message);

        // Çıkış ertesi sabah girildi: görev ve KBS çıkışı çıkış gününe yazılır; kimliksiz kurulumda açık bakiye yalnız uyarıdır
        simdi = new DateTime(2030, 6, 13, 9, 0, 0);
        app.Kaydet("rezervasyon", new Kayit { ["durum"] = "cikis_yapti" }, rez);
        Assert.Contains(app.Bildirimler, b => b.Tur == "uyari" && b.Mesaj.Contains("bakiye"));
        // Room 101 has an arrival on the 12th, so its cleaning task is acil and dated on the
        // check-out day rather than the 13th, when the check-out was entered. Room 102 has no
        // arrival and stays normal.
        var g = OdaGorevi(o1);
        Assert.Equal(("cikis_temizligi", "2030-06-12", "acil"), (g.Metin("tur"), g.Metin("tarih"), g.Metin("oncelik")));
        Assert.Equal("normal", OdaGorevi(o2).Metin("oncelik"));
        // Only room 101 was checked in, so there is a single stay row. Its check-out time is
        // expected on the 12th at 11:00, although the clock reads the 13th at 09:00.
        Assert.Equal("2030-06-12 11:00:00", app.Listele("konaklayan").Single().Metin("cikis_zamani"));
    }

    [Fact]
    public void KontrolAdimiAcikkenBitenTemizlikKontrolBeklerKatGorevlisiOnaylayamaz()
    {
        // Turns on the inspection step, so a cleaned room is expected to reach kontrol_bekliyor
        // instead of temiz.
        app.AyarYaz("sektor_kontrol_adimi", "1");
        long oda = Oda("101");
        long cikis = Gorev(oda, "cikis_temizligi"), carsaf = Gorev(oda, "carsaf_havlu");
        Durum(carsaf, "basladi");
        Assert.Equal("temizleniyor", Temizlik(oda));
        Durum(carsaf, "tamamlandi"); // çıkış temizliği hâlâ açık: oda hazır sayılmaz
        Assert.Equal("temizleniyor", Temizlik(oda));
        Durum(cikis, "basladi");
        simdi = simdi.AddMinutes(25);
        // The task started at 14:00 and finished at 14:25, so sure_dk is expected to be 25.
        Durum(cikis, "tamamlandi");
        Assert.Equal(("kontrol_bekliyor", 25L), (Temizlik(oda), app.Bul("oda_gorev", cikis).Tam("sure_dk")));

        app.Kimlik.OturumAc(app.KullaniciOlustur("Kat", "kat@test.local", "Demo1234", "kat_gorevlisi"));
        // A kat_gorevlisi user is expected to be refused when approving, with an error that
        // mentions kontrol.
        Assert.Contains("kontrol", Assert.Throws<Hata>(() => Durum(cikis, "kontrol_edildi")).Message);
        app.Kimlik.OturumAc(app.KullaniciOlustur("Resepsiyon", "res@test.local", "Demo1234", "resepsiyon"));
        // A resepsiyon user can approve, and that moves the room to temiz.
        Durum(cikis, "kontrol_edildi");
        Assert.Equal("temiz", Temizlik(oda));
    }

    [Fact]
    public void ArizaOdayiSatisaKapatirSonArizaBitinceAcar()
    {
        long oda = Oda("101");
        // Both faults are created with oda_satisa_kapali = 1, which is expected to take the room
        // off sale.
        long a1 = Gorev(oda, "ariza", 1), a2 = Gorev(oda, "ariza", 1);
        Assert.False(SatistaMi(oda));
        Durum(a1, "tamamlandi");
        Assert.False(SatistaMi(oda)); // ikinci arıza sürüyor
        Durum(a2, "tamamlandi");
        Assert.True(SatistaMi(oda));

        long temizlik = Gorev(oda, "cikis_temizligi", 1); // temizlik görevi odayı satışa kapatamaz
        // For a cleaning task the closing flag is expected to be stored as 0.
        Assert.Equal(0L, app.Bul("oda_gorev", temizlik).Tam("oda_satisa_kapali"));
        Assert.True(SatistaMi(oda));
    }

    [Fact]
    public void KonaklamaIciGorevlerCarsafDonemineUyarIkiKezAcilmaz()
    {
        long o1 = Oda("101"), o2 = Oda("102");
        long rez = Rez("2030-06-10", "2030-06-16", o1);
        Checkin(rez, o1);
        Rez("2030-06-10", "2030-06-16", o2); // gelmemiş misafirin odasına görev açılmaz
        // The 11th gets one task for room 101; a second call for the same day creates none.
        Assert.Equal(1, Op.KonaklamaIciGorevler(app, "2030-06-11"));
        Assert.Equal(0, Op.KonaklamaIciGorevler(app, "2030-06-11"));
        Assert.Equal(1, Op.KonaklamaIciGorevler(app, "2030-06-13"));
        Assert.Equal(0, Op.KonaklamaIciGorevler(app, "2030-06-16")); // çıkış günü
        app.AyarYaz("sektor_carsaf_degisim_gun", "2");
        // With the linen period set to 2, the 12th now gets a task. The final list shows stay
        // cleaning on the 11th and linen changes on the 12th and 13th.
        Assert.Equal(1, Op.KonaklamaIciGorevler(app, "2030-06-12"));
        Assert.Equal(new[] { "2030-06-11 konaklama_ici_temizlik", "2030-06-12 carsaf_havlu", "2030-06-13 carsaf_havlu" },
            app.Listele("oda_gorev", new Kosul { ["oda_id"] = o1 }, "tarih ASC").Select(g => g.Metin("tarih") + " " + g.Metin("tur")));
    }
}
