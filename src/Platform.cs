/*
 * Scrolls the texture of the child named Plane to show a moving surface; Rotate swaps the
 * Direction for its opposite and turns the object half a turn about Y.
 */
using UnityEngine;

public class Platform : MonoBehaviour
{
 public enum Direction
 {
  UP,
  LEFT,
  RIGHT,
  DOWN
 }

 public Direction dir = Direction.LEFT;
 private Transform platform;
 public float speed = 0.5f;
 private float pos;
 void Awake()
 {
  platform = this.gameObject.transform.FindChild("Plane");
 }

 void FixedUpdate()
 {
  pos += Time.deltaTime * speed;
  // The offset keeps growing without limit; at speed 0.5 it reaches -1 after two seconds.
  platform.renderer.material.mainTextureOffset = new Vector2(0f, -pos);
 }

 public void Rotate()
 {
  if (dir == Direction.LEFT)
   dir = Direction.RIGHT;
  else if (dir == Direction.RIGHT)
   dir = Direction.LEFT;
  else if (dir == Direction.UP)
   dir = Direction.DOWN;
  else if (dir == Direction.DOWN)
   dir = Direction.UP;

  Quaternion rotate = transform.rotation;
  Vector3 angle = rotate.eulerAngles;
  angle.y += 180;
  rotate.eulerAngles = angle;
  transform.rotation = rotate;
 }
}
