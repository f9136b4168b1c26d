/*
 * Defines the behaviour tests for booking, pricing, tax, passport reading and the stay lifecycle,
 * each registered on the Davranis runner through Kaydet and run against its own Uygulama instance.
 * The private helpers seed what every test needs: a room with its own room type, a guest, and a
 * channel looked up by name. Each test drives the public Op functions or saves records through
 * app.Kaydet, then checks stored totals, statuses and side-effect rows with app.Dogrula.
 * Rejections are caught as Hata and turned into a boolean that is asserted afterwards, so a save
 * that wrongly succeeds fails the test rather than throwing.
 */
using System;
using System.Globalization;
using CY.Veri;

namespace OdaPano;

public static class OpTestler
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Creates a fresh room type and a clean, sellable room that uses it, and returns the room id.
    /// The defaults are a base price of 1000, 2 standard and 4 maximum guests, 300 per extra adult,
    /// 200 per child, free under age 6 and a 1-night minimum. Values in tip are merged over these
    /// defaults before saving. Because each call makes its own type, price periods added for one
    /// test room never affect another room.
    /// </summary>
    private static long TestOda(Uygulama app, string no, Kayit? tip = null)
    {
        var tipVeri = new Kayit
        {
            ["ad"] = "Test tipi " + no, ["baz_fiyat"] = 1000, ["standart_kisi"] = 2, ["max_kisi"] = 4,
            ["ek_kisi_ucreti"] = 300, ["cocuk_ucreti"] = 200, ["ucretsiz_cocuk_yas"] = 6, ["min_gece"] = 1
        };
        if (tip != null) tipVeri.Birlestir(tip);
        long tipId = app.Kaydet("oda_tipi", tipVeri, null, null, KaydetSecenek.SessizSecenek);
        return app.Kaydet("oda", new Kayit
        {
            ["oda_no"] = no, ["ad"] = "Test", ["oda_tipi_id"] = tipId,
            ["birim_turu"] = "oda", ["temizlik_durumu"] = "temiz", ["satisa_acik"] = 1
        }, null, null, KaydetSecenek.SessizSecenek);
    }

    /// <summary>
    /// Looks up a channel id by its exact name, so the named channels must already exist in the
    /// database.
    /// </summary>
    private static long Kanal(Uygulama app, string ad) => app.Db.DegerTam("SELECT `id` FROM `kanal` WHERE `ad` = ?", ad);

    /// <summary>
    /// This TCKN is also used at check-in, where the test expects the existing guest card to be
    /// matched instead of a second one being created.
    /// </summary>
    private static long Misafir(Uygulama app) => app.Kaydet("misafir", new Kayit
    {
        ["ad"] = "Deneme", ["soyad"] = "Misafir", ["kimlik_turu"] = "tc_kimlik",
        ["tckn"] = "10000000146", ["telefon"] = "05321112233"
    }, null, null, KaydetSecenek.SessizSecenek);

    /// <summary>
    /// Compares money with a tolerance of one kuruş, so rounding in stored decimals does not fail
    /// an assertion.
    /// </summary>
    private static bool Yakin(decimal a, decimal b) => Math.Abs(a - b) < 0.01m;

    public static void Kaydet(Davranis d)
    {
        d.Test("Gecelik fiyat: sezon, hafta sonu, ek yetişkin ve ücretli çocuk doğru hesaplanır; kapora %30", app =>
        {
            // Raises the room maximum to 5 so that 3 adults and 2 children fit, while the later 4
            // adults and 2 children (6 people) exceed it.
            long odaId = TestOda(app, "T-F1", new Kayit { ["max_kisi"] = 5 });
            long tipId = app.Bul("oda", odaId).Tam("oda_tipi_id");
            app.Kaydet("fiyat_donemi", new Kayit
            {
                ["oda_tipi_id"] = tipId, ["ad"] = "Test Mart 2030", ["baslangic"] = "2030-03-01", ["bitis"] = "2030-03-31",
                ["gecelik_fiyat"] = 2000, ["hafta_sonu_fiyat"] = 2500, ["aktif"] = 1, ["oncelik"] = 0
            });
            // Asks for a price quote only; nothing is saved. The stay runs from Thursday 14 March
            // to Sunday 17 March 2030, three nights.
            var f = Op.KalemFiyat(app, new Kayit
            {
                ["oda_id"] = odaId, ["giris"] = "2030-03-14", ["cikis"] = "2030-03-17", ["yetiskin"] = 3, ["cocuk"] = 2, ["cocuk_yaslari"] = "4, 9"
            });
            app.Dogrula(f.Gece == 3, "Gece 3 olmalı, bulunan: " + f.Gece);
            // The expected 8,500 adds up as 2,000 for Thursday, 2,500 each for Friday and
            // Saturday, 300 a night for the third adult and 200 a night for the 9-year-old child;
            // the 4-year-old is under the free age of 6.
            app.Dogrula(Yakin(f.Tutar, 8500m), "Tutar 8.500 olmalı, bulunan: " + f.Tutar.ToString(Inv));
            long kanalId = Kanal(app, "Booking.com");
            // A second period for the same dates, tied to one channel and without a weekend price,
            // checks that a quote for that channel picks the channel-specific price.
            app.Kaydet("fiyat_donemi", new Kayit
            {
                ["oda_tipi_id"] = tipId, ["ad"] = "Test Mart 2030 Booking", ["baslangic"] = "2030-03-01", ["bitis"] = "2030-03-31",
                ["gecelik_fiyat"] = 2200, ["kanal_id"] = kanalId, ["aktif"] = 1, ["oncelik"] = 0
            });
            var kanalli = Op.KalemFiyat(app, new Kayit
            {
                ["oda_id"] = odaId, ["giris"] = "2030-03-14", ["cikis"] = "2030-03-15", ["yetiskin"] = 2, ["cocuk"] = 0
            }, kanalId);
            app.Dogrula(Yakin(kanalli.Tutar, 2200m), "Booking kanal fiyatı 2.200 olmalı, bulunan: " + kanalli.Tutar.ToString(Inv));

            // The fourth argument carries the reservation's room lines, which are saved together
            // with the reservation.
            long rzId = app.Kaydet("rezervasyon", new Kayit
            {
                ["misafir_id"] = Misafir(app), ["kanal_id"] = Kanal(app, "Telefon / WhatsApp"), ["durum"] = "onayli"
            }, null, new[]
            {
                new Kayit { ["oda_id"] = odaId, ["giris"] = "2030-03-14", ["cikis"] = "2030-03-17", ["yetiskin"] = 3, ["cocuk"] = 2, ["cocuk_yaslari"] = "4, 9" }
            });
            var rz = app.Bul("rezervasyon", rzId);
            app.Dogrula(Yakin(rz.Ondalik("konaklama_tutari"), 8500m), "Konaklama tutarı 8.500 olmalı: " + rz.Metin("konaklama_tutari"));
            // 2,550 is 30% of the 8,500 stay total.
            app.Dogrula(Yakin(rz.Ondalik("kapora_tutari"), 2550m), "Kapora 2.550 olmalı: " + rz.Metin("kapora_tutari"));
            // With no payment taken yet, the balance equals the whole stay total.
            app.Dogrula(rz.Tam("gece") == 3 && Yakin(rz.Ondalik("bakiye"), 8500m), "Gece 3 ve bakiye 8.500 olmalı");

            bool kisiHatasiAlindi = false;
            try
            {
                app.Kaydet("rezervasyon", new Kayit { ["misafir_id"] = rz["misafir_id"], ["kanal_id"] = rz["kanal_id"], ["durum"] = "onayli" }, null, new[]
                {
                    new Kayit { ["oda_id"] = odaId, ["giris"] = "2030-03-20", ["cikis"] = "2030-03-21", ["yetiskin"] = 4, ["cocuk"] = 2 }
                });
            }
            catch (Hata) { kisiHatasiAlindi = true; }
            app.Dogrula(kisiHatasiAlindi, "Kişi sınırını aşan rezervasyon engellenmeli");
        });

        d.Test("Aynı odada çakışan rezervasyon ve kapatma engellenir; çıkış günü yeni girişe açıktır", app =>
        {
            long odaId = TestOda(app, "T-C1");
            long m = Misafir(app), k = Kanal(app, "Telefon / WhatsApp");
            // Rz is the local function declared at the end of this lambda; it books two adults in
            // this room for the given half-open date range.
            long ilk = Rz("2030-05-10", "2030-05-13");
            bool hata = false;
            // Counts as blocked only when the error message contains "dolu", so a rejection for
            // any other reason still fails the test.
            try { Rz("2030-05-12", "2030-05-14"); } catch (Hata e) { hata = e.Message.Contains("dolu", StringComparison.Ordinal); }
            app.Dogrula(hata, "Kesişen tarihli ikinci rezervasyon engellenmeli");
            // The new stay starts on 13 May, the first stay's check-out day, so the ranges touch
            // without overlapping and the save must succeed.
            long cikisGunu = Rz("2030-05-13", "2030-05-15");
            app.Dogrula(cikisGunu > 0, "Çıkış günü başlayan rezervasyon kaydedilebilmeli");
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, ilk);
            // 11–13 May overlaps only the cancelled first stay; it ends on the day the 13–15 stay
            // begins, so nothing active blocks it.
            long tekrar = Rz("2030-05-11", "2030-05-13");
            app.Dogrula(tekrar > 0, "İptal sonrası aynı tarihler satılabilmeli");
            app.Kaydet("takvim_blok", new Kayit { ["oda_id"] = odaId, ["baslangic"] = "2030-05-20", ["bitis"] = "2030-05-22", ["kaynak"] = "bakim", ["ozet"] = "Test bakım" });
            hata = false;
            // The night of 21 May falls inside the maintenance block from 20 to 22 May.
            try { Rz("2030-05-21", "2030-05-23"); } catch (Hata) { hata = true; }
            app.Dogrula(hata, "Bakım bloğuyla çakışan rezervasyon engellenmeli");

            // iCal içe aktarımı
            long baglanti = app.Kaydet("ical_baglanti", new Kayit { ["oda_id"] = odaId, ["kanal_id"] = Kanal(app, "Booking.com"), ["ice_aktarim_url"] = "https://takvim.example/test.ics", ["aktif"] = 1 });
            // The imported event covers 14–16 May and overlaps the active 13–15 stay on the night
            // of the 14th. The test expects the block to be added and counted as a conflict rather
            // than dropped.
            var ist = Op.IcalIsle(app, app.Bul("ical_baglanti", baglanti), "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nUID:test-1\r\nDTSTART;VALUE=DATE:20300514\r\nDTEND;VALUE=DATE:20300516\r\nSUMMARY:CLOSED\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            app.Dogrula(ist.Eklenen == 1 && ist.Cakisma == 1, $"iCal bloğu eklenmeli ve çakışma işaretlenmeli: eklenen {ist.Eklenen}, çakışma {ist.Cakisma}");

            // Captures odaId, m and k, which are all assigned before the first call, and leaves
            // the child count unset.
            long Rz(string g, string c) => app.Kaydet("rezervasyon", new Kayit { ["misafir_id"] = m, ["kanal_id"] = k, ["durum"] = "onayli" }, null, new[]
            {
                new Kayit { ["oda_id"] = odaId, ["giris"] = g, ["cikis"] = c, ["yetiskin"] = 2 }
            });
        });

        d.Test("Konaklama vergisi ve KDV dahil fiyattan ayrıştırılır (3.000 TL, KV %1, KDV %10)", app =>
        {
            // Splitting a 3,000 gross price: 2,700.27 base, plus 1% KV gives 27.00, and 10% KDV on
            // base plus KV (2,727.27) gives 272.73, which sums back to 3,000.
            var v = Op.VergiAyristir(3000m, 1m, 10m, true);
            app.Dogrula(v.Matrah == 2700.27m && v.Kv == 27.00m && v.Kdv == 272.73m && v.Toplam == 3000.00m, "Ayrıştırma hatalı: " + v);
            // With the last flag false no KV applies, so 1,200 gross at 20% KDV splits into 1,000
            // base and 200 KDV.
            var v2 = Op.VergiAyristir(1200m, 0m, 20m, false);
            app.Dogrula(v2.Matrah == 1000m && v2.Kv == 0m && v2.Kdv == 200m, "KV'ye tabi olmayan satır hatalı: " + v2);
            app.Dogrula(Op.KvOrani(app, "2026-06-15") == 1.0m && Op.KvOrani(app, "2026-03-10") == 2.0m, "KV oranı tarihe göre %1 / %2 olmalı");

            long odaId = TestOda(app, "T-V1");
            long rzId = app.Kaydet("rezervasyon", new Kayit { ["misafir_id"] = Misafir(app), ["kanal_id"] = Kanal(app, "Telefon / WhatsApp"), ["durum"] = "onayli" }, null, new[]
            {
                new Kayit { ["oda_id"] = odaId, ["giris"] = "2030-07-01", ["cikis"] = "2030-07-02", ["yetiskin"] = 2, ["fiyat_elle"] = 1, ["tutar"] = 3000 }
            });
            app.Kaydet("folyo_kalem", new Kayit { ["rezervasyon_id"] = rzId, ["tarih"] = "2030-07-01", ["tur"] = "transfer", ["aciklama"] = "Havalimanı transferi", ["miktar"] = 1, ["birim_fiyat"] = 1200 });
            var rz = app.Bul("rezervasyon", rzId);
            app.Dogrula(Yakin(rz.Ondalik("genel_toplam"), 4200m), "Genel toplam 4.200 olmalı: " + rz.Metin("genel_toplam"));

            // The invoice date 15 June 2026 selects the 1% KV rate checked above, which is why KV
            // totals 27.00.
            long faturaId = Op.FaturaOlustur(app, rzId, "2026-06-15");
            var fatura = app.Bul("fatura", faturaId);
            app.Dogrula(Yakin(fatura.Ondalik("genel_toplam"), 4200m), "Fatura toplamı 4.200 olmalı: " + fatura.Metin("genel_toplam"));
            app.Dogrula(Yakin(fatura.Ondalik("kv_toplam"), 27.00m), "Konaklama vergisi 27,00 olmalı (transfer KV dışı): " + fatura.Metin("kv_toplam"));
            // KDV is the stay's 272.73 plus 200 on the 1,200 transfer, matching the second split
            // above.
            app.Dogrula(Yakin(fatura.Ondalik("kdv_toplam"), 272.73m + 200.00m), "KDV 272,73 + 200,00 olmalı: " + fatura.Metin("kdv_toplam"));
            app.Dogrula(app.Db.DegerTam("SELECT COUNT(*) FROM `folyo_kalem` WHERE `rezervasyon_id` = ? AND `faturalandi` = 0", rzId) == 0, "Folyo kalemi faturalandı işaretlenmeli");

            bool cift = false;
            // The second call passes no date; the duplicate invoice must be refused whatever date
            // is used.
            try { Op.FaturaOlustur(app, rzId); } catch (Hata) { cift = true; }
            app.Dogrula(cift, "Aynı rezervasyona ikinci fatura engellenmeli");
        });

        d.Test("Pasaport MRZ satırı ayrıştırılır ve kontrol haneleri doğrulanır", app =>
        {
            const string ornek = "P<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<\nL898902C36UTO7408122F1204159ZE184226B<<<<<10";
            var s = Op.MrzCoz(ornek);
            app.Dogrula(s != null, "MRZ çözülemedi");
            app.Dogrula(s!.Soyad == "ERIKSSON" && s.Ad == "ANNA MARIA", "Ad/soyad hatalı: " + s.Ad + " / " + s.Soyad);
            app.Dogrula(s.BelgeNo == "L898902C3" && s.UyrukKod == "UTO" && s.DogumTarihi == "1974-08-12" && s.Cinsiyet == "kadin", "Alanlar hatalı: " + s);
            app.Dogrula(s.Gecerli, "Kontrol haneleri geçerli olmalı");
            // Changing only the document number's check digit must leave the other fields readable
            // but flag the "belge" check as failed.
            var bozuk = Op.MrzCoz(ornek.Replace("L898902C36", "L898902C37"));
            app.Dogrula(bozuk != null && !bozuk.Gecerli && !bozuk.Kontroller["belge"], "Bozuk kontrol hanesi yakalanmalı");
            app.Dogrula(Op.MrzCoz("ABC") == null, "Geçersiz biçim null dönmeli");
        });

        d.Test("Check-in kimlik ister; check-out açık bakiyede resepsiyona kapalıdır, çıkışta oda kirlenir, temizlik görevi ve KBS çıkış bildirimi açılır", app =>
        {
            long odaId = TestOda(app, "T-K1");
            // The stay is two nights long, dated 400 to 398 days before today.
            string g = Saat.Bugun.AddDays(-400).ToString("yyyy-MM-dd", Inv), c = Saat.Bugun.AddDays(-398).ToString("yyyy-MM-dd", Inv);
            long misafir = Misafir(app);
            long rzId = app.Kaydet("rezervasyon", new Kayit { ["misafir_id"] = misafir, ["kanal_id"] = Kanal(app, "Telefon / WhatsApp"), ["durum"] = "onayli" }, null, new[]
            {
                new Kayit { ["oda_id"] = odaId, ["giris"] = g, ["cikis"] = c, ["yetiskin"] = 1, ["fiyat_elle"] = 1, ["tutar"] = 2000 }
            });
            bool engellendi = false;
            // Moving straight to "giris_yapti" with no guest records must be refused; Op.Checkin
            // below supplies the guest list.
            try { app.Kaydet("rezervasyon", new Kayit { ["durum"] = "giris_yapti" }, rzId); } catch (Hata) { engellendi = true; }
            app.Dogrula(engellendi, "Konaklayan kaydı olmadan check-in engellenmeli");
            Op.Checkin(app, rzId, new[] { new Kayit { ["ad"] = "Deneme", ["soyad"] = "Misafir", ["kimlik_turu"] = "tc_kimlik", ["tckn"] = "10000000146", ["oda_id"] = odaId } });
            var rz = app.Bul("rezervasyon", rzId);
            app.Dogrula(rz.Metin("durum") == "giris_yapti", "Check-in sonrası durum \"İçeride\" olmalı");
            var k = app.Db.Satir("SELECT * FROM `konaklayan` WHERE `rezervasyon_id` = ?", rzId);
            app.Dogrula(k != null && k.Metin("kbs_giris_durumu") == "bekliyor" && k.Tam("misafir_id") == misafir, "KBS giriş bildirimi kuyruğa düşmeli ve aynı TCKN'li misafir kartı kullanılmalı");

            // Resepsiyon çıkış kapısının reddi; tahsilat sonrası çıkış, oda kirlenir
            Kayit? kullanici = app.Kimlik.Kullanici;
            long resepsiyonId = app.KullaniciOlustur("Test Resepsiyon", "test-resepsiyon@demo.local", "Demo1234", "resepsiyon");
            // The check-out attempt runs as a reception-role user, and the refusal only counts if
            // its message mentions "bakiye".
            app.Kimlik.OturumAc(resepsiyonId);
            bool reddedildi = false;
            try { app.Kaydet("rezervasyon", new Kayit { ["durum"] = "cikis_yapti" }, rzId); }
            catch (Hata e) { reddedildi = e.Message.Contains("bakiye", StringComparison.Ordinal); }
            finally
            {
                if (kullanici != null) app.Kimlik.OturumAc(kullanici);
                else app.Kimlik.Cikis();
            }
            app.Dogrula(reddedildi, "Açık bakiyeli çıkış resepsiyonda engellenmeli");
            // The 2,000 payment equals the manual stay price, leaving a zero balance.
            app.Kaydet("tahsilat", new Kayit { ["rezervasyon_id"] = rzId, ["tur"] = "kalan_odeme", ["yontem"] = "nakit", ["doviz"] = "try", ["tutar"] = 2000 });
            app.Dogrula(Math.Abs(app.Bul("rezervasyon", rzId).Ondalik("bakiye")) < 0.01m, "Tahsilat sonrası bakiye 0 olmalı");
            // The same check-out now runs after the balance is settled, under the restored user.
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "cikis_yapti" }, rzId);

            var oda = app.Bul("oda", odaId);
            app.Dogrula(oda.Metin("temizlik_durumu") == "kirli", "Çıkışta oda kirli olmalı");
            var gorev = app.Db.Satir("SELECT * FROM `oda_gorev` WHERE `oda_id` = ? AND `tur` = 'cikis_temizligi'", odaId);
            app.Dogrula(gorev != null, "Çıkış temizliği görevi açılmalı");
            k = app.Db.Satir("SELECT * FROM `konaklayan` WHERE `rezervasyon_id` = ?", rzId);
            app.Dogrula(k!.Metin("kbs_cikis_durumu") == "bekliyor" && !k.Bos("cikis_zamani"), "KBS çıkış bildirimi kuyruğa düşmeli");
            // Completing the check-out cleaning task must set the room back to clean.
            app.Kaydet("oda_gorev", new Kayit { ["durum"] = "tamamlandi" }, gorev!.Id);
            app.Dogrula(app.Bul("oda", odaId).Metin("temizlik_durumu") == "temiz", "Görev tamamlanınca oda temiz olmalı");
        });
    }
}
