/*
 * Builds a list of localized country entries and converts between a country entry and its numeric
 * calling code. The constructor fills CountryList once, and the two lookup methods then work from
 * that list or from the entry text: one pulls the digits out of an entry, the other finds the
 * entry whose text ends with a space and the code. Both lookups catch every exception and fall
 * back to China (code 86), so callers always get a value rather than an error.
 * GetNSNLengthByCountryCode is a fixed table of expected national number lengths for a few codes
 * and does not use the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elronia.Resx;

namespace Elronia.Data
{
    /// <summary>
    /// Select Country and Code
    /// </summary>
    public class CountryCodes
    {
        /// <summary>
        /// Filled once by the constructor; the private setter stops callers from replacing the
        /// list, but they can still add, remove or reorder its items, which changes what
        /// GetCountryNameFromCode returns.
        /// </summary>
        public List<string> CountryList { get; private set; }

        /// <summary>
        /// The list is ready as soon as construction finishes, so both lookups can be called right
        /// away with no separate setup step.
        /// </summary>
        public CountryCodes()
        {
            InitializeCountryCodes();
        }

        /// <summary>
        /// Gets a calling code by keeping every digit in the entry, in order, and parsing the
        /// result as one integer; for example, an entry ending in "+852" gives 852.
        /// </summary>
        public int GetCountryCodeFromName(string name)
        {
            // Fallback used when parsing fails: a null name (ToCharArray throws), a name with no
            // digits (int.Parse of an empty string throws), or a digit run too long for an int
            // (overflow).
            int code = 86;
            try
            {
                // Digits are taken from anywhere in the string, not only the end, so an entry like
                // "Area 5 +44" would be read as 544.
                code = int.Parse(new string(name.ToCharArray().Where(x => Char.IsDigit(x)).ToArray()));
            }
            catch (Exception)
            {
            }

            return code;
        }

        /// <summary>
        /// Reverse lookup: returns the first entry in CountryList whose text ends with a space
        /// followed by the code, so an entry is found only if it ends in exactly that form.
        /// </summary>
        public string GetCountryNameFromCode(int code)
        {
            // Default returned when nothing matches or when the search throws, for example on a
            // null list entry; in that case the assignment below never happens.
            string result = AppResources.China;
            try
            {
                // The code must follow a space, so 6 matches an entry ending " 6" but not one
                // ending " 86". When several entries share a code, list order decides, and the
                // earliest entry wins.
                result = CountryList.Where(x => x.EndsWith(" " + code.ToString())).FirstOrDefault();

                // FirstOrDefault gives null when no entry matches, so this turns a miss into the
                // China default instead of returning null.
                if (String.IsNullOrWhiteSpace(result))
                {
                    result = AppResources.China;
                }
            }
            catch (Exception)
            {
            }

            return result;

        }

        /// <summary>
        /// Maps a calling code to an expected length for the national number; for example, 86 gives
        /// 11 and 852 gives 8.
        /// </summary>
        public int GetNSNLengthByCountryCode(int countryCode)
        {
            switch (countryCode)
            {
                case 852:
                    return 8;
                case 86:
                    return 11;
                case 1:
                    return 10;
                case 886:
                    return 9;
                // Any code not listed gets 1, so callers cannot tell a real length from an unknown
                // code just by the returned value.
                default :
                    return 1;
            }
        }

        /// <summary>
        /// Entry order matters. GetCountryNameFromCode returns the first match, and the China entry
        /// placed here is the same resource used as the fallback value. Each entry is expected to
        /// end with a space and its code for the reverse lookup to find it.
        /// </summary>
        private void InitializeCountryCodes()
        {
            // +86 first!
            CountryList = new List<string>()
            {
                AppResources.China,AppResources.HongKong,AppResources.ChinaTaiwan,
                AppResources.UnitedKingdom,  
                AppResources.USA,  
                AppResources.Afghanistan,
                AppResources.Albania,
                AppResources.Algeria,
                AppResources.AmericanSamoa,
                AppResources.Andorra,
                AppResources.Angola,
                AppResources.Anguilla,
                AppResources.Antigua,
                AppResources.Argentina,
                AppResources.Armenia,
                AppResources.Aruba,
                AppResources.AscensionIsland,              
                AppResources.Australia,
                AppResources.AustralianExternalTerritories,
                AppResources.Austria,
                AppResources.Azerbaijan,
                AppResources.Bahamas,
                AppResources.Barbados,
                AppResources.Bahrain,
                AppResources.Bangladesh,
                AppResources.Belarus,
                AppResources.Belgium,
                AppResources.Belize,
                AppResources.Benin,
                AppResources.Bermuda,
                AppResources.Bhutan,
                AppResources.BritishVirginIslands,
                AppResources.Bolivia,
                AppResources.BosniaandHercegovina,
                AppResources.Botswana,
                AppResources.Brazil,
                AppResources.BritishVI,
                AppResources.BruneiDarussalm,
                AppResources.Bulgaria,
                AppResources.BurkinaFaso,
                AppResources.Burundi,
                AppResources.Cambodia,
                AppResources.Cameroon,
                AppResources.Canada,
                AppResources.CapeVerdeIslands,
                AppResources.CaribbeanNations,
                AppResources.CaymanIslands,
                AppResources.CapeVerdi,                
                AppResources.CentralAfricanRepublic,
                AppResources.Chad,
                AppResources.Chile,
                AppResources.Colombia,
                AppResources.ComorosandMayotte,
                AppResources.Congo,
                AppResources.CookIslands,
                AppResources.CostaRica,
                AppResources.Croatia,
                AppResources.Cuba,
                AppResources.Cyprus,
                AppResources.CzechRepublic,
                AppResources.Denmark,
                AppResources.DiegoGarcia,
                AppResources.Dominica,
                AppResources.DominicanRepublic,
                AppResources.Djibouti,
                AppResources.Ecuador,
                AppResources.Egypt,
                AppResources.ElSalvador,
                AppResources.EquatorialGuinea,
                AppResources.Eritrea,
                AppResources.Estonia,
                AppResources.Ethiopia,
                AppResources.FalklandIslands,
                AppResources.FaroeIslands,
                AppResources.Fiji,
                AppResources.Finland,
                AppResources.France,
                AppResources.FrenchAntilles,
                AppResources.FrenchGuiana,
                AppResources.Gabon,
                AppResources.Gambia,
                AppResources.Georgia,
                AppResources.Germany,
                AppResources.Ghana,
                AppResources.Gibraltar,
                AppResources.Greece,
                AppResources.Greenland,
                AppResources.Grenada,
                AppResources.Guam,
                AppResources.Guatemala,
                AppResources.Guinea,
                AppResources.GuineaBissau,
                AppResources.Guyana,
                AppResources.Haiti,
                AppResources.Honduras,
                AppResources.Hungary,
                AppResources.Iceland,
                AppResources.India,
                AppResources.Indonesia,
                AppResources.Iran,
                AppResources.Iraq,
                AppResources.Ireland,
                AppResources.Israel,
                AppResources.Italy,
                AppResources.IvoryCoast,
                AppResources.Jamaica,
                AppResources.Japan,
                AppResources.Jordan,
                AppResources.Kazakhstan,
                AppResources.Kenya,
                AppResources.KhmerRepublic,
                AppResources.KiribatiRepublic,
                AppResources.KoreaPeopleSouthKorea,
                AppResources.KoreaPeopleNorthKorea,
                AppResources.Kuwait,
                AppResources.KyrgyzRepublic,
                AppResources.Latvia,
                AppResources.Laos,
                AppResources.Lebanon,
                AppResources.Lesotho,
                AppResources.Liberia,
                AppResources.Lithuania,
                AppResources.Libya,
                AppResources.Liechtenstein,
                AppResources.Luxembourg,
                AppResources.Macao,
                AppResources.Macedonia,
                AppResources.Madagascar,
                AppResources.Malawi,
                AppResources.Malaysia,
                AppResources.Maldives,
                AppResources.Mali,
                AppResources.Malta,
                AppResources.MarshallIslands,
                AppResources.Martinique,
                AppResources.Mauritania,
                AppResources.Mauritius,
                AppResources.Mayotte,
                AppResources.Mexico,
                AppResources.Micronesia,
                AppResources.Moldova,
                AppResources.Monaco,
                AppResources.Mongolia,
                AppResources.Montserrat,
                AppResources.Morocco,
                AppResources.Mozambique,
                AppResources.Myanmar,
                AppResources.Namibia,
                AppResources.Nauru,
                AppResources.Nepal,
                AppResources.Netherlands,
                AppResources.NetherlandsAntilles,
                AppResources.Nevis,
                AppResources.NewCaledonia,
                AppResources.NewZealand,
                AppResources.Nicaragua,
                AppResources.Niger,
                AppResources.Nigeria,
                AppResources.Niue,
                AppResources.NorthMarianaIslands,
                AppResources.Norway,
                AppResources.Oman,
                AppResources.Pakistan,
                AppResources.Palau,
                AppResources.Panama,
                AppResources.PapuaNewGuinea,
                AppResources.Paraguay,
                AppResources.Peru,
                AppResources.Philippines,
                AppResources.Poland,
                AppResources.Portugal,
                AppResources.PuertoRico,
                AppResources.Qatar,
                AppResources.Reunion,
                AppResources.Romania,
                AppResources.Russia,
                AppResources.Rwanda,
                AppResources.Saipan,
                AppResources.SanMarino,
                AppResources.SaoTomeandPrincipe,
                AppResources.SaudiArabia,
                AppResources.Senegal,
                AppResources.SerbiaandMontenegro,
                AppResources.Seychelles,
                AppResources.SierraLeone,
                AppResources.Singapore,
                AppResources.Slovakia,
                AppResources.Slovenia,
                AppResources.SolomonIslands,
                AppResources.Somalia,
                AppResources.SouthAfrica,
                AppResources.Spain,
                AppResources.SriLanka,
                AppResources.StHelena,
                AppResources.StKitts,
                AppResources.StPierre,
                AppResources.Sudan,
                AppResources.Suriname,
                AppResources.Swaziland,
                AppResources.Sweden,
                AppResources.Switzerland,
                AppResources.SyrianArabRepublic,
                AppResources.Tahiti,
                AppResources.Tajikistan,
                AppResources.Tanzania,
                AppResources.Thailand,
                AppResources.Togo,
                AppResources.Tokelau,
                AppResources.Tonga,
                AppResources.TrinidadandTobago,
                AppResources.Tunisia,
                AppResources.Turkey,
                AppResources.Turkmenistan,
                AppResources.Tuvalu,
                AppResources.Uganda,
                AppResources.Ukraine,
                AppResources.UnitedArabEmirates,
                AppResources.Uruguay,
                AppResources.Uzbekistan,
                AppResources.Vanuatu,
                AppResources.VaticanCity,
                AppResources.Venezuela,
                AppResources.Vietnam,
                AppResources.VirginIslands,
                AppResources.WallisandFutuna,
                AppResources.WesternSamoa,
                AppResources.Yemen,
                AppResources.YemenArabRepublic,
                AppResources.Yugoslavia,
                AppResources.Zaire,
                AppResources.Zambia,
                AppResources.Zimbabwe
            };
        }
    }
}
