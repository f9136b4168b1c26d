// Stand-in for the maker's CY framework (the application shell): links through the shell and the save-file dialog.
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace CY.Arayuz;

public static class Ileti
{
    /// <summary>WhatsApp (https://wa.me/…) ve mailto: bağlantılarını sistemin varsayılan programıyla açar.</summary>
    public static void Baglanti(string url) => Ac(url);

    /// <summary>Dosyayı ya da adresi kabukla açar.</summary>
    internal static void Ac(string hedef)
    {
        try { Process.Start(new ProcessStartInfo(hedef) { UseShellExecute = true }); }
        catch (Exception e) { Gezgin.Bildir("hata", "Açılamadı: " + e.Message); }
    }

    /// <summary>Kaydetme penceresi; seçilen yol ya da vazgeçilirse null.</summary>
    public static string? DosyaKaydet(string filtre, string varsayilanAd)
    {
        var d = new SaveFileDialog { Filter = filtre, FileName = varsayilanAd, AddExtension = true, OverwritePrompt = true };
        if (Path.GetExtension(varsayilanAd) is { Length: > 1 } uzanti) d.DefaultExt = uzanti;
        var sahip = Gezgin.EtkinPencere();
        return (sahip is null ? d.ShowDialog() : d.ShowDialog(sahip)) == true ? d.FileName : null;
    }
}
