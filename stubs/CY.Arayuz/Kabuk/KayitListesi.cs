// Stand-in for the maker's CY framework (the application shell): the generic record list built from the schema metadata.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Bir tablonun listesi: şemada listede gösterilen alanlar ve sanal alanlar, satır renkleri, liste koşulu, eşitlik süzgeci,
/// metin araması, yeni kayıt ve CSV dışa aktarımı. Çift tık (ya da Enter) kaydı açar.</summary>
internal sealed class KayitListesi
{
    /// <summary>Izgara satırı: kaydın id'si, hücre metinleri ve satır rengi (renk adı).</summary>
    internal sealed record Satir(long Id, object?[] Hucreler, string? Renk)
    {
        public Brush Zemin => Renk is null ? Brushes.Transparent
            : Application.Current?.TryFindResource(RenkPaleti.Anahtar(Renk, "Zemin")) as Brush ?? Brushes.Transparent;
    }

    readonly Uygulama app;
    readonly string tablo;
    readonly Dictionary<string, string?>? filtre;
    string arama = "";

    internal KayitListesi(Uygulama app, string tablo, Dictionary<string, string?>? filtre) => (this.app, this.tablo, this.filtre) = (app, tablo, filtre);

    internal object? Ciz()
    {
        var t = app.Sema.Tablo(tablo) ?? throw new Hata("Tablo tanımlı değil: " + tablo);
        var tumAlanlar = app.Sema.Alanlar(tablo);
        var alanlar = tumAlanlar.Where(a => a.Liste).ToList();
        var sanallar = app.Davranis.Sanallar.GetValueOrDefault(tablo) ?? new();
        var kosul = app.Davranis.ListeKosullari.TryGetValue(tablo, out var lk) ? lk(app) ?? new Kosul() : new Kosul();
        var kolonlar = app.Db.Kolonlar(tablo).Select(c => c.Ad).ToHashSet();
        var suzgec = (filtre ?? new()).Where(kv => kolonlar.Contains(kv.Key)).ToList();
        foreach (var (k, v) in suzgec) kosul[k] = v;
        var onbellek = new Dictionary<string, string>();
        var renk = app.Davranis.SatirRenkleri.GetValueOrDefault(tablo);
        var satirlar = app.Listele(tablo, kosul).Select(k => new Satir(k.Id,
            alanlar.Select(a => (object?)Bicimle(app, a, k[a.Alan], onbellek)).Concat(sanallar.Values.Select(f => (object?)Cevir.Metin(f(k, app)))).ToArray(),
            renk?.Invoke(k, app))).ToList();
        var basliklar = alanlar.Select(a => a.Etiket).Concat(sanallar.Keys.Select(Etiket)).ToList();
        var sag = alanlar.Select((a, i) => (a, i)).Where(x => x.a.Tur is "tam" or "ondalik" or "para" or "oran").Select(x => x.i).ToHashSet();
        var izgara = Izgara(basliklar, sag, s => Gezgin.Ac(tablo, s.Id));

        var kutu = Ui.Metin(null, arama, "Listede ara…");
        kutu.Width = 320;
        var sayi = Ui.Ipucu("");
        List<Satir> gorunen = satirlar;
        void Suz()
        {
            arama = kutu.Deger.Trim();
            gorunen = arama.Length == 0 ? satirlar
                : satirlar.Where(s => s.Hucreler.Any(h => Cevir.Metin(h).Contains(arama, StringComparison.CurrentCultureIgnoreCase))).ToList();
            izgara.ItemsSource = gorunen;
            sayi.Text = gorunen.Count + " kayıt" + (gorunen.Count != satirlar.Count ? " (" + satirlar.Count + " içinden)" : "");
        }
        kutu.Kutu.TextChanged += (_, _) => Suz();
        Suz();
        var ust = Ui.Yatay(14, kutu, sayi, suzgec.Count == 0 ? null : Ui.Baglanti("Süzgeci kaldır", () => Gezgin.Liste(tablo)));
        ust.Margin = new Thickness(0, 0, 0, 12);
        DockPanel.SetDock(ust, Dock.Top);

        string? alt = suzgec.Count == 0 ? null : "Süzgeç: " + string.Join(", ", suzgec.Select(kv =>
            tumAlanlar.FirstOrDefault(a => a.Alan == kv.Key) is { } a ? a.Etiket + " = " + Bicimle(app, a, kv.Value, onbellek) : kv.Key + " = " + kv.Value));
        var ic = new SayfaIcerigi(new DockPanel { Children = { ust, izgara } }, alt);
        ic.Aksiyonlar.Add(Ui.Buton("Dışa aktar", "hayalet", "indir", () =>
            DisaAktar.Tablo(app, tablo + "-" + Tr.Bugun(), t.Etiket, basliklar, gorunen.Select(s => (IReadOnlyList<object?>)s.Hucreler))));
        if (app.Kimlik.Izin(tablo, "yaz"))
            ic.Aksiyonlar.Add(Ui.Buton("Yeni", "ana", "ekle", () => Gezgin.YeniKayit(tablo, filtre)));
        return ic;
    }

