/*
 * Supplies the position by which QuadTree sorts and finds an object.
 */
using UnityEngine;

namespace Utils
{
	public interface IQuadTreeObject
	{
		Vector2 QuadTreePosition { get; }
	}
}
