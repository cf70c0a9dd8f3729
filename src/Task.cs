using System.Collections;
using UnityEngine;

/// <summary>
/// Абстрактный класс для описания многошаговых задач. Реализует паттерн "команда"
/// </summary>
public abstract class Task : ScriptableObject
{
		/// <summary>
		/// Run is driven step by step by the task manager.
		/// </summary>
		public abstract IEnumerator Run();
}
