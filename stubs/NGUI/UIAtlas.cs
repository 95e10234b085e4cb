// Stands in for the NGUI widget kit: UIAtlas, a material and the list of named sprites cut from it.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[System.Serializable]
	public class Sprite
	{
		public string name = "Unity Bug";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	[SerializeField] Material material;
	[SerializeField] List<Sprite> sprites = new List<Sprite>();

	public Material spriteMaterial { get { return material; } set { material = value; } }

	public List<Sprite> spriteList { get { return sprites; } set { sprites = value; } }

	public Sprite GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		for (int i = 0; i < sprites.Count; ++i)
		{
			Sprite s = sprites[i];
			if (!string.IsNullOrEmpty(s.name) && name == s.name) return s;
		}
		return null;
	}
}
