using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WinWELNEFENCommon.Parsers.vCard.Enums;

namespace WinWELNEFENCommon.Parsers.vCard
{
    /// <summary>
    /// The first card of a .vcf file (vCard 2.1, 3.0 or 4.0), read when constructed: name, phones,
    /// email addresses, postal addresses and embedded photos; every other line goes to
    /// AdditionalProperties in file order.
    /// </summary>
    public class vCard : INotifyPropertyChanged
    {
        private string _formattedName;

        public vCard(string path)
        {
            Photos = new ObservableCollection<vCardPhoto>();
            EmailAddresses = new ObservableCollection<vCardEmailAddress>();
            Phones = new ObservableCollection<vCardPhone>();
            Addresses = new ObservableCollection<vCardDeliveryAddress>();
            AdditionalProperties = new ObservableCollection<vCardProperty>();
            Parse(File.ReadAllText(path));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// FN, or the given and family names of N when the card has no FN.
        /// </summary>
        public string FormattedName
        {
            get { return _formattedName; }
            set
            {
                _formattedName = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("FormattedName"));
                }
            }
        }

        public ObservableCollection<vCardPhoto> Photos { get; private set; }
        public ObservableCollection<vCardEmailAddress> EmailAddresses { get; private set; }
        public ObservableCollection<vCardPhone> Phones { get; private set; }
        public ObservableCollection<vCardDeliveryAddress> Addresses { get; private set; }
        public ObservableCollection<vCardProperty> AdditionalProperties { get; private set; }

        private void Parse(string text)
        {
            // A line break followed by a space or tab continues the line.
            string[] lines = Regex.Replace(text, "\r\n|\r", "\n").Replace("\n ", "").Replace("\n\t", "").Split('\n');
            string structuredName = null;
            for (int i = 0; i < lines.Length; i++)
            {
                int colon = IndexOfValue(lines[i]);
                if (colon < 0)
                {
                    continue;
                }
                string[] parts = lines[i].Substring(0, colon).Split(';');
                // "item1.URL" is URL of group item1.
                string name = parts[0].Substring(parts[0].LastIndexOf('.') + 1).ToUpperInvariant();
                string[] parameters = parts.Skip(1).Select(p => p.ToUpperInvariant()).ToArray();
                HashSet<string> tokens = new HashSet<string>(parameters.SelectMany(p => p.Split('=', ',', '"')));
                string value = lines[i].Substring(colon + 1);
                if (tokens.Contains("QUOTED-PRINTABLE"))
                {
                    // vCard 2.1: a quoted-printable value ending in "=" goes on on the next line.
                    while (value.EndsWith("=") && i + 1 < lines.Length)
                    {
                        value = value.Substring(0, value.Length - 1) + lines[++i];
                    }
                    string charset = parameters.Where(p => p.StartsWith("CHARSET=")).Select(p => p.Substring(8)).FirstOrDefault();
                    value = DecodeQuotedPrintable(value, charset == null ? Encoding.UTF8 : Encoding.GetEncoding(charset));
                }
                switch (name)
                {
                    case "BEGIN":
                    case "VERSION":
                        break;
                    case "END":
                        i = lines.Length;
                        break;
                    case "FN":
                        FormattedName = Unescape(value);
                        break;
                    case "N":
                        List<string> names = SplitComponents(value, 2);
                        structuredName = (names[1] + " " + names[0]).Trim();
                        break;
                    case "TEL":
                        Phones.Add(new vCardPhone { PhoneNumber = Regex.Replace(Unescape(value), "^tel:", "", RegexOptions.IgnoreCase) });
                        break;
                    case "EMAIL":
                        EmailAddresses.Add(new vCardEmailAddress
                        {
                            Email = Unescape(value),
                            EmailType = tokens.Contains("HOME") ? vCardEmailAddressType.Home : tokens.Contains("WORK") ? vCardEmailAddressType.Work : vCardEmailAddressType.Internet,
                            IsPreferred = tokens.Contains("PREF")
                        });
                        break;
                    case "ADR":
                        // Post office box; extended address; street; city; region; postal code; country.
                        List<string> adr = SplitComponents(value, 7);
                        Addresses.Add(new vCardDeliveryAddress { Street = adr[2], City = adr[3], Region = adr[4], PostalCode = adr[5], Country = adr[6] });
                        break;
                    case "PHOTO":
                        if (tokens.Contains("B") || tokens.Contains("BASE64"))
                        {
                            Photos.Add(new vCardPhoto(Convert.FromBase64String(Regex.Replace(value, @"\s", ""))));
                            break;
                        }
                        if (value.StartsWith("data:") && value.Contains(";base64,"))
                        {
                            Photos.Add(new vCardPhoto(Convert.FromBase64String(value.Substring(value.IndexOf(',') + 1))));
                            break;
                        }
                        // A photo given by reference is kept as it is.
                        goto default;
                    default:
                        AdditionalProperties.Add(new vCardProperty(name, Unescape(value)));
                        break;
                }
            }
            if (string.IsNullOrEmpty(FormattedName) && !string.IsNullOrEmpty(structuredName))
            {
                FormattedName = structuredName;
            }
        }

        /// <summary>
        /// The position of the colon that ends the name and parameters (one inside a quoted
        /// parameter value does not count), or -1.
        /// </summary>
        private static int IndexOfValue(string line)
        {
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (line[i] == ':' && !quoted)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Undoes the backslash escapes of a text value: \n is a line break, \, \; \: and \\ the
        /// character itself.
        /// </summary>
        private static string Unescape(string value)
        {
            return Regex.Replace(value, @"\\([\\,;:nN])", m => m.Groups[1].Value.ToLowerInvariant() == "n" ? "\n" : m.Groups[1].Value);
        }

        /// <summary>
        /// Splits a structured value at its unescaped semicolons, padded to at least count parts.
        /// </summary>
        private static List<string> SplitComponents(string value, int count)
        {
            List<string> components = Regex.Split(value, @"(?<!\\);").Select(Unescape).ToList();
            while (components.Count < count)
            {
                components.Add(string.Empty);
            }
            return components;
        }

        private static string DecodeQuotedPrintable(string value, Encoding encoding)
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '=' && i + 2 < value.Length && Uri.IsHexDigit(value[i + 1]) && Uri.IsHexDigit(value[i + 2]))
                {
                    bytes.Add(Convert.ToByte(value.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.Add((byte)value[i]);
                }
            }
            return encoding.GetString(bytes.ToArray());
        }
    }
}
