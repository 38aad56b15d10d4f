using UnityEngine;

namespace LevelCreator
{
	/// <summary>
	/// A piece of the level editor: its palette id, the id it got when placed, its quarter turns
	/// (0 to 3), its name and its palette icon.
	/// </summary>
	public class GameObjectItem : MonoBehaviour
	{
		public int id;
		public int currentId;
		public int direction;
		public string Name;
		public Texture icon;
		public bool selected;

		public void SetSelected(bool value)
		{
			selected = value;
		}

		public void ChangeColorOrange()
		{
			renderer.material.color = new Color(1f, 0.5f, 0f);
		}

		public void ChangeColorBlue()
		{
			renderer.material.color = Color.blue;
		}
	}
}
