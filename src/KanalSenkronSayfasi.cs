/*
 * Builds a WPF page for iCal channel synchronisation with four stacked cards: the iCal connections
 * with sync and paste-import actions, a conflict radar for external blocks that overlap other
 * records, a list of unmatched external bookings, and per-room .ics export. Ciz reads its request
 * from SayfaBaglami parameters and queries records through Uygulama and its Db, then turns each
 * result set into table rows with the Ui helpers. The sync, import and matching buttons run
 * through the local Islet wrapper, which checks permission, announces the changed tables, reports
 * Hata messages and refreshes the page. IcsKaydet writes the room calendar from Op.IcalUret to a
 * chosen file, either from the export table or once after rendering when the parameters request
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace OdaPano;

/// <summary>iCal kanal senkron merkezi + çakışma radarı + takvim dışa aktarma.</summary>
public static class KanalSenkronSayfasi
{
    /// <summary>
    /// Joins the IcalIstatistik counts into one line and appends the conflict part only when
    /// Cakisma is above zero, so 5 events, 2 new, 1 updated, 0 removed and 0 conflicts give "5
    /// etkinlik · 2 yeni · 1 güncellenen · 0 silinen".
    /// </summary>
    private static string Ozet(IcalIstatistik s)
        => $"{s.Etkinlik} etkinlik · {s.Eklenen} yeni · {s.Guncellenen} güncellenen · {s.Silinen} silinen"
           + (s.Cakisma > 0 ? $" · {s.Cakisma} ÇAKIŞMA" : string.Empty);

    /// <summary>Oda iCal takvimini seçilen .ics dosyasına kaydet (içerik Op.IcalUret'ten).</summary>
    private static void IcsKaydet(Uygulama app, Kayit oda)
    {
        // Each run of characters other than ASCII letters, digits, underscore or hyphen becomes
        // one hyphen, so room number "A 1/2" gives the suggested name "odapano-A-1-2.ics".
        var dosya = "odapano-" + Regex.Replace(oda.Metin("oda_no"), "[^A-Za-z0-9_-]+", "-") + ".ics";
        var hedef = Ileti.DosyaKaydet("iCal takvimi (*.ics)|*.ics", dosya);
        // On a null target nothing is written and no notification is shown.
        if (hedef == null) return;
        // UTF8Encoding(false) writes UTF-8 without a byte-order mark.
        File.WriteAllText(hedef, Op.IcalUret(app, oda.Id), new System.Text.UTF8Encoding(false));
        Gezgin.Bildir("basari", "Takvim dosyası kaydedildi: " + Path.GetFileName(hedef));
    }

    /// <summary>
    /// Returns a SayfaIcerigi whose body is the four cards stacked with a spacing of 16. An
    /// add-connection action is added only for users who may write ical_baglanti.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        var bugun = Tr.Bugun();
        // This single write permission on takvim_blok decides which action buttons are built, and
        // Islet checks it again when a button is pressed.
        var yonetebilir = app.Kimlik.Izin("takvim_blok", "yaz");

        // A refused call returns before the action runs and without refreshing the page. On
        // success, takvim_blok and ical_baglanti are announced with id 0. An Hata becomes an error
        // notification. Other exception types are not caught here. b.Yenile runs after success and
        // after an Hata.
        void Islet(Action islem)
        {
            if (!yonetebilir)
            {
                app.Bildir("hata", "Bu işlem için yetkiniz yok. Yöneticinizle görüşün.");
                return;
            }
            try
            {
                islem();
                KayitIslemleri.Duyur("takvim_blok", 0);
                KayitIslemleri.Duyur("ical_baglanti", 0);
            }
            catch (Hata ex) { app.Bildir("hata", Op.HataMetni(ex)); }
            b.Yenile();
        }

        // Oda için .ics istendiyse sayfa çizildikten sonra kaydetme penceresi açılır.
        long icsId = Cevir.Tam(Op.Metin(b.Al("ics", "")));
        // The ics parameter wins. Without it, v=oda together with an id picks the room, so
        // v=oda&id=7 gives icsId 7. An unknown room id leads to no dialog at all.
        if (icsId == 0 && Op.Metin(b.Al("v", "")) == "oda") icsId = b.Id ?? 0;
        if (icsId != 0 && app.Bul("oda", icsId) is { } icsKayit)
        {
            // The request parameters are removed once matched, so a later render of the same
            // context does not find them again.
            b.Parametreler.Remove("ics"); b.Parametreler.Remove("v"); b.Parametreler.Remove("id");
            // Test mode skips the dialog. Otherwise BeginInvoke queues the save on the UI
            // dispatcher, so it runs after the page has been built.
            if (!app.TestKipi)
                Application.Current?.Dispatcher?.BeginInvoke(new Action(() => IcsKaydet(app, icsKayit)));
        }

        // A row is highlighted only when v is ical_baglanti. Otherwise vurgulanan stays 0.
        long vurgulanan = Op.Metin(b.Al("v", "")) == "ical_baglanti" ? b.Id ?? 0 : 0;
        var dikey = Ui.Dikey(16);

        // ── Bağlantı listesi ────────────────────────────
        var baglantilar = app.Listele("ical_baglanti", new Kosul(), "oda_id ASC, id ASC");
        var baglantiSatirlari = new List<object?[]>();
        foreach (var baglanti in baglantilar)
        {
            // bid is copied per iteration so each row's button lambdas act on their own
            // connection.
            var bid = baglanti.Id;
            var sonBasarili = Cevir.Tarih(baglanti["son_basarili"]);
            // A connection is stale if it never succeeded or its last success is more than three
            // hours ago; success at 10:00 with the time now 13:30 is stale. The warning badge is
            // shown only for active connections.
            var bayat = sonBasarili == null || sonBasarili < Saat.Simdi.AddHours(-3);
            UIElement? eylem = null;
            if (yonetebilir)
            {
                var ics = Ui.UzunMetin(null, null, "BEGIN:VCALENDAR …");
                ics.Kutu.MinHeight = 90;
                ics.Kutu.FontFamily = new System.Windows.Media.FontFamily("Consolas");
                var iceAktar = Ui.Buton("İçe aktar", "ana", "yukle", () => Islet(() =>
                {
                    // The connection is reloaded at click time instead of using the row read at
                    // render, so a connection deleted meanwhile raises Hata, which Islet reports.
                    var kayit = app.Bul("ical_baglanti", bid) ?? throw new Hata("Bağlantı bulunamadı.");
                    // The text pasted into the box is processed, and the notification is a warning
                    // instead of success when any conflict was found.
                    var sonuc = Op.IcalIsle(app, kayit, ics.Deger);
                    app.Bildir(sonuc.Cakisma > 0 ? "uyari" : "basari", "İçerik işlendi: " + Ozet(sonuc));
                }));
                iceAktar.HorizontalAlignment = HorizontalAlignment.Left;
                var acilir = new Expander
                {
                    Header = Ui.Yazi(".ics yapıştır", false, 12.5),
                    Content = Ui.Dikey(6, ics, iceAktar),
                    MinWidth = 220
                };
                var senkron = Ui.Buton("Şimdi senkronla", "ikincil", "yenile", () => Islet(() =>
                {
                    var kayit = app.Bul("ical_baglanti", bid) ?? throw new Hata("Bağlantı bulunamadı.");
                    var sonuc = Op.IcalSenkron(app, kayit);
                    app.Bildir(sonuc.Cakisma > 0 ? "uyari" : "basari",
                        app.GorunumAdi("ical_baglanti", bid) + ": " + Ozet(sonuc));
                }));
                senkron.HorizontalAlignment = HorizontalAlignment.Left;
                eylem = Ui.Dikey(4, senkron, acilir);
            }
            UIElement oda = bid == vurgulanan
                ? Ui.Yatay(6, Ui.Baglanti(app.GorunumAdi("oda", baglanti.Tam("oda_id")),
                      () => Gezgin.Ac("ical_baglanti", bid)), Ui.Rozet("seçili", "mor", true))
                : Ui.Baglanti(app.GorunumAdi("oda", baglanti.Tam("oda_id")),
                    () => Gezgin.Ac("ical_baglanti", bid));
            // Ui.Yatay receives null for active connections, so the "pasif" badge appears only on
            // inactive ones.
            var durum = Ui.Dikey(4, Ui.Yatay(6,
                Ui.SecimRozeti(app, "ical_baglanti", "son_durum", baglanti["son_durum"]),
                baglanti.Bool("aktif") ? null : Ui.Rozet("pasif", "gri", true)));
            if (!baglanti.Bos("hata_mesaji"))
            {
                // The stored error text is shortened with Tr.Kisalt to 90 characters and drawn in
                // the theme's DangerBrush.
                var hata = Ui.Yazi(Tr.Kisalt(baglanti.Metin("hata_mesaji"), 90), false, 11.5, false, true);
                hata.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
                durum.Children.Add(hata);
            }
            var son = Ui.Dikey(4, Ui.Yazi(sonBasarili != null ? Tr.TarihSaatBicim(baglanti["son_basarili"]) : "—"));
            if (bayat && baglanti.Bool("aktif"))
                son.Children.Add(Ui.Rozet("3 saattir başarılı senkron yok", "turuncu", true));
            // The cell order must match the six columns defined for the table below. eylem stays
            // null for users without permission, leaving the last cell empty.
            baglantiSatirlari.Add(new object?[] { oda, app.GorunumAdi("kanal", baglanti.Tam("kanal_id")), durum, son,
                baglanti.Tam("cekilen_etkinlik").ToString(), eylem });
        }
        // The button exists only with permission and at least one connection. It reloads the
        // active connections at click time and catches any exception per connection, so one
        // failure does not stop the rest. With three active connections where one throws, the
        // message is "2 bağlantı senkronlandı." followed by the failure text.
        var tumunuSenkronla = yonetebilir && baglantilar.Count > 0
            ? Ui.Buton("Tümünü senkronla", "ana", "yenile", () => Islet(() =>
            {
                int tamam = 0; var hatali = new List<string>();
                foreach (var baglanti in app.Listele("ical_baglanti", new Kosul { ["aktif"] = 1 }))
                    try { Op.IcalSenkron(app, baglanti); tamam++; }
                    catch (Exception ex) { hatali.Add(app.GorunumAdi("ical_baglanti", baglanti.Id) + ": " + ex.Message); }
                app.Bildir(hatali.Count > 0 ? "uyari" : "basari",
                    $"{tamam} bağlantı senkronlandı."
                    + (hatali.Count > 0 ? " Hatalı: " + string.Join(" | ", hatali) : string.Empty));
            })) : null;
        dikey.Children.Add(Ui.Kart(Ui.Tablo(new[] { new TabloSutunu("Oda", false, "2*"), new TabloSutunu("Kanal", false, "*"),
                new TabloSutunu("Durum", false, "2*"), new TabloSutunu("Son başarılı", false, "Auto"),
                new TabloSutunu("Etkinlik", true, "Auto"), new TabloSutunu("", false, "Auto") },
            baglantiSatirlari,
            bosMetin: "Henüz iCal bağlantısı yok. Booking extranet › Takvim › Senkronize et ya da Airbnb › Müsaitlik › Takvimleri bağla bölümünden adresi alıp ekleyin."),
            "iCal bağlantıları", tumunuSenkronla));

        // ── Çakışma radarı ──────────────────────────────
        var cakismaSatirlari = new List<object?[]>();
        // The radar lists blocks flagged cakisma_var that end today or later, ordered by start,
        // with bugun passed as a query parameter.
        foreach (var blok in app.Db.Satirlar("SELECT * FROM `takvim_blok` WHERE `cakisma_var` = 1 AND `bitis` >= ? ORDER BY `baslangic`", bugun))
        {
            var cakismalar = Op.BlokCakismalari(app, blok, blok.Id);
            var kanalBaglanti = !blok.Bos("ical_baglanti_id") ? app.Bul("ical_baglanti", blok.Tam("ical_baglanti_id")) : null;
            var eylemler = Ui.Dikey(4);
            var kayitlar = Ui.Dikey(2);
            // These values are copied into locals for the button lambdas below.
            var blokId = blok.Id;
            var blokOda = blok.Tam("oda_id");
            foreach (var cakisma in cakismalar)
            {
                // Only reservation conflicts get a link and, with permission, a match button.
                // Other conflict types are shown as plain text.
                if (cakisma.Tur == "rezervasyon")
                {
                    var rid = cakisma.Id;
                    kayitlar.Children.Add(Ui.Baglanti(cakisma.Etiket, () => Gezgin.Ac("rezervasyon", rid)));
                    if (yonetebilir)
                        eylemler.Children.Add(Ui.Buton("Aynı misafir — eşleştir", "hayalet", "kopyala", () => Islet(() =>
                        {
                            // Matching stores the reservation id on the block without the usual
                            // save notices, then recomputes the room's conflicts so the block's
                            // flag can be cleared.
                            app.Kaydet("takvim_blok", new Kayit { ["rezervasyon_id"] = rid }, blokId, null, KaydetSecenek.SessizSecenek);
                            Op.BlokCakismaYenile(app, blokOda);
                            app.Bildir("basari", "Dış blok " + app.GorunumAdi("rezervasyon", rid) + " rezervasyonuyla eşleştirildi (aynı misafir).");
                        }), "Dış blok bu rezervasyonun kendisiyse (ör. Booking rezervasyonunu elle girdiyseniz)"));
                }
                else
                    kayitlar.Children.Add(Ui.Yazi(cakisma.Etiket, false, 12.5, false, true));
            }
            // The occupancy calendar opens two days before the block starts, so the block is shown
            // with some context before it.
            var takvimBas = Op.GunEkle(Op.Gun(blok["baslangic"]), -2);
            eylemler.Children.Add(Ui.Buton("Doluluk takvimi", "hayalet", "izgara", () => Gezgin.Sayfa("doluluk", new { bas = takvimBas })));
            cakismaSatirlari.Add(new object?[] { app.GorunumAdi("oda", blok.Tam("oda_id")),
                (kanalBaglanti != null ? app.GorunumAdi("kanal", kanalBaglanti.Tam("kanal_id")) : "iCal") + (blok.Bos("ozet") ? string.Empty : " · " + blok.Metin("ozet")),
                Tr.TarihBicim(blok["baslangic"]) + " – " + Tr.TarihBicim(blok["bitis"]), kayitlar, eylemler });
        }
        var radar = Ui.Dikey(0);
        if (cakismaSatirlari.Count > 0)
        {
            var uyari = Ui.Uyari("Çifte rezervasyon riski: dış kanaldan gelen bloklar aşağıdaki kayıtlarla çakışıyor. Misafiri başka odaya taşıyın (rezervasyondaki oda satırını değiştirin) ya da kanalda odayı kapatın.", "hata");
            uyari.Margin = new Thickness(16, 12, 16, 8);
            radar.Children.Add(uyari);
        }
        radar.Children.Add(Ui.Tablo(new[] { new TabloSutunu("Oda", false, "*"), new TabloSutunu("Kaynak", false, "2*"),
                new TabloSutunu("Tarih", false, "Auto"), new TabloSutunu("Çakıştığı kayıt", false, "2*"), new TabloSutunu("", false, "Auto") },
            cakismaSatirlari, bosMetin: "Çakışma yok."));
        dikey.Children.Add(Ui.Kart(radar, "Çakışma radarı"));

        // ── Dış kanal rezervasyonları ───────────────────
        var disSatirlar = new List<object?[]>();
        // Current or future iCal blocks that are neither matched to a reservation nor in conflict.
        // Conflicting blocks appear only in the radar above, and matched blocks appear in neither
        // list.
        foreach (var blok in app.Db.Satirlar("SELECT * FROM `takvim_blok` WHERE `kaynak` = 'ical' AND `rezervasyon_id` IS NULL AND `cakisma_var` = 0 AND `bitis` >= ? ORDER BY `baslangic`", bugun))
        {
            var kanalBaglanti = !blok.Bos("ical_baglanti_id") ? app.Bul("ical_baglanti", blok.Tam("ical_baglanti_id")) : null;
            var blokId = blok.Id;
            disSatirlar.Add(new object?[] { app.GorunumAdi("oda", blok.Tam("oda_id")),
                kanalBaglanti != null ? app.GorunumAdi("kanal", kanalBaglanti.Tam("kanal_id")) : "iCal",
                blok.Metin("ozet"),
                Tr.TarihBicim(blok["baslangic"]) + " – " + Tr.TarihBicim(blok["bitis"]) + " (" + Op.GunFark(blok.Metin("baslangic"), blok.Metin("bitis")).ToString() + " gece)",
                yonetebilir ? Ui.Buton("Rezervasyona dönüştür", "ikincil", "takvim",
                    () => Gezgin.Sayfa("doluluk", new { v = "takvim_blok", id = blokId })) : null });
        }
        dikey.Children.Add(Ui.Kart(Ui.Tablo(new[] { new TabloSutunu("Oda", false, "*"), new TabloSutunu("Kanal", false, "*"),
                new TabloSutunu("Özet", false, "2*"), new TabloSutunu("Tarih", false, "Auto"), new TabloSutunu("", false, "Auto") },
            disSatirlar, bosMetin: "Dönüştürülecek dış rezervasyon yok."),
            "Dış kanal rezervasyonları (misafir bilgisi kanaldan gelince dönüştürün)"));

        // ── Oda takvimlerini dışa aktar ─────────────────
        var odaSatirlari = new List<object?[]>();
        // Every room is listed whether or not it has connections, ordered by sira and then oda_no,
        // with its count of active connections.
        foreach (var oda in app.Listele("oda", new Kosul(), "sira ASC, oda_no ASC"))
            odaSatirlari.Add(new object?[]
            {
                (oda.Metin("oda_no") + " " + oda.Metin("ad")).Trim(),
                app.Say("ical_baglanti", new Kosul { ["oda_id"] = oda.Id, ["aktif"] = 1 }).ToString(),
                Ui.Buton(".ics indir", "hayalet", "indir", () => IcsKaydet(app, oda))
            });
        var tablo = Ui.Tablo(new[] { new TabloSutunu("Oda", false, "2*"), new TabloSutunu("Bağlı kanal", true, "Auto"),
                new TabloSutunu("Takvim dosyası", false, "Auto") },
            odaSatirlari, null, null, "Kayıt bulunamadı.", true, null, false);
        var aciklama = Ui.Ipucu("Dışa aktarım dosyası kendi rezervasyonlarınızı ve elle kapatmaları \"Dolu / Kapalı\" olarak içerir; " +
            "misafir adı yazılmaz (KVKK) ve başka kanaldan gelen bloklar verilmez (döngü oluşmaz). " +
            "Yerel (internetsiz) kurulumda bu dosyayı kanala elle yükleyebilirsiniz; Booking/Airbnb'nin " +
            "takviminizi kendiliğinden çekmesi için programın internete açık bir sunucuda çalışması gerekir " +
            "(yol haritasında: herkese açık, anahtarlı iCal adresi). iCal güncellemeleri kanallarda 30 dakika " +
            "ile birkaç saat arasında gecikebilir; çifte rezervasyon riski azalır ama sıfırlanmaz.");
        aciklama.TextWrapping = TextWrapping.Wrap;
        aciklama.Margin = new Thickness(16, 10, 16, 14);
        dikey.Children.Add(Ui.Kart(Ui.Dikey(0, tablo, aciklama), "Oda takvimlerini dışa aktar"));

        var icerik = new SayfaIcerigi(dikey, null);
        // Adding a connection needs write permission on ical_baglanti, which is separate from the
        // takvim_blok permission above. The page refreshes only when YeniKayit returns a non-null
        // result.
        if (app.Kimlik.Izin("ical_baglanti", "yaz"))
            icerik.Aksiyonlar.Add(Ui.Buton("iCal bağlantısı ekle", "ana", "ekle", () =>
                { if (Gezgin.YeniKayit("ical_baglanti") != null) b.Yenile(); }));
        return icerik;
    }
}
