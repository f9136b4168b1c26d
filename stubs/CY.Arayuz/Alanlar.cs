// Stand-in for the maker's CY framework (CY.Arayuz.Alan and the input fields Ui.Metin/Secim/Tarih/Sayi/Anahtar return): label above, input below.
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace CY.Arayuz;

/// <summary>Form alanlarının tabanı: üstte soluk etiket, altta giriş denetimi. Ayrıca yazılan tarihi çözer.</summary>
public abstract class Alan : StackPanel
{
    protected static readonly CultureInfo Inv = CultureInfo.InvariantCulture, TrKultur = CultureInfo.GetCultureInfo("tr-TR");
    static readonly string[] TarihBicimleri = { "dd.MM.yyyy", "d.M.yyyy", "yyyy-MM-dd", "d/M/yyyy", "yyyy-M-d", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm" };

    protected Alan(string? etiket, bool zorunlu = false)
    {
        if (string.IsNullOrEmpty(etiket)) return;
        Etiket = Ui.Yazi(etiket + (zorunlu ? " *" : ""), true, 12);
        Etiket.Margin = new Thickness(0, 0, 0, 4);
        Etiket.TextTrimming = TextTrimming.CharacterEllipsis;
        Children.Add(Etiket);
    }

    public TextBlock? Etiket { get; }

    /// <summary>"24.06.2026", "4.6.2026" ya da "2026-06-24" → "2026-06-24"; çözülemezse null.</summary>
    public static string? TarihCoz(string? girdi) =>
        DateTime.TryParseExact((girdi ?? "").Trim(), TarihBicimleri, Inv, DateTimeStyles.None, out var t) ? t.ToString("yyyy-MM-dd", Inv) : null;

    /// <summary>Denetimi temanın renkleriyle boyar ve boşken soluk bir ipucu gösteren katmanla ekler.</summary>
    protected void KutuEkle(Control kutu, string? ipucu, Func<string> metin, bool cokSatir = false)
    {
        kutu.MinHeight = 30;
        kutu.FontSize = 13;
        if (kutu is TextBox or DatePicker)
        {
            kutu.Padding = new Thickness(6, 4, 6, 4);
            kutu.SetResourceReference(Control.BackgroundProperty, "CardBrush");
            kutu.SetResourceReference(Control.ForegroundProperty, "TextBrush");
            kutu.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
        }
        if (string.IsNullOrEmpty(ipucu)) { Children.Add(kutu); return; }
        var katman = Ui.Yazi(ipucu, true);
        katman.IsHitTestVisible = false;
        katman.Margin = new Thickness(9, cokSatir ? 6 : 0, 24, 0);
        katman.VerticalAlignment = cokSatir ? VerticalAlignment.Top : VerticalAlignment.Center;
        katman.TextTrimming = TextTrimming.CharacterEllipsis;
        void Guncelle() => katman.Visibility = metin().Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        kutu.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((_, _) => Guncelle()));
        Guncelle();
        Children.Add(new Grid { Children = { kutu, katman } });
    }

    protected void AciklamaEkle(string? metin, bool hata = false)
    {
        if (string.IsNullOrEmpty(metin)) return;
        var t = Ui.Yazi(metin, !hata, 11.5, false, true);
        if (hata) t.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
        t.Margin = new Thickness(0, 3, 0, 0);
        Children.Add(t);
    }
}

