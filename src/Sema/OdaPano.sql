-- OdaPano sektör şeması (SQLite). Her veritabanı açılışında bütünüyle çalıştırılır: tekrar çalıştırmaya dayanıklıdır.
-- Tarih 'yyyy-MM-dd', zaman 'yyyy-MM-dd HH:mm:ss' metin; para/oran REAL; bayrak INTEGER 0/1.
-- Yuvarlama: round(x + sign(x)*1e-8, 2) = C# MidpointRounding.AwayFromZero (SQLite 3.43+ round ikili değeri kesin yuvarlar).

-- ===================================================== tesis
CREATE TABLE IF NOT EXISTS oda_tipi (
  id INTEGER PRIMARY KEY, ad TEXT, kisa_kod TEXT, baz_fiyat REAL, standart_kisi INTEGER, max_kisi INTEGER,
  ek_kisi_ucreti REAL, cocuk_ucreti REAL, ucretsiz_cocuk_yas INTEGER, min_gece INTEGER, pansiyon_tipi TEXT,
  aciklama_tr TEXT, aciklama_en TEXT);

CREATE TABLE IF NOT EXISTS oda (
  id INTEGER PRIMARY KEY, oda_no TEXT, ad TEXT, oda_tipi_id INTEGER REFERENCES oda_tipi(id), birim_turu TEXT,
  kat_blok TEXT, yatak_duzeni TEXT, ozellikler TEXT, temizlik_durumu TEXT, satisa_acik INTEGER DEFAULT 1, sira INTEGER,
  kapi_sifresi TEXT, wifi_bilgisi TEXT, konum_linki TEXT, izin_belge_no TEXT);

CREATE TABLE IF NOT EXISTS kanal (
  id INTEGER PRIMARY KEY, ad TEXT, tur TEXT, komisyon_orani REAL, tahsilat_modeli TEXT, renk TEXT, aktif INTEGER DEFAULT 1);

CREATE TABLE IF NOT EXISTS fiyat_donemi (
  id INTEGER PRIMARY KEY, oda_tipi_id INTEGER REFERENCES oda_tipi(id), ad TEXT, baslangic TEXT, bitis TEXT,
  gecelik_fiyat REAL, hafta_sonu_fiyat REAL, min_gece INTEGER, oncelik INTEGER, aktif INTEGER DEFAULT 1,
  kanal_id INTEGER REFERENCES kanal(id));

CREATE TABLE IF NOT EXISTS tesis_belge (
  id INTEGER PRIMARY KEY, belge_turu TEXT, belge_no TEXT, oda_id INTEGER REFERENCES oda(id), veren_kurum TEXT,
  baslangic TEXT, bitis TEXT, notlar TEXT);

-- ===================================================== misafir, rezervasyon
CREATE TABLE IF NOT EXISTS misafir (
  id INTEGER PRIMARY KEY, ad TEXT, soyad TEXT, kimlik_turu TEXT, tckn TEXT, belge_no TEXT, uyruk TEXT, dogum_tarihi TEXT,
  cinsiyet TEXT, baba_adi TEXT, ana_adi TEXT, dogum_yeri TEXT, telefon TEXT, eposta TEXT, dil TEXT, adres TEXT,
  fatura_unvan TEXT, vkn TEXT, vergi_dairesi TEXT, kara_liste INTEGER NOT NULL DEFAULT 0, kara_liste_nedeni TEXT,
  konaklama_sayisi INTEGER, son_konaklama TEXT, kvkk_onay INTEGER, pazarlama_izni INTEGER, notlar TEXT);

CREATE TABLE IF NOT EXISTS rezervasyon (
  id INTEGER PRIMARY KEY, misafir_id INTEGER REFERENCES misafir(id), kanal_id INTEGER REFERENCES kanal(id),
  kanal_rez_no TEXT, durum TEXT DEFAULT 'onayli', rez_no TEXT, giris_tarihi TEXT, cikis_tarihi TEXT,
  gece INTEGER AS (CAST(julianday(cikis_tarihi) - julianday(giris_tarihi) AS INTEGER)), -- NULL tarihte NULL
  yetiskin INTEGER, cocuk INTEGER, pansiyon_tipi TEXT, gelis_saati TEXT, indirim REAL, ozel_istek TEXT,
  opsiyon_bitis TEXT, kaynak_blok_id INTEGER REFERENCES takvim_blok(id), konaklama_tutari REAL, ekstra_toplam REAL,
  odenen REAL, genel_toplam REAL, bakiye REAL, komisyon_orani REAL, komisyon_tutari REAL, net_gelir REAL,
  kapora_tutari REAL, kapora_alindi INTEGER, kapora_vade TEXT, iptal_cezasi REAL, iptal_nedeni TEXT,
  olusturma TEXT DEFAULT (datetime('now','localtime')));

-- rezervasyonun oda satırları (kalem tablosu)
CREATE TABLE IF NOT EXISTS rezervasyon_oda (
  id INTEGER PRIMARY KEY, rezervasyon_id INTEGER REFERENCES rezervasyon(id), oda_id INTEGER REFERENCES oda(id),
  giris TEXT, cikis TEXT, yetiskin INTEGER, cocuk INTEGER, cocuk_yaslari TEXT,
  fiyat_elle INTEGER, -- elle fiyat değilse NULL kalmalı (kod boşluğuna bakar; formda bayrak değil seçim: boş = NULL)
  tutar REAL, gece INTEGER, ortalama_gecelik REAL, fiyat_dokumu TEXT);

CREATE TABLE IF NOT EXISTS konaklayan (
  id INTEGER PRIMARY KEY, rezervasyon_id INTEGER REFERENCES rezervasyon(id), oda_id INTEGER REFERENCES oda(id),
  misafir_id INTEGER REFERENCES misafir(id), uyruk TEXT, yakinlik TEXT, giris_zamani TEXT, cikis_zamani TEXT,
  gece INTEGER, kbs_kurum TEXT, kbs_giris_durumu TEXT, kbs_giris_zamani TEXT, kbs_cikis_durumu TEXT DEFAULT 'yok',
  kbs_cikis_zamani TEXT, kbs_not TEXT, mrz_ham TEXT);

CREATE TABLE IF NOT EXISTS folyo_kalem (
  id INTEGER PRIMARY KEY, rezervasyon_id INTEGER REFERENCES rezervasyon(id), tarih TEXT, tur TEXT, aciklama TEXT,
  miktar REAL DEFAULT 1, birim_fiyat REAL,
  tutar REAL AS (round(miktar*birim_fiyat + sign(miktar*birim_fiyat)*1e-8, 2)),
  kdv_orani REAL, kv_tabi INTEGER DEFAULT 1, faturalandi INTEGER NOT NULL DEFAULT 0);

CREATE TABLE IF NOT EXISTS tahsilat (
  id INTEGER PRIMARY KEY, rezervasyon_id INTEGER REFERENCES rezervasyon(id),
  tarih TEXT DEFAULT (datetime('now','localtime')), tur TEXT, yontem TEXT, doviz TEXT DEFAULT 'try', tutar REAL,
  kur REAL, tl_tutar REAL, net_tutar REAL, aciklama TEXT, makbuz_no TEXT, alan_kullanici INTEGER);

