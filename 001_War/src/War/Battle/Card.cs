using System;
using UnityEngine;
using War.Base;

namespace War.Battle
{
	/// <summary>
	/// What Card.Reset puts back.
	/// </summary>
	[Flags]
	public enum CardResetting
	{
		ResetAnimatorSpeed = 1,
		Sprite = 2,
		Animator = 4,
	}

	/// <summary>
	/// The sprite rectangle of the card in its own space.
	/// </summary>
	[Serializable]
	public struct CardConfig
	{
		public Vector3 center;
		public Vector3 size;
	}

	/// <summary>
	/// The shown actor: its sprites and Animator. Initialize records the values that Reset puts back.
	/// </summary>
	public class Card : MonoBehaviour
	{
		public Animator animator;
		[NonSerialized] public Card avatar;
		public CardConfig config;

		[SerializeField] private SpriteRenderer[] sprites = new SpriteRenderer[0];
		[SerializeField] private Color[] colors = new Color[0];
		[SerializeField] private float animatorSpeed = 1;
		private CardResetting resetting;

		public void Initialize()
		{
			sprites = GetComponentsInChildren<SpriteRenderer>(true);
			colors = new Color[sprites.Length];
			for (int i = 0; i < sprites.Length; i++)
			{
				colors[i] = sprites[i].color;
			}
			Animator[] animators = GetComponentsInChildren<Animator>(true);
			animator = animators.Length > 0 ? animators[0] : null;
			animatorSpeed = animator ? animator.speed : 1;
		}

		public void Clear()
		{
			Reset();
			sprites = new SpriteRenderer[0];
			colors = new Color[0];
			animator = null;
			avatar = null;
		}

		public void MarkResetting(CardResetting what)
		{
			resetting |= what;
		}

		public void Reset()
		{
			if ((resetting & CardResetting.ResetAnimatorSpeed) != 0 && animator)
			{
				animator.speed = animatorSpeed;
			}
			if ((resetting & CardResetting.Sprite) != 0)
			{
				for (int i = 0; i < sprites.Length; i++)
				{
					sprites[i].color = colors[i];
				}
			}
			if ((resetting & CardResetting.Animator) != 0 && animator)
			{
				animator.Rebind();
			}
			resetting = 0;
		}

		public void SetSpriteColor(Color color, LayerMask mask)
		{
			foreach (SpriteRenderer sprite in sprites)
			{
				if ((mask.value & (1 << sprite.gameObject.layer)) != 0)
				{
					sprite.color = color;
				}
			}
		}

		public void SetSpriteAlpha(float alpha, LayerMask mask)
		{
			foreach (SpriteRenderer sprite in sprites)
			{
				if ((mask.value & (1 << sprite.gameObject.layer)) != 0)
				{
					Color color = sprite.color;
					color.a = alpha;
					sprite.color = color;
				}
			}
		}

		/// <summary>
		/// Puts the card under a new offset object inside jumpout, scaled and moved so that its
		/// sprite rectangle fills the bounds (given in the jumpout node's space).
		/// </summary>
		public void SetupTransform(Bounds bounds, Transform jumpout)
		{
			Transform offset = new GameObject("offset").transform;
			offset.SetParent(jumpout, false);
			transform.SetParent(offset, false);
			float scale = config.size.x > 0 && config.size.y > 0 ? Mathf.Min(bounds.size.x / config.size.x, bounds.size.y / config.size.y) : 1f;
			transform.localRotation = Quaternion.identity;
			transform.localScale = new Vector3(scale, scale, scale);
			transform.localPosition = bounds.center - config.center * scale;
		}

		/// <summary>
		/// Moves the card's objects to the first layer of the mask.
		/// </summary>
		public void SetupLayer(LayerMask mask)
		{
			for (int layer = 0; layer < 32; layer++)
			{
				if ((mask.value & (1 << layer)) != 0)
				{
					gameObject.SetLayer(layer);
					return;
				}
			}
		}

		public void SetupStencil(int stencilID, int compareFunction)
		{
			foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
			{
				foreach (Material material in renderer.materials)
				{
					material.SetInt(StencilParameter.StencilID_Name, stencilID);
					material.SetInt(StencilParameter.CompareFunction_Name, compareFunction);
				}
			}
		}

		public void SetupSortingLayerName(string sortingLayerName)
		{
			foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
			{
				renderer.sortingLayerName = sortingLayerName;
			}
		}
	}
}
