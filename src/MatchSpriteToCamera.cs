using UnityEngine;

/// <summary>
/// This class scales the gameobject according to its sprite and the camera's orthographicSize
/// </summary>
public class MatchSpriteToCamera : MonoBehaviour {
	private float m_size;

	private void Start()
	{
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
		Vector3 spriteBounds = spriteRenderer.sprite.bounds.size;
		// The larger sprite dimension is used, so the sprite is fitted by its longer side.
		m_size = spriteBounds.x > spriteBounds.y ? spriteBounds.x : spriteBounds.y;
	}

	private void Update () {
		
		float orthographicSize = Camera.main.orthographicSize;
		// Scales the longest side to the camera's full view height, which is twice the
		// orthographic size. For example, size 5 with a 2-unit sprite gives a scale of 5.
		float scale = orthographicSize / m_size * 2;
		transform.localScale = new Vector3(scale, scale, 1f);
	}

}
