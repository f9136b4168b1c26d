/*
 * Builds the housekeeping board page in one pass. It reads today's stays to mark each room's
 * arrival, departure or in-house guest, loads room tasks up to tomorrow, sorts rooms by urgency
 * and renders one card per room with its tasks and action buttons. Every button runs through the
 * shared Yurut wrapper, which checks write permission, announces changes to the task and room
 * record types and refreshes the page. Below the cards sit a fault report form for users who can
 * write and, for roles other than housekeeper, today's per-staff workload table with a planning
 * button.
 */
using CY.Arayuz;
using CY.Veri;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static OdaPano.Op;

namespace OdaPano;

/// <summary>Kat hizmetleri: odalar bugünkü giriş/çıkışa göre sıralanır, temizlik görevleri oda kartlarında izlenir.
/// Kat görevlisi yalnız kendine atanmış ya da atanmamış görevlerde işlem yapar.</summary>
public static class KatHizmetleriSayfasi
{
    /// <summary>
    /// Display names for task type codes; a code missing here is shown as it is.
    /// </summary>
    static readonly Dictionary<string, string> TurAd = new()
    {
        ["cikis_temizligi"] = "Çıkış temizliği", ["konaklama_ici_temizlik"] = "Konaklama içi",
        ["carsaf_havlu"] = "Çarşaf-havlu", ["derin_temizlik"] = "Derin temizlik", ["ariza"] = "Arıza", ["bakim"] = "Bakım",
    };
    /// <summary>
    /// Display name and badge colour per room cleaning status; an unknown status falls back to its
    /// raw code and grey.
    /// </summary>
    static readonly Dictionary<string, string> TemizlikAd = new()
    {
        ["temiz"] = "Temiz", ["kirli"] = "Kirli", ["temizleniyor"] = "Temizleniyor", ["kontrol_bekliyor"] = "Kontrol bekliyor",
    };
    static readonly Dictionary<string, string> TemizlikRenk = new()
    {
        ["temiz"] = "yesil", ["kirli"] = "kirmizi", ["temizleniyor"] = "sari", ["kontrol_bekliyor"] = "mor",
    };

    /// <summary>
    /// Counts are formatted with the invariant culture, so the tiles do not depend on the user's
    /// locale.
    /// </summary>
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        string bugun = Tr.Bugun();
        string yarin = Op.GunEkle(bugun, 1);
        bool katMi = Op.Rol(app) == "kat_gorevlisi";
        long uid = app.Kimlik.KullaniciId ?? 0;
        bool kontrol = Op.AyarAcik(app, "kontrol_adimi");
        bool yaz = app.Kimlik.Izin("oda_gorev", "yaz");
        // Housekeepers may act only on unassigned tasks or tasks assigned to them, while every
        // other role may act on any task; with no user id, uid is 0.
        bool IslemYapabilir(Kayit g) => !katMi || g.Bos("atanan_id") || g.Tam("atanan_id") == uid;

        // Without write permission on oda_gorev the action is refused at once. Otherwise it runs,
        // changes to both oda_gorev and oda are announced, and a thrown Hata becomes an error
        // message. The page is then rebuilt, whether the action succeeded or threw Hata.
        void Yurut(Action islem)
        {
            if (!yaz) { app.Bildir("hata", "Bu işlem için yetkiniz yok. Yöneticinizle görüşün."); return; }
            try
            {
                islem();
                KayitIslemleri.Duyur("oda_gorev"); KayitIslemleri.Duyur("oda");
            }
            catch (Hata h) { app.Bildir("hata", Op.HataMetni(h)); }
            b.Yenile();
        }