-- ===================================================== fatura
CREATE TABLE IF NOT EXISTS fatura (
  id INTEGER PRIMARY KEY, rezervasyon_id INTEGER REFERENCES rezervasyon(id), tarih TEXT, durum TEXT DEFAULT 'taslak',
  belge_turu TEXT, alici_turu TEXT, unvan TEXT, tckn_vkn TEXT, vergi_dairesi TEXT, adres TEXT, ulke TEXT,
  pasaport_no TEXT, e_fatura_mukellefi INTEGER, fatura_no TEXT, ettn TEXT,
  matrah_toplam REAL, kv_toplam REAL, kdv_toplam REAL, genel_toplam REAL);

-- fatura kalemleri: vergi ayrımı Op.VergiAyristir ile aynı (brüt = miktar × brüt birim fiyat)
CREATE TABLE IF NOT EXISTS fatura_kalem (
  id INTEGER PRIMARY KEY, fatura_id INTEGER REFERENCES fatura(id), aciklama TEXT, miktar REAL DEFAULT 1, birim TEXT,
  brut_birim_fiyat REAL, kv_tabi INTEGER DEFAULT 1, kv_orani REAL, kdv_orani REAL,
  matrah REAL AS (round(miktar*brut_birim_fiyat
      / ((1 + (CASE WHEN kv_tabi THEN COALESCE(kv_orani,0) ELSE 0 END)/100.0) * (1 + COALESCE(kdv_orani,0)/100.0))
      + sign(miktar*brut_birim_fiyat)*1e-8, 2)),
  kv_tutari REAL AS (CASE WHEN kv_tabi THEN round(matrah*COALESCE(kv_orani,0)/100.0 + sign(matrah)*1e-8, 2) ELSE 0 END),
  kdv_tutari REAL AS (round(miktar*brut_birim_fiyat - matrah - kv_tutari
      + sign(miktar*brut_birim_fiyat - matrah - kv_tutari)*1e-8, 2)));

-- ===================================================== kanal, takvim, kat hizmetleri
CREATE TABLE IF NOT EXISTS ical_baglanti (
  id INTEGER PRIMARY KEY, oda_id INTEGER REFERENCES oda(id), kanal_id INTEGER REFERENCES kanal(id),
  ice_aktarim_url TEXT, aktif INTEGER DEFAULT 1, son_senkron TEXT, son_basarili TEXT, son_durum TEXT,
  hata_mesaji TEXT, cekilen_etkinlik INTEGER);

CREATE TABLE IF NOT EXISTS takvim_blok (
  id INTEGER PRIMARY KEY, oda_id INTEGER REFERENCES oda(id), baslangic TEXT, bitis TEXT,
  kaynak TEXT DEFAULT 'manuel_kapatma', ical_baglanti_id INTEGER REFERENCES ical_baglanti(id), dis_uid TEXT, ozet TEXT,
  rezervasyon_id INTEGER REFERENCES rezervasyon(id), cakisma_var INTEGER NOT NULL DEFAULT 0);

CREATE TABLE IF NOT EXISTS oda_gorev (
  id INTEGER PRIMARY KEY, oda_id INTEGER REFERENCES oda(id), tur TEXT, tarih TEXT, oncelik TEXT DEFAULT 'normal',
  durum TEXT DEFAULT 'bekliyor', aciklama TEXT, atanan_id INTEGER, baslama TEXT, bitis TEXT, sure_dk INTEGER,
  oda_satisa_kapali INTEGER, maliyet REAL);

CREATE TABLE IF NOT EXISTS mesaj_sablonu (
  id INTEGER PRIMARY KEY, ad TEXT, olay TEXT, dil TEXT, gonderim_kanali TEXT, metin TEXT, aktif INTEGER DEFAULT 1, konu TEXT);

-- ===================================================== dizinler
CREATE INDEX IF NOT EXISTS ix_rezervasyon_oda_rez ON rezervasyon_oda(rezervasyon_id);
CREATE INDEX IF NOT EXISTS ix_rezervasyon_oda_oda ON rezervasyon_oda(oda_id, giris);
CREATE INDEX IF NOT EXISTS ix_rezervasyon_giris ON rezervasyon(giris_tarihi);
CREATE INDEX IF NOT EXISTS ix_fatura_kalem_fatura ON fatura_kalem(fatura_id);
CREATE INDEX IF NOT EXISTS ix_fatura_rez ON fatura(rezervasyon_id);
CREATE INDEX IF NOT EXISTS ix_folyo_rez ON folyo_kalem(rezervasyon_id);
CREATE INDEX IF NOT EXISTS ix_tahsilat_rez ON tahsilat(rezervasyon_id);
CREATE INDEX IF NOT EXISTS ix_konaklayan_rez ON konaklayan(rezervasyon_id);
CREATE INDEX IF NOT EXISTS ix_takvim_blok_oda ON takvim_blok(oda_id, baslangic);
CREATE INDEX IF NOT EXISTS ix_oda_gorev_oda ON oda_gorev(oda_id, tarih);

-- ===================================================== tetikleyiciler
-- fatura toplamları kalemlerden
CREATE TRIGGER IF NOT EXISTS tg_fatura_kalem_ekle AFTER INSERT ON fatura_kalem BEGIN
  UPDATE fatura SET (matrah_toplam, kv_toplam, kdv_toplam, genel_toplam) = (SELECT round(COALESCE(SUM(matrah),0),2),
    round(COALESCE(SUM(kv_tutari),0),2), round(COALESCE(SUM(kdv_tutari),0),2), round(COALESCE(SUM(matrah+kv_tutari+kdv_tutari),0),2)
    FROM fatura_kalem WHERE fatura_id = fatura.id) WHERE id = NEW.fatura_id;
END;
CREATE TRIGGER IF NOT EXISTS tg_fatura_kalem_guncelle AFTER UPDATE ON fatura_kalem BEGIN
  UPDATE fatura SET (matrah_toplam, kv_toplam, kdv_toplam, genel_toplam) = (SELECT round(COALESCE(SUM(matrah),0),2),
    round(COALESCE(SUM(kv_tutari),0),2), round(COALESCE(SUM(kdv_tutari),0),2), round(COALESCE(SUM(matrah+kv_tutari+kdv_tutari),0),2)
    FROM fatura_kalem WHERE fatura_id = fatura.id) WHERE id IN (OLD.fatura_id, NEW.fatura_id);
END;
CREATE TRIGGER IF NOT EXISTS tg_fatura_kalem_sil AFTER DELETE ON fatura_kalem BEGIN
  UPDATE fatura SET (matrah_toplam, kv_toplam, kdv_toplam, genel_toplam) = (SELECT round(COALESCE(SUM(matrah),0),2),
    round(COALESCE(SUM(kv_tutari),0),2), round(COALESCE(SUM(kdv_tutari),0),2), round(COALESCE(SUM(matrah+kv_tutari+kdv_tutari),0),2)
    FROM fatura_kalem WHERE fatura_id = fatura.id) WHERE id = OLD.fatura_id;
