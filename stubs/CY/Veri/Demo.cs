// Stand-in for the maker's CY framework (CY.Veri.Demo): seeded random helpers for demo data.
using System.Globalization;

namespace CY.Veri;

/// <summary>Tohumlu rastgele üreteç: aynı tohum → aynı demo dünyası.</summary>
public static class Demo
{
    static Random r = new();
    static readonly string[] Adlar = { "Ayşe", "Fatma", "Zeynep", "Elif", "Merve", "Selin", "Deniz", "Ece", "Mehmet", "Ahmet", "Mustafa", "Emre", "Burak", "Can", "Oğuz", "İlker" };
    static readonly string[] Soyadlar = { "Yılmaz", "Kaya", "Demir", "Şahin", "Çelik", "Yıldız", "Aydın", "Öztürk", "Arslan", "Doğan", "Kılıç", "Aslan", "Koç", "Kurt", "Özdemir", "Erdoğan" };
    static readonly string[] Iller = { "İstanbul", "Ankara", "İzmir", "Bursa", "Antalya", "Eskişehir", "Muğla", "Aydın", "Konya", "Trabzon", "Gaziantep", "Çanakkale" };

    public static void Tohum(int tohum) => r = new Random(tohum);
    /// <summary>Yüzde <paramref name="yuzde"/> olasılıkla true.</summary>
    public static bool Olasilik(int yuzde) => r.Next(100) < yuzde;
    /// <summary>[en, enFazla] aralığında (iki uç dahil).</summary>
    public static long Sayi(long en, long enFazla) => r.NextInt64(en, enFazla + 1);
    public static T Sec<T>(params T[] secenekler) => secenekler[r.Next(secenekler.Length)];
    /// <summary>Bugünden minGun … maxGun gün uzaklıkta bir ISO tarih.</summary>
    public static string Tarih(int minGun, int maxGun) => Saat.Bugun.AddDays(Sayi(minGun, maxGun)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    public static string Ad() => Sec(Adlar);
    public static string Soyad() => Sec(Soyadlar);
    public static string Il() => Sec(Iller);
    public static string Telefon() => "05" + Sec("30", "32", "33", "35", "42", "44", "53", "55") + Hane(7);
    public static string Eposta(string ad) => Katla(ad) + Sayi(10, 999) + "@example.com";

    /// <summary>Geçerli kontrol haneli T.C. kimlik no (bkz. <see cref="Tr.TcknGecerli"/>).</summary>
    public static string Tckn()
    {
        string ilk9 = Sayi(1, 9) + Hane(8);
        return ilk9 + Tr.TcknKontrol(ilk9);
    }

    /// <summary>Geçerli kontrol haneli vergi kimlik no (10 hane; GİB algoritması).</summary>
    public static string Vkn()
    {
        int[] h = new int[10];
        int top = 0;
        for (int i = 0; i < 9; i++)
        {
            h[i] = (int)Sayi(0, 9);
            int t = (h[i] + 9 - i) % 10, v = t * (1 << (9 - i)) % 9;
            top += t != 0 && v == 0 ? 9 : v;
        }
        h[9] = (10 - top % 10) % 10;
        return string.Concat(h);
    }

    static string Hane(int n) => string.Concat(Enumerable.Range(0, n).Select(_ => Sayi(0, 9)));

    /// <summary>E-posta için ASCII küçük harf: "Ayşe Nur" → "aysenur".</summary>
    static string Katla(string s) => new(s.Replace('İ', 'i').ToLowerInvariant().Select(c => c switch
        { 'ç' => 'c', 'ğ' => 'g', 'ı' or 'i' or 'î' => 'i', 'ö' => 'o', 'ş' => 's', 'ü' or 'û' => 'u', 'â' => 'a', _ => c })
        .Where(char.IsAsciiLetterOrDigit).ToArray());
}
