/*
 * Fills an application instance with one interlinked hotel season: settings, users, channels, room
 * types with price periods, rooms, property documents, guests, reservations with their stays,
 * payments and folio items, housekeeping tasks, iCal links, calendar blocks and invoices. Yukle is
 * the single entry point. It seeds the Demo generator, then writes records in dependency order,
 * keeping ids in local dictionaries and arrays (kanal, tipIds, odaIds) that later steps index
 * into. Reservations come from a list of Plan records that hold day offsets from today, so their
 * dates are recomputed on each load. Local functions share Yukle's state: the foreign-guest pool
 * cursor, the exchange rates and the silent save option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CY.Veri;

namespace OdaPano;

/// <summary>
/// Oda Pano demo veri yükleyici — gerçekçi bir Ege pansiyon-otel sezonu: her modülü dolduran
/// birbirine tutarlı veriler. Tohumlu (<c>Demo.Tohum</c>) → her seferinde aynı dünya.
/// <para><b>Tarihler her yüklemede göreli üretilir</b> (bugün = sistemin bugünü): no-show kaydı,
/// süresi dolmuş/dolmak üzere belgeler ve bugünü kapsayan iCal blokları her seferinde güncel.</para>
/// </summary>
public static class OpDemo
{
    /// <summary>
    /// Shared invariant culture for every number and date turned into text here, so stored strings
    /// such as "2024-06-01 10:15:00" or "4821" do not depend on the machine's locale.
    /// </summary>
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>Tarih-saat → "yyyy-MM-dd HH:mm:ss".</summary>
    static string Zaman(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss", Inv);

    /// <summary>Fiyatı 50'nin katına yuvarlar.</summary>
    static decimal Yuvarla50(decimal x) => Op.Yuvarla(x / 50m, 0) * 50m;

    /// <summary>
    /// Writes the whole data set in one pass. Order matters throughout: users before Op.Baslangic,
    /// channels before prices and reservations, rooms before documents and plans, reservations
    /// before the housekeeping task queries, and checkouts before invoices.
    /// </summary>
    public static void Yukle(Uygulama app)
    {
        // Runs before any other Demo call, so each later Demo draw follows from the same seed.
        // Inserting, removing or reordering a Demo call anywhere below shifts every value drawn
        // after it.
        Demo.Tohum(42);
        // Passed as sessiz to almost every app.Kaydet call below; the few writes that go through
        // db.Guncelle or db.Sorgu do not take it.
        var s = KaydetSecenek.SessizSecenek;
        Db db = app.Db;
        // Today as a date string; BugunEkle offsets it, and the housekeeping queries compare
        // oda_gorev.tarih against it.
        string bugun = Tr.Bugun();
        // Calendar year of the current time; the price periods are built around it, reaching from
        // November of the previous year to March of the next.
        int yil = Saat.Simdi.Year;

        // Firma profili
        app.AyarYaz("firma_adi", "Kayaköy Taş Evler Butik Otel & Bungalov");
        app.AyarYaz("sektor_iban", "TR33 0006 1005 1978 6457 8413 26 — Kayaköy Turizm Ltd. Şti.");
        app.AyarYaz("sektor_konum_linki", "https://maps.google.com/?q=36.5765,29.0868");
        app.AyarYaz("sektor_yorum_linki", "https://g.page/r/kayakoy-tas-evler/review");

        // Kullanıcılar (şifre: Demo1234)
        app.KullaniciOlustur("Elif Kaya", "resepsiyon@demo.local", "Demo1234", "resepsiyon");
        // The two housekeeping staff ids are kept because the task section at the end assigns work
        // to them by id.
        long kat = app.KullaniciOlustur("Fatma Demir", "kat@demo.local", "Demo1234", "kat_gorevlisi");
        long kat2 = app.KullaniciOlustur("Ayten Yıldız", "kat2@demo.local", "Demo1234", "kat_gorevlisi");
        app.KullaniciOlustur("Murat Aydın", "muhasebe@demo.local", "Demo1234", "muhasebe");

        Op.Baslangic(app);

        // Kanallar
        if (app.Say("kanal", new Kosul { ["ad"] = "Likya Tur (acente)" })
            == 0)
        {
            // Created only when no channel with this exact name exists yet, so a repeated load
            // does not add a second copy of this channel.
            app.Kaydet("kanal", new Kayit
            {
                ["ad"] = "Likya Tur (acente)", ["tur"] = "acente", ["komisyon_orani"] = 12,
                ["tahsilat_modeli"] = "misafir_tesiste_oder", ["renk"] = "#7c3aed", ["aktif"] = 1,
            }, sessiz: s);
        }
        // Lookup from channel name to record, filled after Op.Baslangic and the insert above.
        // KanalId, KanalSec and the Plan channel names index it by exact name, so every name they
        // use must already be a channel by this point or the indexer throws. If two channels
        // shared a name, the one listed later would win.
        var kanal = new Dictionary<string, Kayit>();
        foreach (Kayit k in app.Listele("kanal"))
        {
            kanal[k.Metin("ad")] = k;
        }

        // Oda tipleri
        var tipIds = new Dictionary<string, long>();
        // One row per room type; Kod is the key into tipIds and the value that odalar.Tip and
        // odaTipleri refer to.
        var tipler = new (string Kod, string Ad, decimal Fiyat, int Standart, int Maks, decimal EkKisi, decimal Cocuk,
            int UcretsizCocukYas, int MinGece, string Pansiyon, string Tr, string En)[]
        {
            ("STD", "Standart Çift Kişilik", 2400m, 2, 3, 600m, 350m, 6, 1, "oda_kahvalti",
             "Taş evde bahçe manzaralı, 18 m² çift kişilik oda; köy kahvaltısı dahil.",
             "Stone-house double room with garden view, 18 m², village breakfast included."),
            ("DLX", "Deluxe Deniz Manzaralı", 3400m, 2, 3, 750m, 400m, 6, 2, "oda_kahvalti",
             "Ölüdeniz manzaralı balkonlu, 26 m² deluxe oda.",
             "Deluxe room with balcony and sea view, 26 m²."),
            ("AIL", "Aile Odası", 4200m, 3, 5, 600m, 350m, 6, 2, "oda_kahvalti",
             "İki bölmeli, 5 kişiye kadar aile odası.",
             "Two-section family room for up to 5 guests."),
            ("BNG", "Ahşap Bungalov", 3800m, 2, 4, 700m, 400m, 6, 2, "oda_kahvalti",
             "Çam ormanı içinde şömineli ahşap bungalov, self check-in.",
             "Wooden bungalow with fireplace in the pine forest, self check-in."),
            ("VIL", "Taş Villa (özel havuzlu)", 9500m, 4, 6, 900m, 500m, 3, 3, "sadece_oda",
             "3 yatak odalı, özel havuzlu taş villa; 7464 izin belgeli.",
             "Three-bedroom stone villa with private pool; licensed holiday home."),
        };
        // Saves each type and keeps its new id under its short code, so prices and rooms can point
        // at it.
        foreach (var t in tipler)
        {
            tipIds[t.Kod] = app.Kaydet("oda_tipi", new Kayit
            {
                ["ad"] = t.Ad, ["kisa_kod"] = t.Kod, ["baz_fiyat"] = t.Fiyat, ["standart_kisi"] = t.Standart,
                ["max_kisi"] = t.Maks, ["ek_kisi_ucreti"] = t.EkKisi, ["cocuk_ucreti"] = t.Cocuk,
                ["ucretsiz_cocuk_yas"] = t.UcretsizCocukYas, ["min_gece"] = t.MinGece, ["pansiyon_tipi"] = t.Pansiyon,
                ["aciklama_tr"] = t.Tr, ["aciklama_en"] = t.En,
            }, sessiz: s);
        }

        // Fiyat dönemleri: baz fiyat × sezon çarpanı (hafta içi / hafta sonu)
        var donemler = new (string Ad, string Bas, string Bit, decimal Carpan, decimal HsCarpan, int? MinGece)[]
        {
            ("Kış " + (yil - 1) + "/" + yil, (yil - 1) + "-11-01", yil + "-03-31", 0.8m, 0.95m, null),
            ("Bahar " + yil, yil + "-04-01", yil + "-05-31", 1.0m, 1.15m, null),
            ("Yüksek sezon " + yil, yil + "-06-01", yil + "-09-30", 1.5m, 1.7m, 2),
            ("Ekim " + yil, yil + "-10-01", yil + "-10-31", 1.15m, 1.3m, null),
            ("Kış " + yil + "/" + (yil + 1), yil + "-11-01", (yil + 1) + "-03-31", 0.8m, 0.95m, null),
        };
        // Writes one period per type and season, 5 × 5 = 25 rows, each with priority 0. Prices
        // come from base price × multiplier rounded to a multiple of 50: the AIL winter weekday
        // price is 4200 × 0.8 = 3360, then 3360 / 50 = 67.2 is rounded to 67 and multiplied back,
        // giving 3350.
        foreach (var t in tipler)
        {
            foreach (var d in donemler)
            {
                app.Kaydet("fiyat_donemi", new Kayit
                {
                    ["oda_tipi_id"] = tipIds[t.Kod], ["ad"] = d.Ad, ["baslangic"] = d.Bas, ["bitis"] = d.Bit,
                    ["gecelik_fiyat"] = Yuvarla50(t.Fiyat * d.Carpan), ["hafta_sonu_fiyat"] = Yuvarla50(t.Fiyat * d.HsCarpan),
                    ["min_gece"] = d.MinGece, ["oncelik"] = 0, ["aktif"] = 1,
                }, sessiz: s);
            }
        }
        // Booking'e özel deluxe fiyatları
        foreach (var d in new (string Ad, string Bas, string Bit, decimal Carpan, decimal HsCarpan)[]
        {
            ("Yüksek sezon " + yil + " — Booking", yil + "-06-01", yil + "-09-30", 1.65m, 1.85m),
            ("Ekim " + yil + " — Booking", yil + "-10-01", yil + "-10-31", 1.25m, 1.4m),
        })
        {
            // Two extra DLX periods bound to one channel, with priority 1 against 0 for the
            // general periods of the same dates. The DLX base 3400 is written literally here
            // rather than read from tipler, so the two values must be changed together. Example:
            // 3400 × 1.65 = 5610, 5610 / 50 = 112.2, rounded to 112, giving 5600.
            app.Kaydet("fiyat_donemi", new Kayit
            {
                ["oda_tipi_id"] = tipIds["DLX"], ["ad"] = d.Ad, ["baslangic"] = d.Bas, ["bitis"] = d.Bit,
                ["gecelik_fiyat"] = Yuvarla50(3400m * d.Carpan), ["hafta_sonu_fiyat"] = Yuvarla50(3400m * d.HsCarpan),
                ["kanal_id"] = KanalId("Booking.com"), ["oncelik"] = 1, ["aktif"] = 1,
            }, sessiz: s);
        }

        // Odalar
        var odalar = new (string No, string Ad, string Tip, string Birim, string Kat, string Yatak, string[] Ozellik,
            string? Kapi, string? Wifi, string? Konum)[]
        {
            ("101", "Zeytin", "STD", "oda", "Zemin kat", "1 çift kişilik", ["balkon"], null, null, null),
            ("102", "Defne", "STD", "oda", "Zemin kat", "2 tek", Array.Empty<string>(), null, null, null),
            ("103", "Lavanta", "STD", "oda", "Zemin kat", "1 çift kişilik", ["engelli_uygun"], null, null, null),
            ("201", "Likya", "DLX", "oda", "1. kat", "1 çift kişilik", ["deniz_manzarasi", "balkon"], null, null, null),
            ("202", "Ölüdeniz", "DLX", "oda", "1. kat", "1 çift + 1 tek", ["deniz_manzarasi", "balkon", "jakuzi"], null, null, null),
            ("203", "Kelebek", "AIL", "oda", "1. kat", "1 çift + 2 tek", ["balkon"], null, null, null),
            ("B1", "Çam Bungalov", "BNG", "bungalov", "Orman bahçesi", "1 çift + çekyat", ["somine", "evcil_hayvan"],
             "4821", "KayakoyB1 / zeytin2026", "https://maps.google.com/?q=36.5781,29.0892"),
            ("B2", "Kekik Bungalov", "BNG", "bungalov", "Orman bahçesi", "1 çift + çekyat", ["somine"],
             "5390", "KayakoyB2 / kekik2026", "https://maps.google.com/?q=36.5781,29.0892"),
            ("B3", "Sakız Bungalov", "BNG", "bungalov", "Orman bahçesi", "1 çift + 2 tek", ["somine", "mutfak"],
             "6174", "KayakoyB3 / sakiz2026", "https://maps.google.com/?q=36.5781,29.0892"),
            ("V1", "Taş Villa Kaya", "VIL", "kiralik_konut", "Kayaköy merkez", "2 çift + 2 tek", ["ozel_havuz", "mutfak", "somine", "balkon"],
             "7305", "VillaKaya / likya2026", "https://maps.google.com/?q=36.5742,29.0851"),
        };
        // odaIds[i] is the saved id of odalar[i]. Plan.Oda, the document rows, the task rows and
        // the iCal rows all refer to rooms by this position: 0–2 are STD, 3–4 DLX, 5 AIL, 6–8 BNG
        // and 9 the VIL unit.
        var odaIds = new long[odalar.Length];
        for (int i = 0; i < odalar.Length; i++)
        {
            var o = odalar[i];
            // sira follows the array position, starting at 1. A permit number is written only for
            // the kiralik_konut unit, and every room starts clean and on sale.
            odaIds[i] = app.Kaydet("oda", new Kayit
            {
                ["oda_no"] = o.No, ["ad"] = o.Ad, ["oda_tipi_id"] = tipIds[o.Tip], ["birim_turu"] = o.Birim,
                ["kat_blok"] = o.Kat, ["yatak_duzeni"] = o.Yatak, ["ozellikler"] = o.Ozellik, ["temizlik_durumu"] = "temiz",
                ["satisa_acik"] = 1, ["sira"] = i + 1, ["kapi_sifresi"] = o.Kapi, ["wifi_bilgisi"] = o.Wifi,
                ["konum_linki"] = o.Konum, ["izin_belge_no"] = o.Birim == "kiralik_konut" ? "48-7464-2025-000312" : null,
            }, sessiz: s);
        }
        // Parallel to odaIds: odaTipleri[i] is the type code of room i, and the reservation loop
        // uses it to pick the adult count and board type.
        string[] odaTipleri = odalar.Select(o => o.Tip).ToArray();

        // Tesis belgeleri — yangın raporu süresi dolmuş, 7464 izni ve su analizi bitmek üzere
        foreach (var b in new (string Tur, string No, long? Oda, string Kurum, string Bas, string? Bit)[]
        {
            ("turizm_isletme_belgesi", "2019-48-0156", null, "Kültür ve Turizm Bakanlığı", "2019-04-12", null),
            ("izin_7464", "48-7464-2025-000312", odaIds[9], "Muğla İl Kültür ve Turizm Müdürlüğü", BugunEkle(-340), BugunEkle(25)),
            ("isyeri_acma_ruhsati", "FTH-2019-7781", null, "Fethiye Belediyesi", "2019-03-02", null),
            ("yangin_raporu", "ITF-2025-1182", null, "Fethiye İtfaiye Müdürlüğü", BugunEkle(-371), BugunEkle(-6)),
            ("zorunlu_sigorta", "DASK-77120934 / YNG-55102", null, "Anadolu Sigorta", BugunEkle(-225), BugunEkle(140)),
            ("su_analizi", "HLK-2026-0458", odaIds[9], "Halk Sağlığı Laboratuvarı", BugunEkle(-162), BugunEkle(18)),
            ("surdurulebilir_turizm_sertifikasi", "STP-1-2025-0091", null, "Kültür ve Turizm Bakanlığı", BugunEkle(-165), BugunEkle(200)),
            ("verbis", "VERBİS kayıt", null, "KVKK Kurumu", "2021-06-30", null),
        })
        {
            // Document validity dates come from BugunEkle, so relative to each load the fire
            // report ended 6 days ago and two others end within 25 days. Only the fire report gets
            // a note, and the rows with a null end date have no expiry.
            app.Kaydet("tesis_belge", new Kayit
            {
                ["belge_turu"] = b.Tur, ["belge_no"] = b.No, ["oda_id"] = b.Oda, ["veren_kurum"] = b.Kurum,
                ["baslangic"] = b.Bas, ["bitis"] = b.Bit,
                ["notlar"] = b.Tur == "yangin_raporu" ? "Yenileme için itfaiyeye başvuruldu, kontrol randevusu bekleniyor." : null,
            }, sessiz: s);
        }

        // Yabancı misafir havuzu (ad, soyad, uyruk, dil, cinsiyet, telefon öneki)
        var yabanci = new (string Ad, string Soyad, string Uyruk, string Dil, string Cins, string Prefiks)[]
        {
            ("Hans", "Müller", "deu", "de", "erkek", "+49 151 "),
            ("Sabine", "Becker", "deu", "de", "kadin", "+49 160 "),
            ("Emma", "Schneider", "deu", "de", "kadin", "+49 172 "),
            ("James", "Wilson", "gbr", "en", "erkek", "+44 7700 "),
            ("Olivia", "Brown", "gbr", "en", "kadin", "+44 7911 "),
            ("Oliver", "Taylor", "gbr", "en", "erkek", "+44 7802 "),
            ("Dmitri", "Ivanov", "rus", "ru", "erkek", "+7 916 "),
            ("Anna", "Petrova", "rus", "ru", "kadin", "+7 925 "),
            ("Oksana", "Kovalenko", "ukr", "ru", "kadin", "+380 67 "),
            ("Lars", "de Vries", "nld", "en", "erkek", "+31 6 "),
            ("Sophie", "Martin", "fra", "en", "kadin", "+33 6 "),
            ("Ahmed", "Al Mansouri", "are", "ar", "erkek", "+971 50 "),
            ("Marco", "Rossi", "ita", "en", "erkek", "+39 347 "),
            ("Katarzyna", "Nowak", "pol", "en", "kadin", "+48 601 "),
        };
        // Cursor into the yabanci pool. KisiKaydi advances it for each foreign guest and wraps
        // around modulo the pool size, so with 14 entries the 15th foreign guest reuses entry 0,
        // with a new passport, phone and e-mail.
        int yabanciSira = 0;

        // E-posta için harf sadeleştirme
        var harf = new Dictionary<string, string>
        {
            ["ü"] = "ue", ["ö"] = "oe", ["ä"] = "ae", ["ß"] = "ss", ["Ü"] = "ue", ["Ö"] = "oe",
            ["ç"] = "c", ["ş"] = "s", ["ğ"] = "g", ["ı"] = "i", ["İ"] = "i", ["Ç"] = "c", ["Ş"] = "s", ["Ğ"] = "g",
        };

        // Rezervasyon planı: oda sırası, bugüne göre giriş günü, gece sayısı
        var planlar = new List<Plan>();
        // geçmiş konaklamalar (çıkış yapılmış)
        foreach (var (oda, bas, gece, ozel) in new (int, int, int, string?)[]
        {
            (0, -40, 3, null), (0, -25, 2, null), (0, -12, 3, null), (1, -38, 5, null), (1, -20, 4, null),
            (1, -9, 3, null), (2, -36, 2, "kara"), (2, -15, 3, null), (3, -41, 4, null), (3, -21, 3, null),
            (3, -10, 4, "kurumsal"), (4, -27, 6, null), (4, -14, 3, null), (5, -35, 4, null), (5, -18, 5, null),
            (6, -16, 4, null), (7, -29, 3, null), (8, -24, 4, null), (9, -37, 7, null), (9, -20, 5, null),
        })
        {
            // Past stays: Bas is the arrival day relative to today and Gece the number of nights,
            // so (0, -40, 3) occupies room 101 from 40 to 37 days ago. Ozel tags mark the stays
            // used later for the blacklisted guest ("kara") and the corporate billing details
            // ("kurumsal").
            planlar.Add(new Plan(oda, bas, gece, "cikis", null, ozel));
        }
        // şu an içeride olanlar
        foreach (var (oda, bas, gece, ozel) in new (int, int, int, string?)[]
        {
            (0, -2, 4, null), (1, -3, 3, "bugun_cikti"), (3, -1, 3, "kbs_bekliyor"), (4, -4, 4, null),
            (5, -2, 5, "aile"), (6, -3, 6, null), (9, -5, 8, "villa"), (7, 0, 2, "yeni_giris"),
        })
        {
            // Guests in house today. (1, -3, 3) ends exactly today (−3 + 3 = 0) and is checked out
            // below through its "bugun_cikti" tag; (7, 0, 2) arrives today and gets a check-in 40
            // minutes ago.
            planlar.Add(new Plan(oda, bas, gece, "iceride", null, ozel));
        }
        // gelecek, opsiyon, iptal ve no-show
        foreach (var (oda, bas, gece, son, kanalAdi) in new (int, int, int, string, string?)[]
        {
            (2, 0, 3, "onayli", "Telefon / WhatsApp"), (8, 0, 4, "opsiyon", "Web sitesi"), (0, 3, 3, "onayli", null),
            (0, 10, 4, "onayli", "Telefon / WhatsApp"), (1, 2, 5, "onayli", null), (1, 12, 3, "onayli", null),
            (2, 5, 2, "onayli", null), (2, 20, 4, "onayli", null), (3, 4, 3, "onayli", "Booking.com"),
            (3, 25, 5, "opsiyon_dustu", "Telefon / WhatsApp"), (4, 6, 4, "onayli", null), (4, 30, 3, "onayli", null),
            (5, 8, 3, "opsiyon", "Telefon / WhatsApp"), (6, 7, 4, "onayli", "Airbnb"), (7, 4, 5, "iptal", "Booking.com"),
            (8, 9, 3, "onayli", null), (9, 14, 7, "onayli", "Airbnb"), (7, -6, 2, "no_show", "Booking.com"),
            (8, -10, 3, "iptal_gecmis", "Telefon / WhatsApp"),
        })
        {
            // Plans whose Son is not "cikis" or "iceride" get no stay rows. A negative Bas with
            // "no_show" or "iptal_gecmis" places that no-show or cancellation in the past.
            planlar.Add(new Plan(oda, bas, gece, son, kanalAdi, null));
        }
        // Sorting by arrival offset puts past checkouts ahead of future arrivals, so the tekrar
        // queue is filled before future plans try to reuse a guest, and cikisYapanlar ends up in
        // arrival order for the invoice split. OrderBy is stable, so plans with the same offset
        // keep their list order.
        planlar = planlar.OrderBy(p => p.Bas).ToList();

        // Folyo ekstraları
        var ekstralar = new (string Tur, string Aciklama, int Miktar, decimal Fiyat)[]
        {
            ("yemek", "Akşam yemeği (2 kişi)", 1, 1800m),
            ("alkollu_icecek", "Şarap — Likya kırmızı (şişe)", 1, 1200m),
            ("minibar", "Minibar", 1, 350m),
            ("transfer", "Dalaman Havalimanı transferi", 1, 2500m),
            ("aktivite", "Ölüdeniz tekne turu (kişi)", 2, 1500m),
            ("camasir", "Çamaşır yıkama", 1, 250m),
            ("gec_cikis", "Geç çıkış (16:00)", 1, 800m),
            ("icecek", "Taze sıkma portakal suyu", 2, 120m),
            ("kahvalti", "Ekstra köy kahvaltısı", 1, 450m),
        };
        // TL value of one unit of each currency, used only by TahsilatDovizli. No nationality maps
        // to "usd" in this file.
        var kurlar = new Dictionary<string, decimal> { ["eur"] = 48.35m, ["gbp"] = 56.10m, ["usd"] = 41.70m };

        // Ids of reservations from "cikis" plans, in processing order; the invoice step at the end
        // reads this list.
        var cikisYapanlar = new List<long>();
        // Id of the guest from the "kara" plan. It is kept until after the loop and blacklisted
        // there, so the flag is set once every reservation for that guest is in place.
        long? karaListe = null;
        var tekrar = new List<long>(); // ikinci kez gelecek misafirler

        // Each iteration creates the reservation and its guest, then walks it through deposit,
        // cancellation or no-show, check-in with stays and folio items, and finally checkout with
        // payments, depending on Son and Ozel.
        foreach (Plan p in planlar)
        {
            int oda = p.Oda;
            string giris = BugunEkle(p.Bas);
            string cikis = BugunEkle(p.Bas + p.Gece);
            // An explicit channel name in the plan wins; otherwise KanalSec draws one based on the
            // room index.
            string kanalAd = p.Kanal ?? KanalSec(oda);
            Kayit kanalKaydi = kanal[kanalAd];
            // Decided by channel name, not by the channel's tur field; it only raises the chance
            // of a foreign guest from 15 to 60.
            bool ota = kanalAd is "Booking.com" or "Airbnb" or "Expedia";
            bool yabanciMi = Demo.Olasilik(ota ? 60 : 15);

            long misafirId;
            // Only future arrivals (Bas > 0) can reuse an earlier guest. They take the oldest
            // queued id (first in, first out), and each id is used at most once because it is
            // removed from the queue.
            if (p.Bas > 0 && tekrar.Count > 0 && Demo.Olasilik(20))
            {
                misafirId = tekrar[0];
                tekrar.RemoveAt(0);
            }
            else
            {
                Kayit ek;
                if (p.Ozel == "kurumsal")
                {
                    ek = new Kayit
                    {
                        ["fatura_unvan"] = "Ege Yazılım Danışmanlık Ltd. Şti.", ["vkn"] = Demo.Vkn(),
                        ["vergi_dairesi"] = "Karşıyaka", ["adres"] = "Bostanlı Mah. Cemal Gürsel Cad. No: 412 Karşıyaka / İzmir",
                    };
                }
                else
                {
                    ek = new Kayit();
                }
                // A corporate booking is always made with a Turkish-ID guest, whatever yabanciMi
                // says, and carries the billing fields in ek.
                misafirId = KisiKaydi(p.Ozel != "kurumsal" && yabanciMi, null, ek);
            }
            if (p.Ozel == "kara")
            {
                karaListe = misafirId;
            }

            string tip = odaTipleri[oda];
            // Default adults by type: 4 for the villa, 3 for the family room, 2 elsewhere. The
            // "aile" and "villa" tags below then override adults and children.
            int yetiskin = tip == "VIL" ? 4 : tip == "AIL" ? 3 : 2;
            int cocuk = 0;
            string? cocukYaslari = null;
            if (p.Ozel == "aile")
            {
                yetiskin = 2; cocuk = 2; cocukYaslari = "4, 8";
            }
            else if (p.Ozel == "villa")
            {
                yetiskin = 4; cocuk = 2; cocukYaslari = "2, 10";
            }
            else if (tip == "BNG" && Demo.Olasilik(30))
            {
                cocuk = 1;
                cocukYaslari = Demo.Sayi(3, 12).ToString(Inv);
            }

            // Only the two option states are saved as "opsiyon". Cancelled and no-show plans are
            // first saved as "onayli" and moved to their final state further down, after the
            // deposit step.
            string durum = p.Son is "opsiyon" or "opsiyon_dustu" ? "opsiyon" : "onayli";
            // Reads the channel record's tur, not the name-based ota flag, so a channel reference
            // number appears only for channels stored with tur "ota".
            string? kanalRezNo = kanalKaydi.Metin("tur") == "ota" ? Demo.Sayi(3_100_000_000, 4_999_999_999).ToString(Inv) : null;
            string gelisSaati = Demo.Sec("14:00", "15:30", "16:00", "17:30", "19:00", "21:30");
            string? ozelIstek = Demo.Olasilik(25)
                ? Demo.Sec("Bebek yatağı rica ediyoruz.", "Balayı çifti — odaya çiçek.", "Glütensiz kahvaltı.",
                    "Geç giriş (22:00 sonrası).", "Sessiz oda tercihi.", "Evcil hayvan (küçük köpek).")
                : null;
            var rez = new Kayit
            {
                ["misafir_id"] = misafirId, ["kanal_id"] = kanalKaydi.Id, ["durum"] = durum, ["kanal_rez_no"] = kanalRezNo,
                ["pansiyon_tipi"] = tip == "VIL" ? "sadece_oda" : "oda_kahvalti", ["gelis_saati"] = gelisSaati,
                ["indirim"] = 0, ["ozel_istek"] = ozelIstek,
            };
            if (durum == "opsiyon")
            {
                // An option with Son "opsiyon_dustu" gets an expiry 20 hours in the past, so it is
                // already lapsed. A same-day arrival expires in 3 hours and later arrivals in 20
                // hours.
                rez["opsiyon_bitis"] = p.Son == "opsiyon_dustu"
                    ? Zaman(Saat.Simdi.AddHours(-20))
                    : Zaman(Saat.Simdi.AddHours(p.Bas == 0 ? 3 : 20));
            }
            // Saves the reservation with a single room row in one call. The amounts read
            // afterwards (konaklama_tutari, kapora_tutari, bakiye) are not set anywhere in this
            // file, so they are whatever this save stores.
            long rezId = app.Kaydet("rezervasyon", rez, null, new[]
            {
                new Kayit
                {
                    ["oda_id"] = odaIds[oda], ["giris"] = giris, ["cikis"] = cikis, ["yetiskin"] = yetiskin,
                    ["cocuk"] = cocuk, ["cocuk_yaslari"] = cocukYaslari,
                },
            }, sessiz: s);
            // Read back straight after saving so the totals worked out on save are available; the
            // trailing ! assumes the row was just created.
            Kayit rezK = app.Bul("rezervasyon", rezId)!;

            // direkt kanalda ara sıra %5 indirim
            if (kanalKaydi.Metin("tur") == "direkt" && Demo.Olasilik(30))
            {
                // The discount is 5% of the stay amount, rounded to a multiple of 50: for 7200,
                // 360 / 50 = 7.2 is rounded to 7, giving 350. The reservation is then re-read so
                // later steps see the totals after the discount.
                app.Kaydet("rezervasyon", new Kayit { ["indirim"] = Yuvarla50(rezK.Ondalik("konaklama_tutari") * 0.05m) }, rezId, sessiz: s);
                rezK = app.Bul("rezervasyon", rezId)!;
            }

            // When the channel collects the money, no deposit is taken here, and payments are
            // recorded with method "kanal_tahsil_etti".
            bool kanalTahsil = kanalKaydi.Metin("tahsilat_modeli") == "kanal_tahsil_eder";
            Kayit misafir = app.Bul("misafir", misafirId)!;
            string? doviz = null;
            // The currency offered at checkout follows the guest's nationality. EUR and GBP
            // countries get one; every other nationality, Turkish guests included, pays in TL
            // only.
            if (misafir.Metin("uyruk") is "deu" or "nld" or "fra" or "ita")
            {
                doviz = "eur";
            }
            else if (misafir.Metin("uyruk") == "gbr")
            {
                doviz = "gbp";
            }

            // kapora: alınmış ya da vadesi yazılmış
            if (durum == "onayli" && !kanalTahsil && rezK.Ondalik("kapora_tutari") > 0 && (p.Bas <= 2 || !Demo.Olasilik(30)))
            {
                // For past or same-day arrivals the deposit is dated 5–25 days before arrival; for
                // future arrivals it is dated 0–8 days ago, so no deposit is dated after today.
                string kaporaGunu = p.Bas <= 0 ? BugunEkle(p.Bas - (int)Demo.Sayi(5, 25)) : BugunEkle(-(int)Demo.Sayi(0, 8));
                TahsilatDovizli(rezId, kaporaGunu + " " + Demo.Sec("10:12", "11:40", "14:05", "16:30") + ":00", "kapora",
                    rezK.Ondalik("kapora_tutari"), kanalAd == "Booking.com" ? "kredi_karti" : "havale_eft");
            }
            else if (durum == "onayli" && !kanalTahsil && p.Bas > 2)
            {
                // Future arrivals beyond two days that got no deposit receive a due date of
                // yesterday, tomorrow or the day after. This field is written straight through db
                // rather than app.Kaydet.
                db.Guncelle("rezervasyon", new Kayit { ["kapora_vade"] = BugunEkle(Demo.Sec(-1, 1, 2)) }, rezId);
            }

            if (p.Son is "iptal" or "iptal_gecmis")
            {
                // A cancellation of a future stay ("iptal") records a penalty of 0; a past one
                // ("iptal_gecmis") leaves the penalty null.
                app.Kaydet("rezervasyon", new Kayit
                {
                    ["durum"] = "iptal",
                    ["iptal_nedeni"] = Demo.Sec("Uçuş iptali", "Sağlık sorunu", "Tarih değişikliği — yeniden arayacak"),
                    ["iptal_cezasi"] = p.Son == "iptal" ? 0 : null,
                }, rezId, sessiz: s);
            }
            else if (p.Son == "no_show")
            {
                app.Kaydet("rezervasyon", new Kayit { ["durum"] = "no_show" }, rezId, sessiz: s);
            }
            else if (p.Son is "cikis" or "iceride")
            {
                // A new arrival is checked in 40 minutes before now. Others get one of several
                // afternoon times on the arrival date, which the KBS times below are offset from.
                string girisZamani = p.Ozel == "yeni_giris"
                    ? Zaman(Saat.Simdi.AddMinutes(-40))
                    : giris + " " + Demo.Sec("14:35", "15:10", "16:20", "17:45", "18:30") + ":00";
                // For these two tags the police notification is left pending and its time stays
                // null; every other stay is marked reported.
                bool kbsBekliyor = p.Ozel is "kbs_bekliyor" or "yeni_giris";

                var kisiler = new List<(long Id, string Yakinlik)> { (misafirId, "kendisi") };
                if (yetiskin >= 2 && Demo.Olasilik(55))
                {
                    // A spouse is added with a 55% chance when there are at least two adults. They
                    // share the main guest's surname and are foreign whenever the main guest's
                    // nationality is not "tur", which advances the foreign pool cursor and takes
                    // that entry's first name.
                    kisiler.Add((KisiKaydi(misafir.Metin("uyruk") != "tur", misafir.Metin("soyad")), "es"));
                }
                if (p.Ozel is "aile" or "villa")
                {
                    // Family and villa stays add exactly one child stay row, whatever cocuk says
                    // on the reservation row.
                    kisiler.Add((KisiKaydi(misafir.Metin("uyruk") != "tur", misafir.Metin("soyad")), "cocuk"));
                }
                foreach (var (kisiId, yakinlik) in kisiler)
                {
                    // One stay row per person, all in the same room. A reported check-in is dated
                    // 10–45 minutes after girisZamani, parsed back with Cevir.Tarih; .Value
                    // assumes the string parses.
                    app.Kaydet("konaklayan", new Kayit
                    {
                        ["rezervasyon_id"] = rezId, ["oda_id"] = odaIds[oda], ["misafir_id"] = kisiId, ["yakinlik"] = yakinlik,
                        ["giris_zamani"] = girisZamani, ["kbs_kurum"] = "emniyet",
                        ["kbs_giris_durumu"] = kbsBekliyor ? "bekliyor" : "bildirildi",
                        ["kbs_giris_zamani"] = kbsBekliyor
                            ? null
                            : Zaman(Cevir.Tarih(girisZamani).Value.AddMinutes(Demo.Sayi(10, 45))),
                    }, sessiz: s);
                }
                app.Kaydet("rezervasyon", new Kayit { ["durum"] = "giris_yapti" }, rezId, sessiz: s);

                // konaklama boyunca birkaç folyo kalemi
                int sonGun = Math.Min(p.Bas + p.Gece - 1, 0);
                if (sonGun >= p.Bas)
                {
                    long adet = Demo.Sayi(0, 3);
                    for (int j = 0; j < adet; j++)
                    {
                        var ekstra = Demo.Sec(ekstralar);
                        app.Kaydet("folyo_kalem", new Kayit
                        {
                            ["rezervasyon_id"] = rezId, ["tarih"] = BugunEkle((int)Demo.Sayi(p.Bas, sonGun)), ["tur"] = ekstra.Tur,
                            ["aciklama"] = ekstra.Aciklama, ["miktar"] = ekstra.Miktar, ["birim_fiyat"] = ekstra.Fiyat,
                        }, sessiz: s);
                    }
                }

                // Past stays check out on their departure date at 10:10–10:59. The in-house
                // "bugun_cikti" stay checks out 30 minutes before now, since its departure is
                // today.
                if (p.Son == "cikis" || p.Ozel == "bugun_cikti")
                {
                    // Re-read so that bakiye includes the folio items and deposits added above.
                    rezK = app.Bul("rezervasyon", rezId)!;
                    string cikisZamani = p.Ozel == "bugun_cikti"
                        ? Zaman(Saat.Simdi.AddSeconds(-1800))
                        : cikis + " 10:" + Demo.Sayi(10, 59).ToString(Inv) + ":00";
                    if (kanalTahsil)
                    {
                        // The whole remaining balance is recorded as collected by the channel, in
                        // TL.
                        TahsilatDovizli(rezId, cikisZamani, "kalan_odeme", rezK.Ondalik("bakiye"), "kanal_tahsil_etti");
                    }
                    else
                    {
                        // Card appears twice among three choices, so it is picked about twice as
                        // often as cash. Foreign currency is used only when the nationality gave
                        // one, and then with a 60% chance.
                        string yontem = Demo.Sec("kredi_karti", "kredi_karti", "nakit");
                        string? odemeDovizi = doviz != null && Demo.Olasilik(60) ? doviz : null;
                        TahsilatDovizli(rezId, cikisZamani, "kalan_odeme", rezK.Ondalik("bakiye"), yontem, odemeDovizi);
                    }
                    app.Kaydet("rezervasyon", new Kayit { ["durum"] = "cikis_yapti" }, rezId, sessiz: s);
                    if (p.Son == "cikis")
                    {
                        // Marks the KBS checkout as reported for every stay row of this
                        // reservation in one statement. The "bugun_cikti" stay does not reach this
                        // line, so its checkout stays unreported.
                        db.Sorgu("UPDATE `konaklayan` SET `kbs_cikis_durumu` = 'bildirildi', `kbs_cikis_zamani` = ? WHERE `rezervasyon_id` = ?",
                            cikis + " 11:35:00", rezId);
                        // Only "cikis" plans are listed, so the 20 past plans give 20 entries.
                        cikisYapanlar.Add(rezId);
                        // At most four past guests are queued for a return visit, each with a 30%
                        // chance.
                        if (tekrar.Count < 4 && Demo.Olasilik(30))
                        {
                            tekrar.Add(misafirId);
                        }
                    }
                }
                else if (kanalTahsil)
                {
                    // In-house stays on a channel that collects record the stay amount minus the
                    // discount at check-in time as an interim payment, so their balance reflects
                    // the channel's payment.
                    rezK = app.Bul("rezervasyon", rezId)!;
                    TahsilatDovizli(rezId, girisZamani, "ara_odeme",
                        rezK.Ondalik("konaklama_tutari") - rezK.Ondalik("indirim"), "kanal_tahsil_etti");
                }
            }
        }

        // İki odalı grup rezervasyonu
        long grupMisafir = KisiKaydi(false, null, new Kayit { ["notlar"] = "İki oda yan yana olsun; çocuklar için ek yastık." });
        // One reservation carrying two room rows with the same dates, rooms 201 and 202. Its
        // deposit is read from the saved row and recorded as paid two days ago.
        long grupRez = app.Kaydet("rezervasyon", new Kayit
        {
            ["misafir_id"] = grupMisafir, ["kanal_id"] = KanalId("Web sitesi"), ["durum"] = "onayli",
            ["pansiyon_tipi"] = "oda_kahvalti", ["ozel_istek"] = "Yan yana iki oda.",
        }, null, new[]
        {
            new Kayit { ["oda_id"] = odaIds[3], ["giris"] = BugunEkle(16), ["cikis"] = BugunEkle(19), ["yetiskin"] = 2, ["cocuk"] = 0 },
            new Kayit { ["oda_id"] = odaIds[4], ["giris"] = BugunEkle(16), ["cikis"] = BugunEkle(19), ["yetiskin"] = 1, ["cocuk"] = 2, ["cocuk_yaslari"] = "5, 11" },
        }, sessiz: s);
        Kayit grup = app.Bul("rezervasyon", grupRez)!;
        TahsilatDovizli(grupRez, BugunEkle(-2) + " 13:20:00", "kapora", grup.Ondalik("kapora_tutari"), "havale_eft");

        if (karaListe.HasValue)
        {
            app.Kaydet("misafir", new Kayit
            {
                ["kara_liste"] = 1, ["kara_liste_nedeni"] = "Odada hasar bırakıp hasar bedelini ödemeden ayrıldı.",
            }, karaListe, sessiz: s);
        }

        // Kat hizmetleri: geçmiş görevler kontrol edilmiş, bugünküler atanmış
        foreach (Kayit g in db.Satirlar("SELECT `id`, `tarih` FROM `oda_gorev` WHERE `durum` = 'bekliyor' AND `tarih` < ? ORDER BY `tarih`, `id`", bugun))
        {
            // Every task still pending from before today is closed as checked. Its start is set on
            // the task's own date between 11:30 and 11:55, and its end 25–55 minutes later, by one
            // of the two housekeepers.
            string baslama = Op.Gun(g["tarih"]) + " 11:" + Demo.Sayi(30, 55).ToString(Inv) + ":00";
            long atanan = Demo.Sec(kat, kat2);
            string bitis = Zaman(Cevir.Tarih(baslama).Value.AddMinutes(Demo.Sayi(25, 55)));
            app.Kaydet("oda_gorev", new Kayit
            {
                ["durum"] = "kontrol_edildi", ["atanan_id"] = atanan, ["baslama"] = baslama, ["bitis"] = bitis,
            }, g.Id, sessiz: s);
        }
        // Today's pending tasks existing at this point all go to the first housekeeper. Tasks
        // added by Op.KonaklamaIciGorevler on the next line are created after this step and are
        // not included in it.
        foreach (long gorevId in db.KolonTam("SELECT `id` FROM `oda_gorev` WHERE `durum` = 'bekliyor' AND `tarih` = ?", bugun))
        {
            app.Kaydet("oda_gorev", new Kayit { ["atanan_id"] = kat }, gorevId, sessiz: s);
        }
        Op.KonaklamaIciGorevler(app, bugun);
        // Picks the lowest-id pending in-stay cleaning or linen task for today; a result of 0 is
        // treated as no such task.
        long devamEden = db.DegerTam("SELECT `id` FROM `oda_gorev` WHERE `tur` IN ('konaklama_ici_temizlik','carsaf_havlu') AND `tarih` = ? AND `durum` = 'bekliyor' ORDER BY `id`", bugun);
        if (devamEden != 0)
        {
            var gorev = new Kayit { ["durum"] = "basladi", ["atanan_id"] = kat2 };
            gorev["baslama"] = Zaman(Saat.Simdi.AddSeconds(-900));
            app.Kaydet("oda_gorev", gorev, devamEden, sessiz: s);
        }
        // Hand-made tasks: an open fault for today, a completed urgent repair seven days ago with
        // its cost, and two future jobs, one of them already assigned.
        app.Kaydet("oda_gorev", new Kayit
        {
            ["oda_id"] = odaIds[5], ["tarih"] = bugun, ["tur"] = "ariza", ["oncelik"] = "normal", ["durum"] = "bekliyor",
            ["aciklama"] = "Klima iç ünitesi su damlatıyor (misafir bildirdi).",
        }, sessiz: s);
        app.Kaydet("oda_gorev", new Kayit
        {
            ["oda_id"] = odaIds[0], ["tarih"] = BugunEkle(-7), ["tur"] = "ariza", ["oncelik"] = "acil", ["durum"] = "tamamlandi",
            ["atanan_id"] = kat, ["baslama"] = BugunEkle(-7) + " 09:10:00", ["bitis"] = BugunEkle(-7) + " 10:05:00", ["maliyet"] = 450,
            ["aciklama"] = "Banyo gideri tıkandı, tesisatçı açtı.",
        }, sessiz: s);
        app.Kaydet("oda_gorev", new Kayit
        {
            ["oda_id"] = odaIds[1], ["tarih"] = BugunEkle(1), ["tur"] = "derin_temizlik", ["oncelik"] = "normal", ["durum"] = "bekliyor",
            ["atanan_id"] = kat2, ["aciklama"] = "Sezon sonu derin temizlik: perdeler, kilimler, cam ve fuga.",
        }, sessiz: s);
        app.Kaydet("oda_gorev", new Kayit
        {
            ["oda_id"] = odaIds[8], ["tarih"] = BugunEkle(2), ["tur"] = "bakim", ["oncelik"] = "dusuk", ["durum"] = "bekliyor",
            ["aciklama"] = "Şömine bacası temizliği (kış öncesi).",
        }, sessiz: s);

        // iCal bağlantıları — sonuncusu hata veren bağlantı
        foreach (var baglanti in new (int Oda, string Kanal, string Url, (string Uid, string Bas, string Bit, string Ozet)[]? Olaylar)[]
        {
            (0, "Booking.com", "https://ical.booking.com/v1/export?t=8f3c2a91-4d7e-4b6a-9c1e-1a2b3c4d5e6f",
             [("bk-5512873301", BugunEkle(11), BugunEkle(14), "CLOSED - Not available")]),
            (3, "Booking.com", "https://ical.booking.com/v1/export?t=27b1d0e4-9a5c-4f3e-8b2d-6c7e8f9a0b1c",
             [("bk-5512870044", BugunEkle(4), BugunEkle(7), "CLOSED - Not available")]),
            (6, "Airbnb", "https://www.airbnb.com.tr/calendar/ical/48213377.ics?s=2f9e0c4b7a1d",
             [("airbnb-HMQ2X8K5ZT", BugunEkle(12), BugunEkle(15), "Reserved")]),
            (9, "Airbnb", "https://www.airbnb.com.tr/calendar/ical/50177342.ics?s=9c4e1b2d7f3a",
             [("airbnb-HMZ7TR41PA", BugunEkle(22), BugunEkle(26), "Reserved")]),
            (7, "Airbnb", "https://www.airbnb.com.tr/calendar/ical/48213391.ics?s=0d6a3f8e2b9c", null),
        })
        {
            // Each link is saved first and then re-read, so Op.IcalIsle receives the stored record
            // with its id.
            long baglantiId = app.Kaydet("ical_baglanti", new Kayit
            {
                ["oda_id"] = odaIds[baglanti.Oda], ["kanal_id"] = KanalId(baglanti.Kanal), ["ice_aktarim_url"] = baglanti.Url, ["aktif"] = 1,
            }, sessiz: s);
            if (baglanti.Olaylar != null)
            {
                // The PRODID chosen follows the channel name. The events are turned into calendar
                // text and handed to Op.IcalIsle as if fetched from the link.
                Op.IcalIsle(app, app.Bul("ical_baglanti", baglantiId)!, IcalMetni(
                    baglanti.Kanal == "Airbnb" ? "-//Airbnb Inc//Hosting Calendar 1.0//EN" : "-//Booking.com//NONSGML Booking.com Calendar//EN",
                    baglanti.Olaylar));
                // The sync and success times are set to 25 minutes ago, after the import, so they
                // are not left at the moment of loading.
                var senkron = new Kayit();
                senkron["son_senkron"] = Zaman(Saat.Simdi.AddMinutes(-25));
                senkron["son_basarili"] = Zaman(Saat.Simdi.AddMinutes(-25));
                db.Guncelle("ical_baglanti", senkron, baglantiId);
            }
            else
            {
                // The link without events is put into an error state: last attempt 10 minutes ago,
                // last success 5 hours ago, no events fetched.
                var hata = new Kayit();
                hata["son_senkron"] = Zaman(Saat.Simdi.AddMinutes(-10));
                hata["son_basarili"] = Zaman(Saat.Simdi.AddHours(-5));
                hata["son_durum"] = "hata";
                hata["hata_mesaji"] = "HTTP 403 — Airbnb takvim adresi yenilenmiş olabilir; ilan › Müsaitlik › Takvimleri bağla bölümünden yeni adresi alın.";
                hata["cekilen_etkinlik"] = 0;
                db.Guncelle("ical_baglanti", hata, baglantiId);
            }
        }

        // Takvim blokları
        app.Kaydet("takvim_blok", new Kayit
        {
            ["oda_id"] = odaIds[4], ["baslangic"] = BugunEkle(12), ["bitis"] = BugunEkle(15), ["kaynak"] = "bakim",
            ["ozet"] = "Jakuzi motoru değişimi ve boya",
        }, sessiz: s);
        app.Kaydet("takvim_blok", new Kayit
        {
            ["oda_id"] = odaIds[9], ["baslangic"] = BugunEkle(30), ["bitis"] = BugunEkle(34), ["kaynak"] = "sahip_kullanimi",
            ["ozet"] = "Ev sahibi ailesi",
        }, sessiz: s);

        // Faturalar: son 4 çıkış faturasız; kalanların son 3'ü taslak, öncekiler kesilmiş
        List<long> faturalanacak = cikisYapanlar.Take(Math.Max(0, cikisYapanlar.Count - 4)).ToList();
        // The last four checkouts are left without an invoice, the three before them get one that
        // is not marked issued, and the rest are marked issued. With 20 checkouts, 16 are invoiced
        // and the first 13 are issued.
        for (int j = 0; j < faturalanacak.Count; j++)
        {
            long rid = faturalanacak[j];
            Kayit fr = app.Bul("rezervasyon", rid)!;
            // Op.FaturaOlustur returns the new invoice id, and the invoice is dated on the
            // reservation's checkout date.
            long faturaId = Op.FaturaOlustur(app, rid, fr.Metin("cikis_tarihi"));
            if (j < faturalanacak.Count - 3)
            {
                // An MD5 hash of "ettn" plus the reservation id gives 32 hex characters, split
                // below as 8-4-4-4-12 into a GUID-shaped value. The same id therefore produces the
                // same ettn on every load.
                string md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("ettn" + rid.ToString(Inv)))).ToLowerInvariant();
                app.Kaydet("fatura", new Kayit
                {
                    ["durum"] = "kesildi",
                    ["ettn"] = md5.Substring(0, 8) + "-" + md5.Substring(8, 4) + "-" + md5.Substring(12, 4) + "-" + md5.Substring(16, 4) + "-" + md5.Substring(20, 12),
                }, faturaId, sessiz: s);
            }
        }

        // Sistemin bugünü ± gün
        string BugunEkle(int n) => Op.GunEkle(bugun, n);

        // Throws KeyNotFoundException when no channel has exactly this name.
        long KanalId(string ad) => kanal[ad].Id;

        // Rezervasyonu olmayan odalar için kanal dağılımı (bungalov/villa Airbnb ağırlıklı)
        static string KanalSec(int oda)
        {
            // Indexes 0–5 are the hotel rooms and use the first list; bungalows and the villa use
            // the second. Repeated names weight the draw, so the first entry's name comes up 3
            // times in 9 in the first list and 2 times in 5 in the second.
            if (oda < 6)
            {
                return Demo.Sec("Booking.com", "Booking.com", "Booking.com", "Telefon / WhatsApp", "Telefon / WhatsApp",
                    "Web sitesi", "Expedia", "Likya Tur (acente)", "Kapıdan gelen");
            }
            return Demo.Sec("Airbnb", "Airbnb", "Booking.com", "Telefon / WhatsApp", "Telefon / WhatsApp");
        }

        // E-posta için harfleri sadeleştirir (ü→ue, ö→oe, ä→ae, ß→ss, Türkçe harfler Latin), küçük harfe çevirir
        string Sadelestir(string ham)
        {
            var b = new StringBuilder();
            foreach (char c in ham)
            {
                // Each character is looked up on its own; unmapped characters pass through
                // unchanged and are lowercased at the end. For "Jö.deBa" this gives "Joe.deBa",
                // then "joe.deba".
                b.Append(harf.TryGetValue(c.ToString(), out string? z) ? z : c.ToString());
            }
            return b.ToString().ToLowerInvariant();
        }

        // Misafir ekle — yabancı (pasaportlu, havuzdan sırayla) ya da TC kimlikli
        long KisiKaydi(bool yabanciMi, string? soyad = null, Kayit? ek = null)
        {
            Kayit k;
            if (yabanciMi)
            {
                // Takes the next pool entry, wrapping around. A given surname replaces the entry's
                // own, which is how a spouse or child keeps the main guest's surname.
                var (ad, varsayilanSoyad, uyruk, dil, cins, prefiks) = yabanci[yabanciSira++ % yabanci.Length];
                string soy = soyad ?? varsayilanSoyad;
                // Two capital letters followed by a seven-digit number.
                string pasaport = new string([(char)('A' + Demo.Sayi(0, 25)), (char)('A' + Demo.Sayi(0, 25))])
                    + Demo.Sayi(1_000_000, 9_999_999).ToString(Inv);
                string tel = prefiks + Demo.Sayi(1_000_000, 9_999_999).ToString(Inv);
                // Spaces are removed before simplifying, so a surname such as "de Ba" becomes
                // "deba". A number from 1 to 99 is appended to the address.
                string eposta = Sadelestir((ad + "." + soy).Replace(" ", "")) + Demo.Sayi(1, 99).ToString(Inv) + "@example.com";
                k = new Kayit
                {
                    ["ad"] = ad, ["soyad"] = soy, ["kimlik_turu"] = "pasaport", ["uyruk"] = uyruk,
                    ["dil"] = dil, ["cinsiyet"] = cins, ["belge_no"] = pasaport, ["telefon"] = tel, ["eposta"] = eposta,
                    ["dogum_tarihi"] = Demo.Tarih(-62 * 365, -24 * 365), ["dogum_yeri"] = null,
                };
            }
            else
            {
                string ad = Demo.Ad(), soy = soyad ?? Demo.Soyad();
                string tckn = Demo.Tckn(), tel = Demo.Telefon(), eposta = Demo.Eposta(ad);
                string dogum = Demo.Tarih(-62 * 365, -22 * 365);
                string yer = Demo.Il();
                string cins = Demo.Sec("kadin", "erkek");
                string baba = Demo.Sec("Mehmet", "Ahmet", "Mustafa", "Ali", "Hüseyin", "İbrahim", "Osman");
                string ana = Demo.Sec("Fatma", "Ayşe", "Emine", "Hatice", "Zeynep", "Elif");
                k = new Kayit
                {
                    ["ad"] = ad, ["soyad"] = soy, ["kimlik_turu"] = "tc_kimlik", ["uyruk"] = "tur", ["dil"] = "tr",
                    ["tckn"] = tckn, ["telefon"] = tel, ["eposta"] = eposta, ["dogum_tarihi"] = dogum,
                    ["dogum_yeri"] = yer, ["cinsiyet"] = cins, ["baba_adi"] = baba, ["ana_adi"] = ana,
                };
            }
            // The consent flags are set on both kinds of guest, and ek is merged after them, so
            // any caller-supplied extra fields are added on top of these defaults.
            k["kvkk_onay"] = 1;
            k["pazarlama_izni"] = Demo.Olasilik(40) ? 1 : 0;
            if (ek != null)
            {
                k.Birlestir(ek);
            }
            // Returns the new guest id, which callers store on reservations, stay rows or the
            // tekrar queue.
            return app.Kaydet("misafir", k, sessiz: s);
        }

        // Tahsilat yazar; döviz verilmişse tam döviz kısmı kendi kuruyla, kalanı TL olarak
        void TahsilatDovizli(long rezId, string tarih, string tur, decimal tl, string yontem, string? doviz = null)
        {
            // Zero, negative and sub-cent amounts record nothing, so callers can pass a balance
            // without checking it first.
            if (tl <= 0.009m)
            {
                return; // küsürat eşiği
            }
            // An unknown or null currency skips this branch, and the whole amount is recorded in
            // TL.
            if (doviz != null && kurlar.TryGetValue(doviz, out decimal kur))
            {
                // Example: 10000 TL in EUR at 48.35 gives 206.82, floored to 206. Those 206 EUR
                // are worth 9960.10 TL, leaving 39.90 TL for the TL record below.
                decimal dovizTutari = Math.Floor(tl / kur); // geri para vermemek için doviz aşağı yuvarlanır; farkı TL
                if (dovizTutari > 0)
                {
                    app.Kaydet("tahsilat", new Kayit
                    {
                        ["rezervasyon_id"] = rezId, ["tarih"] = tarih, ["tur"] = tur, ["yontem"] = yontem,
                        ["doviz"] = doviz, ["tutar"] = dovizTutari, ["kur"] = kur, ["aciklama"] = "Döviz ödeme",
                    }, sessiz: s);
                    tl = Op.Yuvarla(tl - dovizTutari * kur, 2);
                }
            }
            // Checked again because the foreign-currency part may leave nothing in TL.
            if (tl <= 0.009m)
            {
                return;
            }
            // The TL part is stored with rate 1 and rounded to two decimals.
            app.Kaydet("tahsilat", new Kayit
            {
                ["rezervasyon_id"] = rezId, ["tarih"] = tarih, ["tur"] = tur, ["yontem"] = yontem,
                ["doviz"] = "try", ["tutar"] = Op.Yuvarla(tl, 2), ["kur"] = 1,
            }, sessiz: s);
        }

        // Kanal takvimi biçiminde iCal metni
        static string IcalMetni(string prodid, IEnumerable<(string Uid, string Bas, string Bit, string Ozet)> olaylar)
        {
            // CRLF line endings, as iCalendar (RFC 5545) requires. Each event below takes its
            // all-day dates from "yyyy-MM-dd" strings with the dashes removed, so "2025-06-11"
            // becomes "20250611"; DTEND is exclusive in that standard, so it holds the checkout
            // day.
            var sb = new StringBuilder("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:" + prodid + "\r\n");
            foreach (var (uid, basTarih, bitTarih, ozet) in olaylar)
            {
                sb.Append("BEGIN:VEVENT\r\nUID:").Append(uid)
                  .Append("\r\nDTSTART;VALUE=DATE:").Append(basTarih.Replace("-", ""))
                  .Append("\r\nDTEND;VALUE=DATE:").Append(bitTarih.Replace("-", ""))
                  .Append("\r\nSUMMARY:").Append(ozet)
                  .Append("\r\nEND:VEVENT\r\n");
            }
            return sb.Append("END:VCALENDAR\r\n").ToString();
        }
    }

    /// <summary>
    /// One planned reservation. Oda indexes odalar, odaIds and odaTipleri; Bas is the arrival day
    /// relative to today and Gece the number of nights; Son is the final state to reach; Kanal is a
    /// fixed channel name or null to draw one; Ozel is an optional scenario tag checked inside the
    /// loop.
    /// </summary>
    private sealed record Plan(int Oda, int Bas, int Gece, string Son, string? Kanal, string? Ozel);
}
