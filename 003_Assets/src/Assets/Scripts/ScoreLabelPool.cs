/*
 * Pools the floating texts shown over the board: NGUI labels for applause, messages and trophy
 * captions, tk2d text meshes for match scores, and trophy sprites. Start creates InstanceCount
 * labels and as many text meshes, plus TrophySpriteCount trophies, all hidden under Anchor. Each
 * Show method pops an item, places and fills it, starts a ping-pong scale tween and starts a
 * coroutine that hides it and pushes it back after a real-time wait. Requests are dropped when the
 * needed pool is empty or the input fails its checks.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts
{
	public class ScoreLabelPool : MonoBehaviour
	{
		struct TextPair
		{
			public readonly GameObject Main;
			public readonly UILabel Label;
			/// <summary>
			/// Prefab depth, kept so each show sets depth as a fixed offset from it instead of
			/// adding to the last value.
			/// </summary>
			public readonly int BaseDepth;

			public TextPair(GameObject main)
			{
				Main = main;
				Label = main.GetComponent<UILabel>();
				BaseDepth = Label.depth;
			}
		}

		struct TextMeshDescriptor
		{
			public readonly GameObject Main;
			public readonly tk2dTextMesh TextMesh;
			public readonly float BaseDepth;

			public TextMeshDescriptor(GameObject main)
			{
				Main = main;
				TextMesh = main.GetComponent<tk2dTextMesh>();
				// Fixed base z for score meshes; ShowScore subtracts score / 2000 from it, so 1000
				// points gives -160.5.
				BaseDepth = -160f;
			}
		}

		struct TrophyPair
		{
			public readonly GameObject Main;
			public readonly tk2dSprite Sprite;

			public TrophyPair(GameObject main)
			{
				Main = main;
				// First tk2dSprite found on the object or its children, inactive ones included.
				Sprite = main.GetComponentsInChildren<tk2dSprite>(true)[0];
			}
		}

		public GameObject Anchor;
		public GameObject Label;
		public GameObject TextMesh;

		public int InstanceCount;
		public float HalfDuration;

		public GameObject TrophySprite;
		public int TrophySpriteCount;

		readonly ArrayStack<TextPair> pool = new ArrayStack<TextPair> ();
		readonly ArrayStack<TextMeshDescriptor> textMeshPool = new ArrayStack<TextMeshDescriptor> ();
		readonly ArrayStack<TrophyPair> trophyPool = new ArrayStack<TrophyPair> ();

		void Reset ()
		{
			Label = null;
			InstanceCount = 64;
			Anchor = null;
			HalfDuration = 0.75f;
		}

		void Start()
		{
			for (var i = 0; i < InstanceCount; ++i)
			{
				var newLabel = NGUITools.AddChild(Anchor, Label);
				newLabel.hideFlags = HideFlags.HideInHierarchy;

				pool.Push(new TextPair(newLabel));
				NGUITools.SetActive(newLabel, false);
				
				var newTextMesh = NGUITools.AddChild(Anchor, TextMesh);
				newTextMesh.hideFlags = HideFlags.HideInHierarchy;

				textMeshPool.Push(new TextMeshDescriptor(newTextMesh));
				newTextMesh.SetActive(false);
			}

			for (var i = 0; i < TrophySpriteCount; ++i)
			{
				var sprite = NGUITools.AddChild(Anchor, TrophySprite);
				sprite.hideFlags = HideFlags.HideInHierarchy;

				trophyPool.Push(new TrophyPair(sprite));
				NGUITools.SetActive(sprite, false);
			}
		}

		public void ShowScore (Vector3 position, int score)
		{
			if (textMeshPool.Count == 0)
				return;

			var textPair = textMeshPool.Pop();
			var mesh = textPair.TextMesh;

			// Cell coordinates decide alignment: a score in the last column is right-anchored and
			// shifted 24 right, one in the first column is left-anchored and shifted 24 left, and
			// others are centred.
			var inverseCellPosition = GridModel.GetInversePosition(position);

			if (Math.Abs(inverseCellPosition.x - (GridModel.Width - 1)) < .1f)
			{
				mesh.anchor = TextAnchor.MiddleRight;
				position.x += 24f;
			}
			else if (inverseCellPosition.x < .1f)
			{
				mesh.anchor = TextAnchor.MiddleLeft;
				position.x -= 24f;
			}
			else
			{
				mesh.anchor = TextAnchor.MiddleCenter;
			}

			position.z = textPair.BaseDepth - score / 2000f;

			textPair.Main.SetActive(true);

			mesh.transform.localPosition = position;
			mesh.transform.localScale = new Vector3 (.4f, .4f, 1f);
			mesh.text = StringPool.GetScoreNumber (score);

			// Target scale grows 0.00025 per point from 0.5 and is capped at 1, so 400 points
			// gives 0.6 and 2000 or more gives 1.
			var value = new Vector3 (Mathf.Min (1.0f, .5f + score * .00025f), Mathf.Min (1.0f, .5f + score * .00025f), 1.0f);
			TweenScale.Begin (textPair.Main, HalfDuration, value).style = UITweener.Style.PingPong;

			StartCoroutine(DestroyToPool(textPair));
		}

		public void ShowApplause (int level)
		{
			// Only even levels 2 to 10 get applause, and they map to messages 1 to 5.
			if (pool.Count == 0 || level <= 1 || level % 2 != 0 || level > 10)
				return;

			var textPair = pool.Pop();
			var label = textPair.Label;

			label.pivot = UIWidget.Pivot.Center;

			NGUITools.SetActive(textPair.Main, true);

			label.transform.localPosition = new Vector3(0f, 0f, -55f);
			// Scales are written as a size over 64; here 38/64 is about 0.59, in the same units as
			// the tween target below.
			label.transform.localScale = new Vector3(38f, 38f, 64f) * (1f / 64f);
			label.text = GetApplauseMessage(level / 2);
			// Higher applause levels draw above lower ones; messages and trophy captions use
			// larger offsets so they stay on top.
			label.depth = textPair.BaseDepth + 1000 + level / 2;

			// Integer math: level 2 gives 55, level 4 gives 48 + 14 = 62, and level 6 gives 69,
			// which is capped to 65.
			var value = new Vector3(Mathf.Min(65, 48 + level * 7 / 2), Mathf.Min(65, 48 + level * 7 / 2), 64f);
			TweenScale.Begin(textPair.Main, HalfDuration, value * (1f / 64f)).style = UITweener.Style.PingPong;

			StartCoroutine(DestroyToPool(textPair));
		}

		public void ShowMessage(string message, float scale, float halfTime)
		{
			if (pool.Count == 0 || message == null || message.Length == 0)
				return;

			var textPair = pool.Pop();
			var label = textPair.Label;

			label.pivot = UIWidget.Pivot.Center;

			NGUITools.SetActive(textPair.Main, true);

			label.transform.localPosition = new Vector3(0f, 0f, -60f);
			label.transform.localScale = new Vector3(38f, 38f, 64f) * (1f / 64f);
			label.text = message;
			label.depth = textPair.BaseDepth + 1800;

			var value = new Vector3(scale, scale, 64f);
			TweenScale.Begin(textPair.Main, halfTime, value * (1f / 64f)).style = UITweener.Style.PingPong;

			// Waits twice halfTime, one forward and one backward pass of the tween, before hiding
			// and returning the label.
			StartCoroutine(DestroyToPool(textPair, halfTime * 2));
		}

		public void ShowTrophy(string message, float halfTime, string spriteName)
		{
			// Needs both a free label and a free trophy; if either pool is empty, neither item is
			// popped.
			if (pool.Count == 0 || message == null || message.Length == 0 || trophyPool.Count == 0)
				return;
			
			var textPair = pool.Pop();
			var label = textPair.Label;

			label.pivot = UIWidget.Pivot.Bottom;

			NGUITools.SetActive(textPair.Main, true);

			label.transform.localPosition = new Vector3(0f, 0f, -65f);
			label.transform.localScale = new Vector3(35f, 35f, 64f) * (1f / 64f);
			label.text = message;
			label.depth = textPair.BaseDepth + 1900;

			var trophyPair = trophyPool.Pop();

			NGUITools.SetActive(trophyPair.Main, true);

			trophyPair.Sprite.SetSprite(spriteName);
			// The trophy starts at 0.1 scale and tweens toward 1.75, placed 40 below the caption
			// at a smaller z.
			trophyPair.Main.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
			trophyPair.Main.transform.localPosition = new Vector3(0f, -40f, -70f);

			var value = new Vector3(75f, 75, 64f);
			TweenScale.Begin(textPair.Main, halfTime, value * (1f / 64f)).style = UITweener.Style.PingPong;

			value = new Vector3(1.75f, 1.75f, 1);
			TweenScale.Begin(trophyPair.Main, halfTime, value).style = UITweener.Style.PingPong;
			
			StartCoroutine(DestroyToPool(textPair, halfTime * 2));
			StartCoroutine(DestroyToPool(trophyPair, halfTime * 2));
		}

		/// <summary>
		/// Waits 2 * HalfDuration, the length ShowApplause uses; unscaled real time keeps it
		/// running while Time.timeScale is 0.
		/// </summary>
		IEnumerator DestroyToPool (TextPair textPair)
		{
			var realTime = Time.realtimeSinceStartup + HalfDuration * 2;

			while (realTime > Time.realtimeSinceStartup)
				yield return null;

			NGUITools.SetActive(textPair.Main, false);
			pool.Push(textPair);
		}

		IEnumerator DestroyToPool (TextPair textPair, float time)
		{
			var realTime = Time.realtimeSinceStartup + time;

			while (realTime > Time.realtimeSinceStartup)
				yield return null;

			NGUITools.SetActive(textPair.Main, false);
			pool.Push(textPair);
		}

		IEnumerator DestroyToPool (TrophyPair trophyPair, float time)
		{
			var realTime = Time.realtimeSinceStartup + time;

			while (realTime > Time.realtimeSinceStartup)
				yield return null;

			NGUITools.SetActive(trophyPair.Main, false);
			trophyPool.Push(trophyPair);
		}

		IEnumerator DestroyToPool(TextMeshDescriptor descriptor)
		{
			var realTime = Time.realtimeSinceStartup + HalfDuration * 2;

			while (realTime > Time.realtimeSinceStartup)
				yield return null;

			descriptor.Main.SetActive(false);
			textMeshPool.Push(descriptor);
		}

		public void CheckPoolSize ()
		{
			// Only the label pool is checked; text meshes and trophies aren't counted here.
			if (pool.Count != InstanceCount)
				Debug.LogWarning(name + ": pool.Count != InstanceCount");
		}

		static string GetApplauseMessage(int level)
		{
			if (level == 1)
				return "* GREAT *";

			if (level == 2)
				return "* MATCHING SPREE *";

			if (level == 3)
				return "** INCREDIBLE **";

			if (level == 4)
				return "** FANTASTIC **";

			// Any other value, including 5, gets the top message.
			return "*** GODLIKE ***";
		}
	}
}
