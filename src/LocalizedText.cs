/*
 * Keeps a UI Text in the current language. On Awake, or on the first SetKey or SetText call, it
 * subscribes to language changes and fills the text from textID, taking font, size and capitals
 * from the chosen font category. SetText shows literal text that language changes leave alone
 * until SetKey is called again; OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(Text))]
public class LocalizedText : MonoBehaviour {
	public enum FontCategory {
		Regular,
		BigText,
		Menu
	}

	public string textID;
	public FontCategory fontCategory;


	Text _text;
	bool _isLive;
	bool _initialized;

	public Text textComponent {
		get {
			if (_text == null) {
				_text = Require.Component<Text>(this);
			}
			return _text;
		}
	}

	void Awake() {
		Initialize();
	}

	void Initialize() {
		// Guard so the handler is added only once, even when SetKey or SetText runs before Awake.
		if (_initialized) return;

		_isLive = true;
		_text = Require.Component<Text>(this);
		Language.OnLanguageChanged += HandleOnLanguageChanged;
		UpdateText();

		_initialized = true;
	}

	public void SetKey(string textID) {
		Initialize();

		// Passing the same key after SetText still restores the localized text, because _isLive is
		// false then.
		if (textID != this.textID || !_isLive) {
			this.textID = textID;
			_isLive = true;
			UpdateText();
		}
	}

	public void SetText(string text) {
		Initialize();

		_isLive = false;
		_text.text = text;
	}

	void HandleOnLanguageChanged() {
		if (_isLive)
			UpdateText();
	}

	void UpdateText() {
		if (_text == null) {
			_text = Require.Component<Text>(this);
		}

		FontSettings fontSettings = null;
		if (fontCategory == FontCategory.Regular) {
			fontSettings = Language.current.regularFont;
		} else if (fontCategory == FontCategory.BigText) {
			fontSettings = Language.current.bigTextFont;
		} else if (fontCategory == FontCategory.Menu) {
			fontSettings = Language.current.menuFont;
		}

		_text.font = fontSettings.font;
		_text.fontSize = fontSettings.size;

		string updatedText = Language.Get(textID);
		
		// Capitals are applied after the lookup, so the translated string is uppercased.
		if (fontSettings.allCaps) {
			updatedText = updatedText.ToUpper();
		}

		_text.text = updatedText;
	}

	void OnDestroy() {
		Language.OnLanguageChanged -= HandleOnLanguageChanged;
	}
}
