/*
 * Sprite and texture extensions for immediate-mode GUI drawing. They work out a sprite's texture
 * coordinates from its texture rect when it is unpacked or rectangle-packed, or from the bounds of
 * its mesh UVs when it is tightly packed, and draw with GUI.DrawTextureWithTexCoords. The rest
 * find the opaque bounds of a texture and a sprite's size in pixels.
 */
using UnityEngine;
using Candlelight;

public static class SpriteTools
{
	/// <summary> Draws sprite at coordinates in current GUI with correct aligning and scaling </summary>
	public static void Draw(this Sprite _spriteIndex, float x, float y, float image_xscale, float image_yscale)
	{
		if (_spriteIndex == null) return;

		// Shifts the draw origin by the scaled pivot, corrected for the trimmed texture area, so
		// the sprite's pivot lands at the given point.
		x -= (_spriteIndex.pivot.x + _spriteIndex.rect.x - _spriteIndex.textureRect.x) * image_xscale;
		y -= (_spriteIndex.pivot.y + _spriteIndex.textureRectOffset.y - _spriteIndex.rect.height) * image_yscale;
		Rect _rect = new Rect(x, y, _spriteIndex.textureRect.width * image_xscale, _spriteIndex.textureRect.height * image_yscale);
		Texture2D tex = _spriteIndex.texture;
		// Pixel coordinates become normalized UVs; for example, a textureRect x of 64 in a
		// 256-wide texture gives 0.25.
		Rect _UVCoords = new Rect(_spriteIndex.textureRect.x / tex.width, _spriteIndex.textureRect.y / tex.height,
	                          _spriteIndex.textureRect.width / tex.width, _spriteIndex.textureRect.height / tex.height);
		GUI.DrawTextureWithTexCoords(_rect, tex, _UVCoords);
	}

	/// <summary> Draws sprite in rect at coordinates in current GUI with correct aligning and scaling </summary>
	public static void Draw(this Sprite _spriteIndex, Rect _rect)
	{
		if (_spriteIndex == null) return;
		Texture2D tex = _spriteIndex.texture;
		Rect _UVCoords = _spriteIndex.UVs();

		float proportion = 1f;
		// Tightly packed sprites have no reliable texture rect, so their aspect ratio comes from
		// the UV bounds instead.
		if (!_spriteIndex.packed || _spriteIndex.packingMode == SpritePackingMode.Rectangle)
		{
			proportion = _spriteIndex.textureRect.width / _spriteIndex.textureRect.height;
		}
		else
		{
			proportion = _UVCoords.width / _UVCoords.height;
		}


		Rect _r = new Rect(_rect);
		// This fits the sprite inside the rect at its aspect ratio: a 100x100 rect with proportion
		// 2 first tries width 200, which is too wide, so it becomes 100x50 and is then centred.
		_r.width = _rect.height * proportion;
		if (_rect.width <= _r.width)
		{
			_r.width = _rect.width;
			_r.height = _r.width / proportion;

		}

		_r.center = _rect.center;

		GUI.DrawTextureWithTexCoords(_r, tex, _UVCoords); 
	}

	public static Rect UVs(this Sprite _spriteIndex)
	{
		Rect _UVCoords;
		if (!_spriteIndex.packed || _spriteIndex.packingMode == SpritePackingMode.Rectangle)
		{
			Texture2D tex = _spriteIndex.texture;
			_UVCoords = new Rect(_spriteIndex.textureRect.x / tex.width, _spriteIndex.textureRect.y / tex.height,
				_spriteIndex.textureRect.width / tex.width, _spriteIndex.textureRect.height / tex.height);
		}
		else
		{
			// The rect starts inverted (xMin 1, xMax 0), so the first UV replaces both bounds;
			// with no UVs it is returned unchanged.
			_UVCoords = new Rect(1f, 1f, -1f, -1f);
			for (int n = _spriteIndex.uv.Length - 1; n >= 0; n--)
			{
				Vector2 _uv = _spriteIndex.uv[n];
				_UVCoords.xMin = Mathf.Min(_UVCoords.xMin, _uv.x);
				_UVCoords.xMax = Mathf.Max(_UVCoords.xMax, _uv.x);
				_UVCoords.yMin = Mathf.Min(_UVCoords.yMin, _uv.y);
				_UVCoords.yMax = Mathf.Max(_UVCoords.yMax, _uv.y);
			}
		}

		return _UVCoords;
	}

