/*
 * Tests Op.HizliRezervasyon, which takes a string dictionary shaped like a submitted form and
 * opens a reservation, creating the guest along the way. Form builds the minimum field set. Tests
 * then add a phone or a calendar block id, or remove one field at a time to check that the request
 * is rejected. The last test also checks that a failed request leaves no new guest behind.
 */
using CY.Veri;
using Xunit;

namespace OdaPano.Tests;

/// <summary>Takvimden hızlı rezervasyon (Op.HizliRezervasyon).</summary>
public class HizliRezervasyon
{
    /// <summary>
    /// All values are strings, as in a form post. The channel is looked up by name, and it defaults
    /// to the phone/WhatsApp channel.
    /// </summary>
    private static Dictionary<string, string> Form(Uygulama app, long oda, string giris, string cikis, string kanal = "Telefon / WhatsApp") => new()
    {
        ["oda_id"] = oda.ToString(), ["giris"] = giris, ["cikis"] = cikis,
        ["kanal_id"] = Ortak.Kanal(app, kanal).ToString(), ["ad"] = "Ayşe", ["soyad"] = "Demir",
    };

    [Fact]
    public void YeniMisafirleRezervasyonAcilir()
    {
        using var app = Ortak.YeniUygulama();
        var form = Form(app, Ortak.Oda(app, "H1"), "2030-03-01", "2030-03-03");
        form["telefon"] = "05321112233";
        var rz = app.Bul("rezervasyon", Op.HizliRezervasyon(app, form));
        var m = app.Bul("misafir", rz.Tam("misafir_id"));
        // The new guest gets the name and phone from the form, and kimlik_turu defaults to
        // tc_kimlik.
        Assert.Equal(("Ayşe", "Demir", "05321112233", "tc_kimlik"), (m.Metin("ad"), m.Metin("soyad"), m.Metin("telefon"), m.Metin("kimlik_turu")));
        // The defaults are status onayli and 2 adults. The total is 2 nights × the base price of
        // 1000 from Ortak.Oda, which is 2000.
        Assert.Equal(("onayli", 2L, 2000m), (rz.Metin("durum"), rz.Tam("yetiskin"), rz.Ondalik("genel_toplam")));
    }

    [Fact]
    public void IcalBlogundanAcilanRezervasyonBloguDevralir()
    {
        using var app = Ortak.YeniUygulama();
        long oda = Ortak.Oda(app, "H2");
        long blok = app.Kaydet("takvim_blok", new Kayit { ["oda_id"] = oda, ["baslangic"] = "2030-04-10", ["bitis"] = "2030-04-13", ["kaynak"] = "ical", ["ozet"] = "Reserved" });
        Rezervasyon.Oturum(app, "resepsiyon"); // resepsiyon iCal çakışmasını onaylayamaz: kendi bloğu çakışma sayılmamalı
        var form = Form(app, oda, "2030-04-10", "2030-04-13", "Booking.com");
        // Passing the block id links both ways: the block's rezervasyon_id becomes the new id with
        // cakisma_var 0, and the reservation's kaynak_blok_id points back to the block.
        form["blok"] = blok.ToString();
        long id = Op.HizliRezervasyon(app, form);
        var b = app.Bul("takvim_blok", blok);
        Assert.Equal((id, 0L), (b.Tam("rezervasyon_id"), b.Tam("cakisma_var")));
        Assert.Equal(blok, app.Bul("rezervasyon", id).Tam("kaynak_blok_id"));
    }

    [Fact]
    public void EksikOdaTarihVeyaKanalReddedilir()
    {
        using var app = Ortak.YeniUygulama();
        var tam = Form(app, Ortak.Oda(app, "H3"), "2030-05-01", "2030-05-03");
        // Each pair names the field to remove and a word expected in the error. A missing room or
        // either date is reported under "tarih".
        foreach (var (alan, kelime) in new[] { ("oda_id", "tarih"), ("giris", "tarih"), ("cikis", "tarih"), ("kanal_id", "kanal"), ("soyad", "soyad") })
        {
            // Works on a copy, so tam stays complete for the successful call after the loop.
            var eksik = new Dictionary<string, string>(tam);
            eksik.Remove(alan);
            Assert.Contains(kelime, Assert.Throws<Hata>(() => Op.HizliRezervasyon(app, eksik)).Message);
        }
        Assert.Equal(0, app.Say("misafir", new Kosul()));
        // rezervasyon kaydedilemezse yeni açılan misafir de geri alınır
        Op.HizliRezervasyon(app, tam);
        // Submitting the same form again fails because the room is taken ("dolu"). The counts show
        // the failed attempt added no second guest.
        Assert.Contains("dolu", Assert.Throws<Hata>(() => Op.HizliRezervasyon(app, tam)).Message);
        Assert.Equal((1, 1), (app.Say("misafir", new Kosul()), app.Say("rezervasyon", new Kosul())));
    }
}
