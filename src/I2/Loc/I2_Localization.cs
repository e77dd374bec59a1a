/*
 * Declares shared localization types: how a spreadsheet update is applied, flags marking
 * auto-translated text, a record carrying one translation request with its results, and a flag
 * that disables a language.
 */
using UnityEngine;
using System;
using I2.Loc.SimpleJSON;
using Application = UnityEngine.Application;
using Object = UnityEngine.Object;

namespace I2.Loc
{
    public enum eSpreadsheetUpdateMode
    { None, Replace, Merge, AddNewTerms };

    public enum TranslationFlag : byte
    {
        AutoTranslated_Normal = 1 << 0,
        AutoTranslated_Touch = 1 << 1,
        /// <summary>
        /// AutoTranslated_All sets all eight bits, so it covers both named flags.
        /// </summary>
        AutoTranslated_All = 0xFF
    }
    public struct TranslationRequest
    {
        public string Term;
        public string Text;         // Text to translate
        public string LanguageCode; // Source language
        public string[] TargetLanguagesCode;
        public string[] Results;    // Results for each TargetLanguages
    }

    public enum eLanguageDataFlags { DISABLED = 0x01 }
}
