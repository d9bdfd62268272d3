/*
 * Maps particle names to prefabs and spawns instances of them. buildPrefabsFromBundle must run
 * first, since it creates the name table that both createParticlesFromPrefab overloads read. One
 * overload renders the instance through a camera into a RawImage inside the UI; the other parents
 * the instance directly under a given object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ParticleFactory : MonoBehaviour
{
	public RenderTexture					particleRenderTexture;
	private Dictionary<string, GameObject> 	_particlePrefabs;
	
	public GameObject						celebrateParticlePrefab;
	public GameObject						celebrateKeyGetPrefab;
	public GameObject						tapPrefab;
	public GameObject						ftueOnePrefab;
	public GameObject						ftueTwoPrefab;

	public void buildPrefabsFromBundle ( AssetBundle bundle )
	{		
		// A fresh dictionary per call, so calling again rebuilds the table from the inspector
		// fields instead of throwing on duplicate keys.
		_particlePrefabs = new Dictionary<string, GameObject>();
		
		_particlePrefabs.Add( "particle_celebration", celebrateParticlePrefab );

		_particlePrefabs.Add( "particle_key_get", celebrateKeyGetPrefab );

		_particlePrefabs.Add( "particle_tap", tapPrefab );

		_particlePrefabs.Add( "particle_ftue_1", ftueOnePrefab );

		_particlePrefabs.Add( "particle_ftue_2", ftueTwoPrefab );
		
	}

	private void addPrefab( AssetBundle bundle, string asset )
	{
		// Example: for Particles/fx/spark.prefab slashIndex is 12 and extensionCut is 18, so
		// Substring(13, 5) yields spark. With no slash LastIndexOf gives -1 and the name starts at
		// 0; with no dot the length goes negative and Substring throws.
		int slashIndex = asset.LastIndexOf("/");
		int extensionCut = asset.LastIndexOf(".");
		string assetName = asset.Substring(slashIndex+1, extensionCut-slashIndex-1);
		
		// A second asset with the same name makes Dictionary.Add throw ArgumentException.
		_particlePrefabs.Add(assetName, bundle.LoadAsset(asset, typeof(GameObject)) as GameObject);
	}

	public UIComponent createParticlesFromPrefab( GameObject parent, 
	                                              string prefabName, 
	                                              Vector2 particleSize, 
	                                              Camera particleCam )
	{
		if(_particlePrefabs.ContainsKey(prefabName) == true)
		{
			UIComponent particleRT = Game.instance.uiManager.createCustomUI(parent, 
			                                                                 string.Empty,
			                                                                 string.Empty,
			                                                                 string.Empty,
			                                                                 new Rect(), 
			                                                                 particleSize, 
			                                                                 new Vector2(0.5f, 0.5f), 
			                                                                 Vector2.zero, 
			                                                                 typeof(RawImage));
			// The image stays disabled while the particle instance is created and is enabled only
			// once it is bound to the camera's texture.
			particleRT.GetComponent<RawImage>().enabled = false;
			particleRT.name = prefabName + "_instance";
			GameObject particleInstance = Instantiate( _particlePrefabs[prefabName] ) as GameObject;
			particleInstance.transform.SetParent( particleCam.transform );
			// A local z of 1 puts the instance one unit in front of the camera, which looks down
			// its local z axis, so the camera renders it into its target texture.
			particleInstance.transform.localPosition = new Vector3(0.0f, 0.0f, 1.0f);
			particleRT.GetComponent<RawImage>().enabled = true;
			// The RawImage shows particleCam.targetTexture, not particleRenderTexture; an unknown
			// prefabName skips all of this and returns null.
			particleRT.GetComponent<RawImage>().texture = particleCam.targetTexture;			
			return particleRT;
		}
		
		return null;
	}

	public GameObject createParticlesFromPrefab( GameObject parent, string prefabName )
	{
		// No ContainsKey check here: an unknown prefabName throws KeyNotFoundException rather than
		// returning null.
		GameObject returnParticle = Instantiate( _particlePrefabs[prefabName] ) as GameObject;
		returnParticle.transform.SetParent( parent.transform );
		// SetParent keeps the world position, so zeroing localPosition afterwards moves the
		// instance onto the parent's origin.
		returnParticle.transform.localPosition = Vector3.zero;
		returnParticle.name = prefabName + "_instance";
		return returnParticle;
	}
}
