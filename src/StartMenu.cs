/*
 * Draws the main menu each frame with immediate-mode GUI: a logo, three navigation buttons, a
 * sound toggle and a social page button. Start clears the online-play and test-level flags, loads
 * the sound setting, and on first run stores a new GUID as the user id. The social button tries
 * the app link first, then opens the web page unless the app paused within one second.
 */
using UnityEngine;
using System.Collections;

public class StartMenu : MonoBehaviour
{
 public GUISkin skin;
 public GUISkin noSkin;

 public Texture Rabbit3D;
 public Texture2D[] texSound;
 public Texture2D texFacebook;
 public int pos = 0;

 internal static readonly string version = "1.2.8";

 private bool leftApp = false;
	
 void Start()
 {
  PlayerPrefs.SetInt("levelOnlinePlay", 0);
  LevelCreator.TestLevelStart.testLevel = false;
  sound = PlayerPrefs.GetInt("sound", 1);

  string useruid = PlayerPrefs.GetString("useruid", string.Empty);
  if (useruid == string.Empty)
  {
   useruid = System.Guid.NewGuid().ToString();
   PlayerPrefs.SetString("useruid", useruid);
   Debug.Log("Create User UID: " + useruid);
  }
  else
   Debug.Log("User UID: " + useruid);
 }	
 
 private int sound = 1;
 void OnGUI()
 {
  CallAdsRabbit.HideBanner();
  GUI.skin = skin;
  float w = 835;
  float h = 175;
  float fontSize = 100;

  float i = 50;
 
  GUI.DrawTexture(new Rect(Screen.width / 2f - Gu.Dim(w + 1) / 2, Gu.Dim(41), Gu.Dim(w + 1), Gu.Dim(h)), Rabbit3D);

  // With h 175, i 50 and pos 0 the three buttons get offsets 825, 600 and 375, each step being h +
  // i; pos shifts all three by the same amount.
  if (Gu.Button(Gu.Center(-w / 2), Gu.Bottom(h * 3 + 200 + i * 2 + pos), Gu.Dim(w), Gu.Dim(h), Gu.Dim(fontSize), "Play Now"))
  {
   Application.LoadLevel(StaticSetting.selectLevelName);
  }

  if (Gu.Button(Gu.Center(-w / 2), Gu.Bottom(h + h + 200 + i + pos), Gu.Dim(w), Gu.Dim(h), Gu.Dim(fontSize), "User's Maps"))
  {
   Application.LoadLevel("UsersMaps");
  }

  if (Gu.Button(Gu.Center(-w / 2), Gu.Bottom(h + 200 + pos), Gu.Dim(w), Gu.Dim(h), Gu.Dim(fontSize), "More Apps"))
  {
   Application.OpenURL("https://play.google.com/store/apps/developer?id=Sample+Games");
  }

  Gu.Label(Gu.Center(0), Gu.Bottom(40), Gu.Dim(32), "(c) 2014-2016 Sample Games. All rights reserved. v " + version, true);

  GUI.skin = noSkin;
  if (GUI.Button(new Rect(Gu.Left(10), Gu.Bottom(h + 10), Gu.Dim(h), Gu.Dim(h)), texSound[sound == 1 ? 0 : 1]))
  {
   // The stored value is reread before flipping, so the saved preference decides the new state;
   // texture 0 is shown while sound is 1.
   sound = PlayerPrefs.GetInt("sound", 1);
   if (sound == 1)
    sound = 0;
   else
    sound = 1;

   PlayerPrefs.SetInt("sound", sound);
   PlayerPrefs.Save();
  }

  if (GUI.Button(new Rect(Gu.Right(10 + h), Gu.Bottom(h + 10), Gu.Dim(h), Gu.Dim(h)), texFacebook))
  {
   StartCoroutine(OpenFacebookPage());
   Debug.Log("OpenFacebookPage()");
  }
 }

 private IEnumerator OpenFacebookPage()
 {
  leftApp = false;
  Application.OpenURL("fb://page/000000000000000");
  yield return new WaitForSeconds(1);
  if (leftApp)
   leftApp = false;
  else
   Application.OpenURL("https://www.facebook.com/SampleGames");
 }


 void OnApplicationPause()
 {
  // Switching to the page's app pauses this one, which tells the coroutine not to open the web
  // page.
  leftApp = true;
 }
}