        // Bugün giriş / çıkış yapanlar (konaklama-içi de sayılır).
        var giris = new Dictionary<long, string>();
        var cikis = new Dictionary<long, string>();
        var iceride = new Dictionary<long, string>();
        foreach (var r in app.Db.Satirlar(
            "SELECT k.`oda_id`, k.`giris`, k.`cikis`, r.`durum`, r.`gelis_saati`, m.`ad`, m.`soyad` "
            + "FROM `rezervasyon_oda` k JOIN `rezervasyon` r ON r.`id` = k.`rezervasyon_id` "
            + "LEFT JOIN `misafir` m ON m.`id` = r.`misafir_id` "
            + "WHERE k.`giris` <= ? AND k.`cikis` >= ? AND r.`durum` IN ('opsiyon','onayli','giris_yapti','cikis_yapti')",
            bugun, bugun))
        {
            long oda = r.Tam("oda_id");
            string kisi = BasHarf((r.Metin("ad") + " " + r.Metin("soyad")).Trim());
            string girisGunu = Op.Gun(r["giris"]), cikisGunu = Op.Gun(r["cikis"]);
            string rezDurum = r.Metin("durum");
            // Each stay row lands in at most one map, checked in this order: an arrival today
            // still in option or confirmed status, then a departure today already checked in or
            // out, then a checked-in stay that began on or before today and ends after today. A
            // later row for the same room overwrites an earlier one, but one room can be in both
            // giris and cikis through two different stays. Day strings are compared ordinally, so
            // they must sort like dates.
            if (girisGunu == bugun && (rezDurum == "opsiyon" || rezDurum == "onayli"))
                giris[oda] = kisi + (r.Bos("gelis_saati") ? "" : " · " + Tr.AltMetin(r.Metin("gelis_saati"), 0, 5));
            else if (cikisGunu == bugun && (rezDurum == "giris_yapti" || rezDurum == "cikis_yapti"))
                cikis[oda] = kisi + (rezDurum == "cikis_yapti" ? " · çıktı" : "");
            else if (rezDurum == "giris_yapti" && string.CompareOrdinal(girisGunu, bugun) <= 0 && string.CompareOrdinal(cikisGunu, bugun) > 0)
                iceride[oda] = kisi;
        }

        // Odaya göre görevler; tamamlanmışlar yalnız kontrol adımı açıksa gösterilir.
        var gorevler = new Dictionary<long, List<Kayit>>();
        var diger = new Dictionary<long, List<Kayit>>();
        string[] filtre = kontrol || !katMi ? ["bekliyor", "basladi", "tamamlandi"] : ["bekliyor", "basladi"];
        // Tasks dated tomorrow or earlier are loaded, so overdue tasks from past days stay on the
        // board alongside tomorrow's.
        foreach (var g in app.Listele("oda_gorev", new Kosul { ["durum"] = filtre, ["tarih <="] = yarin }, "tarih ASC, id ASC"))
        {
            // When the check step is off, the query still returns completed tasks to
            // non-housekeepers, so they are dropped here; completed tasks appear only when a check
            // step follows them.
            if (g.Metin("durum") == "tamamlandi" && !kontrol) continue;
            // Tasks the viewer can act on go to gorevler and the rest go to diger, which is shown
            // read-only; diger fills only for housekeepers, because IslemYapabilir is true for
            // every task otherwise.
            var hedef = IslemYapabilir(g) ? gorevler : diger;
            if (!hedef.TryGetValue(g.Tam("oda_id"), out var liste)) hedef[g.Tam("oda_id")] = liste = new List<Kayit>();
            liste.Add(g);
        }

        // Sort rank of a room: 0 for an arrival today in a room that is not clean, 1 for a
        // departure today, 2 for actionable tasks, 3 for an in-house guest and 4 for the rest. For
        // example, a clean room with both an arrival and a departure today ranks 1, not 0.
        int Konum(Kayit o)
        {
            long id = o.Id;
            if (giris.ContainsKey(id) && o.Metin("temizlik_durumu") != "temiz") return 0;
            if (cikis.ContainsKey(id)) return 1;
            if (gorevler.TryGetValue(id, out var l) && l.Count > 0) return 2;
            return iceride.ContainsKey(id) ? 3 : 4;
        }

