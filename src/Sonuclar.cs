/*
 * Declares the result types for passport MRZ reads, tax splits, per-item pricing, availability
 * conflicts and iCal imports, with the iCal counters as the only mutable class.
 */
namespace OdaPano;

#region Kayıt formu yardımcıları
public sealed record MrzSonucu(string Ad, string Soyad, string BelgeNo,
    string UyrukKod, string Uyruk, string DogumTarihi, string SonGecerlilik,
    string Cinsiyet, IReadOnlyDictionary<string, bool> Kontroller)
{
    public string KimlikTuru => "pasaport";
    /// <summary>
    /// All returns true for an empty sequence, so a result with no entries in Kontroller counts as
    /// valid.
    /// </summary>
    public bool Gecerli => Kontroller.Values.All(v => v);
}
#endregion

#region Ödeme ve fiyatlama yardımcıları

/// <summary>Matrah, KV ve KDV ayrımı.</summary>
public sealed record VergiAyrimi(decimal Matrah, decimal Kv, decimal Kdv, decimal Toplam);

/// <summary>Hizmet bazlı fiyat sonucu.</summary>
public sealed record KalemFiyati(decimal Tutar, int Gece, decimal Ortalama,
    string Dokum, int MinGece, bool KisiAsim, long MaxKisi, long Kisi)
{
    /// <summary>
    /// Shared zero result with MinGece 1. Positional record properties are init-only, so one static
    /// instance can serve every caller.
    /// </summary>
    public static readonly KalemFiyati Bos = new(0, 0, 0, string.Empty, 1, false, 0, 0);
}
#endregion

#region Müsaitlik çakışması

public sealed record Cakisma(string Tur, long Id, string Etiket, long RezervasyonId = 0);
#endregion

#region iCal (RFC 5545) ayrıştırıcı

/// <summary>iCal takviminden okunan tek bir etkinlik.</summary>
public sealed record IcalOlayi(string Uid, string Baslangic, string Bitis, string Ozet);

/// <summary>
/// Counters are set one at a time rather than at construction, and each starts at 0.
/// </summary>
public sealed class IcalIstatistik
{
    public int Eklenen { get; set; }
    public int Guncellenen { get; set; }
    public int Silinen { get; set; }
    public long Cakisma { get; set; }
    public int Etkinlik { get; set; }
}
#endregion