END;

-- rezervasyon kişi sayıları oda satırlarından (boş yetişkin = 1, Op.KalemFiyat gibi)
CREATE TRIGGER IF NOT EXISTS tg_rezervasyon_oda_ekle AFTER INSERT ON rezervasyon_oda BEGIN
  UPDATE rezervasyon SET (yetiskin, cocuk) = (SELECT COALESCE(SUM(COALESCE(yetiskin,1)),0), COALESCE(SUM(cocuk),0)
    FROM rezervasyon_oda WHERE rezervasyon_id = rezervasyon.id) WHERE id = NEW.rezervasyon_id;
END;
CREATE TRIGGER IF NOT EXISTS tg_rezervasyon_oda_guncelle AFTER UPDATE OF rezervasyon_id, yetiskin, cocuk ON rezervasyon_oda BEGIN
  UPDATE rezervasyon SET (yetiskin, cocuk) = (SELECT COALESCE(SUM(COALESCE(yetiskin,1)),0), COALESCE(SUM(cocuk),0)
    FROM rezervasyon_oda WHERE rezervasyon_id = rezervasyon.id) WHERE id IN (OLD.rezervasyon_id, NEW.rezervasyon_id);
END;
CREATE TRIGGER IF NOT EXISTS tg_rezervasyon_oda_sil AFTER DELETE ON rezervasyon_oda BEGIN
  UPDATE rezervasyon SET (yetiskin, cocuk) = (SELECT COALESCE(SUM(COALESCE(yetiskin,1)),0), COALESCE(SUM(cocuk),0)
    FROM rezervasyon_oda WHERE rezervasyon_id = rezervasyon.id) WHERE id = OLD.rezervasyon_id;
END;

-- kayıt numaraları (boşsa eklemede): RZ-2026-0001, OP2026000000001, MKB-2026-0001
CREATE TRIGGER IF NOT EXISTS tg_rezervasyon_no AFTER INSERT ON rezervasyon WHEN COALESCE(NEW.rez_no,'') = '' BEGIN
  UPDATE rezervasyon SET rez_no = 'RZ-' || substr(COALESCE(NEW.olusturma, datetime('now','localtime')),1,4) || '-' || printf('%04d', NEW.id) WHERE id = NEW.id;
END;
CREATE TRIGGER IF NOT EXISTS tg_fatura_no AFTER INSERT ON fatura WHEN COALESCE(NEW.fatura_no,'') = '' BEGIN
  UPDATE fatura SET fatura_no = 'OP' || substr(COALESCE(NEW.tarih, date('now','localtime')),1,4) || printf('%09d', NEW.id) WHERE id = NEW.id;
END;
CREATE TRIGGER IF NOT EXISTS tg_tahsilat_makbuz_no AFTER INSERT ON tahsilat WHEN COALESCE(NEW.makbuz_no,'') = '' BEGIN
  UPDATE tahsilat SET makbuz_no = 'MKB-' || substr(COALESCE(NEW.tarih, date('now','localtime')),1,4) || '-' || printf('%04d', NEW.id) WHERE id = NEW.id;
END;

