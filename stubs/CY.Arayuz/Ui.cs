// Stand-in for the maker's CY framework (CY.Arayuz.Ui): plain WPF builders for layout, tables, charts, text, badges, buttons and fields.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Ekran yapı taşları. Renkler hep tema kaynak anahtarlarıyla (SetResourceReference) verilir.</summary>
public static class Ui
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static T Boya<T>(T e, DependencyProperty p, string anahtar) where T : FrameworkElement { e.SetResourceReference(p, anahtar); return e; }

    static string Yaz(object? v) => v is null ? "" : Convert.ToString(v, CultureInfo.CurrentCulture) ?? "";

    // ---------------------------------------------------------------- Yerleşim

    public static Yigin Dikey(double aralik, params UIElement?[] ogeler) => Doldur(new Yigin(aralik), ogeler);

    public static Yigin Yatay(double aralik, params UIElement?[] ogeler) => Doldur(new Yigin(aralik, Orientation.Horizontal), ogeler);

    static Yigin Doldur(Yigin y, UIElement?[]? ogeler)
    {
        foreach (var o in ogeler ?? []) if (o is not null) y.Children.Add(o);
        return y;
    }

    static Border KartZemini(UIElement? ic, Thickness dolgu) =>
        Boya(Boya(new Border { Child = ic, CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1), Padding = dolgu },
            Border.BackgroundProperty, "CardBrush"), Border.BorderBrushProperty, "LineBrush");

    /// <summary>Kart: isteğe bağlı başlık ve sağ üst öğe. Tablolar, Dikey(0) yığınlar ve kendi Margin'i olan içerik
    /// kenara yapışık konur (kendi boşluklarını kendileri verir); öteki içeriğe iç boşluk eklenir.</summary>
    public static Border Kart(UIElement icerik, string? baslik = null, UIElement? sagUst = null)
    {
        bool yapisik = icerik is TabloKutusu || icerik is Yigin { Aralik: 0 } || icerik is FrameworkElement f && f.Margin != new Thickness();
        bool ustVar = baslik is not null || sagUst is not null;
        var govde = new DockPanel();
        if (ustVar)
        {
            var ust = new DockPanel { Margin = new Thickness(16, 12, 16, yapisik ? 10 : 0) };
            if (sagUst is not null) { DockPanel.SetDock(sagUst, Dock.Right); ust.Children.Add(sagUst); }
            var t = Yazi(baslik ?? "", false, 14, true, true);
            t.Margin = new Thickness(0, 0, 12, 0);
            ust.Children.Add(t);
            DockPanel.SetDock(ust, Dock.Top);
            govde.Children.Add(ust);
        }
        govde.Children.Add(yapisik ? icerik : new Border { Padding = new Thickness(16, ustVar ? 10 : 14, 16, 14), Child = icerik });
        return KartZemini(govde, new Thickness(0));
    }

    /// <summary>Başlıklı bölüm: kalın başlık, ince çizgi, içerik.</summary>
    public static UIElement Bolum(string baslik, UIElement icerik) =>
        Dikey(6, Yazi(baslik, false, 13.5, true), Boya(new Border { Height = 1 }, Border.BackgroundProperty, "LineBrush"), icerik);

    /// <summary>Eşit genişlikli sütunlara yerleşen ızgara; dar alanda sütun sayısı minGenislik'e göre azalır.</summary>
    public static UIElement Izgara(IEnumerable<UIElement> ogeler, int sutun, double aralik = 12, double minGenislik = 160) =>
        IzgaraKur(ogeler, sutun, aralik, minGenislik, false);

    /// <summary>Izgara; öğeler satırlara eşit dağıtılır (4 öğe, 3 sütun → 2 + 2) ve satırı doldurur.</summary>
    public static UIElement DengeliIzgara(IEnumerable<UIElement> ogeler, int sutun = 4, double aralik = 12, double minGenislik = 180) =>
        IzgaraKur(ogeler, sutun, aralik, minGenislik, true);

    static UIElement IzgaraKur(IEnumerable<UIElement> ogeler, int sutun, double aralik, double minGenislik, bool dengeli)
    {
        var p = new IzgaraPaneli { Sutun = Math.Max(1, sutun), Aralik = aralik, MinGenislik = minGenislik, Dengeli = dengeli };
        foreach (var o in ogeler) if (o is not null) p.Children.Add(o);
        return p;
    }

    /// <summary>12 sütunlu form: alanlar genişliklerine göre soldan sağa dizilir, sığmayan alan alt satıra geçer.</summary>
    public static UIElement Form(params (FrameworkElement Alan, AlanGenisligi Genislik)[] alanlar)
    {
        var g = new Grid { Margin = new Thickness(-6, 0, -6, -10) };
        for (int i = 0; i < 12; i++) g.ColumnDefinitions.Add(new ColumnDefinition());
        int satir = -1, sutun = 12;
        foreach (var (alan, genislik) in alanlar)
        {
            int w = Math.Clamp((int)genislik, 1, 12);
            if (sutun + w > 12) { satir++; sutun = 0; g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); }
            var hucre = new Border { Padding = new Thickness(6, 0, 6, 10), Child = alan };
            Grid.SetRow(hucre, satir); Grid.SetColumn(hucre, sutun); Grid.SetColumnSpan(hucre, w);
            g.Children.Add(hucre);
            sutun += w;
        }
        return g;
    }

    /// <summary>Etiket / değer satırları; değer metin ya da UIElement.</summary>
    public static UIElement TanimListesi(params (string Etiket, object? Deger)[] satirlar)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.ColumnDefinitions.Add(new ColumnDefinition());
        for (int i = 0; i < satirlar.Length; i++)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var e = Yazi(satirlar[i].Etiket, true, 12.5);
            e.VerticalAlignment = VerticalAlignment.Top;
            var d = satirlar[i].Deger as UIElement ?? Yazi(Yaz(satirlar[i].Deger), false, 13, false, true);
            var sol = new Border { Padding = new Thickness(0, 4, 18, 4), Child = e };
            var sag = new Border { Padding = new Thickness(0, 4, 0, 4), Child = d };
            Grid.SetRow(sol, i); Grid.SetRow(sag, i); Grid.SetColumn(sag, 1);
            g.Children.Add(sol); g.Children.Add(sag);
        }
        return g;
    }

    /// <summary>Sekme çubuğu (segment): seçili sekme öne çıkar, tıklanınca eylemi çalışır.</summary>
    public static UIElement Segment(IEnumerable<(string Etiket, bool Secili, Action Tikla)> sekmeler)
    {
        var ic = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (var (etiket, secili, tikla) in sekmeler)
        {
            var t = Yazi(etiket, !secili, 13, secili);
            if (secili) t.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            var b = new Border { Child = t, CornerRadius = new CornerRadius(6), Padding = new Thickness(14, 6, 14, 6), Cursor = Cursors.Hand, Background = Brushes.Transparent };
            if (secili) b.SetResourceReference(Border.BackgroundProperty, "CardBrush");
            b.MouseLeftButtonUp += (_, e) => { e.Handled = true; tikla(); };
            ic.Children.Add(b);
        }
        var dis = new Border { Child = ic, CornerRadius = new CornerRadius(8), Padding = new Thickness(3), BorderThickness = new Thickness(1), HorizontalAlignment = HorizontalAlignment.Left };
        return Boya(Boya(dis, Border.BackgroundProperty, "CardAltBrush"), Border.BorderBrushProperty, "LineBrush");
    }

    /// <summary>Geniş tabloyu en az minGenislik genişlikte tutar; dar alanda yatay kaydırılır.</summary>
    public static UIElement GenisTablo(UIElement tablo, double minGenislik) =>
        new TabloKutusu { Child = Kaydirici(new Border { MinWidth = minGenislik, Child = tablo }) };

    public static UIElement YatayKaydirici(UIElement icerik) => Kaydirici(icerik);

    /// <summary>Yalnız yatay kaydıran kaydırıcı; dikey tekerleği dıştaki sayfaya bırakır.</summary>
    static ScrollViewer Kaydirici(UIElement icerik)
    {
        var sv = new ScrollViewer { Content = icerik, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };
        sv.PreviewMouseWheel += (_, e) =>
        {
            // Açık açılır liste (ör. satırdaki oda seçimi) fareyi tutar; tekerlek kendi listesini kaydırır.
            if (e.Handled || Mouse.Captured is ComboBox { IsDropDownOpen: true } || VisualTreeHelper.GetParent(sv) is not UIElement ust) return;
            e.Handled = true;
            ust.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent, Source = sv });
        };
        return sv;
    }

    // ---------------------------------------------------------------- Tablo ve grafik

    static GridLength Genislik(string? g)
    {
        g = (g ?? "").Trim();
        if (g.EndsWith('*')) return new GridLength(double.TryParse(g[..^1], NumberStyles.Float, Inv, out var k) && k > 0 ? k : 1, GridUnitType.Star);
        return double.TryParse(g, NumberStyles.Float, Inv, out var px) && px > 0 ? new GridLength(px) : GridLength.Auto;
    }

    /// <summary>Tablo: başlık satırı, satırlar (hücre metin, UIElement ya da null), isteğe bağlı toplam satırı;
    /// satır yoksa bosMetin. kaydirilabilir: dar alanda yatay kaydırılır. zebra: satırlar dönüşümlü zeminli.
    /// 4. ve 7. konum kullanılmaz (hep null verilir).</summary>
    public static FrameworkElement Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<object?[]> satirlar, object?[]? toplamlar = null,
        object? p4 = null, string? bosMetin = null, bool kaydirilabilir = false, object? p7 = null, bool zebra = true)
    {
        var s = sutunlar.ToList();
        var g = new Grid();
        foreach (var c in s) g.ColumnDefinitions.Add(new ColumnDefinition { Width = Genislik(c.Genislik) });
        int satir = 0;
        void SatirEkle(IReadOnlyList<object?> hucreler, string? zemin, bool baslik, bool kalin)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (int i = 0; i < s.Count; i++)
            {
                var h = new Border
                {
                    BorderThickness = new Thickness(0, kalin ? 1 : 0, 0, 1),
                    Padding = g.ColumnDefinitions[i].Width is { IsAbsolute: true, Value: < 60 } ? new Thickness(4, 7, 4, 7) // dar sabit sütun içeriğini taşısın
                        : new Thickness(i == 0 ? 16 : 8, 7, i == s.Count - 1 ? 16 : 8, 7),
                    Child = Hucre(i < hucreler.Count ? hucreler[i] : null, s[i], baslik, kalin),
                };
                Boya(h, Border.BorderBrushProperty, "LineBrush");
                if (zemin is not null) Boya(h, Border.BackgroundProperty, zemin);
                Grid.SetRow(h, satir); Grid.SetColumn(h, i);
                g.Children.Add(h);
            }
            satir++;
        }
        SatirEkle(s.Select(c => (object?)c.Baslik).ToList(), "HeaderBrush", true, false);
        foreach (var r in satirlar) SatirEkle(r ?? [], zebra && satir % 2 == 0 ? "CardAltBrush" : null, false, false);
        if (satir == 1)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var bos = Yazi(bosMetin ?? "Kayıt yok.", true, 12.5, false, true);
            bos.Margin = new Thickness(16, 14, 16, 14);
            Grid.SetRow(bos, satir++); Grid.SetColumnSpan(bos, Math.Max(1, s.Count));
            g.Children.Add(bos);
        }
        if (toplamlar is not null) SatirEkle(toplamlar, "CardAltBrush", false, true);
        return new TabloKutusu { Child = kaydirilabilir ? Kaydirici(g) : g };
    }

    static UIElement? Hucre(object? v, TabloSutunu sutun, bool baslik, bool kalin)
    {
        var e = v switch
        {
            null => null,
            UIElement u => u,
            _ => Yazi(Yaz(v), baslik, baslik ? 12 : 13, baslik || kalin, sutun.Genislik.Contains('*')),
        };
        if (e is FrameworkElement f)
        {
            f.VerticalAlignment = VerticalAlignment.Center;
            if (sutun.Sag) f.HorizontalAlignment = HorizontalAlignment.Right;
            if (sutun.Sag && f is TextBlock t) t.TextAlignment = TextAlignment.Right;
        }
        return e;
    }

    static string Bicimle(double d, string bicim)
    {
        var m = double.IsFinite(d) ? (decimal)d : 0m;
        return bicim switch { "para" => Tr.ParaBicim(m), "yuzde" => "%" + Tr.SayiKisa(m, 1), _ => Tr.SayiKisa(m, 1) };
    }

    /// <summary>Dikey çubuk grafik: çubuklar en büyük değere göre ölçeklenir; değer üstte bicim'e göre (sayi, yuzde, para) yazılır.</summary>
    public static UIElement CubukGrafik(IEnumerable<(string Etiket, double Deger)> veri, string bicim, double yukseklik, string renk = "ana")
    {
        var l = veri.ToList();
        if (l.Count == 0) return Ipucu("Gösterilecek veri yok.");
        double enBuyuk = l.Max(v => double.IsFinite(v.Deger) ? v.Deger : 0);
        if (enBuyuk <= 0) enBuyuk = 1;
        var g = new Grid();
        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Math.Max(40, yukseklik)) });
        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var taban = Boya(new Border { BorderThickness = new Thickness(0, 0, 0, 1) }, Border.BorderBrushProperty, "LineBrush");
        Grid.SetColumnSpan(taban, l.Count);
        g.Children.Add(taban);
        for (int i = 0; i < l.Count; i++)
        {
            var (etiket, deger) = l[i];
            g.ColumnDefinitions.Add(new ColumnDefinition());
            string metin = Bicimle(deger, bicim);
            var cubuk = new Rectangle
            {
                Height = Math.Max(0, double.IsFinite(deger) ? deger : 0) / enBuyuk * (Math.Max(40, yukseklik) - 20),
                RadiusX = 3, RadiusY = 3, MaxWidth = 44, Margin = new Thickness(3, 0, 3, 0), ToolTip = etiket + ": " + metin,
            };
            cubuk.SetResourceReference(Shape.FillProperty, RenkPaleti.Anahtar(renk));
            var ust = Yazi(metin, true, 10.5);
            ust.HorizontalAlignment = HorizontalAlignment.Center;
            ust.Margin = new Thickness(0, 0, 0, 2);
            var sutun = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom, Children = { ust, cubuk } };
            var alt = Yazi(etiket, true, 11);
            alt.HorizontalAlignment = HorizontalAlignment.Center;
            alt.TextTrimming = TextTrimming.CharacterEllipsis;
            alt.Margin = new Thickness(2, 4, 2, 0);
            Grid.SetColumn(sutun, i); Grid.SetColumn(alt, i); Grid.SetRow(alt, 1);
            g.Children.Add(sutun); g.Children.Add(alt);
        }
        return g;
    }

    /// <summary>İstatistik kutucuğu: renkli simge, başlık, büyük değer, alt açıklama; tikla verilirse tıklanabilir.</summary>
    public static UIElement Istatistik(string baslik, string deger, string ikon, string renk, string? alt = null, Action? tikla = null)
    {
        var simge = Simgeler.Olustur(ikon, 18);
        simge.SetResourceReference(Simge.RenkProperty, RenkPaleti.Anahtar(renk, "Metin"));
        var kutu = new Border { Width = 38, Height = 38, CornerRadius = new CornerRadius(8), Child = simge, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 0, 12, 0) };
        Boya(kutu, Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        DockPanel.SetDock(kutu, Dock.Left);
        var metinler = Dikey(2, Yazi(baslik, true, 12, false, true), Yazi(deger, false, 20, true), alt is null ? null : Yazi(alt, true, 11.5, false, true));
        var kart = KartZemini(new DockPanel { Children = { kutu, metinler } }, new Thickness(14, 12, 14, 12));
        if (tikla is not null)
        {
            kart.Cursor = Cursors.Hand;
            kart.MouseEnter += (_, _) => kart.SetResourceReference(Border.BorderBrushProperty, "AccentBrush");
            kart.MouseLeave += (_, _) => kart.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            kart.MouseLeftButtonUp += (_, e) => { e.Handled = true; tikla(); };
        }
        return kart;
    }

    // ---------------------------------------------------------------- Metin, rozet, düğme

    public static TextBlock Yazi(string metin, bool soluk = false, double boyut = 13, bool kalin = false, bool sar = false) =>
        Boya(new TextBlock
        {
            Text = metin, FontSize = boyut, FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal,
            TextWrapping = sar ? TextWrapping.Wrap : TextWrapping.NoWrap, VerticalAlignment = VerticalAlignment.Center,
        }, TextBlock.ForegroundProperty, soluk ? "MutedBrush" : "TextBrush");

    public static TextBlock Kalin(string metin) => Yazi(metin, kalin: true);

    public static TextBlock Ipucu(string metin) => Yazi(metin, true, 12, false, true);

    /// <summary>Parçalı metin: her parça string ya da (metin, kalın) ikilisi.</summary>
    public static TextBlock ZenginYazi(params object[] parcalar)
    {
        var t = Yazi("", sar: true);
        foreach (var p in parcalar)
            t.Inlines.Add(p is (string m, bool k) ? new Run(m) { FontWeight = k ? FontWeights.SemiBold : FontWeights.Normal } : new Run(Yaz(p)));
        return t;
    }

    /// <summary>Üstte değer (kalin ise yarı kalın), altında küçük soluk açıklama.</summary>
    public static UIElement IkiSatir(string ust, string? alt, bool kalin = true) =>
        Dikey(1, Yazi(ust, false, 13, kalin), alt is null ? null : Yazi(alt, true, 11.5, false, true));

    /// <summary>Uyarı kutusu; tur: hata, uyari, bilgi, basari.</summary>
    public static FrameworkElement Uyari(string metin, string tur = "uyari")
    {
        string renk = tur switch { "hata" => "kirmizi", "bilgi" => "mavi", "basari" => "yesil", _ => "turuncu" };
        var simge = Simgeler.Olustur(tur is "bilgi" or "basari" ? "onay" : "uyari", 16);
        simge.SetResourceReference(Simge.RenkProperty, RenkPaleti.Anahtar(renk, "Metin"));
        simge.VerticalAlignment = VerticalAlignment.Top;
        simge.Margin = new Thickness(0, 1, 10, 0);
        DockPanel.SetDock(simge, Dock.Left);
        var t = Boya(Yazi(metin, false, 13, false, true), TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
        var b = new Border { Child = new DockPanel { Children = { simge, t } }, CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(3, 0, 0, 0), Padding = new Thickness(12, 9, 12, 9) };
        return Boya(Boya(b, Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin")), Border.BorderBrushProperty, RenkPaleti.Anahtar(renk));
    }

    /// <summary>Boş durum: ortada soluk simge, metin ve isteğe bağlı eylem.</summary>
    public static UIElement Bos(string metin, string ikon, UIElement? eylem = null)
    {
        var simge = Simgeler.Olustur(ikon, 34);
        simge.SetResourceReference(Simge.RenkProperty, "MutedBrush");
        var t = Yazi(metin, true, 13, false, true);
        t.TextAlignment = TextAlignment.Center;
        t.HorizontalAlignment = HorizontalAlignment.Center;
        if (eylem is FrameworkElement f) f.HorizontalAlignment = HorizontalAlignment.Center;
        return new Border { Padding = new Thickness(24), Child = Dikey(10, simge, t, eylem) };
    }

    /// <summary>Renkli rozet ("Renk.{renk}.Zemin" zemin, ".Metin" yazı); nokta: başına rengin dolu noktası.</summary>
    public static FrameworkElement Rozet(string metin, string renk, bool nokta = false)
    {
        var t = new TextBlock { Text = metin, FontSize = 11.5, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        t.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
        UIElement ic = t;
        if (nokta)
        {
            var e = new Ellipse { Width = 6, Height = 6, Margin = new Thickness(0, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center };
            e.SetResourceReference(Shape.FillProperty, RenkPaleti.Anahtar(renk));
            ic = new StackPanel { Orientation = Orientation.Horizontal, Children = { e, t } };
        }
        var b = new Border
        {
            Child = ic, CornerRadius = new CornerRadius(9), Padding = new Thickness(8, 2, 8, 2),
            HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center,
        };
        return Boya(b, Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
    }

    /// <summary>Seçim alanının değerini şemadaki etiketi ve rengiyle rozet olarak gösterir (bilinmeyen değer gri, ham).</summary>
    public static UIElement SecimRozeti(Uygulama app, string tablo, string alan, object? deger)
    {
        if (Cevir.Bos(deger)) return Yazi("—", true);
        var s = app.Sema.Secenek(tablo, alan, deger);
        return Rozet(s?.Etiket ?? Cevir.Metin(deger), s?.Renk ?? "gri");
    }

    /// <summary>Tıklanabilir bağlantı metni.</summary>
    public static FrameworkElement Baglanti(string metin, Action tikla)
    {
        var h = new Hyperlink(new Run(metin)) { TextDecorations = null, Cursor = Cursors.Hand };
        h.SetResourceReference(TextElement.ForegroundProperty, "AccentBrush");
        h.MouseEnter += (_, _) => h.TextDecorations = TextDecorations.Underline;
        h.MouseLeave += (_, _) => h.TextDecorations = null;
        h.Click += (_, e) => { e.Handled = true; tikla(); };
        return new TextBlock(h) { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, TextWrapping = TextWrapping.Wrap };
    }

    const string DugmeSablonu = """
        <ControlTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml" TargetType="Button">
          <Grid>
            <Border x:Name="z" Background="{TemplateBinding Background}" BorderBrush="{TemplateBinding BorderBrush}" BorderThickness="{TemplateBinding BorderThickness}" CornerRadius="6" Padding="{TemplateBinding Padding}" SnapsToDevicePixels="True">
              <ContentPresenter HorizontalAlignment="Center" VerticalAlignment="Center" RecognizesAccessKey="False"/>
            </Border>
            <Border x:Name="h" CornerRadius="6" Background="{DynamicResource TextBrush}" Opacity="0" IsHitTestVisible="False"/>
          </Grid>
          <ControlTemplate.Triggers>
            <Trigger Property="IsMouseOver" Value="True"><Setter TargetName="h" Property="Opacity" Value="0.07"/></Trigger>
            <Trigger Property="IsPressed" Value="True"><Setter TargetName="h" Property="Opacity" Value="0.14"/></Trigger>
            <Trigger Property="IsKeyboardFocused" Value="True"><Setter TargetName="z" Property="BorderBrush" Value="{DynamicResource AccentBrush}"/></Trigger>
            <Trigger Property="IsEnabled" Value="False"><Setter Property="Opacity" Value="0.5"/></Trigger>
          </ControlTemplate.Triggers>
        </ControlTemplate>
        """;

    static ControlTemplate? sablon;

    /// <summary>Düğme; stil: ana, ikincil, hayalet, basari, tehlike. ikon null olabilir; ipucu araç ipucu olur.</summary>
    public static Button Buton(string metin, string stil, string? ikon, Action tikla, string? ipucu = null)
    {
        var b = new Button
        {
            Template = sablon ??= (ControlTemplate)XamlReader.Parse(DugmeSablonu),
            Padding = new Thickness(12, 6, 12, 6), BorderThickness = new Thickness(1), FontSize = 13, Cursor = Cursors.Hand,
            VerticalAlignment = VerticalAlignment.Center, ToolTip = ipucu, BorderBrush = Brushes.Transparent,
        };
        (string? zemin, string yazi) = stil switch
        {
            "ana" => ("AccentBrush", ""),
            "basari" => (RenkPaleti.Anahtar("yesil"), ""),
            "tehlike" => ("DangerBrush", ""),
            "hayalet" => (null, "AccentBrush"),
            _ => ("CardBrush", "TextBrush"),
        };
        if (zemin is null) b.Background = Brushes.Transparent; else b.SetResourceReference(Control.BackgroundProperty, zemin);
        if (yazi.Length == 0) b.Foreground = Brushes.White; else b.SetResourceReference(Control.ForegroundProperty, yazi);
        if (stil is not ("ana" or "basari" or "tehlike" or "hayalet")) b.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
        var ic = new StackPanel { Orientation = Orientation.Horizontal };
        if (!string.IsNullOrEmpty(ikon))
        {
            var s = Simgeler.Olustur(ikon, 15);
            s.VerticalAlignment = VerticalAlignment.Center;
            s.Margin = new Thickness(0, 0, metin.Length > 0 ? 6 : 0, 0);
            s.SetBinding(Simge.RenkProperty, new Binding(nameof(Control.Foreground)) { Source = b });
            ic.Children.Add(s);
        }
        if (metin.Length > 0) ic.Children.Add(new TextBlock { Text = metin, VerticalAlignment = VerticalAlignment.Center });
        b.Content = ic;
        b.Click += (_, _) => tikla();
        return b;
    }

    // ---------------------------------------------------------------- Giriş alanları

    /// <summary>Metin alanı. zorunlu: etikete "*"; hata: altta kırmızı ileti; aciklama: altta soluk not; maxUzunluk: en çok karakter.</summary>
    public static MetinAlani Metin(string? etiket, string? deger = null, string? ipucu = null, bool zorunlu = false,
        string? hata = null, string? aciklama = null, int? maxUzunluk = null)
    {
        var a = new MetinAlani(etiket, deger, ipucu, false, zorunlu);
        if (maxUzunluk is > 0) a.Kutu.MaxLength = maxUzunluk.Value;
        a.Aciklama(hata, true);
        a.Aciklama(aciklama);
        return a;
    }

    public static MetinAlani UzunMetin(string? etiket, string? deger = null, string? ipucu = null) => new(etiket, deger, ipucu, true);

    public static SecimAlani Secim(string? etiket, IEnumerable<SecimOgesi> secenekler, string? secili = null, string? bosSecenek = null) =>
        new(etiket, secenekler, secili, bosSecenek);

    public static SecimAlani AramaliSecim(string? etiket, IEnumerable<SecimOgesi> secenekler, string? secili = null, string? bosSecenek = null) =>
        new(etiket, secenekler, secili, bosSecenek, true);

    public static TarihAlani Tarih(string? etiket, DateTime? deger) => new(etiket, deger);

    public static SayiAlani Sayi(string etiket, decimal deger, int basamak, decimal? min = null) => new(etiket, deger, basamak, min);

    public static AnahtarAlani Anahtar(string etiket, bool deger = false) => new(etiket, deger);
}

/// <summary>Tablonun dış kabı; Kart onu kenara yapışık yerleştirir.</summary>
internal sealed class TabloKutusu : Border { }

/// <summary>Eşit genişlikli hücrelere dizen ızgara paneli; satır yüksekliği satırdaki en uzun öğedir.</summary>
internal sealed class IzgaraPaneli : Panel
{
    public int Sutun = 1;
    public double Aralik, MinGenislik;
    public bool Dengeli;
    readonly List<double> satirlar = new();

    int SutunSayisi(double genislik)
    {
        int s = Sutun, adet = InternalChildren.Count;
        if (!double.IsInfinity(genislik) && MinGenislik > 0)
            s = Math.Clamp((int)((genislik + Aralik) / (MinGenislik + Aralik)), 1, Sutun);
        if (Dengeli && adet > 0) { int satir = (adet + s - 1) / s; s = (adet + satir - 1) / satir; }
        return s;
    }

    double HucreGenisligi(double genislik, int s) => Math.Max(0, (genislik - Aralik * (s - 1)) / s);

    protected override Size MeasureOverride(Size sinir)
    {
        int s = SutunSayisi(sinir.Width);
        bool sonsuz = double.IsInfinity(sinir.Width);
        double hucre = sonsuz ? double.PositiveInfinity : HucreGenisligi(sinir.Width, s), enGenis = MinGenislik;
        satirlar.Clear();
        for (int i = 0; i < InternalChildren.Count; i++)
        {
            var c = InternalChildren[i];
            c.Measure(new Size(hucre, double.PositiveInfinity));
            if (i % s == 0) satirlar.Add(0);
            satirlar[^1] = Math.Max(satirlar[^1], c.DesiredSize.Height);
            enGenis = Math.Max(enGenis, c.DesiredSize.Width);
        }
        double yukseklik = satirlar.Sum() + Aralik * Math.Max(0, satirlar.Count - 1);
        return new Size(sonsuz ? enGenis * s + Aralik * (s - 1) : sinir.Width, yukseklik);
    }

    protected override Size ArrangeOverride(Size boyut)
    {
        int s = SutunSayisi(boyut.Width);
        double hucre = HucreGenisligi(boyut.Width, s), y = 0;
        for (int i = 0; i < InternalChildren.Count; i++)
        {
            int r = i / s;
            if (i > 0 && i % s == 0) y += satirlar[r - 1] + Aralik;
            double h = r < satirlar.Count ? satirlar[r] : InternalChildren[i].DesiredSize.Height;
            InternalChildren[i].Arrange(new Rect((i % s) * (hucre + Aralik), y, hucre, h));
        }
        return boyut;
    }
}
