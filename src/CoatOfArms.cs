/*
 * Describes a banner as a pattern index, an emblem index and three colors, made either at random
 * or by parsing a heraldic phrase (a blazon). Randomize picks contrasting colors and unbounded
 * indices. GetBannerSprite and GetEmblemSprite wrap those indices onto the sprite lists in
 * Managers.holder. ParseBlazon matches a lower-cased phrase against one regex whose alternatives
 * are built from the color table and the holder's pattern and emblem descriptions. All of that
 * lookup state is static and built once by InitCacheAndParser, which the getters and the parser
 * call first, so the holder lists must be filled before the first such call.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

[System.Serializable]
public class CoatOfArms
{
    // Static fields for caching and regex initialization.
    static Dictionary<string, BannerPattern> _patterns;
    static Dictionary<string, BannerEmblem> _emblems;
    /// <summary>
    /// Holder emblems flagged includeRandomly, kept in holder order. Randomly generated coats index
    /// into this list instead of the full one.
    /// </summary>
    static List<BannerEmblem> _randomEmblems;
    /// <summary>
    /// Built once from the key lists. It matches a whole blazon in either of two word orders.
    /// </summary>
    static Regex _blazonRegex;
    /// <summary>
    /// Set only at the end of InitCacheAndParser, so the caches are built once per run and later
    /// changes to the holder lists are not picked up.
    /// </summary>
    static bool _initialized;
    /// <summary>
    /// Maps a color word in a blazon to the hex string passed to ColorFunctions.HexToColor.
    /// </summary>
    static Dictionary<string, string> _colors;

    /// <summary>
    /// After Randomize this may be any non-negative int. The sprite getters reduce it modulo the
    /// list size and store the result back.
    /// </summary>
    public int patternIndex;
    public SerializableColor primaryColor;
    public SerializableColor secondaryColor;
    public SerializableColor emblemColor;
    public int emblemIndex;
    /// <summary>
    /// Chooses which emblem list emblemIndex refers to, so the same index gives a different emblem
    /// depending on this flag.
    /// </summary>
    public bool randomlyGenerated;

    public CoatOfArms()
    {
        // Color values are assigned straight into SerializableColor fields, which relies on a
        // conversion from Color.
        primaryColor = Color.red;
        secondaryColor = Color.black;
        emblemColor = Color.white;
        patternIndex = emblemIndex = 0;
    }

    public CoatOfArms(Color primaryColor, Color secondaryColor, Color emblemColor, int patternIndex, int emblemIndex)
    {
        this.primaryColor = primaryColor;
        this.secondaryColor = secondaryColor;
        this.emblemColor = emblemColor;
        this.patternIndex = patternIndex;
        this.emblemIndex = emblemIndex;
    }

    public void Randomize()
    {
        randomlyGenerated = true;
        // All three colors start out equal, so the secondary must be redrawn until it contrasts
        // with the primary.
        primaryColor = secondaryColor = emblemColor = ColorFunctions.RandomBannerColor(start: true);

        int searches = 0;
        while (ColorFunctions.ColorDistance(primaryColor, secondaryColor) < 0.3f)
        {
            secondaryColor = ColorFunctions.RandomBannerColor();
            // Allows at most 21 draws. Once the counter passes 20 the loop stops with a warning
            // and keeps the last draw, whatever its distance.
            if (++searches > 20)
            {
                Debug.LogWarning("Could not find a contrasting color after 20 attempts.");
                break;
            }
        }

        // Keeps the candidate, of four, with the largest product of distances to the primary and
        // secondary colors, so a candidate close to either color scores low. Distances 0.5 and 0.4
        // give 0.2, which beats 0.9 and 0.1 at 0.09. If no candidate scores above zero, the emblem
        // color stays equal to the primary.
        float maxDist = 0f;
        for (int i = 0; i < 4; ++i)
        {
            Color randColor = ColorFunctions.RandomBannerColor();
            float d1 = ColorFunctions.ColorDistance(primaryColor, randColor);
            float d2 = ColorFunctions.ColorDistance(secondaryColor, randColor);
            float dist = d1 * d2;
            if (dist > maxDist)
            {
                emblemColor = randColor;
                maxDist = dist;
            }
        }

        // The int upper bound is exclusive, so indices fall in 0..int.MaxValue-1. They only become
        // valid positions once a sprite getter wraps them.
        patternIndex = UnityEngine.Random.Range(0, int.MaxValue);
        emblemIndex = UnityEngine.Random.Range(0, int.MaxValue);
    }

    /// <summary>
    /// Wraps patternIndex onto the holder's pattern list and returns that entry's sprite. With 12
    /// patterns, 1000003 becomes 7, since 1000003 = 12*83333 + 7.
    /// </summary>
    public Sprite GetBannerSprite()
    {
        // Called only to build the static caches; the pattern list itself is read from the holder.
        InitCacheAndParser();
        var patterns = Managers.holder.patterns;
        patternIndex = patternIndex % patterns.Count;
        return patterns[patternIndex].sprite;
    }

    public Sprite GetEmblemSprite()
    {
        InitCacheAndParser();
        // Random coats draw from the includeRandomly subset, which exists only after
        // InitCacheAndParser has run.
        var emblems = randomlyGenerated ? _randomEmblems : Managers.holder.emblems;
        emblemIndex = emblemIndex % emblems.Count;
        return emblems[emblemIndex].sprite;
    }

    /// <summary>
    /// Returns a coat for the first blazon match anywhere in the lower-cased, comma-free text, or
    /// null when nothing matches. "Gules, &lt;pattern&gt; or &lt;emblem&gt; azure" becomes "gules
    /// &lt;pattern&gt; or &lt;emblem&gt; azure". That takes the second word order: primary gules,
    /// secondary or, emblem azure.
    /// </summary>
    public static CoatOfArms ParseBlazon(string blazon)
    {
        InitCacheAndParser();
        // Commas are removed rather than turned into spaces, so words must already be split by the
        // single spaces the regex expects.
        blazon = blazon.ToLower().Replace(",", string.Empty);

        MatchCollection blazonMatches = _blazonRegex.Matches(blazon);

        if (blazonMatches != null && blazonMatches.Count > 0)
        {
            // Only the first match is used. Both alternatives share group names, so these reads
            // work whichever order matched.
            Match blazonMatch = blazonMatches[0];
            string pattern = blazonMatch.Groups["p"].Value;
            string primaryColor = blazonMatch.Groups["ca"].Value;
            string secondaryColor = blazonMatch.Groups["cb"].Value;
            string emblem = blazonMatch.Groups["e"].Value;
            string emblemColor = blazonMatch.Groups["ce"].Value;

            // Pattern and emblem lookups compare against the holder's descriptions lower-cased,
            // as the regex matched lower-cased keys.
            return new CoatOfArms
            {
                randomlyGenerated = false,
                primaryColor = ColorFunctions.HexToColor(_colors[primaryColor]),
                secondaryColor = ColorFunctions.HexToColor(_colors[secondaryColor]),
                emblemColor = ColorFunctions.HexToColor(_colors[emblemColor]),
                patternIndex = Managers.holder.patterns.FindIndex(pat => pat.description.ToLower() == pattern),
                emblemIndex = Managers.holder.emblems.FindIndex(emb => emb.description.ToLower() == emblem)
            };
        }

        return null;
    }

    /// <summary>
    /// Builds every static cache and the blazon regex on first use, then returns at once on later
    /// calls.
    /// </summary>
    static void InitCacheAndParser()
    {
        if (_initialized) { return; }

        // Cache emblems
        _emblems = new Dictionary<string, BannerEmblem>();
        _randomEmblems = new List<BannerEmblem>();
        foreach (var e in Managers.holder.emblems)
        {
            // Lower-cased to line up with ParseBlazon, which lower-cases its input before
            // matching.
            _emblems[e.description.ToLower()] = e;
            if (e.includeRandomly)
            {
                // Emblems without includeRandomly can still be named in a blazon but are never
                // picked for a random coat.
                _randomEmblems.Add(e);
            }
        }

        // Cache patterns
        _patterns = new Dictionary<string, BannerPattern>();
        foreach (var p in Managers.holder.patterns)
        {
            _patterns[p.description.ToLower()] = p;
        }

        // Cache colors
        _colors = new Dictionary<string, string>
        {
            ["or"] = "FFE400",
            ["argent"] = "E5E5E5",
            ["azure"] = "0000FF",
            ["gules"] = "DD0000",
            ["purpure"] = "B31F85",
            ["sable"] = "202020",
            ["vert"] = "009300",
            ["aliceblue"] = "F0F8FF",
            ["antiquewhite"] = "FAEBD7",
            ["aqua"] = "00FFFF",
            ["aquamarine"] = "7FFFD4",
            ["beige"] = "F5F5DC",
            ["bisque"] = "FFE4C4",
            ["black"] = "000000",
            ["blanchedalmond"] = "FFEBCD",
            ["blue"] = "0000FF",
            ["blueviolet"] = "8A2BE2",
            ["brown"] = "A52A2A",
            ["burlywood"] = "DEB887",
            ["cadetblue"] = "5F9EA0",
            ["chartreuse"] = "7FFF00",
            ["chocolate"] = "D2691E",
            ["coral"] = "FF7F50",
            ["cornflowerblue"] = "6495ED",
            ["cornsilk"] = "FFF8DC",
            ["crimson"] = "DC143C",
            ["cyan"] = "00FFFF",
            ["darkblue"] = "00008B",
            ["darkcyan"] = "008B8B",
            ["darkgoldenrod"] = "B8860B",
            ["darkgray"] = "A9A9A9",
            ["darkgrey"] = "A9A9A9",
            ["darkgreen"] = "006400",
            ["darkkhaki"] = "BDB76B",
            ["darkmagenta"] = "8B008B",
            ["darkolivegreen"] = "556B2F",
            ["darkorange"] = "FF8C00",
            ["darkorchid"] = "9932CC",
            ["darkred"] = "8B0000",
            ["darksalmon"] = "E9967A",
            ["darkseagreen"] = "8FBC8F",
            ["darkslateblue"] = "483D8B",
            ["darkslategray"] = "2F4F4F",
            ["darkslategrey"] = "2F4F4F",
            ["darkturquoise"] = "00CED1",
            ["darkviolet"] = "9400D3",
            ["deeppink"] = "FF1493",
            ["deepskyblue"] = "00BFFF",
            ["dimgray"] = "696969",
            ["dimgrey"] = "696969",
            ["dodgerblue"] = "1E90FF",
            ["firebrick"] = "B22222",
            ["floralwhite"] = "FFFAF0",
            ["forestgreen"] = "228B22",
            ["fuchsia"] = "FF00FF",
            ["gainsboro"] = "DCDCDC",
            ["ghostwhite"] = "F8F8FF",
            ["gold"] = "FFD700",
            ["goldenrod"] = "DAA520",
            ["gray"] = "808080",
            ["grey"] = "808080",
            ["green"] = "008000",
            ["greenyellow"] = "ADFF2F",
            ["honeydew"] = "F0FFF0",
            ["hotpink"] = "FF69B4",
            ["indianred"] = "CD5C5C",
            ["indigo"] = "4B0082",
            ["ivory"] = "FFFFF0",
            ["khaki"] = "F0E68C",
            ["lavender"] = "E6E6FA",
            ["lavenderblush"] = "FFF0F5",
            ["lawngreen"] = "7CFC00",
            ["lemonchiffon"] = "FFFACD",
            ["lightblue"] = "ADD8E6",
            ["lightcoral"] = "F08080",
            ["lightcyan"] = "E0FFFF",
            ["lightgoldenrodyellow"] = "FAFAD2",
            ["lightgray"] = "D3D3D3",
            ["lightgrey"] = "D3D3D3",
            ["lightgreen"] = "90EE90",
            ["lightpink"] = "FFB6C1",
            ["lightsalmon"] = "FFA07A",
            ["lightseagreen"] = "20B2AA",
            ["lightskyblue"] = "87CEFA",
            ["lightslategray"] = "778899",
            ["lightslategrey"] = "778899",
            ["lightsteelblue"] = "B0C4DE",
            ["lightyellow"] = "FFFFE0",
            ["lime"] = "00FF00",
            ["limegreen"] = "32CD32",
            ["linen"] = "FAF0E6",
            ["magenta"] = "FF00FF",
            ["maroon"] = "800000",
            ["mediumaquamarine"] = "66CDAA",
            ["mediumblue"] = "0000CD",
            ["mediumorchid"] = "BA55D3",
            ["mediumpurple"] = "9370DB",
            ["mediumseagreen"] = "3CB371",
            ["mediumslateblue"] = "7B68EE",
            ["mediumspringgreen"] = "00FA9A",
            ["mediumturquoise"] = "48D1CC",
            ["mediumvioletred"] = "C71585",
            ["midnightblue"] = "191970",
            ["mintcream"] = "F5FFFA",
            ["mistyrose"] = "FFE4E1",
            ["moccasin"] = "FFE4B5",
            ["navajowhite"] = "FFDEAD",
            ["navy"] = "000080",
            ["oldlace"] = "FDF5E6",
            ["olive"] = "808000",
            ["olivedrab"] = "6B8E23",
            ["orange"] = "FFA500",
            ["orangered"] = "FF4500",
            ["orchid"] = "DA70D6",
            ["palegoldenrod"] = "EEE8AA",
            ["palegreen"] = "98FB98",
            ["paleturquoise"] = "AFEEEE",
            ["palevioletred"] = "DB7093",
            ["papayawhip"] = "FFEFD5",
            ["peachpuff"] = "FFDAB9",
            ["peru"] = "CD853F",
            ["pink"] = "FFC0CB",
            ["plum"] = "DDA0DD",
            ["powderblue"] = "B0E0E6",
            ["purple"] = "800080",
            ["rebeccapurple"] = "663399",
            ["red"] = "FF0000",
            ["rosybrown"] = "BC8F8F",
            ["royalblue"] = "4169E1",
            ["saddlebrown"] = "8B4513",
            ["salmon"] = "FA8072",
            ["sandybrown"] = "F4A460",
            ["seagreen"] = "2E8B57",
            ["seashell"] = "FFF5EE",
            ["sienna"] = "A0522D",
            ["silver"] = "C0C0C0",
            ["skyblue"] = "87CEEB",
            ["slateblue"] = "6A5ACD",
            ["slategray"] = "708090",
            ["slategrey"] = "708090",
            ["snow"] = "FFFAFA",
            ["springgreen"] = "00FF7F",
            ["steelblue"] = "4682B4",
            ["tan"] = "D2B48C",
            ["teal"] = "008080",
            ["thistle"] = "D8BFD8",
            ["tomato"] = "FF6347",
            ["turquoise"] = "40E0D0",
            ["violet"] = "EE82EE",
            ["wheat"] = "F5DEB3",
            ["white"] = "FFFFFF",
            ["whitesmoke"] = "F5F5F5",
            ["yellow"] = "FFFF00",
            ["yellowgreen"] = "9ACD32"
        };

        // Join keys for regex generation
        string colorsJoined = Util.JoinDictKeys("|", _colors);
        // Each dictionary's keys, joined by |, become an alternation inside a named group, so only
        // known words can match.
        string emblemsJoined = Util.JoinDictKeys("|", _emblems);
        string patternsJoined = Util.JoinDictKeys("|", _patterns);

        // Build the blazon regex - match either "pattern primaryColor and secondaryColor emblem emblemColor" 
        //                                   or "primaryColor pattern secondaryColor emblem emblemColor".
        const string blazonFormat =
            "(?<p>{0}) (?<ca>{1}) and (?<cb>{1}) (?<e>{2}) (?<ce>{1})|" +
            "(?<ca>{1}) (?<p>{0}) (?<cb>{1}) (?<e>{2}) (?<ce>{1})";
        // {0} takes patterns, {1} colors and {2} emblems. {1} appears three times in each
        // alternative, so every color group accepts any color word.
        _blazonRegex = new Regex(string.Format(blazonFormat, patternsJoined, colorsJoined, emblemsJoined));

        // Set last, so an exception while building leaves the flag false and the next call
        // rebuilds from scratch.
        _initialized = true;
    }
}
