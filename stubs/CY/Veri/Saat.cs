// Stand-in for the maker's CY framework (CY.Veri.Saat): the program's clock, which tests can fix.
namespace CY.Veri;

/// <summary>Programın saati. Testler <see cref="Kaynak"/>'ı sabit bir zamana bağlar, işi bitince null yapar.</summary>
public static class Saat
{
    /// <summary>Null ise sistem saati kullanılır.</summary>
    public static Func<DateTime>? Kaynak { get; set; }
    public static DateTime Simdi => Kaynak?.Invoke() ?? DateTime.Now;
    public static DateTime Bugun => Simdi.Date;
}
