// One automatic promo offer: the pack on sale, its name, texts, discount, how long it runs and whether it is a one-off ("only now") offer.
public class AutoPromoInfo
{
	public MiniEventData.Pack pack;
	public string promoName = string.Empty;
	public string promoTitle = string.Empty;
	public string promoDescription = string.Empty;
	public int promoDiscount;
	public float promoTime;
	public bool isInstant;
}