        // OrderBy is a stable sort, so within one rank the rooms keep sira order and then the
        // database's oda_no order.
        var odalar = app.Listele("oda", new Kosul(), "sira ASC, oda_no ASC").OrderBy(Konum).ThenBy(o => o.Tam("sira")).ToList();
        var kartlar = new List<UIElement>();
        foreach (var o in odalar)
        {
            long oid = o.Id;
            string durum = o.Metin("temizlik_durumu");
            var baslik = new DockPanel { LastChildFill = true };
            var durumRozet = Ui.Rozet(TemizlikAd.TryGetValue(durum, out var t) ? t : durum, TemizlikRenk.TryGetValue(durum, out var rn) ? rn : "gri");
            DockPanel.SetDock(durumRozet, Dock.Right);
            baslik.Children.Add(durumRozet);
            var baslikYazi = Ui.ZenginYazi(new object[] { (o.Metin("oda_no") + " ", true), o.Metin("ad") });
            baslikYazi.TextTrimming = TextTrimming.CharacterEllipsis; baslikYazi.TextWrapping = TextWrapping.NoWrap; baslikYazi.FontSize = 14; baslikYazi.VerticalAlignment = VerticalAlignment.Center;
            baslik.Children.Add(baslikYazi);
            var govde = Ui.Dikey(8, baslik);

            var rozetler = new WrapPanel();
            void Rozet(string metin, string renk) { var r = Ui.Rozet(metin, renk); r.Margin = new Thickness(0, 0, 6, 4); rozetler.Children.Add(r); }
            if (giris.TryGetValue(oid, out var gAd)) Rozet("Bugün giriş: " + gAd, "kirmizi");
            if (cikis.TryGetValue(oid, out var cAd)) Rozet("Bugün çıkış: " + cAd, "turuncu");
            if (iceride.TryGetValue(oid, out var iAd)) Rozet("İçeride: " + iAd, "mavi");
            if (!o.Bool("satisa_acik")) Rozet("Satışa kapalı", "gri");
            if (rozetler.Children.Count > 0) govde.Children.Add(rozetler);

            var gorevPaneli = Ui.Dikey(8);
            // Actionable tasks get full rows with buttons; the empty collection skips the loop
            // when the room has none.
            foreach (var g in gorevler.TryGetValue(oid, out var og) ? og : [])
            {
                long gid = g.Id;
                var ust = new WrapPanel();
                // Badge colour is red for a fault, orange for any other urgent task and blue
                // otherwise; urgent tasks also get a separate acil badge.
                var turRozet = Ui.Rozet(TurAd.TryGetValue(g.Metin("tur"), out var tad) ? tad : g.Metin("tur"), g.Metin("tur") == "ariza" ? "kirmizi" : g.Metin("oncelik") == "acil" ? "turuncu" : "mavi");
                turRozet.Margin = new Thickness(0, 0, 6, 2);
                ust.Children.Add(turRozet);
                if (g.Metin("oncelik") == "acil")
                {
                    var acilRozet = Ui.Rozet("acil", "kirmizi");
                    acilRozet.Margin = new Thickness(0, 0, 6, 2);
                    ust.Children.Add(acilRozet);
                }
                // Tasks are loaded only up to tomorrow, so a date after today marks a task for
                // tomorrow. For a started task, the five characters from index 11 of baslama are
                // shown as its start.
                var kisiYazi = Ui.Yazi((string.CompareOrdinal(g.Metin("tarih"), bugun) > 0 ? "(yarın) " : "")
                    + (g.Bos("atanan_id") ? "atanmadı" : app.KullaniciAdi(g.Tam("atanan_id")))
                    + (g.Metin("durum") == "basladi" && !g.Bos("baslama") ? " · " + Tr.AltMetin(g.Metin("baslama"), 11, 5) + "'den beri" : ""), true, 11.5);
                kisiYazi.VerticalAlignment = VerticalAlignment.Center;
                ust.Children.Add(kisiYazi);
                var satir = Ui.Dikey(4, ust);
                if (!g.Bos("aciklama")) satir.Children.Add(Ui.Yazi(Tr.Kisalt(g.Metin("aciklama"), 90), false, 12, false, true));
                var eylemler = Ui.Yatay(6);
                if (yaz)
                {
                    // The task is read again from the database and rechecked with IslemYapabilir
                    // before writing, so a card that went stale after a reassignment cannot change
                    // someone else's task. basla sets basladi, bitir sets tamamlandi and anything
                    // else sets kontrol_edildi. Starting or finishing an unassigned task also
                    // assigns it to the current user, or to null when uid is 0.
                    void Eylem(string islem, long gorev) => Yurut(() =>
                    {
                        var gorevKaydi = app.Bul("oda_gorev", gorev);
                        if (gorevKaydi == null || !IslemYapabilir(gorevKaydi)) throw new Hata("Görev bulunamadı ya da size atanmamış.");
                        var guncel = new Kayit { ["durum"] = islem == "basla" ? "basladi" : islem == "bitir" ? "tamamlandi" : "kontrol_edildi" };
                        if (gorevKaydi.Bos("atanan_id") && islem != "kontrol") guncel["atanan_id"] = uid == 0 ? null : uid;
                        app.Kaydet("oda_gorev", guncel, gorevKaydi.Id, null, KaydetSecenek.SessizSecenek);
                        app.Bildir("basari", $"Oda {app.GorunumAdi("oda", gorevKaydi.Tam("oda_id"))}: {(islem == "basla" ? "görev başladı" : islem == "bitir" ? "görev tamamlandı" : "kontrol edildi, oda hazır")}.");
                    });
                    // Pending tasks offer start and finish, started tasks offer only finish, and
                    // completed tasks offer the check only to roles other than housekeeper. gid is
                    // a local of each iteration, so each lambda keeps its own task id.
                    if (g.Metin("durum") == "bekliyor") { eylemler.Children.Add(Ui.Buton("Başladım", "ikincil", "saat", () => Eylem("basla", gid))); eylemler.Children.Add(Ui.Buton("Bitti", "basari", "tik", () => Eylem("bitir", gid))); }
                    else if (g.Metin("durum") == "basladi") eylemler.Children.Add(Ui.Buton("Bitti", "basari", "tik", () => Eylem("bitir", gid)));
                    else if (g.Metin("durum") == "tamamlandi" && !katMi) eylemler.Children.Add(Ui.Buton("Kontrol edildi", "ana", "onay", () => Eylem("kontrol", gid)));
                }
                if (eylemler.Children.Count > 0) satir.Children.Add(eylemler);
                gorevPaneli.Children.Add(satir);
            }
            // Tasks held by other staff are listed read-only with a grey badge, and any status
            // other than basladi is shown as waiting.
            foreach (var g in diger.TryGetValue(oid, out var dg) ? dg : [])
            {
                var digerYazi = Ui.Yazi($"{app.KullaniciAdi(g.Tam("atanan_id"))} · {(g.Metin("durum") == "basladi" ? "sürüyor" : "bekliyor")}", true, 11.5);
                digerYazi.VerticalAlignment = VerticalAlignment.Center;
                gorevPaneli.Children.Add(Ui.Yatay(6, Ui.Rozet(TurAd.TryGetValue(g.Metin("tur"), out var dtad) ? dtad : g.Metin("tur"), "gri"), digerYazi));
            }
            // The open-task button appears only when the room shows no task rows, is not clean and
            // the user can write.
            if (gorevPaneli.Children.Count == 0 && durum != "temiz" && yaz)
            {
                void Ac() => Yurut(() =>
                {
                    // Counts checked-in stays that started by today and end after today, to choose
                    // between stay-over and checkout cleaning; for example, a guest leaving
                    // tomorrow gives 1 and so a konaklama_ici_temizlik task.
                    long misafirli = app.Db.DegerTam("SELECT COUNT(*) FROM `rezervasyon_oda` k JOIN `rezervasyon` r ON r.`id` = k.`rezervasyon_id` WHERE k.`oda_id` = ? AND r.`durum` = 'giris_yapti' AND k.`giris` <= ? AND k.`cikis` > ?", oid, bugun, bugun);
                    var gorevId = Op.GorevAc(app, oid, misafirli > 0 ? "konaklama_ici_temizlik" : "cikis_temizligi", bugun, "normal", "Panodan açıldı");
                    // A returned id of 0 means no task was opened, which the message reports as an
                    // open task already existing for today; housekeepers claim a newly opened task
                    // for themselves.
                    if (gorevId != 0 && katMi) app.Kaydet("oda_gorev", new Kayit { ["atanan_id"] = uid }, gorevId, null, KaydetSecenek.SessizSecenek);
                    app.Bildir(gorevId != 0 ? "basari" : "bilgi", gorevId != 0 ? "Temizlik görevi açıldı." : "Bu oda için bugün açık görev zaten var.");
                });
                var btn = Ui.Buton("Temizlik görevi aç", "ikincil", "ekle", Ac); btn.HorizontalAlignment = HorizontalAlignment.Left;
                gorevPaneli.Children.Add(btn);
            }
            govde.Children.Add(gorevPaneli.Children.Count > 0 ? gorevPaneli : Ui.Ipucu("Görev yok."));
            var kart = Ui.Kart(govde);
            // The 4-wide left border takes the cleaning status colour through a resource
            // reference, so it follows theme changes.
            kart.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(TemizlikRenk.TryGetValue(durum, out var rnk) ? rnk : "gri"));
            kart.BorderThickness = new Thickness(4, 1, 1, 1);
            kartlar.Add(kart);
        }

        // The four displayed statuses are seeded with 0 so the tile indexers always find their
        // key; a room with any other status adds its own key, which no tile shows.
        var sayac = new Dictionary<string, int> { ["kirli"] = 0, ["temizleniyor"] = 0, ["kontrol_bekliyor"] = 0, ["temiz"] = 0 };
        foreach (var o in odalar) sayac[o.Metin("temizlik_durumu")] = sayac.TryGetValue(o.Metin("temizlik_durumu"), out var sc) ? sc + 1 : 1;
        var icerik = Ui.Dikey(16,
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Kirli", sayac["kirli"].ToString(Inv), "yatak", "kirmizi"),
                Ui.Istatistik("Temizleniyor", sayac["temizleniyor"].ToString(Inv), "saat", "sari"),
                Ui.Istatistik("Kontrol bekliyor", sayac["kontrol_bekliyor"].ToString(Inv), "goz", "mor"),
                Ui.Istatistik("Hazır", sayac["temiz"].ToString(Inv), "onay", "yesil"),
            }, 4, 16, 200),
            odalar.Count > 0 ? Ui.Izgara(kartlar, 3, 14, 280) : Ui.Bos("Henüz oda tanımlı değil.", "yatak"));
        // Oda arızası/satışa kapatma: kat görevlisi de bildirebilir (görev açılır).
        if (yaz)
        {
            var odaG = Ui.Secim("Oda", app.Listele("oda", new Kosul(), "sira ASC, oda_no ASC").Select(o => new SecimOgesi(o.Id.ToString(Inv), (o.Metin("oda_no") + " " + o.Metin("ad")).Trim())));
            var aciklama = Ui.Metin("Arıza", null, "ör. Klima su damlatıyor, duş bataryası sızdırıyor");
            var kapat = Ui.Anahtar("Arıza giderilene kadar oda satışa kapatılsın");
            void ArizaBildir() => Yurut(() =>
            {
                long oda = Cevir.Tam(odaG.SeciliDeger);
                string metin = Metin(aciklama.Deger);
                // A room id of 0 or an empty description aborts with a Hata, which Yurut shows as
                // an error message.
                if (oda == 0 || metin.Length == 0) throw new Hata("Odayı seçip arızayı kısaca yazın.");
                int kapali = kapat.Kutu.IsChecked == true ? 1 : 0;
                // The fault task is created pending and unassigned for today; asking to close the
                // room also raises its priority to acil and sets oda_satisa_kapali to 1.
                app.Kaydet("oda_gorev", new Kayit { ["oda_id"] = oda, ["tarih"] = bugun, ["tur"] = "ariza", ["oncelik"] = kapali == 1 ? "acil" : "normal", ["durum"] = "bekliyor", ["aciklama"] = metin, ["oda_satisa_kapali"] = kapali }, null, null, KaydetSecenek.SessizSecenek);
                app.Bildir("basari", "Arıza bildirildi" + (kapali == 1 ? "; oda görev bitene kadar satışa kapatıldı." : "."));
            });
            var arizaBtn = Ui.Buton("Arıza bildir", "tehlike", "uyari", ArizaBildir); arizaBtn.HorizontalAlignment = HorizontalAlignment.Left;
            icerik.Children.Add(Ui.Kart(Ui.Dikey(12, Ui.Form((odaG, AlanGenisligi.Dort), (aciklama, AlanGenisligi.Sekiz), (kapat, AlanGenisligi.Oniki)), arizaBtn), "Arıza bildir"));
        }
        if (!katMi)
        {
            // Bugünkü iş yükü: personele göre görev durumları.
            var isYuku = new Dictionary<string, int[]>(); // atanan → [bekliyor, basladi, bitmis]
            // Only tasks dated exactly today are counted, unlike the cards, which also show
            // overdue and tomorrow's tasks. Rows are merged by display name, so staff who share a
            // name share one row.
            foreach (var r in app.Db.Satirlar("SELECT `atanan_id`, `durum`, COUNT(*) AS n FROM `oda_gorev` WHERE `tarih` = ? GROUP BY `atanan_id`, `durum`", bugun))
            {
                string ad = r.Bos("atanan_id") ? "Atanmamış" : app.KullaniciAdi(r.Tam("atanan_id"));
                if (!isYuku.TryGetValue(ad, out var dizi)) isYuku[ad] = dizi = new int[3];
                // Statuses in GorevBitti count as finished, basladi as running and any other
                // status as pending; for example, the rows (bekliyor, 2) and (basladi, 1) for one
                // person give [2, 1, 0].
                int dilim = GorevBitti.Contains(r.Metin("durum")) ? 2 : r.Metin("durum") == "basladi" ? 1 : 0;
                dizi[dilim] += (int)r.Tam("n");
            }
            var isYukuTablosu = Ui.Tablo([new("Personel", false, "2*"), new("Bekleyen"), new("Süren"), new("Biten")],
                isYuku.Select(kv => new object[] { kv.Key, kv.Value[0].ToString(Inv), kv.Value[1].ToString(Inv), kv.Value[2].ToString(Inv) }).ToList(), null, null, "Bugün görev yok.");
            var altDugmeler = new WrapPanel { Margin = new Thickness(16, 12, 16, 14) };
            if (yaz)
            {
                void Planla() => Yurut(() =>
                {
                    // The returned count of tasks created for tomorrow picks the success or the
                    // info message.
                    var n = Op.KonaklamaIciGorevler(app, yarin);
                    app.Bildir(n > 0 ? "basari" : "bilgi", n > 0 ? $"Yarın için {n} görev açıldı." : "Yarın için açılacak yeni görev yok.");
                });
                var plan = Ui.Buton("Yarının konaklama içi görevlerini oluştur", "ikincil", "takvim", Planla); plan.Margin = new Thickness(0, 0, 8, 4);
                altDugmeler.Children.Add(plan);
            }
            // This button only opens the task list filtered to pending tasks, so it is added
            // without the write check.
            altDugmeler.Children.Add(Ui.Buton("Görev ata / düzenle", "hayalet", "kullanicilar", () => Gezgin.Liste("oda_gorev", new { durum = "bekliyor" })));
            icerik.Children.Add(Ui.Kart(Ui.Dikey(0, isYukuTablosu, altDugmeler), "Bugünkü iş yükü"));
        }
        return new SayfaIcerigi(icerik) { AltBaslik = Tr.TarihUzun(bugun) + " · önce bugün giriş olan kirli odalar, sonra çıkışlar" };
    }
}
