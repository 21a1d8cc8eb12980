/*
 * Swaps an Image's sprite to match the current language. On Start it subscribes to the
 * LanguageManager's change event and applies the current culture once; on destroy it unsubscribes
 * while a manager instance still exists.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace SmartLocalization.Editor
{
	[RequireComponent(typeof(Image))]
	public class LocalizedImage : MonoBehaviour
	{
		#region Private Variables
		private Image image;
		private LanguageManager languageManager;
		#endregion

		#region Public Variables
		[Serializable]
		public struct ImageWithLanguage
		{
			public string languageCode;
			public Sprite translatedSprite;
		}
		public List<ImageWithLanguage> availableImages;
		#endregion

		#region Private Functions
		// Use this for initialization
		void Start()
		{
			image = GetComponent<Image>();
			languageManager = LanguageManager.Instance;
			languageManager.OnChangeLanguage += new ChangeLanguageEventHandler(OnChangeLanguage);
			OnChangeLanguage(languageManager);
		}
		
		// Update is called once per frame
		void Update()
		{
		}


		void OnDestroy()
		{
			// HasInstance is checked so teardown does not go through Instance when no manager
			// exists.
			if (LanguageManager.HasInstance) {
				LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
			}
		}


		void OnChangeLanguage(LanguageManager languageManager)
		{
			// If several entries match the language code, the last one wins. If none match, the
			// sprite stays unchanged.
			foreach (ImageWithLanguage image in availableImages)
			{
				if (languageManager.CurrentlyLoadedCulture.languageCode == image.languageCode)
				{
					this.image.sprite = image.translatedSprite;
				}
			}
		}
		#endregion
	}
}
