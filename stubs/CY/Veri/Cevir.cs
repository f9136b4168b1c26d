// Stand-in for the maker's CY framework (CY.Veri.Cevir): conversions of stored values (long, double, string, null …), invariant culture.
using System.Collections;
using System.Globalization;

namespace CY.Veri;

/// <summary>Veritabanından ya da ayarlardan gelen değerlerin dönüşümleri; hiçbiri hata fırlatmaz.</summary>
public static class Cevir
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] TarihBicimleri =
        { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM" };

    public static string Metin(object? d) => d switch
    {
        null or DBNull => "",
        string s => s,
        bool b => b ? "1" : "0",
        decimal m => m.ToString("0.############################", Inv),
        double x => x.ToString("R", Inv),
        float x => x.ToString("R", Inv),
        DateTime t => t.ToString(t.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", Inv),
        IFormattable f => f.ToString(null, Inv),
        IEnumerable e => string.Join(",", e.Cast<object?>().Select(Metin)),
        _ => d.ToString() ?? "",
    };

    /// <summary>Boş ya da yalnız boşluksa null.</summary>
    public static string? MetinVeyaNull(object? d) { string s = Metin(d); return string.IsNullOrWhiteSpace(s) ? null : s; }

    public static bool Bos(object? d) => d is null or DBNull || d is string s && string.IsNullOrWhiteSpace(s);

    public static bool SayisalMi(object? d) => d switch
    {
        null or bool => false,
        string s => Coz(s, false) is not null,
        _ => d is sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal,
    };

    /// <summary>Tam sayı; ondalıklar kesilir, çözülemeyen değer 0.</summary>
    public static long Tam(object? d) => d switch
    {
        long l => l,
        int i => i,
        bool b => b ? 1 : 0,
        string s when long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out long l) => l,
        _ => (long)Math.Truncate(Ondalik(d)),
    };

    public static decimal Ondalik(object? d)
    {
        try
        {
            return d switch
            {
                null => 0m,
                decimal m => m,
                bool b => b ? 1m : 0m,
                double x => double.IsFinite(x) ? (decimal)x : 0m,
                float x => float.IsFinite(x) ? (decimal)x : 0m,
                string s => Coz(s) ?? 0m,
                IConvertible c when SayisalMi(d) => c.ToDecimal(Inv),
                _ => 0m,
            };
        }
        catch (OverflowException) { return 0m; }
    }

    /// <summary>"12.5", "12,5" (elle girilmiş), "true"/"false".</summary>
    static decimal? Coz(string s, bool bayrak = true)
    {
        s = s.Trim();
        if (decimal.TryParse(s, NumberStyles.Float, Inv, out decimal m)) return m;
        if (!s.Contains('.') && decimal.TryParse(s.Replace(',', '.'), NumberStyles.Float, Inv, out m)) return m;
        return !bayrak ? null : s.ToLowerInvariant() switch { "true" => 1m, "false" => 0m, _ => null };
    }

    /// <summary>yyyy-MM-dd ya da yyyy-MM-dd HH:mm:ss metni (ya da DateTime); çözülemezse null.</summary>
    public static DateTime? Tarih(object? d) => d switch
    {
        DateTime t => t,
        DateTimeOffset o => o.DateTime,
        string s when DateTime.TryParseExact(s.Trim(), TarihBicimleri, Inv, DateTimeStyles.None, out var t) => t,
        _ => null,
    };
}
