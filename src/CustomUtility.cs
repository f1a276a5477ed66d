/*
 * Checks that a string has the rough shape of an email address.
 */
using System.Text.RegularExpressions;

public static class CustomUtility
{
    public static bool IsValidEmail(string email)
    {
        // Requires one @, no whitespace, and a dot after the @ with text on both sides of it.
        return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }
}
