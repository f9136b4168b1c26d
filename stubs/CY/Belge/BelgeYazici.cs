// Stand-in for the maker's CY framework (CY.Belge.BelgeYazici): the maker renders PDF; this stand-in builds an HTML
// document that prints (or saves as PDF) from any browser.
using System.Globalization;
using System.Text;

namespace CY.Belge;

/// <summary>Belge yazıcı. Metin parametreleri işaretlemedir (<c>**kalın**</c>, <c>\n</c>); kullanıcı verisi önceden
/// <see cref="BelgeBicim.Kacis"/> ile kaçışlanır. İç içe bloklar (Kutu, IkiSutun) aynı yazıcıya yazar.</summary>
public class BelgeYazici
{
    readonly StringBuilder h = new();

    public string Firma { get; }
    public string Baslik { get; }
    public string? AltBaslik { get; }
    public DateTime? Tarih { get; }

    public BelgeYazici(string firma, string baslik, string? altBaslik = null, DateTime? tarih = null)
    {
        (Firma, Baslik, AltBaslik, Tarih) = (firma, baslik, altBaslik, tarih);
    }

    static string H(string? metin) => BelgeBicim.Coz(metin);
    static string Duz(string? metin) => H(BelgeBicim.Kacis(metin));

    public void Paragraf(string metin, Hiza hiza, bool soluk, float boyut)
    {
        string yon = hiza switch { Hiza.Orta => "center", Hiza.Son => "right", _ => "left" };
        h.Append($"<p style=\"text-align:{yon};font-size:{boyut.ToString(CultureInfo.InvariantCulture)}pt\"{(soluk ? " class=\"soluk\"" : "")}>{H(metin)}</p>\n");
    }

    public void IkiSutun(Action<BelgeYazici> sol, Action<BelgeYazici> sag)
    {
        h.Append("<div class=\"iki\"><div>\n");
        sol(this);
        h.Append("</div><div>\n");
        sag(this);
        h.Append("</div></div>\n");
    }

    public void Kutu(string baslik, Action<BelgeYazici> icerik)
    {
        h.Append($"<div class=\"kutu\"><h3>{H(baslik)}</h3>\n");
        icerik(this);
        h.Append("</div>\n");
    }

    public void Bolum(string baslik)
    {
        h.Append($"<h2>{H(baslik)}</h2>\n");
    }

    /// <summary>Etiket–değer çiftleri; <paramref name="sutun"/> çift yan yana.</summary>
    public void TanimTablosu(IEnumerable<(string Etiket, string Deger)> satirlar, int sutun = 1)
    {
        var l = satirlar.ToList();
        sutun = Math.Max(1, sutun);
        h.Append("<table class=\"tanim\">\n");
        for (int i = 0; i < l.Count; i += sutun)
            h.Append("<tr>").AppendJoin("", l.Skip(i).Take(sutun).Select(x => $"<th>{H(x.Etiket)}</th><td>{H(x.Deger)}</td>")).Append("</tr>\n");
        h.Append("</table>\n");
    }

    /// <summary>Tablo. <paramref name="sola"/> adına karşın sağa hizalanan (sayısal) sütunların 0 tabanlı sıralarıdır.</summary>
    public void Tablo(IReadOnlyList<string> basliklar, IEnumerable<string[]> satirlar, IEnumerable<int>? sola = null)
    {
        var sag = new HashSet<int>(sola ?? []);
        string S(int i) => sag.Contains(i) ? " class=\"sag\"" : "";
        h.Append("<table class=\"liste\"><thead><tr>").AppendJoin("", basliklar.Select((b, i) => $"<th{S(i)}>{H(b)}</th>")).Append("</tr></thead><tbody>\n");
        foreach (var r in satirlar)
            h.Append("<tr>").AppendJoin("", r.Select((c, i) => $"<td{S(i)}>{H(c)}</td>")).Append("</tr>\n");
        h.Append("</tbody></table>\n");
    }

    /// <summary>Sağa yaslı toplamlar; son satır kalın.</summary>
    public void Toplamlar(IEnumerable<(string Etiket, string Deger)> satirlar)
    {
        h.Append("<table class=\"toplam\">\n");
        foreach (var (e, d) in satirlar)
            h.Append($"<tr><th>{H(e)}</th><td>{H(d)}</td></tr>\n");
        h.Append("</table>\n");
    }

    public void Not(string metin)
    {
        h.Append($"<div class=\"not\">{H(metin)}</div>\n");
    }

    public void Imzalar(IEnumerable<string> basliklar) => Imzalar(basliklar.Select(b => new Imza(b, null, null)));

    /// <summary>Yan yana imza alanları; metinler düz yazıdır (işaretleme değil).</summary>
    public void Imzalar(IEnumerable<Imza> imzalar)
    {
        h.Append("<div class=\"imzalar\">");
        foreach (var i in imzalar)
            h.Append($"<div><b>{Duz(i.Baslik)}</b><div class=\"cizgi\"></div>{Duz(i.Ad)}<br><small>{Duz(i.AltYazi)}</small></div>");
        h.Append("</div>\n");
    }

    /// <summary>Yazdırılabilir tam HTML belgesi (A4).</summary>
    public string Html() => $$"""
        <!DOCTYPE html>
        <html lang="tr"><head><meta charset="utf-8"><title>{{Duz(Baslik)}}</title>
        <style>
        @page{size:A4;margin:14mm}body{font:10pt/1.4 "Segoe UI",Arial,sans-serif;color:#222;margin:0 auto;max-width:190mm}
        header{display:flex;justify-content:space-between;align-items:flex-end;border-bottom:2px solid #333;padding-bottom:6px;margin-bottom:12px}
        header .firma{font-size:15pt;font-weight:bold}header h1{font-size:13pt;margin:0}header .alt,.soluk{color:#666}
        h2{font-size:12pt;border-bottom:1px solid #999;margin:16px 0 6px}h3{font-size:10.5pt;margin:0 0 6px}p{margin:6px 0}
        .iki{display:flex;gap:12px}.iki>div{flex:1}.kutu{border:1px solid #bbb;border-radius:4px;padding:8px;margin:8px 0}
        table{border-collapse:collapse;width:100%;margin:6px 0}th,td{padding:3px 6px;text-align:left;vertical-align:top}
        .tanim th{color:#555;font-weight:normal;white-space:nowrap;width:1%}.liste th{background:#eee;border-bottom:1px solid #999}
        .liste td{border-bottom:1px solid #ddd}.sag{text-align:right}.toplam{width:auto;margin-left:auto}.toplam td{text-align:right}
        .toplam tr:last-child{font-weight:bold;border-top:1px solid #333}.not{font-size:8.5pt;color:#444;margin:10px 0}
        .imzalar{display:flex;gap:24px;margin-top:28px;break-inside:avoid}.imzalar>div{flex:1;text-align:center}.cizgi{border-bottom:1px solid #333;height:48px;margin-bottom:4px}
        </style></head><body>
        <header><div class="firma">{{Duz(Firma)}}</div><div style="text-align:right"><h1>{{Duz(Baslik)}}</h1><div class="alt">{{Duz(AltBaslik)}}{{(Tarih is DateTime t ? (AltBaslik is null ? "" : " · ") + t.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) : "")}}</div></div></header>
        {{h}}</body></html>
        """;
}
