/*
 * Passes the name of every object that collides with this one to ToyCollision subscribers; with no
 * subscribers, nothing happens.
 */
using System;
using UnityEngine;

public class SnuffyToyCollider : MonoBehaviour{
    
    public event Action<string> ToyCollision;
    private void OnCollisionEnter(Collision collision) {
		this.TriggerEvent(collision.gameObject.name);
    }
    private void TriggerEvent(string name){
		if(this.ToyCollision != null){
			this.ToyCollision(name);
        }
    }
}
