/*
 * Tests invoice creation, the rules for saving invoices, and how payments change a reservation's
 * balance. Each test runs on a fresh in-memory app from Ortak.YeniUygulama. The Rez helper books
 * one confirmed two-night stay fixed at 3000 for a newly saved guest, and most tests build
 * invoices or payments on top of it. Assertions check both the messages of thrown Hata errors and
 * the stored field values.
 */
using CY.Veri;
using OdaPano;
using Xunit;

namespace OdaPano.Tests;

/// <summary>Fatura (Op.FaturaOlustur, faturanın kayıt kuralları) ve tahsilatın rezervasyon bakiyesine işlenmesi.</summary>
public class FaturaVeTahsilat
{
    /// <summary>
    /// Saves the guest inline and books the new room with one line item. fiyat_elle = 1 with tutar
    /// 3000 fixes the stay total, so the later sums are predictable.
    /// </summary>
    private static long Rez(Uygulama app, Kayit misafir)
    {
        long oda = Ortak.Oda(app, "F1");
        return app.Kaydet("rezervasyon", new Kayit { ["misafir_id"] = app.Kaydet("misafir", misafir), ["durum"] = "onayli" }, null,
            new[] { new Kayit { ["oda_id"] = oda, ["giris"] = "2030-04-01", ["cikis"] = "2030-04-03", ["fiyat_elle"] = 1, ["tutar"] = 3000 } });
    }

    /// <summary>
    /// A guest with ID type tc_kimlik and a TCKN, so invoicing finds an identified buyer.
    /// </summary>
    private static Kayit Turk() => new() { ["ad"] = "Ali", ["soyad"] = "Kaya", ["kimlik_turu"] = "tc_kimlik", ["tckn"] = "10000000146" };

    [Fact]
    public void IptalEdilenFaturaFolyoyuBirakirVeYenisiKesilir()
    {
        using var app = Ortak.YeniUygulama();
        long rz = Rez(app, Turk());
        long fk = app.Kaydet("folyo_kalem", new Kayit { ["rezervasyon_id"] = rz, ["tarih"] = "2030-04-02", ["tur"] = "minibar", ["miktar"] = 1, ["birim_fiyat"] = 200 });
        long ilk = Op.FaturaOlustur(app, rz, "2030-04-03");
        app.Kaydet("fatura", new Kayit { ["durum"] = "kesildi" }, ilk);
        // Once an invoice is issued (kesildi), moving it back to draft (taslak) is refused with a
        // message containing "taslağa".
        Assert.Contains("taslağa", Assert.Throws<Hata>(() => app.Kaydet("fatura", new Kayit { ["durum"] = "taslak" }, ilk)).Message);

        // Cancelling the issued invoice clears faturalandi on the minibar item, which lets the
        // next FaturaOlustur pick that item up again.
        app.Kaydet("fatura", new Kayit { ["durum"] = "iptal" }, ilk);
        Assert.Equal(0L, app.Bul("folyo_kalem", fk).Tam("faturalandi"));
        long yeni = Op.FaturaOlustur(app, rz, "2030-04-03");
        Assert.NotEqual(ilk, yeni);
        // The new invoice totals 3000 for the stay plus 1 × 200 for the minibar, which is 3200.
        Assert.Equal(3200m, app.Bul("fatura", yeni).Ondalik("genel_toplam"), 2); // serbest kalan minibar yeni faturada
    }

    [Fact]
    public void KurumsalAliciVknsizKaydedilemez()
    {
        using var app = Ortak.YeniUygulama();
        var f = new Kayit { ["tarih"] = "2030-04-03", ["unvan"] = "Ege Turizm A.Ş.", ["alici_turu"] = "kurumsal", ["e_fatura_mukellefi"] = 1 };
        // With alici_turu kurumsal and no tckn_vkn, the save is refused and the message names VKN.
        Assert.Contains("VKN", Assert.Throws<Hata>(() => app.Kaydet("fatura", f)).Message);
        f["tckn_vkn"] = "1234567890";
        // After a 10-digit number is added, the same record saves, and with e_fatura_mukellefi set
        // its belge_turu comes out as e_fatura.
        Assert.Equal("e_fatura", app.Bul("fatura", app.Kaydet("fatura", f)).Metin("belge_turu"));
    }

    [Fact]
    public void YabanciMisafirPasaportsuzFaturalanamaz()
    {
        using var app = Ortak.YeniUygulama();
        long rz = Rez(app, new Kayit { ["ad"] = "Anna", ["soyad"] = "Berg", ["kimlik_turu"] = "pasaport", ["uyruk"] = "deu" });
        // A guest with kimlik_turu pasaport but no belge_no cannot be invoiced, and the next line
        // shows that no fatura row is left behind.
        Assert.Contains("pasaport", Assert.Throws<Hata>(() => Op.FaturaOlustur(app, rz)).Message);
        Assert.Equal(0, app.Say("fatura", new Kosul()));

        // The passport number is stored on the guest as belge_no, and the invoice copies it into
        // pasaport_no.
        app.Kaydet("misafir", new Kayit { ["belge_no"] = "C01X00T47" }, app.Bul("rezervasyon", rz).Tam("misafir_id"));
        var f = app.Bul("fatura", Op.FaturaOlustur(app, rz));
        Assert.Equal("yabanci", f.Metin("alici_turu"));
        Assert.Equal("C01X00T47", f.Metin("pasaport_no"));
    }

    [Fact]
    public void DovizliTahsilatKurIleIadeEksiSayilir()
    {
        using var app = Ortak.YeniUygulama();
        long rz = Rez(app, Turk());
        // Local helper for one cash payment on the reservation, always at rate 35, so only the
        // currency decides whether the rate applies.
        long Tahsil(string tur, string doviz, decimal tutar) => app.Kaydet("tahsilat", new Kayit
            { ["rezervasyon_id"] = rz, ["tur"] = tur, ["yontem"] = "nakit", ["doviz"] = doviz, ["kur"] = 35, ["tutar"] = tutar });

        // 40 EUR × 35 = 1400.
        Assert.Equal(1400m, app.Bul("tahsilat", Tahsil("kapora", "eur", 40)).Ondalik("net_tutar"), 2);
        // For "try" the rate of 35 is ignored, so net_tutar equals the amount.
        Assert.Equal(600m, app.Bul("tahsilat", Tahsil("ara_odeme", "try", 600)).Ondalik("net_tutar"), 2); // TL'de kur 1'dir
        Tahsil("iade", "try", 500);
        var r = app.Bul("rezervasyon", rz);
        // A refund counts as negative: 1400 + 600 − 500 = 1500 paid, which leaves a balance of
        // 3000 − 1500 = 1500.
        Assert.Equal(1500m, r.Ondalik("odenen"), 2);
        Assert.Equal(1500m, r.Ondalik("bakiye"), 2);
    }
}
