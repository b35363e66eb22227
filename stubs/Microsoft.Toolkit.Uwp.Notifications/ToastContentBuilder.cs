// Stand-in for Microsoft.Toolkit.Uwp.Notifications' ToastContentBuilder: builds a toast's content; Show hands it
// to the system's notification service, here the trace log.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public class ToastContentBuilder
    {
        private readonly List<string> texts = new List<string>();
        private string attributionText;
        private ToastDuration duration;
        private Uri protocolActivation;
        private Uri heroImage;
        private readonly List<Uri> inlineImages = new List<Uri>();

        public ToastContentBuilder AddText(string text)
        {
            texts.Add(text);
            return this;
        }

        public ToastContentBuilder AddAttributionText(string text)
        {
            attributionText = text;
            return this;
        }

        public ToastContentBuilder SetToastDuration(ToastDuration duration)
        {
            this.duration = duration;
            return this;
        }

        public ToastContentBuilder SetProtocolActivation(Uri protocol)
        {
            protocolActivation = protocol;
            return this;
        }

        public ToastContentBuilder AddHeroImage(Uri uri)
        {
            heroImage = uri;
            return this;
        }

        public ToastContentBuilder AddInlineImage(Uri uri)
        {
            inlineImages.Add(uri);
            return this;
        }

        public void Show()
        {
            Trace.WriteLine($"Toast ({duration}): {string.Join(" / ", texts)} [{attributionText}]"
                + (protocolActivation != null ? $" -> {protocolActivation}" : string.Empty)
                + (heroImage != null ? $" hero {heroImage}" : string.Empty)
                + (inlineImages.Count != 0 ? $" images {string.Join(", ", inlineImages)}" : string.Empty));
        }
    }
}
