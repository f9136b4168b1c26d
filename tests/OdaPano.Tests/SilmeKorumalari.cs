/*
 * Tests the delete guards reached through app.Sil. Records with dependent rows are refused with a
 * message and stay in place. Once their links are gone or released, they delete. The helpers save
 * a guest, a reservation in its own room, and a minibar folio item of 100.
 */
using CY.Veri;
using OdaPano;
using Xunit;

namespace OdaPano.Tests;

/// <summary>Kabuğun silmesi (app.Sil → sektörün SilOnce kancaları): bağlı kaydı olanlar reddedilir, olmayanlar silinir.</summary>
public class SilmeKorumalari
{
    private static long Misafir(Uygulama app, string ad) => app.Kaydet("misafir", new Kayit { ["ad"] = ad, ["soyad"] = "Test" });

    private static (long Rez, long Oda) Rez(Uygulama app, long misafir)
    {
        // The room number comes from the guest id, so every reservation gets a distinct room.
        long oda = Ortak.Oda(app, "S" + misafir);
        return (app.Kaydet("rezervasyon", new Kayit { ["misafir_id"] = misafir, ["durum"] = "onayli" }, null,
            new[] { new Kayit { ["oda_id"] = oda, ["giris"] = "2030-06-01", ["cikis"] = "2030-06-03", ["fiyat_elle"] = 1, ["tutar"] = 2000 } }), oda);
    }

    private static long Folyo(Uygulama app, long rz) => app.Kaydet("folyo_kalem", new Kayit
        { ["rezervasyon_id"] = rz, ["tarih"] = "2030-06-02", ["tur"] = "minibar", ["miktar"] = 1, ["birim_fiyat"] = 100 });

    [Fact]
    public void BagliKayitlarSilinmez()
    {
        using var app = Ortak.YeniUygulama();
        long sahip = Misafir(app, "Ali"), refakat = Misafir(app, "Ayşe");
        var (rz, oda) = Rez(app, sahip);
        // The companion guest is linked only through this konaklayan row, which is already
        // reported to KBS.
        long kon = app.Kaydet("konaklayan", new Kayit { ["rezervasyon_id"] = rz, ["oda_id"] = oda, ["misafir_id"] = refakat, ["kbs_giris_durumu"] = "bildirildi" });
        long fk = Folyo(app, rz);
        long fat = Op.FaturaOlustur(app, rz, "2030-06-03");
        // The invoice is issued, so both the invoice and its folio items are protected.
        app.Kaydet("fatura", new Kayit { ["durum"] = "kesildi" }, fat);
        // This reservation has a payment but no stay record, folio item or invoice.
        long odemeli = Rez(app, Misafir(app, "Can")).Rez; // yalnız tahsilatı var
        app.Kaydet("tahsilat", new Kayit { ["rezervasyon_id"] = odemeli, ["tur"] = "kapora", ["yontem"] = "nakit", ["tutar"] = 500 });

        Reddedilir("oda", oda, "satışa");
        Reddedilir("misafir", sahip, "misafir silinemez");   // rezervasyonu var
        Reddedilir("misafir", refakat, "misafir silinemez"); // yalnız konaklama kaydı var
        Reddedilir("rezervasyon", odemeli, "Tahsilatı");
        Reddedilir("konaklayan", kon, "KBS");
        Reddedilir("fatura", fat, "kesilmiş");
        Reddedilir("folyo_kalem", fk, "Faturalanmış");

        // Asserts that the error contains the word and that the row still exists.
        void Reddedilir(string tablo, long id, string kelime)
        {
            Assert.Contains(kelime, Assert.Throws<Hata>(() => app.Sil(tablo, id)).Message);
            Assert.NotNull(app.Bul(tablo, id));
        }
    }

    [Fact]
    public void BagiKalmayanKayitSilinir()
    {
        using var app = Ortak.YeniUygulama();
        long m = Misafir(app, "Ali");
        var (rz, oda) = Rez(app, m);
        long kon = app.Kaydet("konaklayan", new Kayit { ["rezervasyon_id"] = rz, ["oda_id"] = oda, ["misafir_id"] = m, ["kbs_giris_durumu"] = "bekliyor" });
        long fk = Folyo(app, rz);
        long fat = Op.FaturaOlustur(app, rz, "2030-06-03");
        // An item added after the invoice was created is not invoiced, so it deletes at once.
        Silinir("folyo_kalem", Folyo(app, rz)); // faturadan sonra eklenen kalem faturalanmamıştır
        app.Kaydet("fatura", new Kayit { ["durum"] = "iptal" }, fat);
        app.Kaydet("folyo_kalem", new Kayit { ["faturalandi"] = 1 }, fk); // işaret kalsa da fatura iptal: koruma yok

        // Deletes in dependent-first order: the folio item, invoice and stay record go before the
        // reservation, and the reservation before the room and the guest, so each record's links
        // are gone by its turn.
        foreach (var (tablo, id) in new[] { ("folyo_kalem", fk), ("fatura", fat), ("konaklayan", kon), ("rezervasyon", rz), ("oda", oda), ("misafir", m) })
            Silinir(tablo, id);

        // After a successful Sil, Bul returns null for the id.
        void Silinir(string tablo, long id)
        {
            app.Sil(tablo, id);
            Assert.Null(app.Bul(tablo, id));
        }
    }
}
