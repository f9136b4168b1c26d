/*
 * Tests guest messages. Op.RezSablonlari picks templates by reservation status and guest language,
 * Op.MesajDegiskenler gathers values from a reservation, Op.MesajDoldur replaces {name}
 * placeholders with them, and Op.WaLink builds a wa.me link. The Rezervasyon helper saves a guest
 * with the given language and a phone number, then a two-night reservation fixed at 3000. Durumda
 * lets the same guest be checked under other statuses without saving anything.
 */
using CY.Veri;
using OdaPano;
using Xunit;

namespace OdaPano.Tests;

/// <summary>Misafir mesajları: duruma ve misafirin diline göre şablon, değişkenlerin doldurulması, WhatsApp bağlantısı.</summary>
public sealed class MisafirMesajlari : IDisposable
{
    private readonly Uygulama _app = Ortak.YeniUygulama();

    public void Dispose() => _app.Dispose();

    /// <summary>
    /// dil may be null, which gives a guest with no language set.
    /// </summary>
    private Kayit Rezervasyon(string? dil)
    {
        long oda = Ortak.Oda(_app, "M1");
        long misafir = _app.Kaydet("misafir", new Kayit { ["ad"] = "Deneme", ["soyad"] = "Misafir", ["kimlik_turu"] = "tc_kimlik", ["tckn"] = "10000000146", ["telefon"] = "05321112233", ["dil"] = dil }, null, null, KaydetSecenek.SessizSecenek);
        return _app.Bul("rezervasyon", _app.Kaydet("rezervasyon", new Kayit { ["misafir_id"] = misafir, ["kanal_id"] = Ortak.Kanal(_app), ["durum"] = "onayli" }, null,
            new[] { new Kayit { ["oda_id"] = oda, ["giris"] = "2030-07-01", ["cikis"] = "2030-07-03", ["yetiskin"] = 2, ["fiyat_elle"] = 1, ["tutar"] = 3000 } }));
    }

    /// <summary>
    /// An unsaved record with only the guest and the status, which is enough for template selection
    /// by status and language.
    /// </summary>
    private static Kayit Durumda(Kayit r, string durum) => new() { ["misafir_id"] = r["misafir_id"], ["durum"] = durum };

    /// <summary>
    /// Returns the (olay, dil) pairs in the order they come back, so whole lists can be compared.
    /// </summary>
    private List<(string Olay, string Dil)> Sablonlar(Kayit r) => Op.RezSablonlari(_app, r).Select(s => (s.Metin("olay"), s.Metin("dil"))).ToList();

    [Fact]
    public void OnayMesajiDoldurulupWhatsappBaglantisinaKonur()
    {
        var r = Rezervasyon("tr");
        var sablon = Op.RezSablonlari(_app, r)[0];
        string metin = Op.MesajDoldur(sablon.Metin("metin"), Op.MesajDegiskenler(_app, r));
        Assert.Contains("Merhaba Deneme", metin);
        Assert.Contains(r.Metin("rez_no"), metin);
        // The amount is rendered in Turkish lira format, ₺3.000,00.
        Assert.Contains("₺3.000,00", metin);
        // The leading 0 of 05321112233 becomes 90, and the text is percent-escaped after ?text=.
        Assert.StartsWith("https://wa.me/905321112233?text=" + Uri.EscapeDataString("Merhaba Deneme"), Op.WaLink("05321112233", metin));
    }

    [Fact]
    public void SablonDurumaVeDileGoreSecilirYoksaTurkce()
    {
        var r = Rezervasyon("en");
        // For an onayli reservation, four English templates are returned in this order.
        Assert.Equal(new[] { ("rezervasyon_onayi", "en"), ("kapora_talebi", "en"), ("kapora_alindi", "en"), ("giris_oncesi_bilgi", "en") }, Sablonlar(r));
        Assert.Equal(new[] { ("hos_geldiniz", "en"), ("cikis_hatirlatma", "en") }, Sablonlar(Durumda(r, "giris_yapti")));
        Assert.Equal(new[] { ("tesekkur_yorum", "en") }, Sablonlar(Durumda(r, "cikis_yapti")));
        // no_show has no English template, so the Turkish iptal_onayi is used.
        Assert.Equal(new[] { ("iptal_onayi", "tr") }, Sablonlar(Durumda(r, "no_show"))); // İngilizcesi yok
        // Deactivates the English thank-you template directly in SQL. The next check shows the
        // Turkish one is chosen.
        _app.Db.Sorgu("UPDATE `mesaj_sablonu` SET `aktif` = 0 WHERE `olay` = 'tesekkur_yorum' AND `dil` = 'en'");
        Assert.Equal(new[] { ("tesekkur_yorum", "tr") }, Sablonlar(Durumda(r, "cikis_yapti"))); // pasif şablon seçilmez

        // Almancada yalnız giriş öncesi bilgi var; Arapçada hiç yok
        _app.Kaydet("misafir", new Kayit { ["dil"] = "de" }, r.Tam("misafir_id"));
        // Fallback is per template: only giris_oncesi_bilgi exists in German, and the other three
        // fall back to Turkish.
        Assert.Equal(new[] { "tr", "tr", "tr", "de" }, Sablonlar(r).Select(s => s.Dil));
        _app.Kaydet("misafir", new Kayit { ["dil"] = "ar" }, r.Tam("misafir_id"));
        Assert.All(Sablonlar(r), s => Assert.Equal("tr", s.Dil));
    }

    [Fact]
    public void DegiskenlerDoldurulurBilinmeyenOlduguGibiKalir()
    {
        var r = Rezervasyon(null);
        _app.Kaydet("folyo_kalem", new Kayit { ["rezervasyon_id"] = r.Id, ["tarih"] = "2030-07-01", ["tur"] = "transfer", ["aciklama"] = "Transfer", ["miktar"] = 1, ["birim_fiyat"] = 500 });
        _app.AyarYaz("sektor_iban", "TR00 1234");
        var deg = Op.MesajDegiskenler(_app, _app.Bul("rezervasyon", r.Id));
        // The amount is 3000 + 1 × 500 = 3500, the nights are 2, and iban comes from the
        // sektor_iban setting. The unknown {indirim_kodu} is left as is.
        Assert.Equal("Deneme Misafir · 2 gece · ₺3.500,00 · TR00 1234 · {indirim_kodu}",
            Op.MesajDoldur("{ad} {soyad} · {gece} gece · {tutar} · {iban} · {indirim_kodu}", deg));

        // kurulumla gelen her şablonun her değişkeni bilinir
        foreach (var s in _app.Listele("mesaj_sablonu"))
            Assert.DoesNotMatch(@"\{[a-z_]+\}", Op.MesajDoldur(s.Metin("metin"), deg));
    }

    [Fact]
    public void KisaNumaraBaglantiyaKonmazMetinKacislanir()
    {
        // "12345" is too short to be a number, so it is left out of the link. & becomes %26 and ş
        // its UTF-8 escape %C5%9F.
        Assert.Equal("https://wa.me/?text=Merhaba%20%26%20ho%C5%9F", Op.WaLink("12345", "Merhaba & hoş"));
        // A null phone gives the same number-less link.
        Assert.Equal("https://wa.me/?text=x", Op.WaLink(null, "x"));
    }
}
