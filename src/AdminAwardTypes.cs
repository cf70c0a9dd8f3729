// Kinds of award that the server's admin gift (AdminAwardData) can carry.
public enum AdminAwardTypes
{
	Coins,
	Rubies,
	Holiday,
	Xp,
	WheelSpins,
	Pack,
	Building,
	Collection,
	Product
}
