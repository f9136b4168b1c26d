// Stand-in for the maker's CY framework (CY.Veri.Db): one open SQLite connection with `?` parameters and nested transactions.
using System.Collections;
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

public sealed class Db : IDisposable
{
    private readonly SqliteConnection baglanti;
    private int derinlik;
    private readonly Dictionary<string, List<(string Ad, bool Uretilen)>> kolonlar = new();

    public Db(string yol)
    {
        baglanti = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = yol }.ToString());
        baglanti.Open();
    }

    public void Dispose() => baglanti.Dispose();

    /// <summary>Tırnak dışındaki her <c>?</c> işaretini <c>@p0</c>, <c>@p1</c> … adlı parametreye çevirir.</summary>
    private SqliteCommand Komut(string sql, object?[]? p)
    {
        var sb = new StringBuilder(sql.Length + 16);
        char tirnak = '\0'; int n = 0;
        foreach (char c in sql)
        {
            if (tirnak != '\0') { if (c == tirnak) tirnak = '\0'; sb.Append(c); }
            else if (c is '\'' or '"' or '`') { tirnak = c; sb.Append(c); }
            else if (c == '?') sb.Append("@p").Append(n++);
            else sb.Append(c);
        }
        var k = baglanti.CreateCommand();
        k.CommandText = sb.ToString();
        for (int i = 0; i < n; i++) k.Parameters.AddWithValue("@p" + i, Deger(p != null && i < p.Length ? p[i] : null));
        return k;
    }

    /// <summary>Yazılacak değer: decimal sayı olarak, bool 0/1, tarih ISO metin, dizi virgüllü metin.</summary>
    internal static object Deger(object? v) => v switch
    {
        null => DBNull.Value,
        decimal d => (double)d,
        bool b => b ? 1L : 0L,
        string s => s,
        DateTime or IEnumerable or Enum => Cevir.Metin(v),
        _ => v,
    };

    public List<Kayit> Satirlar(string sql, params object?[] p)
    {
        using var k = Komut(sql, p);
        using var r = k.ExecuteReader();
        var sonuc = new List<Kayit>();
        while (r.Read())
        {
            var s = new Kayit();
            for (int i = 0; i < r.FieldCount; i++) s[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
            sonuc.Add(s);
        }
        return sonuc;
    }

    public Kayit? Satir(string sql, params object?[] p) => Satirlar(sql, p).FirstOrDefault();

    private object? Deger1(string sql, object?[] p)
    {
        using var k = Komut(sql, p);
        object? v = k.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    public long DegerTam(string sql, params object?[] p) => Cevir.Tam(Deger1(sql, p));
    public string DegerMetin(string sql, params object?[] p) => Cevir.Metin(Deger1(sql, p));
    public decimal DegerOndalik(string sql, params object?[] p) => Cevir.Ondalik(Deger1(sql, p));
    public List<long> KolonTam(string sql, params object?[] p) => Satirlar(sql, p).Select(s => Cevir.Tam(s.Values.FirstOrDefault())).ToList();

    public int Sorgu(string sql, params object?[] p)
    {
        using var k = Komut(sql, p);
        return k.ExecuteNonQuery();
    }

    /// <summary>Gövdeyi bir işlem içinde çalıştırır; iç içe çağrılar kayıt noktası (SAVEPOINT) olur. Hata geri alınır ve fırlatılır.</summary>
    public void Islem(Action govde)
    {
        string ad = "cy" + (++derinlik).ToString(CultureInfo.InvariantCulture);
        try
        {
            Sorgu("SAVEPOINT " + ad);
            try { govde(); }
            catch
            {
                Sorgu("ROLLBACK TO " + ad);
                Sorgu("RELEASE " + ad);
                throw;
            }
            Sorgu("RELEASE " + ad);
        }
        finally { derinlik--; }
    }

    /// <summary>Kanca çalıştırmadan ham UPDATE.</summary>
    public void Guncelle(string tablo, Kayit alanlar, long id)
    {
        if (alanlar.Count == 0) return;
        var p = alanlar.Values.ToList(); p.Add(id);
        Sorgu("UPDATE `" + tablo + "` SET " + string.Join(", ", alanlar.Keys.Select(a => "`" + a + "` = ?")) + " WHERE `id` = ?", p.ToArray());
    }

    /// <summary>Kanca çalıştırmadan ham DELETE.</summary>
    public void SilId(string tablo, long id) => Sorgu("DELETE FROM `" + tablo + "` WHERE `id` = ?", id);

    /// <summary>Tablonun kolonları; üretilen (generated) kolonlar işaretli.</summary>
    public List<(string Ad, bool Uretilen)> Kolonlar(string tablo)
    {
        if (!kolonlar.TryGetValue(tablo, out var l))
            kolonlar[tablo] = l = Satirlar("SELECT `name`, `hidden` FROM pragma_table_xinfo(?)", tablo)
                .Select(s => (s.Metin("name"), s.Tam("hidden") is 2 or 3)).ToList();
        return l;
    }

    /// <summary>Birden çok deyimli SQL metnini olduğu gibi çalıştırır (şema dosyası).</summary>
    public void Betik(string sql)
    {
        using var k = baglanti.CreateCommand();
        k.CommandText = sql;
        k.ExecuteNonQuery();
        kolonlar.Clear();
    }
}
