using System.Collections.Generic;
using UnityEngine;

public class Rabbit : MonoBehaviour
{
 // The keys the rabbit holds; RabbitCol opens a lock of one of these colours.
 public List<Key.KeyTyp> keys = new List<Key.KeyTyp>();
}