    /// <summary>Sanal alanın başlığı: şemada etiketi yok, adından ("kalan_gun" → "Kalan gun").</summary>
    internal static string Etiket(string alan) => Tr.TrBasBuyuk(alan.Replace('_', ' '));

    /// <summary>Alan değerinin gösterimi: seçenek etiketi, referansın görünür adı, kullanıcı adı, Türkçe tarih ve para;
    /// KVKK maskesi uygulanır. onbellek: aynı çizimde tekrar eden referans adları.</summary>
    internal static string Bicimle(Uygulama app, AlanTanimi a, object? v, Dictionary<string, string>? onbellek = null)
    {
        if (Cevir.Bos(v)) return "";
        string Ad(string tablo, long id)
        {
            string k = tablo + "#" + id;
            if (onbellek is not null && onbellek.TryGetValue(k, out var s)) return s;
            s = tablo == "cy_kullanici" ? app.KullaniciAdi(id) : app.GorunumAdi(tablo, id);
            if (onbellek is not null) onbellek[k] = s;
            return s;
        }
        string m = a.Tur switch
        {
            "secim" => app.Goster(a.Tablo, a.Alan, v),
            "coklu_secim" => string.Join(", ", Cevir.Metin(v).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(d => app.Goster(a.Tablo, a.Alan, d))),
            "ref" when a.Referans is not null => Ad(a.Referans, Cevir.Tam(v)),
            "kullanici" or "kayit_eden" => Ad("cy_kullanici", Cevir.Tam(v)),
            "tarih" => Tr.TarihBicim(v),
            "tarih_saat" => Tr.TarihSaatBicim(v),
            "para" => Tr.ParaBicim(Cevir.Ondalik(v)),
            "oran" => "%" + Tr.SayiKisa(v, 4),
            "ondalik" => Tr.SayiKisa(v, 4),
            "bayrak" => Cevir.Tam(v) != 0 ? "✓" : "",
            _ => Cevir.Metin(v),
        };
        return app.KvkkMetin(a.Tablo, a.Alan, m);
    }

    /// <summary>Salt okunur veri ızgarası (hücreler Satir.Hucreler'den, zemin Satir.Zemin'den). sag: sağa hizalı sütunlar;
    /// ac: çift tık ya da Enter ile satırı açar.</summary>
    internal static DataGrid Izgara(IReadOnlyList<string> basliklar, ISet<int>? sag, Action<Satir>? ac)
    {
        var g = new DataGrid
        {
            AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false, CanUserDeleteRows = false, CanUserSortColumns = false,
            CanUserReorderColumns = false, HeadersVisibility = DataGridHeadersVisibility.Column, GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            SelectionMode = DataGridSelectionMode.Single, RowHeight = 32, BorderThickness = new Thickness(1), MinHeight = 160, FontSize = 13,
        };
        g.SetResourceReference(Control.BackgroundProperty, "CardBrush");
        g.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
        g.SetResourceReference(DataGrid.HorizontalGridLinesBrushProperty, "LineBrush");
        g.ColumnHeaderStyle = new Style(typeof(DataGridColumnHeader))
        {
            Setters =
            {
                new Setter(Control.BackgroundProperty, new DynamicResourceExtension("HeaderBrush")),
                new Setter(Control.BorderBrushProperty, new DynamicResourceExtension("LineBrush")),
                new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
                new Setter(Control.PaddingProperty, new Thickness(10, 7, 10, 7)),
                new Setter(Control.FontWeightProperty, FontWeights.SemiBold),
            },
        };
        g.RowStyle = new Style(typeof(DataGridRow)) { Setters = { new Setter(Control.BackgroundProperty, new Binding(nameof(Satir.Zemin))) } };
        Style Yazi(bool sagda) => new(typeof(TextBlock))
        {
            Setters =
            {
                new Setter(FrameworkElement.MarginProperty, new Thickness(10, 0, 10, 0)),
                new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis),
                new Setter(TextBlock.TextAlignmentProperty, sagda ? TextAlignment.Right : TextAlignment.Left),
            },
        };
        for (int i = 0; i < basliklar.Count; i++)
            g.Columns.Add(new DataGridTextColumn { Header = basliklar[i], Binding = new Binding($"Hucreler[{i}]"), ElementStyle = Yazi(sag?.Contains(i) == true), MaxWidth = 380 });
        if (ac is null) return g;
        g.MouseDoubleClick += (_, e) =>
        {
            if (e.OriginalSource is DependencyObject d && ItemsControl.ContainerFromElement(g, d) is DataGridRow { Item: Satir s }) ac(s);
        };
        g.PreviewKeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter || g.SelectedItem is not Satir s) return;
            e.Handled = true;
            ac(s);
        };
        return g;
    }
}