	public static Rect UVs(this Sprite _spriteIndex, Vector2 _pixelOffset)
	{
		Rect _UVCoords;
		if (!_spriteIndex.packed || _spriteIndex.packingMode == SpritePackingMode.Rectangle)
		{
			Texture2D tex = _spriteIndex.texture;
			// Insets each side by the pixel offset; for example, 1 px on a 256-wide texture moves
			// each edge 1/256 inward, and the width shrinks by 2 px.
			_UVCoords = new Rect((_spriteIndex.textureRect.x + _pixelOffset.x) / tex.width, (_spriteIndex.textureRect.y + _pixelOffset.y) / tex.height,
				(_spriteIndex.textureRect.width - _pixelOffset.x * 2) / tex.width, (_spriteIndex.textureRect.height - _pixelOffset.y * 2f) / tex.height);
		}
		else
		{
			_UVCoords = new Rect(1f, 1f, -1f, -1f);
			for (int n = _spriteIndex.uv.Length - 1; n >= 0; n--)
			{
				Vector2 _uv = _spriteIndex.uv[n];
				_UVCoords.xMin = Mathf.Min(_UVCoords.xMin, _uv.x);
				_UVCoords.xMax = Mathf.Max(_UVCoords.xMax, _uv.x);
				_UVCoords.yMin = Mathf.Min(_UVCoords.yMin, _uv.y);
				_UVCoords.yMax = Mathf.Max(_UVCoords.yMax, _uv.y);
			}

			// For packed sprites the same inset is applied after the UV bounds are found.
			_UVCoords.xMin += _pixelOffset.x / _spriteIndex.texture.width;
			_UVCoords.yMin += _pixelOffset.y / _spriteIndex.texture.height;
			_UVCoords.xMax -= _pixelOffset.x / _spriteIndex.texture.width;
			_UVCoords.yMax -= _pixelOffset.y / _spriteIndex.texture.height;
		}
		
		return _UVCoords;
	}


	public static Rect FindTrimRect(this Texture2D _tex)
	{
		int w = _tex.width;
		int h = _tex.height;
		// Minimums start at the far edge and maximums at 0, so the first opaque pixel sets all
		// four; if no pixel passes, the size comes out zero or negative.
		int minX = w - 1;
		int maxX = 0;
		int minY = h - 1;
		int maxY = 0;


		// Pixels are read from a readable copy, which is destroyed right after the scan.
		Texture2D tex = _tex.GetReadableCopy();
		Color[] pixels = tex.GetPixels();

		for (int i = pixels.Length - 1; i >= 0; i--)
		{
			// GetPixels is row-major from the bottom row, so index i maps to column i % w and row
			// i / w; in a 4x4 texture, index 9 is (1, 2).
			int x = i % w;
			int y = i / w;

			// Pixels with alpha at or below 0.008 count as transparent.
			if (pixels[i].a > 0.008f)
			{
				minX = Mathf.Min(x, minX);
				maxX = Mathf.Max(x, maxX);
				minY = Mathf.Min(y, minY);
				maxY = Mathf.Max(y, maxY);
			}
		}

		Object.DestroyImmediate(tex, true);

		// The +1 makes the size inclusive, so a single opaque pixel at (1, 2) gives Rect(1, 2, 1,
		// 1).
		return new Rect(minX, minY, maxX - minX + 1, maxY - minY + 1);
	}

	public static Vector2 Size(this Sprite _sprite)
	{
		if (!_sprite.packed || _sprite.packingMode == SpritePackingMode.Rectangle)
		{
			return _sprite.textureRect.size;
		}
		else
		{
			Rect _UVCoords = _sprite.UVs();
			Texture2D tex = _sprite.texture;

			// For packed sprites, the pixel size is the UV bounds scaled by the texture size.
			return new Vector2(_UVCoords.width * tex.width, _UVCoords.height * tex.height);
		}
	}
}
