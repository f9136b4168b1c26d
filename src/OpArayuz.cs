/*
 * Builds WPF elements for a reservation's account summary and for three front-desk dashboard tabs:
 * today's arrivals and departures, a 14-night occupancy chart, and a list of items needing
 * attention. Each builder reads its data at build time through the application object (database
 * queries, listings, permission checks) and turns values into text with the Tr helpers. It then
 * hands those values to Ui factory methods. Clicks go to navigation callbacks on Gezgin or to
 * Ileti. The small helpers at the top, such as link text, subheadings and badge rows, are used by
 * the larger builders below. The class keeps no state between calls, so a view shows the data as
 * it stood when it was built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace OdaPano
{
	public static class OpArayuz
	{
		// -------- kayıt işlemleri (şemanın işlem listesindeki adlar) --------
		public const string RzCheckin = "rz_checkin";
		public const string RzCheckout = "rz_checkout";
		public const string RzFatura = "rz_fatura";
		public const string BlokRezervasyon = "blok_rezervasyon";

		// -------- küçük yardımcılar --------

		/// <summary>Tıklanabilir, alt çizgili bağlantı metni.</summary>
		public static TextBlock BaglantiYazi(string metin, Action tikla, double boyut = 13)
		{
			var t = new TextBlock
			{
				Text = metin,
				TextWrapping = TextWrapping.Wrap,
				FontSize = boyut,
				Cursor = Cursors.Hand,
				VerticalAlignment = VerticalAlignment.Center
			};
			// A resource reference, not a fixed brush, so the link colour follows whatever
			// AccentBrush resolves to in the current theme.
			t.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
			// The underline appears only while the pointer is over the text and is removed on
			// leave.
			t.MouseEnter += (_, _) => t.TextDecorations = TextDecorations.Underline;
			t.MouseLeave += (_, _) => t.TextDecorations = null;
			// Marking the event handled stops the click from bubbling to a parent element that
			// might react to the same mouse-up before the callback runs.
			t.MouseLeftButtonUp += (_, e) => { e.Handled = true; tikla(); };
			return t;
		}

		public static UIElement AraBaslik(string metin, string simge)
		{
			var sp = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 2) };
			var s = Simgeler.Olustur(simge, 15);
			s.VerticalAlignment = VerticalAlignment.Center;
			s.Margin = new Thickness(0, 0, 7, 0);
			s.SetResourceReference(Simge.RenkProperty, "MutedBrush");
			sp.Children.Add(s);
			sp.Children.Add(Ui.Yazi(metin, false, 13.5, true));
			return sp;
		}

		/// <summary>"Rozet + tıklanabilir metin" satırı.</summary>
		public static UIElement RozetliSatir(UIElement rozet, string metin, Action tikla)
		{
			var g = new Grid { Margin = new Thickness(0, 3, 0, 3) };
			// A fixed 92-unit column holds the badge, and the star column gives all remaining
			// width to the wrapping link text.
			g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(92) });
			g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// Pinning the badge to the top-left keeps it at its natural size and aligned with the
			// first line when the text wraps to several lines.
			if (rozet is FrameworkElement fe) { fe.HorizontalAlignment = HorizontalAlignment.Left; fe.VerticalAlignment = VerticalAlignment.Top; }
			g.Children.Add(rozet);
			var txt = BaglantiYazi(metin, tikla);
			Grid.SetColumn(txt, 1);
			g.Children.Add(txt);
			return g;
		}

		// -------- Sayfa Rezervasyon (detay, ekstra, şablon) --------

		/// <summary>Rezervasyon kaydı için: para istatistikleri + tahsilat/ekstra butonları + konaklayan/KBS özeti +
		/// misafir mesaj şablonları ve tek tıkla gönderim.</summary>
		public static UIElement RezDetay(Kayit r, Uygulama app)
		{
			long id = r.Id;
			// Only the accounting role gets the net-income tile with commission details appended
			// to the three money tiles.
			var muhasebeMi = app.Kimlik.RolIzinli(new[] { "muhasebe" });
			var istatistikler = new List<UIElement>
			{
				Ui.Istatistik("Genel toplam", Tr.ParaBicim(r.Ondalik("genel_toplam")), "para", "mavi",
					"Konaklama " + Tr.ParaBicim(r.Ondalik("konaklama_tutari")) + (r.Ondalik("ekstra_toplam") > 0 ? " + ekstra " + Tr.ParaBicim(r.Ondalik("ekstra_toplam")) : "")),
				Ui.Istatistik("Ödenen", Tr.ParaBicim(r.Ondalik("odenen")), "cuzdan", "yesil",
					(r.Ondalik("kapora_tutari") > 0 ? "Kapora " + Tr.ParaBicim(r.Ondalik("kapora_tutari"))
						+ (r.Bool("kapora_alindi") ? " ✓" : " bekleniyor") : "Kapora gerekmiyor")),
				Ui.Istatistik("Bakiye", Tr.ParaBicim(r.Ondalik("bakiye")), "hesap",
					r.Ondalik("bakiye") > 0.009m ? "kirmizi" : (r.Ondalik("bakiye") < -0.009m ? "turuncu" : "yesil"),
					r.Ondalik("bakiye") < -0.009m ? "Fazla ödeme — iade edin" : null),
			};
			if (muhasebeMi) istatistikler.Add(Ui.Istatistik("Net gelir", Tr.ParaBicim(r.Ondalik("net_gelir")), "artis", "mor",
					"Komisyon " + Tr.ParaBicim(r.Ondalik("komisyon_tutari")) + " (%" + Tr.SayiKisa(r["komisyon_orani"], 4) + ")"));
			// The tiles go into a two-column grid, so the accounting view fills two rows of two.
			var ust = Ui.Dikey(10, Ui.Izgara(istatistikler, 2));

			var araclar = new WrapPanel();
			bool tahsilatYazabilir = app.Kimlik.Izin("tahsilat", "yaz");
			// Reads as "may write payments, and either not yet checked out or the balance is
			// non-zero". A checked-out reservation with a zero balance gets no payment button, but
			// one still owing 50 does.
			if (tahsilatYazabilir && r.Metin("durum") != "cikis_yapti" || r.Ondalik("bakiye") != 0 && tahsilatYazabilir)
				araclar.Children.Add(Ui.Buton("Tahsilat / kapora al", "ikincil", "cuzdan", () => Gezgin.YeniKayit("tahsilat", new { rezervasyon_id = id })));
			// Extras can be added only to confirmed, checked-in or checked-out reservations, and
			// the user needs write permission on folio items.
			if (app.Kimlik.Izin("folyo_kalem", "yaz")
				&& r.Metin("durum") is "onayli" or "giris_yapti" or "cikis_yapti")
				araclar.Children.Add(Ui.Buton("Ekstra harcama ekle", "ikincil", "yemek", () => Gezgin.YeniKayit("folyo_kalem", new { rezervasyon_id = id })));
			// Spacing is applied after the buttons are added so that each one present gets the
			// same right and bottom gap inside the wrap panel.
			foreach (UIElement ui in araclar.Children) if (ui is FrameworkElement f) f.Margin = new Thickness(0, 0, 8, 6);
			if (araclar.Children.Count > 0) ust.Children.Add(araclar);

			// Konaklayanlar
			var konaklayanlar = app.Db.Satirlar("SELECT * FROM `konaklayan` WHERE `rezervasyon_id` = ?", id);
			if (konaklayanlar.Count > 0)
			{
				// Each guest is counted once if their check-in report is pending or failed, or
				// their check-out report is pending. A guest with both pending still adds 1.
				int kbsBekleyen = konaklayanlar.Count(k => k.Metin("kbs_giris_durumu") is "bekliyor" or "hata" || k.Metin("kbs_cikis_durumu") == "bekliyor");
				var wp = new WrapPanel();
				wp.Children.Add(Ui.Rozet(konaklayanlar.Count + " konaklayan", "mavi"));
				if (kbsBekleyen > 0)
				{
					var kbsRozet = Ui.Rozet(kbsBekleyen + " KBS bildirimi bekliyor", "kirmizi");
					kbsRozet.Margin = new Thickness(6, 0, 6, 0);
					wp.Children.Add(kbsRozet);
					wp.Children.Add(Ui.Baglanti("KBS kuyruğu", () => Gezgin.Sayfa("on-buro", new { sekme = "kbs" })));
				}
				else
				{
					var yesil = Ui.Rozet("KBS bildirimleri tamam", "yesil");
					yesil.Margin = new Thickness(6, 0, 0, 0);
					wp.Children.Add(yesil);
				}
				ust.Children.Add(wp);
			}

			// Mesaj şablonları — Op.MesajDoldur / Op.MesajDegiskenler / Op.WaLink /
			// Op.RezSablonlari'nı yeniden kullanır
			if (app.Kimlik.Izin("mesaj_sablonu", "oku"))
			{
				// An empty record stands in when the guest lookup returns null, so the e-mail and
				// phone reads below need no null checks.
				var misafir = app.Bul("misafir", r.Tam("misafir_id")) ?? new Kayit();
				var degiskenler = Op.MesajDegiskenler(app, r);
				var paneller = new List<UIElement>();
				foreach (var s in Op.RezSablonlari(app, r))
				{
					string metin = Op.MesajDoldur(s.Metin("metin"), degiskenler);
					// The template's language code is shown by its display name when Op.Diller
					// knows it, otherwise as the raw code.
					var baslik = Ui.Yatay(6, Ui.Yazi(s.Metin("ad"), false, 12.8, true), Ui.Yazi(Op.Diller.TryGetValue(s.Metin("dil"), out var dilAd) ? dilAd : s.Metin("dil"), true, 11.5));
					var onizleme = new TextBox { Text = metin, IsReadOnly = true, TextWrapping = TextWrapping.Wrap,
						FontSize = 12.5, BorderThickness = new Thickness(1), Padding = new Thickness(8, 6, 8, 6), Margin = new Thickness(0, 4, 0, 6) };
					onizleme.SetResourceReference(TextBox.BackgroundProperty, "CardAltBrush");
					onizleme.SetResourceReference(TextBox.ForegroundProperty, "TextBrush");
					onizleme.SetResourceReference(TextBox.BorderBrushProperty, "LineBrush");
					UIElement gonder;
					// The e-mail button is used only for e-mail templates whose guest has an
					// address. Every other case, including e-mail templates for guests without
					// one, falls back to a WhatsApp link.
					if (s.Metin("gonderim_kanali") == "eposta" && !misafir.Bos("eposta"))
					{
						// The subject goes through the same variable filling as the body and falls
						// back to the template name when no subject is set.
						var konu = Op.MesajDoldur(s.MetinVeyaNull("konu") ?? s.Metin("ad"), degiskenler);
						// Address, subject and body are each percent-escaped so spaces, line
						// breaks and '&' in the filled text cannot break the mailto query.
						string adres = "mailto:" + Uri.EscapeDataString(misafir.Metin("eposta")) + "?subject=" + Uri.EscapeDataString(konu) + "&body=" + Uri.EscapeDataString(metin);
						gonder = Ui.Buton("E-postayla aç", "ikincil", "posta", () => Ileti.Baglanti(adres));
					}
					else
					{
						string adres = Op.WaLink(misafir.MetinVeyaNull("telefon"), metin);
						gonder = Ui.Buton("WhatsApp ile gönder", "basari", "mesaj", () => Ileti.Baglanti(adres));
					}
					if (gonder is FrameworkElement fg) fg.HorizontalAlignment = HorizontalAlignment.Left;
					paneller.Add(new Expander { Header = baslik, Content = Ui.Dikey(4, onizleme, gonder), Margin = new Thickness(0, 2, 0, 2) });
				}
				// The "Misafire mesaj" heading is added only when at least one template produced a
				// panel.
				if (paneller.Count > 0)
				{
					ust.Children.Add(AraBaslik("Misafire mesaj", "mesaj"));
					foreach (var ui in paneller) ust.Children.Add(ui);
				}
			}

			return Ui.Bolum("Hesap özeti", ust);
		}

		// -------- Sayfa Ön büro (pano — bugün, doluluk, dikkat) --------

		/// <summary>Sayfa Ön büro "Bugün" sekmesi — bugün girecek/çıkacak liste tabloları.</summary>
		public static UIElement PanoBugun(Uygulama app)
		{
			string bugun = Tr.Bugun();
			// Both tables share these columns. Only the header of the fifth column changes,
			// "Durum" for arrivals and "Hesap" for departures.
			var tabloSutunlari = new Func<string, TabloSutunu[]>(dorduncu => new[]
			{
				new TabloSutunu("Rez.", false, "Auto"),
				new TabloSutunu("Misafir", false, "2*"),
				new TabloSutunu("Oda", false, "2*"),
				new TabloSutunu("Kişi", false, "Auto"),
				new TabloSutunu(dorduncu, false, "Auto"),
				new TabloSutunu("", false, "Auto"),
			});
			// Arrivals are reservations starting today that are still an option or confirmed, so
			// guests already checked in drop out of the list.
			var bekleyenler = app.Listele("rezervasyon", new Kosul { ["giris_tarihi"] = bugun, ["durum"] = new[] { "opsiyon", "onayli" } }, "id ASC");
			// Departures use "on or before today", so a guest still checked in past their
			// check-out date stays on the list.
			var cikacaklar = app.Listele("rezervasyon", new Kosul { ["cikis_tarihi <="] = bugun, ["durum"] = "giris_yapti" }, "cikis_tarihi ASC");
			// The flag picks the badge and action link. Arrivals show deposit status and link to
			// check-in for that id, while departures show the open balance and link to the
			// check-out tab.
			Func<Kayit, object[]> Satir(bool giris) => (Kayit r) =>
			{
				// Room names come from the reservation's line items, joined with commas, so a
				// two-room booking shows both.
				string odalar = string.Join(", ", app.Kalemler("rezervasyon", r.Id)
					.Select(k => app.GorunumAdi("oda", k.Tam("oda_id"))));
				UIElement durumRozet = giris
					? (r.Bool("kapora_alindi") ? Ui.Rozet("Kapora tamam", "yesil") : Ui.Rozet("Kapora bekleniyor", "sari"))
					: (r.Ondalik("bakiye") > 0.009m ? Ui.Rozet("Bakiye " + Tr.ParaBicim(r.Ondalik("bakiye")), "kirmizi") : Ui.Rozet("Hesap kapalı", "yesil"));
				long rid = r.Id;
				var btn = giris
					? Ui.Baglanti("Check-in", () => Gezgin.Sayfa("on-buro", new { id = rid }))
					: Ui.Baglanti("Check-out", () => Gezgin.Sayfa("on-buro", new { sekme = "cikis" }));
				return new object[] { Ui.Baglanti(r.Metin("rez_no"), () => Gezgin.Ac("rezervasyon", rid)),
					app.GorunumAdi("misafir", r.Tam("misafir_id")), odalar, (r.Tam("yetiskin") + r.Tam("cocuk")) + " kişi", durumRozet, btn };
			};
			return Ui.Dikey(8,
				AraBaslik("Bugün gelenler (" + bekleyenler.Count + ")", "giris"),
				Ui.Tablo(tabloSutunlari("Durum"), bekleyenler.Select(Satir(true)), bosMetin: "Bugün giriş yok."),
				AraBaslik("Bugün çıkacaklar (" + cikacaklar.Count + ")", "cikis"),
				Ui.Tablo(tabloSutunlari("Hesap"), cikacaklar.Select(Satir(false)), bosMetin: "Bugün çıkış yok."));
		}

		/// <summary>Sayfa Ön büro "Doluluk" sekmesi — bir sonraki 14 gece doluluk çubuk grafiği.</summary>
		public static UIElement PanoDoluluk(Uygulama app)
		{
			string bugun = Tr.Bugun();
			// Passing today as both start and end measures the single night.
			var buGece = Op.DolulukHesap(app, bugun, bugun);
			var sutunlar = new List<(string, double)>();
			// Loop index 0 is tonight, so the chart covers tonight plus 13 more nights. The slices
			// take day and month from a yyyy-MM-dd string to form a DD.MM label.
			for (int i = 0; i < 14; i++) { var d = Op.GunEkle(bugun, i); var m = Op.DolulukHesap(app, d, d); sutunlar.Add((d[8..10] + "." + d[5..7], (double)m.Doluluk)); }
			var ay = Op.DolulukHesap(app, Tr.AyBasi(), Tr.AySonu());
			var ozet = Ui.DengeliIzgara(new[] {
				Ui.Istatistik("Bu gece doluluk", "%" + Tr.SayiKisa(buGece.Doluluk, 4), "yatak", "mavi",
					buGece.Satilan + " / " + buGece.Musait + " oda"),
				Ui.Istatistik("Bu ay doluluk", "%" + Tr.SayiKisa(ay.Doluluk, 4), "takvim", "mor", "ADR " + Tr.ParaBicim(ay.Adr)),
				Ui.Istatistik("Bu ay RevPAR", Tr.ParaBicim(ay.Revpar), "artis", "yesil", "KDV ve KV hariç"),
			}, 3);
			var git = Ui.Baglanti("Doluluk takvimini aç", () => Gezgin.Sayfa("doluluk"));
			git.HorizontalAlignment = HorizontalAlignment.Left;
			return Ui.Dikey(10, ozet, Ui.Ipucu("Önümüzdeki 14 gece doluluk (%)"),
				Ui.CubukGrafik(sutunlar, "sayi", 120, "ana"), git);
		}

		/// <summary>Sayfa Ön büro için dikkat gerektiren işler: KBS, opsiyon, iCal çakışması, senkron,
		/// no-show, vergi dönemi ve beyan hatırlatmaları.</summary>
		public static UIElement PanoDikkat(Uygulama app)
		{
			var db = app.Db;
			string simdi = Tr.Simdi(), bugun = Tr.Bugun();
			var liste = new List<(UIElement rozet, string metin, Action tikla)>();

			// KBS bekleyen
			int kbsEsik = (int)Op.AyarSayi(app, "kbs_uyari_dk", 60);
			// Only queue entries whose delay is strictly above the threshold count, and the
			// threshold defaults to 60 minutes when no setting is stored.
			int kbsBekleyen = Op.KbsKuyruk(app).Count(k => Cevir.Tam(k["gecikme"]) > kbsEsik);
			if (kbsBekleyen > 0)
				liste.Add((Ui.Rozet("KBS", "kirmizi"), kbsBekleyen + " konaklayanın kimlik bildirimi " + kbsEsik + " dakikayı geçti.",
					() => Gezgin.Sayfa("on-buro", new { sekme = "kbs" })));

			// opsiyonu dolan veya dolmak üzere olan, kaporasız rezervasyonlar
			string opsiyonEsik = Saat.Simdi.AddSeconds(7200).ToString("yyyy-MM-dd HH:mm:ss", Op.Inv);
			foreach (var r in db.Satirlar("SELECT `id`, `rez_no`, `opsiyon_bitis` FROM `rezervasyon` WHERE `durum` = 'opsiyon' AND `opsiyon_bitis` IS NOT NULL AND `opsiyon_bitis` <= ? AND `kapora_alindi` = 0 ORDER BY `opsiyon_bitis`", opsiyonEsik))
			{
				long oid = r.Id;
				// An ordinal string comparison with now separates "expired" from "about to
				// expire", which holds while both values share the same date-time format.
				liste.Add((Ui.Rozet("Opsiyon", "sari"), r.Metin("rez_no") + (string.CompareOrdinal(r.Metin("opsiyon_bitis"), simdi) < 0 ? " opsiyonu doldu (" : " opsiyonu dolmak üzere (") + Tr.TarihSaatBicim(r["opsiyon_bitis"]) + "), kapora yok.",
					() => Gezgin.Ac("rezervasyon", oid)));
			}

			// iCal çakışmaları
			long cakismaSayi = db.DegerTam("SELECT COUNT(*) FROM `takvim_blok` WHERE `cakisma_var` = 1 AND `bitis` >= ?", bugun);
			if (cakismaSayi > 0)
				liste.Add((Ui.Rozet("iCal", "kirmizi"), cakismaSayi + " dış kanal bloğu kendi rezervasyonlarınızla çakışıyor (çifte rezervasyon riski).",
					() => Gezgin.Sayfa("kanal-senkron")));

			// 3+ saattir senkron yapmayanlar
			string senkronEsik = Saat.Simdi.AddSeconds(-10800).ToString("yyyy-MM-dd HH:mm:ss", Op.Inv);
			// An active connection qualifies if its last sync errored, it never succeeded, or its
			// last success is older than three hours.
			var eskiBaglantilar = db.Satirlar("SELECT `id`, `son_basarili`, `hata_mesaji` FROM `ical_baglanti` WHERE `aktif` = 1 AND (`son_durum` = 'hata' OR `son_basarili` IS NULL OR `son_basarili` < ?)", senkronEsik);
			if (eskiBaglantilar.Count > 0)
				liste.Add((Ui.Rozet("Senkron", "turuncu"), eskiBaglantilar.Count + " iCal bağlantısı 3 saattir başarılı senkron yapmadı.",
					() => Gezgin.Sayfa("kanal-senkron")));

			// no-show
			long noShowSayi = db.DegerTam("SELECT COUNT(*) FROM `rezervasyon` WHERE `durum` IN ('opsiyon','onayli') AND `giris_tarihi` < ?", bugun);
			if (noShowSayi > 0)
				liste.Add((Ui.Rozet("No-show", "gri"), noShowSayi + " rezervasyonun giriş günü geçti, misafir gelmedi.",
					() => Gezgin.Sayfa("gun-sonu")));

			// konaklama vergisi oran dönemi sonu
			var donemSonu = Op.KvDonemSonu(bugun);
			// No reminder when there is no period end. Otherwise it appears from 15 days before
			// the end onward.
			if (donemSonu != null && Op.GunFark(bugun, donemSonu) <= 15)
				liste.Add((Ui.Rozet("Vergi", "mor"), "Konaklama vergisi oran dönemi " + Tr.TarihBicim(donemSonu) + " tarihinde bitiyor; yeni oranı kontrol edin.",
					() => Gezgin.Rapor("konaklama-vergisi")));

			// aylık vergi beyan anımsatıcı (ayın 20-26'si)
			int gun = Saat.Simdi.Day;
			// Days 20 to 26 inclusive, and only for the accounting role.
			if (gun >= 20 && gun <= 26 && app.Kimlik.RolIzinli(new[] { "muhasebe" }))
			{
				// Moving back Day−1 days lands on the 1st, and one month earlier gives the
				// previous month as yyyy-MM. On day 23 that is AddDays(−22), then AddMonths(−1).
				string gecenAy = Saat.Bugun.AddDays(1 - Saat.Bugun.Day).AddMonths(-1).ToString("yyyy-MM", Op.Inv);
				liste.Add((Ui.Rozet("Beyan", "mor"), "Geçen ayın konaklama vergisi beyanı ayın 26'sına kadar verilmelidir.",
					() => Gezgin.Rapor("konaklama-vergisi", new { ay = gecenAy })));
			}

			if (liste.Count == 0) return Ui.Bos("Bekleyen kritik iş yok.", "onay");
			var panel = Ui.Dikey(2);
			// Rows appear in the order they were collected: KBS, options, iCal, sync, no-show, tax
			// period, filing.
			foreach (var (rozet, metin, tikla) in liste) panel.Children.Add(RozetliSatir(rozet, metin, tikla));

			return panel;
		}
	}
}
