/*
 * Tests Op.KbsKuyruk, the queue of stays still to be reported to KBS. The constructor points
 * Saat.Kaynak at a lambda over simdi, so a test moves the clock by assigning simdi, and Dispose
 * sets it back to null. Yerlestir checks one guest in at 10.06.2030 14:00 and returns the
 * konaklayan id. Bekleyen asserts exactly one queue row and returns its bildirim kind and its
 * gecikme in minutes. Bildirildi marks a direction as reported, the way the front desk does.
 */
using CY.Veri;
using OdaPano;
using Xunit;

namespace OdaPano.Tests;

/// <summary>KBS kuyruğu (<c>Op.KbsKuyruk</c>): girişler ve çıkışlar gecikmeleriyle kuyruğa düşer, bildirilen çıkar.</summary>
public class KbsKuyrugu : IDisposable
{
    private readonly Uygulama app = Ortak.YeniUygulama();
    /// <summary>
    /// The check-in moment. Tests advance this field to simulate elapsed time.
    /// </summary>
    private DateTime simdi = new(2030, 6, 10, 14, 0, 0);
    private long rez;

    /// <summary>
    /// The lambda reads simdi on every call, so later assignments take effect without setting the
    /// source again.
    /// </summary>
    public KbsKuyrugu() => Saat.Kaynak = () => simdi;

    public void Dispose() { Saat.Kaynak = null; app.Dispose(); }

    private (string, long) Bekleyen()
    {
        // Fails if the queue is empty or holds more than one row.
        var k = Assert.Single(Op.KbsKuyruk(app));
        return (k.Metin("bildirim"), k.Tam("gecikme"));
    }

    // Ön büronun "Seçilenler KBS'ye bildirildi" düğmesinin kaydı (src/onburo.cs)
    private void Bildirildi(long id, string yon) =>
        app.Kaydet("konaklayan", new Kayit { ["kbs_" + yon + "_durumu"] = "bildirildi", ["kbs_" + yon + "_zamani"] = Tr.Simdi() }, id, null, KaydetSecenek.SessizSecenek);

    // 10.06.2030 14:00'te check-in; konaklayanın id'si
    private long Yerlestir()
    {
        long tip = app.Kaydet("oda_tipi", new Kayit { ["ad"] = "Standart" });
        long oda = app.Kaydet("oda", new Kayit { ["oda_no"] = "101", ["oda_tipi_id"] = tip, ["temizlik_durumu"] = "temiz" });
        long misafir = app.Kaydet("misafir", new Kayit { ["ad"] = "Ali", ["soyad"] = "Veli" });
        rez = app.Kaydet("rezervasyon", new Kayit { ["misafir_id"] = misafir, ["durum"] = "onayli" }, null,
            new[] { new Kayit { ["oda_id"] = oda, ["giris"] = "2030-06-10", ["cikis"] = "2030-06-12", ["yetiskin"] = 1 } });
        Op.Checkin(app, rez, new[] { new Kayit { ["ad"] = "Ali", ["soyad"] = "Veli", ["tckn"] = "10000000146", ["oda_id"] = oda } });
        return Assert.Single(app.Listele("konaklayan")).Id;
    }

    [Fact]
    public void GirisVeCikisGecikmesiyleKuyrugaDuserBildirilenCikar()
    {
        long id = Yerlestir();
        simdi = simdi.AddMinutes(45);
        // 45 minutes after check-in the entry is queued with a delay of 45.
        Assert.Equal(("giris", 45L), Bekleyen());
        Bildirildi(id, "giris");
        Assert.Empty(Op.KbsKuyruk(app));
        // KBS girişi reddetti: bekleyen çıkış olmadan da giriş olarak kuyruğa döner
        app.Kaydet("konaklayan", new Kayit { ["kbs_giris_durumu"] = "hata" }, id, null, KaydetSecenek.SessizSecenek);
        // The delay is still counted from check-in, and the clock has not moved, so it is 45
        // again.
        Assert.Equal(("giris", 45L), Bekleyen());
        Bildirildi(id, "giris");

        simdi = new DateTime(2030, 6, 12, 10, 0, 0);
        app.Kaydet("rezervasyon", new Kayit { ["durum"] = "cikis_yapti" }, rez); // kimliksiz kurulum: açık bakiyeyle çıkabilir
        simdi = simdi.AddMinutes(30);
        // Check-out happens at 10:00, and 30 minutes later the queue shows a "cikis" entry with
        // delay 30.
        Assert.Equal(("cikis", 30L), Bekleyen());
        Bildirildi(id, "cikis");
        Assert.Empty(Op.KbsKuyruk(app));
    }

    [Fact]
    public void KonaklayanKancasiCikisiKuyrugaAlirTersZamaniReddeder()
    {
        long id = Yerlestir();
        simdi = new DateTime(2030, 6, 11, 9, 0, 0);
        app.Kaydet("konaklayan", new Kayit { ["kbs_giris_durumu"] = "bildirildi" }, id);
        Assert.Equal(Tr.Simdi(), app.Bul("konaklayan", id).Metin("kbs_giris_zamani")); // bildirim zamanı kendiliğinden
        Assert.Empty(Op.KbsKuyruk(app));

        // A check-out time of 13:59 on 10.06 is before the 14:00 check-in, so the save is refused
        // with a message containing "önce".
        Assert.Contains("önce", Assert.Throws<Hata>(() => app.Kaydet("konaklayan", new Kayit { ["cikis_zamani"] = "2030-06-10 13:59:00" }, id)).Message);

        app.Kaydet("konaklayan", new Kayit { ["cikis_zamani"] = Tr.Simdi() }, id);
        simdi = simdi.AddMinutes(20);
        Assert.Equal(("cikis", 20L), Bekleyen());

        // KBS'nin reddettiği giriş, bekleyen çıkıştan önce gelir; gecikme girişten sayılır (19 sa 20 dk)
        app.Kaydet("konaklayan", new Kayit { ["kbs_giris_durumu"] = "hata" }, id);
        // From 2030-06-10 14:00 to 2030-06-11 09:20 is 19 × 60 + 20 = 1160 minutes.
        Assert.Equal(("giris", 1160L), Bekleyen());

        // Bildirilmiş çıkışın zamanı düzeltilince kuyruğa geri dönmez
        app.Kaydet("konaklayan", new Kayit { ["kbs_giris_durumu"] = "bildirildi", ["kbs_cikis_durumu"] = "bildirildi" }, id);
        app.Kaydet("konaklayan", new Kayit { ["cikis_zamani"] = "2030-06-11 08:30:00" }, id);
        Assert.Empty(Op.KbsKuyruk(app));
    }
}
