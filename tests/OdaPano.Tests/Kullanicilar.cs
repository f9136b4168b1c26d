/*
 * Tests app.KullaniciOlustur and app.Kimlik. Three users with different roles are created, a
 * duplicate e-mail is rejected, Op.Rol, Op.Yetkili and permissions are checked after each login,
 * and deactivating a user blocks login until the user is active again.
 */
using CY.Veri;
using OdaPano;
using Xunit;

namespace OdaPano.Tests;

/// <summary>Yeni kurulumda yöneticinin eklediği kullanıcılar (kabuğun Kullanıcılar bölümünün yolu): rolleriyle girer, pasifken giremez.</summary>
public class Kullanicilar
{
    [Fact]
    public void EklenenKullaniciRoluyleGirerPasifGiremez()
    {
        using var app = Ortak.YeniUygulama();
        app.KullaniciOlustur("Yönetici", "yonetici@test.local", "Demo1234", "yonetici");
        long resepsiyon = app.KullaniciOlustur("Resepsiyon", "res@test.local", "Demo1234", "resepsiyon");
        app.KullaniciOlustur("Kat", "kat@test.local", "Demo1234", "kat_gorevlisi");
        // The e-mail decides uniqueness: the same address with a different name and role is
        // refused with "zaten var".
        Assert.Contains("zaten var", Assert.Throws<Hata>(() => app.KullaniciOlustur("Başka", "res@test.local", "Demo1234", "muhasebe")).Message);

        Assert.True(app.Kimlik.Giris("kat@test.local", "Demo1234"));
        // kat_gorevlisi is not yetkili and has no read permission on rezervasyon.
        Assert.Equal(("kat_gorevlisi", false, false), (Op.Rol(app), Op.Yetkili(app), app.Kimlik.Izin("rezervasyon", "oku")));
        Assert.True(app.Kimlik.Giris("res@test.local", "Demo1234"));
        Assert.Equal(("resepsiyon", false), (Op.Rol(app), Op.Yetkili(app)));

        // While inactive, Giris returns false even with the right password. Reactivating restores
        // login.
        app.KullaniciAktif(resepsiyon, false);
        Assert.False(app.Kimlik.Giris("res@test.local", "Demo1234"));
        app.KullaniciAktif(resepsiyon, true);
        Assert.True(app.Kimlik.Giris("res@test.local", "Demo1234"));
    }
}
