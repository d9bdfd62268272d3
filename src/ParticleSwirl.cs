/*
 * Spins its object about the Z axis at rotationSpeed degrees per second.
 */
using UnityEngine;

public class ParticleSwirl : MonoBehaviour {
	public int rotationSpeed = 65;

	void Start () {
	}

	void Update () {
		transform.Rotate (0, 0, rotationSpeed * Time.deltaTime);
	}
}
