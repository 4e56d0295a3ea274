/*
 * Plain data holders for a scene entity's type, identifiers, transform, motion parameters and
 * text, plus a bare position/rotation/scale transform.
 */
using System;
using Sce.PlayStation.Core;

namespace TwoDeePSM
{
	public class SceneEntity
	{
		public string Type;
		public int TypeID;
		public int UID;	// Unique ID of this object
		public int LinkUID; // Link to UID of parent
		public Vector3 Position;
		public float Rotation;

		public Vector2 Scale;
		public float Speed;
		public float Phase;
		public int Motion;

		public string Text;
		public string ExtraData;

		public SceneEntity()
		{
		}
	}

	public class NodeXForm
	{
		public Vector3 Position;
		public float Rotation;
		public Vector2 Scale;
	}
}
