// Stand-in for the maker's BrivonorBarCodes package (no registry serves it): only the members ObroVel calls.
using System.Globalization;
using System.Reflection;
using BrivonorBarCodes.DataAnnotations;
using BrivonorBarCodes.Models;

namespace BrivonorBarCodes;

/// <summary>
/// Builds a GS1-128 barcode as the characters of a Code 128 font (values 0-94 are the characters 32-126,
/// values 95-106 are U+00C3-U+00CE, as in Libre Barcode 128) and as its human-readable text.
/// </summary>
public class Code128Service
{
    private const int Fnc1 = 102;
    private const int Fnc1Mark = -1;
    private const int CodeB = 100;
    private const int CodeC = 99;
    private const int StartB = 104;
    private const int StartC = 105;
    private const int Stop = 106;

    public (string barCodeAsPrint, string barCodeAsText)? GetBarCodeStrings(Code128 code128, char? separator,
        string? textSeparator, List<string>? aiPropertyNames, bool startWithSeparator)
    {
        var elements = new List<(string Ai, string Data, bool FixedLength)>();
        foreach (var name in aiPropertyNames ?? [])
        {
            var property = typeof(Code128).GetProperty(name);
            var attribute = property?.GetCustomAttribute<Code128AiAttribute>();
            var value = property?.GetValue(code128);
            if (attribute is null || value is null)
                continue;

            var ai = attribute.Ai;
            string data;
            if (value is DateOnly date)
                data = date.ToString("yyMMdd", CultureInfo.InvariantCulture);
            else if (value is Code128DecimalValue decimalValue)
            {
                if (decimalValue.Value is null)
                    continue;
                var places = decimalValue.DecimalPlaces ?? 0;
                ai += places;
                data = decimal.Round(decimalValue.Value.Value * (decimal)Math.Pow(10, places)).ToString("0", CultureInfo.InvariantCulture);
            }
            else
                data = Convert.ToString(value, CultureInfo.InvariantCulture)!;

            var fixedLength = attribute.MinLength == attribute.MaxLength;
            if (fixedLength && data.All(char.IsAsciiDigit))
                data = data.PadLeft(attribute.MaxLength, '0');
            elements.Add((ai, data, fixedLength));
        }

        if (elements.Count == 0)
            return null;

        var text = string.Join(textSeparator, elements.Select(e => $"({e.Ai}){e.Data}"));

        // The data as Code 128 tokens: a character, or null for FNC1.
        var tokens = new List<char?>();
        if (startWithSeparator)
            tokens.Add(null);
        for (var i = 0; i < elements.Count; i++)
        {
            tokens.AddRange((elements[i].Ai + elements[i].Data).Select(c => (char?)c));
            if (!elements[i].FixedLength && i < elements.Count - 1)
                tokens.Add(null);
        }

        var values = Encode(tokens);
        var check = values[0];
        for (var i = 1; i < values.Count; i++)
            check += i * (values[i] == Fnc1Mark ? Fnc1 : values[i]);
        values.Add(check % 103);
        values.Add(Stop);

        var print = string.Concat(values.Select(v => v == Fnc1Mark && separator.HasValue ? separator.Value : FontCharacter(v == Fnc1Mark ? Fnc1 : v)));
        return (print, text);
    }

    /// <summary>Code set C for runs of digit pairs, B otherwise; FNC1 as <see cref="Fnc1Mark"/>.</summary>
    private static List<int> Encode(List<char?> tokens)
    {
        var values = new List<int>();
        var inC = false;
        for (var i = 0; i < tokens.Count;)
        {
            var wantC = tokens[i] is null
                ? (values.Count == 0 ? DigitsAt(tokens, i + 1) >= 2 : inC)
                : DigitsAt(tokens, i) >= 2;
            if (values.Count == 0)
                values.Add(wantC ? StartC : StartB);
            else if (wantC != inC)
                values.Add(wantC ? CodeC : CodeB);
            inC = wantC;

            if (tokens[i] is not { } c)
            {
                values.Add(Fnc1Mark);
                i++;
            }
            else if (inC)
            {
                values.Add((c - '0') * 10 + (tokens[i + 1]!.Value - '0'));
                i += 2;
            }
            else
            {
                values.Add(c - 32);
                i++;
            }
        }

        return values;
    }

    private static int DigitsAt(List<char?> tokens, int start)
    {
        var count = 0;
        while (start + count < tokens.Count && tokens[start + count] is { } c && char.IsAsciiDigit(c))
            count++;
        return count;
    }

    private static char FontCharacter(int value) => (char)(value < 95 ? value + 32 : value - 95 + 0xC3);
}
