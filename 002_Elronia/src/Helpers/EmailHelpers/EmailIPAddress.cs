/*
 * Decides whether an IPv4 address written in square brackets inside a string lies in any range of
 * a fixed CIDR list. IsSameIPAddress pulls out the bracketed text and rejects it if it contains
 * letters. HandleIPAddress then turns the address and each range's base into 32-character strings
 * of binary digits, builds a mask string from the range's prefix length, masks both with a
 * digit-by-digit AND and compares them. The parsing and comparing steps catch their own errors and
 * return an empty string or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Elronia.Managers;

namespace Elronia.Helpers.EmailHelpers
{
    /// <summary>
    /// A singleton with no instance fields, reached only through Instance.
    /// </summary>
    public class EmailIPAddress
    {
        private EmailIPAddress()
        {
        }

        public static EmailIPAddress Instance { get; }
            = new EmailIPAddress();

        /// <summary>
        /// 是否是字符
        /// </summary>
        public bool IsExistsChat(string str)
        {
            try
            {
                // Only ASCII letters a–z and A–Z count. A null string makes Regex.Matches throw,
                // and the catch returns false.
                MatchCollection matchCollection = Regex.Matches(str, "[a-zA-Z]");
                return matchCollection.Count > 0;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("EmailIPAddress isExistsChat Error:{0}", ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// 获取IP地址
        /// </summary>
        public string GetEmailIP(string str)
        {
            string richTipString = string.Empty;
            try
            {
                // Takes the text between the first "[" and the first "]" after it, so "x[abc]y"
                // gives "abc". If the only "]" comes before the "[", IndexOf returns -1 and
                // Substring throws. The empty default is then returned.
                if (!string.IsNullOrWhiteSpace(str) && str.Contains("[") && str.Contains("]"))
                {
                    int leftIndex = str.IndexOf("[");
                    int rightIndex = str.IndexOf("]", leftIndex + 1);
                    richTipString = str.Substring(leftIndex + 1, rightIndex - leftIndex - 1);
                }

                return richTipString;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("EmailIPAddress GetEmailIP Error:{0}", ex.ToString()));
            }

            return richTipString;
        }

        /// <summary>
        /// 判断是否属于合理的IP地址
        /// </summary>
        /// <param name="tempIp"></param>
        /// <returns></returns>
        public bool IsSameIPAddress(string tempIp)
        {
            bool isReasonableToken = false;
            try
            {
                string ipAddress = GetEmailIP(tempIp);
                if (string.IsNullOrEmpty(ipAddress))
                {
                    return false;
                }

                // Any ASCII letter in the bracketed text, as in a host name, ends the check with
                // false. Only text without letters is tested against the ranges.
                if (!IsExistsChat(ipAddress))
                {
                    isReasonableToken = HandleIPAddress(ipAddress);
                }

                return isReasonableToken;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("EmailIPAddress isSameIPAddress Error:{0}", ex.ToString()));
            }

            return isReasonableToken;
        }

        /// <summary>
        /// True when the address lies in at least one range from GetReasonableIP. The candidate and
        /// each range's base are masked with that range's prefix mask and the results compared, so
        /// with prefix 24 only their first 24 binary digits must agree.
        /// </summary>
        public bool HandleIPAddress(string ip)
        {
            try
            {
                bool isReasonableToken = false;
                List<string> reasonableIp = GetReasonableIP();
                string ipValue = GetDecimalValue(ip);
                List<string> reasonableIP = new List<string>();
                List<string> unreasonableIP = new List<string>();
                foreach (string tempIP in reasonableIp)
                {
                    string aimIP = GetDecimalValue(tempIP);
                    // The prefix length is the text after "/", for example "22" from an entry
                    // ending in "/22".
                    int index = tempIP.IndexOf("/");
                    string val1 = tempIP.Substring(index + 1, tempIP.Length - index - 1);
                    string subnetMastValue = GetCodeDecimalValue(val1);
                    string target = GetAndResult(ipValue, subnetMastValue);
                    string match = GetAndResult(aimIP, subnetMastValue);
                    if (IsSame(target, match))
                    {
                        reasonableIP.Add(tempIP);
                    }
                    else
                    {
                        //不合理的IP
                        unreasonableIP.Add(tempIP);
                    }
                }

                // Every range is checked even after a match is found. Only whether any range
                // matched affects the result.
                if (reasonableIP.Count > 0)
                {
                    isReasonableToken = true;
                }

                return isReasonableToken;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("EmailIPAddress HandleIPAddress Error:{0}", ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Compares the two digit strings position by position over the length of target. An empty
        /// target gives false, because isEqual starts from the length test. If match is shorter
        /// than target, indexing runs past its end and the caught exception also gives false.
        /// </summary>
        public bool IsSame(string target, string match)
        {
            try
            {
                char[] targetChars = target.ToCharArray();
                char[] matchChars = match.ToCharArray();
                bool isEqual = targetChars.Length > 0;
                for (int i = 0; i < targetChars.Count(); i++)
                {
                    if (targetChars[i] != matchChars[i])
                    {
                        isEqual = false;
                        break;
                    }
                }

                return isEqual;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("EmailIPAddress IsSame Error:{0}", ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// A bitwise AND on strings of '0' and '1'. A position keeps its digit only when both
        /// inputs hold the same one, so 1 with 1 gives 1 and every other pair gives 0. For example,
        /// "11001000" with "11110000" gives "11000000". A mask shorter than targetIP throws, and
        /// the result is empty.
        /// </summary>
        public string GetAndResult(string targetIP, string subnetMask)
        {
            try
            {
                char[] targetIPs = targetIP.ToCharArray();
                char[] subnetMasks = subnetMask.ToCharArray();
                string result = "";
                for (int i = 0; i < targetIPs.Count(); i++)
                {
                    if (targetIPs[i] == subnetMasks[i])
                    {
                        result = result + targetIPs[i];
                    }
                    else
                    {
                        result = result + "0";
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("EmailIPAddress GetAndResult Error:{0}", ex.ToString()));
                return "";
            }
        }

        /// <summary>
        /// Builds a mask string of ones followed by zeros, 32 digits for prefixes from 0 to 32:
        /// "22" gives 22 ones and 10 zeros. Text that isn't a number makes int.Parse throw and
        /// returns empty. A prefix above 32 gives only ones, more than 32 of them.
        /// </summary>
        public string GetCodeDecimalValue(string code)
        {
            try
            {
                int val = int.Parse(code);
                string value = "";
                int tempValue;
                for (int i = 0; i < val; i++)
                {
                    value = value + "1";
                }

                tempValue = 32 - val;
                for (int i = 0; i < tempValue; i++)
                {
                    value = value + "0";
                }

                return value;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("EmailIPAddress GetCodeDecimalValue Error:{0}", ex.ToString()));
                return "";
            }
        }

        /// <summary>
        /// Strips any "/prefix" ending so that range entries and bare addresses convert the same
        /// way.
        /// </summary>
        public string GetDecimalValue(string ipAddress)
        {
            try
            {
                if (ipAddress.IndexOf("/") != -1)
                {
                    int index = ipAddress.IndexOf("/");
                    ipAddress = ipAddress.Substring(0, index);
                }

                return GetValue(ipAddress);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("EmailIPAddress GetDecimalValue Error:{0}", ex.ToString()));
                return "";
            }
        }

        /// <summary>
        /// Turns each dotted part into eight binary digits and joins them in order, so four parts
        /// give 32 digits. The do-while runs once before testing, so text without a dot hits
        /// Substring(0, -1), throws, and returns empty.
        /// </summary>
        public string GetValue(string ipAddress)
        {
            try
            {
                string returnValue = "";
                int startIndex;
                string val, value;
                do
                {
                    startIndex = ipAddress.IndexOf(".");
                    val = ipAddress.Substring(0, startIndex);
                    value = GetBinarySystem(val);
                    returnValue = returnValue + value;
                    ipAddress = ipAddress.Substring(startIndex + 1);
                }
                while (ipAddress.IndexOf(".") != -1);

                string finalValue = GetBinarySystem(ipAddress);
                returnValue = returnValue + finalValue;
                return returnValue;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("EmailIPAddress GetValue Error:{0}", ex.ToString()));
                return "";
            }
        }

        /// <summary>
        /// Builds the binary digits by repeated division by two, putting each remainder in front,
        /// then pads on the left to eight digits. So "200" gives "11001000" and "5" gives
        /// "00000101". Zero is handled separately because the loop would not run for it. Padding
        /// only ever adds digits, so numbers above 255 give more than eight. Non-numeric text
        /// returns empty.
        /// </summary>
        public string GetBinarySystem(string decimalValue)
        {
            try
            {
                int decimalVal = int.Parse(decimalValue);
                string result = "";
                if (decimalVal == 0)
                {
                    result = "00000000";
                }
                else
                {
                    while (decimalVal != 0)
                    {
                        result = (decimalVal % 2) + result;
                        decimalVal = Convert.ToInt32(decimalVal / 2);
                    }

                    int val = 8 - result.Length;
                    if (val > 0)
                    {
                        string t = "";
                        for (int i = 0; val > i; i++)
                        {
                            t += "0";
                        }

                        result = t + result;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("EmailIPAddress isExistsChat Error:{0}", ex.ToString()));
                return "";
            }
        }

        /// <summary>
        /// 合理的IP地址
        /// </summary>
        /// <returns></returns>
        public List<string> GetReasonableIP()
        {
            // Builds a new list on every call, so a caller may change it without affecting later
            // calls. Each entry is a base address followed by "/" and a prefix length.
            List<string> reasonableIP = new List<string>
            {
                "103.71.228.0/22",
                "203.78.136.0/22",
                "103.95.57.0/22",
                "103.230.35.0/24",
                "103.250.41.0/24",
                "103.230.32.0/24",
                "103.230.34.0/24",
                "43.243.164.0/22",
            };

            return reasonableIP;
        }
    }
}
