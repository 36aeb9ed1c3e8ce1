/*
 * Destroys its own GameObject lifeTime seconds after Start runs.
 */
using System.Collections;
using UnityEngine;

public class DecalDestroyer : MonoBehaviour
{
    public float lifeTime = 5;
	
	IEnumerator Start()
	{
	    yield return new WaitForSeconds(lifeTime);
		
		Destroy(gameObject);
	}
}
