// Stand-in for the maker's CY framework (the application shell): start-up — WPF application, theme, database, first-run setup, sign-in.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Programın girişi: WPF uygulamasını (App.xaml olmadan) ve temayı kurar, veritabanını açar, ilk kurulum ya da
/// oturum açma penceresini, sonra ana pencereyi gösterir. <c>--ekran &lt;klasör&gt;</c> ekran görüntülerini üretir.</summary>
public static class Baslat
{
    public static int Calistir(ArayuzSektoru sektor, string[] args)
    {
        int ekran = Array.IndexOf(args, "--ekran");
        Uygulama? app = null;
        try
        {
            var uyg = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            TemaYukle(uyg.Resources, sektor.Marka);
            if (ekran >= 0) return Ekran.Calistir(sektor, ekran + 1 < args.Length ? args[ekran + 1] : "ekran");
            string klasor = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), sektor.Marka.AsciiAd);
            Directory.CreateDirectory(klasor);
            var a = app = new Uygulama(sektor, Path.Combine(klasor, sektor.Marka.AsciiAd + ".db"));
            Gezgin.Kur(a);
            if (KullaniciSayisi(a) == 0 && a.Ayar("firma_adi", null) is null && !Kurulum(a, sektor)) return 0;
            uyg.DispatcherUnhandledException += (_, e) => { e.Handled = true; HataGoster(e.Exception); };
            uyg.Startup += (_, _) => Oturum(a, sektor);
            return uyg.Run();
        }
        catch (Exception e)
        {
            if (ekran >= 0) Console.Error.WriteLine(e);
            else MessageBox.Show("Program başlatılamadı:\n" + e.Message, sektor.Marka.Ad, MessageBoxButton.OK, MessageBoxImage.Error);
            return 1;
        }
        finally { app?.Dispose(); }
    }

    /// <summary>Tema fırçaları (kodun anahtarla andığı) ve renk paletinin tonları; vurgu rengi markanın rengidir.</summary>
    internal static void TemaYukle(ResourceDictionary r, Marka m)
    {
        foreach (var (anahtar, hex) in new Dictionary<string, string>
        {
            ["AccentBrush"] = m.Renk, ["MutedBrush"] = "#6B7280", ["DangerBrush"] = "#DC2626", ["CardBrush"] = "#FFFFFF",
            ["CardAltBrush"] = "#F8F9FB", ["TextBrush"] = "#1F2937", ["LineBrush"] = "#E5E7EB", ["HeaderBrush"] = "#F3F4F6", ["ZeminBrush"] = "#F1F3F6",
        })
        {
            var f = new SolidColorBrush(RenkPaleti.Coz(hex));
            f.Freeze();
            r[anahtar] = f;
        }
        RenkPaleti.Yukle(r, false, m.Renk);
    }

    static long KullaniciSayisi(Uygulama app) => app.Db.DegerTam("SELECT COUNT(*) FROM `cy_kullanici` WHERE `aktif` = 1");

    /// <summary>Kullanıcı varsa oturum açtırır, sonra ana pencereyi açar; oturum kapatılınca yeniden başa döner.</summary>
    static void Oturum(Uygulama app, ArayuzSektoru sektor)
    {
        try
        {
            if (app.Kimlik.Kullanici is null && KullaniciSayisi(app) > 0 && !Giris(app, sektor)) { Application.Current.Shutdown(0); return; }
            var p = new AnaPencere(app, sektor);
            p.Closed += (_, _) =>
            {
                if (p.OturumKapandi) Application.Current.Dispatcher.BeginInvoke(() => Oturum(app, sektor));
                else Application.Current.Shutdown(0);
            };
            p.Show();
        }
        catch (Exception e) { HataGoster(e); Application.Current.Shutdown(1); }
    }

    internal static void HataGoster(Exception e)
    {
        if (e is Hata && Gezgin.Pencere is not null) Gezgin.Bildir("hata", e.Message);
        else MessageBox.Show(e.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    static bool Giris(Uygulama app, ArayuzSektoru s)
    {
        var eposta = Ui.Metin("E-posta", null, "ornek@firma.com");
        var (sifreAlani, sifre) = Sifre("Şifre");
        eposta.Loaded += (_, _) => eposta.Kutu.Focus();
        var form = Ui.Dikey(12, Ui.Yazi("Oturum açın", false, 18, true), eposta, sifreAlani);
        return Diyalog(s.Marka.Ad + " — Giriş", MarkaPaneli(s), form, "Giriş yap", () =>
            app.Kimlik.Giris(eposta.Deger, sifre.Password) ? true : throw new Hata("E-posta ya da şifre hatalı."));
    }

    /// <summary>İlk kurulum: firma adı, yönetici hesabı ve isteğe bağlı örnek veri.</summary>
    static bool Kurulum(Uygulama app, ArayuzSektoru s)
    {
        var firma = Ui.Metin(s.FirmaEtiketi + " adı", null, s.FirmaOrnegi);
        var ad = Ui.Metin("Yöneticinin adı soyadı");
        var eposta = Ui.Metin("E-posta (giriş adı)");
        var (sifreAlani, sifre) = Sifre("Şifre (en az 6 karakter)");
        var (tekrarAlani, tekrar) = Sifre("Şifre (tekrar)");
        var demo = Ui.Anahtar("Örnek verilerle başla (" + s.DemoFirmaAdi + ")");
        var form = Ui.Dikey(12, Ui.Yazi("İlk kurulum", false, 18, true), Ui.Ipucu("Programı kullanacak tesisi ve yönetici hesabını tanımlayın."),
            firma, ad, eposta, sifreAlani, tekrarAlani, demo);
        return Diyalog(s.Marka.Ad + " — İlk kurulum", MarkaPaneli(s), form, "Kurulumu tamamla", () =>
        {
            if (!demo.Deger && string.IsNullOrWhiteSpace(firma.Deger)) throw new Hata(s.FirmaEtiketi + " adını yazın.");
            if (sifre.Password != tekrar.Password) throw new Hata("Şifreler aynı değil.");
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                long id = 0;
                app.Db.Islem(() =>
                {
                    id = app.KullaniciOlustur(ad.Deger, eposta.Deger, sifre.Password, "yonetici");
                    if (demo.Deger) foreach (var d in app.Davranis.Demolar) d(app);
                    app.AyarYaz("firma_adi", demo.Deger ? s.DemoFirmaAdi : firma.Deger.Trim());
                });
                app.Kimlik.OturumAc(id);
            }
            finally { Mouse.OverrideCursor = null; }
            return true;
        });
    }

    internal static (UIElement Alan, PasswordBox Kutu) Sifre(string etiket)
    {
        var k = new PasswordBox { MinHeight = 30, Padding = new Thickness(6, 4, 6, 4), VerticalContentAlignment = VerticalAlignment.Center };
        k.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
        var e = Ui.Yazi(etiket, true, 12);
        e.Margin = new Thickness(0, 0, 0, 4);
        return (Ui.Dikey(0, e, k), k);
    }

    /// <summary>Giriş ve kurulum pencerelerinin sol yanı: marka, giriş başlığı, slogan ve "ikon|metin" maddeleri.</summary>
    static UIElement MarkaPaneli(ArayuzSektoru s)
    {
        var m = s.Marka;
        var simge = Simgeler.Olustur(m.Ikon, 30);
        simge.SetResourceReference(Simge.RenkProperty, "AccentBrush");
        var p = Ui.Dikey(12, Ui.Yatay(10, simge, Ui.Yazi(m.Ad, false, 24, true)), Ui.Yazi(s.GirisBasligi, false, 15, true, true), Ui.Ipucu(m.Slogan));
        foreach (var madde in m.GirisMaddeleri)
        {
            var parca = madde.Split('|', 2);
            var ikon = Simgeler.Olustur(parca[0], 16);
            ikon.SetResourceReference(Simge.RenkProperty, "AccentBrush");
            ikon.VerticalAlignment = VerticalAlignment.Top;
            ikon.Margin = new Thickness(0, 1, 10, 0);
            DockPanel.SetDock(ikon, Dock.Left);
            p.Children.Add(new DockPanel { Children = { ikon, Ui.Yazi(parca[^1], false, 12.5, false, true) } });
        }
        return p;
    }

    /// <summary>Kodla kurulan küçük modal pencere (solda marka, sağda form). tamam Hata fırlatırsa iletisi gösterilir, pencere açık kalır.</summary>
    static bool Diyalog(string baslik, UIElement sol, UIElement form, string dugme, Func<bool> tamam)
    {
        var w = new Window { Title = baslik, Width = 860, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterScreen };
        w.SetResourceReference(Window.BackgroundProperty, "ZeminBrush");
        var hata = Ui.Yazi("", false, 12.5, false, true);
        hata.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
        var tamamB = Ui.Buton(dugme, "ana", "giris", () =>
        {
            hata.Text = "";
            try { if (tamam()) w.DialogResult = true; }
            catch (Exception e) { hata.Text = e.Message; }
        });
        tamamB.IsDefault = true;
        var vazgec = Ui.Buton("Vazgeç", "ikincil", null, () => w.DialogResult = false);
        vazgec.IsCancel = true;
        var dugmeler = Ui.Yatay(8, tamamB, vazgec);
        dugmeler.HorizontalAlignment = HorizontalAlignment.Right;
        var g = new Grid { Margin = new Thickness(28) };
        g.ColumnDefinitions.Add(new ColumnDefinition());
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
        g.ColumnDefinitions.Add(new ColumnDefinition());
        var sag = Ui.Kart(Ui.Dikey(14, form, hata, dugmeler));
        Grid.SetColumn(sag, 2);
        g.Children.Add(sol);
        g.Children.Add(sag);
        w.Content = g;
        return w.ShowDialog() == true;
    }
}
