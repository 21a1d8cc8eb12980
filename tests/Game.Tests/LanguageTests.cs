/*
 * Tests of language choice and localized UI. LanguageData.Add copies the current resources into
 * the test's data folder, adds a language list entry and a one-key file for each code, then points
 * StandIn.ResourcesPath at the copy. LanguageTests records the path when each test object is built
 * and puts it back on Dispose, so the next test reads the original resources. Each test adds data
 * first, then builds the player rig, runs the program or runs frames, and checks the loaded
 * culture or what LocalizedText and LocalizedImage show after ChangeLanguage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SmartLocalization;
using SmartLocalization.Editor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Language data for the tests: the shipped Resources copied beside the test's data, plus a few more
// languages (one key each, "OptionsPanel"), since the game ships English only.
public static class LanguageData
{
	/// <summary>
	/// Call it at most once per test and before anything loads language data. File.Copy does not
	/// overwrite, so a second call into the same dataPath throws.
	/// </summary>
	public static void Add(string dataPath, params string[] codes)
	{
		string original = StandIn.ResourcesPath;
		string resources = Path.Combine(dataPath, "Resources");
		foreach (string file in Directory.GetFiles(original, "*", SearchOption.AllDirectories)) {
			string copy = Path.Combine(resources, Path.GetRelativePath(original, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		string folder = Path.Combine(resources, "Localization");
		foreach (string code in codes) {
			// The leading newline keeps the new entry off the last line of the copied
			// languages.txt, even if that file has no final newline.
			File.AppendAllText(Path.Combine(folder, "languages.txt"), "\n" + code + "=Name-" + code + "\n");
			// The one value, such as "Options-pl" for pl, tells a test which language a label is
			// showing.
			File.WriteAllText(Path.Combine(folder, code + ".txt"), "OptionsPanel=Options-" + code + "\n");
		}
		// The path is switched only after the copy is complete.
		StandIn.ResourcesPath = resources;
	}
}

public class LanguageTests : StandInTest
{
	/// <summary>
	/// Read before any Add call in the test can change the path.
	/// </summary>
	readonly string resourcesPath = StandIn.ResourcesPath;

	public override void Dispose()
	{
		StandIn.ResourcesPath = resourcesPath;
		base.Dispose();
	}

	static string Current => LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;

	static Text LocalizedLabel(string key)
	{
		GameObject go = new GameObject("Label");
		go.AddComponent<LocalizedText>().localizedKey = key;
		return go.GetComponent<Text>();
	}

	/// <summary>
	/// Japanese gets no data here, so the expected code is the English fallback.
	/// </summary>
	[Theory]
	[InlineData(SystemLanguage.Polish, "pl")]
	[InlineData(SystemLanguage.ChineseTraditional, "zh-CHS")]
	[InlineData(SystemLanguage.French, "fr")]
	[InlineData(SystemLanguage.German, "de")]
	[InlineData(SystemLanguage.Spanish, "es")]
	[InlineData(SystemLanguage.Russian, "ru")]
	[InlineData(SystemLanguage.Japanese, "en")]
	public void TheGameStartsInTheSystemLanguage(SystemLanguage system, string code)
	{
		LanguageData.Add(dataPath, "pl", "zh-CHS", "fr", "de", "es", "ru");
		StandIn.SystemLanguage = system;
		PlayerRig.Build();
		Assert.Equal(code, Current);
	}

	[Fact]
	public void ASavedLanguageOverridesTheSystemOne()
	{
		LanguageData.Add(dataPath, "pl", "de");
		StandIn.SystemLanguage = SystemLanguage.Polish;
		PlayerPrefs.SetString("Language", "de");
		PlayerRig.Build();
		Assert.Equal("de", Current);
	}

	[Fact]
	public void ASystemLanguageWithoutDataLeavesEnglish()
	{
		// Output goes to log so the missing-data message can be checked after Run.
		Console.SetOut(log);
		Program.Begin(true, dataPath);
		StandIn.SystemLanguage = SystemLanguage.Polish;
		Program.Run(5);
		Assert.Equal("en", Current);
		Assert.Contains("no language data for \"pl\"", log.ToString());
	}

	[Fact]
	public void LocalizedTextShowsItsKeyAndFollowsALanguageChange()
	{
		LanguageData.Add(dataPath, "pl");
		Text label = LocalizedLabel("OptionsPanel");
		StandIn.RunFrames(1);
		Assert.Equal("Options", label.text);

		LanguageManager.Instance.ChangeLanguage("pl");
		Assert.Equal("Options-pl", label.text);
	}

	[Fact]
	public void ALanguageWithoutDataIsRefusedAndNoChangeIsRaised()
	{
		LanguageData.Add(dataPath, "pl");
		Text label = LocalizedLabel("OptionsPanel");
		StandIn.RunFrames(1);
		LanguageManager.Instance.ChangeLanguage("pl");
		// Overwriting the text shows whether a later change event rewrites the label.
		label.text = "unchanged";

		// There is no data for "xx".
		LanguageManager.Instance.ChangeLanguage("xx");
		Assert.Equal("pl", Current);
		Assert.Equal("unchanged", label.text);
		Assert.Equal(new[] { "en", "pl" }, LanguageManager.Instance.GetSupportedLanguages().ConvertAll(l => l.languageCode));
	}

	[Fact]
	public void LocalizedImageShowsTheSpriteOfTheLanguage()
	{
		LanguageData.Add(dataPath, "pl");
		Sprite english = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		Sprite polish = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		GameObject go = new GameObject("Logo");
		// The object stays inactive until availableImages is filled, so the component only runs on
		// enabling once it has the full list.
		go.SetActive(false);
		LocalizedImage localized = go.AddComponent<LocalizedImage>();
		localized.availableImages = new List<LocalizedImage.ImageWithLanguage> {
			new LocalizedImage.ImageWithLanguage { languageCode = "en", translatedSprite = english },
			new LocalizedImage.ImageWithLanguage { languageCode = "pl", translatedSprite = polish },
		};
		go.SetActive(true);
		StandIn.RunFrames(1);
		Assert.Same(english, go.GetComponent<Image>().sprite);

		LanguageManager.Instance.ChangeLanguage("pl");
		Assert.Same(polish, go.GetComponent<Image>().sprite);
	}
}
