#if !PAKETLEME_ASAMASI
using CY.Arayuz;
using CY.Veri;

namespace OdaPano;

public static class Giris
{
    [System.STAThread]
    public static int Main(string[] args) =>
        Baslat.Calistir(
            new OdaPanoSektoru(),
            args);
}
#endif
