using CY.Veri;
using OdaPano;
using Xunit;

namespace OdaPano.Tests;

/// <summary>Doluluk rakamları (<c>Op.DolulukHesap</c>) üç odalı küçük bir tesiste, elle hesaplananla karşılaştırılır.
/// Aralık 29.04–02.05.2026 (4 gün): KV 30.04'e kadar %2, 01.05'ten %1; KDV %10.</summary>
public class Doluluk : IDisposable
{
    /// <summary>
    /// Both ends are counted: 29, 30, 01 and 02 are the 4 days.
    /// </summary>
    private const string Bas = "2026-04-29", Bit = "2026-05-02";
    private readonly Uygulama app = Ortak.YeniUygulama();
    private readonly long tipA, tipB, misafir;

    public Doluluk()
    {
        misafir = app.Kaydet("misafir", new Kayit { ["ad"] = "Ali", ["soyad"] = "Veli" });
        tipA = Tip("A");
        tipB = Tip("B");
        long r1 = Oda("1", tipA), r2 = Oda("2", tipA), r3 = Oda("3", tipB);
        Rez(r1, "2026-04-28", "2026-05-01", 3000, "onayli");  // aralıkta 29, 30 (1.000/gece, KV %2)
        Rez(r2, "2026-04-29", "2026-05-01", 9999, "iptal");   // iptal sayılmaz
        Rez(r2, "2026-05-01", "2026-05-04", 3300, "onayli");  // aralıkta 01, 02 (1.100/gece, KV %1)
        Rez(r3, "2026-04-30", "2026-05-02", 1500, "opsiyon"); // 30 (KV %2), 01 (KV %1); 750/gece
        Blok(r2, "2026-04-29", "2026-04-30", "bakim");          // 1 gece kapalı
        Blok(r3, "2026-05-02", "2026-05-05", "manuel_kapatma"); // aralıkta 1 gece kapalı
        Blok(r1, "2026-05-01", "2026-05-03", "ical");           // satılabilir geceyi düşürmez
    }

    public void Dispose() => app.Dispose();

    private long Tip(string ad) => app.Kaydet("oda_tipi", new Kayit { ["ad"] = ad });

    private long Oda(string no, long tip) => app.Kaydet("oda", new Kayit { ["oda_no"] = no, ["oda_tipi_id"] = tip });

    /// <summary>
    /// With fiyat_elle set, tutar is the stay total. For example, 3.300 over the 3 nights 01–04
    /// gives 1.100 a night.
    /// </summary>
    private void Rez(long oda, string giris, string cikis, decimal tutar, string durum) =>
        app.Kaydet("rezervasyon", new Kayit { ["misafir_id"] = misafir, ["durum"] = durum }, null,
            new[] { new Kayit { ["oda_id"] = oda, ["giris"] = giris, ["cikis"] = cikis, ["yetiskin"] = 2, ["fiyat_elle"] = 1, ["tutar"] = tutar } });

    private void Blok(long oda, string bas, string bit, string kaynak) =>
        app.Kaydet("takvim_blok", new Kayit { ["oda_id"] = oda, ["baslangic"] = bas, ["bitis"] = bit, ["kaynak"] = kaynak });

    [Fact]
    public void TesisinRakamlariElleHesaplananlaAynidir()
    {
        // 3 oda × 4 gün − 2 kapalı = 10 satılabilir; 6 satılan; brüt 2.000 + 2.200 + 1.500;
        // matrah 2.750 / (1,02 × 1,10) + 2.950 / (1,01 × 1,10) = 5.106,2459
        Assert.Equal(new DolulukMetrik(3, 4, 6, 10, 60.0m, 5700m, 5106.25m, 851.04m, 510.62m), Op.DolulukHesap(app, Bas, Bit));
    }

    [Fact]
    public void OdaTipiSuzgeciYalnizOTipinOdalariniSayar()
    {
        // A: 2 × 4 − 1 bakım = 7, 4 satılan (%57,1); matrah 2.000 / 1,122 + 2.200 / 1,111 = 3.762,7292
        Assert.Equal(new DolulukMetrik(2, 4, 4, 7, 57.1m, 4200m, 3762.73m, 940.68m, 537.53m), Op.DolulukHesap(app, Bas, Bit, tipA));
        // B: 4 − 1 kapatma = 3, 2 satılan; matrah 750 / 1,122 + 750 / 1,111 = 1.343,5167
        Assert.Equal(new DolulukMetrik(1, 4, 2, 3, 66.7m, 1500m, 1343.52m, 671.76m, 447.84m), Op.DolulukHesap(app, Bas, Bit, tipB));
        // odası olmayan tip: sıfıra bölme yok
        Assert.Equal(new DolulukMetrik(0, 4, 0, 0, 0m, 0m, 0m, 0m, 0m), Op.DolulukHesap(app, Bas, Bit, Tip("C")));
        // KDV ayarı matraha girer: %20 ile 750 / 1,224 + 750 / 1,212 = 1.231,5570
        app.AyarYaz("sektor_kdv_konaklama", "20");
        Assert.Equal(1231.56m, Op.DolulukHesap(app, Bas, Bit, tipB).Matrah);
    }
}
