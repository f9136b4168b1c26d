// Stand-in for the maker's CY framework (CY.Veri.Hata, DogrulamaHatasi, KaydetSecenek): user errors and save options.
namespace CY.Veri;

/// <summary>Kullanıcıya gösterilecek iş kuralı hatası.</summary>
public class Hata : Exception
{
    public Hata(string mesaj) : base(mesaj) { }
}

/// <summary>Çerçevenin alan doğrulaması: alan → mesaj.</summary>
public class DogrulamaHatasi : Hata
{
    public IReadOnlyDictionary<string, string> Hatalar { get; }

    public DogrulamaHatasi(IReadOnlyDictionary<string, string> hatalar) : base(string.Join(" ", hatalar.Values)) => Hatalar = hatalar;
}

/// <summary><c>Uygulama.Dogrula</c>'nın düşürdüğü yerleşik test hatası; <c>catch (Hata)</c> onu yutmaz.</summary>
public sealed class DogrulamaBasarisiz : Exception
{
    public DogrulamaBasarisiz(string mesaj) : base(mesaj) { }
}

/// <summary>Kaydetme seçenekleri: <c>Sessiz</c> kayıt sırasındaki bildirimleri kullanıcıya göstermez,
/// <c>Denetim = false</c> işlem günlüğüne yazmaz. Kancalar her durumda çalışır.</summary>
public sealed class KaydetSecenek
{
    public bool Sessiz { get; set; }
    public bool Denetim { get; set; } = true;

    public static KaydetSecenek SessizSecenek => new() { Sessiz = true };
}
