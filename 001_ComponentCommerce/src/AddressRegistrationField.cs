/*
 * Fills the country dropdown from a fixed table, with a "no country" first entry, and turns each
 * choice into the chosen country's two-letter ISO code and calling code. Initialize must run
 * first: it splits the table into the list that CountryChanged indexes and hooks that handler to
 * the dropdown. Every change raises onChangedCountry, and Reset puts the form back to the blank
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    /// <summary>
    /// The country choice of the registration form. Choosing a country gives its ISO code and its
    /// telephone area code (onChangedCountry(true, "+91")); the first entry is "no country".
    /// </summary>
    public class AddressRegistrationField : MonoBehaviour
    {
        [SerializeField] private Dropdown countryDropdown;

        /// <summary>(valid country, area code)</summary>
        public Action<bool, string> onChangedCountry;

        public string CountryIso2 { get; private set; } = string.Empty;
        public string AreaCode { get; private set; } = string.Empty;

        private const string NoCountry = "Country";

        // name|ISO 3166 alpha-2|calling code
        private static readonly string[] CountryTable =
        {
            "Argentina|AR|+54", "Australia|AU|+61", "Austria|AT|+43", "Bangladesh|BD|+880", "Belgium|BE|+32",
            "Brazil|BR|+55", "Canada|CA|+1", "Chile|CL|+56", "China|CN|+86", "Colombia|CO|+57", "Denmark|DK|+45",
            "Egypt|EG|+20", "Finland|FI|+358", "France|FR|+33", "Germany|DE|+49", "Greece|GR|+30", "India|IN|+91",
            "Indonesia|ID|+62", "Ireland|IE|+353", "Israel|IL|+972", "Italy|IT|+39", "Japan|JP|+81", "Kenya|KE|+254",
            "Malaysia|MY|+60", "Mexico|MX|+52", "Nepal|NP|+977", "Netherlands|NL|+31", "New Zealand|NZ|+64",
            "Nigeria|NG|+234", "Norway|NO|+47", "Pakistan|PK|+92", "Peru|PE|+51", "Philippines|PH|+63",
            "Poland|PL|+48", "Portugal|PT|+351", "Singapore|SG|+65", "South Africa|ZA|+27", "South Korea|KR|+82",
            "Spain|ES|+34", "Sri Lanka|LK|+94", "Sweden|SE|+46", "Switzerland|CH|+41", "Thailand|TH|+66",
            "Turkey|TR|+90", "United Arab Emirates|AE|+971", "United Kingdom|GB|+44", "United States|US|+1",
            "Vietnam|VN|+84"
        };

        /// <summary>
        /// Each entry is [name, ISO code, calling code], in table order. Dropdown index i maps to
        /// entry i - 1 because index 0 is the blank entry.
        /// </summary>
        private List<string[]> countries;

        public void Initialize()
        {
            countries = CountryTable.Select(c => c.Split('|')).ToList();
            countryDropdown.ClearOptions();
            countryDropdown.AddOptions(new[] { NoCountry }.Concat(countries.Select(c => c[0])).ToList());
            countryDropdown.onValueChanged.AddListener(CountryChanged);
        }

        public void Reset()
        {
            // The properties are cleared here as well, so they are empty even when the dropdown
            // was already at 0 and reports no change.
            countryDropdown.value = 0;
            CountryIso2 = string.Empty;
            AreaCode = string.Empty;
        }

        private void CountryChanged(int index)
        {
            // Index 0, and any index past the list, gives empty values and valid = false. Index 1
            // gives "AR" and "+54".
            var valid = index > 0 && index <= countries.Count;
            CountryIso2 = valid ? countries[index - 1][1] : string.Empty;
            AreaCode = valid ? countries[index - 1][2] : string.Empty;
            onChangedCountry?.Invoke(valid, AreaCode);
        }
    }
}
