/*
 * Trigger sensor under a Rabbit that reports what its side of the rabbit touches through the
 * public stay and _lock flags. OnTriggerStay sets stay for walls, for locks whose key the Rabbit
 * lacks, and for rotate stones whose sides include this sensor's typ. Unrecognised tags and any
 * exit clear both flags.
 */
using System;
using UnityEngine;

public class RabbitCol : MonoBehaviour
{
 public enum Typ
 {
  LEFT, RIGHT, UP, DOWN
 }

 public enum DIRECTION
 {
  UP, LEFT, DOWN, RIGHT
 }

 private Rabbit parrent;
 private bool _stay = false;
 public bool stay;

 public Typ typ = Typ.UP;
 public string ColliseTag = string.Empty;
 public bool _lock = false;
 public GameObject lockObject;
 public DIRECTION direction;
 void Start()
 {
  // The Rabbit is looked up two levels up the hierarchy, so this object must be its grandchild.
  parrent = transform.parent.parent.GetComponent<Rabbit>();
  if (rigidbody.IsSleeping())
   rigidbody.WakeUp();
 }

 void Update()
 {
  // The body is woken every frame so that it does not stay asleep between trigger contacts.
  if (rigidbody.IsSleeping())
   rigidbody.WakeUp();          
 }

 void OnCollisionStay(Collision other)
 {
  Debug.Log("test");
  ColliseTag = other.collider.tag + "other: " + other.contacts.Length;
 }

 void OnTriggerEnter(Collider other)
 {
  if (other.tag == "collider")
   stay = true;
 }

 private void OnTriggerStay(Collider other)
 {
  if (other.tag == "collider")
  {
   stay = true;
  }
  else if (other.tag == "lock")
  {

   String name = other.name;
   Key.KeyTyp typ = Key.NameToKey(name);
   if (typ != Key.KeyTyp.NONE)
   {
    // A held key records the lock as lockObject and sets _lock instead of setting stay; a name
    // that maps to NONE changes neither flag.
    if (parrent.keys.Contains(typ))
    {
     lockObject = other.gameObject;
     SetLock(true);
    }
    else
    {
     stay = true;
    }
   }
  }
  else if (other.tag == "RotateStone")
  {
   RotateStone rs = other.GetComponent<RotateStone>();
   // Example: a LEFT_DOWN stone with typ LEFT sets stay, while with typ UP the flag keeps its
   // earlier value.
   if (rs.typ == RotateStone.Typ.LEFT_UP)
   {
    if (typ == Typ.UP || typ == Typ.LEFT)
     stay = true;
   }
   else if (rs.typ == RotateStone.Typ.UP_RIGHT)
   {
    if (typ == Typ.UP || typ == Typ.RIGHT)
     stay = true;
   }
   else if (rs.typ == RotateStone.Typ.DOWN_RIGHT)
   {
    if (typ == Typ.DOWN || typ == Typ.RIGHT)
     stay = true;
   }
   else if (rs.typ == RotateStone.Typ.LEFT_DOWN)
   {
    if (typ == Typ.LEFT || typ == Typ.DOWN)
     stay = true;
   }
   else if (rs.typ == RotateStone.Typ.POZIOM)
   {
    if (typ == Typ.UP || typ == Typ.DOWN)
     stay = true;
   }
   else if (rs.typ == RotateStone.Typ.PION)
   {
    if (typ == Typ.LEFT || typ == Typ.RIGHT)
     stay = true;
   }
  }
  else
  {
   stay = false;
   _lock = false;
  }
 }

 private void OnTriggerExit(Collider other)
 {
  stay = false;
  _lock = false;
 }

 public void SetStay(bool value)
 {
  stay = value;
 }

 public void SetLock(bool value)
 {
  _lock = value;
  if (_lock == false)
   lockObject = null;
 }
}
