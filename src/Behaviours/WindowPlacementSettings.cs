/*
 * Keeps window placements and sizes per window type name in one XML file. The file is read once,
 * when the shared Default instance is created, and rewritten in full on each Save.
 * SerializableDictionary gives the two dictionaries an item/key/value XML form that XmlSerializer
 * can store. Load failures fall back to empty dictionaries, and save failures are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace TordeZo.BuildingAcoustics.Behaviours
{
	[XmlRoot("dictionary")]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
	{
		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Expects item elements, each holding a key element followed by a value element. An empty
		/// wrapper element is consumed and yields no entries, and a repeated key makes Add throw.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

			bool wasEmpty = reader.IsEmptyElement;
			reader.Read();

			if (wasEmpty)
				return;

			while (reader.NodeType != XmlNodeType.EndElement)
			{
				reader.ReadStartElement("item");

				reader.ReadStartElement("key");
				TKey key = (TKey)keySerializer.Deserialize(reader);
				reader.ReadEndElement();

				reader.ReadStartElement("value");
				TValue value = (TValue)valueSerializer.Deserialize(reader);
				reader.ReadEndElement();

				this.Add(key, value);

				reader.ReadEndElement();
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes only the item elements; the enclosing element comes from the serializer that
		/// calls this.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

			foreach (TKey key in this.Keys)
			{
				writer.WriteStartElement("item");

				writer.WriteStartElement("key");
				keySerializer.Serialize(writer, key);
				writer.WriteEndElement();

				writer.WriteStartElement("value");
				TValue value = this[key];
				valueSerializer.Serialize(writer, value);
				writer.WriteEndElement();

				writer.WriteEndElement();
			}
		}

		#endregion
	}

	public sealed class WindowPlacementSettings
	{
        static readonly XmlSerializer serializer = new XmlSerializer(typeof(WindowPlacementSettings));
        static readonly WindowPlacementSettings _Default = new WindowPlacementSettings(true);
		public static WindowPlacementSettings Default
		{
			get
			{
				return _Default;
			}
		}

        /// <summary>
        /// Public parameterless constructor used by XmlSerializer. It loads nothing and leaves both
        /// dictionaries null until deserialization sets them.
        /// </summary>
        public WindowPlacementSettings() : this(false)
		{ }

		/// <summary>
		/// A missing file, an unreadable file, a missing entry assembly or a root element that
		/// isn't WindowPlacementSettings all end in Init. Each of them either throws or takes the
		/// else branch.
		/// </summary>
		private WindowPlacementSettings(bool load)
		{
			if (load)
			{
				try
				{
					if (File.Exists(path))
					{
						WindowPlacementSettings other = null;

						using (FileStream fsSource = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
						{
							other = serializer.Deserialize(fsSource) as WindowPlacementSettings;
						}

						Placements = other.Placements;
						Sizes = other.Sizes;
					}
					else
					{
						Init();
					}
				}
				catch
				{
					Init();
				}
			}
		}

		public void Init()
		{
			Placements = new SerializableDictionary<string, WindowPlacement>();
			Sizes = new SerializableDictionary<string, Size>();
		}

		public SerializableDictionary<string, WindowPlacement> Placements { get; set; }
		public SerializableDictionary<string, Size> Sizes { get; set; }

		/// <summary>
		/// Builds LocalApplicationData\&lt;company with spaces removed&gt;\&lt;entry assembly
		/// name&gt;.xml. For example, company "A B" and assembly "App" give AB\App.xml under that
		/// folder.
		/// </summary>
		static string path
		{
			get
			{
				var e = System.Reflection.Assembly.GetEntryAssembly();
				if (e == null)
				{
					throw new NullReferenceException();
				}

				var CompanyAttribut = (System.Reflection.AssemblyCompanyAttribute)System.Attribute.GetCustomAttribute(e, typeof(System.Reflection.AssemblyCompanyAttribute));
				return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
					System.IO.Path.Combine(CompanyAttribut.Company.Replace(" ", string.Empty), e.GetName().Name + ".xml"));
			}
		}

		/// <summary>
		/// Locks on the instance so two saves through it never write the file at once. Any I/O or
		/// serialization error is ignored.
		/// </summary>
		public void Save()
		{
			lock (this)
			{
				try
				{
					using (StreamWriter w = new StreamWriter(path))
					{
						serializer.Serialize(w, this);
					}
				}
				catch { }
			}
		}
	}
}