/// <summary>Tek ya da çok satırlı metin alanı.</summary>
public sealed class MetinAlani : Alan
{
    public MetinAlani(string? etiket, string? deger, string? ipucu, bool cokSatir = false, bool zorunlu = false) : base(etiket, zorunlu)
    {
        Kutu = new TextBox { Text = deger ?? "", VerticalContentAlignment = cokSatir ? VerticalAlignment.Top : VerticalAlignment.Center };
        if (cokSatir)
        {
            Kutu.AcceptsReturn = true;
            Kutu.TextWrapping = TextWrapping.Wrap;
            Kutu.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
        KutuEkle(Kutu, ipucu, () => Kutu.Text, cokSatir);
        if (cokSatir) Kutu.MinHeight = 72;
    }

    public TextBox Kutu { get; }
    public string Deger { get => Kutu.Text; set => Kutu.Text = value ?? ""; }
    internal void Aciklama(string? metin, bool hata = false) => AciklamaEkle(metin, hata);
}

/// <summary>Açılır seçim. bosSecenek verilirse en başta "seçilmedi" seçeneği olur (SeciliDeger null).
/// Aramalı kipte kutuya yazılan metin seçenekleri süzer.</summary>
public sealed class SecimAlani : Alan
{
    readonly List<SecimOgesi> liste = new();
    readonly SecimOgesi? bos;

    public SecimAlani(string? etiket, IEnumerable<SecimOgesi> secenekler, string? secili, string? bosSecenek, bool aramali = false) : base(etiket)
    {
        if (bosSecenek is not null && !aramali) liste.Add(bos = new SecimOgesi("", bosSecenek));
        liste.AddRange(secenekler);
        var gorunum = new ListCollectionView(liste);
        Kutu = new ComboBox { IsSynchronizedWithCurrentItem = false, ItemsSource = gorunum, DisplayMemberPath = nameof(SecimOgesi.Etiket), VerticalContentAlignment = VerticalAlignment.Center };
        Kutu.SelectedItem = liste.FirstOrDefault(o => !ReferenceEquals(o, bos) && o.Deger == secili) ?? bos;
        if (aramali) AramaKur(gorunum);
        KutuEkle(Kutu, aramali ? bosSecenek : null, () => Kutu.Text);
        Kutu.SelectionChanged += (_, _) => Degisti?.Invoke(this, EventArgs.Empty);
    }

    public ComboBox Kutu { get; }
    public event EventHandler? Degisti;

    /// <summary>Seçili seçeneğin değeri; seçim yoksa ya da "seçilmedi" seçiliyse null.</summary>
    public string? SeciliDeger
    {
        get
        {
            var o = Kutu.SelectedItem as SecimOgesi;
            if (o is null && Kutu.IsEditable) o = liste.FirstOrDefault(s => string.Equals(s.Etiket, Kutu.Text?.Trim(), StringComparison.CurrentCultureIgnoreCase));
            return o is null || ReferenceEquals(o, bos) ? null : o.Deger;
        }
        set => Kutu.SelectedItem = liste.FirstOrDefault(o => !ReferenceEquals(o, bos) && o.Deger == value) ?? bos;
    }

    void AramaKur(ListCollectionView gorunum)
    {
        Kutu.IsEditable = true;
        Kutu.IsTextSearchEnabled = false;
        Kutu.StaysOpenOnEdit = true;
        bool mesgul = false;
        Kutu.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((_, _) =>
        {
            string ara = Kutu.Text ?? "";
            if (mesgul || Kutu.SelectedItem is SecimOgesi s && s.Etiket == ara) return;
            mesgul = true;
            try
            {
                var yazi = Kutu.Template?.FindName("PART_EditableTextBox", Kutu) as TextBox;
                int imlec = yazi?.CaretIndex ?? ara.Length;
                if (Kutu.SelectedItem is not null) Kutu.SelectedItem = null;
                gorunum.Filter = o => ara.Length == 0 || ((SecimOgesi)o).Etiket.Contains(ara, StringComparison.CurrentCultureIgnoreCase);
                if (Kutu.Text != ara) Kutu.Text = ara;
                if (yazi is not null) yazi.CaretIndex = Math.Min(imlec, ara.Length);
                if (Kutu.IsKeyboardFocusWithin) Kutu.IsDropDownOpen = !gorunum.IsEmpty;
            }
            finally { mesgul = false; }
        }));
        Kutu.DropDownClosed += (_, _) => { if (Kutu.SelectedItem is not null) gorunum.Filter = null; };
    }
}

