// Stand-in for the maker's CY framework (the application shell): the record form — fields from the schema, line rows, actions, documents.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Kayıt formu (modal pencere): şemadaki her alana bir girdi, salt okunur ve sanal alanlar gösterge olarak, başlık
/// tablolarında satır ızgarası, kayıt işlemleri, belgeler, detay eki; kaydetme ve silme çekirdekten, hatalar formda.</summary>
internal sealed class KayitFormu : Window
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly List<KayitFormu> acik = new();

    readonly Uygulama app;
    readonly string tablo;
    readonly long id;
    readonly bool yaz;
    readonly List<(AlanTanimi A, Func<object?> Oku, FrameworkElement E)> girdiler = new();
    readonly List<(MetinAlani M, Func<Kayit, string> Deger)> gostergeler = new();
    readonly Kayit sabit = new();
    readonly Border hataKutusu = new(), detay = new();
    readonly WrapPanel arac = new();
    readonly KalemIzgarasi? kalemler;
    long? sonuc;

    /// <summary>Formu açar (id 0: yeni kayıt, varsayilan ön değerlerle); kaydedilen kaydın id'si ya da null.</summary>
    internal static long? Ac(Uygulama app, string tablo, long id, Dictionary<string, string?>? varsayilan)
    {
        KayitFormu f;
        try { f = new KayitFormu(app, tablo, id, varsayilan); }
        catch (Hata h) { Gezgin.Bildir("hata", h.Message); return null; }
        f.Owner = Gezgin.EtkinPencere();
        if (f.Owner is null) f.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        acik.Add(f);
        try { f.ShowDialog(); }
        finally { acik.Remove(f); }
        return f.sonuc;
    }

    /// <summary>Açık kayıt formlarını (en son açılandan başlayarak) kapatır: ana penceredeki gezinti görünsün.</summary>
    internal static void HepsiniKapat()
    {
        for (int i = acik.Count - 1; i >= 0; i--) acik[i].Close();
    }

    /// <summary>Yeni kaydın boş alanlarına şemadaki sabit kolon varsayılanları (ör. satışa açık 1); ifadeler veritabanına kalır.</summary>
    internal static void KolonVarsayilanlari(Uygulama app, string tablo, Kayit k)
    {
        foreach (var s in app.Db.Satirlar("SELECT `name`, `dflt_value` FROM pragma_table_info(?) WHERE `dflt_value` IS NOT NULL", tablo))
            if (k.Bos(s.Metin("name")) && !s.Metin("dflt_value").StartsWith('(')) k[s.Metin("name")] = s.Metin("dflt_value").Trim('\'');
    }

    /// <summary>Açık formların göstergelerini, işlemlerini ve detay ekini saklı kayıttan tazeler (KayitIslemleri.Duyur).</summary>
    internal static void Yenile()
    {
        foreach (var f in acik.ToList()) f.Tazele();
    }

    KayitFormu(Uygulama app, string tablo, long id, Dictionary<string, string?>? varsayilan)
    {
        (this.app, this.tablo, this.id) = (app, tablo, id);
        var t = app.Sema.Tablo(tablo) ?? throw new Hata("Tablo tanımlı değil: " + tablo);
        yaz = app.Kimlik.Izin(tablo, "yaz");
        Kayit k = id > 0 ? app.Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı (" + t.Etiket + " #" + id + ").") : new Kayit();
        var alanlar = app.Sema.Alanlar(tablo);
        if (id <= 0)
        {
            foreach (var (ad, v) in varsayilan ?? new())
                if (v is not null && alanlar.Any(a => a.Alan == ad)) k[ad] = sabit[ad] = v;
            foreach (var (ad, f) in app.Davranis.Varsayilanlar.GetValueOrDefault(tablo) ?? new())
                if (k.Bos(ad)) k[ad] = f(app);
            KolonVarsayilanlari(app, tablo, k);
        }
        Title = id > 0 ? t.Etiket + " — " + app.GorunumAdi(tablo, id) : "Yeni kayıt — " + t.Etiket;
        Width = 940; Height = 780; MinWidth = 640; MinHeight = 420;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "ZeminBrush");

        var form = new List<(FrameworkElement, AlanGenisligi)>();
        foreach (var a in alanlar)
        {
            FrameworkElement e;
            if (!yaz || a.SaltOkunur || a.Tur == "kayit_eden") e = Gosterge(a.Etiket, a.Tur == "uzun_metin", kk => KayitListesi.Bicimle(app, a, kk[a.Alan]), k);
            else
            {
                var (el, oku) = Girdi(app, a, k[a.Alan], a.Etiket + (a.Zorunlu ? " *" : ""));
                girdiler.Add((a, oku, el));
                e = el;
            }
            form.Add((e, a.Tur is "uzun_metin" or "coklu_secim" ? AlanGenisligi.Tam : AlanGenisligi.UcteBir));
        }
        if (id > 0)
            foreach (var (ad, f) in app.Davranis.Sanallar.GetValueOrDefault(tablo) ?? new())
                form.Add((Gosterge(KayitListesi.Etiket(ad), false, kk => Cevir.Metin(f(kk, app)), k), AlanGenisligi.UcteBir));

        var govde = Ui.Dikey(18, Ui.Kart(Ui.Form(form.ToArray())));
        if (t.KalemTablosu is { } kt)
        {
            kalemler = new KalemIzgarasi(app, kt, t.KalemBag, yaz, id > 0 ? app.Kalemler(tablo, id) : new List<Kayit>());
            govde.Children.Add(Ui.Kart(kalemler.Gorunum, app.Sema.Tablo(kt)?.Etiket ?? "Satırlar"));
        }
        govde.Children.Add(detay);

        var ust = Ui.Dikey(8, Ui.Yazi(Title, false, 18, true), yaz ? null : Ui.Ipucu("Bu kaydı yalnız görüntüleyebilirsiniz."), arac, hataKutusu);
        ust.Margin = new Thickness(24, 18, 24, 8);
        DockPanel.SetDock(ust, Dock.Top);
        var kapat = Ui.Buton("Kapat", "ikincil", null, Close);
        kapat.IsCancel = true;
        var sag = Ui.Yatay(8, kapat, yaz ? Ui.Buton(id > 0 ? "Kaydet" : "Ekle", "ana", "kaydet", Kaydet) : null);
        DockPanel.SetDock(sag, Dock.Right);
        var alt = new DockPanel { Margin = new Thickness(24, 10, 24, 16), LastChildFill = false, Children = { sag } };
        if (yaz && id > 0) alt.Children.Add(Ui.Buton("Sil", "tehlike", "kapat", Sil));
        DockPanel.SetDock(alt, Dock.Bottom);
        var sv = new ScrollViewer { Content = new Border { Padding = new Thickness(24, 8, 24, 16), Child = govde }, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        Content = new DockPanel { Children = { ust, alt, sv } };
        Tazele();
    }

    /// <summary>Salt okunur gösterge; değeri Tazele'de saklı kayıttan yeniden hesaplanır.</summary>
    MetinAlani Gosterge(string etiket, bool uzun, Func<Kayit, string> deger, Kayit k)
    {
        var m = uzun ? Ui.UzunMetin(etiket, deger(k)) : Ui.Metin(etiket, deger(k));
        m.Kutu.IsReadOnly = true;
        m.Kutu.SetResourceReference(BackgroundProperty, "CardAltBrush");
        gostergeler.Add((m, deger));
        return m;
    }

    /// <summary>Kayıtlı kayıtta: göstergeler, koşulu tutan kayıt işlemleri ve belgeler, detay eki.</summary>
    void Tazele()
    {
        if (id <= 0 || app.Bul(tablo, id) is not { } k) return;
        foreach (var (m, deger) in gostergeler) m.Deger = deger(k);
        arac.Children.Clear();
        foreach (var i in app.Sema.Islemler(tablo))
            if (!app.Davranis.IslemKosullari.TryGetValue((tablo, i.Ad), out var kosul) || kosul(k, app))
                arac.Children.Add(Ui.Buton(i.Etiket, "ikincil", i.Ikon, () => Gezgin.Sayfa(i.Sayfa, new { v = tablo, id })));
        foreach (var b in app.Sema.Belgeler(tablo))
            if (!app.Davranis.BelgeKosullari.TryGetValue(b.Ad, out var kosul) || kosul(k, app))
                arac.Children.Add(Ui.Buton(b.Etiket, "hayalet", "yazdir", () => Gezgin.Yazdir(tablo, id, b.Ad)));
        foreach (FrameworkElement e in arac.Children) e.Margin = new Thickness(0, 0, 8, 6);
        if (app.Davranis.DetayEkleri.TryGetValue(tablo, out var ek)) detay.Child = AnaPencere.Dene(() => ek(k, app)) as UIElement;
    }

    void HataGoster(string? mesaj) => hataKutusu.Child = mesaj is null ? null : Ui.Uyari(mesaj, "hata");

    void Kaydet()
    {
        HataGoster(null);
        try
        {
            var k = id > 0 ? new Kayit() : sabit.Kopya();
            var hatalar = new Dictionary<string, string>();
            foreach (var (a, oku, e) in girdiler)
            {
                Isaretle(e, false);
                try { k[a.Alan] = oku(); }
                catch (Hata h) { hatalar[a.Alan] = a.Etiket + ": " + h.Message; }
            }
            var satirlar = kalemler?.Oku(hatalar);
            if (hatalar.Count > 0) throw new DogrulamaHatasi(hatalar);
            sonuc = app.Kaydet(tablo, k, id > 0 ? id : null, satirlar);
            KayitIslemleri.Duyur(tablo, sonuc.Value);
            DialogResult = true;
        }
        catch (DogrulamaHatasi d)
        {
            foreach (var (a, _, e) in girdiler) if (d.Hatalar.ContainsKey(a.Alan)) Isaretle(e, true);
            HataGoster(string.Join("\n", d.Hatalar.Values));
        }
        catch (Hata h) { HataGoster(h.Message); }
        catch (Exception e) { HataGoster("Kaydedilemedi: " + e.Message); }
    }

    static void Isaretle(FrameworkElement e, bool hatali)
    {
        if (e is Alan { Etiket: { } et }) et.SetResourceReference(TextBlock.ForegroundProperty, hatali ? "DangerBrush" : "MutedBrush");
    }

    void Sil()
    {
        if (MessageBox.Show(this, "Bu kayıt kalıcı olarak silinsin mi?\n\n" + Title, "Silme onayı", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes) return;
        try
        {
            app.Sil(tablo, id);
            KayitIslemleri.Duyur(tablo, id);
            Close();
        }
        catch (Hata h) { HataGoster(h.Message); }
        catch (Exception e) { HataGoster("Silinemedi: " + e.Message); }
    }

    /// <summary>Alan türüne göre girdi ve değerini okuyan işlev (boş değer null; çözülemeyen girdi Hata fırlatır).</summary>
    internal static (FrameworkElement E, Func<object?> Oku) Girdi(Uygulama app, AlanTanimi a, object? v, string? etiket)
    {
        static string? Bos(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
        switch (a.Tur)
        {
            case "tam" or "ondalik" or "para" or "oran":
                var s = Ui.Sayi(etiket ?? "", Cevir.Ondalik(v), a.Tur == "tam" ? 0 : a.Tur == "para" ? 2 : 4);
                s.BosOlabilir = true;
                if (Cevir.Bos(v)) s.Kutu.Text = "";
                return (s, () => s.BosVeyaDeger is not { } d ? null : a.Tur == "tam" ? (object)(long)d : d);
            case "tarih":
                var t = Ui.Tarih(etiket, Cevir.Tarih(v));
                return (t, () => t.Deger?.ToString("yyyy-MM-dd", Inv));
            case "bayrak":
                var b = Ui.Anahtar(etiket ?? "", Cevir.Tam(v) != 0);
                return (b, () => b.Deger ? 1L : 0L);
            case "secim":
                var c = Ui.Secim(etiket, app.Sema.Secenekler(a.Tablo, a.Alan).Select(o => new SecimOgesi(o.Deger, o.Etiket)), Cevir.Metin(v), "—");
                return (c, () => c.SeciliDeger);
            case "ref" or "kullanici":
                var ogeler = a.Tur == "ref" && a.Referans is { } r
                    ? app.Listele(r).Select(x => new SecimOgesi(x.Id.ToString(Inv), app.GorunumAdi(r, x.Id))).ToList()
                    : app.Db.Satirlar("SELECT `id`, `ad_soyad` FROM `cy_kullanici` WHERE `aktif` = 1 ORDER BY `ad_soyad`").Select(x => new SecimOgesi(x.Id.ToString(Inv), x.Metin("ad_soyad"))).ToList();
                var rs = a.Tur == "ref" ? Ui.AramaliSecim(etiket, ogeler, Cevir.Metin(v), "Ara…") : Ui.Secim(etiket, ogeler, Cevir.Metin(v), "—");
                return (rs, () => rs.SeciliDeger is { } d ? Cevir.Tam(d) : null);
            case "coklu_secim":
                var secili = Cevir.Metin(v).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet();
                var kutular = app.Sema.Secenekler(a.Tablo, a.Alan)
                    .Select(o => (o.Deger, Kutu: new CheckBox { Content = o.Etiket, IsChecked = secili.Contains(o.Deger), Margin = new Thickness(0, 4, 18, 4) })).ToList();
                var wp = new WrapPanel();
                foreach (var x in kutular) wp.Children.Add(x.Kutu);
                return (Ui.Dikey(2, etiket is null ? null : Ui.Yazi(etiket, true, 12), wp),
                    () => Bos(string.Join(",", kutular.Where(x => x.Kutu.IsChecked == true).Select(x => x.Deger))));
            case "tarih_saat" or "saat":
                bool saat = a.Tur == "saat";
                string ilk = saat ? Cevir.Metin(v) : Tr.TarihSaatBicim(v);
                var z = Ui.Metin(etiket, ilk, saat ? "ss:dd" : "gg.aa.yyyy ss:dd");
                // Dokunulmayan değer saklandığı gibi kalır (gösterim saniyeyi yazmaz).
                return (z, () => z.Deger == ilk ? Cevir.MetinVeyaNull(v) : Bos(z.Deger) is not { } g ? null : (saat ? SaatCoz(g) : TarihSaatCoz(g))
                    ?? throw new Hata(saat ? "saati ss:dd biçiminde yazın." : "tarihi gg.aa.yyyy ss:dd biçiminde yazın."));
            case "uzun_metin":
                var u = Ui.UzunMetin(etiket, Cevir.Metin(v));
                return (u, () => Bos(u.Deger));
            default:
                var m = Ui.Metin(etiket, Cevir.Metin(v));
                return (m, () => Bos(m.Deger));
        }
    }

    static readonly string[] TarihSaatBicimleri = { "dd.MM.yyyy HH:mm", "d.M.yyyy H:mm", "dd.MM.yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "dd.MM.yyyy", "yyyy-MM-dd" };

    static string? TarihSaatCoz(string s) =>
        DateTime.TryParseExact(s, TarihSaatBicimleri, Inv, DateTimeStyles.None, out var t) ? t.ToString("yyyy-MM-dd HH:mm:ss", Inv) : null;

    static string? SaatCoz(string s) =>
        TimeSpan.TryParseExact(s, new[] { @"h\:mm", @"hh\:mm", @"hh\:mm\:ss", @"h\.mm" }, Inv, out var z) && z < TimeSpan.FromDays(1) ? z.ToString(@"hh\:mm", Inv) : null;

    /// <summary>Başlık kaydının satırları: satır tablosunun alanları (bağ alanı ve uzun metinler hariç; salt okunurlardan listede olanlar),
    /// satır ekleme ve kaldırma. Var olan satır id'sini korur.</summary>
    sealed class KalemIzgarasi
    {
        readonly Uygulama app;
        readonly string kt;
        readonly bool yaz;
        readonly List<AlanTanimi> alanlar;
        readonly Yigin satirlar = new(6);
        readonly List<(long? Id, List<(AlanTanimi A, Func<object?> Oku)> Okuyucular, UIElement Satir)> liste = new();

        internal UIElement Gorunum { get; }

        internal KalemIzgarasi(Uygulama app, string kt, string? bag, bool yaz, List<Kayit> mevcut)
        {
            (this.app, this.kt, this.yaz) = (app, kt, yaz);
            alanlar = app.Sema.Alanlar(kt).Where(a => a.Alan != bag && a.Tur != "uzun_metin" && (!a.SaltOkunur || a.Liste)).ToList();
            satirlar.Children.Add(Satir(alanlar.Select(a => (UIElement)Ui.Yazi(a.Etiket, true, 12)), null));
            foreach (var k in mevcut) Ekle(k);
            Gorunum = Ui.Dikey(10, Ui.YatayKaydirici(satirlar), yaz ? Ui.Buton("Satır ekle", "ikincil", "ekle", () => Ekle(Yeni())) : null);
            if (Gorunum is FrameworkElement f) f.Margin = new Thickness(16, 0, 16, 14);
        }

        Kayit Yeni()
        {
            var k = new Kayit();
            foreach (var (ad, f) in app.Davranis.Varsayilanlar.GetValueOrDefault(kt) ?? new()) k[ad] = f(app);
            KolonVarsayilanlari(app, kt, k);
            return k;
        }

        static double Genislik(AlanTanimi a) => a.Tur switch
        {
            "ref" => 210, "tarih" or "tarih_saat" => 140, "secim" or "kullanici" => 140, "bayrak" or "tam" => 72, "ondalik" or "oran" => 84, "para" => 110, _ => 170,
        };

        Grid Satir(IEnumerable<UIElement> hucreler, UIElement? son)
        {
            var g = new Grid();
            int i = 0;
            foreach (var h in hucreler.Append(son ?? new Border()))
            {
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(i < alanlar.Count ? Genislik(alanlar[i]) : 44) });
                if (h is FrameworkElement f) f.Margin = new Thickness(0, 0, i < alanlar.Count ? 6 : 0, 0);
                Grid.SetColumn(h, i++);
                g.Children.Add(h);
            }
            return g;
        }

        void Ekle(Kayit k)
        {
            var okuyucular = new List<(AlanTanimi, Func<object?>)>();
            var hucreler = alanlar.Select(a =>
            {
                if (a.SaltOkunur || !yaz) return (UIElement)Ui.Yazi(KayitListesi.Bicimle(app, a, k[a.Alan]));
                var (e, oku) = Girdi(app, a, k[a.Alan], null);
                okuyucular.Add((a, oku));
                return e;
            }).ToList();
            Grid? satir = null;
            var kaldir = yaz ? Ui.Buton("", "hayalet", "kapat", () => { satirlar.Children.Remove(satir); liste.RemoveAll(x => x.Satir == satir); }, "Satırı kaldır") : null;
            satir = Satir(hucreler, kaldir);
            satirlar.Children.Add(satir);
            liste.Add((k.Bos("id") ? null : k.Id, okuyucular, satir));
        }

        /// <summary>Satırları okur; çözülemeyen ya da boş zorunlu değerler hatalar'a eklenir.</summary>
        internal List<Kayit> Oku(Dictionary<string, string> hatalar)
        {
            var sonuc = new List<Kayit>();
            int n = 0;
            foreach (var (sid, okuyucular, _) in liste)
            {
                n++;
                var k = new Kayit();
                if (sid is { } i) k["id"] = i;
                foreach (var (a, oku) in okuyucular)
                {
                    try
                    {
                        k[a.Alan] = oku();
                        if (a.Zorunlu && k.Bos(a.Alan)) hatalar[$"{kt}.{n}.{a.Alan}"] = $"{n}. satır: {a.Etiket} zorunludur.";
                    }
                    catch (Hata h) { hatalar[$"{kt}.{n}.{a.Alan}"] = $"{n}. satır: {a.Etiket}: {h.Message}"; }
                }
                sonuc.Add(k);
            }
            return sonuc;
        }
    }
}
