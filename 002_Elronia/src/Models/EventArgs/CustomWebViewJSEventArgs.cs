/*
 * Carries a method name and a data string, with no parsing.
 */
using System;
namespace Elronia.Models.EventArgs
{
    public class CustomWebViewJSEventArgs
    {
        public string Method { get; set; }
        public string Data { get; set; }
    }
}
