using System;
using System.Collections.Generic;
using System.IO;
using MimeKit;
using MimeKit.Text;
using MimeKit.Tnef;
using Elronia.Managers;

namespace Elronia.Droid.DependencyServices.EmailServices
{
    /// <summary>
    /// Walks a message and renders its body as HTML for the mail page: the richest part of a
    /// multipart/alternative, plain or flowed text turned into HTML, and the images of a
    /// multipart/related body inlined as data URIs in place of their "cid:" links. Attachments
    /// are not rendered.
    /// </summary>
    public class HtmlPreviewVisitor : MimeVisitor
    {
        /// <summary>
        /// The multipart/related parts around the part being visited, innermost last.
        /// </summary>
        readonly List<MultipartRelated> relatedStack = new List<MultipartRelated>();
        string htmlBody;

        public string HtmlBody
        {
            get { return htmlBody ?? string.Empty; }
        }

        protected override void VisitMultipartAlternative(MultipartAlternative alternative)
        {
            // The parts are in increasing order of richness: take the last one that gives a body.
            for (int i = alternative.Count - 1; i >= 0 && htmlBody == null; i--)
            {
                alternative[i].Accept(this);
            }
        }

        protected override void VisitMultipartRelated(MultipartRelated related)
        {
            relatedStack.Add(related);
            related.Root?.Accept(this);
            relatedStack.RemoveAt(relatedStack.Count - 1);
        }

        protected override void VisitTextPart(TextPart entity)
        {
            // The first text part that is not an attachment is the body.
            if (htmlBody != null || entity.IsAttachment)
            {
                return;
            }

            TextConverter converter;
            if (entity.IsHtml)
            {
                converter = new HtmlToHtml { HtmlTagCallback = HtmlTagCallback };
            }
            else if (entity.IsFlowed)
            {
                var flowed = new FlowedToHtml();
                string delsp;
                if (entity.ContentType.Parameters.TryGetValue("delsp", out delsp))
                {
                    flowed.DeleteSpace = delsp.Equals("yes", StringComparison.OrdinalIgnoreCase);
                }
                converter = flowed;
            }
            else
            {
                converter = new TextToHtml();
            }

            htmlBody = converter.Convert(entity.Text);
        }

        protected override void VisitTnefPart(TnefPart entity)
        {
            // A winmail.dat body: render the message it holds.
            entity.ConvertToMessage().Accept(this);
        }

        protected override void VisitMessagePart(MessagePart entity)
        {
            // An attached message is an attachment, not part of this body.
        }

        protected override void VisitMimePart(MimePart entity)
        {
            // Leaf parts that are not text are attachments or inline images, reached through
            // their "cid:" links only.
        }

        void HtmlTagCallback(HtmlTagContext ctx, HtmlWriter htmlWriter)
        {
            if (ctx.TagId != HtmlTagId.Image || ctx.IsEndTag || relatedStack.Count == 0)
            {
                ctx.WriteTag(htmlWriter, true);
                return;
            }

            ctx.WriteTag(htmlWriter, false);
            foreach (var attribute in ctx.Attributes)
            {
                MimePart image;
                if (attribute.Id == HtmlAttributeId.Src && TryGetImage(attribute.Value, out image))
                {
                    htmlWriter.WriteAttributeName(attribute.Name);
                    htmlWriter.WriteAttributeValue(GetDataUri(image));
                }
                else
                {
                    htmlWriter.WriteAttribute(attribute);
                }
            }
        }

        /// <summary>
        /// Finds the part that a src value links to ("cid:..." or a Content-Location), looking
        /// in the innermost multipart/related first.
        /// </summary>
        bool TryGetImage(string src, out MimePart image)
        {
            image = null;
            Uri uri;
            if (string.IsNullOrEmpty(src) || !Uri.TryCreate(src, UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }

            for (int i = relatedStack.Count - 1; i >= 0; i--)
            {
                int index = relatedStack[i].IndexOf(uri);
                if (index != -1 && relatedStack[i][index] is MimePart)
                {
                    image = (MimePart)relatedStack[i][index];
                    return true;
                }
            }
            return false;
        }

        string GetDataUri(MimePart image)
        {
            try
            {
                using (var memory = new MemoryStream())
                {
                    image.Content.DecodeTo(memory);
                    return string.Format("data:{0};base64,{1}", image.ContentType.MimeType,
                        Convert.ToBase64String(memory.GetBuffer(), 0, (int)memory.Length));
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("HtmlPreviewVisitor GetDataUri Error:" + ex.ToString());
                return string.Empty;
            }
        }
    }
}
