/*
 * Small extension helpers: JSON output through RestSharp's serializer, string formatting that
 * tolerates a null format, and optional date parsing.
 */
using InovarMais.Core;
using RestSharp;
using RestSharp.Serialization.Json;
using System;

namespace DorriRio
{
    static class Objects
    {
        internal static string ToJson(this object obj)
        {
            return new JsonSerializer().Serialize(obj);
        }
    }

    static class Strings
    {
        internal static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format ?? "", args);
        }

        internal static DateTime? SafeDateParse(this string date)
        {
            // Only an exactly empty string yields null. Any other text, including whitespace, goes
            // to DateTime.Parse under the current culture.
            if (date == "")
                return null;
            else
                return DateTime.Parse(date);
        }
    }
}
