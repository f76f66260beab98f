// Stand-in for Civil user-defined properties of points: classifications holding typed properties (UDPString, ...).
// The project dispatches on the runtime type name, so the class names are those of the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Civil.DatabaseServices
{
	[Serializable]
	public abstract class UDP
	{
		internal string Classification;

		public string Name { get; internal set; }

		public string Description { get; internal set; }

		internal string Key => Classification + "\u0001" + Name;

		internal abstract object Default { get; }
	}

	[Serializable]
	public class UDPString : UDP
	{
		public string DefaultValue { get; internal set; } = "";

		internal override object Default => DefaultValue;
	}

	[Serializable]
	public class UDPInteger : UDP
	{
		internal override object Default => 0;
	}

	[Serializable]
	public class UDPDouble : UDP
	{
		internal override object Default => 0.0;
	}

	[Serializable]
	public class UDPBoolean : UDP
	{
		internal override object Default => false;
	}

	[Serializable]
	public class AttributeTypeInfo
	{
		public AttributeTypeInfo(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public string Description { get; set; } = "";
	}

	[Serializable]
	public class AttributeTypeInfoString : AttributeTypeInfo
	{
		public AttributeTypeInfoString(string name) : base(name) { }

		public string DefaultValue { get; set; } = "";
	}

	[Serializable]
	public class UDPClassification
	{
		internal readonly List<UDP> _udps = new List<UDP>();

		internal UDPClassification(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public UDPCollection UDPs => new UDPCollection(_udps);

		/// <summary>
		/// This stub can create only string properties, and UDPInteger, UDPDouble and UDPBoolean
		/// have fixed defaults; Civil 3D's UDPClassification also has CreateUDP overloads for
		/// integer, double and boolean properties.
		/// </summary>
		public UDPString CreateUDP(AttributeTypeInfoString attributeTypeInfo) => Create(new UDPString { DefaultValue = attributeTypeInfo.DefaultValue ?? "" }, attributeTypeInfo);

		T Create<T>(T udp, AttributeTypeInfo info) where T : UDP
		{
			if (string.IsNullOrEmpty(info.Name) || _udps.Any(u => u.Name == info.Name))
				throw new ArgumentException("Property name is empty or already used: " + info.Name);
			udp.Classification = Name;
			udp.Name = info.Name;
			udp.Description = info.Description;
			_udps.Add(udp);
			return udp;
		}
	}

	public class UDPCollection : IEnumerable<UDP>
	{
		readonly List<UDP> _udps;

		internal UDPCollection(List<UDP> udps)
		{
			_udps = udps;
		}

		public int Count => _udps.Count;

		public IEnumerator<UDP> GetEnumerator() => _udps.ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>The point UDP classifications of a drawing (kept in the drawing's data).</summary>
	[Serializable]
	public class UDPClassificationCollection : IEnumerable<UDPClassification>
	{
		readonly List<UDPClassification> _items = new List<UDPClassification>();

		internal UDPClassificationCollection() { }

		public int Count => _items.Count;

		public UDPClassification this[string name] => _items.FirstOrDefault(c => c.Name == name) ?? throw new ArgumentException("No classification named " + name);

		public bool Contains(string name) => _items.Any(c => c.Name == name);

		public UDPClassification Add(string name)
		{
			if (string.IsNullOrEmpty(name) || Contains(name))
				throw new ArgumentException("Classification name is empty or already used: " + name);
			var classification = new UDPClassification(name);
			_items.Add(classification);
			return classification;
		}

		public IEnumerator<UDPClassification> GetEnumerator() => _items.ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
