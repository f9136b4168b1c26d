/*
 * Checks the shared demo database: ten rooms, a non-empty KBS queue, and invoices whose totals
 * match their lines. It then renders four documents through BelgeServisi and looks for the
 * record's own figures in the HTML. The assembly attribute turns off parallel runs, so test
 * classes that swap the static Saat.Kaynak clock do not overlap.
 */
using System.Globalization;
using CY.Belge;
using CY.Veri;
using OdaPano;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OdaPano.Tests;

/// <summary>Demo verisi (<c>d.Demo</c> → <c>OpDemo.Yukle</c>) taze veritabanına yüklenir ve anlattığı dünya oradadır;
/// dört belge demo kaydının kendi rakamlarını taşır.</summary>
public class DemoVeBelgeler
{
    /// <summary>
    /// Built once, shared by every test in this class and not disposed here.
    /// </summary>
    private static readonly Uygulama App = Ortak.DemoUygulama();

    [Fact]
    public void DemoYuklenirVeDunyasiOradadir()
    {
        Assert.Equal(10, App.Say("oda", new Kosul()));
        Assert.NotEmpty(Op.KbsKuyruk(App));
        var faturalar = App.Listele("fatura");
        Assert.NotEmpty(faturalar);
        foreach (var f in faturalar)
        {
            var kalemler = App.Kalemler("fatura", f.Id);
            Assert.NotEmpty(kalemler);
            // Gross is summed from lines that are each rounded to two places, for example miktar 3
            // × 1250.50 = 3751.50.
            decimal brut = kalemler.Sum(k => Op.Yuvarla(k.Ondalik("miktar") * k.Ondalik("brut_birim_fiyat"), 2));
            Assert.Equal(brut, f.Ondalik("genel_toplam"), 2);
            Assert.Equal(kalemler.Sum(k => k.Ondalik("kdv_tutari")), f.Ondalik("kdv_toplam"), 2);
        }
    }

    private static string Para(decimal x) => Tr.ParaBicim(x, "₺");

    [Theory]
    [InlineData("rezervasyon-onay")]
    [InlineData("kayit-karti")]
    [InlineData("folyo")]
    public void RezervasyonBelgesiKendiRakamlariniTasir(string belge)
    {
        // Takes the lowest-id checked-out booking that has both folio lines and a stay row; First
        // throws if there is none.
        var r = App.Listele("rezervasyon", new Kosul { ["durum"] = "cikis_yapti" }, "id ASC").First(x => App.Say("folyo_kalem", new Kosul { ["rezervasyon_id"] = x.Id }) > 0
            && App.Say("konaklayan", new Kosul { ["rezervasyon_id"] = x.Id }) > 0);
        string metin = BelgeServisi.Olustur(App, belge, r.Id).Html();
        Assert.Contains(r.Metin("rez_no"), metin);
        var misafir = App.Bul("misafir", r.Tam("misafir_id"))!;
        Assert.Contains(misafir.Metin("soyad"), metin);
        // The registration card is not checked for the total.
        if (belge != "kayit-karti") Assert.Contains(Para(r.Ondalik("genel_toplam")), metin);
        if (belge == "folyo")
            foreach (var f in App.Listele("folyo_kalem", new Kosul { ["rezervasyon_id"] = r.Id }))
                Assert.Contains(Para(f.Ondalik("tutar")), metin);
    }

    [Fact]
    public void MakbuzTahsilatinTutariniVeNumarasiniTasir()
    {
        // The "tur !=" key carries an operator that skips refunds; the limit of 1 with Single
        // takes the first payment by id.
        var t = App.Listele("tahsilat", new Kosul { ["tur !="] = "iade" }, "id ASC", 1).Single();
        string metin = BelgeServisi.Olustur(App, "makbuz", t.Id).Html();
        Assert.False(t.Bos("makbuz_no"));
        Assert.Contains(t.Metin("makbuz_no"), metin);
        // The receipt is expected to show the net amount written in words.
        Assert.Contains(Tr.Yaziyla(t.Ondalik("net_tutar")), metin);
    }
}
