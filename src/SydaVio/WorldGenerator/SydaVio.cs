/*
 * Declares two serializable value types for world points, each a tag plus a position;
 * sWorldShelter also carries a radius.
 */
using SydaVio.Libs.Input;
using SydaVio.Properties;
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace SydaVio.WorldGenerator
{
	[Serializable]
	public struct sWorldShelter
	{
		public string tag;
		/// <summary>
		/// Computed from x and y, which hold the stored state. Setting it writes both fields, as
		/// the constructor does.
		/// </summary>
		public Vector2 position { get { return new Vector2(x, y); } set { x = value.x; y = value.y; } }
		public float x;
		public float y;
		public float radius;
		public sWorldShelter(string tag, Vector2 position, float radius)
		{
			this.tag = tag;
			this.x = position.x;
			this.y = position.y;
			this.radius = radius;
		}
	}

	[Serializable]
	public struct sWorldPlace
	{
		public string tag;
		public Vector2 position { get { return new Vector2(x, y); } set { x = value.x; y = value.y; } }
		public float x;
		public float y;
		public sWorldPlace(string tag, Vector2 position)
		{
			this.tag = tag;
			this.x = position.x;
			this.y = position.y;
		}
	}
}
