using CY.Veri;
using OdaPano;
using Xunit;

namespace OdaPano.Tests;

/// <summary>Sektörün <c>d.Test</c> ile kaydettiği her yerleşik test, kendi taze veritabanında ayrı bir test olarak.</summary>
public class YerlesikTestler
{
    /// <summary>
    /// A separate Davranis is filled only to list names for test discovery.
    /// </summary>
    public static TheoryData<string> Adlar()
    {
        var d = new Davranis();
        new OdaPanoSektoru().Davranislar(d);
        var adlar = new TheoryData<string>();
        foreach (var (ad, _) in d.Testler) adlar.Add(ad);
        return adlar;
    }

    [Theory]
    [MemberData(nameof(Adlar))]
    public void YerlesikTestGecer(string ad)
    {
        using var app = Ortak.YeniUygulama();
        // Each test gets a fresh app; Single throws if a name is missing or registered twice.
        app.Davranis.Testler.Single(t => t.Ad == ad).Govde(app);
    }
}
