/*
 * Supplies AquapolisGameRules as the game rules type that the base SceneListener asks for.
 */
using UnityEngine;
using System;

public class AquapolisSceneListener : SceneListener 
{
	protected override Type GetGameRulesType()
	{
		return typeof( AquapolisGameRules );
	}
}
