/*
 * Builds the end-of-day screen and its printable summary from database queries run on each render.
 * Every section follows the same pattern: rows are fetched and mapped once, and each row both
 * becomes an interactive table row and adds a plain-text row to a parallel list. Those lists are
 * collected as Bolum records in on-screen order, and the print action later writes them to the
 * PDF. Row buttons route through the local Islem function, which re-checks the permission flags
 * read at the top, runs the action, reports the outcome and re-renders the page through b.Yenile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace OdaPano;

/// <summary>
/// Gün sonu — gelmeyen misafirler, süresi dolan opsiyonlar, çıkışı yapılmamış konaklamalar, bekleyen KBS
/// bildirimleri, faturası kesilmemiş çıkışlar, açık bakiyeler ve günün tahsilatı tek ekranda; özet PDF olarak
/// yazdırılabilir.
/// </summary>
public static class GunSonuSayfasi
{
    /// <summary>
    /// Used so counts and the date parse do not depend on the current thread culture.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    // Ödeme yöntemi kimliklerinin görünen adları.
    private static readonly Dictionary<string, string> Yontemler = new()
    {
        ["nakit"] = "Nakit", ["kredi_karti"] = "Kredi kartı", ["havale_eft"] = "Havale / EFT",
        ["odeme_linki"] = "Ödeme linki", ["kanal_tahsil_etti"] = "Kanal tahsil etti"
    };

    /// <summary>
    /// Bölüm başlığı + satırlar; özet belgesine tablo olarak yazılır. Sag, sağa hizalanacak sütunların sırasıdır.
    /// </summary>
    private sealed record Bolum(string Baslik, string[] Basliklar, List<string[]> Satirlar, int[] Sag);

    public static object? Ciz(Uygulama app, SayfaBaglami b)
    {
        // Permissions are read once per render, and the Islem closures check these same flags
        // again, so a button that is not drawn also cannot act.
        bool rezYaz = app.Kimlik.Izin("rezervasyon", "yaz"), faturaYaz = app.Kimlik.Izin("fatura", "yaz"),
             gorevYaz = app.Kimlik.Izin("oda_gorev", "yaz");
        string bugun = Tr.Bugun(), simdi = Tr.Simdi();
        // A missing or unparsable "tarih" parameter resolves to null and falls back to today; the
        // payment section is the only part that uses this date.
        string tarih = Alan.TarihCoz(Op.Metin(b.Al("tarih", ""))) ?? bugun;
        var pdf = new List<Bolum>();

        var govde = Ui.Dikey(16);

        // Rezervasyondan gelindiyse fatura taslağı kartı: vergi ayrımı ve varsa mevcut fatura.
        if (Op.Metin(b.Al("v", "")) == "rezervasyon" && b.Id is { } fRid && app.Bul("rezervasyon", fRid) is { } fr)
        {
            // Only a non-cancelled invoice counts as existing, so a cancelled invoice still allows
            // a new draft to be created.
            var mevcut = app.Db.Satir("SELECT `id`, `fatura_no` FROM `fatura` WHERE `rezervasyon_id` = ? AND `durum` <> 'iptal'", fr.Id);
            // Both rates come from settings; KDV falls back to 10 when "kdv_konaklama" is not set.
            decimal kvO = Op.KvOrani(app, bugun), kdvO = Op.AyarSayi(app, "kdv_konaklama", 10m);
            bool iptalDurumu = fr.Metin("durum") is "iptal" or "no_show";
            // A cancelled or no-show booking gets a zero base here. Otherwise the base is
            // accommodation minus discount, for example 5000 − 500 = 4500 ₺, which VergiAyristir
            // then splits into base, KV and KDV.
            decimal matrah = iptalDurumu ? 0m : fr.Ondalik("konaklama_tutari") - fr.Ondalik("indirim");
            VergiAyrimi vergi = Op.VergiAyristir(matrah, kvO, kdvO, true);
            var ic = Ui.Dikey(12,
                Ui.TanimListesi(new (string, object)[]
                {
                    ("Rezervasyon", Ui.Yatay(6, Baglanti(fr), Ui.Yazi("· " + app.GorunumAdi("misafir", fr.Tam("misafir_id"))))),
                    ("Konaklama (dahil)", Tr.ParaBicim(matrah, "₺") + " → matrah " + Tr.ParaBicim(vergi.Matrah, "₺") + ", KV %" + Tr.SayiKisa(kvO, 4) + " " + Tr.ParaBicim(vergi.Kv, "₺") + ", KDV %" + Tr.SayiKisa(kdvO, 4) + " " + Tr.ParaBicim(vergi.Kdv, "₺")),
                    ("Ekstralar", Ui.IkiSatir(Tr.ParaBicim(fr.Ondalik("ekstra_toplam"), "₺"), "türüne göre KDV; transfer ve hasar KV dışı")),
                    ("Genel toplam", Ui.Kalin(Tr.ParaBicim(fr.Ondalik("genel_toplam"), "₺")))
                }));
            // An existing invoice takes precedence: the card links to it, and no create button is
            // offered.
            if (mevcut is not null)
            {
                long fid = mevcut.Id;
                ic.Children.Add(Ui.Yatay(8,
                    Ui.Uyari("Bu rezervasyonun faturası var: "),
                    Ui.Buton(mevcut.Metin("fatura_no"), "ikincil", "fis", () => Gezgin.Ac("fatura", fid))));
            }
            else if (faturaYaz)
            {
                var faturaButonu = IslemButonu("fatura", fr.Id, "Fatura taslağı oluştur", "ana", "fis");
                if (faturaButonu is FrameworkElement faturaOge)
                    faturaOge.HorizontalAlignment = HorizontalAlignment.Left;
                ic.Children.Add(faturaButonu);
            }
            govde.Children.Add(Ui.Kart(ic, "Fatura taslağı — " + fr.Metin("rez_no")));
        }

        // Gelmeyen misafirler (no-show adayı): giriş günü geçmiş, hâlâ opsiyon/onaylı durumdaki
        // rezervasyonlar — kendiliğinden iptale çevrilmez; operatör işaretler.
        var gelmeyenPdf = new List<string[]>();
        // No-show candidates have a check-in date strictly before today and a status still in
        // opsiyon or onayli, listed oldest first.
        var gelmeyen = app.Listele("rezervasyon", new Kosul { ["giris_tarihi <"] = bugun, ["durum"] = new[] { "opsiyon", "onayli" } },
            "giris_tarihi ASC").Select(r =>
        {
            // The penalty is only a preview for display; nothing is saved until the No-show button
            // is pressed.
            decimal iptalCezasi = Op.IptalCezasi(app, r, "no_show");
            // The PDF row is filled inside Select, and ToList forces evaluation immediately, so
            // gelmeyenPdf is complete and in the same order before the section is added to pdf.
            gelmeyenPdf.Add(new[] { r.Metin("rez_no"), app.GorunumAdi("misafir", r.Tam("misafir_id")), OdaMetni(r.Id), Tr.TarihBicim(r["giris_tarihi"]), Tr.ParaBicim(r.Ondalik("odenen"), "₺"), Tr.ParaBicim(iptalCezasi, "₺") });
            return new object?[] { Baglanti(r), app.GorunumAdi("misafir", r.Tam("misafir_id")), OdaMetni(r.Id),
            Tr.TarihBicim(r["giris_tarihi"]), Tr.ParaBicim(r.Ondalik("odenen"), "₺"),
            Tr.ParaBicim(iptalCezasi, "₺"), rezYaz ? IslemButonu("noshow", r.Id, "No-show", "tehlike", "kapat") : null };
        }).ToList();
        govde.Children.Add(Ui.Kart(Ui.Tablo(
            new[]
            {
            new TabloSutunu("Rez."), new TabloSutunu("Misafir", false, "2*"), new TabloSutunu("Oda", false, "2*"),
            new TabloSutunu("Giriş"), new TabloSutunu("Ödenen", true), new TabloSutunu("Önerilen bedel", true), new TabloSutunu("")
            },
            gelmeyen, null, null, "Gelmeyen misafir yok.", true, null, true), "Gelmeyen misafirler (no-show adayı)"));
        // Sag indices refer to PDF columns: 4 and 5 are "Ödenen" and "Önerilen bedel", which are
        // right-aligned.
        pdf.Add(new Bolum("Gelmeyen misafirler (no-show adayı)",
        new[] { "Rez.", "Misafir", "Oda", "Giriş", "Ödenen", "Önerilen bedel" }, gelmeyenPdf, new[] { 4, 5 }));

        // Süresi dolan opsiyonlar: kapora gelmemiş, opsiyon bitişi geçmiş rezervasyonlar; iptal edilince oda
        // satışa açılır.
        var opsiyonPdf = new List<string[]>();
        // opsiyon_bitis is compared against the current date-time (simdi), not today's date, so an
        // option that expires later today is not yet listed.
        var suresiDolan = app.Listele("rezervasyon", new Kosul { ["durum"] = "opsiyon", ["opsiyon_bitis <"] = simdi, ["kapora_alindi"] = 0 },
            "opsiyon_bitis ASC").Select(r =>
        {
            opsiyonPdf.Add(new[] { r.Metin("rez_no"), app.GorunumAdi("misafir", r.Tam("misafir_id")), OdaMetni(r.Id),
            Tr.TarihBicim(r["giris_tarihi"]), Tr.TarihSaatBicim(r["opsiyon_bitis"]) });
            return new object?[] { Baglanti(r), app.GorunumAdi("misafir", r.Tam("misafir_id")), OdaMetni(r.Id),
            Tr.TarihBicim(r["giris_tarihi"]), Tr.TarihSaatBicim(r["opsiyon_bitis"]), rezYaz ? IslemButonu("iptal", r.Id, "İptal et, odayı aç", "ikincil", "kapat") : null };
        }).ToList();
        govde.Children.Add(Ui.Kart(Ui.Tablo(
            new[]
            {
        new TabloSutunu("Rez."), new TabloSutunu("Misafir", false, "2*"), new TabloSutunu("Oda", false, "2*"),
        new TabloSutunu("Giriş"), new TabloSutunu("Opsiyon bitişi"), new TabloSutunu("")
            },
            suresiDolan, null, null, "Süresi dolan opsiyon yok.", true, null, true), "Süresi dolan opsiyonlar (kapora gelmedi)"));
        pdf.Add(new Bolum("Süresi dolan opsiyonlar (kapora gelmedi)",
        new[] { "Rez.", "Misafir", "Oda", "Giriş", "Opsiyon bitişi" }, opsiyonPdf, []));

        // Çıkışı yapılmamış konaklamalar + giden KBS kuyruğu özeti + faturası kesilmemiş çıkışlar.
        var cikmayan = app.Listele("rezervasyon", new Kosul { ["durum"] = "giris_yapti", ["cikis_tarihi <="] = bugun }, "cikis_tarihi ASC");
        var kuyruk = Op.KbsKuyruk(app);
        // The setting is in minutes with a default of 60. With queue delays of 45, 75 and 120,
        // geciken is 2 and the KBS card turns red; a non-empty queue with no late entries shows
        // yellow.
        int limit = (int)Op.AyarSayi(app, "kbs_uyari_dk", 60);
        int geciken = kuyruk.Count(k => k.Tam("gecikme") > limit);
        // Selects departures, plus cancellations or no-shows with a positive penalty, whose
        // departure falls within the last 60 days and that have no non-cancelled invoice; newest
        // first.
        var faturasiz = app.Db.Satirlar(
            "SELECT r.* FROM `rezervasyon` r WHERE (r.`durum` = 'cikis_yapti' OR (r.`durum` IN ('iptal','no_show') AND r.`iptal_cezasi` > 0))"
            + " AND r.`cikis_tarihi` >= ? AND NOT EXISTS (SELECT 1 FROM `fatura` f WHERE f.`rezervasyon_id` = r.`id` AND f.`durum` <> 'iptal') ORDER BY r.`cikis_tarihi` DESC",
            Op.GunEkle(bugun, -60));
        govde.Children.Add(Ui.Izgara(new[]
        {
        Ui.Istatistik("Çıkışı yapılmamış", cikmayan.Count.ToString(Inv), "cikis", cikmayan.Count > 0 ? "turuncu" : "yesil",
        "çıkış günü gelmiş", () => Gezgin.Sayfa("on-buro", new { sekme = "cikis" })),
        Ui.Istatistik("Bekleyen KBS bildirimi", kuyruk.Count.ToString(Inv), "kalkan", geciken > 0 ? "kirmizi" : (kuyruk.Count > 0 ? "sari" : "yesil"),
        geciken > 0 ? geciken + " tanesi " + limit + " dk'yı geçti" : null, () => Gezgin.Sayfa("on-buro", new { sekme = "kbs" })),
        Ui.Istatistik("Faturası kesilmemiş", faturasiz.Count.ToString(Inv), "fis", faturasiz.Count > 0 ? "mor" : "yesil", "son 60 gün")
        }, 3));

        var faturasizPdf = new List<string[]>();
        var faturasizSatirlari = faturasiz.Select(r =>
        {
            faturasizPdf.Add(new[] { r.Metin("rez_no"), app.GorunumAdi("misafir", r.Tam("misafir_id")), Tr.TarihBicim(r["cikis_tarihi"]), app.Goster("rezervasyon", "durum", r["durum"]), Tr.ParaBicim(r.Ondalik("genel_toplam"), "₺") });
            return new object?[] { Baglanti(r), app.GorunumAdi("misafir", r.Tam("misafir_id")), Tr.TarihBicim(r["cikis_tarihi"]),
            Ui.SecimRozeti(app, "rezervasyon", "durum", r["durum"]), Tr.ParaBicim(r.Ondalik("genel_toplam"), "₺"), faturaYaz ? IslemButonu("fatura", r.Id, "Fatura taslağı", "ikincil", "fis") : null };
        }).ToList();
        govde.Children.Add(Ui.Kart(Ui.Tablo(
            new[]
            {
            new TabloSutunu("Rez."), new TabloSutunu("Misafir", false, "2*"), new TabloSutunu("Çıkış"),
            new TabloSutunu("Durum"), new TabloSutunu("Tutar", true), new TabloSutunu("")
        },
            faturasizSatirlari, null, null, "Faturası kesilmemiş çıkış yok.", true, null, true), "Faturası kesilmemiş çıkışlar"));
        pdf.Add(new Bolum("Faturası kesilmemiş çıkışlar",
        new[] { "Rez.", "Misafir", "Çıkış", "Durum", "Tutar" }, faturasizPdf, [4]));

        // Açık bakiye ve iade bekleyen rezervasyonlar: tahsilat veya iade kaydı buradan açılır.
        bool tahsilatYaz = app.Kimlik.Izin("tahsilat", "yaz");
        var bakiyePdf = new List<string[]>();
        // Balances within ±0.009 count as settled, so 0.005 is skipped and 0.01 is listed.
        var bakiyeSatirlari = app.Db.Satirlar(
            "SELECT * FROM `rezervasyon` WHERE `durum` IN ('cikis_yapti','iptal','no_show') AND (`bakiye` > 0.009 OR `bakiye` < -0.009) ORDER BY `cikis_tarihi` DESC")
            .Select(r =>
        {
            decimal bakiye = r.Ondalik("bakiye");
            long rid = r.Id;
            UIElement bakiyeHucre;
            // A positive balance means the guest still owes and is shown in the danger colour. A
            // negative one is a refund due and is shown as its absolute value, so −150 appears as
            // "İade: 150 ₺".
            if (bakiye > 0)
            {
                var kalin = Ui.Kalin(Tr.ParaBicim(bakiye, "₺"));
                kalin.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
                bakiyeHucre = kalin;
            }
            else
                bakiyeHucre = Ui.Rozet("İade: " + Tr.ParaBicim(-bakiye, "₺"), "turuncu", true);
            bakiyePdf.Add(new[] { r.Metin("rez_no"), app.GorunumAdi("misafir", r.Tam("misafir_id")), app.Goster("rezervasyon", "durum", r["durum"]), bakiye > 0 ? Tr.ParaBicim(bakiye, "₺") : "İade: " + Tr.ParaBicim(-bakiye, "₺") });
            return new object?[] { Baglanti(r), app.GorunumAdi("misafir", r.Tam("misafir_id")), Ui.SecimRozeti(app, "rezervasyon", "durum", r["durum"]),
            bakiyeHucre, tahsilatYaz ? Ui.Buton(bakiye > 0 ? "Tahsilat" : "İade gir", "hayalet", "cuzdan", () =>
            {
                // The page refreshes only when YeniKayit returns a record; the payment type is
                // chosen by the balance sign, as with the label.
                if (Gezgin.YeniKayit("tahsilat", new { rezervasyon_id = rid, tur = bakiye > 0 ? "kalan_odeme" : "iade" }) is not null) b.Yenile();
            }) : null };
        }).ToList();
        govde.Children.Add(Ui.Kart(Ui.Tablo(
            new[]
            {
            new TabloSutunu("Rez."), new TabloSutunu("Misafir", false, "2*"), new TabloSutunu("Durum"),
            new TabloSutunu("Bakiye", true), new TabloSutunu("")
            },
            bakiyeSatirlari, null, null, "Açık bakiye yok.", true, null, false), "Açık bakiye ve iade bekleyenler"));
        pdf.Add(new Bolum("Açık bakiye ve iade bekleyenler", ["Rez.", "Misafir", "Durum", "Bakiye"], bakiyePdf, [3]));

        // Günün tahsilat toplamı: yöntem x döviz, TL karşılığı.
        var toplamlar = app.Db.Satirlar(
            "SELECT `yontem`, `doviz`, COUNT(*) AS adet, COALESCE(SUM(CASE WHEN `tur` = 'iade' THEN -`tutar` ELSE `tutar` END),0) AS dvz, COALESCE(SUM(`net_tutar`),0) AS tl"
            + " FROM `tahsilat` WHERE `tarih` >= ? AND `tarih` <= ? GROUP BY `yontem`, `doviz` ORDER BY `yontem`, `doviz`",
            tarih + " 00:00:00", tarih + " 23:59:59");
        var tahsilatPdf = new List<string[]>();
        var tahsilatSatirlari = new List<object?[]>();
        decimal toplamTl = 0, nakitTl = 0;
        foreach (var t in toplamlar)
        {
            // Unknown currency codes are shown raw; the unit suffix on the amount is left empty
            // for them.
            string doviz = Op.Doviz.TryGetValue(t.Metin("doviz"), out var dovizAdi) ? dovizAdi : t.Metin("doviz");
            string[] satir = [Yontemler.TryGetValue(t.Metin("yontem"), out var yontem) ? yontem : t.Metin("yontem"), doviz, t.Tam("adet").ToString(Inv),
            Tr.SayiBicim(t.Ondalik("dvz"), 2) + " " + (Op.Doviz.TryGetValue(t.Metin("doviz"), out var birim) ? birim : string.Empty), Tr.ParaBicim(t.Ondalik("tl"), "₺")];
            // The same string array serves both the on-screen row and the PDF row.
            tahsilatSatirlari.Add(satir.Cast<object?>().ToArray());
            tahsilatPdf.Add(satir);
            toplamTl += t.Ondalik("tl");
            // Only Turkish lira cash counts toward the till figure. A cash payment in a foreign
            // currency adds to toplamTl but not to nakitTl.
            if (t.Metin("yontem") == "nakit" && t.Metin("doviz") == "try") nakitTl += t.Ondalik("tl");
        }
        // ParseExact throws FormatException unless tarih is in yyyy-MM-dd form.
        var tarihG = Ui.Tarih(null, DateTime.ParseExact(tarih, "yyyy-MM-dd", Inv));
        tarihG.Width = 150;
        var filtre = Ui.Yatay(6, tarihG, Ui.Buton("Göster", "hayalet", "filtre", () =>
        {
            // Stores the picked date as a parameter and re-renders; a cleared picker stores null.
            b.Parametreler["tarih"] = tarihG.Deger?.ToString("yyyy-MM-dd", Inv);
            b.Yenile();
        }));
        var tablo = Ui.Tablo(
            new[] { new TabloSutunu("Yöntem", false, "2*"), new TabloSutunu("Döviz"), new TabloSutunu("Adet", true), new TabloSutunu("Döviz tutarı", true), new TabloSutunu("TL karşılığı", true) },
            tahsilatSatirlari, new object?[] { Ui.Kalin("Toplam"), "", "", "", Ui.Kalin(Tr.ParaBicim(toplamTl, "₺")) }, null, "Bu gün tahsilat yok.", true, null, false);
        var kasaNotu = Ui.Rozet("Kasada olması gereken TL nakit (günün hareketi): " + Tr.ParaBicim(nakitTl, "₺"), "mavi", true);
        kasaNotu.HorizontalAlignment = HorizontalAlignment.Left;
        kasaNotu.Margin = new Thickness(16, 10, 16, 14);
        govde.Children.Add(Ui.Kart(Ui.Dikey(0, tablo, kasaNotu), "Günün tahsilatı — " + Tr.TarihUzun(tarih), filtre));
        pdf.Add(new Bolum("Günün tahsilatı — " + Tr.TarihUzun(tarih),
        ["Yöntem", "Döviz", "Adet", "Döviz tutarı", "TL karşılığı"], tahsilatPdf, [2, 3, 4]));

        // Kat hizmetleri: yarının konaklama içi temizlik / çarşaf-havlu görevleri vardiya kapatılırken
        // buradan açılır.
        if (gorevYaz)
        {
            string yarin = Op.GunEkle(bugun, 1);
            // Counts tomorrow's tasks that are still waiting or started, so the operator can see
            // whether generation has already run.
            int acik = app.Say("oda_gorev", new Kosul { ["tarih"] = yarin, ["durum"] = new[] { "bekliyor", "basladi" } });
            // Id 0 is passed because task generation is not tied to a single record.
            var gorevButonu = IslemButonu("gorev", 0, "Yarının görevlerini oluştur", "ana");
            if (gorevButonu is FrameworkElement gfe)
                gfe.HorizontalAlignment = HorizontalAlignment.Left;
            govde.Children.Add(Ui.Kart(Ui.Dikey(10,
            Ui.ZenginYazi(new object[]
            {
                "İçeride kalan odalar için yarının konaklama içi temizlik ve çarşaf-havlu görevlerini (değişim döngüsü: "
                + ((int)Op.AyarSayi(app, "carsaf_degisim_gun", 3)).ToString() + " gün) açar. Yarın için açık görev: ",
                (acik.ToString(Inv), true), "."
            }),
            gorevButonu), "Kat hizmetleri — yarın"));
        }

        // The print action captures the counts, totals and the pdf section list built during this
        // render, so the summary matches the screen as last drawn.
        return new SayfaIcerigi(govde)
        {
            Aksiyonlar = { Ui.Buton("Gün sonu özeti yazdır", "hayalet", "yazdir",
                () => Ozet(app, tarih, cikmayan.Count, kuyruk.Count, geciken, faturasiz.Count, nakitTl, toplamTl, pdf)) },
        };

        // Each branch acts only if its permission flag is set; anything else falls through to the
        // no-permission message. Hata exceptions become an error notice, and the page re-renders
        // in every case. The invoice branch returns early after its own refresh so it can open the
        // new invoice.
        void Islem(string islem, long id)
        {
            try
            {
                if (islem == "noshow" && rezYaz)
                {
                    // The row is reloaded after saving, so the message shows the stored
                    // iptal_cezasi rather than the preview shown in the table.
                    app.Kaydet("rezervasyon", new Kayit { ["durum"] = "no_show" }, id, null, null);
                    var rez = app.Bul("rezervasyon", id);
                    app.Bildir("basari", rez.Metin("rez_no") + " no-show işaretlendi; bedel " + Tr.ParaBicim(rez.Ondalik("iptal_cezasi"), "₺") + ".");
                    KayitIslemleri.Duyur("rezervasyon", id);
                }
                else if (islem == "iptal" && rezYaz)
                {
                    // Cancellation records a fixed reason text along with the status change.
                    app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal", ["iptal_nedeni"] = "Opsiyon süresi doldu, kapora gelmedi" }, id, null, null);
                    app.Bildir("basari", "Opsiyon iptal edildi; oda satışa açıldı.");
                    KayitIslemleri.Duyur("rezervasyon", id);
                }
                else if (islem == "fatura" && faturaYaz)
                {
                    // FaturaOlustur returns the new invoice id, which is used for the change
                    // notice and for opening the invoice.
                    long fid = Op.FaturaOlustur(app, id, null);
                    app.Bildir("basari", "Fatura taslağı oluşturuldu. Kontrol edip entegratöre aktarın.");
                    KayitIslemleri.Duyur("fatura", fid);
                    b.Yenile();
                    Gezgin.Ac("fatura", fid);
                    return;
                }
                else if (islem == "gorev" && gorevYaz)
                {
                    // A result of 0 is reported as information rather than an error.
                    int adet = Op.KonaklamaIciGorevler(app, Op.GunEkle(bugun, 1));
                    app.Bildir(adet > 0 ? "basari" : "bilgi", adet > 0
                        ? $"Yarın için {adet} konaklama içi temizlik / çarşaf-havlu görevi açıldı."
                        : "Yarın için açılacak yeni görev yok (zaten açılmış olabilir).");
                    // 0L is announced because the change covers many task rows, not one record.
                    KayitIslemleri.Duyur("oda_gorev", 0L);
                }
                else
                {
                    app.Bildir("hata", "Bu işlem için yetkiniz yok.");
                }
            }
            catch (Hata ex)
            {
                app.Bildir("hata", Op.HataMetni(ex));
            }
            b.Yenile();
        }

        // Binds the operation name and record id into the click handler; the tur and ikon defaults
        // give a secondary button with a check icon.
        UIElement IslemButonu(string islem, long id, string etiket, string tur = "ikincil", string ikon = "onay")
            => Ui.Buton(etiket, tur, ikon, () => Islem(islem, id));

        // Joins the room names of the reservation's line items with commas; a booking with no
        // items yields an empty string.
        string OdaMetni(long rid)
            => string.Join(", ", app.Kalemler("rezervasyon", rid).Select(k => app.GorunumAdi("oda", k.Tam("oda_id"))));
    }

    /// <summary>
    /// Writes a header table of the headline figures, then each section in the order it was added.
    /// An empty section prints a "Kayıt yok." note instead of a table, and every cell passes
    /// through BelgeBicim.Kacis before it is written.
    /// </summary>
    private static void Ozet(Uygulama app, string tarih, int cikmayan, int kbs, int geciken, int faturasiz, decimal nakit, decimal toplam, List<Bolum> bolumler)
    {
        // The date is parsed with the same yyyy-MM-dd format as the on-screen picker.
        var belge = BelgeServisi.Yazici(app, "Gün sonu özeti", Tr.TarihUzun(tarih, true), null, DateTime.ParseExact(tarih, "yyyy-MM-dd", Inv));
        belge.TanimTablosu(new (string, string)[]
        {
            ("Çıkışı yapılmamış", cikmayan.ToString(Inv)),
            ("Bekleyen KBS bildirimi", kbs + (geciken > 0 ? " (" + geciken + " gecikmiş)" : string.Empty)),
            ("Faturası kesilmemiş (60 gün)", faturasiz.ToString(Inv)),
            ("Günün tahsilatı (TL)", Tr.ParaBicim(toplam, "₺")),
            ("Kasadaki TL nakit hareketi", Tr.ParaBicim(nakit, "₺"))
        }, 2);
        foreach (var bolum in bolumler)
        {
            belge.Bolum(bolum.Baslik);
            if (bolum.Satirlar.Count == 0)
                belge.Not("Kayıt yok.");
            else
                belge.Tablo(bolum.Basliklar, bolum.Satirlar.Select(s => s.Select(x => BelgeBicim.Kacis(x)).ToArray()), bolum.Sag);
        }
        // Two signature lines are added for handing the shift over.
        belge.Imzalar(new[] { "Teslim eden (resepsiyon)", "Teslim alan" });
        // The file name embeds the selected date, for example gun-sonu-2024-03-01 for that day.
        DisaAktar.Pdf(app, belge, "gun-sonu-" + tarih);
    }

    internal static UIElement Baglanti(Kayit r)
    {
        // The click closure captures only the id, not the whole row.
        long rid = r.Id;
        return Ui.Baglanti(r.Metin("rez_no"), () => Gezgin.Ac("rezervasyon", rid));
    }
}
