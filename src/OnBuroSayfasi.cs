/*
 * Builds the front-desk page as a tab bar over three views: arrivals with the check-in form,
 * in-house guests with check-out, and the KBS notification queue. Ciz reads the "id" and "sekme"
 * page parameters, picks the tab and hands a shared vertical stack to one builder. A per-context
 * Durum keeps typed-in people and the last error across rebuilds. Button handlers write to that
 * Durum or to the context parameters and then call b.Yenile or Git, so each action ends in a fresh
 * drawing. Check-in rows pass through KisileriHazirla before Op.Checkin, and queue entries can be
 * marked in one database call or exported to CSV or XML.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CY.Veri;
using CY.Arayuz;

namespace OdaPano;

/// <summary>Ön büro — check-in, check-out, KBS kuyruğu.</summary>
public static class OnBuroSayfasi
{
    /// <summary>
    /// Invariant culture keeps ids, dates and file names in the same text form whatever the user's
    /// locale is.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Sayfa yeniden kurulsa da seçili rezervasyon için girilen kişileri ve son hatayı tutar.</summary>
    sealed class Durum
    {
        /// <summary>
        /// Reservation the stored people belong to; Ciz clears the other two fields whenever the
        /// page id differs from this value.
        /// </summary>
        public long RezId { get; set; }
        /// <summary>
        /// Null means CheckinFormu builds a fresh list from the reservation; a list is kept after
        /// MRZ, +1 or a failed check-in.
        /// </summary>
        public List<Kayit> Kisiler { get; set; }
        /// <summary>
        /// Message shown in red at the top of the people card; set by a refused or failed check-in,
        /// cleared by the MRZ button and after success.
        /// </summary>
        public string Hata { get; set; }
    }

    /// <summary>
    /// Keyed by the page context object, so an entry lives only as long as that context;
    /// GetOrCreateValue gives a default Durum (RezId 0, nulls) on first use.
    /// </summary>
    static readonly ConditionalWeakTable<SayfaBaglami, Durum> Durumlar = new();

    /// <summary>
    /// Keys are the stored codes and values the labels in the select; "tc_kimlik" is the fallback
    /// code wherever a type is missing.
    /// </summary>
    static readonly Dictionary<string, string> KimlikTurleri = new()
    {
        ["tc_kimlik"] = "T.C. kimlik", ["pasaport"] = "Pasaport",
        ["yabanci_kimlik"] = "Yabancı kimlik", ["mavi_kart"] = "Mavi kart",
    };

    /// <summary>
    /// "kendisi" is the default for the first person and "es" for every added person.
    /// </summary>
    static readonly Dictionary<string, string> Yakinlik = new()
    {
        ["kendisi"] = "Rezervasyon sahibi", ["es"] = "Eşi", ["cocuk"] = "Çocuğu",
        ["akraba"] = "Akrabası", ["arkadas"] = "Arkadaşı", ["diger"] = "Diğer",
    };

    /// <summary>
    /// Turns a code-to-label dictionary into select items in the dictionary's enumeration order.
    /// </summary>
    static IEnumerable<SecimOgesi> Secenekler(IReadOnlyDictionary<string, string> d) =>
        d.Select(kv => new SecimOgesi(kv.Key, kv.Value));

    /// <summary>
    /// Decides reservation and tab from the parameters, syncs the saved state and lets exactly one
    /// tab builder fill the body.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        string bugun = Tr.Bugun();
        string idMetni = Op.Metin(b.Al("id", ""));
        // A missing or non-numeric id becomes 0, which means no reservation and leaves rez null.
        long id = Cevir.SayisalMi(idMetni) ? Cevir.Tam(idMetni) : 0;
        string sekme = Op.Metin(b.Al("sekme", ""));
        Kayit rez = id != 0 ? app.Bul("rezervasyon", id) : null;
        // With a reservation but no tab, a guest already checked in ("giris_yapti") opens
        // check-out; any other status opens check-in.
        if (rez is not null && sekme.Length == 0)
            sekme = rez.Metin("durum") == "giris_yapti" ? "cikis" : "giris";
        // Any unknown tab value falls back to check-in.
        if (sekme is not ("giris" or "cikis" or "kbs")) sekme = "giris";
        // Minutes after which a queue entry counts as late, from the "kbs_uyari_dk" setting with
        // 60 as default.
        int limit = (int)Op.AyarSayi(app, "kbs_uyari_dk", 60);

        Durum durum = Durumlar.GetOrCreateValue(b);
        // Switching to another reservation, including to none (0), drops the people and error of
        // the previous one so a form never shows someone else's guests.
        if (durum.RezId != id) { durum.RezId = id; durum.Kisiler = null; durum.Hata = null; }

        // Counted only for the tab label; Kbs fetches the queue again itself.
        int bekleyen = Op.KbsKuyruk(app).Count;
        // The check-in tab keeps the id only for an opsiyon or onayli reservation; otherwise the
        // id is null and Git leaves it out. Check-out and KBS tabs carry no id, so moving to them
        // clears the selection and the saved Durum on the next Ciz.
        var sekmeCubugu = Ui.Segment(new (string, bool, Action)[]
        {
            ("Check-in", sekme == "giris", () => Git(b, new { sekme = "giris", id = id != 0 && rez is not null
                && rez.Metin("durum") is "opsiyon" or "onayli" ? (long?)id : null })),
            ("Check-out", sekme == "cikis", () => Git(b, new { sekme = "cikis" })),
            ($"KBS kuyruğu ({bekleyen})", sekme == "kbs", () => Git(b, new { sekme = "kbs" })),
        });

        // Tab bar is the first child with 16 spacing; the chosen builder appends its cards below
        // it.
        var govde = Ui.Dikey(16, sekmeCubugu);
        if (sekme == "giris") Giris(app, b, govde, rez, id, durum, bugun);
        else if (sekme == "cikis") Cikis(app, b, govde, id, bugun);
        else Kbs(app, b, govde, limit);

        // The occupancy-calendar button goes into the page's action area, outside the body stack.
        var icerik = new SayfaIcerigi(govde);
        icerik.Aksiyonlar.Add(Ui.Buton("Doluluk takvimi", "hayalet", "izgara",
            () => Gezgin.Sayfa("doluluk")));
        return icerik;
    }

    /// <summary>
    /// Replaces every parameter rather than merging, keeping only non-null properties of the
    /// anonymous object, then reloads; anything not passed, such as "ek", is lost. Example: new {
    /// sekme = "giris", id = (long?)null } leaves only sekme=giris.
    /// </summary>
    static void Git(SayfaBaglami b, object parametreler)
    {
        b.Parametreler.Clear();
        // A null result from MetinSozlugu is treated as no parameters.
        foreach (var kv in Gezgin.MetinSozlugu(parametreler) ?? new Dictionary<string, string>())
            if (kv.Value is not null) b.Parametreler[kv.Key] = kv.Value;
        b.Yenile();
    }

    /// <summary>
    /// Comma-joined display names of the rooms on the reservation's lines, in line order.
    /// </summary>
    static string OdaAdlari(Uygulama app, long rid) =>
        string.Join(", ", app.Kalemler("rezervasyon", rid).Select(k => app.GorunumAdi("oda", k.Tam("oda_id"))));

    /// <summary>Her kişinin MRZ'sini çözüp alanlarını doldurur (MRZ kipinde mevcut değerlerin üzerine yazar);
    /// ayrıca TCKN ya da belge no ile kayıtlı misafiri bulur.</summary>
    static void KisileriHazirla(Uygulama app, List<Kayit> kisiler, bool mrzKipi)
    {
        // Rows are changed in place; helper keys starting with "_" travel beside the form fields
        // and only feed the badges.
        foreach (var satir in kisiler)
        {
            // MRZ is parsed only when text is present and MrzCoz returns a result; empty text or a
            // failed parse removes any stale "_mrz".
            if (Op.Metin(satir["mrz_ham"]).Length > 0 && Op.MrzCoz(satir.Metin("mrz_ham")) is { } mrz)
            {
                // In MRZ mode (the "MRZ çöz" button) decoded values overwrite the fields; in
                // check-in mode only empty fields are filled, so manual edits survive. Null
                // decoded values become empty strings.
                foreach (var (alan, deger) in new Dictionary<string, string>
                {
                    ["ad"] = mrz.Ad, ["soyad"] = mrz.Soyad, ["belge_no"] = mrz.BelgeNo,
                    ["uyruk"] = mrz.Uyruk, ["dogum_tarihi"] = mrz.DogumTarihi, ["cinsiyet"] = mrz.Cinsiyet,
                })
                    if (Op.Metin(satir[alan]).Length == 0 || mrzKipi) satir[alan] = deger ?? string.Empty;
                // After an MRZ read the type cannot stay a Turkish ID: missing or "tc_kimlik"
                // becomes "pasaport", while other types such as "mavi_kart" are kept.
                satir["kimlik_turu"] = (satir.MetinVeyaNull("kimlik_turu") ?? "tc_kimlik") == "tc_kimlik" ? "pasaport" : satir["kimlik_turu"];
                // The decoded result is stored for the check-mark badges drawn by CheckinFormu.
                satir["_mrz"] = mrz;
            }
            else satir.Remove("_mrz");

            // Exactly one lookup key is sent: TCKN for Turkish ID cards, belge_no for every other
            // type, the other argument being null.
            bool tckn = satir.Metin("kimlik_turu") == "tc_kimlik";
            Kayit bulunan = Op.MisafirBul(app, tckn ? satir.Metin("tckn") : null,
                                                !tckn ? satir.Metin("belge_no") : null);
            if (bulunan is not null)
            {
                // Boş kalan alanlar kayıtlı misafirden alınır.
                foreach (string alan in new[] { "ad", "soyad", "dogum_tarihi", "cinsiyet",
                                                "baba_adi", "ana_adi", "uyruk" })
                    if (Op.Metin(satir[alan]).Length == 0 && !bulunan.Bos(alan))
                        satir[alan] = bulunan.Metin(alan);
                // Kept for the visit-count and blacklist badges; identity fields (type, TCKN,
                // document number) are never copied from the stored guest.
                satir["_bulunan"] = bulunan;
            }
            else satir.Remove("_bulunan");
        }
    }

    // ---------------- check-in ----------------

    static void Giris(Uygulama app, SayfaBaglami b, Yigin govde, Kayit rez, long id,
                              Durum durum, string bugun)
    {
        // Only opsiyon or onayli reservations get the form; any other selected reservation gets a
        // warning above the arrival lists.
        if (rez is not null && rez.Metin("durum") is "opsiyon" or "onayli")
        {
            CheckinFormu(app, b, govde, rez, id, durum, bugun);
            return;
        }

        // Warning shows the status through its display label, not the raw code.
        if (rez is not null)
            govde.Children.Add(Ui.Uyari($"Bu rezervasyonda check-in yapılamaz (durum: {app.Goster("rezervasyon", "durum", rez["durum"])}).", "uyari"));

        // Row check-in buttons need write permission on reservations.
        bool yazabilir = app.Kimlik.Izin("rezervasyon", "yaz");
        // Arrivals due today or earlier that are still opsiyon/onayli, oldest first. Dates here
        // and below are compared as text, which matches date order only for fixed-width year-first
        // values.
        var bugunGelecekler = app.Listele("rezervasyon",
            new Kosul { ["giris_tarihi <="] = bugun, ["durum"] = new[] { "opsiyon", "onayli" } }, "giris_tarihi ASC, id ASC");
        var satirlar = new List<object[]>();
        foreach (var k in bugunGelecekler)
        {
            // Copied to a local so each row's lambdas capture their own id.
            long rid = k.Id;
            // Late arrivals get a "giriş günü geçti" badge; the person count adds before
            // concatenating (2 + 1 + " kişi" gives "3 kişi"); arrival time keeps its first five
            // characters ("14:30:00" gives "14:30"). The button reloads with this id on the
            // check-in tab, which sends Ciz into CheckinFormu.
            satirlar.Add(new object[]
            {
                string.CompareOrdinal(k.Metin("giris_tarihi"), bugun) >= 0
                    ? Ui.Baglanti(k.Metin("rez_no"), () => Gezgin.Ac("rezervasyon", rid))
                    : Ui.Dikey(2, Ui.Baglanti(k.Metin("rez_no"), () => Gezgin.Ac("rezervasyon", rid)),
                        Ui.Rozet("giriş günü geçti", "turuncu", true)),
                app.GorunumAdi("misafir", k.Tam("misafir_id")),
                OdaAdlari(app, rid),
                k.Tam("yetiskin") + k.Tam("cocuk") + " kişi",
                app.GorunumAdi("kanal", k.Tam("kanal_id")),
                k.Bos("gelis_saati") ? "—" : Tr.AltMetin(k.Metin("gelis_saati"), 0, 5),
                k.Bool("kapora_alindi") ? Ui.Rozet("Kapora tamam", "yesil", true)
                                        : Ui.Rozet("Kapora yok", "sari", true),
                yazabilir ? Ui.Buton("Check-in", "ana", "giris",
                    () => Git(b, new { id = rid, sekme = "giris" })) : null,
            });
        }
        // Card title carries the number of listed arrivals.
        govde.Children.Add(Ui.Kart(Ui.Tablo(new[]
        {
            new TabloSutunu("Rez."), new TabloSutunu("Misafir", Genislik: "2*"), new TabloSutunu("Oda", Genislik: "2*"),
            new TabloSutunu("Kişi"), new TabloSutunu("Kanal", Genislik: "*"), new TabloSutunu("Geliş"),
            new TabloSutunu("Kapora"), new TabloSutunu(""),
        }, satirlar, bosMetin: "Bugün beklenen giriş yok.", kaydirilabilir: true),
            $"Bugün gelenler ({bugunGelecekler.Count})"));

        // Giriş öncesi bilgi — konum, Wi-Fi, kapı şifresi — WhatsApp'la gider.
        string yarin = Op.GunEkle(bugun, 1);
        // Tomorrow's arrivals match the date exactly, with the same two statuses.
        var yarinSatirlar = new List<object[]>();
        foreach (var k in app.Listele("rezervasyon",
            new Kosul { ["giris_tarihi"] = yarin, ["durum"] = new[] { "opsiyon", "onayli" } }, "id ASC"))
        {
            // A missing guest yields an empty Kayit, so phone and language read as empty.
            var m = app.Bul("misafir", k.Tam("misafir_id")) ?? new Kayit();
            // The last template for the "giris_oncesi_bilgi" event wins; with none the cell shows
            // "—".
            var taslak = Op.RezSablonlari(app, k).LastOrDefault(s => s.Metin("olay") == "giris_oncesi_bilgi");
            object gonder = "—";
            if (taslak is not null)
            {
                // Template text is filled with the reservation's variables and wrapped in a
                // WhatsApp link for the guest phone, opened only on click.
                string adres = Op.WaLink(m.MetinVeyaNull("telefon"),
                    Op.MesajDoldur(taslak.Metin("metin"), Op.MesajDegiskenler(app, k)));
                gonder = Ui.Buton("Giriş bilgisi gönder", "basari", "mesaj", () => Ileti.Baglanti(adres));
            }
            // Language code defaults to "tr"; a code missing from Op.Diller shows an empty cell.
            yarinSatirlar.Add(new object[]
            {
                k.Metin("rez_no"), app.GorunumAdi("misafir", k.Tam("misafir_id")),
                OdaAdlari(app, k.Id),
                Op.Diller.TryGetValue(m.MetinVeyaNull("dil") ?? "tr", out var dilAdi) ? dilAdi : string.Empty,
                gonder,
            });
        }
        govde.Children.Add(Ui.Kart(Ui.Tablo(new[]
        {
            new TabloSutunu("Rez."), new TabloSutunu("Misafir", Genislik: "2*"), new TabloSutunu("Oda", Genislik: "2*"),
            new TabloSutunu("Dil"), new TabloSutunu("WhatsApp"),
        }, yarinSatirlar, bosMetin: "Yarın giriş yok."),
            "Yarın gelecekler — giriş öncesi bilgi (konum, Wi-Fi, kapı şifresi)"));
    }

    /// <summary>
    /// Draws the summary, per-person cards and actions; nothing is saved until the check-in button
    /// runs.
    /// </summary>
    static void CheckinFormu(Uygulama app, SayfaBaglami b, Yigin govde, Kayit rez, long id,
                                     Durum durum, string bugun)
    {
        // Reservation lines; their rooms feed both the room select and the default room of each
        // person.
        var odalar = app.Kalemler("rezervasyon", id);
        // Each room appears once as an option whose value is the room id in invariant text.
        var odaSecenekleri = odalar.Select(kl => kl.Tam("oda_id")).Distinct()
            .Select(o => new SecimOgesi(o.ToString(Inv), app.GorunumAdi("oda", o))).ToList();
        var misafir = app.Bul("misafir", rez.Tam("misafir_id")) ?? new Kayit();
        // "ek" counts extra people added with +1; a missing parameter reads as "0".
        int ek = (int)Cevir.Tam(Op.Metin(b.Al("ek", "0")));
        // Kişi sayısı: rezervasyonun kişi sayısı; +1 ile bir fazlası eklenebilir.
        int kisiSayisi = (int)Math.Max(1, rez.Tam("yetiskin") + rez.Tam("cocuk")) + ek;

        // Düzenlenen kişiler sayfa durumunda saklanır; ilk açılışta rezervasyon sahibi ilk kişi olur.
        var kisiler = durum.Kisiler ?? new List<Kayit>();
        // First render copies the reservation owner into person 0 and surname, document type and
        // nationality into the others, relation "es". After +1 the shorter stored list is padded
        // with such rows; a stored list longer than the target is kept as is.
        if (kisiler.Count == 0)
            for (int i = 0; i < kisiSayisi; i++)
            {
                var kisi = i == 0
                    ? new Kayit { ["ad"] = misafir.Metin("ad"), ["soyad"] = misafir.Metin("soyad"),
                        ["kimlik_turu"] = misafir.MetinVeyaNull("kimlik_turu") ?? "tc_kimlik",
                        ["tckn"] = misafir.Metin("tckn"), ["belge_no"] = misafir.Metin("belge_no"),
                        ["uyruk"] = misafir.MetinVeyaNull("uyruk") ?? "tur",
                        ["dogum_tarihi"] = misafir.Metin("dogum_tarihi"), ["cinsiyet"] = misafir.Metin("cinsiyet"),
                        ["baba_adi"] = misafir.Metin("baba_adi"), ["ana_adi"] = misafir.Metin("ana_adi"),
                        ["yakinlik"] = "kendisi" }
                    : new Kayit { ["ad"] = "", ["soyad"] = misafir.Metin("soyad"),
                        ["kimlik_turu"] = misafir.MetinVeyaNull("kimlik_turu") ?? "tc_kimlik",
                        ["uyruk"] = misafir.MetinVeyaNull("uyruk") ?? "tur",
                        ["yakinlik"] = "es" };
                kisi["oda_id"] = odalar.Count > 0 ? odalar[Math.Min(i, odalar.Count - 1)].Metin("oda_id") : "";
                kisiler.Add(kisi);
            }
        else if (kisiler.Count < kisiSayisi)
            while (kisiler.Count < kisiSayisi)
                kisiler.Add(new Kayit { ["ad"] = "", ["soyad"] = misafir.Metin("soyad"),
                    ["kimlik_turu"] = misafir.MetinVeyaNull("kimlik_turu") ?? "tc_kimlik",
                    ["uyruk"] = misafir.MetinVeyaNull("uyruk") ?? "tur", ["yakinlik"] = "es",
                    ["oda_id"] = odalar.Count > 0 ? odalar[Math.Min(kisiler.Count, odalar.Count - 1)].Metin("oda_id") : "" });

        // Read-only summary: status badge, dates with night count, adults and children, and money
        // totals in ₺.
        var ozet = Ui.TanimListesi(
            ("Rezervasyon", Ui.Yatay(8, Ui.Baglanti(rez.Metin("rez_no"), () => Gezgin.Ac("rezervasyon", id)),
                                        Ui.SecimRozeti(app, "rezervasyon", "durum", rez["durum"]))),
            ("Misafir", app.GorunumAdi("misafir", rez.Tam("misafir_id"))),
            ("Oda", OdaAdlari(app, id)),
            ("Tarih", Tr.TarihBicim(rez["giris_tarihi"]) + " – " + Tr.TarihBicim(rez["cikis_tarihi"])
                     + " (" + rez.Tam("gece") + " gece)"),
            ("Kişi", rez.Tam("yetiskin") + " yetişkin" + (rez.Tam("cocuk") > 0 ? ", " + rez.Tam("cocuk") + " çocuk" : "")),
            ("Hesap", "Toplam " + Tr.ParaBicim(rez.Ondalik("genel_toplam"), "₺") + " · ödenen " + Tr.ParaBicim(rez.Ondalik("odenen"), "₺")
                      + " · bakiye " + Tr.ParaBicim(rez.Ondalik("bakiye"), "₺")));
        govde.Children.Add(Ui.Kart(ozet, "Check-in: " + rez.Metin("rez_no")));

        // Card content order: error, warnings, one section per person, then buttons.
        var konaklayanlar = Ui.Dikey(14);
        // Error from the last failed or refused check-in attempt.
        if (!string.IsNullOrEmpty(durum.Hata)) konaklayanlar.Children.Add(Ui.Uyari(durum.Hata, "hata"));
        var uyarilar = new List<string>();
        // Every room on the reservation not marked "temiz" adds a warning; rooms not found are
        // skipped.
        foreach (var o in odalar)
        {
            var oda = app.Bul("oda", o.Tam("oda_id"));
            if (oda is not null && oda.Metin("temizlik_durumu") != "temiz")
                uyarilar.Add("Oda " + oda.Metin("oda_no") + " henüz hazır değil (" + app.Goster("oda", "temizlik_durumu", oda["temizlik_durumu"]) + ").");
        }
        // Warns when a deposit amount exists but was not received.
        if (rez.Ondalik("kapora_tutari") > 0 && !rez.Bool("kapora_alindi"))
            uyarilar.Add("Kapora alınmamış (" + Tr.ParaBicim(rez.Ondalik("kapora_tutari"), "₺") + ").");
        // All warnings share one banner; they do not stop the check-in button.
        if (uyarilar.Count > 0) konaklayanlar.Children.Add(Ui.Uyari(string.Join(" ", uyarilar), "uyari"));

        // Kişi kartı: oda, ad, soyad, kimlik, doğum, ana-baba, pasaport≡MRZ. Doldurup check-in'de toplu kaydedilir.
        var okuyucular = new List<Func<Kayit>>();
        // Each card's controls are captured by a reader closure, so values are taken when a button
        // is clicked, not while drawing.
        for (int i = 0; i < kisiler.Count; i++)
        {
            var kisi = kisiler[i];
            var rozetler = new WrapPanel();
            void rozetEkle(string metin, string renk)
            {
                var r = Ui.Rozet(metin, renk, true);
                r.Margin = new Thickness(0, 0, 6, 4);
                rozetler.Children.Add(r);
            }
            // Badges appear only after KisileriHazirla ran and its rows were stored, that is after
            // a button press.
            if (kisi["_bulunan"] is Kayit onceki)
            {
                rozetEkle("Kayıtlı misafir · " + onceki.Tam("konaklama_sayisi") + " konaklama", "mavi");
                // Blacklist is flagged only when "kara_liste" equals 1, with a placeholder when no
                // reason is stored.
                if (onceki.Tam("kara_liste") == 1)
                    rozetEkle("KARA LİSTE: " + (onceki.MetinVeyaNull("kara_liste_nedeni") ?? "neden yazılmamış"), "kirmizi");
            }
            if (kisi["_mrz"] is MrzSonucu mrz)
            {
                foreach (var (yol, etiket) in new[] { ("belge", "Belge no"), ("dogum", "Doğum tarihi"),
                                                      ("gecerlilik", "Son geçerlilik"), ("genel", "Genel") })
                {
                    // Kontroller is indexed by these four keys; each check becomes a green ✓ or
                    // red ✗ badge.
                    bool ok = mrz.Kontroller[yol];
                    rozetEkle(etiket + (ok ? " ✓" : " ✗"), ok ? "yesil" : "kirmizi");
                }
                // Expiry earlier than today as text gives an extra red badge.
                if (mrz.SonGecerlilik is not null && string.CompareOrdinal(mrz.SonGecerlilik, bugun) < 0)
                    rozetEkle("Pasaportun süresi dolmuş", "kirmizi");
            }

            var tur = Ui.Secim("Kimlik belgesi", Secenekler(KimlikTurleri), kisi.MetinVeyaNull("kimlik_turu") ?? "tc_kimlik");
            var tckn = Ui.Metin("T.C. kimlik no", kisi.Metin("tckn"), null, false, null, null, 11);
            var belge = Ui.Metin("Pasaport / belge no", kisi.Metin("belge_no"));
            var uyruk = Ui.Secim("Uyruk", Secenekler(Op.Ulkeler), kisi.MetinVeyaNull("uyruk") ?? "tur");
            var ad = Ui.Metin("Ad", kisi.Metin("ad"));
            var soyad = Ui.Metin("Soyad", kisi.Metin("soyad"));
            // Stored text date is converted for the date picker; the reader writes it back as
            // yyyy-MM-dd.
            var dogum = Ui.Tarih("Doğum tarihi", Cevir.Tarih(kisi.MetinVeyaNull("dogum_tarihi")));
            var cinsiyet = Ui.Secim("Cinsiyet", new[] { new SecimOgesi("kadin", "Kadın"), new SecimOgesi("erkek", "Erkek") },
                kisi.MetinVeyaNull("cinsiyet"), "Seçiniz…");
            var baba = Ui.Metin("Baba adı", kisi.Metin("baba_adi"));
            var anne = Ui.Metin("Ana adı", kisi.Metin("ana_adi"));
            var oda = Ui.Secim("Oda", odaSecenekleri, kisi.MetinVeyaNull("oda_id"));
            // Falls back to "kendisi" for the first person and "es" for the rest when nothing is
            // stored.
            var yakinlik = Ui.Secim("Yakınlık", Secenekler(Yakinlik),
                kisi.MetinVeyaNull("yakinlik") ?? (i > 0 ? "es" : "kendisi"));
            var mrzKutu = Ui.UzunMetin("Pasaport MRZ (okuyucuyu bu alana okutun — 2 satır × 44 karakter)",
                kisi.Metin("mrz_ham"));
            // Fixed-width font keeps MRZ characters in columns; the minimum height fits the two
            // lines.
            mrzKutu.Kutu.FontFamily = new FontFamily("Consolas");
            mrzKutu.Kutu.MinHeight = 48;

            Yigin kart = Ui.Dikey(8);
            if (rozetler.Children.Count > 0) kart.Children.Add(rozetler);
            kart.Children.Add(Ui.Form(
                (tur, AlanGenisligi.Ceyrek), (tckn, AlanGenisligi.Ceyrek), (belge, AlanGenisligi.Ceyrek),
                (uyruk, AlanGenisligi.Ceyrek), (ad, AlanGenisligi.Ceyrek), (soyad, AlanGenisligi.Ceyrek),
                (dogum, AlanGenisligi.Ceyrek), (cinsiyet, AlanGenisligi.Ceyrek), (baba, AlanGenisligi.Ceyrek),
                (anne, AlanGenisligi.Ceyrek), (oda, AlanGenisligi.Ceyrek), (yakinlik, AlanGenisligi.Ceyrek),
                (mrzKutu, AlanGenisligi.Tam)));
            konaklayanlar.Children.Add(Ui.Bolum(i + 1 + ". kişi", kart));

            // The reader returns a fresh Kayit without "_" keys, so KisileriHazirla recomputes
            // badges each time; an empty type select reads as "tc_kimlik", other empty selects as
            // "".
            okuyucular.Add(() => new Kayit
            {
                ["kimlik_turu"] = tur.SeciliDeger ?? "tc_kimlik",
                ["tckn"] = Op.Metin(tckn.Deger), ["belge_no"] = Op.Metin(belge.Deger),
                ["uyruk"] = uyruk.SeciliDeger ?? "",
                ["ad"] = Op.Metin(ad.Deger), ["soyad"] = Op.Metin(soyad.Deger),
                ["dogum_tarihi"] = dogum.Deger?.ToString("yyyy-MM-dd", Inv) ?? "",
                ["cinsiyet"] = cinsiyet.SeciliDeger ?? "",
                ["baba_adi"] = Op.Metin(baba.Deger), ["ana_adi"] = Op.Metin(anne.Deger),
                ["oda_id"] = oda.SeciliDeger ?? "",
                ["yakinlik"] = yakinlik.SeciliDeger ?? "",
                ["mrz_ham"] = Op.Metin(mrzKutu.Deger),
            });
        }
        // Form actions need write permission on both stay records and reservations; otherwise only
        // the print button is shown.
        bool yazabilir = app.Kimlik.Izin("konaklayan", "yaz") && app.Kimlik.Izin("rezervasyon", "yaz");

        // Runs every reader, giving the current values of all cards in card order.
        Func<List<Kayit>> kisileriOku = () => okuyucular.Select(f => f()).ToList();

        // Overwrites fields from MRZ, stores the rows and reloads so cards show filled values and
        // badges.
        var mrzCozBtn = Ui.Buton("MRZ çöz / kayıtlı misafiri bul", "ikincil", "ara", () =>
        {
            var okunan = kisileriOku();
            KisileriHazirla(app, okunan, mrzKipi: true);
            durum.Kisiler = okunan;
            durum.Hata = null;
            b.Yenile();
        });
        // Rows are read and stored before the permission check, so typed data survives a refusal
        // or a failed save.
        var checkinBtn = Ui.Buton("Check-in yap", "ana", "giris", () =>
        {
            var okunan = kisileriOku();
            KisileriHazirla(app, okunan, mrzKipi: false);
            durum.Kisiler = okunan;
            if (!yazabilir)
            {
                durum.Hata = "Bu işlem için yetkiniz yok. Yöneticinizle görüşün.";
                b.Yenile();
                return;
            }
            try
            {
                // Saves the prepared people; on success state is cleared and the KBS tab opened,
                // where the new entries wait to be marked.
                Op.Checkin(app, id, okunan);
                app.Bildir("basari", rez.Metin("rez_no") + " check-in yapıldı. KBS giriş bildirimini yapıp kuyruktan \"bildirildi\" işaretleyin.");
                KayitIslemleri.Duyur("rezervasyon", id);
                KayitIslemleri.Duyur("konaklayan", 0);
                durum.Kisiler = null;
                durum.Hata = null;
                Git(b, new { sekme = "kbs" });
            }
            catch (Hata ex)
            {
                // Only Hata exceptions are caught; the message is shown at the top of the card
                // after reload.
                durum.Hata = Op.HataMetni(ex);
                b.Yenile();
            }
        });
        // Saves current values first, then raises "ek" directly in the parameters so id and tab
        // stay; the next draw pads the list by one row.
        var ekleBtn = Ui.Buton("+1 kişi", "hayalet", "ekle", () =>
        {
            durum.Kisiler = kisileriOku();
            b.Parametreler["ek"] = (ek + 1).ToString(Inv);
            b.Yenile();
        });
        var kartBtn = Ui.Buton("Kayıt kartı", "hayalet", "yazdir", () => Gezgin.Yazdir("rezervasyon", id, "kayit-karti"));

        var dugmeler = new WrapPanel();
        // Without write permission only the registration-card print button remains.
        foreach (FrameworkElement d in yazabilir
                     ? new FrameworkElement[] { mrzCozBtn, checkinBtn, ekleBtn, kartBtn }
                     : new FrameworkElement[] { kartBtn })
        {
            d.Margin = new Thickness(0, 0, 8, 4);
            dugmeler.Children.Add(d);
        }
        konaklayanlar.Children.Add(dugmeler);

        govde.Children.Add(Ui.Kart(konaklayanlar, "Konaklayanlar (KBS için her kişi)"));
        var ipucu = Ui.Ipucu("T.C. vatandaşında kimlik numarası algoritmayla doğrulanır; yabancıda belge no, uyruk ve doğum tarihi zorunludur. Pasaport okuyucu (klavye emülasyonlu) MRZ'yi metin alanına yazar; \"MRZ çöz\" kontrol hanelerini doğrular ve alanları doldurur. Daha önce gelen misafir TCKN ya da belge no ile bulunur.");
        ipucu.TextWrapping = TextWrapping.Wrap;
        govde.Children.Add(ipucu);
    }

    // ---------------- check-out ----------------

    static void Cikis(Uygulama app, SayfaBaglami b, Yigin govde, long id, string bugun)
    {
        // Every checked-in reservation, earliest departure first.
        var icerideki = app.Listele("rezervasyon", new Kosul { ["durum"] = "giris_yapti" },
            "cikis_tarihi ASC, id ASC");
        bool yazabilir = app.Kimlik.Izin("rezervasyon", "yaz");

        var satirlar = new List<object[]>();
        foreach (var k in icerideki)
        {
            long rid = k.Id;
            decimal bakiye = k.Ondalik("bakiye");
            // "Today" also covers overdue stays; "gecikti" is strictly earlier. Departure equal to
            // today shows "bugün", earlier shows "gecikti".
            bool cikisBugun = string.CompareOrdinal(k.Metin("cikis_tarihi"), bugun) <= 0;
            bool gecikti = string.CompareOrdinal(k.Metin("cikis_tarihi"), bugun) < 0;
            UIElement bakiyeHucre;
            // Amounts within 0.009 count as zero: 12.50 shows bold red, 0.005 shows "Hesap
            // kapalı", -20 shows an "İade" badge with the positive amount.
            if (bakiye > 0.009m)
            {
                var kalin = Ui.Kalin(Tr.ParaBicim(bakiye, "₺"));
                kalin.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
                bakiyeHucre = kalin;
            }
            else
                bakiyeHucre = Ui.Rozet(bakiye < -0.009m ? "İade: " + Tr.ParaBicim(-bakiye, "₺") : "Hesap kapalı",
                    bakiye < -0.009m ? "turuncu" : "yesil", true);
            // Captured for the success message inside the check-out handler.
            string rezNo = k.Metin("rez_no");
            satirlar.Add(new object[]
            {
                rid == id
                    ? Ui.Yatay(6, Ui.Baglanti(k.Metin("rez_no"), () => Gezgin.Ac("rezervasyon", rid)),
                        Ui.Rozet("seçili", "mor", true))
                    : Ui.Baglanti(k.Metin("rez_no"), () => Gezgin.Ac("rezervasyon", rid)),
                app.GorunumAdi("misafir", k.Tam("misafir_id")),
                OdaAdlari(app, rid),
                cikisBugun ? Ui.Yatay(6, Ui.Yazi(Tr.TarihBicim(k["cikis_tarihi"])),
                    Ui.Rozet(gecikti ? "gecikti" : "bugün", gecikti ? "kirmizi" : "turuncu", true))
                           : Ui.Yazi(Tr.TarihBicim(k["cikis_tarihi"])),
                bakiyeHucre,
                Ui.Yatay(4,
                    app.Kimlik.Izin("tahsilat", "yaz")
                        ? Ui.Buton("Tahsilat", "hayalet", "cuzdan",
                            () => { if (Gezgin.YeniKayit("tahsilat",
                                new { rezervasyon_id = rid, tur = "kalan_odeme" }) is not null) b.Yenile(); })
                        : null,
                    app.Kimlik.Izin("folyo_kalem", "yaz")
                        ? Ui.Buton("Ekstra", "hayalet", "yemek",
                            () => { if (Gezgin.YeniKayit("folyo_kalem",
                                new { rezervasyon_id = rid }) is not null) b.Yenile(); })
                        : null,
                    Ui.Buton("Folyo", "hayalet", "yazdir", () => Gezgin.Yazdir("rezervasyon", rid, "folyo"))),
                yazabilir ? Ui.Buton("Check-out", bakiye > 0.009m ? "ikincil" : "ana", "cikis",
                    () =>
                    {
                        // Status "cikis_yapti" is saved through KayitIslemleri.Dene; message and
                        // announcements run only when it reports success, and the tab reloads
                        // either way. With an open balance the button only changes style and
                        // carries the "Açık bakiye var" note.
                        if (KayitIslemleri.Dene(app, () => app.Kaydet("rezervasyon",
                            new Kayit { ["durum"] = "cikis_yapti" }, rid)))
                        {
                            app.Bildir("basari", rezNo + " çıkış yaptı. Oda temizliğe düştü, KBS çıkış bildirimi kuyruğa eklendi.");
                            KayitIslemleri.Duyur("rezervasyon", rid);
                            KayitIslemleri.Duyur("oda_gorev", 0);
                        }
                        Git(b, new { sekme = "cikis" });
                    }, bakiye > 0.009m ? "Açık bakiye var; önce tahsilat girin" : null) : null,
            });
        }
        govde.Children.Add(Ui.Kart(Ui.Tablo(new[]
        {
            new TabloSutunu("Rez."), new TabloSutunu("Misafir", Genislik: "2*"), new TabloSutunu("Oda", Genislik: "2*"),
            new TabloSutunu("Çıkış"), new TabloSutunu("Bakiye"), new TabloSutunu("Hesap"), new TabloSutunu(""),
        }, satirlar, bosMetin: "İçeride misafir yok.", kaydirilabilir: true),
            $"İçerideki misafirler ({icerideki.Count})"));
        // Hint text describes effects of the status change that happen outside this method.
        var ipucu = Ui.Ipucu("Check-out: bakiye sıfır olmalıdır (bakiye varken yalnızca yönetici çıkış yapabilir). Çıkışta odalar \"kirli\" olur, çıkış temizliği görevi açılır (aynı gün o odaya giriş varsa acil) ve konaklayanların KBS çıkış bildirimi kuyruğa düşer.");
        ipucu.TextWrapping = TextWrapping.Wrap;
        govde.Children.Add(ipucu);
    }

    // ---------------- KBS kuyruğu ----------------

    static void Kbs(Uygulama app, SayfaBaglami b, Yigin govde, int limit)
    {
        // Fetched fresh; each entry is one entry or exit notification for one person.
        var kuyruk = Op.KbsKuyruk(app);
        bool yazabilir = app.Kimlik.Izin("konaklayan", "yaz");

        // Checkbox paired with a key "g-<id>" for entry or "c-<id>" for exit, so the update knows
        // which status fields to write.
        var secililer = new List<(CheckBox kutu, string id)>();

        var satirlar = new List<object[]>();
        foreach (var kl in kuyruk)
        {
            var m = app.Bul("misafir", kl.Tam("misafir_id")) ?? new Kayit();
            bool tckn = m.Metin("kimlik_turu") == "tc_kimlik";
            // Delay may be null; SureMetni formats both cases.
            int? gecikme = kl["gecikme"] is not null ? (int)Cevir.Tam(kl["gecikme"]) : null;
            var giris = kl.Metin("bildirim") == "giris";

            var kutu = new CheckBox { VerticalAlignment = VerticalAlignment.Center, IsEnabled = yazabilir };
            secililer.Add((kutu, (giris ? "g-" : "c-") + kl.Id.ToString(Inv)));

            long kid = kl.Id;
            UIElement bekleyenHucre;
            // Delays above the minute limit are drawn bold red.
            if (gecikme is int g && g > limit)
            {
                var kalin = Ui.Kalin(Op.SureMetni(gecikme));
                kalin.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
                bekleyenHucre = kalin;
            }
            else bekleyenHucre = Ui.Yazi(Op.SureMetni(gecikme));

            // Room number is queried per row; Turkish IDs are shown through KvkkMetin, others as
            // document number with uppercased nationality; parent names appear only for Turkish
            // IDs with at least one name.
            satirlar.Add(new object[]
            {
                kutu,
                giris
                    ? Ui.Rozet(kl.Metin("kbs_giris_durumu") == "hata" ? "Giriş (hatalı)" : "Giriş",
                        kl.Metin("kbs_giris_durumu") == "hata" ? "turuncu" : "mavi", true)
                    : Ui.Rozet("Çıkış", "mor", true),
                app.Db.DegerMetin("SELECT `oda_no` FROM `oda` WHERE `id` = ?",
                    kl.Tam("oda_id")) ?? string.Empty,
                Ui.Baglanti((m.Metin("ad") + " " + m.Metin("soyad")).Trim(),
                    () => Gezgin.Ac("konaklayan", kid)),
                tckn ? "TCKN " + app.KvkkMetin("misafir", "tckn", m.Metin("tckn"))
                     : m.Metin("belge_no") + " (" + m.Metin("uyruk").ToUpperInvariant() + ")",
                Ui.IkiSatir(Tr.TarihBicim(m["dogum_tarihi"]),
                    tckn && (!m.Bos("baba_adi") || !m.Bos("ana_adi"))
                        ? m.Metin("baba_adi") + " / " + m.Metin("ana_adi") : null, false),
                Tr.TarihSaatBicim(giris ? kl["giris_zamani"] : kl["cikis_zamani"]),
                bekleyenHucre,
                Ui.IkiSatir(Tr.TrBasBuyuk(kl.Metin("kbs_kurum")), kl.MetinVeyaNull("kbs_not"), false)
            });
        }
        // Counts entries whose delay exceeds the limit; any such entry raises the red legal
        // reminder.
        int geciken = kuyruk.Count(k => Cevir.Tam(k["gecikme"]) > limit);
        if (geciken > 0)
            govde.Children.Add(Ui.Uyari($"{geciken} bildirim {limit} dakikayı geçti. 1774 sayılı Kimlik Bildirme Kanunu gereği konaklayanlar gecikmeden bildirilmelidir.", "hata"));

        var tablo = Ui.Tablo(new[]
        {
            new TabloSutunu("", Genislik: "34"),
            new TabloSutunu("Bildirim"), new TabloSutunu("Oda"),
            new TabloSutunu("Ad soyad", Genislik: "2*"), new TabloSutunu("Kimlik", Genislik: "2*"),
            new TabloSutunu("Doğum / baba-ana", Genislik: "*"),
            new TabloSutunu("Zaman"), new TabloSutunu("Bekleme"), new TabloSutunu("Kurum"),
        }, satirlar, bosMetin: "Bekleyen KBS bildirimi yok.", kaydirilabilir: true);

        var iceri = Ui.Dikey(0, tablo);
        // The action bar exists only when there are rows and the user may write stay records.
        if (satirlar.Count > 0 && yazabilir)
        {
            var notKutusu = Ui.Metin(null, null, "Hata notu (isteğe bağlı)");
            notKutusu.Width = 240;
            // Collects checked keys and runs all saves in one app.Db.Islem call wrapped by
            // KayitIslemleri.Dene; when Dene reports failure the method returns with no message
            // and no reload.
            Action<string> uygula = islem =>
            {
                var secili = secililer.Where(s => s.kutu.IsChecked == true).Select(s => s.id).ToList();
                string notMetin = Op.Metin(notKutusu.Deger);
                int n = 0;
                if (!KayitIslemleri.Dene(app, () => app.Db.Islem(() =>
                {
                    foreach (string anahtar in secili)
                    {
                        bool giris = anahtar.StartsWith("g-", StringComparison.Ordinal);
                        // Drops the two-character prefix: "g-15" gives entry notification for
                        // record 15.
                        long konaklayanId = Cevir.Tam(anahtar[2..]);
                        // "Reported" stamps the entry or exit status with the current time; an
                        // error sets entry status to "hata" with a note, while an exit error
                        // writes only the note. Empty note boxes get default texts.
                        Kayit alanlar = islem == "kbs_bildirildi"
                            ? (giris
                                ? new Kayit { ["kbs_giris_durumu"] = "bildirildi",
                                              ["kbs_giris_zamani"] = Tr.Simdi() }
                                : new Kayit { ["kbs_cikis_durumu"] = "bildirildi",
                                              ["kbs_cikis_zamani"] = Tr.Simdi() })
                            : (giris
                                ? new Kayit { ["kbs_giris_durumu"] = "hata",
                                              ["kbs_not"] = notMetin.Length > 0 ? notMetin : "KBS hata verdi" }
                                : new Kayit { ["kbs_not"] = notMetin.Length > 0 ? notMetin : "Çıkış bildirimi hata verdi" });
                        // Each record is saved with the silent option; the refresh is announced
                        // once after the loop.
                        app.Kaydet("konaklayan", alanlar, konaklayanId, null, KaydetSecenek.SessizSecenek);
                        n++;
                    }
                })))
                    return;
                // Zero checked rows gives the "select first" warning, yet the announcement and
                // reload still run.
                app.Bildir(n > 0 ? "basari" : "uyari", n > 0 ? $"{n} bildirim güncellendi." : "Önce listeden kişi seçin.");
                KayitIslemleri.Duyur("konaklayan", 0);
                b.Yenile();
            };
            var bildirildiBtn = Ui.Buton("Seçilenler KBS'ye bildirildi", "basari", "onay", () => uygula("kbs_bildirildi"));
            var hataBtn = Ui.Buton("Hata verdi", "tehlike", "uyari", () => uygula("kbs_hata"));
            var dugmeler = new WrapPanel { Margin = new Thickness(16, 12, 16, 14) };
            foreach (FrameworkElement d in new FrameworkElement[] { bildirildiBtn, notKutusu, hataBtn })
            {
                d.Margin = new Thickness(0, 0, 8, 0);
                d.VerticalAlignment = VerticalAlignment.Center;
                dugmeler.Children.Add(d);
            }
            iceri.Children.Add(dugmeler);
        }

        // Both exports re-read the queue at click time, independent of the drawn table.
        var disaAktarim = Ui.Yatay(6, Ui.Buton("Excel (CSV)", "hayalet", "indir", () => Disari(app, "csv")),
                                   Ui.Buton("XML", "hayalet", "indir", () => Disari(app, "xml")));
        govde.Children.Add(Ui.Kart(iceri, $"Bildirim bekleyenler ({kuyruk.Count})", disaAktarim));

        var ipucu = Ui.Ipucu("OdaPano Emniyet/Jandarma KBS'ye doğrudan bağlanmaz: bilgileri KBS ekranına girin (ya da dışa aktarımı kullanın), sonra burada \"bildirildi\" işaretleyin. Dışa aktarım işlem kaydına yazılır. Bildirilmiş konaklayan kaydı silinemez.");
        ipucu.TextWrapping = TextWrapping.Wrap;
        govde.Children.Add(ipucu);
    }

    /// <summary>
    /// XML element names in the same order as Disari's 17 row cells; cell i goes into element i, so
    /// adding a field means updating this array, the row builder and the CSV headers together.
    /// </summary>
    static readonly string[] DisariAlanlari =
    {
        "bildirim", "kurum", "oda", "ad", "soyad", "kimlik_turu", "tckn", "belge_no", "uyruk",
        "dogum_tarihi", "dogum_yeri", "cinsiyet", "baba_adi", "ana_adi", "giris_zamani", "cikis_zamani", "rezervasyon",
    };

    /// <summary>
    /// Builds 17 text cells per queue entry, with the full TCKN unlike the masked table, then
    /// writes CSV or XML.
    /// </summary>
    static void Disari(Uygulama app, string bicim)
    {
        var satirlar = new List<string[]>();
        foreach (var kl in Op.KbsKuyruk(app))
        {
            var m = app.Bul("misafir", kl.Tam("misafir_id")) ?? new Kayit();
            satirlar.Add(new[]
            {
                kl.Metin("bildirim") == "giris" ? "GIRIS" : "CIKIS",
                kl.Metin("kbs_kurum").ToUpperInvariant(),
                app.Db.DegerMetin("SELECT `oda_no` FROM `oda` WHERE `id` = ?", kl.Tam("oda_id")) ?? string.Empty,
                m.Metin("ad"), m.Metin("soyad"), m.Metin("kimlik_turu"), m.Metin("tckn"), m.Metin("belge_no"),
                m.Metin("uyruk").ToUpperInvariant(), m.Metin("dogum_tarihi"), m.Metin("dogum_yeri"),
                m.Metin("cinsiyet") is "kadin" ? "K" : m.Metin("cinsiyet") is "erkek" ? "E" : "",
                m.Metin("baba_adi"), m.Metin("ana_adi"),
                kl.Metin("giris_zamani"), kl.Metin("cikis_zamani"),
                app.Db.DegerMetin("SELECT `rez_no` FROM `rezervasyon` WHERE `id` = ?", kl.Tam("rezervasyon_id")) ?? string.Empty,
            });
        }
        // Minute-precision timestamp keeps file names of separate exports apart.
        string dosya = "kbs-kuyrugu-" + Saat.Simdi.ToString("yyyy-MM-dd-HHmm", Inv);
        bool basarili;
        if (bicim == "csv")
        {
            var basliklar = new[] { "Bildirim", "Kurum", "Oda", "Ad", "Soyad", "Kimlik türü", "TCKN", "Belge no",
                "Uyruk", "Doğum tarihi", "Doğum yeri", "Cinsiyet", "Baba adı", "Ana adı", "Giriş", "Çıkış", "Rezervasyon" };
            // CSV goes through DisaAktar.Tablo; a null result counts as no export and skips the
            // log entry.
            basarili = DisaAktar.Tablo(app, dosya, "KBS kuyruğu", basliklar,
                satirlar.Select(s => (IReadOnlyList<object>)s)) is not null;
        }
        else
        {
            // A cancelled save dialog returns before anything is written or logged.
            string? hedef = Ileti.DosyaKaydet("XML dosyası (*.xml)|*.xml", dosya + ".xml");
            if (hedef is null) return;
            var xml = new StringBuilder();
            xml.Append("""<?xml version="1.0" encoding="UTF-8"?>""" + "\n");
            // Facility name comes from the "firma_adi" setting, falling back to the application's
            // own name, and is escaped for the attribute.
            xml.Append("<kbs_bildirimleri tesis=\"").Append(SecurityElement.Escape(Cevir.Metin(app.Ayar("firma_adi", app.Tanim.Ad))))
                .Append("\" olusturma=\"").Append(Saat.Simdi.ToString("yyyy-MM-dd'T'HH:mm:sszzz", Inv)).Append("\">\n");
            foreach (var satir in satirlar)
            {
                xml.Append("  <kisi>");
                // Every value passes through SecurityElement.Escape, which replaces <, >, &,
                // quotes and apostrophes with entities.
                for (int i = 0; i < DisariAlanlari.Length; i++)
                    xml.Append('<').Append(DisariAlanlari[i]).Append('>')
                        .Append(SecurityElement.Escape(satir[i])).Append("</").Append(DisariAlanlari[i]).Append('>');
                xml.Append("</kisi>\n");
            }
            xml.Append("</kbs_bildirimleri>\n");
            // UTF-8 without a byte-order mark, matching the declaration written above.
            File.WriteAllText(hedef, xml.ToString(), new UTF8Encoding(false));
            Gezgin.Bildir("basari", "KBS kuyruğu kaydedildi: " + Path.GetFileName(hedef));
            basarili = true;
        }
        // Audit entry records format and row count, only after a successful export.
        if (basarili) app.KayitEkle("disari", "konaklayan", null, "KBS kuyruğu dışa aktarıldı (" + bicim.ToUpperInvariant() + ", " + satirlar.Count + " kişi)");
    }
}
