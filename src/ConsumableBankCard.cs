/*
 * Bank card consumable resolved through BankCardsInfo. GetCard tries the full id, then the short
 * id, and returns null when no card info is loaded.
 */
using ALNOMEX;

public class ConsumableBankCard : Consumable
{
    public ConsumableBankCard(JsonObject json) : base(json) {}

    public BankCardData GetCard() {
        if(BankCardsInfo.Info != null) {
            var card = BankCardsInfo.Info.GetById(value);
            if(card == null)
                card = BankCardsInfo.Info.GetByIdShort(value);
            return card;
        }
        return null;
    }

    protected override void FillJsonObject(JsonObject json) {
        base.FillJsonObject(json);

        // Saved with the short id when the card resolves.
        var card = GetCard();
        if(card != null)
            json["value"] = card.productIDShort;
    }
}
