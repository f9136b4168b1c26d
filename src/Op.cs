/*
 * Holds the reservation, front-office and housekeeping logic of a lodging module as static methods
 * over a shared Uygulama instance, whose database handle, settings and save routine every method
 * goes through. Dates travel as "yyyy-MM-dd" strings and are compared ordinally, which orders them
 * chronologically because the width is fixed. RezOnce checks and fills a reservation before it is
 * saved and RezSonra refreshes prices, totals, blocks and tasks afterwards. GorevOnce/GorevSonra
 * and BlokOnce play the same role for housekeeping tasks and calendar blocks. Cakismalar supplies
 * overlap checks to those hooks and to the iCal import and export code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using CY.Veri;

namespace OdaPano;

public static class Op
{
    /// <summary>
    /// Used for every date parse and format here, so stored strings such as "yyyy-MM-dd" do not
    /// depend on the thread's current culture.
    /// </summary>
    internal static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>Odayı dolu sayan rezervasyon durumları.</summary>
    public static readonly string[] Dolu = { "opsiyon", "onayli", "giris_yapti", "cikis_yapti" };
    /// <summary>
    /// The occupying states minus the checked-out one. RezOnce checks for conflicts only when the
    /// new status is in this list. The SQL in Cakismalar, OdaDurumBugun and IcalUret spells out its
    /// status lists literally, so changing these arrays does not change those queries.
    /// </summary>
    public static readonly string[] Aktif = { "opsiyon", "onayli", "giris_yapti" };
    /// <summary>
    /// Task types that drive a room's cleaning status in GorevSonra. The query there repeats the
    /// same four values literally.
    /// </summary>
    public static readonly string[] Temizlik = { "cikis_temizligi", "konaklama_ici_temizlik", "carsaf_havlu", "derin_temizlik" };
    /// <summary>
    /// Task statuses that count as finished. GorevOnce stamps an end time for them, and GorevSonra
    /// uses them for the cleaning-status rule and, in its fault/maintenance query, as a literal NOT
    /// IN list.
    /// </summary>
    public static readonly string[] GorevBitti = { "tamamlandi", "kontrol_edildi" };

    /// <summary>Konaklama vergisi oranları (%), dönem başı ve sonu dahil. Tablo dışındaki tarihlerde
    /// <c>kv_orani_tablo_disi</c> ayarı (varsayılan %2) uygulanır.</summary>
    public static readonly (string From, string To, decimal Oran)[] KvTablo =
    {
        ("2023-01-01", "2026-04-30", 2.0m),
        ("2026-05-01", "2026-12-31", 1.0m),
    };

    /// <summary>
    /// Index 0 is empty so that weekday numbers 1–7 index the array directly. HaftaSonu treats 5
    /// and 6 as the weekend, which here are "Cum" and "Cmt".
    /// </summary>
    public static readonly string[] GunKisa = { "", "Pzt", "Sal", "Çar", "Per", "Cum", "Cmt", "Paz" };
    /// <summary>
    /// Month names indexed 1–12, with index 0 left empty so that a month number indexes the array
    /// directly.
    /// </summary>
    public static readonly string[] AyAdlari = { "", "Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran", "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık" };
    /// <summary>
    /// Maps lowercase currency keys to their display codes.
    /// </summary>
    public static readonly Dictionary<string, string> Doviz = new() { ["try"] = "TL", ["eur"] = "EUR", ["usd"] = "USD", ["gbp"] = "GBP" };
    /// <summary>
    /// Language codes a guest may carry. HizliRezervasyon falls back to "tr" for any code not
    /// listed here.
    /// </summary>
    public static readonly Dictionary<string, string> Diller = new() { ["tr"] = "Türkçe", ["en"] = "İngilizce", ["de"] = "Almanca", ["ru"] = "Rusça", ["ar"] = "Arapça" };
    /// <summary>
    /// Keyed by lowercase three-letter nationality codes, the same form MrzCoz produces by
    /// lowercasing the MRZ field. MrzCoz maps any code missing here to "diger", and FaturaOlustur
    /// prints "Diğer" for a missing key.
    /// </summary>
    public static readonly Dictionary<string, string> Ulkeler = new()
    {
        ["tur"] = "Türkiye", ["deu"] = "Almanya", ["gbr"] = "Birleşik Krallık", ["rus"] = "Rusya", ["ukr"] = "Ukrayna",
        ["nld"] = "Hollanda", ["fra"] = "Fransa", ["ita"] = "İtalya", ["esp"] = "İspanya", ["aut"] = "Avusturya",
        ["che"] = "İsviçre", ["bel"] = "Belçika", ["pol"] = "Polonya", ["swe"] = "İsveç", ["nor"] = "Norveç", ["dnk"] = "Danimarka",
        ["fin"] = "Finlandiya", ["irl"] = "İrlanda", ["cze"] = "Çekya", ["bgr"] = "Bulgaristan", ["rou"] = "Romanya", ["grc"] = "Yunanistan",
        ["srb"] = "Sırbistan", ["usa"] = "ABD", ["can"] = "Kanada", ["aus"] = "Avustralya", ["isr"] = "İsrail", ["irn"] = "İran",
        ["irq"] = "Irak", ["sau"] = "Suudi Arabistan", ["are"] = "Birleşik Arap Emirlikleri", ["qat"] = "Katar", ["kwt"] = "Kuveyt",
        ["aze"] = "Azerbaycan", ["geo"] = "Gürcistan", ["kaz"] = "Kazakistan", ["uzb"] = "Özbekistan", ["chn"] = "Çin",
        ["jpn"] = "Japonya", ["kor"] = "Güney Kore", ["ind"] = "Hindistan", ["diger"] = "Diğer",
    };
    /// <summary>
    /// Folio extra types mapped to invoice line labels. FaturaOlustur uses "Ekstra" for an unknown
    /// type, and FolyoKdv picks the VAT rate by these same keys.
    /// </summary>
    public static readonly Dictionary<string, string> FolyoTur = new()
    {
        ["kahvalti"] = "Kahvaltı", ["yemek"] = "Yemek", ["icecek"] = "İçecek", ["alkollu_icecek"] = "Alkollü içecek",
        ["minibar"] = "Minibar", ["transfer"] = "Transfer", ["aktivite"] = "Aktivite / tur", ["camasir"] = "Çamaşır",
        ["gec_cikis"] = "Geç çıkış", ["erken_giris"] = "Erken giriş", ["hasar"] = "Hasar bedeli", ["diger"] = "Diğer",
    };
    /// <summary>
    /// Short board-type text that FaturaOlustur appends in parentheses to each accommodation line.
    /// A board type not listed here adds nothing.
    /// </summary>
    private static readonly Dictionary<string, string> PansiyonKisa = new() { ["sadece_oda"] = "sadece oda", ["oda_kahvalti"] = "oda + kahvaltı", ["yarim_pansiyon"] = "yarım pansiyon", ["tam_pansiyon"] = "tam pansiyon" };
    /// <summary>
    /// Labels for block sources in conflict messages. Cakismalar prints an unknown source as its
    /// raw value.
    /// </summary>
    private static readonly Dictionary<string, string> BlokKaynaklari = new() { ["manuel_kapatma"] = "Satışa kapalı", ["bakim"] = "Bakım", ["sahip_kullanimi"] = "Sahip kullanımı", ["ical"] = "iCal" };

    // ============================================================ yardımcılar

    /// <summary>Ortadaki değeri sıfırdan uzağa yuvarlar (0,005 → 0,01, –0,005 → –0,01).</summary>
    public static decimal Yuvarla(decimal x, int basamak) => Math.Round(x, basamak, MidpointRounding.AwayFromZero);

    /// <summary>Değerin <c>YYYY-MM-DD</c> kısmı.</summary>
    public static string Gun(object? s)
    {
        // Cuts the value to its first 10 characters, so a stored "yyyy-MM-dd HH:mm:ss" becomes its
        // date part. Shorter strings, including empty, come back unchanged.
        var a = Metin(s);
        return a.Length < 10 ? a : a.Substring(0, 10);
    }

    /// <summary>
    /// Trims the converted text, so whitespace-only values become empty. MetinVeyaNull builds on
    /// this.
    /// </summary>
    public static string Metin(object? x) => Cevir.Metin(x).Trim();

    /// <summary>
    /// Turns empty or whitespace-only input into null, so optional columns are stored as null
    /// rather than as an empty string.
    /// </summary>
    public static string? MetinVeyaNull(object? x) { var a = Metin(x); return a.Length == 0 ? null : a; }

    /// <summary>Yönetici hesabı ya da kimlik kapalı yerel kurulum.</summary>
    public static bool Yetkili(Uygulama app) => app.Kimlik.Kullanici == null || app.Kimlik.Yonetici;

    /// <summary>Girişli kullanıcının rolü; kimliksiz kurulumda boş döner.</summary>
    public static string Rol(Uygulama app) => app.Kimlik.Rol ?? string.Empty;

    /// <summary>
    /// Accepts only the exact "yyyy-MM-dd" pattern on the first 10 characters, so a date-time
    /// string parses to its day. Any other layout yields null, and each caller picks its own
    /// fallback.
    /// </summary>
    private static DateTime? GunTarihi(string s) =>
        DateTime.TryParseExact(s.Length >= 10 ? s.Substring(0, 10) : s, "yyyy-MM-dd", Inv, System.Globalization.DateTimeStyles.None, out DateTime a) ? a : null;

    /// <summary>İki ISO tarih arasındaki gün farkı; tarihlerden biri okunamazsa 0.</summary>
    public static int GunFark(string a, string b)
    {
        DateTime? bas = GunTarihi(a), bit = GunTarihi(b);
        // Both parsed values fall at midnight, so rounding TotalDays gives a whole day count. The
        // result is negative when b is before a. It is 0 when either side fails to parse, which
        // callers cannot tell apart from the same day.
        return bas.HasValue && bit.HasValue ? (int)Math.Round((bit.Value - bas.Value).TotalDays) : 0;
    }

    /// <summary>Tarihe gün ekler; tarih okunamazsa bugünden sayar.</summary>
    public static string GunEkle(string tarih, int gun) => (GunTarihi(tarih) ?? Saat.Bugun).AddDays(gun).ToString("yyyy-MM-dd", Inv);

    /// <summary>Girişten çıkışa kadar (çıkış hariç) konaklanan geceler.</summary>
    public static List<string> Geceler(string giris, string cikis, int azami = 400)
    {
        // Each night is named by the date it starts on. Check-in on day 1 and check-out on day 4
        // gives three entries: days 1, 2 and 3.
        var geceler = new List<string>();
        DateTime? bas = GunTarihi(giris), bit = GunTarihi(cikis);
        // Unparsable dates, or a check-out not after check-in (where the loop never runs), give an
        // empty list.
        if (!bas.HasValue || !bit.HasValue) return geceler;
        // azami caps the list at 400 nights by default, so a very long or mistyped range cannot
        // grow the list without limit.
        for (DateTime d = bas.Value; d < bit.Value && geceler.Count < azami; d = d.AddDays(1))
            geceler.Add(d.ToString("yyyy-MM-dd", Inv));
        return geceler;
    }

    public static string GunAdi(string tarih)
    {
        DateTime? t = GunTarihi(tarih);
        // Unparsable dates give an empty name instead of indexing the array.
        return t.HasValue ? GunKisa[Tr.IsoGun(t.Value)] : string.Empty;
    }

    /// <summary>Cuma ve cumartesi geceleri hafta sonu sayılır.</summary>
    public static bool HaftaSonu(string tarih)
    {
        DateTime? t = GunTarihi(tarih);
        if (!t.HasValue) return false;
        int gun = Tr.IsoGun(t.Value);
        // Only the values 5 and 6 count, matching "Cum" and "Cmt" in GunKisa. Unparsable dates are
        // never weekend.
        return gun == 5 || gun == 6;
    }

    /// <summary>
    /// Every run of digits becomes one age, so "3, 7 ve 12" gives [3, 7, 12]. NumberStyles.None
    /// allows no sign, so "-5" yields 5, and a run too long for int yields 0.
    /// </summary>
    public static List<int> Yaslar(object? metin) => Regex.Matches(Cevir.Metin(metin), @"\d+").Select(m => int.TryParse(m.Value, System.Globalization.NumberStyles.None, Inv, out int sayi) ? sayi : 0).ToList();

    public static string Maskele(string? no)
    {
        // Null is treated as empty, so the result is never null.
        no ??= string.Empty;
        int say = Tr.KarakterSayisi(no);
        // Values of at most four characters are fully starred. Empty input returns empty.
        if (say <= 4) return no.Length == 0 ? string.Empty : new string('*', say);
        // Keeps the first three and last two characters with at least one star between them. With
        // say = 11, six stars replace the middle.
        return Tr.AltMetin(no, 0, 3) + new string('*', Math.Max(1, say - 5)) + Tr.AltMetin(no, say - 2);
    }

    /// <summary>Her kelimenin büyük, noktalı baş harfi (ör. "ali veli" → "A. V.").</summary>
    public static string BasHarf(string? ad) =>
        string.Join(" ", Regex.Split((ad ?? string.Empty).Trim(), @"\s+").Where(p => p.Length > 0).Select(p => Tr.TrBuyuk(Tr.AltMetin(p, 0, 1)) + "."));

    /// <summary>
    /// For a validation error that carries messages, joins them all into one sentence. Any other
    /// exception gives its own Message.
    /// </summary>
    public static string HataMetni(Exception e) => e is DogrulamaHatasi de && de.Hatalar.Count > 0 ? string.Join(" ", de.Hatalar.Values) : e.Message;

    public static decimal AyarSayi(Uygulama app, string k, decimal v)
    {
        // Reads the sector setting with v as its default. If the stored value is not numeric, v is
        // returned instead of a failed conversion.
        object? x = app.SektorAyar(k, v);
        return Cevir.SayisalMi(x) ? Cevir.Ondalik(x) : v;
    }

    public static bool AyarAcik(Uygulama app, string k)
    {
        object? a = app.SektorAyar(k, 0);
        // A setting counts as on only when it is boolean true or the text "1". A missing setting
        // falls back to 0 and is off.
        return a is bool bl ? bl : Cevir.Metin(a) == "1";
    }

    public static int MrzKontrol(string s)
    {
        // Weights repeat 7, 3, 1 along the string.
        int[] w = { 7, 3, 1 }; int t = 0;
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            // Digits count as themselves and letters as A=10 … Z=35. Everything else, including
            // the '<' filler, counts as 0. For "AB2": 10·7 + 11·3 + 2·1 = 105, giving check digit
            // 5.
            int d = c >= '0' && c <= '9' ? c - '0' : c >= 'A' && c <= 'Z' ? c - 'A' + 10 : 0;
            t += d * w[i % 3];
        }
        return t % 10;
    }

    /// <summary>
    /// Reads a check-digit character. Non-digits, such as '&lt;', read as 0, so a filler position
    /// matches a computed 0.
    /// </summary>
    private static int Hane(char c) => c >= '0' && c <= '9' ? c - '0' : 0;

    // ============================================================ MRZ (TD3) ayrıştırıcı

    /// <summary>Pasaport MRZ'si (ICAO 9303 TD3). Satır/boşluk olmadan verilse de okur; <c>null</c> = geçerli MRZ değil.</summary>
    public static MrzSonucu? MrzCoz(string metin)
    {
        // Removes carriage returns, tabs and spaces, and uppercases, so pasted or scanner text
        // with spacing or lowercase still parses.
        string t = metin.Replace("\r", string.Empty).Replace("\t", string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
        var satirlar = t.Split('\n').Where(s => s.Length > 0).ToList();
        // A single 88-character line, as from a scanner that drops the line break, is split into
        // the two 44-character lines.
        if (satirlar.Count == 1 && satirlar[0].Length == 88) satirlar = new List<string> { satirlar[0].Substring(0, 44), satirlar[0].Substring(44) };
        // The first two non-empty lines must both be 44 characters of A–Z, 0–9 or '<'. Extra lines
        // after them are ignored. Anything else gives null.
        if (satirlar.Count < 2 || satirlar[0].Length != 44 || satirlar[1].Length != 44 || !Regex.IsMatch(satirlar[0] + satirlar[1], "^[A-Z0-9<]+$")) return null;
        string l1 = satirlar[0], l2 = satirlar[1];
        // Name data starts after the two-character document code and the three-character issuing
        // state.
        var adlar = l1.Substring(5);
        // The first "<<" separates surname from given names. Without it, the whole field is the
        // surname and the given name is empty.
        int kes = adlar.IndexOf("<<", StringComparison.Ordinal);
        string soyad = kes >= 0 ? adlar.Substring(0, kes) : adlar;
        string ad = kes < 0 ? string.Empty : adlar.Substring(kes + 2);
        // Single '<' fillers between given names become single spaces, and trailing fillers are
        // trimmed away.
        string temizAd = Regex.Replace(ad.Replace('<', ' '), @"\s+", " ").Trim();
        string temizSoyad = soyad.Replace('<', ' ').Trim();
        string belge = l2.Substring(0, 9);
        string ulke = l2.Substring(10, 3).TrimEnd('<');
        if (ulke == "D") ulke = "DEU"; // Almanya MRZ'de "D" koduyla yazılır
        string dogum = l2.Substring(13, 6), gecerlilik = l2.Substring(21, 6);
        // Check-digit results are reported, not enforced. A mismatch still returns a result, with
        // the matching entry false for the caller to act on.
        var kontrol = new Dictionary<string, bool>
        {
            ["belge"] = MrzKontrol(belge) == Hane(l2[9]), ["dogum"] = MrzKontrol(dogum) == Hane(l2[19]),
            ["gecerlilik"] = MrzKontrol(gecerlilik) == Hane(l2[27]),
            ["genel"] = MrzKontrol(l2.Substring(0, 10) + l2.Substring(13, 7) + l2.Substring(21, 22)) == Hane(l2[43]),
        };
        string uyr = ulke.ToLowerInvariant();
        // Sex 'F' maps to "kadin", 'M' to "erkek", and anything else to null. The nationality code
        // is kept as read, while uyruk is narrowed to a key of Ulkeler.
        return new MrzSonucu(temizAd, temizSoyad, belge.TrimEnd('<'), ulke, Ulkeler.ContainsKey(uyr) ? uyr : "diger", MrzTarihi(dogum, true), MrzTarihi(gecerlilik, false), l2[20] == 'F' ? "kadin" : l2[20] == 'M' ? "erkek" : null, kontrol);
    }

    /// <summary>T.C. kimlik ya da belge numarasıyla kayıtlı misafiri bulur.</summary>
    public static Kayit? MisafirBul(Uygulama app, string? tckn, string? belgeNo)
    {
        // Only digits of the identity number are kept. It is tried first, and the newest matching
        // guest by id wins.
        tckn = Regex.Replace(tckn ?? string.Empty, @"\D+", string.Empty);
        if (tckn.Length > 0)
        {
            Kayit? s = app.Db.Satir("SELECT * FROM `misafir` WHERE `tckn` = ? ORDER BY `id` DESC", tckn);
            if (s != null) return s;
        }
        // The document number is trimmed and uppercased, the same form Checkin stores, so the
        // lookup matches saved values.
        belgeNo = (belgeNo ?? string.Empty).Trim().ToUpperInvariant();
        if (belgeNo.Length > 0)
        {
            Kayit? s = app.Db.Satir("SELECT * FROM `misafir` WHERE `belge_no` = ? ORDER BY `id` DESC", belgeNo);
            if (s != null) return s;
        }
        return null;
    }

    /// <summary>Konaklayan kişi denetimi: zorunlu alanlar, T.C. kimlik doğrulaması ve yabancı misafirin belge bilgileri.</summary>
    public static List<string> KisiDogrula(Kayit k)
    {
        var hata = new List<string>();
        // The name prefix makes each message identify the person. Without any name it falls back
        // to "Kişi".
        string ad = (k.Metin("ad") + " " + k.Metin("soyad")).Trim(); string kim = ad.Length > 0 ? ad : "Kişi";
        if (k.Metin("ad").Trim().Length == 0 || k.Metin("soyad").Trim().Length == 0) hata.Add("Ad ve soyad zorunludur.");
        // A missing identity type is treated as national ID, so only rows that explicitly name
        // another type go through the document checks.
        if ((k.MetinVeyaNull("kimlik_turu") ?? "tc_kimlik") == "tc_kimlik")
        {
            if (!Tr.TcknGecerli(Regex.Replace(k.Metin("tckn"), @"\D+", string.Empty), false)) hata.Add(kim + ": geçerli T.C. kimlik numarası girin.");
        }
        else
        {
            if (k.Metin("belge_no").Trim().Length == 0) hata.Add(kim + ": belge (pasaport) numarası zorunludur.");
            // A foreign-document guest must have a nationality other than "tur".
            if (k.Bos("uyruk") || k.Metin("uyruk") == "tur") hata.Add(kim + ": uyruk seçin.");
            if (k.Bos("dogum_tarihi")) hata.Add(kim + ": doğum tarihi zorunludur.");
        }
        return hata;
    }

    // ============================================================ check-in / KBS

    public static void Checkin(Uygulama app, long rezId, IReadOnlyList<Kayit> kisiler)
    {
        var rez = app.Bul("rezervasyon", rezId) ?? throw new Hata("Rezervasyon bulunamadı.");
        // Check-in is allowed only from option or confirmed status. Other statuses are rejected
        // with their display name.
        if (rez.Metin("durum") != "opsiyon" && rez.Metin("durum") != "onayli") throw new Hata("Bu rezervasyonda check-in yapılamaz (durum: " + app.Goster("rezervasyon", "durum", rez["durum"]) + ").");
        var hatalar = new List<string>();
        // Errors for all persons are collected and thrown as one message before anything is
        // written, so a failed check-in leaves no partial records.
        foreach (var k in kisiler) hatalar.AddRange(KisiDogrula(k));
        if (kisiler.Count == 0) hatalar.Add("En az bir kişi girin.");
        if (hatalar.Count > 0) throw new Hata(string.Join(" ", hatalar));
        // The reservation's own room lines supply the valid room ids and the night counts used for
        // each occupant.
        var kalemler = app.Kalemler("rezervasyon", rezId);
        var odalar = kalemler.Select(s => s.Tam("oda_id")).ToList();
        string kurum = Cevir.Metin(app.SektorAyar("kbs_kurum", "emniyet"));
        // Every guest and occupant write, plus the status change, runs inside the delegate given
        // to Islem.
        app.Db.Islem(() =>
        {
            for (int i = 0; i < kisiler.Count; i++)
            {
                var k = kisiler[i]; string kt = k.MetinVeyaNull("kimlik_turu") ?? "tc_kimlik";
                // A national-ID guest stores digits-only tckn and nationality "tur". Any other
                // type stores an uppercased document number and the entered nationality.
                var misafir = new Kayit { ["ad"] = k.Metin("ad").Trim(), ["soyad"] = k.Metin("soyad").Trim(), ["kimlik_turu"] = kt, ["tckn"] = kt == "tc_kimlik" ? Regex.Replace(k.Metin("tckn"), @"\D+", string.Empty) : null, ["belge_no"] = kt != "tc_kimlik" ? k.Metin("belge_no").Trim().ToUpperInvariant() : null, ["uyruk"] = kt == "tc_kimlik" ? "tur" : k.Metin("uyruk") };
                // Optional personal fields are put in the record only when they have text.
                foreach (string ka in new[] { "dogum_tarihi", "cinsiyet", "baba_adi", "ana_adi", "dogum_yeri" }) if (Metin(k[ka]).Length > 0) misafir[ka] = Metin(k[ka]);
                // Reuses an existing guest found by identity or document number, so repeat
                // visitors keep one guest record.
                Kayit? mevcut = MisafirBul(app, Cevir.MetinVeyaNull(misafir["tckn"]), Cevir.MetinVeyaNull(misafir["belge_no"]));
                // For the first person with no match, the reservation's booking guest is reused
                // when it has neither tckn nor belge_no yet, so that contact record is saved with
                // the check-in identity.
                if (mevcut == null && i == 0) { Kayit? r = app.Bul("misafir", rez.Tam("misafir_id")); if (r != null && r.Bos("tckn") && r.Bos("belge_no")) mevcut = r; }
                long misafirId = app.Kaydet("misafir", misafir, mevcut?.Id);
                // A room not on this reservation falls back to its first room, or to 0 when it has
                // none.
                long odaId = k.Tam("oda_id"); if (!odalar.Contains(odaId)) odaId = odalar.Count > 0 ? odalar[0] : 0L;
                long gece = 0L;
                // Takes the nights of the last line for that room. Any room with more than one
                // line keeps only the later one.
                foreach (var s in kalemler) if (s.Tam("oda_id") == odaId) gece = s.Tam("gece");
                // The first person defaults to "kendisi" and the others to "diger". Status
                // "bekliyor" is what places the occupant in KbsKuyruk.
                app.Kaydet("konaklayan", new Kayit { ["rezervasyon_id"] = rezId, ["oda_id"] = odaId, ["misafir_id"] = misafirId, ["uyruk"] = misafir["uyruk"], ["yakinlik"] = MetinVeyaNull(k["yakinlik"]) ?? (i == 0 ? "kendisi" : "diger"), ["giris_zamani"] = Tr.Simdi(), ["gece"] = gece, ["kbs_kurum"] = kurum, ["kbs_giris_durumu"] = "bekliyor", ["mrz_ham"] = MetinVeyaNull(k["mrz_ham"]) });
            }
            // The status changes to checked-in only after every occupant has been saved.
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "giris_yapti" }, rezId);
        });
    }

    public static int? KbsGecikme(Kayit k)
    {
        string d = k.Metin("kbs_giris_durumu");
        // A pending or failed entry notice takes precedence. Its delay is counted from the entry
        // time.
        if ((d == "bekliyor" || d == "hata") && !k.Bos("giris_zamani")) return GecenDakika(k["giris_zamani"]);
        // Otherwise a pending exit notice counts from the exit time. Records with nothing pending
        // give null.
        if (k.Metin("kbs_cikis_durumu") == "bekliyor" && !k.Bos("cikis_zamani")) return GecenDakika(k["cikis_zamani"]);
        return null;
    }

    public static string SureMetni(int? dk)
    {
        if (dk is null) return string.Empty;
        int a = dk.Value;
        // Under an hour prints minutes, under a day prints hours and minutes, and longer prints
        // days and hours. 135 gives "2 sa 15 dk", and 1500 gives "1 gün 1 sa".
        return a < 60 ? a + " dk" : a < 1440 ? (a / 60) + " sa " + (a % 60) + " dk" : (a / 1440) + " gün " + ((a % 1440) / 60) + " sa";
    }

    /// <summary>KBS bildirimi bekleyen ya da hatalı konaklayanlar; her kayda bildirim türü ve gecikme eklenir.</summary>
    public static List<Kayit> KbsKuyruk(Uygulama app)
    {
        var kuyruk = new List<Kayit>();
        // Oldest check-ins come first, so the longest-waiting notices lead the queue.
        foreach (Kayit k in app.Db.Satirlar("SELECT * FROM `konaklayan` WHERE `kbs_giris_durumu` IN ('bekliyor','hata') OR `kbs_cikis_durumu` = 'bekliyor' ORDER BY `giris_zamani` ASC, `id` ASC"))
        {
            string d = k.Metin("kbs_giris_durumu");
            // A record with both an entry and an exit notice open is reported as "giris" first.
            // The exit shows only after the entry status changes.
            k["bildirim"] = d == "bekliyor" || d == "hata" ? "giris" : "cikis";
            k["gecikme"] = KbsGecikme(k);
            kuyruk.Add(k);
        }
        return kuyruk;
    }

    // ============================================================ KV / KDV

    public static decimal KvOrani(Uygulama app, string? tarih = null)
    {
        // No date means today. A date-time input is cut to its day before comparing.
        string t = Gun(string.IsNullOrEmpty(tarih) ? Tr.Bugun() : tarih);
        foreach (var (From, To, Oran) in KvTablo)
            if (string.CompareOrdinal(t, From) >= 0 && string.CompareOrdinal(t, To) <= 0) return Oran;
        // Dates outside every period use the setting, which defaults to 2.
        return AyarSayi(app, "kv_orani_tablo_disi", 2m);
    }

    /// <summary>Tarihin düştüğü konaklama vergisi döneminin sonu; tablo dışında <c>null</c>.</summary>
    public static string? KvDonemSonu(string? tarih = null)
    {
        string t = Gun(string.IsNullOrEmpty(tarih) ? Tr.Bugun() : tarih);
        foreach (var (From, To, _) in KvTablo)
            if (string.CompareOrdinal(t, From) >= 0 && string.CompareOrdinal(t, To) <= 0) return To;
        return null;
    }

    /// <summary>Brüt tutarı iç tutar / KV / KDV olarak ayrıştırır (bileşik). Rakamlar 2 ondalığa
    /// <c>MidpointRounding.AwayFromZero</c> ile yuvarlanır; KDV farktan hesaplandığı için toplam brüte eşit kalır.</summary>
    public static VergiAyrimi VergiAyristir(decimal brut, decimal kv, decimal kdv, bool kvTabi = true)
    {
        // The net amount is the gross divided by both rates compounded. For a gross of 1130 with
        // KV 2 and KDV 10, 1130 / (1.02·1.10) = 1007.13.
        decimal ic = kvTabi ? Yuvarla(brut / ((1m + kv / 100m) * (1m + kdv / 100m)), 2) : Yuvarla(brut / (1m + kdv / 100m), 2);
        // KV is charged on the net amount: 1007.13 · 2% = 20.14. When not subject to KV, this is 0
        // and the net comes from KDV alone.
        decimal kvTutar = kvTabi ? Yuvarla(ic * kv / 100m, 2) : 0m;
        // KDV is the remainder, 1130 − 1007.13 − 20.14 = 102.73, so the rounding difference lands
        // in KDV and the three parts add back to the gross.
        decimal kdvTutar = Yuvarla(brut - ic - kvTutar, 2);
        return new VergiAyrimi(ic, kvTutar, kdvTutar, Yuvarla(ic + kvTutar + kdvTutar, 2));
    }

    /// <summary>Ekstra türüne göre KDV oranı (%) — varsayılan: alkollü içecek %20, yiyecek/içecek/minibar %10,
    /// geç çıkış/erken giriş %10, diğer %20.</summary>
    public static decimal FolyoKdv(Uygulama app, string? tur)
    {
        // Each branch reads its own setting, so rates can change without code changes. The
        // defaults are those in the summary.
        if (tur == "alkollu_icecek") return AyarSayi(app, "kdv_alkollu", 20m);
        if (tur == "kahvalti" || tur == "yemek" || tur == "icecek" || tur == "minibar") return AyarSayi(app, "kdv_yiyecek", 10m);
        if (tur == "gec_cikis" || tur == "erken_giris") return AyarSayi(app, "kdv_konaklama", 10m);
        return AyarSayi(app, "kdv_genel", 20m);
    }

    // ============================================================ fatura

    /// <summary>Rezervasyondan taslak fatura — konaklama kalemleri (iptal/no-show'da ceza kalemi), indirim ve
    /// faturalanmamış folyo kalemleri.</summary>
    public static long FaturaOlustur(Uygulama app, long rezId, string? tarih = null)
    {
        Kayit r = app.Bul("rezervasyon", rezId) ?? throw new Hata("Rezervasyon bulunamadı.");
        // A reservation may have only one non-cancelled invoice. A cancelled invoice does not
        // block a new one.
        string mevcutFatura = app.Db.DegerMetin("SELECT `fatura_no` FROM `fatura` WHERE `rezervasyon_id` = ? AND `durum` <> 'iptal'", rezId);
        if (!string.IsNullOrEmpty(mevcutFatura)) throw new Hata("Bu rezervasyonun faturası zaten var: " + mevcutFatura + ".");
        // The invoice date also fixes the KV rate, so rates follow the invoice date rather than
        // the stay dates.
        tarih = string.IsNullOrEmpty(tarih) ? Tr.Bugun() : tarih;
        decimal kv = KvOrani(app, tarih), kdv = AyarSayi(app, "kdv_konaklama", 10m);
        string pansiyon = PansiyonKisa.TryGetValue(r.Metin("pansiyon_tipi"), out string? ps) ? ps : string.Empty;
        var kalemler = new List<Kayit>();
        string durum = r.Metin("durum");
        if (durum == "iptal" || durum == "no_show")
        {
            // Cancelled or no-show reservations are billed only for a positive penalty, as one
            // line outside KV.
            if (r.Ondalik("iptal_cezasi") <= 0) throw new Hata("İptal edilen rezervasyonda faturalanacak iptal bedeli yok.");
            kalemler.Add(new Kayit { ["aciklama"] = (r.Metin("durum") == "no_show" ? "No-show bedeli" : "İptal bedeli") + " — " + r.Metin("rez_no"), ["miktar"] = 1, ["birim"] = "adet", ["brut_birim_fiyat"] = r.Ondalik("iptal_cezasi"), ["kv_tabi"] = 0, ["kv_orani"] = 0, ["kdv_orani"] = kdv });
        }
        else
        {
            foreach (Kayit s in app.Kalemler("rezervasyon", rezId))
            {
                decimal tutarS = s.Ondalik("tutar");
                // A zero night count is treated as one night to avoid dividing by zero.
                long g = Math.Max(1L, s.Tam("gece"));
                decimal bir = Yuvarla(tutarS / g, 2);
                // tutar gecelere kuruşu kuruşuna bölünüyorsa gecelik birimle, bölünmüyorsa tek konaklama kalemi olarak yazılır
                bool gecelikTutumlu = Math.Abs(bir * g - tutarS) < 0.005m;
                kalemler.Add(new Kayit { ["aciklama"] = "Konaklama — Oda " + app.GorunumAdi("oda", s.Tam("oda_id")) + ", " + Tr.TarihBicim(s["giris"]) + " – " + Tr.TarihBicim(s["cikis"]) + (pansiyon.Length > 0 ? " (" + pansiyon + ")" : string.Empty), ["miktar"] = gecelikTutumlu ? g : 1L, ["birim"] = gecelikTutumlu ? "gece" : "konaklama", ["brut_birim_fiyat"] = gecelikTutumlu ? bir : tutarS, ["kv_tabi"] = 1, ["kv_orani"] = kv, ["kdv_orani"] = kdv });
            }
            // The discount becomes a negative line at the same KV and KDV rates as the
            // accommodation.
            if (r.Ondalik("indirim") > 0) kalemler.Add(new Kayit { ["aciklama"] = "İndirim", ["miktar"] = 1, ["birim"] = "adet", ["brut_birim_fiyat"] = -r.Ondalik("indirim"), ["kv_tabi"] = 1, ["kv_orani"] = kv, ["kdv_orani"] = kdv });
        }
        // Only unbilled folio items are included, in date then id order.
        foreach (Kayit fk in app.Listele("folyo_kalem", new Kosul { ["rezervasyon_id"] = rezId, ["faturalandi"] = 0 }, "tarih ASC, id ASC"))
        {
            long kvt = fk.Tam("kv_tabi");
            // KV applies only to items marked as subject to it. KDV comes from the item when
            // stored, and otherwise from FolyoKdv by type.
            kalemler.Add(new Kayit { ["aciklama"] = (FolyoTur.TryGetValue(fk.Metin("tur"), out string? ft) ? ft : "Ekstra") + (!fk.Bos("aciklama") ? " — " + fk.Metin("aciklama") : string.Empty), ["miktar"] = fk.Ondalik("miktar"), ["birim"] = "adet", ["brut_birim_fiyat"] = fk.Ondalik("birim_fiyat"), ["kv_tabi"] = kvt, ["kv_orani"] = kvt != 0L ? kv : 0m, ["kdv_orani"] = fk["kdv_orani"] != null ? fk.Ondalik("kdv_orani") : FolyoKdv(app, fk.Metin("tur")) });
        }
        // A missing guest becomes an empty record. It then takes the individual branch below and
        // shows as "Nihai tüketici".
        Kayit misafir = app.Bul("misafir", r.Tam("misafir_id")) ?? new Kayit();
        string adSoyad = (misafir.Metin("ad") + " " + misafir.Metin("soyad")).Trim();
        Kayit ust = new Kayit
        {
            ["tarih"] = tarih, ["rezervasyon_id"] = rezId, ["durum"] = "taslak", ["belge_turu"] = "e_arsiv",
            ["adres"] = misafir["adres"],
        };
        // A corporate buyer needs both a billing title and a tax number. With either missing, the
        // invoice falls through to the foreign or individual branch.
        if (!misafir.Bos("fatura_unvan") && !misafir.Bos("vkn"))
        {
            ust["alici_turu"] = "kurumsal"; ust["unvan"] = misafir["fatura_unvan"]; ust["tckn_vkn"] = misafir["vkn"]; ust["vergi_dairesi"] = misafir["vergi_dairesi"];
        }
        else if ((misafir.MetinVeyaNull("uyruk") ?? "tur") != "tur")
        {
            // A foreign buyer's invoice needs the passport number, so a missing one stops
            // invoicing before anything is written.
            if (misafir.Bos("belge_no")) throw new Hata("Yabancı misafirin pasaport numarası eksik; misafir kartını tamamlayın.");
            ust["alici_turu"] = "yabanci"; ust["unvan"] = adSoyad;
            ust["ulke"] = Ulkeler.TryGetValue(misafir.Metin("uyruk"), out string? ul) ? ul : "Diğer"; ust["pasaport_no"] = misafir["belge_no"];
        }
        else
        {
            ust["alici_turu"] = "bireysel"; ust["unvan"] = adSoyad.Length > 0 ? adSoyad : "Nihai tüketici"; ust["tckn_vkn"] = misafir["tckn"];
        }
        long id = 0L;
        // The invoice save and the folio "billed" flag run inside the same Islem delegate, so the
        // items just listed are flagged with the new invoice.
        app.Db.Islem(() =>
        {
            id = app.Kaydet("fatura", ust, null, kalemler);
            app.Db.Sorgu("UPDATE `folyo_kalem` SET `faturalandi` = 1 WHERE `rezervasyon_id` = ? AND `faturalandi` = 0", rezId);
        });
        return id;
    }

    // ============================================================ fiyatlandırma

    /// <summary>Oda satırının gece gece fiyatı: fiyat dönemleri (kanala özel önce, öncelik, en dar dönem), hafta sonu
    /// fiyatı, ek kişi ve ücretli çocuk bedeli.</summary>
    public static KalemFiyati KalemFiyat(Uygulama app, Kayit s, long? kanalId = null)
    {
        Kayit? oda = !Cevir.Bos(s["oda_id"]) ? app.Bul("oda", Cevir.Tam(s["oda_id"])) : null;
        string giris = Gun(s["giris"]), cikis = Gun(s["cikis"]);
        // Without a room or with check-out not after check-in, an empty price result is returned,
        // with no database lookups for prices.
        if (oda == null || giris.Length == 0 || cikis.Length == 0 || string.CompareOrdinal(cikis, giris) <= 0) return KalemFiyati.Bos;
        Kayit? tip = !oda.Bos("oda_tipi_id") ? app.Bul("oda_tipi", oda.Tam("oda_tipi_id")) : null;
        // The standard occupancy defaults to 2 when the type or its value is missing, and is never
        // below 1. A maximum of 0 means no limit is enforced.
        long standart = Math.Max(1L, tip == null || tip["standart_kisi"] == null ? 2L : tip.Tam("standart_kisi")), azami = tip?.Tam("max_kisi") ?? 0L;
        // Adults default to 1 and are at least 1. Children are at least 0.
        long yetiskin = Math.Max(1L, s["yetiskin"] == null ? 1L : Cevir.Tam(s["yetiskin"])), cocuk = Math.Max(0L, Cevir.Tam(s["cocuk"]));
        var yaslar = Yaslar(s["cocuk_yaslari"]).Take((int)cocuk).ToList();
        long ucretsizYas = tip?.Tam("ucretsiz_cocuk_yas") ?? 0L;
        // Children older than the free age pay, and so do children with no age given. With 3
        // children, ages "2 8" and a free age of 6, one paid child comes from the ages and one
        // from the missing age, so 2 pay.
        long cocukUcretli = yaslar.Count(y => y > ucretsizYas) + Math.Max(0L, cocuk - yaslar.Count);
        decimal ekKisi = tip?.Ondalik("ek_kisi_ucreti") ?? 0m, cocukUcreti = tip?.Ondalik("cocuk_ucreti") ?? 0m;
        // This per-night surcharge is the same for every night. With 3 adults against a standard
        // of 2, an extra-person fee of 200, and 2 paying children at 100, it is 400.
        decimal ekGece = Math.Max(0L, yetiskin - standart) * ekKisi + cocukUcretli * cocukUcreti;
        // Loads every active period of the room type that touches the stay, once. The per-night
        // filter below decides which one applies.
        List<Kayit> donemler = tip != null ? app.Db.Satirlar("SELECT * FROM `fiyat_donemi` WHERE `oda_tipi_id` = ? AND `aktif` = 1 AND `baslangic` <= ? AND `bitis` >= ?", tip.Id, cikis, giris) : new List<Kayit>();
        decimal toplam = 0m; var parcalar = new List<string>(); int minGece = (int)Math.Max(1L, tip?.Tam("min_gece") ?? 1L);
        var geceler = Geceler(giris, cikis);
        for (int gi = 0; gi < geceler.Count; gi++)
        {
            string g = geceler[gi];
            // Picks the night's period among those covering that date for this channel or for no
            // channel. Channel-specific periods win, then higher oncelik, then the shortest span.
            // A null kanalId is compared as 0.
            Kayit? donem = donemler.Where(x => string.CompareOrdinal(Gun(x["baslangic"]), g) <= 0 && string.CompareOrdinal(Gun(x["bitis"]), g) >= 0 && (x.Bos("kanal_id") || x.Tam("kanal_id") == kanalId.GetValueOrDefault())).OrderBy(x => x.Bos("kanal_id") ? 1 : 0).ThenBy(x => -x.Tam("oncelik")).ThenBy(x => GunFark(x.Metin("baslangic"), x.Metin("bitis"))).FirstOrDefault();
            bool hs = false; decimal baz; string ad;
            // The weekend price applies only when the period sets one above zero. Only the first
            // night's period can raise the minimum-stay rule.
            if (donem != null) { hs = HaftaSonu(g) && donem.Ondalik("hafta_sonu_fiyat") > 0; baz = hs ? donem.Ondalik("hafta_sonu_fiyat") : donem.Ondalik("gecelik_fiyat"); ad = donem.Metin("ad"); if (gi == 0 && donem.Tam("min_gece") > minGece) minGece = (int)donem.Tam("min_gece"); }
            else { baz = tip?.Ondalik("baz_fiyat") ?? 0m; ad = "Baz fiyat"; }
            // Each night is rounded before summing, so the total equals the sum of the per-night
            // breakdown lines.
            decimal gece = Yuvarla(baz + ekGece, 2); toplam += gece;
            parcalar.Add(GunAdi(g) + " " + Tr.TarihBicim(g) + " · " + ad + (hs ? " (hafta sonu)" : string.Empty) + ": " + Tr.ParaBicim(baz, "₺") + (ekGece > 0 ? " + " + Tr.ParaBicim(ekGece, "₺") + " ek kişi/çocuk" : string.Empty));
        }
        int n = geceler.Count;
        // The average is the total over nights, or 0 for no nights. Over-capacity counts adults
        // plus children against a positive maximum.
        return new KalemFiyati(Yuvarla(toplam, 2), n, n > 0 ? Yuvarla(toplam / n, 2) : 0m, string.Join("\n", parcalar), minGece, azami > 0L && yetiskin + cocuk > azami, azami, yetiskin + cocuk);
    }

    // ============================================================ çakışmalar

    /// <summary>Odanın verilen tarihlerdeki dolu rezervasyonları ve takvim blokları.</summary>
    public static List<Cakisma> Cakismalar(Uygulama app, long odaId, string giris, string cikis, long? haricRez = null, long? haricBlok = null)
    {
        var sonuc = new List<Cakisma>();
        var prm = new List<object> { odaId, cikis, giris };
        // Overlap means existing check-in < new check-out and existing check-out > new check-in. A
        // stay ending on day 13 does not clash with one starting on day 13, so same-day turnover
        // is allowed.
        string sql = "SELECT k.`rezervasyon_id`, k.`giris`, k.`cikis`, r.`rez_no`, r.`durum` FROM `rezervasyon_oda` k JOIN `rezervasyon` r ON r.`id` = k.`rezervasyon_id` WHERE k.`oda_id` = ? AND k.`giris` < ? AND k.`cikis` > ? AND r.`durum` IN ('opsiyon','onayli','giris_yapti','cikis_yapti')";
        // When editing, the reservation's own lines are excluded. A null or zero id adds no
        // filter.
        if (haricRez > 0L) { sql += " AND k.`rezervasyon_id` <> ?"; prm.Add(haricRez.Value); }
        foreach (Kayit s in app.Db.Satirlar(sql, prm.ToArray()))
            sonuc.Add(new Cakisma("rezervasyon", s.Tam("rezervasyon_id"), s.Metin("rez_no") + " (" + Tr.TarihBicim(s["giris"]) + " – " + Tr.TarihBicim(s["cikis"]) + ")", 0L));
        var prmBlok = new List<object> { odaId, cikis, giris };
        string sqlBlok = "SELECT * FROM `takvim_blok` WHERE `oda_id` = ? AND `baslangic` < ? AND `bitis` > ?";
        if (haricBlok > 0L) { sqlBlok += " AND `id` <> ?"; prmBlok.Add(haricBlok.Value); }
        // Blocks use the same strict overlap test. A haricBlok id excludes the block being edited.
        foreach (Kayit b in app.Db.Satirlar(sqlBlok, prmBlok.ToArray()))
        {
            // Blocks already tied to the excluded reservation are skipped, so a booking made from
            // an iCal block does not collide with that block.
            if (haricRez > 0L && b.Tam("rezervasyon_id") == haricRez) continue;
            string kaynak = b.Metin("kaynak");
            // iCal blocks are reported as "ical" and every other source as "kapatma". RezOnce lets
            // an administrator accept only the former.
            sonuc.Add(new Cakisma(kaynak == "ical" ? "ical" : "kapatma", b.Id, (BlokKaynaklari.TryGetValue(kaynak, out string? ad) ? ad : kaynak) + (!b.Bos("ozet") ? " \"" + b.Metin("ozet") + "\"" : string.Empty) + " (" + Tr.TarihBicim(b["baslangic"]) + " – " + Tr.TarihBicim(b["bitis"]) + ")", b.Tam("rezervasyon_id")));
        }
        return sonuc;
    }

    /// <summary>Bloğun çakışmaları; bloğun bağlı olduğu rezervasyon sayılmaz.</summary>
    public static List<Cakisma> BlokCakismalari(Uygulama app, Kayit b, long? id = null)
    {
        // A block missing its room or either date has no conflicts.
        if (b.Bos("oda_id") || b.Bos("baslangic") || b.Bos("bitis")) return new List<Cakisma>();
        long? rezId = b.Bos("rezervasyon_id") ? null : b.Tam("rezervasyon_id");
        // The block's own reservation is passed as the excluded one, so neither that reservation
        // nor other blocks tied to it count as conflicts.
        return Cakismalar(app, b.Tam("oda_id"), Gun(b["baslangic"]), Gun(b["bitis"]), rezId, id)
            .Where(c => c.Tur == "rezervasyon" || !rezId.HasValue || c.RezervasyonId != rezId.Value).ToList();
    }

    /// <summary>Odanın güncel iCal bloklarındaki çakışma işaretini yeniler.</summary>
    public static void BlokCakismaYenile(Uygulama app, long odaId)
    {
        // Only iCal blocks of the room ending yesterday or later are rechecked, so expired blocks
        // keep their last flag.
        foreach (Kayit b in app.Db.Satirlar("SELECT * FROM `takvim_blok` WHERE `oda_id` = ? AND `kaynak` = 'ical' AND `bitis` >= ?", odaId, GunEkle(Tr.Bugun(), -1)))
        {
            int cakisma = BlokCakismalari(app, b, b.Id).Count > 0 ? 1 : 0;
            // The flag is written only when it changes, avoiding a database write for every block.
            if (cakisma != b.Tam("cakisma_var")) app.Db.Guncelle("takvim_blok", new Kayit { ["cakisma_var"] = cakisma }, b.Id);
        }
    }

    // ============================================================ rezervasyon

    /// <summary>Genel toplam, bakiye, komisyon, net gelir ve kapora durumu.</summary>
    public static Kayit RezToplamlar(Kayit r)
    {
        string durum = r.Metin("durum");
        bool iptal = durum == "iptal" || durum == "no_show";
        decimal konaklama = r.Ondalik("konaklama_tutari"), indirim = r.Ondalik("indirim"), ekstra = r.Ondalik("ekstra_toplam"), odenen = r.Ondalik("odenen");
        // Cancelled or no-show totals are the penalty plus extras. Otherwise the total is
        // accommodation minus discount plus extras.
        decimal toplam = iptal ? r.Ondalik("iptal_cezasi") + ekstra : konaklama - indirim + ekstra;
        // Commission is charged on accommodation before discount, and not at all on cancellations.
        // With 1000 accommodation, a 100 discount, 50 extras, 300 paid and a 15% rate: total 950,
        // balance 650, commission 150, net 800.
        decimal komisyon = iptal ? 0m : Yuvarla(konaklama * r.Ondalik("komisyon_orani") / 100m, 2);
        decimal kapora = r.Ondalik("kapora_tutari");
        r["genel_toplam"] = Yuvarla(toplam, 2);
        r["bakiye"] = Yuvarla(toplam - odenen, 2);
        r["komisyon_tutari"] = komisyon;
        r["net_gelir"] = Yuvarla(toplam - komisyon, 2);
        // The deposit counts as received when none is required or payments reach it within 0.009,
        // so sub-cent rounding does not keep it open.
        r["kapora_alindi"] = kapora <= 0m || odenen >= kapora - 0.009m ? 1 : 0;
        return r;
    }

    /// <summary>Rezervasyonun oda, folyo ve tahsilat toplamlarını yeniden hesaplayıp kaydeder.</summary>
    public static void RezYenile(Uygulama app, long id)
    {
        Kayit? r = app.Bul("rezervasyon", id);
        if (r == null) return;
        var db = app.Db;
        // Sums come from the line, folio and payment tables. COALESCE makes a reservation with no
        // rows sum to 0 instead of null.
        r["konaklama_tutari"] = Yuvarla(db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `rezervasyon_oda` WHERE `rezervasyon_id` = ?", id), 2);
        r["ekstra_toplam"] = Yuvarla(db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `folyo_kalem` WHERE `rezervasyon_id` = ?", id), 2);
        r["odenen"] = Yuvarla(db.DegerOndalik("SELECT COALESCE(SUM(`net_tutar`),0) FROM `tahsilat` WHERE `rezervasyon_id` = ?", id), 2);
        r = RezToplamlar(r);
        var guncel = new Kayit();
        // Only the recalculated fields are written back, so other columns of the reservation are
        // not touched.
        foreach (string alan in new[] { "konaklama_tutari", "ekstra_toplam", "odenen", "genel_toplam", "bakiye", "komisyon_tutari", "net_gelir", "kapora_alindi" })
            guncel[alan] = r[alan];
        db.Guncelle("rezervasyon", guncel, id);
    }

    /// <summary>No-show'da kapora ya da ilk gece bedeli; iptalde ücretsiz iptal süresi geçtiyse ödenen ile kaporanın küçüğü.</summary>
    public static decimal IptalCezasi(Uygulama app, Kayit r, string durum, string? tarih = null)
    {
        tarih ??= Tr.Bugun();
        decimal odenen = r.Ondalik("odenen"), kapora = r.Ondalik("kapora_tutari");
        if (durum == "no_show")
        {
            // The setting selects the deposit as the no-show charge. By default the first night of
            // each room is charged instead.
            if (Cevir.Metin(app.SektorAyar("noshow_ceza", "ilk_gece")) == "kapora") return Yuvarla(kapora, 2);
            decimal ilkGece = 0m;
            if (!r.Bos("id"))
                foreach (Kayit s in app.Kalemler("rezervasyon", r.Tam("id"))) ilkGece += s.Ondalik("ortalama_gecelik");
            return Yuvarla(ilkGece, 2);
        }
        // Counts days from the given date to check-in. A missing check-in date gives 0, so the
        // penalty applies.
        int kalanGun = !r.Bos("giris_tarihi") ? GunFark(tarih, r.Metin("giris_tarihi")) : 0;
        // Cancelling at least the free-cancellation days ahead, 7 by default, costs nothing.
        if (kalanGun >= (int)AyarSayi(app, "ucretsiz_iptal_gun", 7m)) return 0m;
        // A late cancellation keeps what was paid up to the deposit: 500 paid with a 300 deposit
        // gives 300.
        return Yuvarla(Math.Min(odenen, kapora), 2);
    }

    /// <summary>Kiralık konut için 7464 sayılı Kanun uyarısı; uyarı yoksa <c>null</c>.</summary>
    public static string? Uyari7464(Uygulama app, Kayit oda, string giris, int gece)
    {
        if (oda.Metin("birim_turu") != "kiralik_konut") return null;
        // A permit with no end date counts as open-ended. A missing permit is reported before the
        // length check.
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `tesis_belge` WHERE `belge_turu` = 'izin_7464' AND `oda_id` = ? AND (`bitis` IS NULL OR `bitis` >= ?)", oda.Id, giris) == 0L)
            return "Oda " + oda.Metin("oda_no") + " kiralık konut: giriş tarihinde geçerli 7464 izin belgesi kaydı yok (Tesis › Belgeler ve izinler). İzinsiz kiralama idari para cezası gerektirir.";
        // Stays of 100 or more nights get a separate warning instead.
        if (gece >= 100)
            return "Oda " + oda.Metin("oda_no") + ": 100 gün ve üzeri kiralama 7464 sayılı Kanun kapsamı dışındadır (konut kira sözleşmesi gerekir).";
        return null;
    }

    /// <summary>Rezervasyon kaydı öncesi denetim ve hesaplar: oda satırları, fiyat, çakışmalar, kapora, opsiyon
    /// süresi, indirim sınırı ve durum geçişleri.</summary>
    public static Kayit RezOnce(Kayit r, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        var db = app.Db;
        long? rezId = eski?.Id;
        // A reservation saved without a status is treated as confirmed.
        string durum = r["durum"] == null ? "onayli" : r.Metin("durum");
        string? eskiDurum = eski?.MetinVeyaNull("durum");
        bool satirGeldi = kalemler != null;
        // Lines sent with the save take priority over stored ones. A new reservation without
        // lines, or any save leaving no lines, is rejected.
        List<Kayit> satirlar = kalemler != null ? kalemler.ToList() : rezId.HasValue ? app.Kalemler("rezervasyon", rezId.Value) : new List<Kayit>();
        if (satirlar.Count == 0) throw new Hata("Rezervasyonda en az bir oda satırı olmalıdır.");
        long? kanalId = r.Bos("kanal_id") ? null : r.Tam("kanal_id");
        Kayit? kanal = kanalId.HasValue ? app.Bul("kanal", kanalId.Value) : null;
        bool aktif = Aktif.Contains(durum);
        // Conflicts are checked when the status is active and lines were sent, the reservation is
        // new, or it is moving into an active status. A status change between active states with
        // no line edits skips the check.
        bool cakismaBak = aktif && (satirGeldi || eski == null || !Aktif.Contains(eskiDurum ?? string.Empty));
        // The source block is excluded from conflicts, so a booking created from a block does not
        // collide with it.
        long? kaynakBlok = r.Bos("kaynak_blok_id") ? null : r.Tam("kaynak_blok_id");
        decimal konaklama = 0m;
        string? ilkGiris = null, sonCikis = null;
        var secilen = new List<(long OdaId, string Giris, string Cikis)>();
        for (int i = 0; i < satirlar.Count; i++)
        {
            Kayit s = satirlar[i];
            int no = i + 1;
            long odaId = Cevir.Tam(s["oda_id"]);
            string giris = Gun(s["giris"]), cikis = Gun(s["cikis"]);
            Kayit? oda = odaId != 0L ? app.Bul("oda", odaId) : null;
            if (oda == null) throw new Hata($"{no}. oda satırında oda seçilmemiş.");
            if (giris.Length == 0 || cikis.Length == 0 || string.CompareOrdinal(cikis, giris) <= 0)
                throw new Hata($"{no}. oda satırı ({oda.Metin("oda_no")}): çıkış tarihi giriş tarihinden sonra olmalıdır (en az 1 gece).");
            KalemFiyati f = KalemFiyat(app, s, kanalId);
            if (f.KisiAsim) throw new Hata($"Oda {oda.Metin("oda_no")} en fazla {f.MaxKisi} kişiliktir; satırda {f.Kisi} kişi var.");
            // A line marked as manually priced keeps its entered amount. Otherwise the computed
            // price counts.
            konaklama += !Cevir.Bos(s["fiyat_elle"]) ? Cevir.Ondalik(s["tutar"]) : f.Tutar;
            // Minimum-stay rules are checked only on new reservations or when lines are sent.
            // Administrators pass with a warning, and everyone else gets an error.
            if (aktif && (satirGeldi || eski == null) && f.Gece < f.MinGece)
            {
                string kural = $"Oda {oda.Metin("oda_no")}: bu dönem için en az {f.MinGece} gece konaklama kuralı var ({f.Gece} gece girildi).";
                if (!Yetkili(app)) throw new Hata(kural + " Kuralı yalnızca yönetici aşabilir.");
                app.Bildir("uyari", kural + " Yönetici onayıyla kaydedildi.");
            }
            // Catches the same room picked twice with overlapping dates within one request, before
            // any database conflicts are checked.
            foreach (var (oOda, oGiris, oCikis) in secilen)
                if (oOda == odaId && string.CompareOrdinal(giris, oCikis) < 0 && string.CompareOrdinal(cikis, oGiris) > 0)
                    throw new Hata("Oda " + oda.Metin("oda_no") + " aynı rezervasyonda çakışan tarihlerle iki kez seçilmiş.");
            secilen.Add((odaId, giris, cikis));
            if (cakismaBak)
            {
                foreach (Cakisma c in Cakismalar(app, odaId, giris, cikis, rezId, kaynakBlok))
                {
                    // Only iCal conflicts can be accepted, and only by an administrator.
                    // Reservations and manual closures always stop the save.
                    if (c.Tur == "ical" && Yetkili(app))
                        app.Bildir("uyari", $"Oda {oda.Metin("oda_no")}: dış kanal bloğuyla çakışma — {c.Etiket}. Yönetici onayıyla kaydedildi; Kanal senkronu ekranındaki çakışma listesinden çözün.");
                    else
                    {
                        string ek = c.Tur == "ical" ? " Dış kanal (iCal) bloğuyla çakışmayı yalnızca yönetici onaylayabilir." : c.Tur == "kapatma" ? " Önce kapatmayı kaldırın." : string.Empty;
                        throw new Hata("Oda " + oda.Metin("oda_no") + " " + Tr.TarihBicim(giris) + " – " + Tr.TarihBicim(cikis) + " arasında dolu: " + c.Etiket + "." + ek);
                    }
                }
                // The rental-permit warning is raised only on the same saves that run the conflict
                // check.
                string? izin = Uyari7464(app, oda, giris, f.Gece);
                if (izin != null) app.Bildir("uyari", izin);
            }
            // The reservation's dates span the earliest line check-in to the latest line
            // check-out.
            ilkGiris = ilkGiris == null || string.CompareOrdinal(giris, ilkGiris) < 0 ? giris : ilkGiris;
            sonCikis = sonCikis == null || string.CompareOrdinal(cikis, sonCikis) > 0 ? cikis : sonCikis;
        }
        r["giris_tarihi"] = ilkGiris;
        r["cikis_tarihi"] = sonCikis;
        r["konaklama_tutari"] = Yuvarla(konaklama, 2);
        // The channel's commission rate is copied when none is set, or when an existing
        // reservation moves to another channel.
        if (kanal != null && (r["komisyon_orani"] == null || eski != null && eski.Tam("kanal_id") != kanalId.GetValueOrDefault()))
            r["komisyon_orani"] = kanal.Ondalik("komisyon_orani");
        decimal oran = AyarSayi(app, "kapora_orani", 30m);
        bool kanalTahsil = kanal?.Metin("tahsilat_modeli") == "kanal_tahsil_eder";
        // The automatic deposit is the rate percent of accommodation, rounded to whole units: 2345
        // at 30% gives 703.5, which becomes 704. It is 0 when the channel collects payment.
        decimal OtomatikKapora(decimal konak) => kanalTahsil ? 0m : Yuvarla(konak * oran / 100m, 0);
        // Detects whether the stored deposit still equals the automatic value for the stored
        // accommodation, meaning nobody set it by hand.
        bool otomatikti = eski != null && Math.Abs(eski.Ondalik("kapora_tutari") - OtomatikKapora(eski.Ondalik("konaklama_tutari"))) < 0.01m;
        // The deposit is recalculated when it is missing, or when it was automatic and this save
        // leaves it unchanged. A hand-entered deposit survives price changes.
        if (r["kapora_tutari"] == null || otomatikti && r.Ondalik("kapora_tutari") == eski!.Ondalik("kapora_tutari"))
            r["kapora_tutari"] = OtomatikKapora(r.Ondalik("konaklama_tutari"));
        // A due date is set only on new reservations that need a deposit, counting the setting's
        // days (2 by default) from today.
        if (eski == null && r.Bos("kapora_vade") && r.Ondalik("kapora_tutari") > 0m)
            r["kapora_vade"] = Tr.TarihEkle(Tr.Bugun(), (int)AyarSayi(app, "kapora_vade_gun", 2m), "day");
        // An option without an expiry gets now plus the setting's hours, 24 by default.
        if (durum == "opsiyon" && r.Bos("opsiyon_bitis"))
            r["opsiyon_bitis"] = Saat.Simdi.AddSeconds((int)AyarSayi(app, "opsiyon_saat", 24m) * 3600).ToString("yyyy-MM-dd HH:mm:ss", Inv);
        decimal indirim = r.Ondalik("indirim");
        if (indirim < 0m) throw new Hata("İndirim negatif olamaz.");
        decimal azamiIndirim = AyarSayi(app, "max_indirim_orani", 10m);
        decimal tutar = r.Ondalik("konaklama_tutari");
        // Only the receptionist role is limited, and only when the discount changes. With 1000
        // accommodation and a 10% limit, a 150 discount (15%) is rejected.
        if (indirim > 0m && Rol(app) == "resepsiyon" && tutar > 0m && indirim / tutar * 100m > azamiIndirim + 0.001m
            && (eski == null || Math.Abs(eski.Ondalik("indirim") - indirim) > 0.001m))
            throw new Hata("Resepsiyon en fazla %" + Tr.SayiKisa(azamiIndirim, 4) + " indirim yapabilir (" + Tr.ParaBicim(tutar * azamiIndirim / 100m, "₺") + "). Daha yüksek indirim için yöneticiye başvurun.");
        // Extras and payments are reloaded from their tables. A new reservation starts at 0 for
        // both.
        r["ekstra_toplam"] = rezId.HasValue ? Yuvarla(db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `folyo_kalem` WHERE `rezervasyon_id` = ?", rezId.Value), 2) : 0m;
        r["odenen"] = rezId.HasValue ? Yuvarla(db.DegerOndalik("SELECT COALESCE(SUM(`net_tutar`),0) FROM `tahsilat` WHERE `rezervasyon_id` = ?", rezId.Value), 2) : 0m;
        // The rules below run only when the status changes, so re-saving a reservation in the same
        // status skips them.
        if (durum != eskiDurum)
        {
            if (durum == "giris_yapti")
            {
                // A new reservation cannot be saved directly as checked-in, because the occupant
                // identity records must exist first.
                if (!rezId.HasValue) throw new Hata("Check-in kayıtlı rezervasyonda Ön büro › Check-in ekranından yapılır.");
                if (eskiDurum != "opsiyon" && eskiDurum != "onayli") throw new Hata("Yalnızca opsiyonlu ya da onaylı rezervasyonda check-in yapılabilir.");
                // Check-in is refused before the earliest line check-in date.
                if (string.CompareOrdinal(ilkGiris, Tr.Bugun()) > 0) throw new Hata("Giriş tarihi " + Tr.TarihBicim(ilkGiris) + "; ileri tarihli rezervasyonda check-in yapılamaz.");
                long kimlik = db.DegerTam("SELECT COUNT(*) FROM `konaklayan` WHERE `rezervasyon_id` = ?", rezId.Value);
                if (kimlik < 1L) throw new Hata("Check-in için en az bir konaklayan (kimlik) kaydı gerekir. Ön büro › Check-in ekranını kullanın.");
                // Checks the booking guest and every registered occupant against the blacklist.
                // Only the first match is named.
                List<Kayit> karaListe = db.Satirlar("SELECT m.`ad`, m.`soyad`, m.`kara_liste_nedeni` FROM `misafir` m WHERE m.`kara_liste` = 1 AND (m.`id` = ? OR m.`id` IN (SELECT `misafir_id` FROM `konaklayan` WHERE `rezervasyon_id` = ?))", r.Tam("misafir_id"), rezId.Value);
                if (karaListe.Count > 0)
                {
                    string kara = "Kara listedeki misafir: " + karaListe[0].Metin("ad") + " " + karaListe[0].Metin("soyad") + (!karaListe[0].Bos("kara_liste_nedeni") ? " (" + karaListe[0].Metin("kara_liste_nedeni") + ")" : string.Empty) + ".";
                    if (!Yetkili(app)) throw new Hata(kara + " Check-in yalnızca yönetici onayıyla yapılabilir.");
                    app.Bildir("uyari", kara + " Yönetici onayıyla check-in yapıldı.");
                }
                // Fewer identity records than adults plus children gives only a warning, not an
                // error.
                long kisi = r.Tam("yetiskin") + r.Tam("cocuk");
                if (kimlik < kisi) app.Bildir("uyari", $"Rezervasyonda {kisi} kişi var, {kimlik} kişinin kimliği girildi. KBS için tüm konaklayanları ekleyin.");
                foreach (Kayit satir in satirlar)
                {
                    // Each room not marked clean raises a warning but does not stop the check-in.
                    Kayit? temizlikOda = app.Bul("oda", Cevir.Tam(satir["oda_id"]));
                    if (temizlikOda != null && temizlikOda.Metin("temizlik_durumu") != "temiz")
                        app.Bildir("uyari", "Oda " + temizlikOda.Metin("oda_no") + " henüz temiz/hazır değil (" + app.Goster("oda", "temizlik_durumu", temizlikOda["temizlik_durumu"]) + ").");
                }
            }
            else if (durum == "cikis_yapti")
            {
                if (eskiDurum != "giris_yapti") throw new Hata("Check-out yalnızca içerideki (check-in yapılmış) rezervasyonda yapılabilir.");
            }
            else if (durum == "iptal" || durum == "no_show")
            {
                // A reservation that has been checked in can no longer move to cancelled or
                // no-show.
                if (eskiDurum == "giris_yapti" || eskiDurum == "cikis_yapti") throw new Hata("Check-in yapılmış rezervasyon iptal edilemez / no-show yapılamaz.");
                // The penalty is computed only when the caller has not supplied one. A copy
                // carrying the id lets IptalCezasi load the room lines.
                if (r["iptal_cezasi"] == null)
                {
                    Kayit kopya = r.Kopya();
                    kopya["id"] = rezId;
                    r["iptal_cezasi"] = IptalCezasi(app, kopya, durum);
                }
                if (r.Bos("iptal_nedeni")) r["iptal_nedeni"] = durum == "no_show" ? "Misafir gelmedi (no-show)" : "Misafir iptali";
            }
            else if (durum == "onayli" && (eskiDurum == null || eskiDurum == "opsiyon") && AyarAcik(app, "kaporasiz_onay_yok") && r.Ondalik("kapora_tutari") > 0m && r.Ondalik("odenen") < r.Ondalik("kapora_tutari") - 0.009m)
            {
                // Applies when the auto-confirm block setting is on and a confirmation from new or
                // option lacks its deposit. Administrators pass with a warning.
                if (!Yetkili(app)) throw new Hata("Kapora (" + Tr.ParaBicim(r.Ondalik("kapora_tutari"), "₺") + ") alınmadan rezervasyon onaylanamaz. Opsiyonlu kaydedin ya da önce kapora tahsilatı girin.");
                app.Bildir("uyari", "Kapora alınmadan onaylandı (yönetici).");
            }
        }
        // Totals are computed after every field above is set, so the balance check below sees the
        // current figures.
        r = RezToplamlar(r);
        // A check-out with more than 0.009 left unpaid needs an administrator.
        if (durum == "cikis_yapti" && eskiDurum == "giris_yapti" && r.Ondalik("bakiye") > 0.009m)
        {
            string bakiye = "Açık bakiye var: " + Tr.ParaBicim(r.Ondalik("bakiye"), "₺") + ".";
            if (!Yetkili(app)) throw new Hata(bakiye + " Tahsilatı girin; bakiye varken çıkışı yalnızca yönetici onaylayabilir.");
            app.Bildir("uyari", bakiye + " Yönetici onayıyla çıkış yapıldı.");
        }
        return r;
    }

    /// <summary>Rezervasyon kaydı sonrası: satır fiyat dökümleri, toplamlar, kaynak blok, misafir istatistiği,
    /// çıkışta KBS kuyruğu ve temizlik görevleri.</summary>
    public static void RezSonra(Kayit r, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        var db = app.Db;
        long rezId = r.Id;
        long? kanalId = r.Bos("kanal_id") ? null : r.Tam("kanal_id");
        // Lines are read back after the save, so they carry their database ids for the updates
        // below.
        List<Kayit> satirlar = app.Kalemler("rezervasyon", rezId);
        // Prices are refreshed only when lines were sent with the save. A status-only save keeps
        // the stored breakdowns.
        if (kalemler != null)
        {
            foreach (Kayit s in satirlar)
            {
                KalemFiyati f = KalemFiyat(app, s, kanalId);
                var guncel = new Kayit { ["fiyat_dokumu"] = f.Dokum, ["gece"] = f.Gece };
                // A computed line gets its new total and average. A manually priced line keeps its
                // amount, and its average is that amount over the nights.
                if (s.Bos("fiyat_elle")) { guncel["tutar"] = f.Tutar; guncel["ortalama_gecelik"] = f.Ortalama; }
                else guncel["ortalama_gecelik"] = f.Gece > 0 ? Yuvarla(s.Ondalik("tutar") / f.Gece, 2) : 0m;
                db.Guncelle("rezervasyon_oda", guncel, s.Id);
            }
        }
        // Totals are recalculated after the line updates so they use the new amounts.
        RezYenile(app, rezId);
        // The source block is tied to the new reservation and its conflict flag cleared.
        // Cakismalar then skips it for this reservation.
        if (!r.Bos("kaynak_blok_id")) db.Guncelle("takvim_blok", new Kayit { ["rezervasyon_id"] = rezId, ["cakisma_var"] = 0 }, r.Tam("kaynak_blok_id"));
        string durum = r.Metin("durum");
        string? eskiDurum = eski?.MetinVeyaNull("durum");
        if (durum != eskiDurum && durum == "giris_yapti")
        {
            // Statistics are refreshed for the booking guest and every occupant. Distinct keeps a
            // guest listed twice from being processed twice.
            var misafirler = new List<long> { r.Tam("misafir_id") };
            misafirler.AddRange(db.KolonTam("SELECT `misafir_id` FROM `konaklayan` WHERE `rezervasyon_id` = ?", rezId));
            foreach (long misafirId in misafirler.Distinct()) MisafirIstatistik(app, misafirId);
        }
        if (durum != eskiDurum && durum == "cikis_yapti")
        {
            string bugun = Tr.Bugun();
            // The exit day is today, or the planned check-out if that is earlier.
            string gun = string.CompareOrdinal(bugun, r.Metin("cikis_tarihi")) <= 0 ? bugun : r.Metin("cikis_tarihi");
            // A late-recorded check-out gets 11:00 on the planned day. Otherwise the current time
            // is used. With a planned check-out yesterday, the occupants get yesterday 11:00.
            string zaman = string.CompareOrdinal(gun, bugun) < 0 ? gun + " 11:00:00" : Tr.Simdi();
            // Only occupants without an exit time are updated, and each is queued for its exit
            // notice.
            db.Sorgu("UPDATE `konaklayan` SET `cikis_zamani` = ?, `kbs_cikis_durumu` = 'bekliyor' WHERE `rezervasyon_id` = ? AND `cikis_zamani` IS NULL", zaman, rezId);
            foreach (long odaId in satirlar.Select(s => s.Tam("oda_id")).Distinct())
            {
                db.Guncelle("oda", new Kayit { ["temizlik_durumu"] = "kirli" }, odaId);
                // Counts option or confirmed stays arriving in this room on the exit day. Any such
                // arrival makes the checkout cleaning task urgent.
                long ayniGun = db.DegerTam("SELECT COUNT(*) FROM `rezervasyon_oda` k JOIN `rezervasyon` r ON r.`id` = k.`rezervasyon_id` WHERE k.`oda_id` = ? AND k.`giris` = ? AND r.`durum` IN ('opsiyon','onayli')", odaId, gun);
                GorevAc(app, odaId, "cikis_temizligi", gun, ayniGun > 0L ? "acil" : "normal", ayniGun > 0L ? "Aynı gün giriş var — öncelikli hazırlayın." : "Çıkış temizliği (" + r.Metin("rez_no") + ")");
            }
        }
        // iCal conflict flags are refreshed for every room of the reservation after any save,
        // since dates or status may have freed or taken nights.
        foreach (long odaId in satirlar.Select(s => s.Tam("oda_id")).Distinct()) BlokCakismaYenile(app, odaId);
    }

    /// <summary>Misafirin konaklama sayısı ve son konaklama tarihi.</summary>
    public static void MisafirIstatistik(Uygulama app, long misafirId)
    {
        // Ids of zero or below are ignored, covering reservations without a guest.
        if (misafirId <= 0L) return;
        var db = app.Db;
        // Counts distinct checked-in or checked-out reservations where the guest is the booker or
        // an occupant, so a guest who is both counts once.
        long sayi = db.DegerTam("SELECT COUNT(DISTINCT r.`id`) FROM `rezervasyon` r WHERE r.`durum` IN ('giris_yapti','cikis_yapti') AND (r.`misafir_id` = ? OR r.`id` IN (SELECT `rezervasyon_id` FROM `konaklayan` WHERE `misafir_id` = ?))", misafirId, misafirId);
        string son = db.DegerMetin("SELECT MAX(r.`giris_tarihi`) FROM `rezervasyon` r WHERE r.`durum` IN ('giris_yapti','cikis_yapti') AND (r.`misafir_id` = ? OR r.`id` IN (SELECT `rezervasyon_id` FROM `konaklayan` WHERE `misafir_id` = ?))", misafirId, misafirId);
        // A guest with no such stay gets null for the last stay date instead of an empty string.
        db.Guncelle("misafir", new Kayit { ["konaklama_sayisi"] = sayi, ["son_konaklama"] = string.IsNullOrEmpty(son) ? null : Gun(son) }, misafirId);
    }

    /// <summary>Takvimden tek odalı hızlı rezervasyon; gerekirse yeni misafir kaydı da açar.</summary>
    public static long HizliRezervasyon(Uygulama app, IReadOnlyDictionary<string, string> h)
    {
        // Missing keys use the default, and values are trimmed through Metin.
        string Al(string k, string varsayilan = "") => Metin(h.TryGetValue(k, out string? a) ? a : varsayilan);
        long odaId = Cevir.Tam(Al("oda_id"));
        string giris = Al("giris"), cikis = Al("cikis");
        if (odaId == 0L || giris.Length == 0 || cikis.Length == 0) throw new Hata("Oda, giriş ve çıkış tarihini girin.");
        long kanalId = Cevir.Tam(Al("kanal_id"));
        if (kanalId == 0L) throw new Hata("Satış kanalını seçin.");
        long id = 0L;
        app.Db.Islem(() =>
        {
            long misafirId = Cevir.Tam(Al("misafir_id"));
            // Without a chosen guest, a new one is created from name and surname. Both are
            // required.
            if (misafirId == 0L)
            {
                string ad = Al("ad"), soyad = Al("soyad");
                if (ad.Length == 0 || soyad.Length == 0) throw new Hata("Kayıtlı misafir seçin ya da yeni misafirin adını ve soyadını yazın.");
                string dil = h.ContainsKey("dil") ? Al("dil") : "tr";
                // A non-Turkish language marks the new guest as foreign, with a passport identity
                // type and nationality "diger".
                misafirId = app.Kaydet("misafir", new Kayit { ["ad"] = ad, ["soyad"] = soyad, ["telefon"] = MetinVeyaNull(Al("telefon")), ["dil"] = Diller.ContainsKey(dil) ? dil : "tr", ["uyruk"] = dil == "tr" ? "tur" : "diger", ["kimlik_turu"] = dil == "tr" ? "tc_kimlik" : "pasaport" });
            }
            // Any status other than option or confirmed falls back to confirmed.
            string durum = h.ContainsKey("durum") ? Al("durum") : "onayli";
            long blok = Cevir.Tam(Al("blok"));
            var rez = new Kayit
            {
                ["misafir_id"] = misafirId, ["kanal_id"] = kanalId, ["kanal_rez_no"] = MetinVeyaNull(Al("kanal_rez_no")),
                ["durum"] = durum == "opsiyon" || durum == "onayli" ? durum : "onayli",
                ["ozel_istek"] = MetinVeyaNull(Al("ozel_istek")), ["kaynak_blok_id"] = blok != 0L ? blok : null,
            };
            id = app.Kaydet("rezervasyon", rez, null, new[]
            {
                new Kayit { ["oda_id"] = odaId, ["giris"] = giris, ["cikis"] = cikis, ["yetiskin"] = Math.Max(1L, Cevir.Tam(h.ContainsKey("yetiskin") ? Al("yetiskin") : "2")), ["cocuk"] = Math.Max(0L, Cevir.Tam(Al("cocuk", "0"))), ["cocuk_yaslari"] = MetinVeyaNull(Al("cocuk_yaslari")) },
            });
        });
        return id;
    }

    // ============================================================ kat hizmetleri

    /// <summary>Odaya görev açar; aynı gün aynı türde açık görev varsa 0 döner.</summary>
    public static long GorevAc(Uygulama app, long odaId, string tur, string tarih, string oncelik = "normal", string? aciklama = null)
    {
        // Returns 0 without saving when the room already has an open ("bekliyor" or "basladi")
        // task of this type for that date, so repeated calls do not duplicate tasks.
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `oda_gorev` WHERE `oda_id` = ? AND `tur` = ? AND `tarih` = ? AND `durum` IN ('bekliyor','basladi')", odaId, tur, tarih) > 0L) return 0L;
        return app.Kaydet("oda_gorev", new Kayit { ["oda_id"] = odaId, ["tur"] = tur, ["tarih"] = tarih, ["oncelik"] = oncelik, ["durum"] = "bekliyor", ["aciklama"] = aciklama }, null, null, KaydetSecenek.SessizSecenek);
    }

    public static Kayit GorevOnce(Kayit g, Kayit? eski, Uygulama app)
    {
        string durum = g.MetinVeyaNull("durum") ?? "bekliyor";
        string? eskiDurum = eski?.MetinVeyaNull("durum");
        // Housekeepers may not set the checked status themselves. Re-saving an already checked
        // task is still allowed.
        if (durum == "kontrol_edildi" && eskiDurum != "kontrol_edildi" && Rol(app) == "kat_gorevlisi") throw new Hata("Oda kontrolünü resepsiyon ya da yönetici onaylar.");
        string simdi = Tr.Simdi();
        // Start and end times are stamped only when empty, so values entered by hand are kept.
        if (durum == "basladi" && g.Bos("baslama")) g["baslama"] = simdi;
        if (GorevBitti.Contains(durum))
        {
            if (g.Bos("bitis")) g["bitis"] = simdi;
            // A task finished without ever being started gets a start equal to its end, giving a
            // duration of 0.
            if (g.Bos("baslama")) g["baslama"] = g["bitis"];
        }
        DateTime? bas = Cevir.Tarih(g["baslama"]), bit = Cevir.Tarih(g["bitis"]);
        // The duration is rounded minutes and never negative: a start of 10:00:00 and an end of
        // 10:44:30 give 45.
        g["sure_dk"] = g.Bos("baslama") || g.Bos("bitis") || !bas.HasValue || !bit.HasValue ? null : Math.Max(0L, (long)Math.Round((bit.Value - bas.Value).TotalSeconds / 60d, MidpointRounding.AwayFromZero));
        string tur = g.Metin("tur");
        // Only fault and maintenance tasks may close the room for sale. The flag is cleared on
        // every other type.
        if (tur != "ariza" && tur != "bakim") g["oda_satisa_kapali"] = 0;
        return g;
    }

    /// <summary>Görev durumuna göre odanın temizlik durumu ve satışa açıklığı.</summary>
    public static void GorevSonra(Kayit g, Kayit? eski, Uygulama app)
    {
        long odaId = g.Tam("oda_id");
        if (odaId == 0L) return;
        string durum = g.Metin("durum");
        bool degisti = durum != eski?.MetinVeyaNull("durum");
        var oda = new Kayit();
        if (degisti && Temizlik.Contains(g.Metin("tur")))
        {
            // Counts other open cleaning tasks for the same room.
            bool baskaAcik = app.Db.DegerTam("SELECT COUNT(*) FROM `oda_gorev` WHERE `oda_id` = ? AND `id` <> ? AND `durum` IN ('bekliyor','basladi') AND `tur` IN ('cikis_temizligi','konaklama_ici_temizlik','carsaf_havlu','derin_temizlik')", odaId, g.Id) > 0L;
            // While another cleaning task is open, finishing this one leaves the room status
            // alone, so the room does not show clean while work remains.
            if (!baskaAcik || !GorevBitti.Contains(durum))
            {
                // The room status follows the task status. "tamamlandi" waits for a check when the
                // check-step setting is on. "bekliyor" changes nothing.
                if (durum == "basladi") oda["temizlik_durumu"] = "temizleniyor";
                else if (durum == "tamamlandi") oda["temizlik_durumu"] = AyarAcik(app, "kontrol_adimi") ? "kontrol_bekliyor" : "temiz";
                else if (durum == "kontrol_edildi") oda["temizlik_durumu"] = "temiz";
            }
        }
        string tur = g.Metin("tur");
        if (tur == "ariza" || tur == "bakim")
        {
            // The room stays closed while any unfinished fault or maintenance task asks for it. It
            // reopens only when this task's previous version had closed it and none remain.
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `oda_gorev` WHERE `oda_id` = ? AND `tur` IN ('ariza','bakim') AND `oda_satisa_kapali` = 1 AND `durum` NOT IN ('tamamlandi','kontrol_edildi')", odaId) > 0L)
                oda["satisa_acik"] = 0;
            else if (eski != null && eski.Tam("oda_satisa_kapali") == 1L)
                oda["satisa_acik"] = 1;
        }
        // The room is written only when at least one field was set.
        if (oda.Count > 0) app.Db.Guncelle("oda", oda, odaId);
    }

    /// <summary>İçerideki konaklamalar için günlük temizlik ya da çarşaf/havlu görevleri; açılan görev sayısını döner.</summary>
    public static int KonaklamaIciGorevler(Uygulama app, string tarih)
    {
        int acilan = 0;
        int periyot = Math.Max(1, (int)AyarSayi(app, "carsaf_degisim_gun", 3m));
        // Only checked-in stays where the date falls strictly after check-in and before check-out
        // get tasks, so neither the arrival day nor the departure day gets one.
        foreach (Kayit k in app.Db.Satirlar("SELECT k.`oda_id`, k.`giris`, k.`cikis`, r.`rez_no` FROM `rezervasyon_oda` k JOIN `rezervasyon` r ON r.`id` = k.`rezervasyon_id` WHERE r.`durum` = 'giris_yapti' AND k.`giris` < ? AND k.`cikis` > ?", tarih, tarih))
        {
            int gun = GunFark(k.Metin("giris"), tarih);
            // Linen is changed every periyot days after check-in. With a period of 3, day 3 gets
            // linen and days 1, 2, 4 and 5 get cleaning. The setting is never below 1, so the
            // modulo is defined.
            string tur = gun % periyot == 0 ? "carsaf_havlu" : "konaklama_ici_temizlik";
            // Only newly opened tasks are counted, because GorevAc returns 0 for duplicates.
            if (GorevAc(app, k.Tam("oda_id"), tur, tarih, "dusuk", k.Metin("rez_no") + " — konaklamanın " + (gun + 1) + ". günü") != 0L) acilan++;
        }
        return acilan;
    }

    // ============================================================ iCal

    private static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

    /// <summary>iCal metnindeki etkinlikler; UID yoksa tarih ve özetten türetilir.</summary>
    public static List<IcalOlayi> IcalAyristir(string ics)
    {
        ics = ics.Replace("\r\n", "\n").Replace("\r", "\n");
        // Joins folded lines, where a line break followed by a space or tab continues the previous
        // line. This must run after line endings are normalised.
        ics = Regex.Replace(ics, "\n[ \t]", string.Empty);
        var olaylar = new List<IcalOlayi>();
        Dictionary<string, string>? olay = null;
        foreach (string ham in ics.Split('\n'))
        {
            string satir = ham.Trim();
            // A new BEGIN drops any unfinished event data.
            if (satir == "BEGIN:VEVENT") olay = new Dictionary<string, string>();
            else if (satir == "END:VEVENT")
            {
                // Events without a start date are dropped.
                if (olay != null && olay.TryGetValue("baslangic", out string? bas) && bas.Length > 0)
                {
                    // A missing end, or an end not after the start, becomes a one-night event.
                    string bit = olay.TryGetValue("bitis", out string? b) && b.Length > 0 && string.CompareOrdinal(b, bas) > 0 ? b : GunEkle(bas, 1);
                    olay.TryGetValue("ozet", out string? ozet);
                    // Without a UID, a hash of start, end and summary stands in, so the same event
                    // maps to the same block on each import.
                    string uid = olay.TryGetValue("uid", out string? u) ? u : Md5(bas + "|" + bit + "|" + (ozet ?? string.Empty));
                    olaylar.Add(new IcalOlayi(uid, bas, bit, ozet ?? string.Empty));
                }
                olay = null;
            }
            else if (olay != null && satir.Contains(':'))
            {
                int i = satir.IndexOf(':');
                // The property name is the part before any ';' parameters, so "DTSTART;VALUE=DATE"
                // is read as DTSTART.
                string ad = satir.Substring(0, i).Split(';')[0].ToUpperInvariant();
                string deger = satir.Substring(i + 1);
                if (ad == "UID") olay["uid"] = Tr.AltMetin(deger, 0, 250);
                else if (ad == "DTSTART" || ad == "DTEND")
                {
                    // Only the leading eight digits are used, so time and time-zone parts are
                    // ignored and each value becomes a plain day.
                    Match m = Regex.Match(deger, @"^(\d{4})(\d{2})(\d{2})");
                    if (m.Success) olay[ad == "DTSTART" ? "baslangic" : "bitis"] = m.Groups[1].Value + "-" + m.Groups[2].Value + "-" + m.Groups[3].Value;
                }
                else if (ad == "SUMMARY") olay["ozet"] = Tr.AltMetin(deger.Replace("\\,", ",").Replace("\\;", ";").Replace("\\n", " "), 0, 200);
            }
        }
        return olaylar;
    }

    /// <summary>iCal etkinliklerini bağlantının odasına takvim bloğu olarak işler; kalkan blokları siler.</summary>
    public static IcalIstatistik IcalIsle(Uygulama app, Kayit bag, string ics)
    {
        if (!ics.ToUpperInvariant().Contains("BEGIN:VCALENDAR")) throw new Hata("Geçersiz iCal içeriği (BEGIN:VCALENDAR bulunamadı).");
        List<IcalOlayi> olaylar = IcalAyristir(ics);
        long bagId = bag.Id;
        long odaId = bag.Tam("oda_id");
        // Events that ended more than 30 days ago are ignored entirely.
        string esik = GunEkle(Tr.Bugun(), -30);
        var ist = new IcalIstatistik { Etkinlik = olaylar.Count };
        var secenek = new KaydetSecenek { Sessiz = true, Denetim = false };
        app.Db.Islem(() =>
        {
            var gorulen = new List<string>();
            foreach (IcalOlayi o in olaylar)
            {
                if (string.CompareOrdinal(o.Bitis, esik) < 0) continue;
                // UIDs seen in this import decide below which existing blocks survive.
                gorulen.Add(o.Uid);
                Kayit? mevcut = app.Db.Satir("SELECT * FROM `takvim_blok` WHERE `ical_baglanti_id` = ? AND `dis_uid` = ?", bagId, o.Uid);
                var blok = new Kayit { ["oda_id"] = odaId, ["baslangic"] = o.Baslangic, ["bitis"] = o.Bitis, ["kaynak"] = "ical", ["ical_baglanti_id"] = bagId, ["dis_uid"] = o.Uid, ["ozet"] = o.Ozet.Length > 0 ? o.Ozet : null };
                // A block not yet tied to a reservation is linked when one of this room's
                // occupying reservations has exactly the same dates.
                if (mevcut == null || mevcut.Bos("rezervasyon_id"))
                {
                    long rez = app.Db.DegerTam("SELECT k.`rezervasyon_id` FROM `rezervasyon_oda` k JOIN `rezervasyon` r ON r.`id` = k.`rezervasyon_id` WHERE k.`oda_id` = ? AND k.`giris` = ? AND k.`cikis` = ? AND r.`durum` IN ('opsiyon','onayli','giris_yapti','cikis_yapti')", odaId, o.Baslangic, o.Bitis);
                    if (rez != 0L) blok["rezervasyon_id"] = rez;
                }
                if (mevcut != null)
                {
                    // An existing block is rewritten only when its dates or summary changed or a
                    // reservation link was found.
                    if (mevcut.Metin("baslangic") != o.Baslangic || mevcut.Metin("bitis") != o.Bitis || mevcut.Metin("ozet") != o.Ozet || blok.ContainsKey("rezervasyon_id"))
                    {
                        app.Kaydet("takvim_blok", blok, mevcut.Id, null, secenek);
                        ist.Guncellenen++;
                    }
                }
                else
                {
                    app.Kaydet("takvim_blok", blok, null, null, secenek);
                    ist.Eklenen++;
                }
            }
            // Future blocks of this connection that are missing from the feed are deleted. Blocks
            // tied to a reservation are kept even when the feed drops them.
            foreach (Kayit k in app.Db.Satirlar("SELECT `id`, `dis_uid` FROM `takvim_blok` WHERE `ical_baglanti_id` = ? AND `bitis` >= ? AND `rezervasyon_id` IS NULL", bagId, Tr.Bugun()))
            {
                if (!gorulen.Contains(k.Metin("dis_uid")))
                {
                    app.Db.SilId("takvim_blok", k.Id);
                    ist.Silinen++;
                }
            }
            // The conflict count covers only current and future blocks of this connection.
            ist.Cakisma = app.Db.DegerTam("SELECT COUNT(*) FROM `takvim_blok` WHERE `ical_baglanti_id` = ? AND `cakisma_var` = 1 AND `bitis` >= ?", bagId, Tr.Bugun());
            app.Db.Guncelle("ical_baglanti", new Kayit { ["son_senkron"] = Tr.Simdi(), ["son_basarili"] = Tr.Simdi(), ["son_durum"] = "basarili", ["hata_mesaji"] = null, ["cekilen_etkinlik"] = ist.Etkinlik }, bagId);
        });
        return ist;
    }

    /// <summary>Bağlantının iCal adresini indirip işler; hata bağlantı kaydına yazılır.</summary>
    public static IcalIstatistik IcalSenkron(Uygulama app, Kayit bag)
    {
        try
        {
            string url = bag.Metin("ice_aktarim_url");
            // Only http and https addresses are fetched.
            if (!Regex.IsMatch(url, "^https?://", RegexOptions.IgnoreCase)) throw new Hata("Geçersiz iCal adresi.");
            string ics;
            try
            {
                // The download stops after 15 seconds or beyond 5 MiB of content (5242880 =
                // 5·1024·1024).
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15), MaxResponseContentBufferSize = 5242880 };
                http.DefaultRequestHeaders.UserAgent.ParseAdd("OdaPano-iCal");
                // Blocks the calling thread until the download finishes.
                ics = http.GetStringAsync(url).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                // Any download failure becomes an empty body, which produces the friendly message
                // below instead of the raw exception text.
                ics = string.Empty;
            }
            if (ics.Length == 0) throw new Hata("Adrese ulaşılamadı (internet bağlantısını ve adresi kontrol edin).");
            return IcalIsle(app, bag, ics);
        }
        catch (Exception e)
        {
            // Failures from both download and processing are recorded on the connection, cut to
            // 250 characters, and then rethrown with the same message.
            app.Db.Guncelle("ical_baglanti", new Kayit { ["son_senkron"] = Tr.Simdi(), ["son_durum"] = "hata", ["hata_mesaji"] = Tr.AltMetin(e.Message, 0, 250) }, bag.Id);
            throw new Hata(e.Message);
        }
    }

    /// <summary>Odanın dolu günlerini ve kapatmalarını dış kanallara iCal olarak verir.</summary>
    public static string IcalUret(Uygulama app, long odaId)
    {
        // Stays and blocks that ended more than 30 days ago are left out of the feed.
        string esik = GunEkle(Tr.Bugun(), -30);
        var satirlar = new List<string> { "BEGIN:VCALENDAR", "VERSION:2.0", "PRODID:-//Obvorio Yazilim//OdaPano//TR", "CALSCALE:GREGORIAN", "METHOD:PUBLISH" };
        string damga = Saat.Simdi.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", Inv);
        // Each event is an all-day range whose DTEND is the check-out day, which the calendar
        // format treats as exclusive.
        void Olay(string uid, string bas, string bit, string ozet)
        {
            satirlar.Add("BEGIN:VEVENT");
            satirlar.Add("UID:" + uid);
            satirlar.Add("DTSTAMP:" + damga);
            satirlar.Add("DTSTART;VALUE=DATE:" + bas.Replace("-", string.Empty));
            satirlar.Add("DTEND;VALUE=DATE:" + bit.Replace("-", string.Empty));
            satirlar.Add("SUMMARY:" + ozet);
            satirlar.Add("END:VEVENT");
        }
        // Checked-out reservations are not exported. The UID combines reservation number and room,
        // so it stays stable across exports.
        foreach (Kayit k in app.Db.Satirlar("SELECT k.`giris`, k.`cikis`, r.`rez_no` FROM `rezervasyon_oda` k JOIN `rezervasyon` r ON r.`id` = k.`rezervasyon_id` WHERE k.`oda_id` = ? AND k.`cikis` >= ? AND r.`durum` IN ('opsiyon','onayli','giris_yapti') ORDER BY k.`giris`", odaId, esik))
            Olay(k.Metin("rez_no") + "-" + odaId + "@odapano", Gun(k["giris"]), Gun(k["cikis"]), "Dolu");
        // Blocks imported from iCal are not exported, so a calendar's own events are not sent back
        // to it.
        foreach (Kayit b in app.Db.Satirlar("SELECT * FROM `takvim_blok` WHERE `oda_id` = ? AND `bitis` >= ? AND `kaynak` <> 'ical' ORDER BY `baslangic`", odaId, esik))
            Olay("blok-" + b.Id + "@odapano", Gun(b["baslangic"]), Gun(b["bitis"]), "Kapalı");
        satirlar.Add("END:VCALENDAR");
        // Lines are joined with CRLF as the calendar format requires, ending with a trailing CRLF.
        return string.Join("\r\n", satirlar) + "\r\n";
    }

    // ============================================================ blok / otomatik mesaj

    public static Kayit BlokOnce(Kayit b, Kayit? eski, Uygulama app)
    {
        string bas = Gun(b["baslangic"]), bit = Gun(b["bitis"]);
        // A manual block with no end, or with end equal to start, becomes a one-night block. iCal
        // blocks keep their dates and are validated as given.
        if (bas.Length > 0 && (bit.Length == 0 || bit == bas) && b.Metin("kaynak") != "ical") { bit = GunEkle(bas, 1); b["bitis"] = bit; }
        if (bas.Length == 0 || bit.Length == 0 || string.CompareOrdinal(bit, bas) <= 0) throw new Hata("Bitiş (çıkış günü) başlangıçtan sonra olmalıdır.");
        long? haric = eski?.Id;
        // iCal blocks are only flagged for conflicts, never refused.
        if (b.Metin("kaynak") == "ical") { b["cakisma_var"] = BlokCakismalari(app, b, haric).Count > 0 ? 1 : 0; return b; }
        b["cakisma_var"] = 0;
        // Manual blocks are checked against reservations only. Overlapping other blocks is
        // allowed.
        var cakismalar = Cakismalar(app, b.Tam("oda_id"), bas, bit, null, haric).Where(c => c.Tur == "rezervasyon").ToList();
        if (cakismalar.Count > 0)
        {
            string mesaj = "Bu tarihlerde odada rezervasyon var: " + string.Join(", ", cakismalar.Select(c => c.Etiket)) + ".";
            // Administrators may close over a reservation, with a warning. Everyone else is
            // refused.
            if (!Yetkili(app)) throw new Hata(mesaj + " Önce rezervasyonu başka odaya taşıyın.");
            app.Bildir("uyari", mesaj + " Kapatma yönetici onayıyla kaydedildi.");
        }
        return b;
    }

    /// <summary>Mesaj şablonlarındaki <c>{…}</c> değişkenlerinin rezervasyona göre değerleri.</summary>
    public static Dictionary<string, string> MesajDegiskenler(Uygulama app, Kayit r)
    {
        var misafir = app.Bul("misafir", r.Tam("misafir_id")) ?? new Kayit();
        // Room details come from the first room line. A reservation without an id has no lines and
        // gets empty room values.
        var kalemler = r.Bos("id") ? new List<Kayit>() : app.Kalemler("rezervasyon", r.Id);
        var oda = kalemler.Count > 0 ? app.Bul("oda", kalemler[0].Tam("oda_id")) ?? new Kayit() : new Kayit();
        return new Dictionary<string, string>
        {
            ["{ad}"] = misafir.Metin("ad"),
            ["{soyad}"] = misafir.Metin("soyad"),
            ["{rez_no}"] = r.Metin("rez_no"),
            ["{giris_tarihi}"] = Tr.TarihBicim(r["giris_tarihi"]),
            ["{cikis_tarihi}"] = Tr.TarihBicim(r["cikis_tarihi"]),
            ["{gece}"] = r.Tam("gece").ToString(Inv),
            ["{oda}"] = string.Join(", ", kalemler.Select(k => app.GorunumAdi("oda", k.Tam("oda_id")))),
            ["{tutar}"] = Tr.ParaBicim(r.Ondalik("genel_toplam"), "₺"),
            ["{kapora}"] = Tr.ParaBicim(r.Ondalik("kapora_tutari"), "₺"),
            ["{bakiye}"] = Tr.ParaBicim(r.Ondalik("bakiye"), "₺"),
            ["{iban}"] = Cevir.Metin(app.SektorAyar("iban", "")),
            ["{opsiyon_bitis}"] = !r.Bos("opsiyon_bitis") ? Tr.TarihSaatBicim(r["opsiyon_bitis"]) : string.Empty,
            ["{konum_linki}"] = oda["konum_linki"] != null ? oda.Metin("konum_linki") : Cevir.Metin(app.SektorAyar("konum_linki", "")),
            ["{wifi}"] = oda.Metin("wifi_bilgisi"),
            ["{kapi_sifresi}"] = oda.Metin("kapi_sifresi"),
            ["{giris_saati}"] = Cevir.Metin(app.SektorAyar("giris_saati", "14:00")),
            ["{cikis_saati}"] = Cevir.Metin(app.SektorAyar("cikis_saati", "12:00")),
            ["{tesis}"] = Cevir.Metin(app.Ayar("firma_adi", app.Tanim.Ad)),
            ["{yorum_linki}"] = Cevir.Metin(app.SektorAyar("yorum_linki", "")),
        };
    }

    public static string MesajDoldur(string metin, IReadOnlyDictionary<string, string> deg) =>
        Regex.Replace(metin, @"\{[a-z_]+\}", m => deg.TryGetValue(m.Value, out string? v) ? v : m.Value);

    public static string WaLink(string? tel, string metin)
    {
        string t = Tr.TelefonUluslararasi(tel ?? string.Empty);
        // The phone is put in the link only when its converted form has at least 10 characters.
        // Otherwise the link carries the text alone.
        return "https://wa.me/" + (t.Length >= 10 ? t : string.Empty) + "?text=" + Uri.EscapeDataString(metin);
    }

    public static List<Kayit> RezSablonlari(Uygulama app, Kayit r)
    {
        // A guest without a language, or a missing guest, gets Turkish templates.
        string dil = (app.Bul("misafir", r.Tam("misafir_id")) ?? new Kayit()).MetinVeyaNull("dil") ?? "tr";
        // The reservation status selects which message events are offered, in the order shown. An
        // unknown status gives none.
        string[] olaylar = r.Metin("durum") switch
        {
            "opsiyon" => new[] { "kapora_talebi", "rezervasyon_onayi" },
            "onayli" => new[] { "rezervasyon_onayi", "kapora_talebi", "kapora_alindi", "giris_oncesi_bilgi" },
            "giris_yapti" => new[] { "hos_geldiniz", "cikis_hatirlatma" },
            "cikis_yapti" => new[] { "tesekkur_yorum" },
            "iptal" or "no_show" => new[] { "iptal_onayi" },
            _ => Array.Empty<string>(),
        };
        var sonuc = new List<Kayit>();
        foreach (string o in olaylar)
        {
            // The first active template in the guest's language is used, then the Turkish one. An
            // event with neither is skipped.
            var s = app.Db.Satir("SELECT * FROM `mesaj_sablonu` WHERE `olay` = ? AND `dil` = ? AND `aktif` = 1 ORDER BY `id`", o, dil)
                ?? app.Db.Satir("SELECT * FROM `mesaj_sablonu` WHERE `olay` = ? AND `dil` = 'tr' AND `aktif` = 1 ORDER BY `id`", o);
            if (s != null) sonuc.Add(s);
        }
        return sonuc;
    }

    // ============================================================ oda durumu / doluluk

    /// <summary>Odanın bugünkü durum etiketi.</summary>
    public static string OdaDurumBugun(Uygulama app, long odaId)
    {
        string bugun = Tr.Bugun();
        // Matches stays covering today, inclusive at both ends. The newest check-in comes first,
        // so on a turnover day the arriving stay decides the label.
        const string sql = "SELECT r.`durum`, k.`giris`, k.`cikis` FROM `rezervasyon_oda` k JOIN `rezervasyon` r ON r.`id` = k.`rezervasyon_id` WHERE k.`oda_id` = ? AND k.`giris` <= ? AND k.`cikis` >= ? AND r.`durum` IN ('opsiyon','onayli','giris_yapti') ORDER BY k.`giris` DESC";
        Kayit? s = app.Db.Satir(sql, odaId, bugun, bugun);
        if (s == null) return "Boş";
        // A checked-in stay reads "Bugün çıkış" on its check-out day and "Dolu" otherwise.
        if (s.Metin("durum") == "giris_yapti") return Gun(s["cikis"]) == bugun ? "Bugün çıkış" : "Dolu";
        // A stay not checked in reads "Bugün giriş" on its arrival day, "Boş" on its check-out
        // day, and otherwise "Gelmedi", meaning the guest is overdue.
        return Gun(s["giris"]) == bugun ? "Bugün giriş" : (Gun(s["cikis"]) == bugun ? "Boş" : "Gelmedi");
    }

    /// <summary>
    /// Ordinal max and min on ISO date strings, used to clip stays and blocks to the reporting
    /// range.
    /// </summary>
    private static string EnBuyuk(string a, string b) => string.CompareOrdinal(a, b) < 0 ? b : a;
    private static string EnKucuk(string a, string b) => string.CompareOrdinal(a, b) > 0 ? b : a;

    /// <summary>Tarih aralığının (bitiş dahil) doluluk metrikleri: satılabilir oda-gece (kapatmalar düşülür), satılan
    /// gece, doluluk oranı, gelir, KV/KDV hariç matrah, ortalama gecelik ve oda başı gelir.</summary>
    public static DolulukMetrik DolulukHesap(Uygulama app, string bas, string bit, long? tipId = null)
    {
        var db = app.Db;
        // The end date is inclusive, so the range runs to the day after. A range from day 1 to day
        // 7 covers 7 days.
        string son = GunEkle(bit, 1);
        // The type filter is appended to all three queries, so room count, closures and sales
        // cover the same rooms.
        string tipSart = tipId > 0L ? " AND o.`oda_tipi_id` = " + tipId.Value.ToString(Inv) : string.Empty;
        long odaSayisi = db.DegerTam("SELECT COUNT(*) FROM `oda` o WHERE 1 = 1" + tipSart);
        int gunSayisi = GunFark(bas, son);
        long kapali = 0L;
        // Only manual closure, maintenance and owner-use blocks reduce sellable nights. iCal
        // blocks do not.
        foreach (Kayit b in db.Satirlar("SELECT b.`baslangic`, b.`bitis` FROM `takvim_blok` b JOIN `oda` o ON o.`id` = b.`oda_id` WHERE b.`kaynak` IN ('manuel_kapatma','bakim','sahip_kullanimi') AND b.`baslangic` < ? AND b.`bitis` > ?" + tipSart, son, bas))
            kapali += GunFark(EnBuyuk(bas, Gun(b["baslangic"])), EnKucuk(son, Gun(b["bitis"])));
        int satilan = 0;
        decimal gelir = 0m, matrah = 0m;
        decimal kdv = AyarSayi(app, "kdv_konaklama", 10m);
        string sql = "SELECT k.`giris`, k.`cikis`, k.`tutar`, k.`gece` FROM `rezervasyon_oda` k JOIN `rezervasyon` r ON r.`id` = k.`rezervasyon_id` JOIN `oda` o ON o.`id` = k.`oda_id` WHERE r.`durum` IN ('opsiyon','onayli','giris_yapti','cikis_yapti') AND k.`giris` < ? AND k.`cikis` > ?" + tipSart;
        var kvOranlari = new Dictionary<string, decimal>();
        foreach (Kayit k in db.Satirlar(sql, son, bas))
        {
            long gece = Math.Max(1L, k.Tam("gece"));
            // The line total is spread evenly over its nights. A zero night count is treated as
            // one.
            decimal gecelik = k.Ondalik("tutar") / gece;
            // Only the nights inside the range are counted and valued.
            foreach (string g in Geceler(EnBuyuk(bas, Gun(k["giris"])), EnKucuk(son, Gun(k["cikis"]))))
            {
                satilan++;
                gelir += gecelik;
                // The KV rate is looked up once per date and cached, since many stays share the
                // same nights.
                if (!kvOranlari.TryGetValue(g, out decimal kv)) kvOranlari[g] = kv = KvOrani(app, g);
                // The net base strips KV and KDV from each night with that night's KV rate, the
                // same compounding as VergiAyristir but without rounding.
                matrah += gecelik / ((1m + kv / 100m) * (1m + kdv / 100m));
            }
        }
        // With 10 rooms over 7 days and 5 closed nights, 65 are sellable. Selling 39 gives 60.0%
        // occupancy.
        long satilabilir = Math.Max(0L, odaSayisi * gunSayisi - kapali);
        // The average nightly rate and revenue per room use the net base, not gross revenue. They
        // are 0 when their divisor is 0.
        return new DolulukMetrik(odaSayisi, gunSayisi, satilan, satilabilir, satilabilir > 0L ? Yuvarla((decimal)satilan / satilabilir * 100m, 1) : 0m, Yuvarla(gelir, 2), Yuvarla(matrah, 2), satilan > 0 ? Yuvarla(matrah / satilan, 2) : 0m, satilabilir > 0L ? Yuvarla(matrah / satilabilir, 2) : 0m);
    }

    // ============================================================ ilk kurulum

    /// <summary>Varsayılan satış kanalları ve (hiç şablon yoksa) mesaj şablonları.</summary>
    public static void Baslangic(Uygulama app)
    {
        foreach (var (ad, tur, komisyon, model, renk) in new[]
        {
            ("Booking.com", "ota", 15, "misafir_tesiste_oder", "#003580"),
            ("Airbnb", "ota", 3, "kanal_tahsil_eder", "#ff5a5f"),
            ("Expedia", "ota", 18, "kanal_tahsil_eder", "#c9a100"),
            ("Telefon / WhatsApp", "direkt", 0, "misafir_tesiste_oder", "#16a34a"),
            ("Web sitesi", "direkt", 0, "misafir_tesiste_oder", "#9a3412"),
            ("Kapıdan gelen", "walk_in", 0, "misafir_tesiste_oder", "#64748b"),
        })
        {
            // A channel is added only when none with the same name exists, so running this again
            // adds no duplicates.
            if (app.Say("kanal", new Kosul { ["ad"] = ad }) == 0)
                app.Kaydet("kanal", new Kayit { ["ad"] = ad, ["tur"] = tur, ["komisyon_orani"] = komisyon, ["tahsilat_modeli"] = model, ["renk"] = renk, ["aktif"] = 1 }, null, null, KaydetSecenek.SessizSecenek);
        }
        // Templates are seeded only into an empty table, so edited or deleted templates are not
        // restored.
        if (app.Say("mesaj_sablonu", new Kosul()) > 0) return;
        foreach (var (ad, olay, dil, metin) in new[]
        {
            ("Rezervasyon onayı", "rezervasyon_onayi", "tr", "Merhaba {ad},\n{tesis} rezervasyonunuz onaylandı.\nRezervasyon no: {rez_no}\nGiriş: {giris_tarihi} ({giris_saati}'dan itibaren)\nÇıkış: {cikis_tarihi} ({cikis_saati}'e kadar)\nOda: {oda} · {gece} gece\nToplam: {tutar} · Kalan: {bakiye}\nKonum: {konum_linki}\nGörüşmek üzere!"),
            ("Booking confirmation", "rezervasyon_onayi", "en", "Dear {ad},\nyour booking at {tesis} is confirmed.\nBooking no: {rez_no}\nCheck-in: {giris_tarihi} (from {giris_saati})\nCheck-out: {cikis_tarihi} (until {cikis_saati})\nRoom: {oda} · {gece} nights\nTotal: {tutar} · Balance: {bakiye}\nLocation: {konum_linki}\nSee you soon!"),
            ("Kapora talebi", "kapora_talebi", "tr", "Merhaba {ad},\n{giris_tarihi} – {cikis_tarihi} tarihleri için {oda} odasını {opsiyon_bitis} tarihine kadar sizin için ayırdık.\nRezervasyonun kesinleşmesi için {kapora} kaporayı aşağıdaki hesaba gönderebilirsiniz:\n{iban}\nAçıklamaya {rez_no} yazmanız yeterli."),
            ("Deposit request", "kapora_talebi", "en", "Dear {ad},\nwe are holding {oda} for {giris_tarihi} – {cikis_tarihi} until {opsiyon_bitis}.\nTo confirm, please transfer the deposit of {kapora} to:\n{iban}\nReference: {rez_no}"),
            ("Kapora alındı", "kapora_alindi", "tr", "Merhaba {ad},\n{kapora} kaporanız ulaştı, {rez_no} numaralı rezervasyonunuz kesinleşti. Kalan {bakiye} girişte ödenebilir.\nSizi ağırlamak için sabırsızlanıyoruz."),
            ("Deposit received", "kapora_alindi", "en", "Dear {ad},\nwe have received your deposit of {kapora}; booking {rez_no} is now confirmed. The balance of {bakiye} is payable on arrival."),
            ("Giriş öncesi bilgi", "giris_oncesi_bilgi", "tr", "Merhaba {ad}, yarın sizi bekliyoruz!\nGiriş saati: {giris_saati}\nKonum: {konum_linki}\nOda / ünite: {oda}\nKapı şifresi: {kapi_sifresi}\nWi-Fi: {wifi}\nYolculuğunuz keyifli geçsin."),
            ("Arrival information", "giris_oncesi_bilgi", "en", "Dear {ad}, we look forward to welcoming you tomorrow!\nCheck-in from: {giris_saati}\nLocation: {konum_linki}\nRoom / unit: {oda}\nDoor code: {kapi_sifresi}\nWi-Fi: {wifi}\nHave a safe trip."),
            ("Anreiseinformationen", "giris_oncesi_bilgi", "de", "Liebe/r {ad}, wir freuen uns, Sie morgen begrüßen zu dürfen!\nCheck-in ab: {giris_saati}\nAnfahrt: {konum_linki}\nZimmer / Einheit: {oda}\nTürcode: {kapi_sifresi}\nWLAN: {wifi}\nGute Reise!"),
            ("Информация о заезде", "giris_oncesi_bilgi", "ru", "Здравствуйте, {ad}! Ждём вас завтра.\nЗаезд с {giris_saati}\nКак добраться: {konum_linki}\nНомер: {oda}\nКод двери: {kapi_sifresi}\nWi-Fi: {wifi}\nХорошей дороги!"),
            ("Çıkış hatırlatma", "cikis_hatirlatma", "tr", "Merhaba {ad}, çıkış saatimiz {cikis_saati}. Kalan hesabınız: {bakiye}. Geç çıkış isterseniz resepsiyona yazmanız yeterli."),
            ("Check-out reminder", "cikis_hatirlatma", "en", "Dear {ad}, check-out time is {cikis_saati}. Your balance: {bakiye}. Please let us know at the reception if you would like a late check-out."),
            ("Hoş geldiniz", "hos_geldiniz", "tr", "Hoş geldiniz {ad}! Odanız: {oda}. Wi-Fi: {wifi}. Kahvaltı 08.00–10.30 arası bahçede. İhtiyacınız olursa bu numaraya yazabilirsiniz."),
            ("Welcome", "hos_geldiniz", "en", "Welcome {ad}! Your room: {oda}. Wi-Fi: {wifi}. Breakfast is served in the garden 08:00–10:30. Message us here anytime."),
            ("Teşekkür ve yorum", "tesekkur_yorum", "tr", "Merhaba {ad},\n{tesis}'i tercih ettiğiniz için teşekkür ederiz. Konaklamanızı değerlendirirseniz çok seviniriz:\n{yorum_linki}"),
            ("Thank you", "tesekkur_yorum", "en", "Dear {ad},\nthank you for staying at {tesis}. We would be grateful if you could share your experience:\n{yorum_linki}"),
            ("İptal onayı", "iptal_onayi", "tr", "Merhaba {ad},\n{rez_no} numaralı rezervasyonunuz iptal edilmiştir. İade ya da iptal bedeli bilgisi için bize yazabilirsiniz."),
        })
        {
            // Every template is seeded as active and sent over the messaging channel, so
            // RezSablonlari can offer them at once.
            app.Kaydet("mesaj_sablonu", new Kayit { ["ad"] = ad, ["olay"] = olay, ["dil"] = dil, ["gonderim_kanali"] = "whatsapp", ["metin"] = metin, ["aktif"] = 1 }, null, null, KaydetSecenek.SessizSecenek);
        }
    }

    // ============================================================ tarih yardımcıları

    /// <summary>MRZ'deki YYAAGG tarihini YYYY-AA-GG'ye çevirir; doğum tarihinde yüzyıl bugünün yılına göre seçilir.
    /// Geçersiz tarihte <c>null</c>.</summary>
    internal static string? MrzTarihi(string yymmdd, bool dogumMu)
    {
        // Non-digit input, such as filler characters, gives null.
        if (!Regex.IsMatch(yymmdd, @"^[0-9]+$")) return null;
        var yy = int.Parse(yymmdd.Substring(0, 2), Inv);
        // A birth year above the current year's last two digits falls in the 1900s, otherwise in
        // the 2000s. Expiry years are always in the 2000s.
        var yyyy = dogumMu ? (yy > (Saat.Simdi.Year % 100) ? 1900 + yy : 2000 + yy) : (2000 + yy);
        var ay = int.Parse(yymmdd.Substring(2, 2), Inv);
        var gun = int.Parse(yymmdd.Substring(4, 2), Inv);
        // Month and day are checked against the real month length, so 31 February gives null
        // instead of an invalid date.
        if (ay < 1 || ay > 12 || gun < 1 || gun > DateTime.DaysInMonth(yyyy, ay)) return null;
        return yyyy.ToString("0000", Inv) + "-" + yymmdd.Substring(2, 2) + "-" + yymmdd.Substring(4, 2);
    }

    /// <summary>Verilen zamandan bu yana geçen dakika (en az 0).</summary>
    internal static int GecenDakika(object? zaman)
    {
        var t = Cevir.Tarih(zaman);
        // Minutes are floored, a future time counts as 0, and an unreadable value also gives 0.
        return t.HasValue ? Math.Max(0, (int)Math.Floor((Saat.Simdi - t.Value).TotalSeconds / 60d)) : 0;
    }
}
