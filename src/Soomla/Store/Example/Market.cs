/*
 * Component with empty Start and Update hooks and a private package count of three.
 */
using UnityEngine;

namespace Soomla.Store.Example
{
	public class Market : MonoBehaviour {

        private int numberOfPackages = 3;

    void Start () {
        }
	
	void Update () {
        }
    }
}
