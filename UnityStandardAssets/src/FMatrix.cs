using System;
using UnityEngine;

/// <summary>
/// 2D affine transform. A point (x, y) maps to (a*x + c*y + tx, b*x + d*y + ty). "Concat" puts
/// one transform after another: ConcatAndCopyValues(first, second) applies first, then second.
/// Rotations are in radians, counter-clockwise.
/// </summary>
public class FMatrix
{
	public float a = 1;
	public float b = 0;
	public float c = 0;
	public float d = 1;
	public float tx = 0;
	public float ty = 0;

	public FMatrix()
	{
	}

	public void Identity()
	{
		a = 1;
		b = 0;
		c = 0;
		d = 1;
		tx = 0;
		ty = 0;
	}

	public FMatrix Clone()
	{
		FMatrix result = new FMatrix();
		result.CopyValues(this);
		return result;
	}

	public void CopyValues(FMatrix other)
	{
		a = other.a;
		b = other.b;
		c = other.c;
		d = other.d;
		tx = other.tx;
		ty = other.ty;
	}

	/// <summary>
	/// Scale, then skew (x += skewXTan * y, y += skewYTan * x), then the rotation given by its sine
	/// and cosine, then the move to (x, y).
	/// </summary>
	public void SetScaleSkewRotateT(float x, float y, float scaleX, float scaleY, float skewXTan, float skewYTan, float rotationSin, float rotationCos)
	{
		a = rotationCos * scaleX - rotationSin * skewYTan * scaleX;
		b = rotationSin * scaleX + rotationCos * skewYTan * scaleX;
		c = rotationCos * skewXTan * scaleY - rotationSin * scaleY;
		d = rotationSin * skewXTan * scaleY + rotationCos * scaleY;
		tx = x;
		ty = y;
	}

	/// <summary>
	/// Makes this a plain scale.
	/// </summary>
	public void SetScale(float scaleX, float scaleY)
	{
		a = scaleX;
		b = 0;
		c = 0;
		d = scaleY;
		tx = 0;
		ty = 0;
	}

	/// <summary>
	/// This becomes a scale by (scaleX, scaleY) followed by other.
	/// </summary>
	public void PreScale(float scaleX, float scaleY, FMatrix other)
	{
		a = other.a * scaleX;
		b = other.b * scaleX;
		c = other.c * scaleY;
		d = other.d * scaleY;
		tx = other.tx;
		ty = other.ty;
	}

	/// <summary>
	/// Moves everything this transform places by (x, y).
	/// </summary>
	public void Translate(float x, float y)
	{
		tx += x;
		ty += y;
	}

	public void Translate(Vector2 offset)
	{
		Translate(offset.x, offset.y);
	}

	/// <summary>
	/// Rotates everything this transform places about the origin.
	/// </summary>
	public void Rotate(float radians)
	{
		float sin = (float)Math.Sin(radians);
		float cos = (float)Math.Cos(radians);
		float newA = cos * a - sin * b;
		float newB = sin * a + cos * b;
		float newC = cos * c - sin * d;
		float newD = sin * c + cos * d;
		float newTx = cos * tx - sin * ty;
		float newTy = sin * tx + cos * ty;
		a = newA;
		b = newB;
		c = newC;
		d = newD;
		tx = newTx;
		ty = newTy;
	}

	/// <summary>
	/// This becomes first followed by second.
	/// </summary>
	public void ConcatAndCopyValues(FMatrix first, FMatrix second)
	{
		float newA = first.a * second.a + first.b * second.c;
		float newB = first.a * second.b + first.b * second.d;
		float newC = first.c * second.a + first.d * second.c;
		float newD = first.c * second.b + first.d * second.d;
		float newTx = first.tx * second.a + first.ty * second.c + second.tx;
		float newTy = first.tx * second.b + first.ty * second.d + second.ty;
		a = newA;
		b = newB;
		c = newC;
		d = newD;
		tx = newTx;
		ty = newTy;
	}

	/// <summary>
	/// This becomes other followed by this.
	/// </summary>
	public void ConcatOther(FMatrix other)
	{
		ConcatAndCopyValues(other, this);
	}

	/// <summary>
	/// This becomes the inverse of other. A transform that collapses to a line or point has no
	/// inverse; this then becomes the identity.
	/// </summary>
	public void InvertAndCopyValues(FMatrix other)
	{
		float det = other.a * other.d - other.b * other.c;
		if (det == 0)
		{
			Identity();
			return;
		}
		float inv = 1.0f / det;
		float newA = other.d * inv;
		float newB = -other.b * inv;
		float newC = -other.c * inv;
		float newD = other.a * inv;
		float newTx = (other.c * other.ty - other.d * other.tx) * inv;
		float newTy = (other.b * other.tx - other.a * other.ty) * inv;
		a = newA;
		b = newB;
		c = newC;
		d = newD;
		tx = newTx;
		ty = newTy;
	}

	public Vector2 GetNewTransformedVector(Vector2 vector)
	{
		return new Vector2(vector.x * a + vector.y * c + tx, vector.x * b + vector.y * d + ty);
	}

	public Vector3 GetVector3FromLocalVector2(Vector2 localVector, float z)
	{
		return new Vector3(localVector.x * a + localVector.y * c + tx, localVector.x * b + localVector.y * d + ty, z);
	}

	public void ApplyVector3FromLocalVector2(ref Vector3 outVector, Vector2 localVector, float z)
	{
		outVector.x = localVector.x * a + localVector.y * c + tx;
		outVector.y = localVector.x * b + localVector.y * d + ty;
		outVector.z = z;
	}

	/// <summary>
	/// The rotation of the x axis, in radians.
	/// </summary>
	public float GetRotation()
	{
		return (float)Math.Atan2(b, a);
	}

	public float GetScaleX()
	{
		return (float)Math.Sqrt(a * a + b * b);
	}

	public float GetScaleY()
	{
		return (float)Math.Sqrt(c * c + d * d);
	}

	public bool SameTranslation(FMatrix other)
	{
		return tx == other.tx && ty == other.ty;
	}

	public bool SameScaleRotation(FMatrix other)
	{
		return a == other.a && b == other.b && c == other.c && d == other.d;
	}
}
