/*
 * Makes a short plain-text preview of an HTML mail body. ConvertHtml parses the HTML with
 * HtmlAgilityPack. It then walks the node tree through ConvertTo and ConvertContentTo, which call
 * each other recursively, and writes visible text into a StringWriter. The walk stops early once
 * more than EMAIL_BRIEFBODY_LENGTH characters are written, and the result is cut to that length.
 */
using System;
using System.IO;
using HtmlAgilityPack;
using Elronia.Managers;

namespace Elronia.Helpers.EmailHelpers
{
    public class HtmlToText
    {
        /// <summary>
        /// The preview's length in characters. It is used both to stop the tree walk and to trim
        /// the final text.
        /// </summary>
        private const int EMAIL_BRIEFBODY_LENGTH = 30;

        private HtmlToText()
        {
        }

        public static HtmlToText Instance { get; }
            = new HtmlToText();

        public string ConvertHtml(string html)
        {
            try
            {
                HtmlDocument doc = new HtmlDocument();
                doc.OptionFixNestedTags = true;
                doc.OptionAutoCloseOnEnd = true;
                doc.LoadHtml(html);
                StringWriter sw = new StringWriter();
                ConvertTo(doc.DocumentNode, sw);
                sw.Flush();
                string convertedtext = sw.ToString();
                // The length is checked only before each node, so one long text node can push the
                // output well past the limit. This cut brings it back to 30 characters.
                if (convertedtext.Length > EMAIL_BRIEFBODY_LENGTH)
                {
                    convertedtext = convertedtext.Substring(0, EMAIL_BRIEFBODY_LENGTH);
                }

                return convertedtext;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("HtmlToText ConvertHtml Error" + ex.ToString());
                return string.Empty;
            }
        }

        public void ConvertContentTo(HtmlNode node, TextWriter outText)
        {
            try
            {
                // ConvertTo catches its own exceptions, so a failure in one child is logged and
                // the loop moves on to the next child.
                foreach (HtmlNode subnode in node.ChildNodes)
                {
                    ConvertTo(subnode, outText);
                    if (IsOverEmailBriefBodyLength(outText))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("HtmlToText ConvertContentTo Error" + ex.ToString());
            }
        }

        public void ConvertTo(HtmlNode node, TextWriter outText)
        {
            try
            {
                // Checked on entry so that, once the limit is passed, every deeper call returns at
                // once.
                if (IsOverEmailBriefBodyLength(outText))
                {
                    return;
                }

                switch (node.NodeType)
                {
                    case HtmlNodeType.Document:
                        ConvertContentTo(node, outText);
                        break;
                    case HtmlNodeType.Text:
                        // script and style must not be output
                        string parentName = node.ParentNode.Name;
                        if ((parentName == "script") || (parentName == "style"))
                        {
                            break;
                        }

                        // get text
                        string html = ((HtmlTextNode)node).Text;

                        // is it in fact a special closing node output as text?
                        if (HtmlNode.IsOverlappedClosingElement(html))
                        {
                            break;
                        }

                        // check the text is meaningful and not a bunch of whitespaces
                        if (html.Trim().Length > 0)
                        {
                            // Entities such as "&amp;" are decoded only after the whitespace
                            // check, so text made only of spaces is skipped.
                            outText.Write(HtmlEntity.DeEntitize(html));
                        }

                        break;
                    case HtmlNodeType.Element:
                        switch (node.Name)
                        {
                            case "p":

                                // Paragraphs, divs and line breaks each write a line break before
                                // their children, and it counts toward the limit. Other elements
                                // pass straight through to their children.
                                outText.Write("\r\n");
                                break;
                            case "div":
                                outText.Write("\r\n");
                                break;
                            case "br":
                                outText.Write("\r\n");
                                break;
                        }

                        if (node.HasChildNodes)
                        {
                            ConvertContentTo(node, outText);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("HtmlToText ConvertContentTo Error:{0}", ex.ToString()));
            }
        }

        private bool IsOverEmailBriefBodyLength(TextWriter outText)
        {
            // Relies on ToString returning the text written so far, which is how the StringWriter
            // from ConvertHtml behaves.
            if (outText.ToString().Length > EMAIL_BRIEFBODY_LENGTH)
            {
                return true;
            }

            return false;
        }
    }
}
