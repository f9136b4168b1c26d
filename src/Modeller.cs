namespace OdaPano;

/// <summary>Tek oda-tek gün hesaplama sonucu (per-room metrikleri).</summary>
public sealed record DolulukMetrik(
    long Oda,
    int Gun,
    int Satilan,
    long Musait,
    decimal Doluluk,
    decimal Brut,
    decimal Matrah,
    decimal Adr,
    decimal Revpar
);
