// Stand-in for the spine-csharp runtime data types (the Spine animation runtime can't be had
// here): SkeletonData holds the skins named in a skeleton's JSON, in file order; Skin is a name;
// Skeleton takes a skin and, drawing nothing, does nothing with it; ExposedList exposes its Items array. No bones, slots,
// attachments or animations are read, and nothing is posed or drawn.
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace Spine
{
	public class ExposedList<T>
	{
		public T[] Items;

		public ExposedList(T[] items)
		{
			Items = items;
		}
	}

	public class Skin
	{
		private string name;

		public string Name { get { return name; } }

		public Skin(string name)
		{
			this.name = name;
		}
	}

	public class SkeletonData
	{
		private ExposedList<Skin> skins;

		public ExposedList<Skin> Skins { get { return skins; } }

		// The skins of a skeleton JSON text: "skins" is a map of skin name to attachments (Spine 3.x)
		// or an array of objects with a "name" (Spine 4.x).
		public static SkeletonData ReadJson(string json)
		{
			JsonData root = JsonMapper.ToObject(json);
			List<Skin> found = new List<Skin>();
			if (((IDictionary)root).Contains("skins")) {
				JsonData skinsData = root["skins"];
				if (skinsData.IsObject) {
					foreach (DictionaryEntry entry in (IDictionary)skinsData)
						found.Add(new Skin((string)entry.Key));
				}
				else if (skinsData.IsArray) {
					for (int i = 0; i < skinsData.Count; i++)
						found.Add(new Skin(skinsData[i]["name"].ToString()));
				}
			}
			SkeletonData data = new SkeletonData();
			data.skins = new ExposedList<Skin>(found.ToArray());
			return data;
		}
	}

	public class Skeleton
	{
		public Skeleton(SkeletonData data)
		{
		}

		public void SetSkin(Skin newSkin)
		{
		}
	}
}
