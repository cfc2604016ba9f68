/// <summary>
/// Serves localized UI strings through one shared Texts instance, current, whose string fields are
/// rebuilt from the chosen language asset whenever the language, gender or control scheme changes.
/// Initialize runs lazily on first use. It loads the LanguageSetup resource and keeps only the
/// included languages. It then picks a language from the system language, which a saved choice can
/// override once PrefsStore has loaded. Every change goes through UpdateCurrent, which copies
/// fonts, rewrites strings via InsertControls and raises OnLanguageChanged.
/// </summary>
public static class Language
{
    public enum Gender
    {
        Male,
        Female
    }

    /// <summary>
    /// Hardware type GUID strings that SetController treats as PS-style; a joystick whose GUID is
    /// not listed gets the Xbox scheme.
    /// </summary>
    static readonly string[] KnownPSStyleControllerIDs = { "c3ad3cad-c7cf-4ca8-8c2e-e3df8d9960bb", "c309ca09-51d6-4458-aca5-f506f5a8c1e2", "71dfe6c8-9e81-428f-a58e-c7e664b7fbed", "cd9718bf-a87a-44bc-8716-60a0def28a9f" };

    /// <summary>
    /// PrefsStore keys: the saved language asset name, and whether the player picked a language
    /// other than the system one; the saved name is only applied on load when that flag is set.
    /// </summary>
    private const string PPLanguage = "Language";
    private const string PPDidChangeFromSystemLanguage = "DidChangeFromSystemLanguage";

    /// <summary>
    /// Language asset currently used as the source; _current holds the processed copy that callers
    /// read.
    /// </summary>
    static Texts _texts;
    static Gender _gender;

    const string SetupPath = "Languages/_SETUP";
    static LanguageSetup _setup;

    static System.Collections.Generic.List<LanguageSetup.SystemLanguageMapping> _includedLanguages;

    private static bool _initialized;

    public static event System.Action OnLanguageChanged;

    /// <summary>
    /// Returns the same instance each time, created once in Initialize and then changed in place,
    /// so a held reference sees later language changes.
    /// </summary>
    public static Texts current
    {
        get
        {
            Initialize();
            return _current;
        }
    }
    public static ControlScheme controlScheme { get; private set; }

    static System.Collections.Generic.Dictionary<string, System.Reflection.FieldInfo> _fields;

    /// <summary>
    /// Looks up the public Texts field named textID once and caches its FieldInfo, so repeated
    /// calls skip reflection; the value is read from current, which also forces initialization.
    /// </summary>
    public static string Get(string textID)
    {
        if (_fields == null)
        {
            _fields = new System.Collections.Generic.Dictionary<string, System.Reflection.FieldInfo>();
        }

        System.Reflection.FieldInfo field;
        if (!_fields.TryGetValue(textID, out field))
        {
            field = typeof(Texts).GetField(textID);
            _fields[textID] = field;
        }

       
        return (string)field.GetValue(current);
    }

    static Texts _current;

    private static void Initialize()
    {
        if (!_initialized)
        {
            // Reset only on the first run; the public Set methods call Initialize before setting a
            // scheme, so this reset cannot overwrite their choice.
            controlScheme = ControlScheme.Keyboard;

            _setup = UnityEngine.Resources.Load<LanguageSetup>(SetupPath);
            if (_setup == null)
            {
                UnityEngine.Debug.LogFormat("Language Setup failed to load from /Resources", _setup);
            }

            _includedLanguages = new System.Collections.Generic.List<LanguageSetup.SystemLanguageMapping>();
            foreach (var lang in _setup.languages)
            {
                if (lang.included)
                {
                    _includedLanguages.Add(lang);
                }
            }

            // Blank container that UpdateCurrent fills from _texts, so processing writes into this
            // instance rather than into a language asset.
            _current = Texts.CreateInstance<Texts>();

            _texts = _setup.defaultTexts;
            // Set before LoadPreferredLanguage, which calls Initialize again and would otherwise
            // recurse.
            _initialized = true;
            LoadPreferredLanguage();
        }
    }

    public static void LoadPreferredLanguage()
    {
        Initialize();
        // On no match _texts keeps its value, which is defaultTexts on the first call.
        var index = _includedLanguages.FindIndex(m => m.systemLanguage == UnityEngine.Application.systemLanguage);
        UnityEngine.Debug.LogFormat("Found SystemLanguage {0} ({2}): {1}", UnityEngine.Application.systemLanguage, index, (int)UnityEngine.Application.systemLanguage);
        if (index > -1)
        {
            _texts = _includedLanguages[index].texts;
        }

        // Applies the system choice right away so current is usable before saved prefs arrive.
        UpdateCurrent();
    
        // The saved language is matched by asset name; if no included asset has that name, the
        // system choice stays.
        PrefsStore.CallWhenPrefsLoaded(() =>
        {
            var languageChanged = PrefsStore.GetBool(PPDidChangeFromSystemLanguage, false);
            if (languageChanged)
            {
                var name = PrefsStore.GetString(PPLanguage, string.Empty);
                foreach (var mapping in _includedLanguages)
                {
                    if (mapping.texts.name == name)
                    {
                        _texts = mapping.texts;
                        UpdateCurrent();
                        break;
                    }
                }
            }
        });
    }

    public static void SetKeyboard()
    {
        Initialize();
        SetControls(ControlScheme.Keyboard);
    }

    public static void SetXbox()
    {
        Initialize();
        SetControls(ControlScheme.Xbox);
    }

