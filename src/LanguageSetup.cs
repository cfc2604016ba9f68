/*
 * Asset listing each language's Texts, its system language and whether it is offered, plus
 * defaultTexts for when no system language matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[CreateAssetMenu]
public class LanguageSetup : ScriptableObject
{
    [Serializable]
    public struct SystemLanguageMapping
    {
        public bool included;
        public Texts texts;
        public SystemLanguage systemLanguage;
    }

    public List<SystemLanguageMapping> languages;
    public Texts defaultTexts;
}
