// Stand-in for the maker's CY framework (CY.Veri.Kayit, CY.Veri.Kosul): a record as a dictionary, and a WHERE condition.
using System.Collections;

namespace CY.Veri;

/// <summary>Bir satır: alan adı → değer. Olmayan alan okunursa <c>null</c> döner.</summary>
public class Kayit : Dictionary<string, object?>
{
    public Kayit() : base(StringComparer.Ordinal) { }
    public Kayit(IDictionary<string, object?> kaynak) : base(kaynak, StringComparer.Ordinal) { }

    public new object? this[string alan]
    {
        get => TryGetValue(alan, out object? v) ? v : null;
        set => base[alan] = value;
    }

    public long Id => Tam("id");
    public string Metin(string alan) => Cevir.Metin(this[alan]);
    public string? MetinVeyaNull(string alan) => Cevir.MetinVeyaNull(this[alan]);
    public long Tam(string alan) => Cevir.Tam(this[alan]);
    public decimal Ondalik(string alan) => Cevir.Ondalik(this[alan]);
    public bool Bool(string alan) => this[alan] is bool b ? b : Cevir.Tam(this[alan]) != 0 || Metin(alan) is "true" or "True";
    public bool Bos(string alan) => Cevir.Bos(this[alan]);
    public Kayit Kopya() => new(this);

    /// <summary>Diğer kaydın alanlarını bunun üstüne yazar.</summary>
    public void Birlestir(Kayit diger)
    {
        foreach (var kv in diger) base[kv.Key] = kv.Value;
    }
}

/// <summary>Listeleme koşulu: <c>["alan"] = x</c> eşitlik (dizi ise IN), <c>["alan &lt;="]</c> gibi anahtarlar işleciyle;
/// <c>Add("(ham sql)")</c> koşulu yazıldığı gibi ekler. Hepsi AND ile bağlanır.</summary>
public sealed class Kosul
{
    private static readonly string[] Islecler = { "!=", "<>", "<=", ">=", "<", ">", "=", "LIKE" };
    private readonly List<KeyValuePair<string, object?>> alanlar = new();
    private readonly List<string> hamlar = new();

    public object? this[string anahtar]
    {
        get => alanlar.FirstOrDefault(kv => kv.Key == anahtar).Value;
        set
        {
            alanlar.RemoveAll(kv => kv.Key == anahtar);
            alanlar.Add(new(anahtar, value));
        }
    }

    public void Add(string hamSql) => hamlar.Add(hamSql);

    /// <summary>WHERE gövdesi (koşul yoksa "1 = 1"); parametreler <paramref name="prm"/>'ye eklenir.</summary>
    public string Sql(List<object?> prm)
    {
        var parcalar = new List<string>();
        foreach (var (anahtar, deger) in alanlar)
        {
            string a = anahtar.Trim(), islec = "=";
            int bosluk = a.IndexOf(' ');
            if (bosluk > 0)
            {
                string aday = a[(bosluk + 1)..].Trim().ToUpperInvariant();
                if (!Islecler.Contains(aday)) throw new Hata("Geçersiz koşul işleci: " + anahtar);
                islec = aday; a = a[..bosluk];
            }
            string alan = "`" + a.Replace("`", string.Empty) + "`";
            if (deger is IEnumerable liste and not string)
            {
                var ogeler = liste.Cast<object?>().ToList();
                bool degil = islec is "!=" or "<>";
                if (ogeler.Count == 0) { parcalar.Add(degil ? "1 = 1" : "1 = 0"); continue; }
                parcalar.Add(alan + (degil ? " NOT IN (" : " IN (") + string.Join(", ", ogeler.Select(_ => "?")) + ")");
                prm.AddRange(ogeler);
            }
            else if (deger is null)
                parcalar.Add(alan + (islec is "!=" or "<>" ? " IS NOT NULL" : " IS NULL"));
            else
            {
                parcalar.Add(alan + " " + islec + " ?");
                prm.Add(deger);
            }
        }
        parcalar.AddRange(hamlar);
        return parcalar.Count == 0 ? "1 = 1" : string.Join(" AND ", parcalar);
    }
}
