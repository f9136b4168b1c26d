// Stand-in for the maker's CY framework (CY.Veri.Tr): Turkish formatting, text and date helpers (dates are ISO strings).
using System.Globalization;
using System.Text;

namespace CY.Veri;

/// <summary>Türkçe biçimler. Kültür verisine (ICU) dayanmaz: ayraçlar, ay ve gün adları burada.</summary>
public static class Tr
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly NumberFormatInfo Nf = new() { NumberDecimalSeparator = ",", NumberGroupSeparator = ".", NegativeSign = "-" };
    static readonly string[] Aylar = { "Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran", "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık" };
    static readonly string[] Gunler = { "Pazar", "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi" };

    // ---- Bugün, tarih aritmetiği ----
    public static string Bugun() => Saat.Bugun.ToString("yyyy-MM-dd", Inv);
    public static string Simdi() => Saat.Simdi.ToString("yyyy-MM-dd HH:mm:ss", Inv);
    /// <summary>Pazartesi 1 … pazar 7.</summary>
    public static int IsoGun(DateTime t) => t.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)t.DayOfWeek;

    public static DateTime SureEkle(DateTime t, int miktar, string birim) => birim switch
    {
        "second" or "saniye" => t.AddSeconds(miktar),
        "minute" or "dakika" => t.AddMinutes(miktar),
        "hour" or "saat" => t.AddHours(miktar),
        "day" or "gun" => t.AddDays(miktar),
        "week" or "hafta" => t.AddDays(7 * miktar),
        "month" or "ay" => t.AddMonths(miktar),
        "year" or "yil" => t.AddYears(miktar),
        _ => throw new ArgumentException("Bilinmeyen süre birimi: " + birim, nameof(birim)),
    };

    /// <summary>ISO tarihe (saatliyse saatli döner) süre ekler; tarih çözülemezse null.</summary>
    public static string? TarihEkle(object? tarih, int miktar, string birim)
    {
        DateTime? t = Cevir.Tarih(tarih);
        if (t is null) return null;
        bool saatli = tarih is DateTime d ? d.TimeOfDay != TimeSpan.Zero : Cevir.Metin(tarih).Trim().Length > 10;
        return SureEkle(t.Value, miktar, birim).ToString(saatli ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", Inv);
    }

    /// <summary>Ayın ilk günü (yyyy-MM-dd); tarih yoksa bu ay.</summary>
    public static string AyBasi(object? tarih = null)
    {
        var t = Cevir.Tarih(tarih) ?? Saat.Bugun;
        return new DateTime(t.Year, t.Month, 1).ToString("yyyy-MM-dd", Inv);
    }

    public static string AySonu(object? tarih = null)
    {
        var t = Cevir.Tarih(tarih) ?? Saat.Bugun;
        return new DateTime(t.Year, t.Month, DateTime.DaysInMonth(t.Year, t.Month)).ToString("yyyy-MM-dd", Inv);
    }

    // ---- Tarih biçimleri (boş değer "", çözülemeyen metin olduğu gibi) ----
    public static string TarihBicim(object? tarih) => Bicim(tarih, "dd.MM.yyyy");
    public static string TarihSaatBicim(object? tarih) => Bicim(tarih, "dd.MM.yyyy HH:mm");
    static string Bicim(object? tarih, string bicim) => Cevir.Tarih(tarih)?.ToString(bicim, Inv) ?? Cevir.Metin(tarih);

    /// <summary>"12 Mart 2030", gün adıyla "12 Mart 2030 Salı".</summary>
    public static string TarihUzun(object? tarih, bool gunAdi = false)
    {
        if (Cevir.Tarih(tarih) is not DateTime t) return Cevir.Metin(tarih);
        return t.Day + " " + Aylar[t.Month - 1] + " " + t.Year + (gunAdi ? " " + Gunler[(int)t.DayOfWeek] : "");
    }

    // ---- Sayı ve para ----
    public static string SayiBicim(decimal sayi, int basamak) => Math.Round(sayi, basamak, MidpointRounding.AwayFromZero).ToString("N" + basamak, Nf);

    /// <summary>"₺1.234,50"; eksi tutar "-₺1.234,50".</summary>
    public static string ParaBicim(decimal tutar, string? simge = null)
    {
        tutar = Math.Round(tutar, 2, MidpointRounding.AwayFromZero);
        return (tutar < 0 ? "-" : "") + (simge ?? "₺") + SayiBicim(Math.Abs(tutar), 2);
    }

    /// <summary>En fazla <paramref name="enFazlaBasamak"/> ondalık, sondaki sıfırlar atılır: 12,5 · 18.</summary>
    public static string SayiKisa(object? sayi, int enFazlaBasamak)
    {
        string s = SayiBicim(Cevir.Ondalik(sayi), enFazlaBasamak);
        return s.Contains(',') ? s.TrimEnd('0').TrimEnd(',') : s;
    }

    // ---- Metin (karakter = metin öğesi; kısa girdide hata fırlatmaz) ----
    public static int KarakterSayisi(string? s) => string.IsNullOrEmpty(s) ? 0 : new StringInfo(s).LengthInTextElements;

    public static string AltMetin(string? s, int bas, int? uzunluk = null)
    {
        if (string.IsNullOrEmpty(s)) return "";
        var si = new StringInfo(s);
        int n = si.LengthInTextElements;
        bas = Math.Clamp(bas, 0, n);
        int u = Math.Clamp(uzunluk ?? n - bas, 0, n - bas);
        return u == 0 ? "" : si.SubstringByTextElements(bas, u);
    }

    public static string Kisalt(string? s, int max) =>
        KarakterSayisi(s) <= max ? s ?? "" : AltMetin(s, 0, Math.Max(0, max - 1)).TrimEnd() + "…";

    /// <summary>Türkçe büyük harf: i → İ, ı → I.</summary>
    public static string TrBuyuk(string? s) => (s ?? "").Replace('i', 'İ').Replace('ı', 'I').ToUpperInvariant();
    public static string TrBasBuyuk(string? s) => TrBuyuk(AltMetin(s, 0, 1)) + AltMetin(s, 1);

    // ---- Kimlik, telefon ----
    /// <summary>T.C. kimlik no: 11 hane, ilki 0 değil, son iki hane <see cref="TcknKontrol"/>.</summary>
    public static bool TcknGecerli(string? tckn, bool bosGecerli = false)
    {
        if (string.IsNullOrWhiteSpace(tckn)) return bosGecerli;
        return tckn.Length == 11 && tckn.All(char.IsAsciiDigit) && tckn[0] != '0' && tckn[9..] == TcknKontrol(tckn);
    }

    /// <summary>İlk 9 haneden iki kontrol hanesi: 10. = (tek sıradakiler×7 − çift sıradakiler) mod 10, 11. = ilk 10 hanenin toplamı mod 10.</summary>
    internal static string TcknKontrol(string ilk9)
    {
        int H(int i) => ilk9[i] - '0';
        int tek = H(0) + H(2) + H(4) + H(6) + H(8), cift = H(1) + H(3) + H(5) + H(7), on = ((tek * 7 - cift) % 10 + 10) % 10;
        return string.Concat(on, (tek + cift + on) % 10);
    }

    /// <summary>Ülke koduyla yalnız rakamlar: "0532 111 22 33" → "905321112233", "+49 151 …" → "49151…".</summary>
    public static string TelefonUluslararasi(string? tel)
    {
        string s = (tel ?? "").Trim(), r = new(s.Where(char.IsAsciiDigit).ToArray());
        if (s.StartsWith('+')) return r;
        if (r.StartsWith("00")) return r[2..];
        if (r.Length == 11 && r[0] == '0') return "9" + r;
        if (r.Length == 10 && r[0] != '0') return "90" + r;
        return r;
    }

    // ---- Yazıyla ----
    static readonly string[] Birler = { "", "bir", "iki", "üç", "dört", "beş", "altı", "yedi", "sekiz", "dokuz" };
    static readonly string[] Onlar = { "", "on", "yirmi", "otuz", "kırk", "elli", "altmış", "yetmiş", "seksen", "doksan" };
    static readonly string[] Katlar = { "", "bin", "milyon", "milyar", "trilyon", "katrilyon" };

    /// <summary>Makbuzlar için: 1250,50 → "bin iki yüz elli Türk lirası elli kuruş".</summary>
    public static string Yaziyla(decimal tutar)
    {
        decimal m = Math.Round(Math.Abs(tutar), 2, MidpointRounding.AwayFromZero);
        long tl = (long)Math.Truncate(m);
        long kr = (long)((m - tl) * 100);
        var p = new List<string>();
        if (tutar < 0 && m > 0) p.Add("eksi");
        if (tl > 0 || kr == 0) p.Add(Sayi(tl) + " Türk lirası");
        if (kr > 0) p.Add(Sayi(kr) + " kuruş");
        return string.Join(" ", p);
    }

    static string Sayi(long n)
    {
        if (n == 0) return "sıfır";
        var p = new List<string>();
        for (int k = 0; n > 0; k++, n /= 1000)
        {
            int u = (int)(n % 1000);
            if (u == 0) continue;
            var g = new StringBuilder();
            if (u >= 100) g.Append(u >= 200 ? Birler[u / 100] + " yüz " : "yüz ");
            if (u / 10 % 10 > 0) g.Append(Onlar[u / 10 % 10]).Append(' ');
            if (u % 10 > 0 && !(k == 1 && u == 1)) g.Append(Birler[u % 10]).Append(' ');
            p.Insert(0, (g + Katlar[k]).Trim());
        }
        return string.Join(" ", p);
    }
}
