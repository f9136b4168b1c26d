/*
 * Builds the occupancy page: a grid of rooms against days showing in-house reservations and
 * calendar blocks as coloured bars, with a daily occupancy row, filter controls and a
 * quick-reservation form above it. Ciz reads the page parameters, collects reservation and block
 * segments for the visible window, counts sold and closed rooms per day and hands everything to
 * Takvim for drawing. All state travels through b.Parametreler: the filter buttons, the form
 * buttons and the empty-cell clicks rewrite those parameters and call b.Yenile, and Ciz rebuilds
 * the page from them. Form values survive a reload as "h_"-prefixed parameters, and a pending
 * error travels as "h_hata".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CY.Arayuz;
using CY.Veri;

namespace OdaPano;

/// <summary>Gantt: oda × gün doluluk matrisi, in-house + iCal, hızlı rezervasyon.</summary>
public static class DolulukSayfasi
{
    /// <summary>
    /// Column widths in WPF device-independent units: the first grid column holds the room name and
    /// every other column is one day.
    /// </summary>
    private const double OdaGenislik = 136, GunGenislik = 50;

    /// <summary>
    /// Invariant culture, so ids, day counts and yyyy-MM-dd dates are formatted the same on every
    /// machine.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// The quick-form field keys; Ciz copies each one from its "h_" parameter, and FormDegerleri in
    /// HizliForm writes the same sixteen keys back.
    /// </summary>
    private static readonly string[] FormAlanlari =
    [
        "oda_id", "giris", "cikis", "blok", "kanal_id", "yetiskin", "cocuk", "cocuk_yaslari",
        "durum", "kanal_rez_no", "misafir_id", "ad", "soyad", "telefon", "dil", "ozel_istek",
    ];

    /// <summary>
    /// Maps a reservation status to a palette colour key; any other status, including checked-out,
    /// falls to gray.
    /// </summary>
    private static string DurumRengi(string durum) => durum switch
    {
        "opsiyon" => "sari",
        "onayli" => "mavi",
        "giris_yapti" => "yesil",
        _ => "gri",
    };

    /// <summary>
    /// One bar in a room row. Bas and Bit are yyyy-MM-dd strings, with Bit exclusive (the checkout
    /// day), so ordinal string comparison orders them like dates. Varlik and Id name the record
    /// opened on click; Satilan marks reservations and iCal blocks, while Kapali marks manual
    /// blocks.
    /// </summary>
    private sealed record Segment(string Bas, string Bit, string Renk, string Etiket,
        string Varlik, long Id, string Baslik, bool Satilan, bool Kapali);

    /// <summary>
    /// Builds the whole page body from the parameters in b and returns it wrapped by Sonuc. It
    /// returns early, with only the filter and an empty-state card, when no room matches.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        var h = new Dictionary<string, string>(StringComparer.Ordinal);
        // Falls back to the default only when the key is missing or null; an empty string is
        // returned as is.
        string Al(string k, string varsayilan = "") => h.TryGetValue(k, out var v) && v is not null ? v : varsayilan;

        var bugun = Tr.Bugun();
        // Any day count other than 7, 14 or 30 falls back to 14.
        int gunSay = (int)Cevir.Tam(Op.Metin(b.Al("gun", "14")));
        if (gunSay is not (7 or 14 or 30)) gunSay = 14;
        // With no usable start date, the window starts yesterday, so today lands in the second day
        // column.
        string bas = Alan.TarihCoz(Op.Metin(b.Al("bas", ""))) ?? Op.GunEkle(bugun, -1);
        string bit = Op.GunEkle(bas, gunSay);
        long tipFiltre = Cevir.Tam(Op.Metin(b.Al("tip", "")));

        // hızlı rezervasyon formu: h_ ön ekli parametreler
        if (b.Parametreler.Keys.Any(k => k.StartsWith("h_", StringComparison.Ordinal) && k != "h_hata"))
        {
            // Form values from an earlier render take precedence over redirect parameters. A
            // leftover "h_hata" alone does not count as form state.
            foreach (var alan in FormAlanlari)
                if (b.Parametreler.TryGetValue("h_" + alan, out var d))
                    h[alan] = d;
        }
        else
        {
            // Yönlendirme parametrelerinden ön doldurma
            h["oda_id"] = Op.Metin(b.Al("oda", ""));
            // Redirect parameters such as "oda", "giris" and "cikis" come from an empty-cell click
            // in Takvim or from another page.
            h["giris"] = Op.Metin(b.Al("giris", ""));
            h["cikis"] = Op.Metin(b.Al("cikis", ""));
            h["blok"] = Op.Metin(b.Al("blok", ""));
            h["kanal_id"] = Op.Metin(b.Al("kanal", ""));
            // Converting an iCal block: room, dates and block id come from the block record, and
            // the channel comes from its iCal connection when one is set.
            if (Op.Metin(b.Al("v", "")) == "takvim_blok")
            {
                // iCal bloğunu in-house rezervasyona dönüştür (oda/tarih/kanal ön dolgu)
                var blok = b.Id is { } bid ? app.Bul("takvim_blok", bid) : null;
                if (blok is not null)
                {
                    // A block with no connection id leaves the channel empty.
                    var bag = blok.Bos("ical_baglanti_id") ? null : app.Bul("ical_baglanti", blok.Tam("ical_baglanti_id"));
                    h["oda_id"] = blok.Metin("oda_id");
                    h["giris"] = Op.Gun(blok["baslangic"]);
                    h["cikis"] = Op.Gun(blok["bitis"]);
                    // The block id rides along in the form, so the conflict check ignores this
                    // block and the form title changes.
                    h["blok"] = blok.Id.ToString(Inv);
                    h["kanal_id"] = bag is null ? string.Empty : bag.Metin("kanal_id");
                }
            }
        }
        // Every collected value, from either path, goes through Op.Metin before any check below
        // reads it.
        foreach (var anahtar in h.Keys.ToList())
            h[anahtar] = Op.Metin(h[anahtar]);

        // The error is read and then removed, so it is shown on this render only and a later
        // reload without a new error does not repeat it.
        string? hata = b.Al("h_hata", null);
        b.Parametreler.Remove("h_hata");

        var parca = Ui.Dikey(16);
        // The form opens only when a room and a check-in are known. If check-out is missing, or is
        // on or before check-in, it becomes check-in plus one day, giving one night.
        if (Al("oda_id").Length > 0 && Al("giris").Length > 0)
        {
            if (Al("cikis").Length == 0 || string.CompareOrdinal(Al("cikis"), Al("giris")) <= 0)
                h["cikis"] = Op.GunEkle(Al("giris"), 1);
            parca.Children.Add(HizliForm(app, b, h, hata));
        }

        // The filter card is added even when no room exists.
        parca.Children.Add(Filtre(app, b, bas, gunSay, tipFiltre, bit));

        // Odalar
        var kosul = new Kosul();
        // The type filter limits only the listed rooms. Segments are fetched for all rooms, but
        // only rows for the listed rooms are drawn and counted.
        if (tipFiltre != 0) kosul["oda_tipi_id"] = tipFiltre;
        var odalar = app.Listele("oda", kosul, "sira ASC, oda_no ASC");
        if (odalar.Count == 0)
        {
            parca.Children.Add(Ui.Kart(Ui.Bos("Henüz oda tanımlı değil.", "yatak",
                Ui.Buton("Oda ekle", "ana", "ekle", () => { if (Gezgin.YeniKayit("oda") is not null) b.Yenile(); }))));
            // The early return still goes through Sonuc, so the header action stays available.
            return Sonuc(app, b, parca);
        }

        // Day strings for the visible window, from bas up to but not including bit.
        var gunler = Enumerable.Range(0, gunSay).Select(i => Op.GunEkle(bas, i)).ToList();
        var segmentler = new Dictionary<long, List<Segment>>();

        // Groups segments by room id, creating the list on first use.
        void SegmentEkle(long oda, Segment s)
        {
            if (!segmentler.TryGetValue(oda, out var l)) segmentler[oda] = l = [];
            l.Add(s);
        }

        // Channel id to name, used in reservation tooltips and in iCal block labels.
        var kanallar = app.Listele("kanal", new Kosul(), "id ASC").ToDictionary(k => k.Id, k => k.Metin("ad"));
        // Half-open overlap test: a room line is kept when it starts before the window end and
        // ends after the window start. Only the four listed statuses appear.
        foreach (var k in app.Db.Satirlar(
            "SELECT k.`oda_id`, k.`giris`, k.`cikis`, r.`id` AS rid, r.`rez_no`, r.`durum`, r.`misafir_id`, r.`kanal_id`, r.`bakiye`, r.`kapora_alindi` FROM `rezervasyon_oda` k JOIN `rezervasyon` r ON r.`id` = k.`rezervasyon_id` WHERE k.`giris` < ? AND k.`cikis` > ? AND r.`durum` IN ('opsiyon','onayli','giris_yapti','cikis_yapti') ORDER BY k.`giris`",
            bit, bas))
        {
            // The guest display name becomes the bar label. The tooltip joins reservation number,
            // guest, channel name (empty if unknown) and status text, and adds the balance only
            // when it is above 0.009.
            string no = app.GorunumAdi("misafir", k.Tam("misafir_id"));
            SegmentEkle(k.Tam("oda_id"), new Segment(Op.Gun(k["giris"]), Op.Gun(k["cikis"]),
                DurumRengi(k.Metin("durum")), no, "rezervasyon", k.Tam("rid"),
                k.Metin("rez_no") + " · " + no + " · " + (kanallar.TryGetValue(k.Tam("kanal_id"), out var kn) ? kn : string.Empty)
                + " · " + app.Goster("rezervasyon", "durum", k["durum"])
                + (k.Ondalik("bakiye") > 0.009m ? " · bakiye " + Tr.ParaBicim(k.Ondalik("bakiye")) : string.Empty), true, false));
        }

        // Calendar blocks use the same overlap test as reservations.
        foreach (var k in app.Db.Satirlar(
            "SELECT * FROM `takvim_blok` WHERE `baslangic` < ? AND `bitis` > ? ORDER BY `baslangic`", bit, bas))
        {
            // An iCal block already linked to a reservation would duplicate that reservation's
            // bar, so it is skipped.
            if (k.Metin("kaynak") == "ical" && !k.Bos("rezervasyon_id")) continue; // zaten sistemdeki gerçek rezervasyon
            bool ical = k.Metin("kaynak") == "ical";
            var bag = ical && !k.Bos("ical_baglanti_id") ? app.Bul("ical_baglanti", k.Tam("ical_baglanti_id")) : null;
            // An iCal block is labelled with its connection's channel name, or "iCal" when there
            // is none. Any other block is labelled with its display source text.
            string etiket = ical ? (bag is not null && kanallar.TryGetValue(bag.Tam("kanal_id"), out var kn) ? kn : "iCal")
                                 : app.Goster("takvim_blok", "kaynak", k["kaynak"]);
            // The stored conflict flag colours an iCal block red instead of turquoise, and manual
            // blocks are purple. The last two arguments make iCal blocks count as sold and manual
            // blocks as closed.
            bool cakisma = k.Tam("cakisma_var") == 1;
            SegmentEkle(k.Tam("oda_id"), new Segment(Op.Gun(k["baslangic"]), Op.Gun(k["bitis"]),
                ical ? (cakisma ? "kirmizi" : "turkuaz") : "mor",
                etiket,
                "takvim_blok",
                k.Id,
                etiket + (k.Bos("ozet") ? string.Empty : " · " + k.Metin("ozet")) + (cakisma ? " · ÇAKIŞMA" : string.Empty),
                ical, !ical));
        }

        // Günlük satılan / kapalı oda sayıları
        var satilan = new int[gunSay];
        var kapali = new int[gunSay];
        // Counts run only over the listed rooms, so the occupancy row follows the type filter. A
        // segment covers day g when Bas <= g < Bit. Every covering segment adds one, with closed
        // taking precedence over sold.
        foreach (var o in odalar)
        {
            if (!segmentler.TryGetValue(o.Id, out var segs)) continue;
            foreach (var s in segs)
                for (int i = 0; i < gunSay; i++)
                {
                    string g = gunler[i];
                    if (string.CompareOrdinal(s.Bas, g) > 0 || string.CompareOrdinal(s.Bit, g) <= 0) continue;
                    if (s.Kapali) kapali[i]++; else if (s.Satilan) satilan[i]++;
                }
        }

        // The grid needs bit to clip bars that run past the window.
        var tablo = Takvim(app, b, odalar, gunler, segmentler, satilan, kapali, bugun, bit);

        // Gösterge + kaydırıcı
        var gosterge = new WrapPanel();
        // Legend labels match the colour keys used by DurumRengi and by the block colouring above.
        foreach (var (ad, renk) in new[] { ("Opsiyonlu", "sari"), ("Onaylı", "mavi"), ("İçeride", "yesil"),
            ("Çıkış yaptı", "gri"), ("Dış kanal (iCal)", "turkuaz"), ("Çakışma", "kirmizi"), ("Kapalı / bakım", "mor") })
        {
            var r = Ui.Rozet(ad, renk, true);
            r.Margin = new Thickness(0, 0, 6, 4);
            gosterge.Children.Add(r);
        }
        var ipucu = Ui.Ipucu("Oda numarasının yanındaki nokta temizlik durumudur. Boş hücreye tıklayarak hızlı rezervasyon açın.");
        ipucu.VerticalAlignment = VerticalAlignment.Center;
        gosterge.Children.Add(ipucu);

        // The grid sits in a horizontal scroller because 30 day columns are wider than most
        // windows.
        var takvimIcerik = Ui.Dikey(10, gosterge, Ui.YatayKaydirici(tablo));
        takvimIcerik.Margin = new Thickness(16, 12, 16, 14);
        parca.Children.Add(Ui.Kart(takvimIcerik));
        return Sonuc(app, b, parca);
    }

    // ---------------------------------------------------------------- Çerçeve

    private static SayfaIcerigi Sonuc(Uygulama app, SayfaBaglami b, UIElement govde)
    {
        // The "new reservation" action appears only for users allowed to write reservations; it
        // reloads only when a record was created.
        var sonuc = new SayfaIcerigi(govde);
        if (app.Kimlik.Izin("rezervasyon", "yaz"))
            sonuc.Aksiyonlar.Add(Ui.Buton("Yeni rezervasyon", "ana", "ekle", () =>
            { if (Gezgin.YeniKayit("rezervasyon") is not null) b.Yenile(); }));
        return sonuc;
    }

    /// <summary>
    /// Navigates by replacing every parameter: the form state, the prefill keys and any error are
    /// dropped. It then sets window start, day count, optional type and extra keys, and reloads.
    /// </summary>
    private static void Git(SayfaBaglami b, string bas, int gun, long tip,
        IDictionary<string, string>? ek = null)
    {
        b.Parametreler.Clear();
        b.Parametreler["bas"] = bas;
        b.Parametreler["gun"] = gun.ToString(Inv);
        if (tip != 0) b.Parametreler["tip"] = tip.ToString(Inv);
        if (ek is not null) foreach (var kv in ek) b.Parametreler[kv.Key] = kv.Value;
        b.Yenile();
    }

    /// <summary>
    /// Filter bar. "Göster" applies the picked values, the arrows shift by one window length, and
    /// "Bugün" returns to yesterday and also clears the type filter.
    /// </summary>
    private static UIElement Filtre(Uygulama app, SayfaBaglami b, string bas, int gunSay, long tipFiltre, string bit)
    {
        // The window start must already be in yyyy-MM-dd form, since it is parsed back exactly.
        var basG = Ui.Tarih("Başlangıç", DateTime.ParseExact(bas, "yyyy-MM-dd", Inv));
        basG.Width = 160;
        var gunG = Ui.Secim("Gün sayısı",
            [new SecimOgesi("7", "7 gün"), new SecimOgesi("14", "14 gün"), new SecimOgesi("30", "30 gün")],
            gunSay.ToString(Inv));
        gunG.Width = 120;
        var tipG = Ui.Secim("Oda tipi", app.Listele("oda_tipi", new Kosul(), "ad ASC").Select(t => new SecimOgesi(t.Id.ToString(Inv), t.Metin("ad"))),
            tipFiltre == 0 ? null : tipFiltre.ToString(Inv), "Tüm oda tipleri");
        tipG.Width = 200;
        // An empty date picker keeps the current start, and an unpicked day count falls back to
        // 14.
        var goster = Ui.Buton("Göster", "ikincil", "filtre", () =>
            Git(b, basG.Deger?.ToString("yyyy-MM-dd", Inv) ?? bas, (int)Cevir.Tam(gunG.SeciliDeger ?? "14"),
                Cevir.Tam(tipG.SeciliDeger)));
        var geri = Ui.Buton("‹", "hayalet", null, () => Git(b, Op.GunEkle(bas, -gunSay), gunSay, tipFiltre), "Önceki dönem");
        var bugunB = Ui.Buton("Bugün", "hayalet", null, () => Git(b, Op.GunEkle(Tr.Bugun(), -1), gunSay, 0), null);
        // The next window starts at the current exclusive end, so consecutive windows neither
        // overlap nor leave a gap.
        var ileri = Ui.Buton("›", "hayalet", null, () => Git(b, bit, gunSay, tipFiltre), "Sonraki dönem");
        foreach (FrameworkElement dugme in new FrameworkElement[] { goster, geri, bugunB, ileri })
            dugme.VerticalAlignment = VerticalAlignment.Bottom;
        var w = new WrapPanel();
        foreach (FrameworkElement el in new FrameworkElement[] { basG, gunG, tipG, goster, geri, bugunB, ileri })
        {
            el.Margin = new Thickness(0, 0, 10, 4);
            w.Children.Add(el);
        }
        return Ui.Kart(w);
    }

    // ---------------------------------------------------------------- Hızlı rezervasyon

    private static UIElement HizliForm(Uygulama app, SayfaBaglami b, Dictionary<string, string> h, string? hataMetni)
    {
        const int enAzYetiskin = 1;
        // Unlike Ciz's helper, an empty string also counts as missing here, so blank fields get
        // their defaults.
        string Al(string k, string varsayilan = "") => h.TryGetValue(k, out var v) && !string.IsNullOrEmpty(v) ? v : varsayilan;

        // The room list ignores the page's type filter, so any room can be chosen.
        var odaSec = Ui.Secim("Oda", app.Listele("oda", new Kosul(), "sira ASC, oda_no ASC").Select(o => new SecimOgesi(o.Id.ToString(Inv),
            (o.Metin("oda_no") + " " + o.Metin("ad")).Trim())), Al("oda_id"));
        // Only active channels can be chosen, and blacklisted guests are left out of the guest
        // picker.
        var kanallar = app.Listele("kanal", new Kosul { ["aktif"] = 1 }, "ad ASC");
        var kanalSec = Ui.Secim("Kanal", kanallar.Select(k => new SecimOgesi(k.Id.ToString(Inv), k.Metin("ad"))), Al("kanal_id"), "Seçiniz…");
        var misafirler = app.Listele("misafir", new Kosul { ["kara_liste"] = 0 }, "soyad ASC, ad ASC", 400);
        var misafirSec = Ui.AramaliSecim("Kayıtlı misafir",
            misafirler.Select(m => new SecimOgesi(m.Id.ToString(Inv),
                m.Metin("soyad") + ", " + m.Metin("ad") + (m.Bos("telefon") ? string.Empty : " · " + m.Metin("telefon")))).ToList(),
            Al("misafir_id").Length > 0 ? Al("misafir_id") : null, "Boş bırakın: yeni misafir");

        // Channel 0 means none and is passed to pricing as null.
        long kanal = Cevir.Tam(Al("kanal_id"));
        long? kanalId = kanal == 0 ? null : kanal;
        long yetiskin = Cevir.Tam(Al("yetiskin", "2"));
        // A throwaway record used only for pricing. An adult count of 0 (blank or unparsable) is
        // priced as 2 adults.
        var ornek = new Kayit
        {
            ["oda_id"] = Cevir.Tam(Al("oda_id")), ["giris"] = Al("giris"), ["cikis"] = Al("cikis"),
            ["yetiskin"] = yetiskin == 0 ? 2L : yetiskin, ["cocuk"] = Cevir.Tam(Al("cocuk", "0")),
            ["cocuk_yaslari"] = Al("cocuk_yaslari"),
        };
        var fiyat = Op.KalemFiyat(app, ornek, kanalId);
        long blok = Cevir.Tam(Al("blok"));
        // Conflicts are checked only once a room is chosen. The block being converted is passed so
        // it does not conflict with itself.
        var cakismalar = Cevir.Tam(Al("oda_id")) == 0
            ? []
            : Op.Cakismalar(app, Cevir.Tam(Al("oda_id")), Al("giris"), Al("cikis"), null, blok == 0 ? null : blok);
        // The deposit rate setting gets 30 as its fallback value.
        var kaporaOrani = Op.AyarSayi(app, "kapora_orani", 30m);

        // The deposit is the total times the rate over 100, rounded to whole units: a total of
        // 4500 at 30 gives 1350. Minimum nights turns red when the stay is shorter than the
        // minimum.
        var ozet = Ui.Dikey(12,
            Ui.Izgara(new UIElement[]
            {
                Ui.Istatistik("Konaklama", Tr.ParaBicim(fiyat.Tutar), "para", "yesil",
                    fiyat.Gece + " gece · ort. " + Tr.ParaBicim(fiyat.Ortalama)),
                Ui.Istatistik("Kapora (%" + Tr.SayiKisa(kaporaOrani, 4) + ")",
                    Tr.ParaBicim(Op.Yuvarla(fiyat.Tutar * kaporaOrani / 100m, 0)), "cuzdan", "mavi"),
                Ui.Istatistik("En az gece", fiyat.MinGece.ToString(Inv), "takvim",
                    fiyat.Gece < fiyat.MinGece ? "kirmizi" : "gri"),
            }, 3, 12, 170));
        if (cakismalar.Count > 0)
            ozet.Children.Add(Ui.Uyari("Bu oda ve tarihlerde çakışma var: " +
                string.Join("; ", cakismalar.Select(c => c.Etiket)), "hata"));
        if (fiyat.KisiAsim) ozet.Children.Add(Ui.Uyari($"Oda en fazla {fiyat.MaxKisi} kişiliktir.", "hata"));
        // The night-by-night breakdown uses a monospace font so its columns line up.
        if (fiyat.Dokum.Length > 0)
        {
            var dokum = Ui.Yazi(fiyat.Dokum, false, 12.5, false, true);
            dokum.FontFamily = new FontFamily("Consolas, Segoe UI");
            dokum.Margin = new Thickness(4, 6, 0, 4);
            ozet.Children.Add(new Expander
            {
                Header = Ui.Yazi("Gece gece fiyat", false, 12.8, true),
                Content = dokum,
            });
        }
        if (!string.IsNullOrEmpty(hataMetni))
            ozet.Children.Add(Ui.Uyari(hataMetni, "hata"));

        var giris = Ui.Tarih("Giriş", Cevir.Tarih(Al("giris")));
        var cikis = Ui.Tarih("Çıkış", Cevir.Tarih(Al("cikis")));
        // The adult control enforces at least one adult; children may be zero.
        var yetiskinG = Ui.Sayi("Yetişkin", Cevir.Ondalik(Al("yetiskin", "2")), 0, min: enAzYetiskin);
        var cocukG = Ui.Sayi("Çocuk", Cevir.Ondalik(Al("cocuk", "0")), 0, min: 0);
        var yaslar = Ui.Metin("Çocuk yaşları", Al("cocuk_yaslari"), "ör. 4, 9");
        var durum = Ui.Secim("Durum", [new SecimOgesi("onayli", "Onaylı"), new SecimOgesi("opsiyon", "Opsiyonlu")], Al("durum", "onayli"));
        var kanalNo = Ui.Metin("Kanal rez. no", Al("kanal_rez_no"));
        var ad = Ui.Metin("Yeni misafir adı", Al("ad"));
        var soyad = Ui.Metin("Soyadı", Al("soyad"));
        var telefon = Ui.Metin("Telefon", Al("telefon"));
        var dil = Ui.Secim("Mesaj dili", Op.Diller.Select(kv => new SecimOgesi(kv.Key, kv.Value)), Al("dil", "tr"));
        var istek = Ui.Metin("Not / özel istek", Al("ozel_istek"));

        // Reads the current control values into the same keys as FormAlanlari. An unpicked date
        // becomes an empty string.
        Dictionary<string, string> FormDegerleri()
        {
            string? girisMetni = giris.Deger is { } g ? g.ToString("yyyy-MM-dd", Inv) : null;
            string? cikisMetni = cikis.Deger is { } o ? o.ToString("yyyy-MM-dd", Inv) : null;
            return new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["oda_id"] = odaSec.SeciliDeger,
                ["giris"] = girisMetni ?? string.Empty,
                ["cikis"] = cikisMetni ?? string.Empty,
                ["blok"] = Al("blok"),
                ["kanal_id"] = kanalSec.SeciliDeger,
                ["yetiskin"] = Cevir.Metin(yetiskinG.Deger),
                ["cocuk"] = Cevir.Metin(cocukG.Deger),
                ["cocuk_yaslari"] = yaslar.Deger,
                ["durum"] = durum.SeciliDeger,
                ["kanal_rez_no"] = kanalNo.Deger,
                ["misafir_id"] = misafirSec.SeciliDeger,
                ["ad"] = ad.Deger,
                ["soyad"] = soyad.Deger,
                ["telefon"] = telefon.Deger,
                ["dil"] = dil.SeciliDeger,
                ["ozel_istek"] = istek.Deger,
            };
        }
        // Replaces every "h_" parameter, including an old error, with the given values, so keys
        // that are now empty do not linger. It adds "h_hata" only when an error is given.
        void Sakla(Dictionary<string, string> d, string? hata)
        {
            foreach (var k in b.Parametreler.Keys.Where(k => k.StartsWith("h_", StringComparison.Ordinal)).ToList())
                b.Parametreler.Remove(k);
            foreach (var kv in d) b.Parametreler["h_" + kv.Key] = Op.Metin(kv.Value);
            if (hata is not null) b.Parametreler["h_hata"] = hata;
        }
        // Recalculating is a reload: Ciz rebuilds h from the saved "h_" values and this card
        // prices them again.
        void FiyatYenile() { Sakla(FormDegerleri(), null); b.Yenile(); }
        // On a missing permission or a failed save, the typed values are kept and the message is
        // shown on the next render. On success, the form and prefill keys are removed so the form
        // does not reopen, the page reloads, and then the new reservation opens.
        void Kaydet()
        {
            var ham = FormDegerleri();
            if (!app.Kimlik.Izin("rezervasyon", "yaz")) { Sakla(ham, "Bu işlem için yetkiniz yok. Yöneticinizle görüşün."); b.Yenile(); return; }
            try
            {
                // Op.HizliRezervasyon gets the raw form values; its Hata failures are turned into
                // the shown message by the catch below.
                var yeni = Op.HizliRezervasyon(app, ham);
                app.Bildir("basari", "Rezervasyon kaydedildi: " + app.GorunumAdi("rezervasyon", yeni));
                KayitIslemleri.Duyur("rezervasyon", yeni);
                foreach (var k in b.Parametreler.Keys.Where(k => k.StartsWith("h_", StringComparison.Ordinal) ||
                         k is "oda" or "giris" or "cikis" or "kanal" or "blok" or "v" or "id").ToList())
                    b.Parametreler.Remove(k);
                b.Yenile();
                Gezgin.Ac("rezervasyon", yeni);
            }
            catch (Hata e) { Sakla(ham, Op.HataMetni(e)); b.Yenile(); }
        }

        // Field widths are grouped so that each row fills the form width.
        var form = Ui.Form(
            (odaSec, AlanGenisligi.UcteBir), (giris, AlanGenisligi.UcteBir), (cikis, AlanGenisligi.UcteBir),
            (yetiskinG, AlanGenisligi.Ceyrek), (cocukG, AlanGenisligi.Ceyrek), (yaslar, AlanGenisligi.Ceyrek),
            (durum, AlanGenisligi.Ceyrek),
            (kanalSec, AlanGenisligi.UcteBir), (kanalNo, AlanGenisligi.UcteBir),
            (misafirSec, AlanGenisligi.UcteBir), (ad, AlanGenisligi.Ceyrek), (soyad, AlanGenisligi.Ceyrek),
            (telefon, AlanGenisligi.Ceyrek), (dil, AlanGenisligi.Ceyrek), (istek, AlanGenisligi.Tam));
        ozet.Children.Add(form);

        var dugmeler = Ui.Yatay(8,
            Ui.Buton("Fiyatı yeniden hesapla", "ikincil", "hesap", FiyatYenile),
            Ui.Buton("Rezervasyonu kaydet", "ana", "kaydet", Kaydet),
            Ui.Buton("Vazgeç", "hayalet", null, () =>
            {
                // Cancel removes the same keys a successful save removes, which closes the form on
                // reload.
                foreach (var k in b.Parametreler.Keys.Where(k => k.StartsWith("h_", StringComparison.Ordinal) ||
                    k is "oda" or "giris" or "cikis" or "kanal" or "blok" or "v" or "id").ToList())
                    b.Parametreler.Remove(k);
                b.Yenile();
            }));
        ozet.Children.Add(dugmeler);
        // The title shows when a block is being converted.
        return Ui.Kart(ozet, Al("blok").Length > 0 ? "iCal bloğunu rezervasyona dönüştür" : "Hızlı rezervasyon");
    }

    // ---------------------------------------------------------------- Matris

    private static Grid Takvim(Uygulama app, SayfaBaglami b, List<Kayit> odalar, List<string> gunler,
        Dictionary<long, List<Segment>> segmentler, int[] satilan, int[] kapali, string bugun, string bit)
    {
        int n = gunler.Count;
        var g = new Grid { SnapsToDevicePixels = true, HorizontalAlignment = HorizontalAlignment.Left };
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(OdaGenislik) });
        for (int i = 0; i < n; i++) g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(GunGenislik) });
        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var ince = new Thickness(0, 0, 1, 1);
        // Adds a bordered cell at the given row and column. The background is a resource key, so
        // theme changes repaint it.
        Border Hucre(int satir, int sutun, UIElement? icerik, string zemin)
        {
            var hucre = new Border { BorderThickness = ince, Padding = new Thickness(sutun == 0 ? 8 : 2, 4, 2, 4), Child = icerik };
            hucre.SetResourceReference(Border.BackgroundProperty, zemin);
            hucre.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            Grid.SetRow(hucre, satir); Grid.SetColumn(hucre, sutun);
            g.Children.Add(hucre);
            return hucre;
        }

        // Üst satır: oda + günler
        Hucre(0, 0, Ui.Yazi("Oda", false, 12.5, true, true), "HeaderBrush");
        for (int i = 0; i < n; i++)
        {
            string tarih = gunler[i];
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            var gun = Ui.Yazi(Op.GunAdi(tarih), true, 11, false, false);
            gun.HorizontalAlignment = HorizontalAlignment.Center;
            // Shows the day as "dd.MM", cut from the yyyy-MM-dd string.
            var no = Ui.Yazi(tarih.Substring(8, 2) + "." + tarih.Substring(5, 2), false, 12, true);
            no.HorizontalAlignment = HorizontalAlignment.Center;
            if (tarih == bugun) no.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            panel.Children.Add(gun); panel.Children.Add(no);
            // Today's header is highlighted, and weekend headers use the alternate card colour.
            Hucre(0, i + 1, panel, tarih == bugun ? "Renk.ana.Zemin" : Op.HaftaSonu(tarih) ? "CardAltBrush" : "HeaderBrush");
        }

        // Doluluk satırı
        Hucre(1, 0, Ui.Yazi("Doluluk", false, 12.5, true, true), "HeaderBrush");
        int toplamOda = odalar.Count;
        for (int i = 0; i < n; i++)
        {
            // Closed rooms leave the base. With 10 rooms, 2 closed and 3 sold, the base is 8 and
            // 3/8 = 37.5% rounds away from zero to 38%, with 5 free. A base of 0 shows 0%.
            int aktif = Math.Max(0, toplamOda - kapali[i]);
            int oran = aktif > 0 ? (int)Math.Round((double)satilan[i] / aktif * 100, MidpointRounding.AwayFromZero) : 0;
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, ToolTip = satilan[i] + " / " + aktif + " oda dolu" };
            var o = Ui.Yazi("%" + oran, false, 12, true);
            o.HorizontalAlignment = HorizontalAlignment.Center;
            var k = Ui.Yazi(Math.Max(0, aktif - satilan[i]) + " boş", true, 10.5, false, false);
            k.HorizontalAlignment = HorizontalAlignment.Center;
            panel.Children.Add(o); panel.Children.Add(k);
            Hucre(1, i + 1, panel, "CardBrush");
        }

        // Cleaning-status colours for the dot beside the room number; any other status is gray.
        var temizlikRengi = new Dictionary<string, string> { ["temiz"] = "yesil", ["kirli"] = "kirmizi",
            ["temizleniyor"] = "sari", ["kontrol_bekliyor"] = "mor" };
        int satirNo = 2;
        foreach (var o in odalar)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            long oid = o.Id;
            var odaPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var ust = new StackPanel { Orientation = Orientation.Horizontal };
            ust.Children.Add(Ui.Baglanti(o.Metin("oda_no"), () => Gezgin.Ac("oda", oid)));
            var nokta = new Ellipse { Width = 9, Height = 9, Margin = new Thickness(6, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center,
                ToolTip = app.Goster("oda", "temizlik_durumu", o["temizlik_durumu"]) };
            nokta.SetResourceReference(Shape.FillProperty, RenkPaleti.Anahtar(temizlikRengi.TryGetValue(o.Metin("temizlik_durumu"), out var t) ? t : "gri"));
            ust.Children.Add(nokta);
            // Rooms not open for sale get a "closed" badge.
            if (!o.Bool("satisa_acik")) ust.Children.Add(Ui.Rozet("kapalı", "gri", false));
            odaPanel.Children.Add(ust);
            var tipYazi = Ui.Yazi(app.GorunumAdi("oda_tipi", o.Tam("oda_tipi_id")), true, 11, false, false);
            tipYazi.TextTrimming = TextTrimming.CharacterEllipsis;
            odaPanel.Children.Add(tipYazi);
            Hucre(satirNo, 0, odaPanel, "CardBrush");

            var segs = segmentler.TryGetValue(oid, out var l) ? l : new List<Segment>();
            int i = 0;
            // Walks the days left to right. A bar consumes its whole span and moves i past it,
            // while an empty day advances by one.
            while (i < n)
            {
                string gun = gunler[i];
                Segment? aktifSeg = null;
                bool cakismaVar = false;
                // The first segment covering this day wins; any second covering segment marks a
                // conflict.
                foreach (var s in segs)
                {
                    if (string.CompareOrdinal(s.Bas, gun) > 0 || string.CompareOrdinal(s.Bit, gun) <= 0) continue;
                    if (aktifSeg is not null) cakismaVar = true;
                    else aktifSeg = s;
                }
                if (aktifSeg is not null)
                {
                    // The bar ends at the segment end or the window end, whichever is earlier.
                    // With a 14-day window and a segment covering day index 9 that ends 5 or more
                    // days later, the span is 5, which is also n - i.
                    string kesisim = string.CompareOrdinal(aktifSeg.Bit, bit) <= 0 ? aktifSeg.Bit : bit;
                    int aralik = Math.Max(1, Op.GunFark(gun, kesisim));
                    aralik = Math.Min(aralik, n - i);
                    // Any other segment overlapping the bar's span, even one starting after this
                    // day, also marks a conflict, because the bar hides it.
                    foreach (var s in segs)
                        if (!ReferenceEquals(s, aktifSeg) && string.CompareOrdinal(s.Bas, kesisim) < 0 && string.CompareOrdinal(s.Bit, gun) > 0)
                            cakismaVar = true;
                    // Plain cells are drawn under the bar so the grid lines and weekend shading
                    // still show.
                    for (int j = 0; j < aralik; j++)
                        Hucre(satirNo, i + 1 + j, null, Op.HaftaSonu(gunler[i + j]) ? "CardAltBrush" : "CardBrush");
                    // A conflict overrides the segment colour with red and draws a full border.
                    string renk = cakismaVar ? "kirmizi" : aktifSeg.Renk;
                    var hucre = new Border { CornerRadius = new CornerRadius(4), Margin = new Thickness(2, 6, 2, 6),
                        BorderThickness = cakismaVar ? new Thickness(2) : new Thickness(4, 0, 0, 0), Padding = new Thickness(6, 0, 4, 0),
                        Cursor = Cursors.Hand, ToolTip = aktifSeg.Baslik + (cakismaVar ? " · ÇAKIŞMA" : string.Empty) };
                    hucre.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
                    hucre.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(renk));
                    var yazi = new TextBlock { Text = (cakismaVar ? "⚠ " : string.Empty) + aktifSeg.Etiket, FontSize = 12, FontWeight = FontWeights.SemiBold,
                        VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
                    yazi.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
                    hucre.Child = yazi;
                    // Copies the target into locals for the click handler.
                    string hedefTablo = aktifSeg.Varlik; long hedefId = aktifSeg.Id;
                    hucre.MouseLeftButtonUp += (_, e) => { e.Handled = true; Gezgin.Ac(hedefTablo, hedefId); };
                    Grid.SetRow(hucre, satirNo); Grid.SetColumn(hucre, i + 1); Grid.SetColumnSpan(hucre, aralik);
                    g.Children.Add(hucre);
                    i += aralik;
                }
                else
                {
                    // A free day shows a faint "+" that brightens on hover.
                    var arti = Ui.Yazi("+", true, 14, false, false);
                    arti.HorizontalAlignment = HorizontalAlignment.Center;
                    arti.VerticalAlignment = VerticalAlignment.Center;
                    arti.Opacity = 0.45;
                    var bos = Hucre(satirNo, i + 1, arti, Op.HaftaSonu(gun) ? "CardAltBrush" : "CardBrush");
                    bos.Cursor = Cursors.Hand; bos.ToolTip = o.Metin("oda_no") + " · " + Tr.TarihBicim(gun) + " — hızlı rezervasyon";
                    bos.MouseEnter += (_, _) => arti.Opacity = 1;
                    bos.MouseLeave += (_, _) => arti.Opacity = 0.45;
                    string hedefGun = gun;
                    // Clicking clears the old form state and any block conversion, then prefills
                    // this room with a one-night stay from this day; Ciz opens the form on reload.
                    bos.MouseLeftButtonUp += (_, e) =>
                    {
                        e.Handled = true;
                        foreach (var k in b.Parametreler.Keys.Where(k => k.StartsWith("h_", StringComparison.Ordinal) ||
                            k is "v" or "id" or "blok" or "kanal").ToList())
                            b.Parametreler.Remove(k);
                        b.Parametreler["oda"] = oid.ToString(Inv);
                        b.Parametreler["giris"] = hedefGun;
                        b.Parametreler["cikis"] = Op.GunEkle(hedefGun, 1);
                        b.Yenile();
                    };
                    i++;
                }
            }
            satirNo++;
        }
        return g;
    }
}
