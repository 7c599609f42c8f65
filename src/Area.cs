//Where the prize details modal was opened from (PrizeDescrptionModal.SetPrizeId).
public enum Area
{
    Description,
    Recent,
    Won
}
