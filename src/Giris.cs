/*
 * Program entry point: passes a new OdaPanoSektoru and the arguments to Baslat.Calistir, whose
 * result becomes the exit code.
 */
using CY.Arayuz;

namespace OdaPano;

public static class Giris
{
    [System.STAThread]
    public static int Main(string[] args) =>
        Baslat.Calistir(
            new OdaPanoSektoru(),
            args);
}
