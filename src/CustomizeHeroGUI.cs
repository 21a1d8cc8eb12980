/*
 * Draws an immediate-mode customization menu in OnGUI: one button per customizable part and per
 * color slot, plus Randomize. All of them edit values stored in GameData and reapply them to the
 * session's player.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
public class CustomizeHeroGUI : MonoBehaviour
{
	private GameData gameData;

	void Start()
	{
		gameData = GameData.FindInstance();
	}

	void Update()
	{
		
	}



	void OnGUI()
	{
		Vector2 windowRect = new Vector2(300, 200);
		// Centers a 300 by 200 area and shifts it 150 pixels right; parts stack at +75 and colors
		// at +250, 70 pixels apart.
		Vector2 windowPos = new Vector2(Screen.width / 2f, Screen.height / 2f)-windowRect /2 +new Vector2(150,0);

		//Customization Options
		Vector2 customizablesOffset = Vector2.zero;
		Vector2 colorsOffset = Vector2.zero;

		Vector2 buttonSize = new Vector2(150, 50);

		foreach (GameData.PlayerCustomizable temp in gameData.playerCustomizables)
		{
			Vector2 buttonPos = windowPos + customizablesOffset + new Vector2(75, 0);
			if (GUI.Button(new Rect(buttonPos, buttonSize), (temp.numElements>2 ? "Change " :"Toggle " )+temp.name))
			{
				// Cycles with wrap, so with numElements 3 a value of 2 becomes 0.
				// ApplyCustomization runs for each entry on every OnGUI pass, not only after a
				// click.
				temp.value = (temp.value + 1) % temp.numElements;
			}
			GameData.FindInstance().sessionData.player.ApplyCustomization();
			customizablesOffset += new Vector2(0, 70);

		}

		foreach (GameData.PlayerCustomColors temp in gameData.playerCustomColors)
		{
			Vector2 buttonPos = windowPos + colorsOffset +new Vector2(250, 0);	
			if (GUI.Button(new Rect(buttonPos, buttonSize), "Change " +temp.name))
			{
				temp.value = (temp.value + 1) % temp.numElements;
			}
			GameData.FindInstance().sessionData.player.ApplyCustomization();
			colorsOffset += new Vector2(0, 70);
		}

		if (GUI.Button(new Rect(windowPos + customizablesOffset+new Vector2(75,0), buttonSize), "Randomize"))
		{
			foreach (GameData.PlayerCustomizable temp in gameData.playerCustomizables)
			{
				// Integer Random.Range excludes the max, so values stay within 0..numElements-1.
				temp.value = Random.Range(0, temp.numElements);
			}

			foreach (GameData.PlayerCustomColors temp in gameData.playerCustomColors)
			{
				temp.value = Random.Range(0, temp.numElements);
			}
			GameData.FindInstance().sessionData.player.ApplyCustomization();


		}

	}
}
