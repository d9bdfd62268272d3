// Stand-in for the spine-unity components and assets (the Spine runtime for Unity can't be had
// here): AtlasAsset and SkeletonDataAsset are ScriptableObjects that keep what the game assigns,
// and SkeletonDataAsset.GetSkeletonData reads the skin names from its skeleton JSON TextAsset;
// SkeletonAnimation keeps the animation name, loop, time scale and skin it is given, and Reset
// builds its Skeleton from the data asset. Nothing is animated, posed or rendered; the atlas and
// materials are kept but not read.
using UnityEngine;

namespace Spine
{
	public class AtlasAsset : ScriptableObject
	{
		public TextAsset atlasFile;
		public Material[] materials;
	}

	public class SkeletonDataAsset : ScriptableObject
	{
		public AtlasAsset[] atlasAssets;
		public TextAsset skeletonJSON;
		public float scale = 1;

		private SkeletonData skeletonData;
		private TextAsset readFrom;

		// Read once per skeleton JSON asset; quiet only silences errors in the real runtime.
		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (skeletonData == null || readFrom != skeletonJSON) {
				skeletonData = SkeletonData.ReadJson(skeletonJSON.text);
				readFrom = skeletonJSON;
			}
			return skeletonData;
		}
	}

	public class SkeletonAnimation : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		public bool calculateNormals;
		public string initialSkinName;
		public bool loop;
		public float timeScale = 1;
		public string AnimationName;

		private Skeleton _skeleton;

		public Skeleton skeleton { get { return _skeleton; } }

		public void Reset()
		{
			_skeleton = skeletonDataAsset == null ? null : new Skeleton(skeletonDataAsset.GetSkeletonData(false));
		}
	}
}
