using CY.Veri;
using OdaPano;

namespace OdaPano.Tests;

/// <summary>Testlerin ortak kurulumu: programın sektörü, test kipinde taze bir bellek içi veritabanı üzerinde.</summary>
internal static class Ortak
{
    public static Uygulama YeniUygulama() => new(new OdaPanoSektoru(), ":memory:", testKipi: true);

    public static Uygulama DemoUygulama()
    {
        var app = YeniUygulama();
        foreach (var demo in app.Davranis.Demolar) demo(app);
        return app;
    }
}
