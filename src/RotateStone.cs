/*
 * Rotata steps the stone's type and adds a 90-degree yaw target, which FixedUpdate then plays out
 * at speed degrees per second.
 */
using UnityEngine;

public class RotateStone : MonoBehaviour
{
 public enum Typ
 {
  PION = 1,
  POZIOM = 2,
  LEFT_UP = 3,
  UP_RIGHT = 4,
  DOWN_RIGHT = 5,
  LEFT_DOWN = 6
 }
 public Typ typ = Typ.PION;
 public float speed = 90f;
 public void Rotata()
 {
  if (typ == Typ.PION)
   typ = Typ.POZIOM;
  else if (typ == Typ.POZIOM)
   typ = Typ.PION;
  else if (typ >= Typ.LEFT_UP && typ < Typ.LEFT_DOWN)
   typ = typ + 1;
  else if (typ == Typ.LEFT_DOWN)
   typ = Typ.LEFT_UP;

  to_angle += 90;
 }

 private float angle;
 private float to_angle;
 void Start()
 {
  angle = transform.rotation.eulerAngles.y;
  to_angle = angle;
 }

 void FixedUpdate()
 {
  if (angle != to_angle)
  {
   angle += Time.deltaTime * speed;
   // Clamping stops the turn exactly at the target; at speed 90 each turn takes one second.
   if (angle > to_angle)
    angle = to_angle;
   Quaternion rotate = transform.rotation;
   rotate.eulerAngles = new Vector3(0, angle, 0);
   transform.rotation = rotate;
  }
 }
}
