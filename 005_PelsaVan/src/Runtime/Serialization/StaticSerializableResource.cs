using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using PelsaVan.ComponentModel;
using PelsaVan.IO;

namespace PelsaVan.Runtime.Serialization
{
	/// <summary>
	/// Base for static data that is kept in an Xml file.
	/// </summary>
	[Serializable]
	public abstract class StaticSerializableResource<T>
		: StaticInstance<T>, IDisposable, IDeserializationCallback
		where T : StaticSerializableResource<T>, new()
	{
		/// <summary>
		/// Instance for data file exist.
		/// </summary>
		public static T Data
		{
			get
			{
				// When TryMakeNewInstance is true the file is read again before the instance is
				// returned, so a read can replace ItemCore.
				if (TryMakeNewInstance) Import();
				return ItemCore;
			}
		}

		static StaticSerializableResource()
		{
			// Runs on first use of the type, so the data file is read before any member of it is
			// used.
			Import();
		}

		/// <summary>
		/// Loads the data file. It can be called more than once; the instance is then updated.
		/// </summary>
		public static void Import()
		{
			try
			{
				var file = Files.InitializerFile(typeof(T).Name);

				var data = file.Exists
					? Files.SerialXml<T>("Serialized Object Xml File").Load(file, default(T))
					: default(T);

				// A missing file, or a load that yields null, leaves a new T with its field
				// defaults instead of null.
				if (data == null) data = new T();

				ItemCore = data;
			}
			catch (Exception ex)
			{
				// A failed load is reported and swallowed, and ItemCore keeps whatever it held
				// before.
				ex.Inform();
			}
		}

		/// <summary>
		/// Data export destination file is always overwritten.
		/// </summary>
		public static void Export()
		{
			Export("");
		}

		/// <summary>
		/// Data export destination file is always overwritten.
		/// </summary>
		/// <param name="additionalExtension">Extension appended to the save file name</param>
		private static void Export(string additionalExtension)
		{
			// Nothing is written until an instance exists.
			if (ItemCoreIsNull) return;

			var file = Files.InitializerFile(typeof(T).Name + additionalExtension);

			Files.SerialXml<T>("Serialized Object Xml File").Save(file, ItemCore, FileOpenOptions.Override);
		}

		void IDisposable.Dispose()
		{
			// Disposing writes to a separate file with the extra extension, so the main data file
			// is left as it was.
			Export(".bac");
		}

		void IDeserializationCallback.OnDeserialization(object sender)
		{
			// Fields that came back null from the file take the current instance's values, or the
			// defaults of a new T when none exists yet.
			var old = ItemCoreIsNull ? new T() : ItemCore;

			foreach (var field in GetType().GetFields())
			{
				try
				{
					// Only null fields are filled, so a value that was read from the file is never
					// replaced.
					if (field.GetValue(this) == null)
					{
						field.SetValue(this, field.GetValue(old));
					}
				}
				catch (XmlException ex) { ex.Inform(Consoles.ErrorInternal); }
				catch (Exception ex) { ex.Inform(); }
			}
		}
	}
}