-- ===================================================== çerçeve üst verisi (her çalıştırmada yeniden kurulur)
DROP TABLE IF EXISTS cy_tablo;
CREATE TABLE cy_tablo(ad TEXT PRIMARY KEY, etiket TEXT NOT NULL, grup TEXT, ikon TEXT, sira INTEGER, gorunum TEXT, siralama TEXT, kalem_tablosu TEXT, kalem_bag TEXT);
INSERT INTO cy_tablo VALUES
('rezervasyon','Rezervasyonlar','Rezervasyon','takvim',10,'rez_no','giris_tarihi DESC, id DESC','rezervasyon_oda','rezervasyon_id'),
('rezervasyon_oda','Rezervasyon odaları',NULL,'yatak',11,'giris || '' – '' || cikis','giris, id',NULL,NULL),
('misafir','Misafirler','Rezervasyon','kullanicilar',20,'trim(COALESCE(ad,'''') || '' '' || COALESCE(soyad,''''))','soyad, ad',NULL,NULL),
('takvim_blok','Takvim blokları','Rezervasyon','kapat',30,'baslangic || '' – '' || bitis || COALESCE('' · '' || ozet,'''')','baslangic DESC, id DESC',NULL,NULL),
('konaklayan','Konaklayanlar (KBS)','Ön büro','kalkan',40,'(SELECT trim(COALESCE(m.ad,'''') || '' '' || COALESCE(m.soyad,'''')) FROM misafir m WHERE m.id = misafir_id)','giris_zamani DESC, id DESC',NULL,NULL),
('folyo_kalem','Folyo / ekstralar','Ön büro','yemek',50,'COALESCE(aciklama, tur)','tarih DESC, id DESC',NULL,NULL),
('oda_gorev','Kat görevleri','Ön büro','tik',60,'tur || '' · '' || tarih','tarih DESC, id DESC',NULL,NULL),
('tahsilat','Tahsilatlar','Muhasebe','cuzdan',70,'makbuz_no','tarih DESC, id DESC',NULL,NULL),
('fatura','Faturalar','Muhasebe','fis',80,'fatura_no','tarih DESC, id DESC','fatura_kalem','fatura_id'),
('fatura_kalem','Fatura kalemleri',NULL,'fis',81,'aciklama','id',NULL,NULL),
('oda','Odalar','Tesis','yatak',90,'trim(oda_no || '' '' || COALESCE(ad,''''))','sira, oda_no',NULL,NULL),
('oda_tipi','Oda tipleri','Tesis','izgara',100,'ad','ad',NULL,NULL),
('fiyat_donemi','Fiyat dönemleri','Tesis','para',110,'ad','baslangic DESC, id DESC',NULL,NULL),
('tesis_belge','Belgeler ve izinler','Tesis','onay',120,'COALESCE(belge_no, belge_turu)','bitis IS NULL, bitis',NULL,NULL),
('kanal','Satış kanalları','Kanal','artis',130,'ad','ad',NULL,NULL),
('ical_baglanti','iCal bağlantıları','Kanal','yenile',140,'COALESCE((SELECT trim(o.oda_no || '' '' || COALESCE(o.ad,'''')) FROM oda o WHERE o.id = oda_id),'''') || '' · '' || COALESCE((SELECT k.ad FROM kanal k WHERE k.id = kanal_id),'''')','oda_id, kanal_id',NULL,NULL),
('mesaj_sablonu','Mesaj şablonları','Kanal','mesaj',150,'ad','olay, dil',NULL,NULL);

DROP TABLE IF EXISTS cy_alan;
CREATE TABLE cy_alan(tablo TEXT, alan TEXT, etiket TEXT, tur TEXT, referans TEXT, zorunlu INTEGER DEFAULT 0, salt_okunur INTEGER DEFAULT 0, liste INTEGER DEFAULT 0, sira INTEGER, PRIMARY KEY(tablo, alan));
-- tablo başına: alan, etiket, tur, referans, zorunlu, salt_okunur, liste (sira = ekleme sırası)
INSERT INTO cy_alan SELECT 'rezervasyon',*,NULL FROM (VALUES
('rez_no','Rezervasyon no','metin',NULL,0,1,1),
('misafir_id','Misafir','ref','misafir',1,0,1),
('kanal_id','Kanal','ref','kanal',0,0,1),
('kanal_rez_no','Kanal rezervasyon no','metin',NULL,0,0,0),
('durum','Durum','secim',NULL,0,0,1),
('giris_tarihi','Giriş','tarih',NULL,0,1,1),
('cikis_tarihi','Çıkış','tarih',NULL,0,1,1),
('gece','Gece','tam',NULL,0,1,0),
('yetiskin','Yetişkin','tam',NULL,0,1,0),
('cocuk','Çocuk','tam',NULL,0,1,0),
('pansiyon_tipi','Pansiyon','secim',NULL,0,0,0),
('gelis_saati','Tahmini geliş saati','saat',NULL,0,0,0),
('ozel_istek','Özel istek','uzun_metin',NULL,0,0,0),
('indirim','İndirim','para',NULL,0,0,0),
('opsiyon_bitis','Opsiyon bitişi','tarih_saat',NULL,0,0,0),
('konaklama_tutari','Konaklama tutarı','para',NULL,0,1,0),
('ekstra_toplam','Ekstralar','para',NULL,0,1,0),
('genel_toplam','Genel toplam','para',NULL,0,1,1),
('odenen','Ödenen','para',NULL,0,1,0),
('bakiye','Bakiye','para',NULL,0,1,1),
('komisyon_orani','Komisyon oranı','oran',NULL,0,0,0),
('komisyon_tutari','Komisyon','para',NULL,0,1,0),
('net_gelir','Net gelir','para',NULL,0,1,0),
('kapora_tutari','Kapora','para',NULL,0,0,0),
('kapora_vade','Kapora vadesi','tarih',NULL,0,0,0),
('kapora_alindi','Kapora alındı','bayrak',NULL,0,1,0),
('iptal_cezasi','İptal / no-show bedeli','para',NULL,0,0,0),
('iptal_nedeni','İptal nedeni','metin',NULL,0,0,0),
('kaynak_blok_id','Kaynak takvim bloğu','ref','takvim_blok',0,1,0),
('olusturma','Oluşturma','tarih_saat',NULL,0,1,0));
INSERT INTO cy_alan SELECT 'rezervasyon_oda',*,NULL FROM (VALUES
('oda_id','Oda','ref','oda',1,0,1),
('giris','Giriş','tarih',NULL,1,0,1),
('cikis','Çıkış','tarih',NULL,1,0,1),
('yetiskin','Yetişkin','tam',NULL,0,0,1),
('cocuk','Çocuk','tam',NULL,0,0,1),
('cocuk_yaslari','Çocuk yaşları','metin',NULL,0,0,0),
('fiyat_elle','Elle fiyat','secim',NULL,0,0,0),
('tutar','Tutar','para',NULL,0,0,1),
('gece','Gece','tam',NULL,0,1,1),
('ortalama_gecelik','Ortalama gecelik','para',NULL,0,1,0),
('fiyat_dokumu','Fiyat dökümü','uzun_metin',NULL,0,1,0));
INSERT INTO cy_alan SELECT 'misafir',*,NULL FROM (VALUES
('ad','Ad','metin',NULL,1,0,1),
('soyad','Soyad','metin',NULL,1,0,1),
('kimlik_turu','Kimlik türü','secim',NULL,0,0,0),
('tckn','T.C. kimlik no','metin',NULL,0,0,0),
('belge_no','Pasaport / belge no','metin',NULL,0,0,0),
('uyruk','Uyruk','secim',NULL,0,0,1),
('dogum_tarihi','Doğum tarihi','tarih',NULL,0,0,0),
('cinsiyet','Cinsiyet','secim',NULL,0,0,0),
('baba_adi','Baba adı','metin',NULL,0,0,0),
('ana_adi','Ana adı','metin',NULL,0,0,0),
('dogum_yeri','Doğum yeri','metin',NULL,0,0,0),
('telefon','Telefon','telefon',NULL,0,0,1),
('eposta','E-posta','eposta',NULL,0,0,0),
('dil','Dil','secim',NULL,0,0,0),
('adres','Adres','uzun_metin',NULL,0,0,0),
('fatura_unvan','Fatura unvanı','metin',NULL,0,0,0),
('vkn','Vergi no','metin',NULL,0,0,0),
('vergi_dairesi','Vergi dairesi','metin',NULL,0,0,0),
('kara_liste','Kara liste','bayrak',NULL,0,0,1),
('kara_liste_nedeni','Kara liste nedeni','metin',NULL,0,0,0),
('konaklama_sayisi','Konaklama sayısı','tam',NULL,0,1,1),
('son_konaklama','Son konaklama','tarih',NULL,0,1,0),
('kvkk_onay','KVKK aydınlatma onayı','bayrak',NULL,0,0,0),
('pazarlama_izni','Ticari ileti izni','bayrak',NULL,0,0,0),
('notlar','Notlar','uzun_metin',NULL,0,0,0));
INSERT INTO cy_alan SELECT 'takvim_blok',*,NULL FROM (VALUES
('oda_id','Oda','ref','oda',1,0,1),
('baslangic','Başlangıç','tarih',NULL,1,0,1),
('bitis','Bitiş (çıkış günü)','tarih',NULL,0,0,1),
('kaynak','Kaynak','secim',NULL,0,0,1),
('ozet','Özet / not','metin',NULL,0,0,1),
('cakisma_var','Çakışma','bayrak',NULL,0,1,1),
('rezervasyon_id','Rezervasyon','ref','rezervasyon',0,1,0),
('ical_baglanti_id','iCal bağlantısı','ref','ical_baglanti',0,1,0),
('dis_uid','iCal UID','metin',NULL,0,1,0));
INSERT INTO cy_alan SELECT 'konaklayan',*,NULL FROM (VALUES
('rezervasyon_id','Rezervasyon','ref','rezervasyon',1,0,1),
('misafir_id','Misafir','ref','misafir',1,0,1),
('oda_id','Oda','ref','oda',0,0,1),
('yakinlik','Yakınlık','secim',NULL,0,0,0),
('uyruk','Uyruk','secim',NULL,0,0,0),
('giris_zamani','Giriş zamanı','tarih_saat',NULL,0,0,1),
('cikis_zamani','Çıkış zamanı','tarih_saat',NULL,0,0,0),
('gece','Gece','tam',NULL,0,1,0),
('kbs_kurum','KBS kurumu','secim',NULL,0,0,0),
('kbs_giris_durumu','KBS giriş','secim',NULL,0,0,1),
('kbs_giris_zamani','KBS giriş bildirimi','tarih_saat',NULL,0,0,0),
('kbs_cikis_durumu','KBS çıkış','secim',NULL,0,0,1),
('kbs_cikis_zamani','KBS çıkış bildirimi','tarih_saat',NULL,0,0,0),
('kbs_not','KBS notu','metin',NULL,0,0,0));
INSERT INTO cy_alan SELECT 'folyo_kalem',*,NULL FROM (VALUES
('rezervasyon_id','Rezervasyon','ref','rezervasyon',1,0,1),
('tarih','Tarih','tarih',NULL,1,0,1),
('tur','Tür','secim',NULL,1,0,1),
('aciklama','Açıklama','metin',NULL,0,0,1),
('miktar','Miktar','ondalik',NULL,1,0,0),
('birim_fiyat','Birim fiyat (KDV dahil)','para',NULL,1,0,0),
('tutar','Tutar','para',NULL,0,1,1),
('kdv_orani','KDV oranı','oran',NULL,0,0,0),
('kv_tabi','Konaklama vergisine tabi','bayrak',NULL,0,0,0),
('faturalandi','Faturalandı','bayrak',NULL,0,1,1));
INSERT INTO cy_alan SELECT 'oda_gorev',*,NULL FROM (VALUES
('oda_id','Oda','ref','oda',1,0,1),
('tur','Görev','secim',NULL,1,0,1),
('tarih','Tarih','tarih',NULL,1,0,1),
('oncelik','Öncelik','secim',NULL,0,0,1),
('durum','Durum','secim',NULL,0,0,1),
('atanan_id','Atanan','kullanici',NULL,0,0,1),
('aciklama','Açıklama','metin',NULL,0,0,0),
('oda_satisa_kapali','Oda satışa kapalı','bayrak',NULL,0,0,0),
('baslama','Başlama','tarih_saat',NULL,0,0,0),
('bitis','Bitiş','tarih_saat',NULL,0,0,0),
('sure_dk','Süre (dk)','tam',NULL,0,1,0),
('maliyet','Maliyet','para',NULL,0,0,0));
INSERT INTO cy_alan SELECT 'tahsilat',*,NULL FROM (VALUES
('makbuz_no','Makbuz no','metin',NULL,0,1,1),
('rezervasyon_id','Rezervasyon','ref','rezervasyon',1,0,1),
('tarih','Tarih','tarih_saat',NULL,0,0,1),
('tur','Tür','secim',NULL,1,0,1),
('yontem','Yöntem','secim',NULL,1,0,1),
('doviz','Döviz','secim',NULL,0,0,0),
('tutar','Tutar','para',NULL,1,0,1),
('kur','Kur','ondalik',NULL,0,0,0),
('tl_tutar','TL tutar','para',NULL,0,1,0),
('net_tutar','Net (TL)','para',NULL,0,1,1),
('aciklama','Açıklama','metin',NULL,0,0,0),
('alan_kullanici','Tahsil eden','kayit_eden',NULL,0,1,0));
INSERT INTO cy_alan SELECT 'fatura',*,NULL FROM (VALUES
('fatura_no','Fatura no','metin',NULL,0,1,1),
('tarih','Tarih','tarih',NULL,1,0,1),
('rezervasyon_id','Rezervasyon','ref','rezervasyon',0,0,0),
('durum','Durum','secim',NULL,0,0,1),
('belge_turu','Belge türü','secim',NULL,0,0,0),
('alici_turu','Alıcı türü','secim',NULL,0,0,0),
('unvan','Alıcı','metin',NULL,1,0,1),
('tckn_vkn','TCKN / VKN','metin',NULL,0,0,0),
('vergi_dairesi','Vergi dairesi','metin',NULL,0,0,0),
('e_fatura_mukellefi','e-Fatura mükellefi','bayrak',NULL,0,0,0),
('adres','Adres','uzun_metin',NULL,0,0,0),
('ulke','Ülke','metin',NULL,0,0,0),
('pasaport_no','Pasaport no','metin',NULL,0,0,0),
('ettn','ETTN','metin',NULL,0,0,0),
('matrah_toplam','Matrah','para',NULL,0,1,0),
('kv_toplam','Konaklama vergisi','para',NULL,0,1,0),
('kdv_toplam','KDV','para',NULL,0,1,0),
('genel_toplam','Genel toplam','para',NULL,0,1,1));
INSERT INTO cy_alan SELECT 'fatura_kalem',*,NULL FROM (VALUES
('aciklama','Açıklama','metin',NULL,1,0,1),
('miktar','Miktar','ondalik',NULL,1,0,1),
('birim','Birim','secim',NULL,0,0,1),
('brut_birim_fiyat','Birim fiyat (vergiler dahil)','para',NULL,1,0,1),
('kv_tabi','KV''ye tabi','bayrak',NULL,0,0,0),
('kv_orani','KV oranı','oran',NULL,0,0,0),
('kdv_orani','KDV oranı','oran',NULL,0,0,1),
('matrah','Matrah','para',NULL,0,1,1),
('kv_tutari','Konaklama vergisi','para',NULL,0,1,1),
('kdv_tutari','KDV','para',NULL,0,1,1));
INSERT INTO cy_alan SELECT 'oda',*,NULL FROM (VALUES
('oda_no','Oda no','metin',NULL,1,0,1),
('ad','Ad','metin',NULL,0,0,1),
('oda_tipi_id','Oda tipi','ref','oda_tipi',1,0,1),
('birim_turu','Birim türü','secim',NULL,0,0,1),
('kat_blok','Kat / blok','metin',NULL,0,0,0),
('yatak_duzeni','Yatak düzeni','metin',NULL,0,0,0),
('ozellikler','Özellikler','coklu_secim',NULL,0,0,0),
('temizlik_durumu','Temizlik','secim',NULL,0,0,1),
('satisa_acik','Satışa açık','bayrak',NULL,0,0,1),
('sira','Sıra','tam',NULL,0,0,0),
('kapi_sifresi','Kapı şifresi','metin',NULL,0,0,0),
('wifi_bilgisi','Wi-Fi','metin',NULL,0,0,0),
('konum_linki','Konum linki','url',NULL,0,0,0),
('izin_belge_no','7464 izin belge no','metin',NULL,0,0,0));
INSERT INTO cy_alan SELECT 'oda_tipi',*,NULL FROM (VALUES
('ad','Ad','metin',NULL,1,0,1),
('kisa_kod','Kısa kod','metin',NULL,0,0,1),
('baz_fiyat','Baz gecelik fiyat','para',NULL,0,0,1),
('standart_kisi','Fiyata dahil kişi','tam',NULL,0,0,1),
('max_kisi','En fazla kişi','tam',NULL,0,0,1),
('ek_kisi_ucreti','Ek yetişkin (gecelik)','para',NULL,0,0,0),
('cocuk_ucreti','Çocuk (gecelik)','para',NULL,0,0,0),
('ucretsiz_cocuk_yas','Ücretsiz çocuk yaşı (dahil)','tam',NULL,0,0,0),
('min_gece','En az gece','tam',NULL,0,0,0),
('pansiyon_tipi','Pansiyon','secim',NULL,0,0,0),
('aciklama_tr','Açıklama (TR)','uzun_metin',NULL,0,0,0),
('aciklama_en','Açıklama (EN)','uzun_metin',NULL,0,0,0));
INSERT INTO cy_alan SELECT 'fiyat_donemi',*,NULL FROM (VALUES
('oda_tipi_id','Oda tipi','ref','oda_tipi',1,0,1),
('ad','Ad','metin',NULL,0,0,1),
('baslangic','Başlangıç','tarih',NULL,1,0,1),
('bitis','Bitiş (dahil)','tarih',NULL,1,0,1),
('gecelik_fiyat','Gecelik fiyat','para',NULL,1,0,1),
('hafta_sonu_fiyat','Hafta sonu fiyatı','para',NULL,0,0,0),
('min_gece','En az gece','tam',NULL,0,0,0),
('kanal_id','Kanal (boş = tümü)','ref','kanal',0,0,1),
('oncelik','Öncelik','tam',NULL,0,0,0),
('aktif','Aktif','bayrak',NULL,0,0,0));
INSERT INTO cy_alan SELECT 'tesis_belge',*,NULL FROM (VALUES
('belge_turu','Belge türü','secim',NULL,1,0,1),
('belge_no','Belge no','metin',NULL,0,0,1),
('oda_id','Ünite','ref','oda',0,0,0),
('veren_kurum','Veren kurum','metin',NULL,0,0,0),
('baslangic','Başlangıç','tarih',NULL,0,0,0),
('bitis','Geçerlilik sonu','tarih',NULL,0,0,1),
('notlar','Notlar','uzun_metin',NULL,0,0,0));
INSERT INTO cy_alan SELECT 'kanal',*,NULL FROM (VALUES
('ad','Ad','metin',NULL,1,0,1),
('tur','Tür','secim',NULL,0,0,1),
('komisyon_orani','Komisyon oranı','oran',NULL,0,0,1),
('tahsilat_modeli','Tahsilat modeli','secim',NULL,0,0,1),
('renk','Renk','metin',NULL,0,0,0),
('aktif','Aktif','bayrak',NULL,0,0,1));
INSERT INTO cy_alan SELECT 'ical_baglanti',*,NULL FROM (VALUES
('oda_id','Oda','ref','oda',1,0,1),
('kanal_id','Kanal','ref','kanal',1,0,1),
('ice_aktarim_url','İçe aktarım (iCal) adresi','url',NULL,1,0,0),
('aktif','Aktif','bayrak',NULL,0,0,1),
('son_durum','Son durum','secim',NULL,0,1,1),
('son_basarili','Son başarılı senkron','tarih_saat',NULL,0,1,1),
('son_senkron','Son deneme','tarih_saat',NULL,0,1,0),
('hata_mesaji','Hata','metin',NULL,0,1,0),
('cekilen_etkinlik','Çekilen etkinlik','tam',NULL,0,1,0));
INSERT INTO cy_alan SELECT 'mesaj_sablonu',*,NULL FROM (VALUES
('ad','Ad','metin',NULL,1,0,1),
('olay','Olay','secim',NULL,1,0,1),
('dil','Dil','secim',NULL,1,0,1),
('gonderim_kanali','Gönderim kanalı','secim',NULL,0,0,1),
('konu','Konu (e-posta)','metin',NULL,0,0,0),
('metin','Metin','uzun_metin',NULL,1,0,0),
('aktif','Aktif','bayrak',NULL,0,0,1));
UPDATE cy_alan SET sira = rowid;

DROP TABLE IF EXISTS cy_secenek;
CREATE TABLE cy_secenek(tablo TEXT, alan TEXT, deger TEXT, etiket TEXT, renk TEXT, sira INTEGER);
-- alan başına: değer, etiket[, renk]
INSERT INTO cy_secenek SELECT 'rezervasyon','durum',*,NULL FROM (VALUES ('opsiyon','Opsiyonlu','sari'),('onayli','Onaylı','mavi'),('giris_yapti','İçeride','yesil'),
('cikis_yapti','Çıkış yaptı','gri'),('iptal','İptal','gri'),('no_show','No-show','gri'));
INSERT INTO cy_secenek SELECT 'rezervasyon','pansiyon_tipi',*,NULL,NULL FROM (VALUES ('sadece_oda','Sadece oda'),('oda_kahvalti','Oda + kahvaltı'),('yarim_pansiyon','Yarım pansiyon'),('tam_pansiyon','Tam pansiyon'));
INSERT INTO cy_secenek SELECT 'rezervasyon_oda','fiyat_elle',*,NULL,NULL FROM (VALUES ('1','Elle girildi'));
INSERT INTO cy_secenek SELECT 'misafir','kimlik_turu',*,NULL,NULL FROM (VALUES ('tc_kimlik','T.C. kimlik'),('pasaport','Pasaport'),('yabanci_kimlik','Yabancı kimlik'),('mavi_kart','Mavi kart'));
INSERT INTO cy_secenek SELECT 'misafir','cinsiyet',*,NULL,NULL FROM (VALUES ('kadin','Kadın'),('erkek','Erkek'));
INSERT INTO cy_secenek SELECT 'misafir','dil',*,NULL,NULL FROM (VALUES ('tr','Türkçe'),('en','İngilizce'),('de','Almanca'),('ru','Rusça'),
('ar','Arapça'));
INSERT INTO cy_secenek SELECT 'misafir','uyruk',*,NULL,NULL FROM (VALUES ('tur','Türkiye'),('deu','Almanya'),('gbr','Birleşik Krallık'),('rus','Rusya'),
('ukr','Ukrayna'),('nld','Hollanda'),('fra','Fransa'),('ita','İtalya'),
('esp','İspanya'),('aut','Avusturya'),('che','İsviçre'),('bel','Belçika'),
('pol','Polonya'),('swe','İsveç'),('nor','Norveç'),('dnk','Danimarka'),
('fin','Finlandiya'),('irl','İrlanda'),('cze','Çekya'),('bgr','Bulgaristan'),
('rou','Romanya'),('grc','Yunanistan'),('srb','Sırbistan'),('usa','ABD'),
('can','Kanada'),('aus','Avustralya'),('isr','İsrail'),('irn','İran'),
('irq','Irak'),('sau','Suudi Arabistan'),('are','Birleşik Arap Emirlikleri'),('qat','Katar'),
('kwt','Kuveyt'),('aze','Azerbaycan'),('geo','Gürcistan'),('kaz','Kazakistan'),
('uzb','Özbekistan'),('chn','Çin'),('jpn','Japonya'),('kor','Güney Kore'),
('ind','Hindistan'),('diger','Diğer'));
INSERT INTO cy_secenek SELECT 'konaklayan','yakinlik',*,NULL,NULL FROM (VALUES ('kendisi','Rezervasyon sahibi'),('es','Eşi'),('cocuk','Çocuğu'),('akraba','Akrabası'),
('arkadas','Arkadaşı'),('diger','Diğer'));
INSERT INTO cy_secenek SELECT 'konaklayan','kbs_kurum',*,NULL,NULL FROM (VALUES ('emniyet','Emniyet'),('jandarma','Jandarma'));
INSERT INTO cy_secenek SELECT 'konaklayan','kbs_giris_durumu',*,NULL FROM (VALUES ('bekliyor','Bekliyor','sari'),('bildirildi','Bildirildi','yesil'),('hata','Hatalı','kirmizi'));
INSERT INTO cy_secenek SELECT 'konaklayan','kbs_cikis_durumu',*,NULL FROM (VALUES ('yok','Yok',NULL),('bekliyor','Bekliyor','sari'),('bildirildi','Bildirildi','yesil'));
INSERT INTO cy_secenek SELECT 'folyo_kalem','tur',*,NULL,NULL FROM (VALUES ('kahvalti','Kahvaltı'),('yemek','Yemek'),('icecek','İçecek'),('alkollu_icecek','Alkollü içecek'),
('minibar','Minibar'),('transfer','Transfer'),('aktivite','Aktivite / tur'),('camasir','Çamaşır'),
('gec_cikis','Geç çıkış'),('erken_giris','Erken giriş'),('hasar','Hasar bedeli'),('diger','Diğer'));
INSERT INTO cy_secenek SELECT 'tahsilat','tur',*,NULL FROM (VALUES ('kapora','Kapora',NULL),('ara_odeme','Ara ödeme',NULL),('kalan_odeme','Kalan ödeme',NULL),
('iade','İade','kirmizi'));
INSERT INTO cy_secenek SELECT 'tahsilat','yontem',*,NULL,NULL FROM (VALUES ('nakit','Nakit'),('kredi_karti','Kredi kartı'),('havale_eft','Havale / EFT'),('odeme_linki','Ödeme linki'),
('kanal_tahsil_etti','Kanal tahsil etti'));
INSERT INTO cy_secenek SELECT 'tahsilat','doviz',*,NULL,NULL FROM (VALUES ('try','TL'),('eur','EUR'),('usd','USD'),('gbp','GBP'));
INSERT INTO cy_secenek SELECT 'fatura','durum',*,NULL FROM (VALUES ('taslak','Taslak','sari'),('kesildi','Kesildi','yesil'),('entegratore_aktarildi','Entegratöre aktarıldı','mavi'),
('iptal','İptal','gri'));
INSERT INTO cy_secenek SELECT 'fatura','belge_turu',*,NULL,NULL FROM (VALUES ('e_arsiv','e-Arşiv fatura'),('e_fatura','e-Fatura'),('kagit','Kâğıt fatura'));
INSERT INTO cy_secenek SELECT 'fatura','alici_turu',*,NULL,NULL FROM (VALUES ('bireysel','Bireysel'),('kurumsal','Kurumsal'),('yabanci','Yabancı uyruklu'));
INSERT INTO cy_secenek SELECT 'fatura_kalem','birim',*,NULL,NULL FROM (VALUES ('gece','Gece'),('konaklama','Konaklama'),('adet','Adet'));
INSERT INTO cy_secenek SELECT 'oda','birim_turu',*,NULL,NULL FROM (VALUES ('oda','Oda'),('bungalov','Bungalov'),('kiralik_konut','Kiralık konut (7464)'));
INSERT INTO cy_secenek SELECT 'oda','temizlik_durumu',*,NULL FROM (VALUES ('temiz','Temiz','yesil'),('kirli','Kirli','kirmizi'),('temizleniyor','Temizleniyor','sari'),
('kontrol_bekliyor','Kontrol bekliyor','mor'));
INSERT INTO cy_secenek SELECT 'oda','ozellikler',*,NULL,NULL FROM (VALUES ('balkon','Balkon'),('engelli_uygun','Engelli erişimine uygun'),('deniz_manzarasi','Deniz manzarası'),('jakuzi','Jakuzi'),
('somine','Şömine'),('evcil_hayvan','Evcil hayvan kabul'),('mutfak','Mutfak'),('ozel_havuz','Özel havuz'));
INSERT INTO cy_secenek SELECT 'oda_gorev','tur',*,NULL FROM (VALUES ('cikis_temizligi','Çıkış temizliği','mavi'),('konaklama_ici_temizlik','Konaklama içi','mavi'),('carsaf_havlu','Çarşaf-havlu','mavi'),
('derin_temizlik','Derin temizlik','mavi'),('ariza','Arıza','kirmizi'),('bakim','Bakım','mavi'));
INSERT INTO cy_secenek SELECT 'oda_gorev','oncelik',*,NULL FROM (VALUES ('dusuk','Düşük',NULL),('normal','Normal',NULL),('acil','Acil','kirmizi'));
INSERT INTO cy_secenek SELECT 'oda_gorev','durum',*,NULL FROM (VALUES ('bekliyor','Bekliyor','sari'),('basladi','Başladı','mavi'),('tamamlandi','Tamamlandı','yesil'),
('kontrol_edildi','Kontrol edildi','gri'));
INSERT INTO cy_secenek SELECT 'takvim_blok','kaynak',*,NULL FROM (VALUES ('manuel_kapatma','Satışa kapalı','mor'),('bakim','Bakım','mor'),('sahip_kullanimi','Sahip kullanımı','mor'),
('ical','iCal','turkuaz'));
INSERT INTO cy_secenek SELECT 'kanal','tur',*,NULL,NULL FROM (VALUES ('ota','OTA'),('direkt','Direkt'),('walk_in','Kapıdan gelen'),('acente','Acente'));
INSERT INTO cy_secenek SELECT 'kanal','tahsilat_modeli',*,NULL,NULL FROM (VALUES ('misafir_tesiste_oder','Misafir tesiste öder'),('kanal_tahsil_eder','Kanal tahsil eder'));
INSERT INTO cy_secenek SELECT 'ical_baglanti','son_durum',*,NULL FROM (VALUES ('basarili','Başarılı','yesil'),('hata','Hata','kirmizi'));
INSERT INTO cy_secenek SELECT 'mesaj_sablonu','olay',*,NULL,NULL FROM (VALUES ('rezervasyon_onayi','Rezervasyon onayı'),('kapora_talebi','Kapora talebi'),('kapora_alindi','Kapora alındı'),('giris_oncesi_bilgi','Giriş öncesi bilgi'),
('hos_geldiniz','Hoş geldiniz'),('cikis_hatirlatma','Çıkış hatırlatma'),('tesekkur_yorum','Teşekkür ve yorum'),('iptal_onayi','İptal onayı'));
INSERT INTO cy_secenek SELECT 'mesaj_sablonu','gonderim_kanali',*,NULL,NULL FROM (VALUES ('whatsapp','WhatsApp'),('eposta','E-posta'));
INSERT INTO cy_secenek SELECT 'tesis_belge','belge_turu',*,NULL,NULL FROM (VALUES ('turizm_isletme_belgesi','Turizm işletme belgesi'),('izin_7464','7464 kiralık konut izni'),('isyeri_acma_ruhsati','İşyeri açma ve çalışma ruhsatı'),('yangin_raporu','Yangın raporu'),
('zorunlu_sigorta','Zorunlu sigorta'),('su_analizi','Su analizi'),('surdurulebilir_turizm_sertifikasi','Sürdürülebilir turizm sertifikası'),('verbis','VERBİS kaydı'));
INSERT INTO cy_secenek SELECT 'cy_ayar','noshow_ceza',*,NULL,NULL FROM (VALUES ('ilk_gece','İlk gece bedeli'),('kapora','Kapora'));
-- ortak listelerin kopyaları
INSERT INTO cy_secenek(tablo,alan,deger,etiket,renk) SELECT 'konaklayan','uyruk',deger,etiket,renk FROM cy_secenek WHERE tablo='misafir' AND alan='uyruk' ORDER BY rowid;
INSERT INTO cy_secenek(tablo,alan,deger,etiket,renk) SELECT 'oda_tipi','pansiyon_tipi',deger,etiket,renk FROM cy_secenek WHERE tablo='rezervasyon' AND alan='pansiyon_tipi' ORDER BY rowid;
INSERT INTO cy_secenek(tablo,alan,deger,etiket,renk) SELECT 'mesaj_sablonu','dil',deger,etiket,renk FROM cy_secenek WHERE tablo='misafir' AND alan='dil' ORDER BY rowid;
INSERT INTO cy_secenek(tablo,alan,deger,etiket,renk) SELECT 'cy_ayar','kbs_kurum',deger,etiket,renk FROM cy_secenek WHERE tablo='konaklayan' AND alan='kbs_kurum' ORDER BY rowid;
UPDATE cy_secenek SET sira = rowid;

DROP TABLE IF EXISTS cy_islem;
CREATE TABLE cy_islem(tablo TEXT, ad TEXT, etiket TEXT, ikon TEXT, sayfa TEXT, sira INTEGER);
INSERT INTO cy_islem VALUES
('rezervasyon','rz_checkin','Check-in','giris','on-buro',1),
('rezervasyon','rz_checkout','Check-out','cikis','on-buro',2),
('rezervasyon','rz_fatura','Fatura','fis','gun-sonu',3),
('takvim_blok','blok_rezervasyon','Rezervasyona dönüştür','takvim','doluluk',1),
('oda','oda_ical','iCal takvimi (.ics)','takvim','kanal-senkron',1),
('ical_baglanti','ical_senkron','Kanal senkronunda göster','yenile','kanal-senkron',1);

DROP TABLE IF EXISTS cy_belge;
CREATE TABLE cy_belge(ad TEXT PRIMARY KEY, tablo TEXT, etiket TEXT, sira INTEGER);
INSERT INTO cy_belge VALUES
('rezervasyon-onay','rezervasyon','Rezervasyon onayı',1),
('kayit-karti','rezervasyon','Misafir kayıt kartı',2),
('folyo','rezervasyon','Hesap dökümü (folyo)',3),
('makbuz','tahsilat','Tahsilat makbuzu',1);

DROP TABLE IF EXISTS cy_sayfa;
CREATE TABLE cy_sayfa(ad TEXT PRIMARY KEY, tur TEXT, etiket TEXT, ikon TEXT, grup TEXT, sira INTEGER);
INSERT INTO cy_sayfa VALUES
('doluluk','sayfa','Doluluk takvimi','izgara','Rezervasyon',1),
('on-buro','sayfa','Ön büro','giris','Ön büro',2),
('gun-sonu','sayfa','Gün sonu','saat','Ön büro',3),
('kat-hizmetleri','sayfa','Kat hizmetleri','tik','Ön büro',4),
('kanal-senkron','sayfa','Kanal senkronu','yenile','Kanal',5),
('doluluk-performans','rapor','Doluluk, ADR ve RevPAR','grafik','Raporlar',10),
('kanal-performans','rapor','Kanal performansı','artis','Raporlar',11),
('konaklama-vergisi','rapor','Konaklama vergisi','yuzde','Raporlar',12);

DROP TABLE IF EXISTS cy_ayar;
CREATE TABLE cy_ayar(anahtar TEXT PRIMARY KEY, etiket TEXT, tur TEXT, varsayilan TEXT, sira INTEGER);
INSERT INTO cy_ayar VALUES
('giris_saati','Giriş (check-in) saati','metin','14:00',1),
('cikis_saati','Çıkış (check-out) saati','metin','12:00',2),
('kapora_orani','Kapora oranı (%)','sayi','30',3),
('kapora_vade_gun','Kapora vadesi (gün)','sayi','2',4),
('kaporasiz_onay_yok','Kapora alınmadan rezervasyon onaylanmasın','bayrak','0',5),
('opsiyon_saat','Opsiyon süresi (saat)','sayi','24',6),
('ucretsiz_iptal_gun','Ücretsiz iptal (girişten önce gün)','sayi','7',7),
('noshow_ceza','No-show bedeli','secim','ilk_gece',8),
('max_indirim_orani','Resepsiyonun en fazla indirimi (%)','sayi','10',9),
('kdv_konaklama','KDV — konaklama (%)','sayi','10',10),
('kdv_yiyecek','KDV — yiyecek / içecek (%)','sayi','10',11),
('kdv_alkollu','KDV — alkollü içecek (%)','sayi','20',12),
('kdv_genel','KDV — diğer hizmetler (%)','sayi','20',13),
('kv_orani_tablo_disi','Konaklama vergisi oranı, tablo dışı dönem (%)','sayi','2',14),
('kbs_kurum','KBS kurumu','secim','emniyet',15),
('kbs_uyari_dk','KBS bildirimi uyarı süresi (dk)','sayi','60',16),
('carsaf_degisim_gun','Çarşaf-havlu değişimi (kaç günde bir)','sayi','3',17),
('kontrol_adimi','Temizlik sonrası kontrol adımı','bayrak','0',18),
('iban','IBAN (kapora için)','metin',NULL,19),
('konum_linki','Konum linki','metin',NULL,20),
('yorum_linki','Yorum linki','metin',NULL,21);

DROP TABLE IF EXISTS cy_rol;
CREATE TABLE cy_rol(rol TEXT PRIMARY KEY, etiket TEXT);
INSERT INTO cy_rol VALUES ('yonetici','Yönetici'),('resepsiyon','Resepsiyon'),('kat_gorevlisi','Kat görevlisi'),('muhasebe','Muhasebe');

DROP TABLE IF EXISTS cy_yetki;
CREATE TABLE cy_yetki(rol TEXT, tablo TEXT, yetki TEXT);
INSERT INTO cy_yetki VALUES
('kat_gorevlisi','oda_gorev','yaz'),('kat_gorevlisi','oda','oku'),
('resepsiyon','*','oku'),('resepsiyon','misafir','yaz'),('resepsiyon','rezervasyon','yaz'),('resepsiyon','rezervasyon_oda','yaz'),
('resepsiyon','konaklayan','yaz'),('resepsiyon','folyo_kalem','yaz'),('resepsiyon','tahsilat','yaz'),('resepsiyon','takvim_blok','yaz'),
('resepsiyon','oda_gorev','yaz'),
('muhasebe','*','oku'),('muhasebe','fatura','yaz'),('muhasebe','fatura_kalem','yaz'),('muhasebe','tahsilat','yaz');

DROP TABLE IF EXISTS cy_maske;
CREATE TABLE cy_maske(tablo TEXT, alan TEXT);
INSERT INTO cy_maske VALUES ('misafir','tckn'),('misafir','belge_no'),('misafir','dogum_tarihi');
