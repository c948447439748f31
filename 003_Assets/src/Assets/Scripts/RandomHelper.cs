/*
 * Wraps Unity's integer Random.Range, which excludes max; both methods ignore the boolean flag.
 */
using System;
using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
	public static class RandomHelper
	{
		public static int Index(int max, bool isSkillzGame)
		{
			return UnityEngine.Random.Range(0, max);
		}

		public static int Range(int min, int max, bool isSkillzGame)
		{
			return UnityEngine.Random.Range(min, max);
		}
	}
}
