/*
 * Configures a lodging-management sector on top of ArayuzSektoru by supplying brand data and
 * registering per-table behaviour on a Davranis instance. Davranislar attaches hooks through
 * KaydetOnce, KaydetSonra, SilOnce and SilSonra that validate and normalise records or block
 * deletions. They also cascade updates through app.Db and recompute reservation totals with
 * Op.RezYenile whenever payments or folio lines change. The same method registers virtual fields,
 * row colours, action and document conditions, dashboard panels, reports, pages, startup and demo
 * loaders. EkranSenaryolari reads current data and yields only the screen scenarios that have a
 * matching record to show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using CY.Arayuz;
using CY.Veri;

namespace OdaPano;

/// <summary>
/// OdaPano — butik otel, pansiyon, apart ve bungalov yönetimi sektör uygulaması.
/// Kayıt öncesi/sonrası kuralları, satır renkleri, özel sayfalar, raporlar ve belgeler burada bağlanır.
/// </summary>
public sealed class OdaPanoSektoru : ArayuzSektoru
{
    /// <summary>
    /// Each GirisMaddeleri entry pairs a key before the | with its display text, and the first key
    /// matches the Ikon value.
    /// </summary>
    public override Marka Marka { get; } = new()
    {
        Ad = "OdaPano",
        AsciiAd = "OdaPano",
        UrunKodu = "OP",
        Sektor = "Butik Otel, Pansiyon, Apart ve Bungalov",
        Slogan = "Rezervasyon, doluluk takvimi, KBS ve konaklama vergisi tek ekranda",
        Renk = "#9a3412",
        Ikon = "yatak",
        Surum = "1.0.0",
        GirisMaddeleri = new[]
        {
            "takvim|Oda × gün doluluk takvimi, çakışma kontrolü ve hızlı rezervasyon",
            "kalkan|Pasaport MRZ okuma, hızlı check-in ve KBS bildirim kuyruğu",
            "yenile|Booking ve Airbnb iCal senkronu, çifte rezervasyon radarı",
            "hesap|Folyo, çok dövizli tahsilat, konaklama vergisi ve KDV ayrıştırması",
            "yatak|Kat hizmetleri panosu ve çok dilli WhatsApp mesajları",
        },
    };

    /// <inheritdoc />
    public override string GirisBasligi => "Rezervasyon, ön büro ve kanal takvimi tek ekranda.";

    /// <inheritdoc />
    public override string FirmaEtiketi => "Tesis";

    /// <inheritdoc />
    public override string FirmaOrnegi => "Örn. Kayaköy Taş Evler Butik Otel";

    /// <inheritdoc />
    public override string DemoFirmaAdi => "Kayaköy Taş Evler Butik Otel & Bungalov";

    /// <inheritdoc />
    public override void Davranislar(Davranis d)
    {
        // ===== Oda tipi =====
        d.Sanal("oda_tipi", "oda_sayisi",
            (k, app) => app.Say("oda", new Kosul { ["oda_tipi_id"] = k.Id }));

        d.KaydetOnce("oda_tipi", (k, eski, app, kalemler) =>
        {
            // Keeps the rule max_kisi >= standart_kisi; for example, standart_kisi 2 with max_kisi
            // 1 is rejected.
            if (k.Tam("max_kisi") < k.Tam("standart_kisi")) throw new Hata("En fazla kişi, fiyata dahil kişi sayısından az olamaz.");
            return k;
        });

        // ===== Oda =====
        d.Sanal("oda", "bugun", (k, app) => Op.OdaDurumBugun(app, k.Id));

        d.KaydetOnce("oda", (k, eski, app, kalemler) =>
        {
            // The permit number is kept only for units whose type is kiralik_konut, so changing
            // the type away from it clears the value on save.
            if (k.Metin("birim_turu") != "kiralik_konut")
                k["izin_belge_no"] = null;
            return k;
        });

        d.SilOnce("oda", (k, app) =>
        {
            // Deletion is refused as soon as any rezervasyon_oda row references this room,
            // whatever that reservation's status.
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `rezervasyon_oda` WHERE `oda_id` = ?", k.Id) > 0)
                throw new Hata("Rezervasyonu olan oda silinemez; satışa kapatın.");
        });

        // A closed room is grey whatever its cleaning state; an open room is yellow only when it
        // is dirty.
        d.SatirRengi("oda", (k, app) => k.Bool("satisa_acik")
            ? (k.Metin("temizlik_durumu") == "kirli" ? "sari" : null)
            : "gri");

        // ===== Fiyat dönemi / kanal =====
        d.KaydetOnce("fiyat_donemi", (k, eski, app, kalemler) =>
        {
            // The check runs only when both dates are filled, and it compares the text ordinally,
            // so it orders dates correctly only when both values share a fixed-width sortable
            // format such as yyyy-MM-dd.
            if (!k.Bos("baslangic") && !k.Bos("bitis")
                && string.CompareOrdinal(k.Metin("bitis"), k.Metin("baslangic")) < 0)
                throw new Hata("Bitiş tarihi başlangıçtan önce olamaz.");
            return k;
        });
        d.SatirRengi("fiyat_donemi", (k, app) => k.Bool("aktif") && string.CompareOrdinal(k.Metin("bitis"), Tr.Bugun()) >= 0 ? null : "gri");
        d.SatirRengi("kanal", (k, app) => k.Bool("aktif") ? null : "gri");

        // ===== Misafir =====
        d.Sanal("misafir", "kimlik", (k, app) => Op.Maskele(k.Metin("kimlik_turu") == "tc_kimlik"
            ? k.MetinVeyaNull("tckn")
            : k.MetinVeyaNull("belge_no")));
        d.KaydetOnce("misafir", (m, eski, app, kalemler) =>
        {
            // Kimlik türüne göre ait olmayan belge alanı temizlenir
            if ((m.MetinVeyaNull("kimlik_turu") ?? "tc_kimlik") == "tc_kimlik")
            {
                // A null kimlik_turu is treated as tc_kimlik, so such guests are forced to
                // nationality tur and lose any passport number.
                m["uyruk"] = "tur";
                m["belge_no"] = null;
            }
            else
            {
                m["tckn"] = null;
                // Whitespace is stripped and the value is upper-cased, so "u 12 34567" is stored
                // as "U1234567".
                m["belge_no"] = m.Bos("belge_no") ? null : Regex.Replace(m.Metin("belge_no"), "\\s+", string.Empty).ToUpperInvariant();
            }
            return m;
        });
        d.SilOnce("misafir", (m, app) =>
        {
            // Either a reservation or a stay record referencing the guest is enough to block the
            // delete.
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `rezervasyon` WHERE `misafir_id` = ?", m.Id) > 0
                || app.Db.DegerTam("SELECT COUNT(*) FROM `konaklayan` WHERE `misafir_id` = ?", m.Id) > 0)
                throw new Hata("Rezervasyonu ya da konaklama kaydı olan misafir silinemez (KBS ve vergi kayıtları saklanmalıdır).");
        });
        d.SatirRengi("misafir", (k, app) => k.Bool("kara_liste") ? "kirmizi" : null);

        // ===== Rezervasyon =====
        d.KaydetOnce("rezervasyon", (r, eski, app, kalemler) => Op.RezOnce(r, eski, app, kalemler));
        d.KaydetSonra("rezervasyon", (r, eski, app, kalemler) => Op.RezSonra(r, eski, app, kalemler));
        // Any one of the four dependent tables holding a row for this reservation blocks deletion,
        // and the calendar update below runs only when none do.
        d.SilOnce("rezervasyon", (r, app) =>
        {
            var db = app.Db; long id = r.Id;
            if (db.DegerTam("SELECT COUNT(*) FROM `tahsilat` WHERE `rezervasyon_id` = ?", id) > 0
                || db.DegerTam("SELECT COUNT(*) FROM `konaklayan` WHERE `rezervasyon_id` = ?", id) > 0
                || db.DegerTam("SELECT COUNT(*) FROM `fatura` WHERE `rezervasyon_id` = ?", id) > 0
                || db.DegerTam("SELECT COUNT(*) FROM `folyo_kalem` WHERE `rezervasyon_id` = ?", id) > 0)
                throw new Hata("Tahsilatı, konaklayanı, folyosu ya da faturası olan rezervasyon silinemez; durumunu \"İptal\" yapın.");
            // The blocks are kept and only detached, so a room's calendar entry survives without
            // pointing at the deleted reservation.
            db.Sorgu("UPDATE `takvim_blok` SET `rezervasyon_id` = NULL WHERE `rezervasyon_id` = ?", id); // iptalin doluluğu bırakması
        });
        d.DetayEk("rezervasyon", (r, app) => OpArayuz.RezDetay(r, app));
        // Check-in is offered only for opsiyon or onayli reservations whose arrival date is today
        // or earlier by ordinal string comparison.
        d.IslemKosulu("rezervasyon", OpArayuz.RzCheckin, (k, app) => (k.Metin("durum") == "opsiyon" || k.Metin("durum") == "onayli")
                                                                     && string.CompareOrdinal(k.Metin("giris_tarihi"), Tr.Bugun()) <= 0);
        d.IslemKosulu("rezervasyon", OpArayuz.RzCheckout, (k, app) => k.Metin("durum") == "giris_yapti");
        // Invoicing is allowed only in the four listed statuses and only when no non-cancelled
        // invoice exists, so a cancelled invoice lets a new one be issued.
        d.IslemKosulu("rezervasyon", OpArayuz.RzFatura, (k, app) => (k.Metin("durum") == "giris_yapti" || k.Metin("durum") == "cikis_yapti"
                                                                                                          || k.Metin("durum") == "iptal" || k.Metin("durum") == "no_show")
                                                                   && app.Say("fatura", new Kosul { ["rezervasyon_id"] = k.Id, ["durum !="] = "iptal" }) == 0);
        // The conditions are checked in order: cancelled or no-show is grey first, then
        // checked-out with bakiye above 0.009 is red (0.01 turns red, 0.009 does not), then option
        // is yellow and checked-in is green.
        d.SatirRengi("rezervasyon", (k, app) => k.Metin("durum") == "iptal" || k.Metin("durum") == "no_show" ? "gri"
                                                       : (k.Metin("durum") == "cikis_yapti" && k.Ondalik("bakiye") > 0.009m) ? "kirmizi"
                                                       : k.Metin("durum") == "opsiyon" ? "sari"
                                                       : k.Metin("durum") == "giris_yapti" ? "yesil" : null);

        // ===== Konaklayan =====
        d.Varsayilan("konaklayan", "kbs_kurum", app => app.SektorAyar("kbs_kurum", "emniyet"));
        d.Sanal("konaklayan", "bekleme", (k, app) => Op.SureMetni(Op.KbsGecikme(k)));
        d.KaydetOnce("konaklayan", (k, eski, app, kalemler) =>
        {
            if (k.Bos("uyruk") && !k.Bos("misafir_id"))
            {
                // When the stay record has no nationality, it copies the guest's, and an empty
                // guest value falls back to tur.
                string u = app.Db.DegerMetin("SELECT `uyruk` FROM `misafir` WHERE `id` = ?", k.Tam("misafir_id"));
                k["uyruk"] = string.IsNullOrEmpty(u) ? "tur" : u;
            }
            if (k.Bos("gece") || k.Tam("gece") <= 0)
            {
                if (!k.Bos("rezervasyon_id"))
                {
                    // The night count comes from the largest gece among this reservation's lines
                    // for the same room; if that is 0, the reservation's own gece is used.
                    long g = app.Db.DegerTam("SELECT COALESCE(MAX(`gece`),0) FROM `rezervasyon_oda` WHERE `rezervasyon_id` = ? AND `oda_id` = ?",
                                             k.Tam("rezervasyon_id"), k.Tam("oda_id"));
                    k["gece"] = g != 0 ? g : app.Db.DegerTam("SELECT COALESCE(`gece`,0) FROM `rezervasyon` WHERE `id` = ?", k.Tam("rezervasyon_id"));
                }
            }
            // Bildirim zamanı otomatik (kbs_giris_zamani / kbs_cikis_zamani)
            if (k.Metin("kbs_giris_durumu") == "bildirildi" && k.Bos("kbs_giris_zamani"))
                k["kbs_giris_zamani"] = Tr.Simdi();
            // Notification times are stamped only once: an already filled timestamp is never
            // overwritten when the status is saved again.
            if (k.Metin("kbs_cikis_durumu") == "bildirildi" && k.Bos("kbs_cikis_zamani"))
                k["kbs_cikis_zamani"] = Tr.Simdi();
            // Çıkış girilince KBS çıkış kuyruğu otomatik "bekliyor" (hiç kayıt girilmemişse)
            if (!k.Bos("cikis_zamani") && (k.MetinVeyaNull("kbs_cikis_durumu") ?? "yok") == "yok")
                k["kbs_cikis_durumu"] = "bekliyor";
            // The order check runs after the KBS queue update, so an invalid checkout time still
            // fails the whole save.
            if (!k.Bos("cikis_zamani") && !k.Bos("giris_zamani")
                && string.CompareOrdinal(k.Metin("cikis_zamani"), k.Metin("giris_zamani")) < 0)
                throw new Hata("Çıkış zamanı girişten önce olamaz.");
            return k;
        });
        d.SilOnce("konaklayan", (k, app) =>
        {
            // Only a reported arrival blocks deletion; records with any other arrival status can
            // be removed.
            if (k.Metin("kbs_giris_durumu") == "bildirildi")
                throw new Hata("KBS'ye bildirilmiş konaklayan kaydı silinemez; çıkış bildirimi yapın.");
        });
        d.SatirRengi("konaklayan", (k, app) => Op.KbsGecikme(k).HasValue ? "kirmizi" : null);

        // ===== Folyo =====
        d.KaydetOnce("folyo_kalem", (f, eski, app, kalemler) =>
        {
            // An invoiced line is locked against amount changes above 0.001 and against moving to
            // another reservation; other fields may still change.
            if (eski is not null && eski.Tam("faturalandi") == 1
                && (Math.Abs(eski.Ondalik("tutar") - f.Ondalik("tutar")) > 0.001m
                    || eski.Tam("rezervasyon_id") != f.Tam("rezervasyon_id")))
                throw new Hata("Faturalanmış folyo kalemi değiştirilemez.");
            // KDV oranı girilmemişse kalem türüne göre doldurulur
            if (f["kdv_orani"] is null) f["kdv_orani"] = Op.FolyoKdv(app, f.MetinVeyaNull("tur") ?? "diger");
            // Yeni transfer/hasar kalemleri konaklama vergisine tabi değildir
            if (eski is null && f.Metin("tur") is "transfer" or "hasar")
                f["kv_tabi"] = 0;
            return f;
        });
        d.KaydetSonra("folyo_kalem", (f, eski, app, kalemler) =>
        {
            // The current reservation is always recomputed, and the previous one is recomputed too
            // when the line was moved, so both totals follow the change.
            Op.RezYenile(app, f.Tam("rezervasyon_id"));
            if (eski is not null && eski.Tam("rezervasyon_id") != f.Tam("rezervasyon_id"))
                Op.RezYenile(app, eski.Tam("rezervasyon_id"));
        });
        d.SilOnce("folyo_kalem", (f, app) =>
        {
            // An invoiced line can be deleted once every invoice of its reservation is cancelled,
            // which matches the flag reset done when an invoice is cancelled.
            if (f.Tam("faturalandi") == 1
                && app.Say("fatura", new Kosul { ["rezervasyon_id"] = f.Tam("rezervasyon_id"), ["durum !="] = "iptal" }) > 0)
                throw new Hata("Faturalanmış folyo kalemi silinemez (önce faturayı iptal edin).");
        });
        d.SilSonra("folyo_kalem", (f, app) => Op.RezYenile(app, f.Tam("rezervasyon_id")));

        // ===== Tahsilat =====
        d.KaydetOnce("tahsilat", (t, eski, app, kalemler) =>
        {
            // A null currency counts as try, which forces a rate of 1 and copies the rounded
            // amount into tl_tutar.
            if ((t.MetinVeyaNull("doviz") ?? "try") == "try")
            {
                t["kur"] = 1;
                t["tl_tutar"] = Op.Yuvarla(t.Ondalik("tutar"), 2);
            }
            // Foreign amounts use the stored rate, or 1 if it is missing; for example, tutar 100
            // at kur 35.5 gives net 3550.00, and for a refund the stored value is -3550.00.
            decimal kur = t["kur"] is null ? 1m : t.Ondalik("kur");
            decimal net = Op.Yuvarla(t.Ondalik("tutar") * kur, 2);
            t["net_tutar"] = t.Metin("tur") == "iade" ? -net : net; // iade bakiyeyi düşürür
            return t;
        });
        d.KaydetSonra("tahsilat", (t, eski, app, kalemler) =>
        {
            Op.RezYenile(app, t.Tam("rezervasyon_id"));
            if (eski is not null && eski.Tam("rezervasyon_id") != t.Tam("rezervasyon_id"))
                Op.RezYenile(app, eski.Tam("rezervasyon_id"));
        });
        d.SilSonra("tahsilat", (t, app) => Op.RezYenile(app, t.Tam("rezervasyon_id")));
        d.SatirRengi("tahsilat", (k, app) => k.Metin("tur") == "iade" ? "kirmizi" : null);

        // ===== Fatura =====
        d.KaydetOnce("fatura", (f, eski, app, kalemler) =>
        {
            // A corporate buyer needs a tax number; the e-invoice type is chosen only for a
            // corporate buyer flagged as e_fatura_mukellefi, and every other non-paper invoice
            // becomes e_arsiv.
            bool kurumsal = f.Metin("alici_turu") == "kurumsal";
            if (kurumsal && f.Bos("tckn_vkn")) throw new Hata("Kurumsal alıcıda VKN zorunludur.");
            // Kâğıt dışı belge türü kayıt anında alıcıdan türetilir
            if (f.Metin("belge_turu") != "kagit")
                f["belge_turu"] = kurumsal && f.Tam("e_fatura_mukellefi") == 1 ? "e_fatura" : "e_arsiv";
            // Kesilmiş fatura yalnız kesilmiş kalabilir ya da iptal edilebilir
            if (eski is not null && eski.Metin("durum") == "kesildi" && f.Metin("durum") is not ("kesildi" or "iptal"))
                throw new Hata("Kesilmiş fatura taslağa döndürülemez; gerekirse iptal edip yenisini oluşturun.");
            return f;
        });
        d.KaydetSonra("fatura", (f, eski, app, kalemler) =>
        {
            // This runs only on the transition into iptal; with no previous record, eski? yields
            // null, so an invoice created already cancelled also unlocks the folio lines.
            if (f.Metin("durum") == "iptal" && eski?.MetinVeyaNull("durum") != "iptal" && !f.Bos("rezervasyon_id"))
                app.Db.Sorgu("UPDATE `folyo_kalem` SET `faturalandi` = 0 WHERE `rezervasyon_id` = ?", f.Tam("rezervasyon_id"));
        });
        d.SilOnce("fatura", (f, app) =>
        {
            // Draft invoices can be deleted, and deleting one also clears the invoiced flag on all
            // folio lines of its reservation.
            if (f.Metin("durum") is "kesildi" or "entegratore_aktarildi")
                throw new Hata("Entegratöre aktarılmış ya da kesilmiş fatura silinemez; durumunu \"İptal\" yapın.");
            if (!f.Bos("rezervasyon_id"))
                app.Db.Sorgu("UPDATE `folyo_kalem` SET `faturalandi` = 0 WHERE `rezervasyon_id` = ?", f.Tam("rezervasyon_id"));
        });
        d.SatirRengi("fatura", (k, app) => k.Metin("durum") == "iptal" ? "gri" : k.Metin("durum") == "taslak" ? "sari" : null);
        d.Varsayilan("fatura_kalem", "kv_orani", app => Op.KvOrani(app, null));
        d.Varsayilan("fatura_kalem", "kdv_orani", app => Op.AyarSayi(app, "kdv_konaklama", 10m)); // konaklama KDV'si, varsayılan %10

        // ===== iCal bağlantısı + engeller =====
        d.SilOnce("ical_baglanti", (b, app) =>
        {
            // Blocks from this link that never became reservations are deleted first, so the next
            // statement only detaches the blocks that back reservations.
            app.Db.Sorgu("DELETE FROM `takvim_blok` WHERE `ical_baglanti_id` = ? AND `rezervasyon_id` IS NULL", b.Id);
            app.Db.Sorgu("UPDATE `takvim_blok` SET `ical_baglanti_id` = NULL WHERE `ical_baglanti_id` = ?", b.Id);
        });
        d.SatirRengi("ical_baglanti", (k, app) => k.Metin("son_durum") == "hata" ? "kirmizi"
                                                   : k.Bool("aktif") ? null : "gri");

        // Conflicts are recomputed for the room only after saving a block that did not come from
        // iCal.
        d.KaydetOnce("takvim_blok", (b, eski, app, kalemler) => Op.BlokOnce(b, eski, app));
        d.KaydetSonra("takvim_blok", (b, eski, app, kalemler) =>
        {
            if (b.Metin("kaynak") != "ical") Op.BlokCakismaYenile(app, b.Tam("oda_id"));
        });
        d.SilOnce("takvim_blok", (b, app) =>
        {
            // Reservations created from this block lose their kaynak_blok_id before the block row
            // goes, so none keeps a reference to it.
            app.Db.Sorgu("UPDATE `rezervasyon` SET `kaynak_blok_id` = NULL WHERE `kaynak_blok_id` = ?", b.Id);
        });
        d.SilSonra("takvim_blok", (b, app) => Op.BlokCakismaYenile(app, b.Tam("oda_id")));
        // Converting to a reservation is offered only for iCal blocks not yet linked to one.
        d.IslemKosulu("takvim_blok", OpArayuz.BlokRezervasyon, (k, app) => k.Metin("kaynak") == "ical" && k.Bos("rezervasyon_id"));
        d.SatirRengi("takvim_blok", (k, app) => k.Bool("cakisma_var") ? "kirmizi" : k.Metin("kaynak") != "ical" ? "gri" : null);

        // ===== Oda görevi / kat hizmetleri =====
        d.KaydetOnce("oda_gorev", (g, eski, app, kalemler) => Op.GorevOnce(g, eski, app));
        d.KaydetSonra("oda_gorev", (g, eski, app, kalemler) => Op.GorevSonra(g, eski, app));
        d.ListeKosul("oda_gorev", app =>
        {
            // Only the kat_gorevlisi role gets a filter, which limits the list to unassigned tasks
            // and tasks assigned to the current user; a missing user id becomes 0.
            if (Op.Rol(app) != "kat_gorevlisi") return null;
            var kosul = new Kosul();
            kosul.Add("(`atanan_id` IS NULL OR `atanan_id` = " + app.Kimlik.KullaniciId.GetValueOrDefault().ToString(CultureInfo.InvariantCulture) + ")");
            return kosul;
        });
        // A finished task is grey even when its priority is acil.
        d.SatirRengi("oda_gorev", (k, app) => Op.GorevBitti.Contains(k.Metin("durum")) ? "gri"
                                                       : k.Metin("oncelik") == "acil" ? "kirmizi" : null);

        // ===== Tesis belgeleri =====
        d.Sanal("tesis_belge", "kalan_gun", (k, app) => k.Bos("bitis") ? null : Op.GunFark(Tr.Bugun(), k.Metin("bitis")));
        d.KaydetOnce("tesis_belge", (b, eski, app, kalemler) =>
        {
            // The 7464 permit type must name a unit, and other document types may be saved without
            // one.
            if (b.Metin("belge_turu") == "izin_7464" && b.Bos("oda_id")) throw new Hata("7464 izin belgesi konut bazlıdır; üniteyi seçin.");
            return b;
        });
        // With no end date there is no colour; a document past its end date is red, one ending
        // within 30 days is yellow, and one ending later has no colour. For example, 30 days left
        // gives yellow and 31 gives none.
        d.SatirRengi("tesis_belge", (k, app) => k.Bos("bitis") || string.CompareOrdinal(k.Metin("bitis"), Tr.Bugun()) >= 0
                                                       ? (k.Bos("bitis") || Op.GunFark(Tr.Bugun(), k.Metin("bitis")) > 30 ? null : "sari") : "kirmizi");

        d.PanoOzel(5, app => OpArayuz.PanoBugun(app));
        d.PanoOzel(6, app => OpArayuz.PanoDikkat(app));
        d.PanoOzel(7, app => OpArayuz.PanoDoluluk(app));

        d.Rapor("doluluk-performans", (app, sayfa) => OpRaporlar.Doluluk(app, sayfa));
        d.Rapor("kanal-performans", (app, sayfa) => OpRaporlar.Kanal(app, sayfa));
        d.Rapor("konaklama-vergisi", (app, sayfa) => OpRaporlar.KonaklamaVergisi(app, sayfa));

        // The confirmation document is withheld only for cancelled and no-show reservations, while
        // the registration card needs onayli, giris_yapti or cikis_yapti.
        d.BelgeKosulu("rezervasyon-onay", (k, app) => k.Metin("durum") is not ("iptal" or "no_show"));
        d.BelgeKosulu("kayit-karti", (k, app) => k.Metin("durum") is "onayli" or "giris_yapti" or "cikis_yapti");
        d.BelgeYaz("rezervasyon-onay", OpBelgeler.RezervasyonOnay);
        d.BelgeYaz("kayit-karti", OpBelgeler.KayitKarti);
        d.BelgeYaz("folyo", OpBelgeler.Folyo);
        d.BelgeYaz("makbuz", OpBelgeler.Makbuz);

        // ===== Özel sayfalar =====
        d.Sayfa("doluluk", DolulukSayfasi.Ciz);
        d.Sayfa("on-buro", OnBuroSayfasi.Ciz);
        d.Sayfa("gun-sonu", GunSonuSayfasi.Ciz);
        d.Sayfa("kat-hizmetleri", KatHizmetleriSayfasi.Ciz);
        d.Sayfa("kanal-senkron", KanalSenkronSayfasi.Ciz);
        d.IslemAdi("disari", "Dışa aktarım");

        // Startup, demo-data loading and test registration are wired last, after all table hooks
        // are in place.
        d.Baslangic(Op.Baslangic);
        d.Demo(OpDemo.Yukle);
        OpTestler.Kaydet(d);
    }

    /// <inheritdoc />
    public override IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app)
    {
        // Today's date is read once and reused by every query below, so all scenarios refer to the
        // same day.
        string bugun = Tr.Bugun();

        // A check-in scenario appears only when some opsiyon or onayli reservation arrives today,
        // and the one with the lowest id is chosen.
        if (app.Listele("rezervasyon", new Kosul { ["giris_tarihi"] = bugun, ["durum"] = new[] { "opsiyon", "onayli" } }, "id ASC", 1).FirstOrDefault() is { } bekleyenGiris)
            yield return new EkranSenaryosu("sayfa-on-buro-checkin", "s:on-buro", new { id = bekleyenGiris.Id, sekme = "giris" });
        // The checkout and KBS tabs are always yielded because they need no specific record.
        yield return new EkranSenaryosu("sayfa-on-buro-checkout", "s:on-buro", new { sekme = "cikis" });
        yield return new EkranSenaryosu("sayfa-on-buro-kbs", "s:on-buro", new { sekme = "kbs" });

        // The query picks the earliest-starting iCal block that is not yet converted, has no
        // conflict and ends today or later; an id of 0 is treated as no match.
        long ical = app.Db.DegerTam("SELECT `id` FROM `takvim_blok` WHERE `kaynak` = 'ical' AND `rezervasyon_id` IS NULL AND `cakisma_var` = 0 AND `bitis` >= ? ORDER BY `baslangic` LIMIT 1", bugun);
        if (ical != 0)
            yield return new EkranSenaryosu("sayfa-doluluk-ical-donustur", "s:doluluk", new { v = "takvim_blok", id = ical });

        // The 30-day occupancy view is yielded only when at least one room exists.
        if (app.Listele("oda", new Kosul(), "sira ASC", 1).FirstOrDefault() is not null)
            yield return new EkranSenaryosu("sayfa-doluluk-30-gun", "s:doluluk", new { gun = 30 });

        // This picks the most recently checked-out reservation that has no non-cancelled invoice,
        // so the day-end invoicing screen opens on a record that can still be invoiced.
        long cikan = app.Db.DegerTam("SELECT r.`id` FROM `rezervasyon` r WHERE r.`durum` = 'cikis_yapti' AND NOT EXISTS (SELECT 1 FROM `fatura` f WHERE f.`rezervasyon_id` = r.`id` AND f.`durum` <> 'iptal') ORDER BY r.`cikis_tarihi` DESC LIMIT 1");
        if (cikan != 0)
            yield return new EkranSenaryosu("sayfa-gun-sonu-fatura", "s:gun-sonu", new { v = "rezervasyon", id = cikan });
    }
}
