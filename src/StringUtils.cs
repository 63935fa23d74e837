using System.Text;

/// <summary>String helpers.</summary>
public static class StringUtils
{
    // "_fieldName", "FieldName" and "FIELD_NAME" all become "Field Name".
    public static string Titelize(this string text)
    {
        StringBuilder builder = new StringBuilder(text.Length + 8);
        bool startOfWord = true;
        char previous = ' ';
        foreach (char c in text)
        {
            if (c == '_' || c == ' ')
            {
                startOfWord = true;
                previous = ' ';
                continue;
            }

            if (!startOfWord && char.IsUpper(c) && (char.IsLower(previous) || char.IsDigit(previous)))
            {
                startOfWord = true;
            }

            if (startOfWord && builder.Length > 0)
            {
                builder.Append(' ');
            }

            builder.Append(startOfWord ? char.ToUpperInvariant(c) : char.ToLowerInvariant(c));
            startOfWord = false;
            previous = c;
        }

        return builder.ToString();
    }
}
