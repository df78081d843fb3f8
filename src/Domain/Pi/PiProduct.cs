/*
 * A product's piece and passage weights, each with an allowed percentage error, plus the
 * PiProductWarehouseRelated rows that point back through PiProductId.
 */
namespace Domain.Pi;

public class PiProduct
{
    public int Id { get; set; }
    public int Kabite { get; set; }
    public float WeightPiece { get; set; }
    public float WeightPiecePercentageError { get; set; }
    public float WeightPassage { get; set; }
    public float WeightPassagePercentageError { get; set; }
    public ICollection<PiProductWarehouseRelated> PiProductWarehouseRelated { get; set; }
}

public class PiProductWarehouseRelated
{
    public int Id { get; set; }
    public int PiProductId { get; set; }
}
