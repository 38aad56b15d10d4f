/*
 * Polls mouse and touch input each frame and loads the level-select scene when a click or a single
 * touch ends over this object's collider, casting rays up to 100 units.
 */
using UnityEngine;

public class StartGameButton : MonoBehaviour
{
 private Collider coll;

	void Start()
 {
  coll = this.gameObject.GetComponent<Collider>();
 }

 void Update()
 {
  if (Input.GetMouseButtonUp(0))
  {
   Ray tap = Camera.main.ScreenPointToRay(Input.mousePosition);
   RaycastHit hit;
   if (coll.Raycast(tap, out hit, 100.0f))
   {
    _OnMouseDown();
    return;
   }
  }
  if (Input.GetMouseButtonDown(0))
  {
   Ray tap = Camera.main.ScreenPointToRay(Input.mousePosition);
   RaycastHit hit;
   if (coll.Raycast(tap, out hit, 100.0f))
   {
    // A press over the button returns early, which skips the touch check for that frame.
    return;
   }
  }
  if (Input.touchCount == 1)
  {
   Ray tap = Camera.main.ScreenPointToRay(Input.touches[0].position);
   RaycastHit hit;
   if (coll.Raycast(tap, out hit, 100.0f))
   {
    Touch t = Input.touches[0];
    if (t.phase == TouchPhase.Ended)
    {
     _OnMouseDown();
    }
   }
  }
 }

 private void _OnMouseDown()
 {
  Application.LoadLevel(StaticSetting.selectLevelName);  
 }
}
