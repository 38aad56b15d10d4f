using System;

public class Key
{
 public enum KeyTyp
 {
  NONE, Blue, Orange, Red, Silver, Yellow
 }

 /// <summary>
 /// The colour a key or lock object's name carries ("LockBlue", "LockRed(Clone)"), else NONE.
 /// </summary>
 public static KeyTyp NameToKey(String name)
 {
  foreach (KeyTyp typ in Enum.GetValues(typeof(KeyTyp)))
  {
   if (typ != KeyTyp.NONE && name.Contains(typ.ToString()))
    return typ;
  }
  return KeyTyp.NONE;
 }
}
