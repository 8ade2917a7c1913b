/*
 * One place suggestion with its location, region fields, tag, address and child entries, plus a
 * helper that joins the name and address for display.
 */
using System;
namespace Elronia.Models.Json.BDDTPlaceSuggestion
{
    public class Result
    {
        public string name { get; set; }
        public BaiduCoordinates location { get; set; }
        public string uid { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string district { get; set; }
        public string business { get; set; }
        public string cityid { get; set; }
        public string tag { get; set; }
        public string address { get; set; }
        public Child[] children { get; set; }
        public string adcode { get; set; }

        /// <summary>
        /// Returns the name and address on two lines when both have non-whitespace text, else
        /// whichever one does, else an empty string. Example: name "Station" with a blank address
        /// gives "Station", and both blank give "".
        /// </summary>
        public string GetPrettyAddress()
        {
            var addr = string.Empty;
            Boolean hasName = !string.IsNullOrWhiteSpace(name);
            Boolean hasAddress = !string.IsNullOrWhiteSpace(address);
            if (hasName && hasAddress)
            {
                addr = string.Format("{0}\n{1}", name, address);
            }
            else if (hasName) 
            {
                addr = name;
            }
            else if(hasAddress)
            {
                addr = address;
            }

            return addr;
        }
    }
}
