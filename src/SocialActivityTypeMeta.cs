using UnityEngine;

/// <summary>
/// Social activity meta.
/// </summary>
public class SocialActivityTypeMeta  {


	/// <summary>
	/// Determines whether this instance is silent the specified type.
	/// </summary>
	/// <returns><c>true</c> if this instance is silent the specified type; otherwise, <c>false</c>.</returns>
	/// <param name="type">Social activity type</param>
	public static bool IsSilent(SocialActivityType type)
	{
		// Every type listed here counts as silent, and every other type counts as not silent.
		return type == SocialActivityType.MainQuestComplete || 
				type == SocialActivityType.NewBuildingComplete || 
				type == SocialActivityType.ProductionBuildingComplete ||
				type == SocialActivityType.TechResearchComplete ||
				type == SocialActivityType.BuildingUpgrade;
	}
}