    public static void SetPS()
    {
        Initialize();
        SetControls(ControlScheme.PS);
    }

    public static void SetTouch()
    {
        Initialize();
        SetControls(ControlScheme.Touch);
    }

    public static void SetSiriRemote()
    {
        Initialize();
        SetControls(ControlScheme.SiriRemote);
    }

    public static void SetController(Rewired.Joystick joystick)
    {
        Initialize();
        var guid = joystick.hardwareTypeGuid.ToString();
        UnityEngine.Debug.LogFormat("Controller Connected. HW: '{0}' Name: '{1}' HID: '{2}' GUID: '{3}'", joystick.hardwareName, joystick.name, joystick.hardwareIdentifier, guid);
        if (System.Array.IndexOf(KnownPSStyleControllerIDs, guid) > -1)
            SetControls(ControlScheme.PS);
        else
        {
            SetControls(ControlScheme.Xbox);
        }
    }

    public static void SetNextLanguage()
    {
        Initialize();
        // If _texts is not among the included languages, FindIndex gives -1 and the step lands on
        // index 0. Example: index 2 of 3 wraps to (2 + 1) % 3 = 0.
        var index = _includedLanguages.FindIndex(s => s.texts == _texts);
        index = (index + 1) % _includedLanguages.Count;
        var mapping = _includedLanguages[index];

        // Picking the mapping for the system language clears the flag, so the next start follows
        // the system language again.
        PrefsStore.SetBool(PPDidChangeFromSystemLanguage, mapping.systemLanguage != UnityEngine.Application.systemLanguage);

        SetLanguage(mapping.texts);
    }

    public static void SetPreviousLanguage()
    {
        Initialize();
        var index = _includedLanguages.FindIndex(s => s.texts == _texts);
        // Adding Count keeps the operand non-negative because C# % keeps the dividend's sign:
        // index 0 of 3 gives (0 - 1 + 3) % 3 = 2, the last entry.
        index = (index - 1 + _includedLanguages.Count) % _includedLanguages.Count;
        var mapping = _includedLanguages[index];

        PrefsStore.SetBool(PPDidChangeFromSystemLanguage, mapping.systemLanguage != UnityEngine.Application.systemLanguage);

        SetLanguage(mapping.texts);
    }

    private static void SetLanguage(Texts newLanguage)
    {
        Initialize();
        _texts = newLanguage;
        // Stores the asset name that LoadPreferredLanguage matches on the next load.
        PrefsStore.SetString(PPLanguage, newLanguage.name);
        UpdateCurrent();
    }

    public static void SetGender(Gender gender)
    {
        Initialize();
        _gender = gender;
        UpdateCurrent();
    }

    private static void SetControls(ControlScheme scheme)
    {
        controlScheme = scheme;
        UpdateCurrent(); 
    }

    /// <summary>
    /// Matches a bracketed pair such as [a/b] where neither side contains a backslash or a bracket;
    /// group 1 is the male form and group 2 the female. A slash may appear inside a side, so in
    /// [a/b/c] the greedy first group takes a/b.
    /// </summary>
    static readonly System.Text.RegularExpressions.Regex genderRegex = new System.Text.RegularExpressions.Regex(@"\[([^\\\[\]]+)\/([^\\\[\]]+)\]");

    private static void UpdateCurrent()
    {
        // Fonts are copied here because InsertControls handles only string fields.
        _current.regularFont = _texts.regularFont;
        _current.bigTextFont = _texts.bigTextFont;
        _current.menuFont = _texts.menuFont;
        InsertControls(_current, _texts, controlScheme, _gender);
        if (_initialized && OnLanguageChanged != null)
        {
            OnLanguageChanged();
        }
    }

    private static void InsertControls(Texts final, Texts language, ControlScheme scheme, Gender gender)
    {
        // For each public string field, check if a "[name]_Touch" or "[name]_SiriRemote" field
        // exists for the current scheme, and if so, use it, otherwise default to "[name]"
        foreach (var field in typeof(Texts).GetFields())
        {
            // Names containing an underscore are treated as scheme variants and skipped, so only
            // the base fields of current are written and its variant fields are left untouched.
            if (field.FieldType == typeof(string) && !field.Name.Contains("_"))
            {
                var schemeField = field;
                // Keyboard, Xbox and PS have no variants and read the base field; an absent
                // variant also falls back to it.
                if (scheme == ControlScheme.Touch)
                {
                    var variantField = typeof(Texts).GetField(field.Name + "_Touch");
                    if (variantField != null)
                    {
                        schemeField = variantField;
                    }
                }
                if (scheme == ControlScheme.SiriRemote)
                {
                    var variantField = typeof(Texts).GetField(field.Name + "_SiriRemote");
                    if (variantField != null)
                    {
                        schemeField = variantField;
                    }
                }

                // Get the field specific for the control scheme
                var raw = (string)schemeField.GetValue(language);

                if (raw != null)
                {
                    // Example: with Female, "Welcome, [king/queen]" becomes "Welcome, queen".
                    // Replace swaps every copy of the same token at once; a null string skips this
                    // and is written back as null.
                    foreach (System.Text.RegularExpressions.Match m in genderRegex.Matches(raw))
                    {
                        var fullmatch = m.Groups[0].Value;
                        var male = m.Groups[1].Value;
                        var female = m.Groups[2].Value;
                        var result = gender == Gender.Male ? male : female;
                        raw = raw.Replace(fullmatch, result);
                    }
                }

                // Set the _current value to the scheme-specific string
                field.SetValue(final, raw);
            }
        }
    }
}
