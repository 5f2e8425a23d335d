/*
 * Passes when a room, looked up by name in the world, reports that it is powered. An empty Room
 * name, a missing world or an unknown room give Failure, and an unpowered room gives Fail. Room is
 * the only added state that is copied, read from XML and saved.
 */
using System.Xml;
using FactoryGame.FSim;
using JetBrains.Annotations;
using UnityEngine;

namespace FactoryGame.FSim
{
	public class FRequirementIsRoomPowered : FContextRequirement
	{
		public string Room { get; protected set; }

		public override bool DeepCopy(FRequirement<FContext> otherRequirement)
		{
			base.DeepCopy(otherRequirement);
			FRequirementIsRoomPowered other = otherRequirement as FRequirementIsRoomPowered;
			if (other == null)
				return false;
			Room = other.Room;
			return true;
		}

		public override FRequirement<FContext> CreateDeepCopy()
		{
			var other = new FRequirementIsRoomPowered();
			other.DeepCopy(this);
			return other;
		}

		public override bool LoadXml(XmlElement root)
		{
			if (!base.LoadXml(root))
				return false;

			// A missing attribute keeps the current Room, which is null on a new instance and then
			// makes evaluation return Failure.
			Room = root.GetAttrib("Room", Room);

			return true;
		}

		public override EvaluateReturnCode EvaluateCore([NotNull] FContext data)
		{
			if (data == null || data.World == null || string.IsNullOrEmpty(Room))
				return EvaluateReturnCode.Failure;

			var room = data.World.GetRoomByName(Room);
			if (room == null)
				return EvaluateReturnCode.Failure;

			// The result is returned directly rather than through the boolean EvaluateCore
			// overload that other requirements here use.
			if (room.IsPowered())
				return EvaluateReturnCode.Success;

			return EvaluateReturnCode.Fail;
		}

		public override void SaveInternal(FSavegameWriter writer)
		{
			base.SaveInternal(writer);
			writer.Write(Room);
		}

		public override void LoadInternal(FSavegameReader reader)
		{
			base.LoadInternal(reader);
			Room = reader.ReadString();
		}

		public override string ToString()
		{
			return base.ToString() + string.Format("Room={0}", Room);
		}
	}
}
