// Stand-in for the host's Civil entity bases: Autodesk.Civil.DatabaseServices.Entity (a Curve with a style) and Feature (named).
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices
{
	[Serializable]
	public class Entity : Curve
	{
		ObjectId _styleId;

		protected Entity() { }

		public ObjectId StyleId
		{
			get => _styleId;
			set
			{
				NoteWrite();
				_styleId = value;
			}
		}
	}

	[Serializable]
	public abstract class Feature : Entity
	{
		string _name = "";
		string _description = "";

		public string Name
		{
			get => _name;
			set
			{
				NoteWrite();
				_name = value;
			}
		}

		public string Description
		{
			get => _description;
			set
			{
				NoteWrite();
				_description = value;
			}
		}
	}
}
