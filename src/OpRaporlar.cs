/*
 * Builds three report pages: occupancy, channel performance and the monthly accommodation-tax
 * breakdown. Each page is returned as a vertical stack of cards. Each page reads its period from
 * the SayfaBaglami parameters. Its filter controls write the new values back into Parametreler and
 * call Yenile, so the next build uses them. Dates travel as yyyy-MM-dd strings, formatted with the
 * invariant culture and compared ordinally. Occupancy figures come from DolulukHesap. The channel
 * and tax pages query the rezervasyon and fatura tables directly, and the tax page can export its
 * invoice list through Disari.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;
using static OdaPano.Op;

namespace OdaPano;

/// <summary>Raporlar: doluluk, ADR, RevPAR, kanal performansı ve konaklama vergisi.</summary>
public static class OpRaporlar
{
    /// <summary>
    /// Fixed culture, so date and number text comes out the same whatever the machine's regional
    /// settings are.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Accepts only the exact yyyy-MM-dd form; anything else, such as "2026-6-1" or an empty
    /// string, gives null instead of throwing.
    /// </summary>
    private static DateTime? Tarih(string s) =>
        DateTime.TryParseExact(s, "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d) ? d : null;

    /// <summary>Dönem filtresi; (başlangıç, bitiş, denetimler). ISO tarihi çözemezse varsayılana, ters ise takas.</summary>
    private static (string Bas, string Bit, UIElement Filtre) TarihFiltresi(SayfaBaglami b, string varsayilanBas, string varsayilanBit)
    {
        // When Alan.TarihCoz yields null for a missing or unreadable parameter, the caller's
        // default is used instead.
        var bas = Alan.TarihCoz(Metin(b.Al("bas", ""))) ?? varsayilanBas;
        var bit = Alan.TarihCoz(Metin(b.Al("bit", ""))) ?? varsayilanBit;
        // Ordinal comparison orders fixed-width ISO dates chronologically, so a reversed range
        // such as bas "2026-06-30", bit "2026-06-01" is swapped rather than producing an empty
        // report.
        if (string.CompareOrdinal(bit, bas) < 0) (bas, bit) = (bit, bas);
        var basG = Ui.Tarih("Dönem başı", Tarih(bas));
        var bitG = Ui.Tarih("Dönem sonu", Tarih(bit));
        basG.Width = bitG.Width = 170;
        // The button stores the pickers' values as ISO text and rebuilds the page; a cleared
        // picker stores null through the ?. operator.
        var uygula = Ui.Buton("Göster", "ikincil", "filtre", () =>
        {
            b.Parametreler["bas"] = basG.Deger?.ToString("yyyy-MM-dd", Inv);
            b.Parametreler["bit"] = bitG.Deger?.ToString("yyyy-MM-dd", Inv);
            b.Yenile();
        });
        uygula.VerticalAlignment = VerticalAlignment.Bottom;
        var filtre = Ui.Kart(Ui.Yatay(10, basG, bitG, uygula));
        return (bas, bit, filtre);
    }

    /// <summary>"2026-06-24" → "2026-06-01" (aybaşı).</summary>
    private static string AyBasi(string tarih) => tarih[..7] + "-01";

    /// <summary>O ayın son gününü ISO olarak döndürür.</summary>
    private static string AySonu(string ayBasi)
    {
        // An unparseable input falls back to today, so the result is the end of the current month.
        // Example: "2024-02-01" gives DaysInMonth 29, so the result is "2024-02-29".
        var d = Tarih(ayBasi) ?? Saat.Bugun;
        return new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month)).ToString("yyyy-MM-dd", Inv);
    }

    /// <summary>
    /// Shifts a date back one year through Tr.TarihEkle; the ! asserts that the result is non-null.
    /// </summary>
    private static string YilOnce(string tarih) => Tr.TarihEkle(tarih, -1, "year")!;

    /// <summary>Doluluk raporu: dönem özeti + aylık kırılım + oda tipine göre doluluk/ADR/RevPAR.</summary>
    public static object Doluluk(Uygulama app, SayfaBaglami b)
    {
        var buAy = Tr.AyBasi(null);
        // The default period runs from the month start five months before buAy to Tr.AySonu(null).
        // Tarih(buAy).Value throws if buAy is not yyyy-MM-dd.
        var (bas, bit, filtre) = TarihFiltresi(b, Tr.AyBasi(Tr.SureEkle(Tarih(buAy).Value, -5, "month")), Tr.AySonu(null));

        var aylik = new List<object[]>();
        var grafik = new List<(string, double)>();
        var ay = AyBasi(bas);
        long toplamSatilan = 0, toplamMusait = 0;
        decimal toplamBrut = 0, toplamMatrah = 0;
        // Walks month starts from the month of bas up to bit, capped at 36 iterations. Example:
        // bas "2026-01-15" and bit "2026-03-10" visit 2026-01-01, 2026-02-01 and 2026-03-01;
        // "2026-04-01" is past bit, so the loop stops.
        for (int i = 0; string.CompareOrdinal(ay, bit) <= 0 && i++ < 36; ay = (Tarih(ay) ?? Saat.Bugun).AddMonths(1).ToString("yyyy-MM-01", Inv))
        {
            // Clips the first and last months to the period. In the example above, January becomes
            // 2026-01-15..2026-01-31 and March becomes 2026-03-01..2026-03-10.
            var ayBas = string.CompareOrdinal(bas, ay) >= 0 ? bas : ay;
            var aySon = AySonu(ay);
            var ayBit = string.CompareOrdinal(bit, aySon) <= 0 ? bit : aySon;
            var m = DolulukHesap(app, ayBas, ayBit);
            // Geçen yıl aynı açıklık
            var onceki = DolulukHesap(app, YilOnce(ayBas), YilOnce(ayBit));
            // Characters 5–6 of the month start give the month number that indexes AyAdlari; the
            // label adds the year from the first four characters.
            int ayNo = int.Parse(ay.Substring(5, 2), Inv);
            var ayEtiketi = AyAdlari[ayNo] + " " + ay[..4];
            aylik.Add(new object[]
            {
                ayEtiketi, m.Satilan.ToString(Inv), m.Musait.ToString(Inv),
                Ui.IkiSatir("%" + Tr.SayiKisa(m.Doluluk, 4), onceki.Satilan > 0 ? "geçen yıl %" + Tr.SayiKisa(onceki.Doluluk, 4) : null),
                Tr.ParaBicim(m.Brut), Tr.ParaBicim(m.Matrah), Tr.ParaBicim(m.Adr), Tr.ParaBicim(m.Revpar),
            });
            // The chart uses only the month name, so a range longer than a year repeats labels.
            grafik.Add((AyAdlari[ayNo], (double)m.Doluluk));
            toplamSatilan += m.Satilan;
            toplamMusait += m.Musait;
            toplamBrut += m.Brut;
            toplamMatrah += m.Matrah;
        }
        // Total occupancy is recomputed from summed nights, not averaged from monthly percentages.
        // Example: 30/100 and 60/100 give 90/200 = 45.0, not a mean of rates.
        var toplamDoluluk = toplamMusait > 0 ? Yuvarla((decimal)toplamSatilan / toplamMusait * 100, 1) : 0m;
        // The totals row derives ADR and RevPAR from summed matrah over summed sold and available
        // nights, and gives 0 when a divisor is zero.
        var aylikTablo = Ui.Tablo(new[]
        {
            new TabloSutunu("Ay", false, "Auto"), new TabloSutunu("Satılan oda-gece"), new TabloSutunu("Müsait oda-gece"),
            new TabloSutunu("Doluluk"), new TabloSutunu("Brüt gelir"), new TabloSutunu("Matrah"),
            new TabloSutunu("ADR"), new TabloSutunu("RevPAR"),
        }, aylik, toplamlar: new object[]
        {
            Ui.Kalin("Toplam"), toplamSatilan.ToString(Inv), toplamMusait.ToString(Inv), Ui.Kalin("%" + Tr.SayiKisa(toplamDoluluk, 4)),
            Tr.ParaBicim(toplamBrut), Tr.ParaBicim(toplamMatrah),
            Tr.ParaBicim(toplamSatilan > 0 ? toplamMatrah / toplamSatilan : 0m),
            Tr.ParaBicim(toplamMusait > 0 ? toplamMatrah / toplamMusait : 0m),
        });

        // Oda tipine göre
        var tipler = new List<object[]>();
        // Each room type is measured over the whole filtered period, with its Id passed to
        // DolulukHesap.
        foreach (var t in app.Listele("oda_tipi", new Kosul(), "ad ASC"))
        {
            var m = DolulukHesap(app, bas, bit, t.Id);
            tipler.Add(new object[] { t.Metin("ad"), m.Oda.ToString(Inv), m.Satilan.ToString(Inv), "%" + Tr.SayiKisa(m.Doluluk, 4), Tr.ParaBicim(m.Adr), Tr.ParaBicim(m.Revpar) });
        }
        var tipTablo = Ui.Tablo(new[]
        {
            new TabloSutunu("Oda tipi", false, "2*"), new TabloSutunu("Oda"), new TabloSutunu("Satılan oda-gece"),
            new TabloSutunu("Doluluk"), new TabloSutunu("ADR"), new TabloSutunu("RevPAR"),
        }, tipler, bosMetin: "Oda tipi tanımlanmamış.");

        var not = Ui.Ipucu("Satılan oda-gece: iptal ve no-show dışındaki rezervasyonların döneme düşen geceleri. Müsait oda-gece: oda × gün − elle kapatma/bakım/sahip kullanımı geceleri. Matrah: dahil fiyattan gece tarihindeki konaklama vergisi ve konaklama KDV'si ayrıştırılarak. ADR = matrah / satılan; RevPAR = matrah / müsait.");
        // Wrapping keeps the long explanatory note inside the page width.
        not.TextWrapping = TextWrapping.Wrap;
        return Ui.Dikey(16, filtre,
            Ui.Kart(Ui.CubukGrafik(grafik, "yuzde", 150), "Aylık doluluk (%)"),
            Ui.Kart(Ui.GenisTablo(aylikTablo, 860), "Aylık performans"),
            Ui.Kart(tipTablo, "Oda tipine göre"),
            not);
    }

    /// <summary>Kanal performansı.</summary>
    public static object Kanal(Uygulama app, SayfaBaglami b)
    {
        var yil = Saat.Simdi.Year.ToString(Inv);
        // The default period is the current calendar year.
        var (bas, bit, filtre) = TarihFiltresi(b, yil + "-01-01", yil + "-12-31");

        var satirlar = new List<object[]>();
        var grafik = new List<(string, double)>();
        long toplamAdet = 0, toplamGece = 0;
        decimal toplamBrut = 0, toplamKomisyon = 0, toplamNet = 0;
        foreach (var k in app.Listele("kanal", new Kosul(), "ad ASC"))
        {
            // Reservations are chosen by check-in date inside [bas, bit] inclusive. A stay that
            // starts before bas is excluded even if it runs into the period.
            var rezervasyonlar = app.Db.Satirlar(
                "SELECT `durum`, `gece`, `konaklama_tutari`, `indirim`, `komisyon_tutari`, `net_gelir`, `ekstra_toplam`, `olusturma`, `giris_tarihi` " +
                "FROM `rezervasyon` WHERE `kanal_id` = ? AND `giris_tarihi` >= ? AND `giris_tarihi` <= ?", k.Id, bas, bit);
            // Channels with no reservations in the period are left out of both the table and the
            // chart.
            if (rezervasyonlar.Count == 0) continue;
            // Revenue, nights and lead time count only statuses in Dolu. The cancellation share
            // counts "iptal" and "no_show" against all returned rows.
            var dolu = rezervasyonlar.Where(x => Dolu.Contains(x.Metin("durum"))).ToList();
            int iptalSayisi = rezervasyonlar.Count(x => x.Metin("durum") is "iptal" or "no_show");
            long gece = dolu.Sum(x => x.Tam("gece"));
            // Gross is room amount minus discount; net then subtracts commission.
            decimal brut = dolu.Sum(x => x.Ondalik("konaklama_tutari") - x.Ondalik("indirim"));
            decimal komisyon = dolu.Sum(x => x.Ondalik("komisyon_tutari"));
            decimal net = brut - komisyon;
            // Average booking lead time is the days from creation to check-in, with negatives
            // clamped to 0. Example: bookings made 10 and 4 days ahead average 7.
            decimal oncedenAlma = dolu.Count > 0 ? (decimal)dolu.Sum(x => Math.Max(0, GunFark(Gun(x["olusturma"]), x.Metin("giris_tarihi")))) / dolu.Count : 0;
            satirlar.Add(new object[]
            {
                k.Metin("ad"), dolu.Count.ToString(Inv), gece.ToString(Inv), Tr.ParaBicim(brut), Tr.ParaBicim(komisyon),
                Ui.Kalin(Tr.ParaBicim(net)), Tr.ParaBicim(gece > 0 ? net / gece : 0m),
                "%" + Tr.SayiKisa(rezervasyonlar.Count > 0 ? (decimal)iptalSayisi / rezervasyonlar.Count * 100 : 0m, 1),
                Tr.SayiKisa(Math.Round(oncedenAlma, 0, MidpointRounding.AwayFromZero), 0) + " gün",
            });
            // Chart values are net rounded to two places, and they are sorted descending when the
            // chart is built.
            grafik.Add((k.Metin("ad"), (double)Yuvarla(net, 2)));
            toplamAdet += dolu.Count;
            toplamGece += gece;
            toplamBrut += brut;
            toplamKomisyon += komisyon;
            toplamNet += net;
        }
        // With no channel rows, only the filter and an empty-state card are returned.
        if (satirlar.Count == 0)
            return Ui.Dikey(16, filtre, Ui.Kart(Ui.Bos("Bu dönemde rezervasyon yok.", "grafik")));
        var tablo = Ui.Tablo(new[]
        {
            new TabloSutunu("Kanal", false, "2*"), new TabloSutunu("Rez."), new TabloSutunu("Gece"),
            new TabloSutunu("Brüt (indirim sonrası)"), new TabloSutunu("Komisyon"), new TabloSutunu("Net gelir"),
            new TabloSutunu("Net ADR"), new TabloSutunu("İptal/no-show"), new TabloSutunu("Önceden alma"),
        }, satirlar, toplamlar: new object[]
        {
            Ui.Kalin("Toplam"), toplamAdet.ToString(Inv), toplamGece.ToString(Inv), Tr.ParaBicim(toplamBrut), Tr.ParaBicim(toplamKomisyon),
            Ui.Kalin(Tr.ParaBicim(toplamNet)), Tr.ParaBicim(toplamGece > 0 ? toplamNet / toplamGece : 0m), "", "",
        });
        var not = Ui.Ipucu("Giriş tarihi dönem içinde olan rezervasyonlar. Net gelir = konaklama − indirim − kanal komisyonu (ekstralar hariç, KDV ve KV dahil). Direkt satışın (telefon, WhatsApp, web) net ADR'si OTA'larla karşılaştırılabilir.");
        not.TextWrapping = TextWrapping.Wrap;
        return Ui.Dikey(16, filtre,
            Ui.Kart(Ui.CubukGrafik(grafik.OrderByDescending(g => g.Item2), "para", 150), "Kanal başına net konaklama geliri"),
            Ui.Kart(Ui.GenisTablo(tablo, 980), "Kanal performansı"),
            not);
    }

    /// <summary>Konaklama vergisi döküm raporu (beyan için ay tablosu).</summary>
    public static object KonaklamaVergisi(Uygulama app, SayfaBaglami b)
    {
        var ay = Metin(b.Al("ay", ""));
        // Any value not shaped like yyyy-MM falls back to the current month.
        if (!Regex.IsMatch(ay, @"^\d{4}-\d{2}$")) ay = Saat.Simdi.ToString("yyyy-MM", Inv);
        var ayBas = ay + "-01";
        var aySon = AySonu(ayBas);

        // Loads the month's non-cancelled invoices by date and then id. This same list feeds the
        // table, the totals and the export.
        var faturalar = app.Listele("fatura", new Kosul
        {
            ["tarih >="] = ayBas, ["tarih <="] = aySon, ["durum !="] = "iptal",
        }, "tarih ASC, id ASC");

        var aylar = new List<SecimOgesi>();
        // The selector offers the current month and the 23 before it, newest first. Example: from
        // March 2026, i = 3 gives "2025-12".
        for (int i = 0; i < 24; i++)
        {
            var d = new DateTime(Saat.Bugun.Year, Saat.Bugun.Month, 1).AddMonths(-i);
            aylar.Add(new SecimOgesi(d.ToString("yyyy-MM", Inv), AyAdlari[d.Month] + " " + d.Year.ToString(Inv)));
        }
        // A requested month outside that list is appended so the selector can still show it as
        // selected. A month number outside 1..12 is labelled with AyAdlari[1].
        if (aylar.All(a => a.Deger != ay))
            aylar.Add(new SecimOgesi(ay, AyAdlari[int.TryParse(ay[5..], Inv, out var n) && n is >= 1 and <= 12 ? n : 1] + " " + ay[..4]));
        var secim = Ui.Secim("Ay", aylar, ay);
        secim.Width = 220;
        secim.Degisti += (_, _) =>
        {
            // An empty selection is ignored, so no null is written back as the month.
            if (string.IsNullOrEmpty(secim.SeciliDeger)) return;
            b.Parametreler["ay"] = secim.SeciliDeger;
            b.Yenile();
        };
        // The export closes over the already loaded invoice list, so the file holds the same rows
        // as the screen.
        var indir = Ui.Buton("Excel / CSV", "hayalet", "indir", () => Disari(app, ay, faturalar));
        indir.VerticalAlignment = VerticalAlignment.Bottom;
        var filtre = Ui.Kart(Ui.Yatay(10, secim, indir));

        var satirlar = new List<object[]>();
        decimal toplamMatrah = 0, toplamKv = 0, toplamKdv = 0, toplamGenel = 0;
        var oranKirilimi = new Dictionary<string, decimal[]>(); // anahtar: KV ve KDV oranı → matrah, kv, kdv
        foreach (var f in faturalar)
        {
            // The link's click handler opens this invoice through the copied id.
            long fid = f.Id;
            satirlar.Add(new object[]
            {
                Ui.Baglanti(f.Metin("fatura_no"), () => Gezgin.Ac("fatura", fid)),
                Tr.TarihBicim(f["tarih"]), f.Metin("unvan"), Ui.SecimRozeti(app, "fatura", "durum", f["durum"]),
                Tr.ParaBicim(f.Ondalik("matrah_toplam")), Tr.ParaBicim(f.Ondalik("kv_toplam")),
                Tr.ParaBicim(f.Ondalik("kdv_toplam")), Ui.Kalin(Tr.ParaBicim(f.Ondalik("genel_toplam"))),
            });
            // The summary totals come from the invoice header fields, while the rate breakdown
            // below sums line-item fields.
            toplamMatrah += f.Ondalik("matrah_toplam");
            toplamKv += f.Ondalik("kv_toplam");
            toplamKdv += f.Ondalik("kdv_toplam");
            toplamGenel += f.Ondalik("genel_toplam");
            foreach (var kl in app.Kalemler("fatura", f.Id))
            {
                // Items whose formatted KV and KDV rates match share one key. Their matrah, KV and
                // KDV amounts accumulate in slots 0, 1 and 2.
                var anahtar = "KV %" + Tr.SayiKisa(kl["kv_orani"], 4) + " · KDV %" + Tr.SayiKisa(kl["kdv_orani"], 4);
                if (!oranKirilimi.TryGetValue(anahtar, out var d)) oranKirilimi[anahtar] = d = new decimal[3];
                d[0] += kl.Ondalik("matrah");
                d[1] += kl.Ondalik("kv_tutari");
                d[2] += kl.Ondalik("kdv_tutari");
            }
        }

        // Bu ayda çıkışı yapılmış fakat faturası olmayan konaklamalar: belge kesilmeyen geliri gösterir
        long eksik = app.Db.DegerTam(
            "SELECT COUNT(*) FROM `rezervasyon` r WHERE r.`durum` = 'cikis_yapti' AND r.`cikis_tarihi` >= ? AND r.`cikis_tarihi` <= ? " +
            "AND NOT EXISTS (SELECT 1 FROM `fatura` f WHERE f.`rezervasyon_id` = r.`id` AND f.`durum` <> 'iptal')", ayBas, aySon);
        var icerik = Ui.Dikey(16, filtre);
        // The warning appears only when the count query finds checked-out stays in this month with
        // no non-cancelled invoice.
        if (eksik > 0)
            icerik.Children.Add(Ui.Uyari($"Bu ay çıkışı yapılmış {eksik} rezervasyonun faturası yok. Beyandan önce Gün sonu ekranından fatura taslağı oluşturun.", "uyari"));

        icerik.Children.Add(Ui.DengeliIzgara(new[]
        {
            Ui.Istatistik("Matrah", Tr.ParaBicim(toplamMatrah), "hesap", "mavi"),
            Ui.Istatistik("Konaklama vergisi", Tr.ParaBicim(toplamKv), "kalkan", "mor", "Beyan: izleyen ayın 26'sı"),
            Ui.Istatistik("KDV", Tr.ParaBicim(toplamKdv), "yuzde", "turuncu"),
            Ui.Istatistik("Genel toplam", Tr.ParaBicim(toplamGenel), "para", "yesil", faturalar.Count + " fatura"),
        }));
        // Breakdown rows follow the dictionary's enumeration order, not any sort.
        var oranSatirlari = oranKirilimi.Select(kv => new object[]
            { kv.Key, Tr.ParaBicim(kv.Value[0]), Tr.ParaBicim(kv.Value[1]), Tr.ParaBicim(kv.Value[2]) }).ToList();
        icerik.Children.Add(Ui.Kart(Ui.Tablo(new[]
        {
            new TabloSutunu("Oranlar", false, "2*"), new TabloSutunu("Matrah"), new TabloSutunu("KV"), new TabloSutunu("KDV"),
        }, oranSatirlari, bosMetin: "Bu ay fatura yok."), "Oranlara göre dağılım"));

        var tablo = Ui.Tablo(new[]
        {
            new TabloSutunu("Fatura", false, "Auto"), new TabloSutunu("Tarih", false, "Auto"), new TabloSutunu("Alıcı", false, "2*"), new TabloSutunu("Durum", false, "Auto"),
            new TabloSutunu("Matrah"), new TabloSutunu("KV"), new TabloSutunu("KDV"), new TabloSutunu("Toplam"),
        }, satirlar, toplamlar: new object[]
        {
            Ui.Kalin("Toplam"), "", "", "", Tr.ParaBicim(toplamMatrah), Tr.ParaBicim(toplamKv), Tr.ParaBicim(toplamKdv), Ui.Kalin(Tr.ParaBicim(toplamGenel)),
        }, bosMetin: "Bu ay fatura yok.");
        // GenisTablo is given 900 for the eight-column invoice table.
        icerik.Children.Add(Ui.Kart(Ui.GenisTablo(tablo, 900), "Faturalar"));

        var not = Ui.Ipucu("Konaklama vergisi matrahı KDV hariç bedeldir; tesiste verilen yeme-içme ve aktivite hizmetleri de vergiye tabidir. Oran tarih tablosundan alınır (01.05.2026–31.12.2026 %1). Rakamları mali müşavirinizle doğrulayın.");
        not.TextWrapping = TextWrapping.Wrap;
        icerik.Children.Add(not);
        return icerik;
    }

    private static void Disari(Uygulama app, string ay, List<Kayit> faturalar)
    {
        var basliklar = new[] { "Fatura no", "Tarih", "Belge türü", "Alıcı", "TCKN/VKN/Pasaport", "Durum", "ETTN", "Matrah", "Konaklama vergisi", "KDV", "Genel toplam" };
        // Money columns are rounded to two places. The identity column takes tckn_vkn, then
        // pasaport_no, then a fixed literal when both are null.
        var satirlar = faturalar.Select(f => (IReadOnlyList<object>)new object[]
        {
            f.Metin("fatura_no"), Tr.TarihBicim(f["tarih"]), app.Goster("fatura", "belge_turu", f["belge_turu"]), f.Metin("unvan"),
            f.MetinVeyaNull("tckn_vkn") ?? f.MetinVeyaNull("pasaport_no") ?? "11111111111", app.Goster("fatura", "durum", f["durum"]), f.Metin("ettn"),
            Yuvarla(f.Ondalik("matrah_toplam"), 2), Yuvarla(f.Ondalik("kv_toplam"), 2), Yuvarla(f.Ondalik("kdv_toplam"), 2), Yuvarla(f.Ondalik("genel_toplam"), 2),
        }).ToList();
        var yol = DisaAktar.Tablo(app, "konaklama-vergisi-" + ay, "Konaklama vergisi", basliklar, satirlar);
        // The audit record is added only when DisaAktar.Tablo returns a path.
        if (yol is not null) app.KayitEkle("disari", "fatura", null, $"Konaklama vergisi dökümü dışa aktarıldı ({ay})");
    }
}
