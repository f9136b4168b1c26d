/*
 * Renders four printable documents (a booking confirmation, a guest registration card, a guest
 * folio and a payment or refund receipt) by writing paragraphs, boxes, tables, totals, notes and
 * signature slots onto a BelgeYazici. Each method takes the record it documents and reads related
 * guest, room, channel, line and payment data through Uygulama lookups and queries, falling back
 * to an empty Kayit when a lookup finds nothing. Every user-entered value passes through K before
 * it reaches a cell, while the ** markers are added outside K. Money comes from stored record
 * fields and is formatted with Tr.ParaBicim in lira, not recomputed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Belge;
using CY.Veri;

namespace OdaPano;

/// <summary>Belge gövdeleri — her biri BelgeYazici üzerine yazılır.</summary>
public static class OpBelgeler
{
    /// <summary>Kullanıcı verisini belge hücreleri için kaçışlar.</summary>
    private static string K(string metin) => BelgeBicim.Kacis(metin ?? string.Empty);

    // ------------------ Rezervasyon onay belgesi ------------------

    public static void RezervasyonOnay(BelgeYazici b, Kayit r, Uygulama app)
    {
        // A missing guest falls back to an empty record, so the name, phone and e-mail reads below
        // work on an empty record instead of a null.
        Kayit m = app.Bul("misafir", r.Tam("misafir_id")) ?? new Kayit();
        var odalar = app.Kalemler("rezervasyon", r.Id);
        // Maps the stored board code to a bilingual label; an unknown or empty code leaves the
        // Board row blank.
        string pansiyon = r.Metin("pansiyon_tipi") switch
        {
            "sadece_oda" => "Sadece oda / Room only",
            "oda_kahvalti" => "Oda + kahvaltı / Bed & breakfast",
            "yarim_pansiyon" => "Yarım pansiyon / Half board",
            "tam_pansiyon" => "Tam pansiyon / Full board",
            _ => "",
        };
        // Known status codes get bilingual labels; any other value is shown exactly as stored.
        string durum = r.Metin("durum") switch
        {
            "opsiyon" => "Opsiyonlu / Provisional",
            "onayli" => "Onaylı / Confirmed",
            "giris_yapti" => "Konaklıyor / In-house",
            "cikis_yapti" => "Tamamlandı / Completed",
            var d => d,
        };

        b.Paragraf("**Rezervasyon onayı** / Booking confirmation", Hiza.Baslangic, false, 14f);

        // Two boxes side by side: guest contact details on the left, booking details on the right.
        b.IkiSutun(sol =>
        {
            sol.Kutu("Misafir / Guest", k => k.TanimTablosu(new[]
            {
                ("Ad soyad / Name", K((m.Metin("ad") + " " + m.Metin("soyad")).Trim())),
                ("Telefon / Phone", K(m.Metin("telefon"))),
                ("E-posta / E-mail", K(m.Metin("eposta"))),
            }));
        }, sag =>
        {
            // The channel name and channel reference are appended to the number only when
            // kanal_rez_no is set, and the option deadline is added under the status only for
            // provisional bookings that have opsiyon_bitis filled in.
            sag.Kutu("Rezervasyon / Booking", k => k.TanimTablosu(new[]
            {
                ("No", "**" + K(r.Metin("rez_no")) + "**"
                    + (r.Bos("kanal_rez_no") ? "" : " · " + K(app.GorunumAdi("kanal", r.Tam("kanal_id")) + " " + r.Metin("kanal_rez_no")))),
                ("Durum / Status", durum + (r.Metin("durum") == "opsiyon" && !r.Bos("opsiyon_bitis")
                    ? "\nOpsiyon bitişi / Option until: " + Tr.TarihSaatBicim(r["opsiyon_bitis"]) : "")),
                ("Giriş / Check-in", Tr.TarihBicim(r["giris_tarihi"]) + " · " + K(Cevir.Metin(app.SektorAyar("giris_saati", "14:00")))),
                ("Çıkış / Check-out", Tr.TarihBicim(r["cikis_tarihi"]) + " · " + K(Cevir.Metin(app.SektorAyar("cikis_saati", "12:00")))),
                ("Pansiyon / Board", pansiyon),
            }));
        });

        var satirlar = new List<string[]>();
        // Builds one table row per room line of the booking, in the order Kalemler returns them.
        foreach (var k in odalar)
        {
            // Falls back to an empty record when the room cannot be found, so the room cell is
            // simply left blank.
            Kayit o = app.Bul("oda", k.Tam("oda_id")) ?? new Kayit();
            // The room type name is looked up only when the room has a type, and it goes on a
            // second line of the room cell.
            string tip = o.Bos("oda_tipi_id") ? "" : app.GorunumAdi("oda_tipi", o.Tam("oda_tipi_id"));
            // The guest cell shows adults plus children only when children are present, e.g. 2
            // adults and 1 child give "2 + 1", while 2 adults alone give "2".
            satirlar.Add(new[]
            {
                K((o.Metin("oda_no") + " " + o.Metin("ad")).Trim()) + (tip.Length > 0 ? "\n" + K(tip) : ""),
                Tr.TarihBicim(k["giris"]) + " – " + Tr.TarihBicim(k["cikis"]),
                k.Tam("gece").ToString(),
                k.Tam("yetiskin") + (k.Tam("cocuk") > 0 ? " + " + k.Tam("cocuk") : ""),
                Tr.ParaBicim(k.Ondalik("ortalama_gecelik"), "₺"),
                Tr.ParaBicim(k.Ondalik("tutar"), "₺"),
            });
        }
        // The indices in sola pick the zero-based columns from nights through amount, leaving the
        // room and date columns out.
        b.Tablo(new[] { "Oda / Room", "Tarih / Dates", "Gece / Nights", "Kişi / Guests", "Ort. gecelik / Avg. night", "Tutar / Amount" },
                satirlar, sola: new[] { 2, 3, 4, 5 });

        // Totals rows appear in a fixed order; discount and extras rows are added only when their
        // stored amounts are above zero.
        var toplamlar = new List<(string, string)>
        {
            ("Konaklama / Accommodation", Tr.ParaBicim(r.Ondalik("konaklama_tutari"), "₺")),
        };
        if (r.Ondalik("indirim") > 0) toplamlar.Add(("İndirim / Discount", "−" + Tr.ParaBicim(r.Ondalik("indirim"), "₺")));
        if (r.Ondalik("ekstra_toplam") > 0) toplamlar.Add(("Ekstralar / Extras", Tr.ParaBicim(r.Ondalik("ekstra_toplam"), "₺")));
        toplamlar.Add(("Toplam / Total", Tr.ParaBicim(r.Ondalik("genel_toplam"), "₺")));
        // The "received" suffix needs both the kapora_alindi flag and a positive deposit amount,
        // so a zero deposit never shows as received.
        toplamlar.Add(("Kapora / Deposit", Tr.ParaBicim(r.Ondalik("kapora_tutari"), "₺")
            + (r.Bool("kapora_alindi") && r.Ondalik("kapora_tutari") > 0 ? " (alındı / received)" : "")));
        toplamlar.Add(("Ödenen / Paid", Tr.ParaBicim(r.Ondalik("odenen"), "₺")));
        toplamlar.Add(("Kalan / Balance", Tr.ParaBicim(r.Ondalik("bakiye"), "₺")));
        b.Toplamlar(toplamlar);

        // Konum linki: ilk odanın kaydında varsa o, yoksa tesis ayarı.
        Kayit oda = odalar.Count > 0 ? app.Bul("oda", odalar[0].Tam("oda_id")) ?? new Kayit() : new Kayit();
        // A location link on the first room's record takes precedence over the facility-wide
        // setting; with no rooms, only the setting is used.
        string konum = !oda.Bos("konum_linki") ? oda.Metin("konum_linki") : Cevir.Metin(app.SektorAyar("konum_linki", ""));
        // The number of days for free cancellation comes from settings, with 7 as the default.
        int iptalGun = (int)Op.AyarSayi(app, "ucretsiz_iptal_gun", 7);
        // Only the value "kapora" switches the no-show wording to the deposit; the default
        // "ilk_gece" and any other value give the first-night wording.
        bool noShowKapora = Cevir.Metin(app.SektorAyar("noshow_ceza", "ilk_gece")) == "kapora";
        string iban = Cevir.Metin(app.SektorAyar("iban", ""));
        // The fixed tax and cancellation text is always present; the IBAN line, which uses the
        // booking number as the transfer reference, the location line and the special request line
        // are each added only when their value is non-empty.
        string not = $"**Fiyatlara KDV ve konaklama vergisi dahildir. / Prices include VAT and accommodation tax.**\n"
            + $"İptal politikası: girişten {iptalGun} gün öncesine kadar ücretsiz iptal; daha sonraki iptallerde alınan kapora iade edilmez. "
            + $"Gelmeme (no-show) durumunda {(noShowKapora ? "kapora" : "ilk gece")} bedeli tahsil edilir.\n"
            + $"Cancellation policy: free cancellation up to {iptalGun} days before arrival; later cancellations forfeit the deposit. "
            + $"No-show: {(noShowKapora ? "the deposit" : "the first night")} is charged."
            + (iban.Length > 0 ? $"\nIBAN: **{K(iban)}** (açıklama / reference: {K(r.Metin("rez_no"))})" : "")
            + (konum.Length > 0 ? $"\nKonum / Location: {K(konum)}" : "")
            + (r.Bos("ozel_istek") ? "" : $"\nNot / Note: {K(r.Metin("ozel_istek"))}");
        b.Not(not);
    }

    // ------------------ Misafir kayıt kartı ------------------

    public static void KayitKarti(BelgeYazici b, Kayit r, Uygulama app)
    {
        // Konaklayan satırları; hiç yoksa rezervasyon sahibi misafir.
        var konaklayanlar = app.Db.Satirlar("""
            SELECT k.`oda_id`, m.`ad`, m.`soyad`, m.`kimlik_turu`, m.`tckn`, m.`belge_no`,
                   m.`dogum_tarihi`, m.`uyruk`, m.`baba_adi`, m.`ana_adi`
            FROM   `konaklayan` k LEFT JOIN `misafir` m ON m.`id` = k.`misafir_id`
            WHERE  k.`rezervasyon_id` = ? ORDER BY k.`id`
            """, r.Id);
        // When no occupant rows exist, one row is built from the booking's owner guest with oda_id
        // set to null, so its Room cell stays blank.
        if (konaklayanlar.Count == 0)
        {
            Kayit m = app.Bul("misafir", r.Tam("misafir_id")) ?? new Kayit();
            konaklayanlar.Add(new Kayit
            {
                ["oda_id"] = null, ["ad"] = m.Metin("ad"), ["soyad"] = m.Metin("soyad"),
                ["kimlik_turu"] = m.Metin("kimlik_turu"), ["tckn"] = m.Metin("tckn"), ["belge_no"] = m.Metin("belge_no"),
                ["dogum_tarihi"] = m["dogum_tarihi"], ["uyruk"] = m.Metin("uyruk"),
                ["baba_adi"] = m.Metin("baba_adi"), ["ana_adi"] = m.Metin("ana_adi"),
            });
        }

        b.Paragraf("**Misafir kayıt kartı** / Registration card", Hiza.Baslangic, false, 14f);
        b.Kutu("Konaklama", k => k.TanimTablosu(new[]
        {
            ("Rezervasyon", K(r.Metin("rez_no")) + " · " + K(app.GorunumAdi("kanal", r.Tam("kanal_id")))),
            ("Giriş – çıkış", Tr.TarihBicim(r["giris_tarihi"]) + " – " + Tr.TarihBicim(r["cikis_tarihi"]) + " (" + r.Tam("gece") + " gece)"),
            ("Kişi", r.Tam("yetiskin") + " yetişkin" + (r.Tam("cocuk") > 0 ? ", " + r.Tam("cocuk") + " çocuk" : "")),
        }));

        // Rows are numbered from 1 in query order, which is by konaklayan id.
        var satirlar = konaklayanlar.Select((k, i) => new[]
        {
            (i + 1).ToString(),
            K((k.Metin("ad") + " " + k.Metin("soyad")).Trim()),
            K(k.Metin("kimlik_turu") == "tc_kimlik" ? "TCKN " + k.Metin("tckn") : "Pasaport " + k.Metin("belge_no")),
            Op.Ulkeler.TryGetValue(k.Metin("uyruk"), out var u) ? u : "",
            Tr.TarihBicim(k["dogum_tarihi"]),
            K((k.Metin("baba_adi") + " / " + k.Metin("ana_adi")).Trim(' ', '/')),
            k.Bos("oda_id") ? "" : K(app.GorunumAdi("oda", k.Tam("oda_id"))),
        });
        // No sola indices are passed, unlike the other tables.
        b.Tablo(new[] { "#", "Ad soyad", "Kimlik", "Uyruk", "Doğum tarihi", "Baba / ana adı", "Oda" }, satirlar);

        // Misafir sözleşmesi — tesis kuralları + KVKK aydınlatma + imzalar.
        string giris = K(Cevir.Metin(app.SektorAyar("giris_saati", "14:00")));
        string cikis = K(Cevir.Metin(app.SektorAyar("cikis_saati", "12:00")));
        // House rules pull check-in and check-out times from settings (defaults 14:00 and 12:00),
        // followed by the fixed data-processing notice in Turkish and English.
        b.Not("**Tesis kuralları / House rules:** Giriş " + giris + ", çıkış " + cikis + ". "
            + "Odalarda sigara içilmez; 23.00–08.00 arası sessizlik saatleridir. "
            + "Oda anahtarı / kapı şifresi üçüncü kişilerle paylaşılmaz; tesis demirbaşına verilen "
            + "zarar misafirden tahsil edilir.\n\n"
            + "**KVKK aydınlatma metni:** Kimlik bilgileriniz 1774 sayılı Kimlik Bildirme Kanunu gereği "
            + "kolluk kuvvetlerine (Emniyet / Jandarma KBS) bildirilmek, konaklama sözleşmesinin "
            + "kurulması ve vergi mevzuatından doğan yükümlülükler için 6698 sayılı KVKK md. 5/2 (a), "
            + "(c) ve (ç) kapsamında işlenir ve yasal süre boyunca saklanır. Pazarlama iletişimi yalnızca "
            + "açık rızanızla yapılır. KVKK md. 11 kapsamındaki haklarınız için tesis yönetimine "
            + "başvurabilirsiniz.\n"
            + "Your ID data is processed to notify the police (Identity Notification Law No. 1774), to "
            + "perform the accommodation contract and for tax obligations under Turkish data protection "
            + "law (KVKK).");
        long? kullaniciId = app.Kimlik.KullaniciId;
        // A reception name is looked up only for a signed-in user id that is neither null nor 0;
        // otherwise the reception slot carries no name.
        string? resepsiyon = kullaniciId is not null and not 0 ? app.KullaniciAdi(kullaniciId) : null;
        b.Imzalar(new[]
        {
            new Imza("Misafir / Guest", null, "İmza / Signature"),
            new Imza("Resepsiyon", resepsiyon, null),
        });
    }

    // ------------------ Folyo (hesap dökümü) ------------------

    public static void Folyo(BelgeYazici b, Kayit r, Uygulama app)
    {
        Kayit m = app.Bul("misafir", r.Tam("misafir_id")) ?? new Kayit();
        b.Paragraf("**Hesap dökümü** / Guest folio", Hiza.Baslangic, false, 14f);
        // Header facts for the folio; the status is shown through app.Goster instead of the raw
        // code.
        b.TanimTablosu(new[]
        {
            ("Misafir", K((m.Metin("ad") + " " + m.Metin("soyad")).Trim())),
            ("Rezervasyon", K(r.Metin("rez_no"))),
            ("Konaklama", Tr.TarihBicim(r["giris_tarihi"]) + " – " + Tr.TarihBicim(r["cikis_tarihi"])),
            ("Durum", app.Goster("rezervasyon", "durum", r["durum"])),
        }, 2);

        // Gece gece konaklama dökümü — elle fiyatlanmamış oda kalemlerinin fiyat dökümünden
        // satırlar açılır; ardından kalemin toplam satırı gelir.
        var satirlar = new List<string[]>();
        // For each room line, optional per-night rows come first, followed by a summary row for
        // that line.
        foreach (var k in app.Kalemler("rezervasyon", r.Id))
        {
            string odaAdi = K(app.GorunumAdi("oda", k.Tam("oda_id")));
            string dokum = k.Metin("fiyat_dokumu").Trim();
            // The price breakdown is expanded only when fiyat_elle is empty, so lines with a
            // manual price show just their summary row.
            if (dokum.Length > 0 && k.Bos("fiyat_elle"))
                foreach (var satir in dokum.Split('\n'))
                {
                    // Each breakdown line is split at the first ": " only, e.g. "a: b: c" gives
                    // the cells "a" and "b: c"; a line without the separator fills the night cell
                    // and leaves the amount cell blank.
                    var parca = satir.Split(": ", 2);
                    satirlar.Add(new[] { odaAdi, K(parca[0]), parca.Length > 1 ? K(parca[1]) : "" });
                }
            // The summary row is always added, with all three cells wrapped in ** markers.
            satirlar.Add(new[] { "**" + odaAdi + "**", "**" + Tr.TarihBicim(k["giris"]) + " – " + Tr.TarihBicim(k["cikis"]) + " · " + k.Tam("gece") + " gece**", "**" + Tr.ParaBicim(k.Ondalik("tutar"), "₺") + "**" });
        }
        // The discount row comes after all room lines and is shown with a minus sign.
        if (r.Ondalik("indirim") > 0)
            satirlar.Add(new[] { "İndirim", "", "−" + Tr.ParaBicim(r.Ondalik("indirim"), "₺") });
        b.Kutu("Konaklama (gece gece)", k => k.Tablo(new[] { "Oda", "Gece", "Tutar" }, satirlar, sola: new[] { 2 }));

        // Ekstralar folyo_kalem tablosundan.
        var ekstra = app.Listele("folyo_kalem", new Kosul { ["rezervasyon_id"] = r.Id }, "tarih ASC, id ASC")
            .Select(f => new[] { Tr.TarihBicim(f["tarih"]), K((Op.FolyoTur.TryGetValue(f.Metin("tur"), out var tu) ? tu : "") + " — " + f.Metin("aciklama")),
                Tr.SayiKisa(f["miktar"], 2) + " × " + Tr.ParaBicim(f.Ondalik("birim_fiyat"), "₺"),
                Tr.ParaBicim(f.Ondalik("tutar"), "₺") }).ToList();
        // The extras box is written only when at least one folyo_kalem row exists for the booking.
        if (ekstra.Count > 0)
            b.Kutu("Ekstralar", k => k.Tablo(new[] { "Tarih", "Açıklama", "Miktar × fiyat", "Tutar" }, ekstra, sola: new[] { 2, 3 }));

        // Payments are listed by date, then id. A currency other than "try" adds the original
        // amount, its currency symbol and the rate, while the TL column always shows net_tutar.
        var odeme = app.Listele("tahsilat", new Kosul { ["rezervasyon_id"] = r.Id }, "tarih ASC, id ASC")
            .Select(t => new[] { Tr.TarihSaatBicim(t["tarih"]), K(t.Metin("makbuz_no") + " · " + app.Goster("tahsilat", "tur", t["tur"]) + " · " + app.Goster("tahsilat", "yontem", t["yontem"]))
                    + (t.Metin("doviz") != "try" ? " (" + Tr.SayiBicim(t.Ondalik("tutar"), 2) + " " + (Op.Doviz.TryGetValue(t.Metin("doviz"), out var dv) ? dv : "") + " × " + Tr.SayiKisa(t["kur"], 4) + ")" : ""),
                Tr.ParaBicim(t.Ondalik("net_tutar"), "₺") }).ToList();
        if (odeme.Count > 0)
            b.Kutu("Ödemeler", k => k.Tablo(new[] { "Tarih", "Makbuz", "TL" }, odeme, sola: new[] { 2 }));
        // The totals are taken from the booking's stored fields and are not summed from the rows
        // above.
        b.Toplamlar(new[]
        {
            ("Genel toplam", Tr.ParaBicim(r.Ondalik("genel_toplam"), "₺")),
            ("Ödenen", Tr.ParaBicim(r.Ondalik("odenen"), "₺")),
            ("Bakiye", Tr.ParaBicim(r.Ondalik("bakiye"), "₺")),
        });
        b.Not("Fiyatlara KDV ve konaklama vergisi dahildir. Bu döküm fatura yerine geçmez; fatura (e-Arşiv) ayrıca düzenlenir.");
    }

    // ------------------ Tahsilat makbuzu ------------------

    public static void Makbuz(BelgeYazici b, Kayit t, Uygulama app)
    {
        // The receipt may point to a booking that is not found, so r can be null here.
        Kayit? r = app.Bul("rezervasyon", t.Tam("rezervasyon_id"));
        // The guest is resolved only through the booking; without one, the guest cell is blank.
        Kayit m = r == null ? new Kayit() : app.Bul("misafir", r.Tam("misafir_id")) ?? new Kayit();
        bool iade = t.Metin("tur") == "iade";

        b.Paragraf("**" + (iade ? "İade makbuzu" : "Tahsilat makbuzu") + "** / " + (iade ? "Refund receipt" : "Payment receipt"),
            Hiza.Baslangic, false, 14f);
        // The amount is printed unsigned, so -500 and 500 both appear as 500, and the refund
        // wording carries the direction.
        decimal net = Math.Abs(t.Ondalik("net_tutar"));
        // For lira the cell is just "TL"; otherwise it shows the original amount, currency symbol
        // and exchange rate.
        string doviz = t.Metin("doviz") != "try"
            ? Tr.SayiBicim(t.Ondalik("tutar"), 2) + " " + (Op.Doviz.TryGetValue(t.Metin("doviz"), out var dv) ? dv : "")
              + " × " + Tr.SayiKisa(t["kur"], 4) : "TL";
        b.Kutu(iade ? "İade" : "Tahsilat", k => k.TanimTablosu(new[]
        {
            ("Makbuz no", "**" + K(t.Metin("makbuz_no")) + "**"),
            ("Tarih", Tr.TarihSaatBicim(t["tarih"])),
            ("Misafir", K((m.Metin("ad") + " " + m.Metin("soyad")).Trim())),
            ("Rezervasyon", K(r?.Metin("rez_no"))),
            ("Konaklama", r == null ? "" : Tr.TarihBicim(r["giris_tarihi"]) + " – " + Tr.TarihBicim(r["cikis_tarihi"])),
            ("Tür", app.Goster("tahsilat", "tur", t["tur"])),
            ("Yöntem", app.Goster("tahsilat", "yontem", t["yontem"])),
            ("Döviz", doviz),
        }, 2));
        var toplamlar = new List<(string, string)>
        {
            ("Tutar", Tr.ParaBicim(net, "₺")),
        };
        // The remaining balance row needs the booking, so it is left out when r is null.
        if (r != null) toplamlar.Add(("Kalan bakiye", Tr.ParaBicim(r.Ondalik("bakiye"), "₺")));
        b.Toplamlar(toplamlar);
        // The amount is repeated in words, and the closing phrase changes between refunded and
        // collected.
        b.Not("Yalnız " + Tr.Yaziyla(net) + (iade ? " iade edilmiştir." : " tahsil edilmiştir.")
            + (t.Bos("aciklama") ? "" : "\nAçıklama: " + K(t.Metin("aciklama"))));
        // The first slot is left for a handwritten signature; the collector's name is filled in
        // only when alan_kullanici is set.
        b.Imzalar(new[]
        {
            new Imza(iade ? "Teslim alan (misafir)" : "Ödeyen", null, "İmza"),
            new Imza("Tahsil eden", t.Bos("alan_kullanici") ? null : app.KullaniciAdi(t.Tam("alan_kullanici")), null),
        });
    }
}
