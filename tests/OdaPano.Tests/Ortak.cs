using CY.Veri;
using OdaPano;

namespace OdaPano.Tests;

/// <summary>Testlerin ortak kurulumu: programın sektörü, test kipinde taze bir bellek içi veritabanı üzerinde.</summary>
internal static class Ortak
{
    /// <summary>
    /// Every call gets its own in-memory database, so tests never see each other's rows.
    /// </summary>
    public static Uygulama YeniUygulama() => new(new OdaPanoSektoru(), ":memory:", testKipi: true);

    public static Uygulama DemoUygulama()
    {
        var app = YeniUygulama();
        // Runs every demo the sector registered, in registration order, on that fresh database.
        foreach (var demo in app.Davranis.Demolar) demo(app);
        return app;
    }

    /// <summary>Op.Baslangic'ın kurduğu kanallardan birinin id'si.</summary>
    public static long Kanal(Uygulama app, string ad = "Telefon / WhatsApp") => app.Db.DegerTam("SELECT `id` FROM `kanal` WHERE `ad` = ?", ad);

    /// <summary>Kendi oda tipiyle bir oda: baz fiyat 1.000, 2 kişi dahil, en fazla 4 kişi.</summary>
    public static long Oda(Uygulama app, string no, int minGece = 1) => app.Kaydet("oda", new Kayit
    {
        ["oda_no"] = no,
        ["oda_tipi_id"] = app.Kaydet("oda_tipi", new Kayit { ["ad"] = "Tip " + no, ["baz_fiyat"] = 1000, ["standart_kisi"] = 2, ["max_kisi"] = 4, ["min_gece"] = minGece })
    });
}
