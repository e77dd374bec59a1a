/*
 * Text helpers: placeholder substitution for clock times, a reusable StringBuilder, Roman numerals
 * for small numbers, and fitting a name into a UI Text field by measuring it with one shared
 * TextGenerator and shortening it step by step.
 */
using System;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public static class StringUtil
{
	private static StringBuilder sharedStringBuilder = new StringBuilder(4096);

	public static void ReplaceTime(ref string str, DateTime time)
	{
		string field;

		var hour1 = time.Hour;
		field = hour1.ToString();

		// The _SHORT placeholders get the plain number and the others get a leading zero below 10,
		// so 7 becomes 7 and 07.
		Replace(ref str, "%HOURS_SHORT%", field);

		if (hour1 < 10)
		{
			field = "0" + field;
		}

		Replace(ref str, "%HOURS%", field);

		var minute = time.Minute;
		field = minute.ToString();

		Replace(ref str, "%MINUTES_SHORT%", field);

		if (minute < 10)
		{
			field = "0" + field;
		}

		Replace(ref str, "%MINUTES%", field);

		var second = time.Second;
		field = second.ToString();

		Replace(ref str, "%SECONDS_SHORT%", field);

		if (second < 10)
		{
			field = "0" + field;
		}

		Replace(ref str, "%SECONDS%", field);
	}

	public static void Replace(ref string str, string oldValue, string newValue)
	{
		// Repeats until no occurrence is left, which also removes any occurrence formed when a
		// replacement joins neighbouring text.
		while (str.Contains(oldValue))
		{
			str = str.Replace(oldValue, newValue);
		}
	}

	// Return shared string builder that cleared to avoid GC allocation
	public static StringBuilder SharedStringBuilder {
		get { 
			// Every read clears the single shared builder, so whatever an earlier caller wrote is
			// lost as soon as anyone reads this property again.
			sharedStringBuilder.Length = 0;
			return sharedStringBuilder;
		}
	}

	/// <summary>
	/// Returns Roman numerals for 1 to 10 and the plain decimal text for any other value.
	/// </summary>
	public static string ArabicNumber(int number)
	{
		switch (number)
		{
			case 1:
				return "I";
			case 2:
				return "II";
			case 3:
				return "III";
			case 4:
				return "IV";
			case 5:
				return "V";
			case 6:
				return "VI";
			case 7:
				return "VII";
			case 8:
				return "VIII";
			case 9:
				return "IX";
			case 10:
				return "X";
			default:
				return number.ToString();
		}
	}

	public static TextGenerator sharedTextGenerator = new TextGenerator(4096);

	public static void FillWithOfficerName(this Text textField, string officerName)
	{
		var r = sharedTextGenerator;
		var w = textField.rectTransform.rect.width;
		// Measures the name with the field's own generation settings at its current rect width;
		// only names wider than that are shortened.
		var gensettings = textField.GetGenerationSettings(new Vector2 (w, 0f));

		if (r.GetPreferredWidth(officerName, gensettings) > w)
		{
			officerName = ShortenOfficerName(officerName, r, gensettings, w);
		}

		textField.text = officerName;
	}

	/// <summary>
	/// Tries an initial plus surname, then the surname alone, then removes characters before a
	/// trailing ellipsis until the name fits, falling back to "?". Example: "Ab Cdefg" becomes "A.
	/// Cdefg", then "Cdefg", then "Cdef...", "Cde..." and so on; once only "..." is left, "?" is
	/// returned.
	/// </summary>
	private static string ShortenOfficerName(string officerName, TextGenerator r, TextGenerationSettings gensettings, float w)
	{
		// Abbreviate the first name
		var i = officerName.IndexOf(' ');

		if (i >= 0)
		{
			officerName = officerName[0] + "." + officerName.Substring(i);

			if (r.GetPreferredWidth(officerName, gensettings) <= w)
				return officerName;

			// Drop the abbreviated first name
			officerName = officerName.Substring(3);

			if (r.GetPreferredWidth(officerName, gensettings) <= w)
				return officerName;
		}

		officerName = officerName.Remove(officerName.Length - 1) + "...";

		// Index Length - 4 is the last character before the "..." suffix, so each pass shortens
		// the text while keeping the ellipsis.
		for (; officerName.Length > 3; officerName = officerName.Remove(officerName.Length - 4, 1))
		{
			if (r.GetPreferredWidth(officerName, gensettings) <= w)
				return officerName;
		}

		return "?";
	}
}
