// Plain stand-in for 2D Toolkit (tk2dSprite, tk2dTextMesh, tk2dUIScrollbar), a Unity package that no registry
// serves: only the members that funzioni.cs calls. Nothing is rendered: Build and Commit print what would be drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSprite : MonoBehaviour {
	public List<string> spriteNames = new List<string>();
	public int spriteId;
	public Color color;

	public int GetSpriteIdByName(string spriteName) {
		return spriteNames.IndexOf(spriteName);
	}

	public void Build() {
		Debug.Log(name + ": " + color);
	}
}

public class tk2dTextMesh : MonoBehaviour {
	public string text;

	public void Commit() {
		Debug.Log(name + ": " + text);
	}
}

public class tk2dUIScrollbar : MonoBehaviour {
	private float valore;
	public event Action<tk2dUIScrollbar> OnScroll;

	public float Value {
		get { return valore; }
		set {
			float nuovo = Math.Clamp(value, 0f, 1f);
			if (nuovo != valore) {
				valore = nuovo;
				if (OnScroll != null) {
					OnScroll(this);
				}
			}
		}
	}
}