/// <summary>Tarih alanı (DatePicker, Türkçe gösterim). Elle yazılan "24.06.2026" ya da "2026-06-24" de kabul edilir.</summary>
public sealed class TarihAlani : Alan
{
    public TarihAlani(string? etiket, DateTime? deger) : base(etiket)
    {
        Kutu = new DatePicker { SelectedDate = deger?.Date, Language = XmlLanguage.GetLanguage("tr-TR"), SelectedDateFormat = DatePickerFormat.Short };
        Kutu.DateValidationError += (_, e) =>
        {
            if (TarihCoz(e.Text) is not { } iso) return;
            e.ThrowException = false;
            Dispatcher.InvokeAsync(() => Kutu.SelectedDate = DateTime.ParseExact(iso, "yyyy-MM-dd", Inv));
        };
        KutuEkle(Kutu, null, () => Kutu.Text);
    }

    public DatePicker Kutu { get; }

    public DateTime? Deger
    {
        get => Kutu.SelectedDate?.Date ?? (TarihCoz(Kutu.Text) is { } iso ? DateTime.ParseExact(iso, "yyyy-MM-dd", Inv) : null);
        set => Kutu.SelectedDate = value?.Date;
    }
}

/// <summary>Ondalık sayı alanı: "1.234,5" (Türkçe: nokta binlik, virgül ondalık) okur, en küçük değeri ve basamağı uygular.</summary>
public sealed class SayiAlani : Alan
{
    readonly int basamak;
    readonly decimal? min;
    decimal son;

    public SayiAlani(string etiket, decimal deger, int basamak, decimal? min) : base(etiket)
    {
        this.basamak = Math.Max(0, basamak);
        this.min = min;
        Kutu = new TextBox { TextAlignment = TextAlignment.Right, VerticalContentAlignment = VerticalAlignment.Center };
        KutuEkle(Kutu, null, () => Kutu.Text);
        Deger = deger;
        Kutu.LostFocus += (_, _) => { if (BosVeyaDeger is not null) Deger = Deger; };
    }

    public TextBox Kutu { get; }

    /// <summary>Boş bırakılabilir alan: boş kutu odak kaybında "0" olmaz, <see cref="BosVeyaDeger"/> null döner.</summary>
    public bool BosOlabilir { get; set; }

    public decimal? BosVeyaDeger => BosOlabilir && Kutu.Text.Trim().Length == 0 ? null : Deger;

    public decimal Deger
    {
        get
        {
            var d = Coz(Kutu.Text) ?? son;
            if (min is { } m && d < m) d = m;
            return Math.Round(d, basamak, MidpointRounding.AwayFromZero);
        }
        set
        {
            son = Math.Round(min is { } m && value < m ? m : value, basamak, MidpointRounding.AwayFromZero);
            Kutu.Text = son.ToString(basamak == 0 ? "0" : "0." + new string('#', basamak), TrKultur);
        }
    }

    /// <summary>Tutarların gösterildiği Türkçe biçimde okur: "2.500" iki bin beş yüz, "2,5" iki buçuk.</summary>
    public static decimal? Coz(string? metin)
    {
        var s = (metin ?? "").Trim().Replace(" ", "");
        if (s.Length == 0) return null;
        return decimal.TryParse(s, NumberStyles.Number, TrKultur, out var d) ? d : null;
    }
}

/// <summary>Açık/kapalı anahtarı (CheckBox; etiket kutunun yanında).</summary>
public sealed class AnahtarAlani : Alan
{
    public AnahtarAlani(string etiket, bool deger) : base(null)
    {
        Kutu = new CheckBox { Content = etiket, IsChecked = deger, MinHeight = 30, VerticalContentAlignment = VerticalAlignment.Center };
        Kutu.SetResourceReference(Control.ForegroundProperty, "TextBrush");
        VerticalAlignment = VerticalAlignment.Bottom;
        Children.Add(Kutu);
    }

    public CheckBox Kutu { get; }
    public bool Deger { get => Kutu.IsChecked == true; set => Kutu.IsChecked = value; }
}
