/*
 * Tests iCal import and export. Each test instance starts an HttpListener on a free loopback port
 * that answers every request with whatever string is in _ics at that moment. A test changes the
 * feed by assigning _ics before calling Op.IcalSenkron. Baglanti stores an active ical_baglanti
 * pointing a room at that server, and Bloklar reads the takvim_blok rows it produced. Dispose
 * closes the listener, which ends the serving loop, and then disposes the app.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using CY.Veri;
using OdaPano;
using Xunit;

namespace OdaPano.Tests;

/// <summary>Kanal senkronu: iCal içe aktarımı (127.0.0.1'de testin kendi sunucusundan) ve odanın dışa verilen takvimi.</summary>
public sealed class KanalSenkron : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance per test, so every test gets its own database and its own
    /// server.
    /// </summary>
    private readonly Uygulama _app = Ortak.YeniUygulama();
    private readonly HttpListener _sunucu = new();
    private readonly string _adres = $"http://127.0.0.1:{BosPort()}/";
    /// <summary>
    /// volatile because the test thread writes it while the listener task reads it.
    /// </summary>
    private volatile string _ics = "";

    public KanalSenkron()
    {
        _sunucu.Prefixes.Add(_adres);
        _sunucu.Start();
        // A background loop that handles one request at a time and ignores the path, so every URL
        // under _adres gets the same body.
        _ = Task.Run(async () =>
        {
            try
            {
                while (_sunucu.IsListening)
                {
                    var c = await _sunucu.GetContextAsync();
                    // The body is encoded per request, so a change to _ics shows on the very next
                    // fetch.
                    byte[] govde = Encoding.UTF8.GetBytes(_ics);
                    await c.Response.OutputStream.WriteAsync(govde);
                    c.Response.Close();
                }
            }
            catch (Exception) { } // sunucu kapandı
        });
    }

    public void Dispose()
    {
        _sunucu.Close();
        _app.Dispose();
    }

    /// <summary>
    /// Binding to port 0 makes the OS pick a free port, and the listener is stopped at once. The
    /// port is therefore only known to be free at the moment of the check, and a later test relies
    /// on nothing listening on a fresh one.
    /// </summary>
    private static int BosPort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Builds a VCALENDAR with CRLF line ends and one all-day VEVENT per tuple. Dates are given as
    /// yyyyMMdd, and every event has the summary CLOSED.
    /// </summary>
    private static string Takvim(params (string Uid, string Bas, string Bit)[] olaylar) =>
        "BEGIN:VCALENDAR\r\n" + string.Concat(olaylar.Select(o =>
            $"BEGIN:VEVENT\r\nUID:{o.Uid}\r\nDTSTART;VALUE=DATE:{o.Bas}\r\nDTEND;VALUE=DATE:{o.Bit}\r\nSUMMARY:CLOSED\r\nEND:VEVENT\r\n")) + "END:VCALENDAR\r\n";

    private Kayit Baglanti(long odaId, string url) => _app.Bul("ical_baglanti", _app.Kaydet("ical_baglanti",
        new Kayit { ["oda_id"] = odaId, ["kanal_id"] = Ortak.Kanal(_app, "Airbnb"), ["ice_aktarim_url"] = url, ["aktif"] = 1 }));

    /// <summary>
    /// Reads the rows straight through SQL. Ordering by dis_uid makes the list order fixed for the
    /// assertions.
    /// </summary>
    private List<Kayit> Bloklar(long bagId) => _app.Db.Satirlar("SELECT * FROM `takvim_blok` WHERE `ical_baglanti_id` = ? ORDER BY `dis_uid`", bagId).ToList();

    [Fact]
    public void SenkronEklerTasirVeKalkaniSiler()
    {
        var bag = Baglanti(Ortak.Oda(_app, "S1"), _adres + "oda.ics");
        _ics = Takvim(("a", "20300510", "20300512"), ("b", "20300601", "20300603"));
        var ist = Op.IcalSenkron(_app, bag);
        // The first sync adds both events as blocks.
        Assert.Equal((2, 0, 0), (ist.Eklenen, ist.Guncellenen, ist.Silinen));
        var kayit = _app.Bul("ical_baglanti", bag.Id);
        // A successful sync records son_durum basarili and the number of events fetched.
        Assert.Equal("basarili", kayit.Metin("son_durum"));
        Assert.Equal(2, kayit.Tam("cekilen_etkinlik"));

        // "a" taşındı, "b" akıştan kalktı
        _ics = Takvim(("a", "20300520", "20300523"));
        ist = Op.IcalSenkron(_app, bag);
        // The same UID with new dates counts as an update, and a UID missing from the feed is
        // deleted.
        Assert.Equal((0, 1, 1), (ist.Eklenen, ist.Guncellenen, ist.Silinen));
        var blok = Assert.Single(Bloklar(bag.Id));
        // Feed dates like 20300520 are stored as 2030-05-20.
        Assert.Equal(("a", "2030-05-20", "2030-05-23"), (blok.Metin("dis_uid"), blok.Metin("baslangic"), blok.Metin("bitis")));
        Assert.Equal(1, _app.Bul("ical_baglanti", bag.Id).Tam("cekilen_etkinlik"));

        // değişmeyen akış hiçbir şeyi güncellemez
        ist = Op.IcalSenkron(_app, bag);
        // A third sync with an unchanged feed reports no changes.
        Assert.Equal((0, 0, 0), (ist.Eklenen, ist.Guncellenen, ist.Silinen));
    }

    [Fact]
    public void BasarisizSenkronBaglantiyaYazilirBloklarKalir()
    {
        var bag = Baglanti(Ortak.Oda(_app, "S2"), _adres + "oda.ics");
        _ics = Takvim(("a", "20300510", "20300512"));
        Op.IcalSenkron(_app, bag);

        // takvim yerine bir HTML sayfası dönerse
        _ics = "<html>Giriş yapın</html>";
        var e = Assert.Throws<Hata>(() => Op.IcalSenkron(_app, bag));
        // A body without a calendar is rejected with a message naming VCALENDAR.
        Assert.Contains("VCALENDAR", e.Message);
        // The failed sync leaves the earlier block in place.
        Assert.Single(Bloklar(bag.Id));

        // hiçbir şeyin dinlemediği yerel port
        _app.Kaydet("ical_baglanti", new Kayit { ["ice_aktarim_url"] = $"http://127.0.0.1:{BosPort()}/yok.ics" }, bag.Id);
        bag = _app.Bul("ical_baglanti", bag.Id);
        e = Assert.Throws<Hata>(() => Op.IcalSenkron(_app, bag));
        Assert.Contains("ulaşılamadı", e.Message);
        var kayit = _app.Bul("ical_baglanti", bag.Id);
        // The failure is written back to the connection as son_durum hata with the error text, and
        // the existing block is kept.
        Assert.Equal("hata", kayit.Metin("son_durum"));
        Assert.Contains("ulaşılamadı", kayit.Metin("hata_mesaji"));
        Assert.Single(Bloklar(bag.Id));
    }

    [Fact]
    public void KatlanmisSatirVeBitissizEtkinlikOkunur()
    {
        // RFC 5545: boşlukla başlayan satır öncekinin devamıdır; DTEND yoksa etkinlik bir gecedir
        var o = Assert.Single(Op.IcalAyristir("BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nUID:uzun-\r\n kimlik\r\nDTSTART;VALUE=DATE:20300510\r\nSUMMARY:Airbnb (Not\r\n  available)\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n"));
        // Continuation lines drop exactly one leading space: "uzun-" + "kimlik", and "Airbnb (Not"
        // + " available)". With no DTEND the end is start + 1 day, 2030-05-11.
        Assert.Equal(("uzun-kimlik", "2030-05-10", "2030-05-11", "Airbnb (Not available)"), (o.Uid, o.Baslangic, o.Bitis, o.Ozet));
    }

    [Fact]
    public void DisaVerilenTakvimKendiDolulugunuVeKapatmalariTasir()
    {
        long odaId = Ortak.Oda(_app, "S3");
        long misafir = _app.Kaydet("misafir", new Kayit { ["ad"] = "Deneme", ["soyad"] = "Misafir", ["kimlik_turu"] = "tc_kimlik", ["tckn"] = "10000000146" }, null, null, KaydetSecenek.SessizSecenek);
        // Local helper that books a 2-adult stay in this room on the given dates.
        long Rz(string g, string c) => _app.Kaydet("rezervasyon", new Kayit { ["misafir_id"] = misafir, ["kanal_id"] = Ortak.Kanal(_app), ["durum"] = "onayli" }, null,
            new[] { new Kayit { ["oda_id"] = odaId, ["giris"] = g, ["cikis"] = c, ["yetiskin"] = 2 } });
        string dolu = _app.Bul("rezervasyon", Rz("2030-07-01", "2030-07-03")).Metin("rez_no");
        long iptalId = Rz("2030-08-01", "2030-08-03");
        _app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, iptalId);
        // Adds one block for each source: bakim, manuel_kapatma and ical.
        foreach (var (bas, bit, kaynak) in new[] { ("2030-09-01", "2030-09-03", "bakim"), ("2030-09-10", "2030-09-12", "manuel_kapatma"), ("2030-10-01", "2030-10-03", "ical") })
            _app.Kaydet("takvim_blok", new Kayit { ["oda_id"] = odaId, ["baslangic"] = bas, ["bitis"] = bit, ["kaynak"] = kaynak });

        string ics = Op.IcalUret(_app, odaId);
        var olaylar = Op.IcalAyristir(ics);
        // Three events: the confirmed stay, plus the bakim and manuel_kapatma blocks. The
        // ical-sourced block and the cancelled reservation are left out.
        Assert.Equal(3, olaylar.Count);
        // A booked stay is exported as "Dolu" with UID rez_no-roomId@odapano and the stay's own
        // dates.
        Assert.Equal(($"{dolu}-{odaId}@odapano", "2030-07-01", "2030-07-03", "Dolu"), (olaylar[0].Uid, olaylar[0].Baslangic, olaylar[0].Bitis, olaylar[0].Ozet));
        Assert.Equal(new[] { "2030-09-01", "2030-09-10" }, olaylar.Skip(1).Select(o => o.Baslangic));
        // Closures are exported as "Kapalı".
        Assert.All(olaylar.Skip(1), o => Assert.Equal("Kapalı", o.Ozet));
        Assert.DoesNotContain(_app.Bul("rezervasyon", iptalId).Metin("rez_no"), ics);
    }
}
