// Gem class names of another version of the gems (ConsumableGemsDisplay), mapped onto GemsData.GemClass in its order.
public static class GemClassEnum
{
	public const GemsData.GemClass HUGE = GemsData.GemClass.timed_1, ETERNAL = GemsData.GemClass.immortal_3, SUPER_ELIXIR = GemsData.GemClass.immortal_1;
}
