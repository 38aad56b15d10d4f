/*
 * Spins the child named star around its local Y axis at 90 degrees per second.
 */
using UnityEngine;

public class Star : MonoBehaviour
{

 private Transform star;
 public AudioClip sound;

 private void Awake()
 {
  star = transform.FindChild("star");
 }

 void Update()
 {
  Vector3 euler = star.localEulerAngles;
  euler.y += Time.deltaTime * 90;
  star.localEulerAngles = euler;
 }
}
